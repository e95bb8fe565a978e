/*
 * Reads key=value lines from a settings file and keeps the four required values, plus the optional
 * old and new paths, in a map that Config reads. The constructor seeds the required keys with
 * empty strings. Load replaces them and throws when the file or a required key is absent. It then
 * drops any value starting with '<', so such entries count as unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PlexPlaylistImporter
{
	internal class ConfigFile
	{
		private string _path;
		private readonly Dictionary<string, string> _loadedOptions;

		internal ConfigFile()
		{
			this._loadedOptions = new Dictionary<string, string>
			{
				{ Config.PLEX_URL, String.Empty },
				{ Config.PLEX_TOKEN, String.Empty },
				{ Config.SECTION_ID, String.Empty },
				{ Config.REMOTE_PLAYLIST_PATH, String.Empty }
			};
		}

		internal Dictionary<string, string> LoadedOptions()
		{
			return _loadedOptions;
		}

		internal void Load(string path)
		{
			this._path = path;

			if (!File.Exists(_path))
			{
				throw new FileLoadException("Config file does not exist!");
			}

			// Each line splits at its first '='; a line without '=' is skipped, and a repeated key
			// throws in ToDictionary.
			Dictionary<string, string> configValues =
				File
				.ReadAllLines(_path)
				.Where(l => l.Contains('='))
				.Select(l => l.Split('=', 2))
				.ToDictionary(p => p[0], p => p[1]);

			// Each of the four required keys must be in the file, even if only with a '<' value. A
			// missing key throws even when that value was given on the command line. Keys are not
			// trimmed, so "plexURL " does not match.
			if (!configValues.ContainsKey(Config.PLEX_URL))
			{
				throw new InvalidDataException("Config file does not contain key \"" + Config.PLEX_URL + "\"!");
			}

			if (!configValues.ContainsKey(Config.PLEX_TOKEN))
			{
				throw new InvalidDataException("Config file does not contain key \"" + Config.PLEX_TOKEN + "\"!");
			}

			if (!configValues.ContainsKey(Config.SECTION_ID))
			{
				throw new InvalidDataException("Config file does not contain key \"" + Config.SECTION_ID + "\"!");
			}

			if (!configValues.ContainsKey(Config.REMOTE_PLAYLIST_PATH))
			{
				throw new InvalidDataException("Config file does not contain key \"" + Config.REMOTE_PLAYLIST_PATH + "\"!");
			}

			this._loadedOptions[Config.PLEX_URL] = configValues[Config.PLEX_URL];
			this._loadedOptions[Config.PLEX_TOKEN] = configValues[Config.PLEX_TOKEN];
			this._loadedOptions[Config.SECTION_ID] = configValues[Config.SECTION_ID];
			this._loadedOptions[Config.REMOTE_PLAYLIST_PATH] = configValues[Config.REMOTE_PLAYLIST_PATH];

			// Old and new paths are added only when present, so before placeholder removal the map
			// holds four to six keys.
			if (configValues.ContainsKey(Config.OLD_PATH))
			{
				this._loadedOptions[Config.OLD_PATH] = configValues[Config.OLD_PATH];
			}

			if (configValues.ContainsKey(Config.NEW_PATH))
			{
				this._loadedOptions[Config.NEW_PATH] = configValues[Config.NEW_PATH];
			}

			IEnumerable<string> emptyOptions = this._loadedOptions.Keys.Where(key => this._loadedOptions[key].StartsWith('<'));

			// Keys are removed while the lazy query over Keys is enumerated, which Dictionary
			// allows for Remove.
			foreach (string key in emptyOptions)
			{
				this._loadedOptions.Remove(key);
			}
		}
	}
}
