using System;
using System.Collections.Generic;
using System.IO;

namespace Support
{
	/// <summary>
	/// Application event hub: started/completed activities, book changes, the open libraries and
	/// the last library roots (kept in the status file).
	/// </summary>
	internal static class AppEvents
	{
		private const string PrimaryKey = "Primary";
		private const string SecondaryKey = "Secondary";
		private const char FieldSeparator = '^';

		internal static readonly object LibraryLock = new object();

		private static readonly Dictionary<string, Library> libraries = new Dictionary<string, Library>();
		private static EventHandler<AppEventArgs> startedHandlers;
		private static EventHandler<AppEventArgs> completedHandlers;
		private static EventHandler<LibraryChangedArgs> libraryChangedHandlers;
		private static bool running;

		/// <summary>
		/// Roots of the library opened last (restored from the status file); the main window
		/// reopens it with GetLibrary(LastPrimaryRoot, LastSecondaryRoot, true).
		/// </summary>
		internal static string LastPrimaryRoot { get; private set; } = string.Empty;
		internal static string LastSecondaryRoot { get; private set; } = string.Empty;

		internal static void Start()
		{
			running = true;
		}

		internal static void Stop()
		{
			running = false;
		}

		internal static void AddStartedListener(EventHandler<AppEventArgs> handler)
		{
			startedHandlers += handler;
		}

		internal static void RemoveStartedListener(EventHandler<AppEventArgs> handler)
		{
			startedHandlers -= handler;
		}

		internal static void AddCompletedListener(EventHandler<AppEventArgs> handler)
		{
			completedHandlers += handler;
		}

		internal static void RemoveCompletedListener(EventHandler<AppEventArgs> handler)
		{
			completedHandlers -= handler;
		}

		/// <summary>
		/// Tells the started listeners that an activity began (only between Start and Stop).
		/// </summary>
		internal static void RaiseStarted(string title, string details)
		{
			if (running)
				startedHandlers?.Invoke(null, new AppEventArgs(new AppEvent(title, details, TimeSpan.MinValue)));
		}

		/// <summary>
		/// Tells the completed listeners that an activity ended (only between Start and Stop).
		/// </summary>
		internal static void RaiseCompleted(string title, string details, TimeSpan duration)
		{
			if (running)
				completedHandlers?.Invoke(null, new AppEventArgs(new AppEvent(title, details, duration)));
		}

		internal static void AddLibraryChangedHandler(EventHandler<LibraryChangedArgs> handler)
		{
			libraryChangedHandlers += handler;
		}

		internal static void RemoveLibraryChangedHandler(EventHandler<LibraryChangedArgs> handler)
		{
			libraryChangedHandlers -= handler;
		}

		/// <summary>
		/// A book's files changed: every library-changed handler is told.
		/// </summary>
		internal static void OnBookRecordChanged(Library library, BookRecord record)
		{
			libraryChangedHandlers?.Invoke(null, new LibraryChangedArgs(library, record));
		}

		/// <summary>
		/// The one library of this root pair, created on first use and scanned when load is set;
		/// null when the primary root does not exist.
		/// </summary>
		internal static Library GetLibrary(string primaryRoot, string secondaryRoot, bool load)
		{
			primaryRoot = primaryRoot ?? string.Empty;
			secondaryRoot = secondaryRoot ?? string.Empty;
			if (primaryRoot.Length == 0 || !Directory.Exists(primaryRoot))
				return null;

			Library library;
			lock (LibraryLock)
			{
				string key = primaryRoot + "\n" + secondaryRoot;
				if (!libraries.TryGetValue(key, out library))
				{
					library = new Library(primaryRoot, secondaryRoot);
					libraries.Add(key, library);
				}
				LastPrimaryRoot = primaryRoot;
				LastSecondaryRoot = secondaryRoot;
				if (load)
					library.Load();
			}
			return library;
		}

		internal static string ToSettingsString()
		{
			return PrimaryKey + "=" + SettingsTextCodec.Pack(LastPrimaryRoot) + FieldSeparator
				+ SecondaryKey + "=" + SettingsTextCodec.Pack(LastSecondaryRoot);
		}

		internal static void FromSettingsString(string text)
		{
			foreach (string pair in (text ?? string.Empty).Split(FieldSeparator))
			{
				if (SettingsTextCodec.Split(pair, out string key, out string value))
				{
					if (key == PrimaryKey)
						LastPrimaryRoot = SettingsTextCodec.Unpack(value);
					else if (key == SecondaryKey)
						LastSecondaryRoot = SettingsTextCodec.Unpack(value);
				}
			}
		}
	}

	/// <summary>
	/// One activity as the started/completed listeners see it; Duration is TimeSpan.MinValue
	/// when unknown.
	/// </summary>
	internal class AppEvent
	{
		internal AppEvent(string title, string details, TimeSpan duration)
		{
			Title = title;
			Details = details;
			Duration = duration;
		}

		internal string Title { get; }
		internal string Details { get; }
		internal TimeSpan Duration { get; }
	}

	internal class AppEventArgs : EventArgs
	{
		private readonly AppEvent appEvent;

		internal AppEventArgs(AppEvent appEvent)
		{
			this.appEvent = appEvent;
		}

		internal AppEvent GetEvent()
		{
			return appEvent;
		}
	}

	internal class LibraryChangedArgs : EventArgs
	{
		private readonly Library library;
		private readonly BookRecord record;

		internal LibraryChangedArgs(Library library, BookRecord record)
		{
			this.library = library;
			this.record = record;
		}

		internal Library GetLibrary()
		{
			return library;
		}

		internal BookRecord GetRecord()
		{
			return record;
		}
	}

	/// <summary>
	/// A node chosen in the grid or the images panel (null when none).
	/// </summary>
	internal class ItemSelectedArgs : EventArgs
	{
		private readonly BookNode node;

		internal ItemSelectedArgs(BookNode node)
		{
			this.node = node;
		}

		internal BookNode GetItem()
		{
			return node;
		}
	}

	/// <summary>
	/// The images panel changed a book's images.
	/// </summary>
	internal class ImageEventArgs : EventArgs
	{
		private readonly BookRecord record;

		internal ImageEventArgs(BookRecord record)
		{
			this.record = record;
		}

		internal BookRecord GetRecord()
		{
			return record;
		}
	}
}
