/*
 * Drives AppController's server management end to end: unpacking the runtime, launching the
 * process, adding, editing, listing and removing users, setting the port and stopping. Private
 * static fields are swapped by reflection so the runtime files and the status log live in a temp
 * folder, and the originals are put back in finally. Two further tests check that commands and the
 * apply-conditions call return false when no server is running or no credentials file exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Support;
using Xunit;

namespace AlteNix.Tests
{
	/// <summary>
	/// Server jobs through AppController against the stand-in server unpacked from Runtime.zip.
	/// </summary>
	public class ServerTests
	{
		private static FieldInfo Field(string name)
		{
			return typeof(AppController).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
		}

		private static string[] ListUsers()
		{
			Assert.True(AppController.RequestUserList());
			// The reply to the list request is kept in ServerChannel.LastReply and parsed here;
			// names are sorted for a stable comparison.
			return AppController.LoadUsers(ServerChannel.LastReply).Keys.OrderBy(n => n).ToArray();
		}

		[Fact]
		public void ServerStartsKeepsUsersAndStops()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ServerTests" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			object runtimeFolder = Field("runtimeFolder").GetValue(null), statusFile = Field("statusFile").GetValue(null);
			try
			{
				AppController.Config = AppController.Config ?? new AppSettings();
				Field("runtimeFolder").SetValue(null, Path.Combine(dir, "Runtime"));
				Field("statusFile").SetValue(null, new RotatingLogFile(Path.Combine(dir, "status.txt"), 10));
				// Unpacks Runtime.zip from beside AlteNix.exe, then starts the server from it.
				AppController.RefreshRuntime();
				Assert.True(AppController.LaunchServer());
				Process server = (Process)Field("serverProcess").GetValue(null);
				// Polls up to 100 times at 100 ms, about ten seconds, until UpdateSearchCache
				// returns true.
				for (int i = 0; i < 100 && !AppController.UpdateSearchCache(); i++)
				{
					Thread.Sleep(100);
				}

				Assert.True(AppController.AddUser("alice", "p=w^1", "/audio", "/docs", true, false));
				Assert.True(AppController.AddUser("bob", "x", "", "", false, true));
				// A second "bob" is refused as a duplicate name.
				Assert.False(AppController.AddUser("bob", "y", "", "", false, true));
				// Blank names are refused before anything is sent.
				Assert.False(AppController.AddUser(" ", "x", "", "", false, true));
				Assert.False(AppController.RemoveUser(""));
				Assert.Equal(new[] { "alice", "bob" }, ListUsers());
				User alice = AppController.Users["alice"];
				Assert.Same(alice, AppController.FindUserByName("alice"));
				Assert.Equal(new object[] { "p=w^1", "/audio", "/docs", true, false },
					new object[] { alice.GetPassword(), alice.GetDefaultAudioBasePath(), alice.GetDocBasePath(), alice.ShowBookDetails, alice.Enabled });

				// Editing by Id renames bob to robert and keeps his other settings.
				Assert.True(AppController.EditUser(AppController.Users["bob"].Id, "robert", "x", "", "", false, true));
				Assert.Equal(new[] { "alice", "robert" }, ListUsers());
				Assert.True(AppController.RemoveUser("alice"));
				Assert.Equal(new[] { "robert" }, ListUsers());
				Assert.True(AppController.SetServerPort());

				AppController.StopServer();
				Assert.True(server.HasExited);
				// After StopServer the process has exited and the stored process is cleared.
				Assert.Null(Field("serverProcess").GetValue(null));
			}
			finally
			{
				Field("runtimeFolder").SetValue(null, runtimeFolder);
				Field("statusFile").SetValue(null, statusFile);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void CommandsFailWithoutServer()
		{
			AppController.Config = AppController.Config ?? new AppSettings();
			Assert.False(AppController.SetServerPort());
			Assert.False(AppController.RequestServerShutdown(100));
		}

		[Fact]
		public void ApplyConditionsRefusedWithoutCredentials()
		{
			AppController.DataFolder = AppController.DataFolder ?? Path.GetTempPath();
			// A fresh GUID file name ensures that the credentials file does not exist.
			AppPaths.CredentialsFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");
			Assert.False(AppController.SendApplyConditions());
		}
	}
}
