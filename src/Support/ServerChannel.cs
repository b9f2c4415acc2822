using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Support
{
	/// <summary>
	/// Sends one text to the server on the loopback admin port and reads its reply. The reply's
	/// first line is "OK" or "ERROR ..."; the lines after it are the payload (for GetUsers one
	/// User line per user).
	/// </summary>
	internal static class ServerChannel
	{
		/// <summary>The server's admin port on 127.0.0.1.</summary>
		internal const int AdminPort = 47100;

		/// <summary>The payload of the last reply (without the status line), lines joined with
		/// Environment.NewLine; empty when the last send failed.</summary>
		internal static string LastReply = string.Empty;

		/// <summary>
		/// True when the server answered "OK". Throws when no server is listening.
		/// </summary>
		internal static bool Send(string text)
		{
			ServerChannel.LastReply = string.Empty;
			string reply;
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, ServerChannel.AdminPort);
				NetworkStream stream = client.GetStream();
				byte[] data = Encoding.UTF8.GetBytes(text);
				stream.Write(data, 0, data.Length);
				// The half-close tells the server the whole command has arrived.
				client.Client.Shutdown(SocketShutdown.Send);
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					reply = reader.ReadToEnd();
				}
			}
			string[] lines = reply.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length == 0)
			{
				return false;
			}
			ServerChannel.LastReply = string.Join(Environment.NewLine, lines, 1, lines.Length - 1);
			return lines[0] == "OK";
		}
	}
}
