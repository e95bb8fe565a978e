/*
 * Sends one upload request per playlist name to the server. It combines settings copied from
 * Config at construction with the name passed to MakeRequests, and prints the status code and
 * description when a response exists.
 */
using System;
using System.Net;

namespace PlexPlaylistImporter
{
	internal class PlexRequest
	{
		private readonly string _plexUrl;
		private readonly string _sectionId;
		private readonly string _playListPath;
		private readonly string _plexToken;
		private string _playList;

		internal PlexRequest(Config config)
		{
			this._plexUrl = config.PlexUrl;
			this._sectionId = config.SectionId;
			this._playListPath = config.RemotePlayListPath;
			this._plexToken = config.PlexToken;
			this._playList = string.Empty;
		}

		internal void MakeRequests(string playList)
		{
			this._playList = playList;

			if (RequestPlexPlaylistCreation(out HttpWebResponse response))
			{
				if (response == null)
				{
					return;
				}

				Console.WriteLine(response.StatusCode.ToString() + " - " + response.StatusDescription);
				response.Close();
			}
		}

		private bool RequestPlexPlaylistCreation(out HttpWebResponse response)
		{
			response = null;

			try
			{
				// The path is the remote path plus the file name with nothing between them, e.g.
				// /music/ + a.m3u gives /music/a.m3u. The token is appended only after logging, so
				// the log shows ***.
				string requestUrl = _plexUrl + "/playlists/upload?sectionID=" + _sectionId + "&path=" + _playListPath + _playList + "&X-Plex-Token=";
				Logging.WriteLine("RequestURL: " + requestUrl + "***");
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl + _plexToken);
				request.Method = "POST";
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException webError)
			{
				// HTTP error statuses still carry a response, so they return true and their status
				// is printed; other failures print nothing.
				if (webError.Status == WebExceptionStatus.ProtocolError)
				{
					response = (HttpWebResponse)webError.Response;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				response?.Close();

				return false;
			}

			return true;
		}
	}
}
