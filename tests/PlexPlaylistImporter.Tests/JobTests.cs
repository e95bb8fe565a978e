/*
 * Runs the importer's classes end to end from a per-test temporary folder. Each test writes its
 * own playlists or config.ini there. It then checks one of three results: an exception, the
 * console text captured by swapping Console.Out, or the files left on disk. The upload test also
 * starts the separately built HTTP server from stubs/PlexServer on a free loopback port, so
 * requests cross a real socket. Dispose puts back the console saved at construction and removes
 * the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PlexPlaylistImporter;
using Xunit;

// The tests swap Console.Out and the logging switch is static, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlexPlaylistImporter.Tests
{
	public class JobTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh folder; the
		/// trailing slash lets paths be built by plain concatenation such as _folder +
		/// "config.ini".
		/// </summary>
		private readonly string _folder = Directory.CreateTempSubdirectory().FullName + "/";

		/// <summary>
		/// Saved before any Run swaps the writer, so Dispose can put the real console back.
		/// </summary>
		private readonly TextWriter _console = Console.Out;

		public JobTests()
		{
			// The shipped config.ini, with its placeholders only.
			File.Copy(Path.Combine(AppContext.BaseDirectory, "config.ini"), _folder + "config.ini");
		}

		public void Dispose()
		{
			// Without this, later output would keep going into this test's StringWriter.
			Console.SetOut(_console);
			// The recursive delete also removes list.m3u, its .backup copy and the "empty"
			// subfolder.
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Joins the classes as Program.Main does, without its waits for a key, and returns what
		/// was printed.
		/// </summary>
		private string Run(params string[] args)
		{
			StringWriter output = new StringWriter();
			// From here on every Console.WriteLine made by the importer classes lands in this
			// writer, which is what Run returns.
			Console.SetOut(output);

			CommandLineArguments arguments = new CommandLineArguments();
			arguments.ProcessArguments(args);
			Logging.WriteLine(arguments.ToString());

			Config config = new Config();
			config.StoreCommandlineArguments(arguments);
			Logging.WriteLine(config.ToString());
			// The file is merged after the command line, so it only fills values the options left
			// empty, as ConfigFile_FillsMissingValues checks.
			if (config.UseConfigFile)
			{
				ConfigFile configFile = new ConfigFile();
				configFile.Load(_folder + "config.ini");
				config.StoreConfigFile(configFile);
				Logging.WriteLine(config.ToString());
			}

			// The message is printed whether or not validation passed, so a valid run's output
			// begins with "The config is valid!".
			bool valid = config.Validate(out string validationMessage);
			Console.WriteLine(validationMessage);
			if (valid)
			{
				// Conversion happens before any upload, so the server reads the rewritten track
				// paths.
				if (config.ReplacePath)
				{
					PlaylistConverter.Replace(config);
				}

				PlexRequest request = new PlexRequest(config);
				foreach (string file in config.PlayLists)
				{
					// Only the file name is passed; the logging test shows it joined to the remote
					// path as path=/srv/lists/list.m3u.
					request.MakeRequests(new FileInfo(file).Name);
				}
			}

			return output.ToString();
		}

		private string WritePlaylist()
		{
			// The CRLF endings and backslash path imitate a Windows playlist, which the conversion
			// test expects rewritten to forward slashes.
			File.WriteAllText(_folder + "list.m3u", "#EXTM3U\r\nC:\\Music\\Artist\\a.mp3\r\n");

			return _folder + "list.m3u";
		}

		private static string FreePort()
		{
			// Binding port 0 lets the OS choose an unused loopback port; it is read and released
			// before being returned.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			listener.Stop();

			return port;
		}

		[Fact]
		public void CommandLine_TakesOptionsWithValuesAndFlags()
		{
			CommandLineArguments arguments = new CommandLineArguments();
			arguments.ProcessArguments(new[] { "-u", "http://plex", "-p", "-s", "3" });

			// Count is the number of raw tokens, five here, while Arguments holds three options; a
			// flag such as -p maps to an empty string.
			Assert.Equal(5, arguments.Count());
			Assert.Equal("http://plex", arguments.Arguments()["-u"]);
			Assert.Equal("", arguments.Arguments()["-p"]);
			Assert.Equal("3", arguments.Arguments()["-s"]);
		}

		[Theory]
		[InlineData("Invalid argument: -x", "-x")]
		[InlineData("Invalid argument: value", "-p", "value")]
		[InlineData("Used option -u but provided no value!", "-p", "-u")]
		[InlineData("Option -s provided multiple times!", "-s", "1", "-s", "2")]
		public void CommandLine_RejectsWithItsMessage(string message, params string[] args)
		{
			// Going through Run shows these exceptions escape argument parsing before any config
			// is built.
			ArgumentException error = Assert.Throws<ArgumentException>(() => Run(args));

			Assert.Equal(message, error.Message);
		}

		[Fact]
		public void ConfigFile_FillsMissingValues_IgnoresPlaceholders_CommandLineWins()
		{
			// Values in angle brackets count as absent, so <old> and <new> leave ReplacePath
			// false, while sectionID and remotePlayListPath fill the gaps left by -u and -t.
			File.WriteAllLines(_folder + "config.ini", new[] { "plexURL=http://file", "plexToken=<token>", "sectionID=7", "remotePlayListPath=/srv/lists/", "oldPath=<old>", "newPath=<new>" });

			CommandLineArguments arguments = new CommandLineArguments();
			arguments.ProcessArguments(new[] { "-u", "http://cmd", "-t", "secret" });
			Config config = new Config();
			config.StoreCommandlineArguments(arguments);
			ConfigFile configFile = new ConfigFile();
			configFile.Load(_folder + "config.ini");
			config.StoreConfigFile(configFile);

			Assert.True(config.UseConfigFile);
			Assert.Equal("http://cmd", config.PlexUrl);
			Assert.Equal("secret", config.PlexToken);
			Assert.Equal("7", config.SectionId);
			Assert.Equal("/srv/lists/", config.RemotePlayListPath);
			Assert.False(config.ReplacePath);
		}

		[Fact]
		public void ConfigFile_MissingOrWithoutRequiredKey_IsRejected()
		{
			File.WriteAllLines(_folder + "config.ini", new[] { "plexURL=http://file", "plexToken=t", "sectionID=7" });
			InvalidDataException missingKey = Assert.Throws<InvalidDataException>(() => Run("-u", "http://cmd"));
			Assert.Equal("Config file does not contain key \"remotePlayListPath\"!", missingKey.Message);

			File.Delete(_folder + "config.ini");
			// With no file at all, Load fails with FileLoadException instead of
			// InvalidDataException.
			Assert.Throws<FileLoadException>(() => Run("-u", "http://cmd"));
		}

		[Theory]
		[InlineData("No Plex URL provided! Use option -u or enter the URL in the config file.")]
		[InlineData("No Plex Token provided! Use option -t or enter the token in the config file.", "-u", "http://plex")]
		[InlineData("No section ID provided! Use option -s or enter the section ID in the config file.", "-u", "http://plex", "-t", "secret")]
		[InlineData("No remote playlist path provided! Use the option -r or enter the path in the config file.", "-u", "http://plex", "-t", "secret", "-s", "1")]
		[InlineData("Playlist path replacement configured incorrectly, use option -f/-d, -o and -n or none of them for a proper setup!", "-u", "http://plex", "-t", "secret", "-s", "1", "-r", "/srv/", "-o", "C:/Music")]
		[InlineData("No local playlist found for conversion.", "-u", "http://plex", "-t", "secret", "-s", "1", "-r", "/srv/", "-d", "FOLDER", "-o", "C:/Music", "-n", "/srv/music")]
		[InlineData("The config is valid!", "-u", "http://plex", "-t", "secret", "-s", "1", "-r", "/srv/")]
		public void Validation_NamesTheFirstProblem(string message, params string[] args)
		{
			// Used only by the "FOLDER" case: -d pointing at a folder with no playlists gives the
			// last failure message.
			string emptyFolder = Directory.CreateDirectory(_folder + "empty").FullName;

			string output = Run(args.Select(arg => arg == "FOLDER" ? emptyFolder : arg).ToArray());

			// Trim drops the trailing newline; exact equality also proves nothing else was
			// printed, such as log lines or upload results.
			Assert.Equal(message, output.Trim());
		}

		[Fact]
		public void Conversion_KeepsBackupAndRewritesTrackPaths()
		{
			string playlist = WritePlaylist();
			string[] convert = { "-u", "http://plex", "-t", "secret", "-s", "1", "-r", "/srv/", "-f", playlist, "-o", "C:/Music", "-n", "/srv/music" };

			Run(convert);
			// A second run, as after a refused import, keeps the original in the backup.
			Run(convert);

			Assert.Equal("#EXTM3U\r\nC:\\Music\\Artist\\a.mp3\r\n", File.ReadAllText(playlist + ".backup"));
			// "C:\Music\Artist\a.mp3" becomes "/srv/music/Artist/a.mp3": the prefix is swapped and
			// backslashes become slashes, while the #EXTM3U line stays as it was.
			Assert.Equal("#EXTM3U\r\n/srv/music/Artist/a.mp3\r\n", File.ReadAllText(playlist));
		}

		[Fact]
		public void Import_PostsEachPlaylistAndPrintsTheAnswer()
		{
			string playlist = WritePlaylist();
			string port = FreePort();
			// Assumes both projects build into parallel output folders, so swapping the project
			// segment of the path gives the server's folder.
			string standInDll = AppContext.BaseDirectory.Replace("tests/PlexPlaylistImporter.Tests", "stubs/PlexServer") + "PlexServer.dll";
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			start.ArgumentList.Add(standInDll);
			start.ArgumentList.Add(port);
			start.ArgumentList.Add("secret");
			start.ArgumentList.Add("5");
			using Process standIn = Process.Start(start);
			// The server prints one line once it listens; waiting for it keeps the first POST from
			// reaching a closed port.
			standIn.StandardOutput.ReadLine();

			// -t comes last so each run appends its own token; -r is the test folder because the
			// server opens the received path and answers 400 if it is missing.
			string[] import = { "-u", "http://127.0.0.1:" + port, "-s", "5", "-r", _folder, "-f", playlist, "-o", "C:/Music", "-n", "/srv/music", "-t" };
			string accepted = Run(import.Append("secret").ToArray());
			string refused = Run(import.Append("wrong").ToArray());
			standIn.Kill();
			standIn.WaitForExit();

			// The importer prints status and reason phrase; the server sets only the code, so each
			// phrase is HttpListener's default for 200 or 401.
			Assert.EndsWith("OK - OK" + Environment.NewLine, accepted);
			Assert.EndsWith("Unauthorized - Unauthorized" + Environment.NewLine, refused);
			// Read after exit; the rewritten path shows the server parsed the converted playlist,
			// since a 401 answer returns before reading any file.
			Assert.Contains("/srv/music/Artist/a.mp3", standIn.StandardOutput.ReadToEnd());
		}

		[Fact]
		public void Logging_ShowsEachStepWithTheTokenMasked()
		{
			string playlist = WritePlaylist();
			// Only remotePlayListPath is a real value, so the missing -r is filled from the file,
			// giving the before and after "Remote Playlist Path" lines checked below.
			File.WriteAllLines(_folder + "config.ini", new[] { "plexURL=<url>", "plexToken=<token>", "sectionID=<id>", "remotePlayListPath=/srv/lists/" });
			string port = FreePort();
			Logging.Enable();

			// Nothing listens on the port, so the request fails after its URL is logged.
			string output = Run("-l", "-u", "http://127.0.0.1:" + port, "-t", "secret", "-s", "5", "-f", playlist, "-o", "C:/Music", "-n", "/srv/music");

			Assert.Contains("Number of arguments: 13", output);
			Assert.Contains("-t - ***", output);
			// The first config dump, taken before the file is merged, shows an empty remote path;
			// normalising line endings keeps the check independent of the platform.
			Assert.Contains("Remote Playlist Path: \nUse", output.ReplaceLineEndings("\n"));
			Assert.Contains("Remote Playlist Path: /srv/lists/", output);
			Assert.Contains("Original content:" + Environment.NewLine + "#EXTM3U\r\nC:\\Music", output);
			Assert.Contains("Replaced path:" + Environment.NewLine + "#EXTM3U\r\n/srv/music/Artist/a.mp3", output);
			Assert.Contains("RequestURL: http://127.0.0.1:" + port + "/playlists/upload?sectionID=5&path=/srv/lists/list.m3u&X-Plex-Token=***", output);
			Assert.Contains("Plex Token: ***", output);
			// The token must be masked as *** in the argument, config and URL dumps alike.
			Assert.DoesNotContain("secret", output);
		}
	}
}
