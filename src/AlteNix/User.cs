/*
 * Holds one user's account and viewer settings, and converts them to and from a single text line
 * whose sections are split on '^' and each cut into a key and a value by SettingsTextCodec.Split.
 * Loading makes two passes over the same line: ApplyBaseSettings reads the account fields, then
 * ApplyExtendedSettings reads preferences, times and bookmarks and falls back to a default play
 * bookmark. SerializeBaseSettings and SerializeAllSettings write the two groups back out, and both
 * include Id. Bookmark queries lock on the instance while they read the play bookmark and the
 * list.
 */
using System;
using System.Collections.Generic;

namespace AlteNix
{
    using Support;

    public class User
    {
        /// <summary>
        /// Keys compared by ApplyBaseSettings against each section's key text; matching is exact
        /// and case-sensitive.
        /// </summary>
        private const string nameKey = "Name";
        private const string passKey = "Password";
        private const string defaultAudioKey = "DefaultAudioBasePath";
        private const string docKey = "DocBasePath";
        private const string enabledKey = "Enabled";
        private const string showBookDetailsKey = "ShowBookDetails";

        /// <summary>
        /// Keys read by ApplyExtendedSettings. Id appears here and in the base group, but only
        /// ApplyBaseSettings assigns it.
        /// </summary>
        private const string idKey = "Id";
        private const string bookmarkWhatsPlayingKey = "BookmarkWhatsPlaying";
        private const string followWhatsPlayingKey = "FollowWhatsPlaying";
        private const string searchMatchCaseKey = "SearchMatchCase";
        private const string searchMatchAnyKey = "SearchMatchAny";
        private const string searchTypeKey = "SearchType";
        private const string skipIncrementTypeKey = "SkipIncrement";
        private const string viewTypeKey = "View";
        private const string lastLoginTimeKey = "LastLoginTime";
        private const string lastRequestTimeKey = "LastRequestTime";
        private const string clientIpAddressKey = "ClientIpAddress";
        private const string playBookmarkKey = "PlayBookmark";
        private const string placeBookmarkKey = "Bookmark";

        string name = string.Empty;
        string password = string.Empty;
        string defaultAudioBasePath = string.Empty;
        string docBasePath = string.Empty;
        internal string Id = string.Empty;
        bool enabled = true;
        bool showBookDetails = false;
        string currentSearch = string.Empty;
        /// <summary>
        /// Starts as an empty entry. After loading, it is replaced by a default entry if the stored
        /// one does not point to an existing file.
        /// </summary>
        BookmarkEntry playBookmark = new BookmarkEntry();
        /// <summary>
        /// Readonly reference, so callers of GetBookmarks and GetBookmarksLocked always modify this
        /// same list in place.
        /// </summary>
        readonly List<BookmarkEntry> bookmarks = new List<BookmarkEntry>();
        bool bookmarkWhatsPlaying = false;
        bool followWhatsPlaying = false;
        bool searchMatchCase = false;
        bool searchMatchAny = false;
        /// <summary>
        /// With no SearchType section it keeps the enum default, Books, the first member.
        /// </summary>
        internal SearchTypeEnum SearchType;
        internal ViewEnum View = ViewEnum.Explorer;
        DateTime lastLoginTime = DateTime.MinValue;
        DateTime lastRequestTime = DateTime.MinValue;
        string clientIpAddress = string.Empty;
        /// <summary>
        /// Defaults to 10 unless a SkipIncrement section overrides it.
        /// </summary>
        internal int SkipIncrement = 10;
        /// <summary>
        /// Splits a settings line into sections for both parsing passes and joins them when
        /// serializing.
        /// </summary>
        char separatorChar = '^';

        public enum ViewEnum
        {
            Bookmarks,
            Explorer,
            Search
        }

        public enum SearchTypeEnum
        {
            Books,
            Files
        }

        internal User()
        { }

