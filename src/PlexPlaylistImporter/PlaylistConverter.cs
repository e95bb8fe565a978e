namespace PlexPlaylistImporter
{
	internal static class PlaylistConverter
	{
		internal static void Replace(Config config)
		{
			foreach (string file in config.PlayLists)
			{
				ReplaceInFile(config, file);
			}
		}

		private static void ReplaceInFile(Config config, string filePath)
		{
			string fileContent = File.ReadAllText(filePath);

			Console.WriteLine("Creating backup...");
			// An existing backup is kept once the file holds nothing left to convert, so a second
			// run does not replace the original with the already converted text.
			if (!File.Exists(filePath + ".backup") || fileContent.Contains('\\') || fileContent.Contains(config.OldPath))
			{
				File.WriteAllText(filePath + ".backup", fileContent);
			}
			Logging.WriteLine("Original content:");
			Logging.WriteLine(fileContent);
			Logging.WriteLine("");
			Logging.WriteLine("==================================");
			Logging.WriteLine("");

			Console.WriteLine("Correcting path separator...");
			// Backslashes become forward slashes before replacing, so OldPath must be written with
			// '/' to match.
			fileContent = fileContent.Replace('\\', '/');

			// Plain substring replacement, so OldPath also matches inside longer paths.
			fileContent = fileContent.Replace(config.OldPath, config.NewPath);
			Logging.WriteLine("Replaced path:");
			Logging.WriteLine(fileContent);
			Logging.WriteLine("");
			Logging.WriteLine("==================================");
			Logging.WriteLine("");

			Console.WriteLine("Writing file...");
			File.WriteAllText(filePath, fileContent);
		}
	}
}
