// A stand-in for Plex Media Server, which can't be had here. It answers only the request that
// PlexPlaylistImporter sends: POST /playlists/upload?sectionID=S&path=P&X-Plex-Token=T.
// Started as: dotnet run --project stubs/PlexServer -- PORT TOKEN SECTIONID
using System.Net;

internal class Program
{
	private static void Main(string[] args)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
		listener.Start();
		Console.WriteLine("Plex stand-in listening on http://127.0.0.1:" + args[0] + "/");

		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			context.Response.StatusCode = Answer(context.Request, args[1], args[2]);
			context.Response.Close();
		}
	}

	private static int Answer(HttpListenerRequest request, string token, string sectionId)
	{
		if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/playlists/upload")
		{
			return 404;
		}

		if (request.QueryString["X-Plex-Token"] != token)
		{
			return 401;
		}

		string path = request.QueryString["path"];
		if (request.QueryString["sectionID"] != sectionId || !File.Exists(path))
		{
			return 400;
		}

		List<string> tracks = File.ReadAllLines(path).Where(line => line.Length > 0 && !line.StartsWith('#')).ToList();
		Console.WriteLine("Imported playlist " + path + " into section " + sectionId + " with " + tracks.Count + " tracks:");
		foreach (string track in tracks)
		{
			Console.WriteLine(track);
		}

		return 200;
	}
}