        /// <summary>
        /// Base settings must be applied first, because the fallback play bookmark in
        /// ApplyExtendedSettings copies the default audio path set there.
        /// </summary>
        internal User(string line)
        {
            ApplyBaseSettings(line);
            ApplyExtendedSettings(line);
        }

        /// <summary>
        /// Sections that fail to split or carry unknown keys are skipped. A key that repeats
        /// overwrites the earlier value, and bool.Parse throws FormatException on anything other
        /// than true or false, in any letter case.
        /// </summary>
        internal void ApplyBaseSettings(string line)
        {
            foreach (string section in line.Split(separatorChar))
            {
                if (SettingsTextCodec.Split(section, out string key, out string value))
                {
                    if (key == nameKey)
                    {
                        // Name and password go through Unpack; the two base paths and Id are
                        // stored exactly as read.
                        SetName(SettingsTextCodec.Unpack(value));
                    }
                    else if (key == passKey)
                    {
                        SetPassword(SettingsTextCodec.Unpack(value));
                    }
                    else if (key == defaultAudioKey)
                    {
                        SetDefaultAudioBasePath(value);
                    }
                    else if (key == docKey)
                    {
                        SetDocBasePath(value);
                    }
                    else if (key == enabledKey)
                    {
                        Enabled = bool.Parse(value);
                    }
                    else if (key == showBookDetailsKey)
                    {
                        ShowBookDetails = bool.Parse(value);
                    }
                    else if (key == idKey)
                    {
                        Id = value;
                    }
                }
            }
        }

        /// <summary>
        /// Only preference, time and bookmark keys are handled here. Base keys such as Name fall
        /// through the chain untouched, so running both passes on one line causes no conflict.
        /// </summary>
        internal void ApplyExtendedSettings(string line)
        {
            foreach (string section in line.Split(separatorChar))
            {
                if (SettingsTextCodec.Split(section, out string key, out string value))
                {
                    if (key == bookmarkWhatsPlayingKey)
                    {
                        SetBookmarkWhatsPlaying(bool.Parse(value));
                    }
                    else if (key == followWhatsPlayingKey)
                    {
                        SetFollowWhatsPlaying(bool.Parse(value));
                    }
                    else if (key == searchMatchCaseKey)
                    {
                        SetSearchMatchCase(bool.Parse(value));
                    }
                    else if (key == searchMatchAnyKey)
                    {
                        SetSearchMatchAny(bool.Parse(value));
                    }
                    else if (key == searchTypeKey)
                    {
                        // Enum.Parse is case-sensitive here and accepts member names, which is
                        // what SerializeAllSettings writes, as well as numeric strings. Unknown
                        // text throws ArgumentException.
                        SearchType = (SearchTypeEnum)Enum.Parse(typeof(SearchTypeEnum), value);
                    }
                    else if (key == skipIncrementTypeKey)
                    {
                        // int.Parse throws on non-numeric text, so a malformed SkipIncrement
                        // aborts the rest of the pass.
                        SkipIncrement = int.Parse(value);
                    }
                    else if (key == viewTypeKey)
                    {
                        View = (ViewEnum)Enum.Parse(typeof(ViewEnum), value);
                    }
                    else if (key == lastLoginTimeKey)
                    {
                        LastLoginTime = SettingsTextCodec.ReadDateTime(value);
                    }
                    else if (key == lastRequestTimeKey)
                    {
                        LastRequestTime = SettingsTextCodec.ReadDateTime(value);
                    }
                    else if (key == clientIpAddressKey)
                    {
                        ClientIpAddress = value;
                    }
                    else if (key == playBookmarkKey)
                    {
                        // If several PlayBookmark sections appear, the last one wins.
                        SetPlayBookmark(new BookmarkEntry(value));
                    }
                    else if (key == placeBookmarkKey)
                    {
                        // Every Bookmark section adds a new entry. Parsing an existing user again
                        // appends duplicates rather than replacing the list.
                        GetBookmarks().Add(new BookmarkEntry(value));
                    }
                }
            }

            // A play bookmark whose file is missing, or whose base path or file name is empty, is
            // swapped for a fresh entry rooted at the default audio path with no folder or file.
            if (!GetPlayBookmark().Exists())
            {
                SetPlayBookmark(new BookmarkEntry(this));
            }
        }

