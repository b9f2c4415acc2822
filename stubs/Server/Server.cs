// STAND-IN for the library server (LibraryServer.exe in the runtime archive Runtime.zip), which
// this machine does not have. It serves only the admin channel that AlteNix uses: it listens on
// 127.0.0.1 (port 47100, or the first argument), reads one command text per connection (the
// key=value lines of DravoTia.CommonAdmin.Command / FileMetadataResponse .ToConfigString()) and
// answers "OK" or "ERROR <reason>" on the first line, followed by the payload (GetUsers: one
// AlteNix User line per user). The accounts are kept in ServerAccounts.txt in AlteNix's data
// folder, beside (not in) the runtime folder, whose hash AlteNix checks at start: one User line per
// account, read at start and rewritten after each change. Sections of a line that no admin command
// carries (bookmarks among them) stay on it. Everything else is kept in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LibraryServer
{
	internal static class Server
	{
		private const int DefaultAdminPort = 47100;

		/// <summary>
		/// One account. Name and password stay in the packed form the command carries, which is the
		/// form a User line stores them in.
		/// </summary>
		private class Account
		{
			internal string Id;
			internal string Name;
			internal string Password;
			internal string DefaultAudioBasePath;
			internal string DocBasePath;
			internal bool ShowBookDetails;
			internal bool Enabled;
			/// <summary>Sections of the User line that no admin command carries, as they were.</summary>
			internal List<string> Others = new List<string>();
		}

		/// <summary>The data folder is the parent of the runtime folder this program runs from.</summary>
		private static readonly string accountsFile = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(Server).Assembly.Location)), "ServerAccounts.txt");

		private static readonly List<Account> accounts = new List<Account>();

		private static int nextId = 1;

		/// <summary>The listening port of the library (SetPort).</summary>
		private static int libraryPort;

		/// <summary>Book key → "entryCount,duration,size" (file metadata sent by AlteNix).</summary>
		private static readonly Dictionary<string, string> fileMetadata = new Dictionary<string, string>();

		private static int searchCacheUpdates;

		private static bool stopping;

		private static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : DefaultAdminPort;
			LoadAccounts();
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			while (!stopping)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					string request = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
					string reply;
					try
					{
						reply = Handle(ReadPairs(request));
					}
					catch (Exception ex)
					{
						reply = "ERROR " + ex.Message;
					}
					byte[] data = Encoding.UTF8.GetBytes(reply + "\n");
					stream.Write(data, 0, data.Length);
				}
			}
			listener.Stop();
			return 0;
		}

		/// <summary>
		/// Reads the accounts file's User lines: the fields the admin commands carry, and every other
		/// section kept as it is.
		/// </summary>
		private static void LoadAccounts()
		{
			if (!File.Exists(accountsFile))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(accountsFile))
			{
				if (line.Length == 0)
				{
					continue;
				}
				Account account = new Account();
				foreach (string section in line.Split('^'))
				{
					int at = section.IndexOf('=');
					string value = at > 0 ? section.Substring(at + 1) : string.Empty;
					switch (at > 0 ? section.Substring(0, at) : string.Empty)
					{
						case "Name": account.Name = value; break;
						case "Password": account.Password = value; break;
						case "DefaultAudioBasePath": account.DefaultAudioBasePath = value; break;
						case "DocBasePath": account.DocBasePath = value; break;
						case "Enabled": account.Enabled = bool.Parse(value); break;
						case "ShowBookDetails": account.ShowBookDetails = bool.Parse(value); break;
						case "Id": account.Id = value; nextId = Math.Max(nextId, int.Parse(value) + 1); break;
						default: account.Others.Add(section); break;
					}
				}
				accounts.Add(account);
			}
		}

		private static string SaveAccounts()
		{
			File.WriteAllLines(accountsFile, accounts.ConvertAll(UserLine));
			return "OK";
		}

		/// <summary>Splits each line at its first '='.</summary>
		private static Dictionary<string, string> ReadPairs(string text)
		{
			Dictionary<string, string> pairs = new Dictionary<string, string>();
			foreach (string line in text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int at = line.IndexOf('=');
				if (at > 0)
				{
					pairs[line.Substring(0, at)] = line.Substring(at + 1);
				}
			}
			return pairs;
		}

		private static string Value(Dictionary<string, string> pairs, string key)
		{
			string value;
			return pairs.TryGetValue(key, out value) ? value : string.Empty;
		}

		private static string Handle(Dictionary<string, string> pairs)
		{
			if (!pairs.ContainsKey("commandType"))
			{
				if (!pairs.ContainsKey("key"))
				{
					return "ERROR unknown request";
				}
				fileMetadata[Value(pairs, "key")] = Value(pairs, "entryCount") + "," + Value(pairs, "duration") + "," + Value(pairs, "size");
				return "OK";
			}
			string name = Value(pairs, "userName");
			Account account;
			switch (Value(pairs, "commandType"))
			{
				case "Shutdown":
					stopping = true;
					return "OK";
				case "ApplyConditions":
					// The licence server refuses: this stand-in grants no licence.
					return "ERROR licence conditions refused";
				case "AddUser":
					if (FindByName(name) != null)
					{
						return "ERROR user exists: " + name;
					}
					account = new Account { Id = (nextId++).ToString() };
					Fill(account, pairs);
					accounts.Add(account);
					return SaveAccounts();
				case "EditUser":
					account = accounts.Find(a => a.Id == Value(pairs, "userId"));
					if (account == null)
					{
						return "ERROR no user with id " + Value(pairs, "userId");
					}
					Account other = FindByName(name);
					if (other != null && other != account)
					{
						return "ERROR user exists: " + name;
					}
					Fill(account, pairs);
					return SaveAccounts();
				case "RemoveUser":
					account = FindByName(name);
					if (account == null)
					{
						return "ERROR no user " + name;
					}
					accounts.Remove(account);
					return SaveAccounts();
				case "SetPort":
					libraryPort = int.Parse(Value(pairs, "serverPort"));
					return "OK";
				case "UpdateSearchCache":
					searchCacheUpdates++;
					return "OK";
				case "GetUsers":
					StringBuilder reply = new StringBuilder("OK");
					foreach (Account a in accounts)
					{
						reply.Append('\n').Append(UserLine(a));
					}
					return reply.ToString();
				default:
					return "ERROR unknown command " + Value(pairs, "commandType");
			}
		}

		private static Account FindByName(string name)
		{
			return accounts.Find(a => a.Name == name);
		}

		private static void Fill(Account account, Dictionary<string, string> pairs)
		{
			account.Name = Value(pairs, "userName");
			account.Password = Value(pairs, "userPassword");
			account.DefaultAudioBasePath = Value(pairs, "userDefaultAudioBasePath");
			account.DocBasePath = Value(pairs, "userDocBasePath");
			account.ShowBookDetails = bool.Parse(Value(pairs, "showBookDetails"));
			account.Enabled = bool.Parse(Value(pairs, "enabled"));
		}

		/// <summary>
		/// The base-settings line AlteNix.User reads: sections split on '^', each key=value, with
		/// the key names of User.cs.
		/// </summary>
		private static string UserLine(Account a)
		{
			return "Name=" + a.Name
				+ "^Password=" + a.Password
				+ "^DefaultAudioBasePath=" + a.DefaultAudioBasePath
				+ "^DocBasePath=" + a.DocBasePath
				+ "^Enabled=" + a.Enabled.ToString()
				+ "^ShowBookDetails=" + a.ShowBookDetails.ToString()
				+ "^Id=" + a.Id
				+ string.Concat(a.Others.ConvertAll(section => "^" + section));
		}
	}
}
