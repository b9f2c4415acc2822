/*
 * Holds process-wide state for startup, logging, the status file and the background server.
 * Startup builds the data folder tree, opens the append-mode log and reads the latest status
 * backup. It then re-extracts the runtime folder when that backup's version or folder hash doesn't
 * match, and finally wires logging of app events. SaveStatusFile writes settings, the server
 * process id and the runtime hash back, and LoadStatusFile reads them on the next start. The Send*
 * methods pass admin commands to the server through ServerChannel. Startup has to run first,
 * because the other members use the paths and the writer it sets.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using AlteNix;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Net;
using System.Text;
using System.Threading;
using Cryptography;
using UiStrings = App2.UiStrings;

namespace Support
{
	internal static class AppController
	{
		/// <summary>
		/// Root of every other folder; CreateDataSubfolder and the runtime and credentials paths
		/// are all built from it, so it must be set first.
		/// </summary>
		internal static string DataFolder;

		private static string runtimeFolder;

		private static string dataPath;

		internal static string CacheFolder;

		internal static string LogFolder;

		private static string configFolder;

		internal const string QueryFileExtension = ".qry";

		internal static string ExportFolder;

		internal static string LogFilePath;

		/// <summary>
		/// Doubles as the lock object in LogMessage; it is null before Startup and after
		/// ShutdownApp.
		/// </summary>
		internal static StreamWriter LogWriter;

		/// <summary>
		/// Multicast delegate updated lock-free by AddLogListener and RemoveLogListener.
		/// </summary>
		private static EventHandler<LogEventArgs> logEvent;

		private const string FileVersionPrefix = "FileVersion:";

		private const string ProgramSettingsPrefix = "ProgramSettings:";

		private const string ViewManagerPrefix = "ViewManager:";

		private const string BookDetailsManagerPrefix = "BookDetailsManager";

		private const string LastProcessIdPrefix = "LastDotNetProcessID:";

		private const string WebSiteHashPrefix = "webSiteHash:";

		internal static DateTime StartTime = DateTime.Now;

		internal static AppSettings Config = null;

		private static bool debugMode = false;

		private static readonly string statusFileName = UiStrings.StatusFileName();

		private static RotatingLogFile statusFile = null;

		internal static bool IsRunning = true;

		/// <summary>
		/// Every line written to the log file is also kept here in memory for the life of the
		/// process.
		/// </summary>
		internal static List<string> LogLines = new List<string>();

		internal static bool LogOpen = false;

		/// <summary>
		/// The last line LogMessage formed. A new line identical to it, timestamp included, is
		/// dropped, so the same text is suppressed only within one timestamp value.
		/// </summary>
		private static string lastLogLine = string.Empty;

		/// <summary>
		/// Starts true and becomes false only when the status file records the current file
		/// version, so a missing or older status file forces a runtime refresh.
		/// </summary>
		private static bool runtimeOutdated = true;

		/// <summary>
		/// -1 means no hash is known; SaveStatusFile omits the hash line in that case.
		/// </summary>
		private static int runtimeHash = -1;

		internal static bool ShutdownRequested = false;

		/// <summary>
		/// Set only by LaunchServer outside debug mode; cleared once the process has exited or been
		/// killed.
		/// </summary>
		private static Process serverProcess = null;

		/// <summary>
		/// Keyed by user name, as filled by LoadUsers.
		/// </summary>
		internal static Dictionary<string, User> Users = new Dictionary<string, User>();

		/// <summary>
		/// Calls to this method are dropped unless DEBUG is defined where they are made, so
		/// debugMode stays false in other builds.
		/// </summary>
		[Conditional("DEBUG")]
		internal static void EnableDebugMode()
		{
			AppController.debugMode = true;
		}

		internal static bool IsDebugMode()
		{
			return AppController.debugMode;
		}

		/// <summary>
		/// The path is written through ref into the caller's field; CreateDirectory does nothing if
		/// the folder already exists.
		/// </summary>
		private static void CreateDataSubfolder(ref string folder, string subdir)
		{
			folder = Path.Combine(AppController.DataFolder, subdir);
			Directory.CreateDirectory(folder);
		}

		internal static void Startup()
		{
			// Environment and folder setup comes first, since CreateDataSubfolder combines paths
			// with DataFolder.
			AppController.DataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + UiStrings.DataFolderSuffix();
			Directory.CreateDirectory(AppController.DataFolder);
			Directory.SetCurrentDirectory(AppController.DataFolder);
			Bootstrapper.Initialize();
			AppPaths.CredentialsFilePath = AppController.DataFolder + UiStrings.CredentialsFileName();
			AppController.CreateDataSubfolder(ref AppController.LogFolder, UiStrings.LogFolderName());
			AppController.CreateDataSubfolder(ref AppController.ExportFolder, UiStrings.ExportFolderName());
			AppController.CreateDataSubfolder(ref AppController.configFolder, UiStrings.ConfigFolderName());
			AppController.CreateDataSubfolder(ref AppController.dataPath, UiStrings.DataFolderName());
			AppController.CreateDataSubfolder(ref AppController.CacheFolder, UiStrings.CacheFolderName());
			AppController.runtimeFolder = AppController.DataFolder + UiStrings.RuntimeFolderSuffix();
			AppController.LogFilePath = AppController.LogFolder + UiStrings.LogFilePrefix() + DateTime.Now.ToString(UiStrings.LogFileDateFormat()) + UiStrings.LogFileExtension();
			// The writer appends and LogOpen is set to true before the first LogFormatted call;
			// without both, LogMessage would skip writing the file.
			AppController.LogWriter = new StreamWriter(AppController.LogFilePath, true);
			AppController.LogOpen = true;
			AppController.StartTime = DateTime.Now;
			AppController.LogFormatted(UiStrings.StartupLogFormat(), new object[]
			{
				UiStrings.ProgramName(),
				CollectionHelpers.GetFileVersion(),
				AppController.debugMode ? UiStrings.DebugTag() : string.Empty,
				DateFormatter.FormatDate(Timestamp.BuildAt)
			});
			AppController.LogMessage(UiStrings.BuildInfoPrefix() + BuildInfo.GetDescription());
			// statusFile must exist before LoadStatusFile runs. The load has to happen before the
			// runtime check, because it sets runtimeOutdated and runtimeHash. Its boolean result
			// is not used here.
			AppController.statusFile = new RotatingLogFile(AppController.GetStatusFilePath(), 10);
			AppController.LoadStatusFile();
			int currentHash = AppController.ComputeRuntimeHash();
			// The runtime is refreshed on a version mismatch, on a missing folder, or when the
			// current hash differs from the stored one. If the folder is missing, currentHash is
			// -1.
			if (AppController.runtimeOutdated || !Directory.Exists(AppController.runtimeFolder) || currentHash != AppController.runtimeHash)
			{
				AppController.RefreshRuntime();
			}
			// Falls back to default settings when the status file had no readable program settings
			// line.
			if (AppController.Config == null)
			{
				AppController.Config = new AppSettings();
			}
			FieldNameRegistry.Initialize();
			AppEvents.Start();
			AppEvents.AddStartedListener(new EventHandler<AppEventArgs>(AppController.OnAppEventStarted));
			AppEvents.AddCompletedListener(new EventHandler<AppEventArgs>(AppController.OnAppEventCompleted));
			SplashScreen.DataPath = AppController.dataPath;
			if (AppController.Config.AutoSearch)
			{
				SplashScreen.ShowSplashScreen(AppController.Config.Bounds.Rectangle);
			}
			SplashScreen.SetStatus(UiStrings.StartingStatus());
		}

		private static void OnAppEventStarted(object sender, AppEventArgs e)
		{
			string text = UiStrings.EventStartedPrefix() + e.GetEvent().Title;
			if (!string.IsNullOrEmpty(e.GetEvent().Details))
			{
				text = text + UiStrings.EventDetailSeparator() + e.GetEvent().Details;
			}
			text += UiStrings.EventLogSuffix();
			AppController.LogMessage(text);
		}

		/// <summary>
		/// TimeSpan.MinValue marks an event with no measured duration, so that part is left out of
		/// the log line.
		/// </summary>
		private static void OnAppEventCompleted(object sender, AppEventArgs e)
		{
			string text = UiStrings.EventCompletedPrefix() + e.GetEvent().Title;
			if (!string.IsNullOrEmpty(e.GetEvent().Details))
			{
				text = text + UiStrings.EventDetailSeparator() + e.GetEvent().Details;
			}
			if (e.GetEvent().Duration != TimeSpan.MinValue)
			{
				text = text + UiStrings.EventDurationSeparator() + DateFormatter.FormatDuration(e.GetEvent().Duration, true);
			}
			text += UiStrings.EventLogSuffix();
			AppController.LogMessage(text);
		}

		/// <summary>
		/// Returns -1 when the folder doesn't exist, the same marker used for an unknown hash.
		/// </summary>
		private static int ComputeRuntimeHash()
		{
			int result = -1;
			if (Directory.Exists(AppController.runtimeFolder))
			{
				result = FolderHasher.ComputeHash(AppController.BuildFolderSignature(AppController.runtimeFolder));
			}
			return result;
		}

		/// <summary>
		/// Files are sorted by full path and subfolders by name, so the same folder contents always
		/// give the same string whatever order the file system returns. Each file adds its path
		/// relative to runtimeFolder, its length and its UTC write ticks, so renaming, resizing or
		/// touching any file changes the hash. The recursive call for subfolders still strips
		/// runtimeFolder, not root, so nested paths stay relative to the top folder.
		/// </summary>
		private static string BuildFolderSignature(string root)
		{
			string text = string.Empty;
			IEnumerable<string> files = from fl in Directory.GetFiles(root, UiStrings.AllFilesPattern(), SearchOption.TopDirectoryOnly) orderby fl
			select fl;
			foreach (string file in files)
			{
				FileInfo fileInfo = new FileInfo(file);
				text = string.Concat(new string[]
				{
					text, 
					UiStrings.SignatureFilePrefix(), 
					fileInfo.FullName.Substring(AppController.runtimeFolder.Length), 
					UiStrings.SignatureLengthSeparator(), 
					fileInfo.Length.ToString(), 
					UiStrings.SignatureTimeSeparator(), 
					fileInfo.LastWriteTimeUtc.Ticks.ToString()
				});
			}
			IEnumerable<string> subfolders = from dr in Directory.GetDirectories(root) orderby dr
			select dr;
			foreach (string subfolder in subfolders)
			{
				text += AppController.BuildFolderSignature(subfolder);
			}
			return text;
		}

		/// <summary>
		/// Any step that fails logs the error, shows a message and returns before runtimeHash is
		/// updated, so the previously stored hash is kept.
		/// </summary>
		internal static void RefreshRuntime()
		{
			string message;
			try
			{
				if (Directory.Exists(AppController.runtimeFolder))
				{
					Directory.Delete(AppController.runtimeFolder, true);
				}
			}
			catch (Exception ex)
			{
				AppController.LogMessage(UiStrings.DeleteRuntimeErrorPrefix() + AppController.runtimeFolder + UiStrings.DeleteRuntimeErrorSeparator() + ex.Message);
				MainForms.MessageDialogs.ShowMessage(MainForms.MainWindow, UiStrings.DeleteRuntimeErrorMessage(), MessageBoxIcon.Hand);
				return;
			}
			// The archive is looked up next to the executing assembly, not in the data folder.
			DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
			string path = Path.Combine(directoryInfo.FullName, UiStrings.RuntimeArchiveName());
			if (!File.Exists(path))
			{
				message = UiStrings.RuntimeArchiveMissingMessage();
				AppController.LogMessage(message);
				MainForms.MessageDialogs.ShowMessage(MainForms.MainWindow, message, MessageBoxIcon.Hand);
				return;
			}
			try
			{
				ZipExtractor extractor = new ZipExtractor(path, ZipExtractor.ExtractMode.Overwrite);
				extractor.ExtractTo(AppController.runtimeFolder);
			}
			catch (Exception ex)
			{
				AppController.LogMessage(UiStrings.ExtractRuntimeErrorPrefix() + AppController.runtimeFolder + UiStrings.ExtractRuntimeErrorMiddle() + AppController.runtimeFolder + UiStrings.ExtractRuntimeErrorSeparator() + ex.Message);
				MainForms.MessageDialogs.ShowMessage(MainForms.MainWindow, UiStrings.ExtractRuntimeErrorMessage(), MessageBoxIcon.Hand);
				return;
			}
			// The hash is recomputed only after a successful extract, so SaveStatusFile later
			// records a hash that matches the fresh contents.
			AppController.runtimeHash = AppController.ComputeRuntimeHash();
		}

		internal static string GetRuntimeFolder()
		{
			return AppController.runtimeFolder;
		}

		internal static string GetDataPath()
		{
			return AppController.dataPath;
		}

		/// <summary>
		/// Depends on dataPath, which Startup sets; calling this earlier yields a path built from
		/// null.
		/// </summary>
		private static string GetStatusFilePath()
		{
			return AppController.dataPath + UiStrings.PathSeparator() + AppController.statusFileName;
		}

		internal static string GetConfigFolder()
		{
			return AppController.configFolder;
		}

		internal static void LogFormatted(string format, params object[] args)
		{
			AppController.LogMessage(string.Format(format, args));
		}

		/// <summary>
		/// Carriage returns and line feeds are replaced so every message stays on one log line,
		/// which keeps LogLines and the file in step line for line.
		/// </summary>
		internal static void LogMessage(string text)
		{
			text = text.Replace(UiStrings.CarriageReturn(), UiStrings.LineBreakReplacement()).Replace(UiStrings.LineFeed(), UiStrings.LineBreakReplacement());
			string line = DateFormatter.FormatTimestamp(DateTime.Now) + UiStrings.LogTimestampSeparator() + text;
			if (line == AppController.lastLogLine)
			{
				return;
			}
			// The duplicate check is updated even when the log is closed, so a message logged
			// after shutdown still blocks an identical one in the same timestamp.
			AppController.lastLogLine = line;
			if (AppController.LogOpen && AppController.LogWriter != null)
			{
				try
				{
					object logLock;
					// The lock covers both the list and the file, so concurrent callers cannot
					// interleave the two. The event is raised after the lock is released, and any
					// exception from writing or from listeners is swallowed.
					Monitor.Enter(logLock = AppController.LogWriter);
					try
					{
						AppController.LogLines.Add(line);
						AppController.LogWriter.WriteLine(line);
						AppController.LogWriter.Flush();
					}
					finally
					{
						Monitor.Exit(logLock);
					}
					AppController.RaiseLogEvent(new LogEventArgs(line));
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Compare-and-swap loop: it retries with the freshly read delegate whenever another thread
		/// replaced logEvent between the read and the exchange, so no concurrent add is lost.
		/// </summary>
		internal static void AddLogListener(EventHandler<LogEventArgs> value)
		{
			EventHandler<LogEventArgs> current = AppController.logEvent;
			while (true)
			{
				EventHandler<LogEventArgs> expected = current;
				EventHandler<LogEventArgs> updated = (EventHandler<LogEventArgs>)System.Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange<EventHandler<LogEventArgs>>(ref AppController.logEvent, updated, expected);
				if (current == expected)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Mirror of AddLogListener using Delegate.Remove; removing a handler that was never added
		/// leaves the delegate unchanged.
		/// </summary>
		internal static void RemoveLogListener(EventHandler<LogEventArgs> value)
		{
			EventHandler<LogEventArgs> current = AppController.logEvent;
			while (true)
			{
				EventHandler<LogEventArgs> expected = current;
				EventHandler<LogEventArgs> updated = (EventHandler<LogEventArgs>)System.Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange<EventHandler<LogEventArgs>>(ref AppController.logEvent, updated, expected);
				if (current == expected)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Listeners run on the caller's thread and receive a null sender.
		/// </summary>
		internal static void RaiseLogEvent(LogEventArgs e)
		{
			if (AppController.logEvent != null)
			{
				AppController.logEvent(null, e);
			}
		}

		/// <summary>
		/// Each line of the newest backup is matched by key prefix and dispatched on its own. A
		/// line that throws while parsing is logged and skipped, the rest still load, and the
		/// result becomes false.
		/// </summary>
		private static bool LoadStatusFile()
		{
			bool result = true;
			string[] lines = AppController.statusFile.GetLatestBackupLines();
			if (lines.Length > 0)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					string line = lines[i];
					try
					{
						if (line.StartsWith(UiStrings.FileVersionKey()))
						{
							string value = SettingsTextCodec.GetValue(line, UiStrings.FileVersionKey());
							// Only an exact match with the running file version clears
							// runtimeOutdated.
							if (value == CollectionHelpers.GetFileVersion().ToString())
							{
								AppController.runtimeOutdated = false;
							}
						}
						else
						{
							if (line.StartsWith(UiStrings.ProgramSettingsKey()))
							{
								string value = SettingsTextCodec.GetValue(line, UiStrings.ProgramSettingsKey());
								AppController.Config = new AppSettings(value);
							}
							else
							{
								if (line.StartsWith(UiStrings.ViewManagerKey()))
								{
									string value = SettingsTextCodec.GetValue(line, UiStrings.ViewManagerKey());
									FieldNameRegistry.FromSettingsString(value);
								}
								else
								{
									if (line.StartsWith(UiStrings.BookDetailsManagerKey()))
									{
										string value = SettingsTextCodec.GetValue(line, UiStrings.BookDetailsManagerKey());
										AppEvents.FromSettingsString(value);
									}
									else
									{
										if (line.StartsWith(UiStrings.LastProcessIdKey()))
										{
											string value = SettingsTextCodec.GetValue(line, UiStrings.LastProcessIdKey());
											if (!string.IsNullOrEmpty(value))
											{
												// A process id left over from a previous run is
												// killed only if the process name matches this
												// program or the host process, so an unrelated
												// process that reused the id is left alone. A
												// process that no longer exists makes GetProcessById
												// throw, which is logged and turns the result false.
												int processId = int.Parse(value);
												if (processId > 0)
												{
													try
													{
														Process processById = Process.GetProcessById(processId);
														if (processById != null && (processById.ProcessName == UiStrings.ProgramName() || processById.ProcessName == UiStrings.HostProcessName()))
														{
															processById.Kill();
														}
													}
													catch (Exception ex)
													{
														result = false;
														AppController.LogMessage(string.Format(UiStrings.KillProcessErrorFormat(), processId, ex.Message));
													}
												}
											}
										}
										else
										{
											if (line.StartsWith(UiStrings.WebSiteHashKey()))
											{
												string value = SettingsTextCodec.GetValue(line, UiStrings.WebSiteHashKey());
												if (!string.IsNullOrWhiteSpace(value))
												{
													AppController.runtimeHash = int.Parse(value);
												}
											}
										}
									}
								}
							}
						}
					}
					catch (Exception)
					{
						result = false;
						AppController.LogMessage(UiStrings.InvalidStatusLinePrefix() + line + UiStrings.InvalidStatusLineSuffix());
					}
				}
			}
			return result;
		}

		internal static void SaveStatusFile()
		{
			// Builds one entry per line, joined with Environment.NewLine, and stores the text as a
			// new backup.
			string text = UiStrings.FileVersionEntry() + CollectionHelpers.GetFileVersion();
			text = text + Environment.NewLine + UiStrings.ProgramSettingsEntry() + AppController.Config.ToSettingsString();
			text = text + Environment.NewLine + UiStrings.ViewManagerEntry() + FieldNameRegistry.ToSettingsString();
			text = text + Environment.NewLine + UiStrings.BookDetailsManagerEntry() + AppEvents.ToSettingsString();
			// The process id line appears only while a server process is tracked, and the hash
			// line only when a hash is known, so LoadStatusFile finds nothing to act on for either
			// otherwise.
			if (AppController.serverProcess != null)
			{
				text = string.Concat(new object[]
				{
					text, 
					Environment.NewLine, 
					UiStrings.LastProcessIdEntry(), 
					AppController.serverProcess.Id
				});
			}
			if (AppController.runtimeHash != -1)
			{
				text = text + Environment.NewLine + UiStrings.WebSiteHashEntry() + AppController.runtimeHash.ToString();
			}
			AppController.statusFile.WriteBackup(text);
		}

		/// <summary>
		/// With programOnly set, settings are not saved, but the event listeners are still removed
		/// and the log is closed.
		/// </summary>
		internal static void ShutdownApp(bool programOnly)
		{
			AppController.ShutdownRequested = true;
			// Removal works with new delegate instances because delegates compare equal when they
			// have the same target and method.
			AppEvents.RemoveStartedListener(new EventHandler<AppEventArgs>(AppController.OnAppEventStarted));
			AppEvents.RemoveCompletedListener(new EventHandler<AppEventArgs>(AppController.OnAppEventCompleted));
			AppEvents.Stop();
			if (!programOnly)
			{
				AppController.SaveStatusFile();
			}
			if (AppController.LogWriter != null && AppController.LogOpen)
			{
				// The shutdown line is written before LogOpen is cleared. Afterwards, with
				// LogWriter null, LogMessage only updates lastLogLine and writes nothing.
				AppController.LogFormatted(UiStrings.ShutdownLogFormat(), new object[]
				{
					UiStrings.ProgramName()
				});
				AppController.LogOpen = false;
				AppController.LogWriter.Close();
				AppController.LogWriter = null;
			}
		}

		internal static bool LaunchServer()
		{
			bool result = false;
			try
			{
				// In debug mode no process is started, yet the method still reports success.
				if (!AppController.IsDebugMode())
				{
					AppController.serverProcess = Process.Start(new ProcessStartInfo(Path.Combine(AppController.runtimeFolder, UiStrings.ServerExecutableName()))
					{
						WorkingDirectory = AppController.runtimeFolder,
						UseShellExecute = false,
						RedirectStandardOutput = false,
						RedirectStandardError = false,
						CreateNoWindow = true
					});
					// Saving right away records the new process id, so the next startup can kill
					// this server if it outlives the program.
					AppController.SaveStatusFile();
				}
				result = true;
			}
			catch (Exception ex)
			{
				AppController.LogMessage(UiStrings.LaunchServerErrorPrefix() + ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Success means the tracked process exited within timeoutMs, which defaults to 10000 ms.
		/// With no tracked process, a send that doesn't throw counts as success, and the send's own
		/// result is not checked. Any exception yields false.
		/// </summary>
		internal static bool RequestServerShutdown(int timeoutMs = 10000)
		{
			AppController.LogMessage(UiStrings.ShutdownRequestedMessage());
			bool result = false;
			DravoTia.CommonAdmin.Command command = new DravoTia.CommonAdmin.Command
			{
				commandType = DravoTia.CommonAdmin.Command.CommandType.Shutdown
			};
			try
			{
				ServerChannel.Send(command.ToConfigString());
				if (AppController.serverProcess != null)
				{
					result = AppController.serverProcess.WaitForExit(timeoutMs);
					if (result)
					{
						AppController.serverProcess = null;
					}
				}
				else
				{
					result = true;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		internal static void StopServer()
		{
			// Kill is the fallback only when the polite shutdown didn't end the tracked process in
			// time; a failed Kill is ignored and the process stays referenced.
			if (!AppController.RequestServerShutdown(10000))
			{
				if (AppController.serverProcess != null)
				{
					try
					{
						AppController.serverProcess.Kill();
						AppController.serverProcess = null;
					}
					catch (Exception)
					{
					}
				}
			}
		}

		internal static bool SendFileMetadata(DravoTia.CommonAdmin.FileMetadataResponse response)
		{
			bool result = false;
			try
			{
				result = ServerChannel.Send(response.ToConfigString());
			}
			catch (Exception)
			{
			}
			return result;
		}

		private static bool SendCommand(DravoTia.CommonAdmin.Command command)
		{
			bool result = false;
			try
			{
				result = ServerChannel.Send(command.ToConfigString());
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Returns false without sending when the credentials can't be loaded. The command carries
		/// the current ticks in userPassword, and in userDefaultAudioBasePath the Base64 of the
		/// SHA-256 of the key file path plus those ticks. The 32-byte hash always encodes to 44
		/// Base64 characters.
		/// </summary>
		internal static bool SendApplyConditions()
		{
			string filePath = CredentialStore.GetKeyFilePath();
			Credentials credentials = null;
			try
			{
				credentials = CredentialStore.Load();
			}
			catch (Exception)
			{
			}
			if (credentials == null)
			{
				return false;
			}
			DravoTia.CommonAdmin.Command command = new DravoTia.CommonAdmin.Command
			{
				commandType = (DravoTia.CommonAdmin.Command.CommandType.ApplyConditions)
			};
			string ticks = DateTime.Now.Ticks.ToString();
			command.userPassword = ticks;
			using (SHA256 sha = SHA256.Create())
			{
				byte[] data = Encoding.UTF8.GetBytes(filePath + ticks);
				byte[] hash = sha.ComputeHash(data);
				command.userDefaultAudioBasePath = Convert.ToBase64String(hash);
			}
			return AppController.SendCommand(command);
		}

		internal static bool AddUserFromRecord(User user)
		{
			return AppController.AddUser(user.GetName(), user.GetPassword(), user.GetDefaultAudioBasePath(), user.GetDocBasePath(), user.ShowBookDetails, user.Enabled);
		}

		/// <summary>
		/// New users are sent with an empty userId; EditUser passes the id of the existing user
		/// instead.
		/// </summary>
		internal static bool AddUser(string userName, string userPassword, string defaultAudioBasePath, string docBasePath, bool showBookDetails, bool enabled)
		{
			return AppController.SendUserCommand(DravoTia.CommonAdmin.Command.CommandType.AddUser, string.Empty, userName, userPassword, defaultAudioBasePath, docBasePath, showBookDetails, enabled);
		}

		internal static bool EditUser(string userId, string userName, string userPassword, string defaultAudioBasePath, string docBasePath, bool showBookDetails, bool enabled)
		{
			return AppController.SendUserCommand(DravoTia.CommonAdmin.Command.CommandType.EditUser, userId, userName, userPassword, defaultAudioBasePath, docBasePath, showBookDetails, enabled);
		}

		/// <summary>
		/// A null, empty or whitespace name returns false without contacting the server.
		/// </summary>
		private static bool SendUserCommand(DravoTia.CommonAdmin.Command.CommandType commandType, string userId, string userName, string userPassword, string defaultAudioBasePath, string docBasePath, bool showBookDetails, bool enabled)
		{
			if (string.IsNullOrWhiteSpace(userName))
			{
				return false;
			}
			return AppController.SendCommand(new DravoTia.CommonAdmin.Command
			{
				commandType = commandType,
				userId = userId,
				userName = userName,
				userPassword = userPassword,
				userDefaultAudioBasePath = defaultAudioBasePath,
				userDocBasePath = docBasePath,
				showBookDetails = showBookDetails,
				enabled = enabled
			});
		}

		internal static bool RemoveUser(string userName)
		{
			if (string.IsNullOrWhiteSpace(userName))
			{
				return false;
			}
			return AppController.SendCommand(new DravoTia.CommonAdmin.Command
			{
				commandType = DravoTia.CommonAdmin.Command.CommandType.RemoveUser,
				userName = userName
			});
		}

		internal static bool SetServerPort()
		{
			return AppController.SendCommand(new DravoTia.CommonAdmin.Command
			{
				commandType = DravoTia.CommonAdmin.Command.CommandType.SetPort,
				serverPort = AppController.Config.CurrentPort
			});
		}

		internal static bool UpdateSearchCache()
		{
			return AppController.SendCommand(new DravoTia.CommonAdmin.Command
			{
				commandType = DravoTia.CommonAdmin.Command.CommandType.UpdateSearchCache
			});
		}

		internal static bool RequestUserList()
		{
			return AppController.SendCommand(new DravoTia.CommonAdmin.Command
			{
				commandType = DravoTia.CommonAdmin.Command.CommandType.GetUsers
			});
		}

		/// <summary>
		/// The Users dictionary is replaced rather than merged, and empty lines are dropped. Each
		/// remaining line becomes one User keyed by its name. A repeated name makes Add throw,
		/// which leaves Users holding only the entries before it.
		/// </summary>
		internal static Dictionary<string, User> LoadUsers(string users)
		{
			string[] lines = users.Split(new string[]
			{
				Environment.NewLine
			}, StringSplitOptions.RemoveEmptyEntries);
			AppController.Users = new Dictionary<string, User>();
			for (int i = 0; i < lines.Length; i++)
			{
				User user = new User(lines[i]);
				AppController.Users.Add(user.GetName(), user);
			}
			return AppController.Users;
		}

		/// <summary>
		/// Linear scan by GetName; for dictionaries built by LoadUsers it agrees with HasUser,
		/// whose key is the same name.
		/// </summary>
		internal static User FindUserByName(string userName)
		{
			foreach (User current in AppController.Users.Values)
			{
				if (current.GetName() == userName)
				{
					return current;
				}
			}
			return null;
		}

		internal static bool HasUser(string userName)
		{
			return AppController.Users.ContainsKey(userName);
		}

		internal static string GetLocalIpAddress()
		{
			string address = UiStrings.DefaultIpAddress();
			// Tries ports 65530 down to 65501, thirty attempts. Connecting a UDP socket sends
			// nothing but makes the system choose a local address, which is read back. The first
			// non-blank address wins, and the default is returned if every attempt throws.
			for (int port = 65530; port > 65500; port--)
			{
				try
				{
					Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
					try
					{
						socket.Connect(UiStrings.ProbeHost(), port);
						string ipAddress = ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
						if (!string.IsNullOrWhiteSpace(ipAddress))
						{
							address = ipAddress;
							break;
						}
					}
					finally
					{
						if (socket != null)
						{
							socket.Dispose();
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return address;
		}

		/// <summary>
		/// Two 200 ms tones, 800 Hz then 1000 Hz, played only when settings exist and ConfirmOnExit
		/// is true; PlayWarningBeep plays a single 700 Hz tone under the same condition.
		/// </summary>
		internal static void PlaySuccessBeep()
		{
			if (AppController.Config != null && AppController.Config.ConfirmOnExit)
			{
				Console.Beep(800, 200);
				Console.Beep(1000, 200);
			}
		}

		internal static void PlayWarningBeep()
		{
			if (AppController.Config != null && AppController.Config.ConfirmOnExit)
			{
				Console.Beep(700, 200);
			}
		}
	}
}
