/*
 * Parses the raw argument array into a map from option to value and rejects any token outside a
 * fixed set. Three options are bare flags stored with an empty value. Every other option takes the
 * next token as its value, so parsing walks the array in steps of one or two. The configuration
 * step reads the map afterwards.
 */
using System.Text;

namespace PlexPlaylistImporter
{
	internal class CommandLineArguments
	{
		private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>();

		private int _count = 0;

		internal int Count()
		{
			return _count;
		}

		internal Dictionary<string, string> Arguments()
		{
			return _arguments;
		}

		internal void ProcessArguments(string[] arguments)
		{
			_count = arguments.Length;

			Logging.WriteLine($"Number of arguments: {arguments.Length}");
			string[] validArguments = new string[]
			{
				"-f",
				"-d",
				"-o",
				"-n",
				"-u",
				"-t",
				"-s",
				"-r",
				"-p",
				"-l",
				"-h"
			};

			int i = 0;
			while (i < arguments.Length)
			{
				if (!validArguments.Contains(arguments[i]))
				{
					throw new ArgumentException("Invalid argument: " + arguments[i]);
				}

				if (arguments[i].Equals("-p") || arguments[i].Equals("-l") || arguments[i].Equals("-h"))
				{
					// A repeated flag reaches Add with a key that already exists, which throws
					// ArgumentException just like the explicit duplicate check below.
					this._arguments.Add(arguments[i], "");
					i += 1;
				}
				else
				{
					if ((arguments.Length == 1) || (arguments.Length == i + 1))
					{
						throw new ArgumentException("Used option " + arguments[i] + " but provided no value!");
					}
					else if (_arguments.ContainsKey(arguments[i]))
					{
						throw new ArgumentException("Option " + arguments[i] + " provided multiple times!");
					}

					this._arguments.Add(arguments[i], arguments[i + 1]);
					i += 2;
				}
			}
		}

		public override string ToString()
		{
			StringBuilder stringRepresentation = new StringBuilder();

			foreach (KeyValuePair<string, string> pair in _arguments)
			{
				// The token's value is replaced by *** so that logged argument lists never show
				// it.
				string value = pair.Key.Equals("-t") ? "***" : pair.Value;
				stringRepresentation.AppendLine($"{pair.Key} - {value}");
			}

			return stringRepresentation.ToString();
		}
	}
}
