/*
 * Holds the run settings and fills them in two passes: command-line options first, then the config
 * file only for fields that are still empty, so command-line values take precedence.
 * StoreCommandlineArguments must run first because it decides UseConfigFile, which is set whenever
 * the server URL, token, section ID or remote path is missing. Validate then checks the merged
 * result. The playlist list built here drives both path conversion and the server requests.
 */
using System.Text;

namespace PlexPlaylistImporter
{
	internal class Config
	{

		internal const string OPTION_PLEX_URL = "-u";
		internal const string OPTION_PLEX_TOKEN = "-t";
		internal const string OPTION_SECTIONID = "-s";
		internal const string OPTION_LOCAL_FILE = "-f";
		internal const string OPTION_LOCAL_FOLDER = "-d";
		internal const string OPTION_REMOTE_PATH = "-r";
		internal const string OPTION_OLD_PATH = "-o";
		internal const string OPTION_NEW_PATH = "-n";
		internal const string OPTION_PAUSE = "-p";

		/// <summary>
		/// These are the keys looked up in the config file, and they must match the file's text
		/// exactly.
		/// </summary>
		internal const string PLEX_URL = "plexURL";
		internal const string PLEX_TOKEN = "plexToken";
		internal const string SECTION_ID = "sectionID";
		internal const string REMOTE_PLAYLIST_PATH = "remotePlayListPath";
		internal const string OLD_PATH = "oldPath";
		internal const string NEW_PATH = "newPath";

		internal string PlexUrl { get; set; }

		internal string PlexToken { get; set; }

		internal string SectionId { get; set; }

		internal string RemotePlayListPath { get; set; }

		internal string LocalPlayListFile { get; set; }

		internal string LocalPlayListFolder { get; set; }

		/// <summary>
		/// Playlist file paths to convert and request. The list starts empty and is replaced by a
		/// one-item list for -f or by the folder's files for -d.
		/// </summary>
		internal List<string> PlayLists { get; set; }

		internal string OldPath { get; set; }

		internal string NewPath { get; set; }

		/// <summary>
		/// True when at least one required value was missing from the command line, which tells the
		/// caller to load the config file.
		/// </summary>
		internal bool UseConfigFile { get; private set; }

		/// <summary>
		/// Set by either -o or -n, from the command line or from the file; Validate then requires
		/// both to be present.
		/// </summary>
		internal bool ReplacePath { get; set; }

		internal bool DoPause { get; private set; }

		internal Config()
		{
			this.PlayLists = new List<string>();
		}

		internal void StoreCommandlineArguments(CommandLineArguments arguments)
		{
			UseConfigFile = false;

			if (arguments.Arguments().ContainsKey(OPTION_PLEX_URL))
			{
				this.PlexUrl = arguments.Arguments()[OPTION_PLEX_URL];
			}
			else
			{
				this.UseConfigFile = true;
			}

			if (arguments.Arguments().ContainsKey(OPTION_PLEX_TOKEN))
			{
				this.PlexToken = arguments.Arguments()[OPTION_PLEX_TOKEN];
			}
			else
			{
				this.UseConfigFile = true;
			}

			if (arguments.Arguments().ContainsKey(OPTION_SECTIONID))
			{
				this.SectionId = arguments.Arguments()[OPTION_SECTIONID];
			}
			else
			{
				this.UseConfigFile = true;
			}

			// -f wins over -d: when both are given, only the single file is used and the folder is
			// ignored.
			if (arguments.Arguments().ContainsKey(OPTION_LOCAL_FILE))
			{
				this.LocalPlayListFile = arguments.Arguments()[OPTION_LOCAL_FILE];
				this.PlayLists = new List<string> { LocalPlayListFile };
			}
			else if (arguments.Arguments().ContainsKey(OPTION_LOCAL_FOLDER))
			{
				this.LocalPlayListFolder = arguments.Arguments()[OPTION_LOCAL_FOLDER];
				if (LocalPlayListFolder != null)
				{
					// Directory.GetFiles returns only the folder's top-level files, of any
					// extension, so every file there is treated as a playlist.
					this.PlayLists = new List<string>(Directory.GetFiles(LocalPlayListFolder));
				}
			}

			if (arguments.Arguments().ContainsKey(OPTION_REMOTE_PATH))
			{
				this.RemotePlayListPath = arguments.Arguments()[OPTION_REMOTE_PATH];
			}
			else
			{
				this.UseConfigFile = true;
			}

			if (arguments.Arguments().ContainsKey(OPTION_OLD_PATH))
			{
				this.OldPath = arguments.Arguments()[OPTION_OLD_PATH];
				this.ReplacePath = true;
			}

			if (arguments.Arguments().ContainsKey(OPTION_NEW_PATH))
			{
				this.NewPath = arguments.Arguments()[OPTION_NEW_PATH];
				this.ReplacePath = true;
			}

			if (arguments.Arguments().ContainsKey(OPTION_PAUSE))
			{
				this.DoPause = true;
			}
		}

