/*
 * Gates diagnostic output behind a process-wide switch and prints the usage text. The switch
 * starts off and can only be turned on. WriteLine drops messages until Enable runs, while
 * PrintHelp writes to the console regardless.
 */
namespace PlexPlaylistImporter
{
	internal static class Logging
	{
		/// <summary>
		/// Static, so enabling it once affects every later WriteLine from any class.
		/// </summary>
		private static bool _enabled = false;

		internal static void Enable()
		{
			_enabled = true;
		}

		/// <summary>
		/// Messages sent before Enable are discarded, not buffered, so Enable must run before the
		/// first message that should appear. The entry point calls it before argument parsing.
		/// </summary>
		internal static void WriteLine(string message)
		{
			if (_enabled)
			{
				Console.WriteLine(message);
			}
		}

		/// <summary>
		/// Writes the full usage text straight to the console, independent of the logging switch,
		/// then blocks on a key press. The entry point returns right after this call.
		/// </summary>
		internal static void PrintHelp()
		{
			Console.WriteLine("Usage: ");
			Console.WriteLine("  The program notifies your Plex Media Server to import a given playlist.");
			Console.WriteLine("  You can (optionally) replace local track paths in the playlist with the paths of your server/Plex Media Library.");
			Console.WriteLine("  Neither this program, nor the Plex API call performs an actual upload of the playlist.");
			Console.WriteLine("  So the converted playlist has to be stored in a folder, PMS has access to (e.g. your music library source folder).");
			Console.WriteLine("  Ideal workflow:");
			Console.WriteLine("    - include your music library source folder as windows network drive");
			Console.WriteLine("    - export a playlist from you source service of software");
			Console.WriteLine("    - store the playlist in the music library source folder");
			Console.WriteLine("    - run this program with options -f (or -d), -o and -n to convert the playlist for -f/(-d) use local windows paths,");
			Console.WriteLine("      for -r use the folder path of the playlist local to the server running PMS");

			// -p and -l are described as switches that take no value, matching how the parser
			// stores them with an empty value.
			Console.WriteLine("  Alternative: if you don't want to include the music library source folder as a network drive, you can use option -p,");
			Console.WriteLine("  to pause the program after the playlist conversion and upload the file manually.");
			Console.WriteLine("For a detailed description and how to get the Plex Token and the section ID see: https://blog.example");

			Console.WriteLine("==============================");
			Console.WriteLine("Options: ");
			Console.WriteLine("  -u        URL of you Plex Media Server, Port has to be included, usually 32400");
			Console.WriteLine("  -t        your Plex Token");
			Console.WriteLine("  -s        section ID of the media library, you want to import the playlist to");
			Console.WriteLine("  -r        path of the playlist on the server, that should be imported to Plex");
			Console.WriteLine("  -f        local path of a playlist that should be converted and imported");
			Console.WriteLine("  -d        local folder of playlists that should be converted and imported");
			Console.WriteLine("  -o        current path of tracks in your playlist that should be replaced with the server path");
			Console.WriteLine("  -n        path of the tracks on you server");
			Console.WriteLine("  -p        option to pause the program after the playlist conversion");
			Console.WriteLine("  -l        option to enable more detailed logging");
			Console.WriteLine("  -h        prints this help");
			Console.WriteLine("==============================");
			Console.WriteLine("Alternatively use the config.ini to provide the required values.");
			Console.WriteLine("You can always override values from the config.ini by using the command line options.");
			Console.WriteLine("==============================");
			Console.WriteLine("Press any key to close the program!");
			// Console.ReadKey throws InvalidOperationException when console input is redirected.
			Console.ReadKey();
		}
	}
}
