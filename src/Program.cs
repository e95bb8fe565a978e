/*
 * Parses arguments and merges them with config.ini when required values are missing. It then
 * validates, optionally rewrites playlist paths, optionally pauses, and sends one upload request
 * per playlist. Each failure prints a message and returns -1.
 */
using PlexPlaylistImporter;

internal class Program
{
	private static int Main(string[] args)
	{
		Config config = new Config();
		CommandLineArguments arguments = new CommandLineArguments();

		// -h is checked on the raw array before parsing, so help shows even alongside invalid
		// options.
		if (args.Contains("-h"))
		{
			Logging.PrintHelp();

			return 0;
		}

		Console.WriteLine("Process CMD args...");
		try
		{
			// Logging is switched on before parsing so that the parser's own argument count is
			// logged.
			if (args.Contains("-l"))
			{
				Logging.Enable();
			}

			arguments.ProcessArguments(args);
		}
		catch (ArgumentException ex)
		{
			Console.WriteLine(ex.Message);

			return -1;
		}
		Logging.WriteLine(arguments.ToString());

		config.StoreCommandlineArguments(arguments);
		Logging.WriteLine("Configured options:");
		Logging.WriteLine(config.ToString());

		if (config.UseConfigFile)
		{
			Console.WriteLine("Loading config file...");
			ConfigFile configFile = new ConfigFile();
			try
			{
				configFile.Load("config.ini");
			}
			catch (FileLoadException ex)
			{
				Console.WriteLine(ex.Message);

				return -1;
			}
			catch (InvalidDataException ex)
			{
				Console.WriteLine(ex.Message);

				return -1;
			}

			config.StoreConfigFile(configFile);
			Logging.WriteLine("Final config:");
			Logging.WriteLine(config.ToString());
		}

		if (!config.Validate(out string validationMessage))
		{
			Console.WriteLine(validationMessage);

			return -1;
		}
		Console.WriteLine(validationMessage);

		if (config.ReplacePath)
		{
			PlaylistConverter.Replace(config);
		}
		else
		{
			Console.WriteLine("No playlist path replacement configured!");
		}

		if (config.DoPause)
		{
			Console.WriteLine("Please upload your corrected playlist to your Plex server and save it under the remote path provided!");
			Console.WriteLine("Press any key to continue...");

			Console.ReadKey();
		}

		PlexRequest request = new PlexRequest(config);

		Console.WriteLine("Send playlist request to Plex...");
		// Only the file name is sent. With no -f or -d the list is empty and no request is made.
		foreach (string file in config.PlayLists)
		{
			request.MakeRequests(new FileInfo(file).Name);
		}

		Console.WriteLine("Press any key to close the program!");
		Console.ReadKey();

		return 0;
	}
}