        internal string SerializeBaseSettings()
        {
            // Fields are joined in a fixed order, and the last one, Id, carries no trailing
            // separator. Name and password go through Pack here and through Unpack when read back
            // in ApplyBaseSettings.
            string retval =
                  string.Empty
                + App2.UiStrings.NameEntry() + SettingsTextCodec.Pack(GetName()) + separatorChar
                + App2.UiStrings.PasswordEntry() + SettingsTextCodec.Pack(GetPassword()) + separatorChar
                + App2.UiStrings.DefaultAudioBasePathEntry() + GetDefaultAudioBasePath() + separatorChar
                + App2.UiStrings.DocBasePathEntry() + GetDocBasePath() + separatorChar
                + App2.UiStrings.EnabledEntry() + Enabled.ToString() + separatorChar
                + App2.UiStrings.ShowBookDetailsEntry() + ShowBookDetails.ToString() + separatorChar
                + App2.UiStrings.IdEntry() + Id;

            return retval;
        }

        internal string SerializeAllSettings()
        {
            string retval = string.Empty;
            // Starts with Id so the extended line can be tied back to a user; the name, password
            // and path fields are not written here.
            retval +=
                App2.UiStrings.IdEntry() + Id;
            retval += separatorChar;
            retval +=
                App2.UiStrings.BookmarkWhatsPlayingEntry() + GetBookmarkWhatsPlaying();
            retval += separatorChar;
            retval +=
                App2.UiStrings.FollowWhatsPlayingEntry() + GetFollowWhatsPlaying();
            retval += separatorChar;
            retval +=
                App2.UiStrings.SearchMatchCaseEntry() + GetSearchMatchCase();
            retval += separatorChar;
            retval +=
                App2.UiStrings.SearchMatchAnyEntry() + GetSearchMatchAny();
            retval += separatorChar;
            // Enum values are written as their member names, which Enum.Parse reads back.
            retval +=
                App2.UiStrings.SearchTypeEntry() + SearchType;
            retval += separatorChar;
            retval +=
                App2.UiStrings.SkipIncrementEntry() + SkipIncrement;
            retval += separatorChar;
            retval +=
                App2.UiStrings.ViewEntry() + View;
            retval += separatorChar;
            // Times go through the codec's writer, matching the ReadDateTime calls used when
            // loading.
            retval +=
                App2.UiStrings.LastLoginTimeEntry() + SettingsTextCodec.WriteDateTime(LastLoginTime);
            retval += separatorChar;
            retval +=
                App2.UiStrings.LastRequestTimeEntry() + SettingsTextCodec.WriteDateTime(LastRequestTime);
            retval += separatorChar;
            retval +=
                App2.UiStrings.ClientIpAddressEntry() + ClientIpAddress;
            retval += separatorChar;
            // The play bookmark is always written, even when it is the empty fallback entry.
            retval +=
                App2.UiStrings.PlayBookmarkEntry() + GetPlayBookmark().Serialize();

            // Each bookmark becomes its own section with a leading separator. With two bookmarks,
            // the line ends with two BookmarkItemEntry sections.
            foreach (BookmarkEntry place in GetBookmarks())
            {
                retval += separatorChar;
                retval +=
                    App2.UiStrings.BookmarkItemEntry() + place.Serialize();
            }

            return retval;
        }

        internal string GetName()
        {
            return name;
        }

        internal void SetName(string value)
        {
            name = value;
        }

        internal string GetPassword()
        {
            return password;
        }

