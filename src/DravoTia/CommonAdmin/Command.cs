using System.Text;
using Support;

namespace DravoTia.CommonAdmin
{
	/// <summary>
	/// An admin command for the server, sent as text: one key=value line per member. The user's
	/// name and password are sent packed, in the form a User line stores them, because the server
	/// hands them back in its user list. The other values are plain (the reader splits each line
	/// at the first '=').
	/// </summary>
	internal class Command
	{
		internal enum CommandType
		{
			Shutdown,
			ApplyConditions,
			AddUser,
			EditUser,
			RemoveUser,
			SetPort,
			UpdateSearchCache,
			GetUsers
		}

		internal CommandType commandType;

		internal string userId;

		internal string userName;

		internal string userPassword;

		internal string userDefaultAudioBasePath;

		internal string userDocBasePath;

		internal bool showBookDetails;

		internal bool enabled;

		internal int serverPort;

		internal string ToConfigString()
		{
			StringBuilder text = new StringBuilder();
			text.Append("commandType=").Append(this.commandType.ToString()).Append('\n');
			text.Append("userId=").Append(this.userId).Append('\n');
			text.Append("userName=").Append(SettingsTextCodec.Pack(this.userName ?? string.Empty)).Append('\n');
			text.Append("userPassword=").Append(SettingsTextCodec.Pack(this.userPassword ?? string.Empty)).Append('\n');
			text.Append("userDefaultAudioBasePath=").Append(this.userDefaultAudioBasePath).Append('\n');
			text.Append("userDocBasePath=").Append(this.userDocBasePath).Append('\n');
			text.Append("showBookDetails=").Append(this.showBookDetails.ToString()).Append('\n');
			text.Append("enabled=").Append(this.enabled.ToString()).Append('\n');
			text.Append("serverPort=").Append(this.serverPort.ToString()).Append('\n');
			return text.ToString();
		}
	}

	/// <summary>
	/// The notes metadata of one book (MetaNotesWorker's result for a MetaNotesItem), sent to the
	/// server as key=value lines.
	/// </summary>
	internal class FileMetadataResponse
	{
		/// <summary>The book's key (BookRecord.Key).</summary>
		internal string key;

		/// <summary>Number of tracks (ImportResult.EntryCount).</summary>
		internal int entryCount;

		/// <summary>Total duration in seconds (ImportResult.TotalSeconds).</summary>
		internal long duration;

		/// <summary>Total size in bytes (ImportResult.TotalBytes).</summary>
		internal long size;

		internal string ToConfigString()
		{
			StringBuilder text = new StringBuilder();
			text.Append("key=").Append(SettingsTextCodec.Pack(this.key ?? string.Empty)).Append('\n');
			text.Append("entryCount=").Append(this.entryCount.ToString()).Append('\n');
			text.Append("duration=").Append(this.duration.ToString()).Append('\n');
			text.Append("size=").Append(this.size.ToString()).Append('\n');
			return text.ToString();
		}
	}
}