		internal void StoreConfigFile(ConfigFile configFile)
		{
			// Each field is taken from the file only while it is still null or empty, so a
			// command-line value is never overridden. The ContainsKey check covers placeholder
			// entries that ConfigFile removed.
			if (String.IsNullOrEmpty(this.PlexUrl) && configFile.LoadedOptions().ContainsKey(PLEX_URL))
			{
				this.PlexUrl = configFile.LoadedOptions()[PLEX_URL];
			}

			if (String.IsNullOrEmpty(this.PlexToken) && configFile.LoadedOptions().ContainsKey(PLEX_TOKEN))
			{
				this.PlexToken = configFile.LoadedOptions()[PLEX_TOKEN];
			}

			if (String.IsNullOrEmpty(this.SectionId) && configFile.LoadedOptions().ContainsKey(SECTION_ID))
			{
				this.SectionId = configFile.LoadedOptions()[SECTION_ID];
			}

			if (String.IsNullOrEmpty(this.RemotePlayListPath) && configFile.LoadedOptions().ContainsKey(REMOTE_PLAYLIST_PATH))
			{
				this.RemotePlayListPath = configFile.LoadedOptions()[REMOTE_PLAYLIST_PATH];
			}

			if (String.IsNullOrEmpty(this.OldPath) && configFile.LoadedOptions().ContainsKey(OLD_PATH))
			{
				// Reading either path from the file also turns on replacement, so a file holding
				// oldPath and newPath makes Validate demand -f or -d.
				this.OldPath = configFile.LoadedOptions()[OLD_PATH];
				this.ReplacePath = true;
			}

			if (String.IsNullOrEmpty(this.NewPath) && configFile.LoadedOptions().ContainsKey(NEW_PATH))
			{
				this.NewPath = configFile.LoadedOptions()[NEW_PATH];
				this.ReplacePath = true;
			}

		}

		/// <summary>
		/// Checks the rules in a fixed order and reports only the first failure in
		/// validationMessage. The message is also set on success, and the caller prints it either
		/// way.
		/// </summary>
		internal bool Validate(out string validationMessage)
		{
			if (String.IsNullOrEmpty(PlexUrl))
			{
				validationMessage = "No Plex URL provided! Use option -u or enter the URL in the config file.";
				return false;
			}


			if (String.IsNullOrEmpty(PlexToken))
			{
				validationMessage = "No Plex Token provided! Use option -t or enter the token in the config file.";
				return false;
			}


			if (String.IsNullOrEmpty(SectionId))
			{
				validationMessage = "No section ID provided! Use option -s or enter the section ID in the config file.";
				return false;
			}


			if (String.IsNullOrEmpty(RemotePlayListPath))
			{
				validationMessage = "No remote playlist path provided! Use the option -r or enter the path in the config file.";
				return false;
			}

			if (!CheckReplacementConfiguration())
			{
				validationMessage = "Playlist path replacement configured incorrectly, use option -f/-d, -o and -n or none of them for a proper setup!";
				return false;
			}

			// Covers a -d folder with no files: the replacement check passes on the folder name
			// alone, but there is nothing to convert.
			if (ReplacePath && PlayLists.Count == 0)
			{
				validationMessage = "No local playlist found for conversion.";
				return false;
			}


			validationMessage = "The config is valid!";

			return true;
		}

		/// <summary>
		/// Replacement must be configured all or nothing: a playlist file or folder plus both the
		/// old and new paths, or none of the three. For example, -f list.m3u with -o but no -n
		/// fails, and -o with -n but no -f or -d also fails.
		/// </summary>
		private bool CheckReplacementConfiguration()
		{
			bool hasPlaylistPath = !String.IsNullOrEmpty(LocalPlayListFile) || !String.IsNullOrEmpty(LocalPlayListFolder);

			return (hasPlaylistPath && !String.IsNullOrEmpty(NewPath) && !String.IsNullOrEmpty(OldPath))
				|| (!hasPlaylistPath && String.IsNullOrEmpty(NewPath) && String.IsNullOrEmpty(OldPath));
		}

		public override string ToString()
		{
			StringBuilder stringRepresentation = new StringBuilder();
			stringRepresentation.AppendLine("=== Config ===");

			stringRepresentation.Append("Plex URL: ");
			stringRepresentation.AppendLine(PlexUrl);

			stringRepresentation.Append("Plex Token: ");
			// A non-empty token prints as ***, while a missing one prints as empty.
			stringRepresentation.AppendLine(String.IsNullOrEmpty(PlexToken) ? PlexToken : "***");

			stringRepresentation.Append("Section ID: ");
			stringRepresentation.AppendLine(SectionId);

			stringRepresentation.Append("Remote Playlist Path: ");
			stringRepresentation.AppendLine(RemotePlayListPath);

			stringRepresentation.Append("Use local folder: ");
			// More than one playlist counts as folder mode, so a -d folder holding exactly one
			// file is shown under the single-file heading with that file's path.
			stringRepresentation.AppendLine((PlayLists?.Count > 1).ToString());

			if (PlayLists?.Count > 1)
			{
				stringRepresentation.Append("Local Playlist Folder: ");
				stringRepresentation.AppendLine(LocalPlayListFolder);
			}
			else
			{
				stringRepresentation.Append("Local Playlist File: ");
				if (PlayLists.Count != 0)
				{
					stringRepresentation.AppendLine(PlayLists[0]);
				}
				else
				{
					stringRepresentation.AppendLine();
				}
			}

			if (!String.IsNullOrEmpty(OldPath))
			{
				stringRepresentation.Append("Path in playlist to replace: ");
				stringRepresentation.AppendLine(OldPath);
			}

			if (!String.IsNullOrEmpty(NewPath))
			{
				stringRepresentation.Append("Replacement for path in playlist: ");
				stringRepresentation.AppendLine(NewPath);
			}

			stringRepresentation.Append("Use values from config file: ");
			stringRepresentation.AppendLine(UseConfigFile.ToString());

			stringRepresentation.Append("Replace paths in playlist(s): ");
			stringRepresentation.AppendLine(ReplacePath.ToString());

			stringRepresentation.Append("Do pause after playlist conversion: ");
			stringRepresentation.AppendLine(DoPause.ToString());

			return stringRepresentation.ToString();
		}
	}
}