        internal void SetPassword(string value)
        {
            password = value;
        }

        internal string GetDefaultAudioBasePath()
        {
            return defaultAudioBasePath;
        }

        internal void SetDefaultAudioBasePath(string value)
        {
            defaultAudioBasePath = value;
        }

        internal string GetDocBasePath()
        {
            return docBasePath;
        }

        internal void SetDocBasePath(string value)
        {
            docBasePath = value;
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        public bool ShowBookDetails
        {
            get
            {
                return showBookDetails;
            }

            set
            {
                showBookDetails = value;
            }
        }

        internal string GetCurrentSearch()
        {
            return currentSearch;
        }

        internal void SetCurrentSearch(string value)
        {
            currentSearch = value;
        }

        internal BookmarkEntry GetPlayBookmark()
        {
            return playBookmark;
        }

        internal void SetPlayBookmark(BookmarkEntry value)
        {
            playBookmark = value;
        }

        internal List<BookmarkEntry> GetBookmarks()
        {
            return bookmarks;
        }

        /// <summary>
        /// The lock covers only fetching the reference; the same list object is returned and read
        /// after the lock is released.
        /// </summary>
        internal List<BookmarkEntry> GetBookmarksLocked()
        {
            lock (this)
            {
                return GetBookmarks();
            }
        }

        internal bool GetBookmarkWhatsPlaying()
        {
            return bookmarkWhatsPlaying;
        }

        internal void SetBookmarkWhatsPlaying(bool value)
        {
            bookmarkWhatsPlaying = value;
        }

        internal bool GetFollowWhatsPlaying()
        {
            return followWhatsPlaying;
        }

        internal void SetFollowWhatsPlaying(bool value)
        {
            followWhatsPlaying = value;
        }

        internal bool GetSearchMatchCase()
        {
            return searchMatchCase;
        }

        internal void SetSearchMatchCase(bool value)
        {
            searchMatchCase = value;
        }

        internal bool GetSearchMatchAny()
        {
            return searchMatchAny;
        }

        internal void SetSearchMatchAny(bool value)
        {
            searchMatchAny = value;
        }

        public DateTime LastLoginTime
        {
            get
            {
                return lastLoginTime;
            }

            set
            {
                lastLoginTime = value;
            }
        }

        public DateTime LastRequestTime
        {
            get
            {
                return lastRequestTime;
            }

            set
            {
                lastRequestTime = value;
            }
        }

        public string ClientIpAddress
        {
            get
            {
                return clientIpAddress;
            }

            set
            {
                clientIpAddress = value;
            }
        }

        /// <summary>
        /// Returns false without scanning when the play bookmark's file does not exist.
        /// </summary>
        internal bool IsPlayBookmarkListed()
        {
            lock (this)
            {
                bool retval = false;

                if (GetPlayBookmark().Exists())
                {
                    foreach (BookmarkEntry seek in GetBookmarks())
                    {
                        // Matches only base path and folder, so a listed bookmark in the same
                        // folder for a different file still counts. Comparison is ordinal and
                        // case-sensitive.
                        if (seek.BasePath == GetPlayBookmark().BasePath && seek.Folder == GetPlayBookmark().Folder)
                        {
                            retval = true;
                            break;
                        }
                    }
                }

                return retval;
            }
        }

        /// <summary>
        /// Index 0 selects the play bookmark, and 1..Count select list entries. For example, with
        /// two bookmarks, which = 2 returns bookmarks[1], while 3 or -1 returns an empty string.
        /// </summary>
        internal string GetBookmarkPath(int which)
        {
            lock (this)
            {
                string retval = string.Empty;

                if (which == 0)
                {
                    retval = GetPlayBookmark().GetFullPath();
                }
                else if (which > 0 && which <= GetBookmarks().Count)
                {
                    retval = GetBookmarks()[which - 1].GetFullPath();
                }

                return retval;
            }
        }
    }
}
