namespace Support {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Win32.SafeHandles;
    using System.Runtime.ConstrainedExecution;
    using System.Security;
    using System.Security.Permissions;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A read-only snapshot of one file, taken either from FileInfo or from a native find record.
    /// </summary>
    [Serializable]
    internal class FileEntry {
		// 公開欄位
		public readonly FileAttributes Attributes;
		public readonly DateTime CreationTimeUtc;
		public readonly DateTime LastAccessTimeUtc;
		public readonly DateTime LastWriteTimeUtc;
		public readonly long Size;
		public readonly string Name;
		public readonly string AlternateName;
		public readonly string FullName;

        public DateTime GetCreationTimeLocal() {
            return this.CreationTimeUtc.ToLocalTime();
        }
        public DateTime GetLastAccessTimeLocal() {
            return this.LastAccessTimeUtc.ToLocalTime();
        }
        public DateTime GetLastWriteTimeLocal() {
            return this.LastWriteTimeUtc.ToLocalTime();
        }

        public string GetDirectoryName() {
            return Path.GetDirectoryName(this.FullName);
        }
        public bool Exists() {
            return File.Exists(this.FullName);
        }

        public override string ToString() {
            return this.Name;
        }

        public FileEntry(string file) : this(new FileInfo(file)) {
        }

        /// <summary>
        /// For a missing file only the names are set. Size stays 0, the times stay
        /// DateTime.MinValue, Attributes stays 0, and AlternateName stays null.
        /// </summary>
        public FileEntry(FileInfo fileInfo) {
            Name = fileInfo.Name;
            FullName = fileInfo.FullName;
            if (fileInfo.Exists) {
                Size = fileInfo.Length;
                Attributes = fileInfo.Attributes;
                CreationTimeUtc = fileInfo.CreationTimeUtc;
                LastAccessTimeUtc = fileInfo.LastAccessTimeUtc;
                LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
            }
        }

        public FileEntry(string path, FindData findData) {
            Attributes = findData.Attributes;
            CreationTimeUtc = ToDateTime(findData.CreationTimeHigh, findData.CreationTimeLow); // construct from HighDateTime and LowDateTime fields
            LastAccessTimeUtc = ToDateTime(findData.LastAccessTimeHigh, findData.LastAccessTimeLow); // construct from HighDateTime and LowDateTime fields
            LastWriteTimeUtc = ToDateTime(findData.LastWriteTimeHigh, findData.LastWriteTimeLow); // construct from HighDateTime and LowDateTime fields
            Size = ToLong(findData.SizeHigh, findData.SizeLow); // construct from HighSize and LowSize fields
            Name = findData.FileName;
            AlternateName = findData.AlternateFileName;
            FullName = Path.Combine(path, findData.FileName);
        }

        /// <summary>
        /// The high word is shifted above the low one: high 1, low 5 gives 4294967301.
        /// </summary>
        private static long ToLong(uint highValue, uint lowValue) {
            return (((long) highValue) << 32) | ((long) lowValue);
        }

        /// <summary>
        /// The combined value is a FILETIME tick count, read as UTC.
        /// </summary>
        private static DateTime ToDateTime(uint highDateTime, uint lowDateTime) {
            long fileTime = ToLong(highDateTime, lowDateTime);
            return DateTime.FromFileTimeUtc(fileTime);
        }

        internal static IEnumerable<FileEntry> EnumerateFiles(string path) {
            return EnumerateFiles(path, App2.UiStrings.dvq());
        }

        internal static IEnumerable<FileEntry> EnumerateFiles(string path, string searchPattern) {
            return EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// This is not an iterator, so argument errors surface at call time rather than on first
        /// enumeration. The result is lazy, and each GetEnumerator runs a new search.
        /// </summary>
        internal static IEnumerable<FileEntry> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) {
            if (path == null) {
                throw new ArgumentNullException(App2.UiStrings.dvr());
            }
            if (searchPattern == null) {
                throw new ArgumentNullException(App2.UiStrings.dvs());
            }
            if (searchOption != SearchOption.TopDirectoryOnly && searchOption != SearchOption.AllDirectories) {
                throw new ArgumentOutOfRangeException(App2.UiStrings.dvt());
            }
            // Normalize search criteria
            path = Path.GetFullPath(path);
            // Get the info
            return new FileSearchEnumerable(path, searchPattern, searchOption);
        }

        internal static IList<FileEntry> GetFileList(string path, string searchPattern = "*", bool recursive = false) {
            var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return GetFileList(path, searchPattern, searchOption);
        }

        /// <summary>
        /// Patterns are separated by '|', and blank or whitespace-only ones are ignored. With
        /// several patterns, a file matching more than one appears once, at its first match:
        /// "*.mp3|a*" lists a.mp3 once.
        /// </summary>
        internal static IList<FileEntry> GetFileList(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly) {
            var fileList = new List<FileEntry>();
            string[] patterns = searchPattern.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var hashtable = (patterns.Length > 1) ? new Hashtable() : null;
            foreach (var sp in patterns) {
                var pattern = sp.Trim();
                if (pattern.Length == 0) {
                    continue;
                }
                var fileInfos = EnumerateFiles(path, pattern, searchOption);
                if (hashtable == null) { // 單一 pattern
                    fileList.AddRange(fileInfos);
                    continue;
                }
                // 多個 pattern
                var fileInfoEnumerator = fileInfos.GetEnumerator();
                // No lookup is needed while the table is empty, because one pattern's own listing
                // never repeats a FullName.
                if (hashtable.Count == 0) { // 第一個 pattern
                    while (fileInfoEnumerator.MoveNext()) {
                        var fileInfo = fileInfoEnumerator.Current;
                        fileList.Add(fileInfo);
                        hashtable[fileInfo.FullName] = fileInfo;
                    }
                    fileInfoEnumerator.Dispose();
                    continue;
                }
                while (fileInfoEnumerator.MoveNext()) { // 後續 patterns
                    var fileInfo = fileInfoEnumerator.Current;
                    if (!hashtable.Contains(fileInfo.FullName)) {
                        fileList.Add(fileInfo);
                        hashtable[fileInfo.FullName] = fileInfo;
                    }
                }
                fileInfoEnumerator.Dispose();
            }
            return fileList;
        }

        private class FileSearchEnumerable : IEnumerable<FileEntry> {
            private readonly string path;
            private readonly string searchPattern;
            private readonly SearchOption searchOption;

            public FileSearchEnumerable(string path, string searchPattern, SearchOption searchOption) {
                this.path = path;
                this.searchPattern = searchPattern;
                this.searchOption = searchOption;
            }

            public IEnumerator<FileEntry> GetEnumerator() {
                // Each enumeration starts its own native search with basic info and no extra
                // flags, so AlternateName is empty on these entries.
                return new FileEntry.FileSearchEnumerator(path, searchPattern, searchOption, true, false, false);
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return new FileEntry.FileSearchEnumerator(path, searchPattern, searchOption, true, false, false);
            }
        }

        /// <summary>
        /// INVALID_HANDLE_VALUE counts as invalid, so ReleaseHandle runs only for real handles.
        /// Find handles are closed with FindClose, not CloseHandle.
        /// </summary>
        private sealed class FindHandle : SafeHandleZeroOrMinusOneIsInvalid {
            [DllImport("kernel32.dll", EntryPoint="FindClose"), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            private static extern bool FindClose(IntPtr handle);

            [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode=true)]
            internal FindHandle() : base(true) {
            }

            protected override bool ReleaseHandle() {
                return FindClose(this.handle);
            }
        }

        [SuppressUnmanagedCodeSecurity]
        public class FileSearchEnumerator : IEnumerator<FileEntry> {
            [DllImport("kernel32.dll", EntryPoint="FindFirstFile", CharSet=CharSet.Auto, SetLastError=true)]
            private static extern FileEntry.FindHandle FindFirstFile(string fileName, [In, Out] FindData findData);
            [DllImport("kernel32.dll", EntryPoint="FindNextFile", CharSet=CharSet.Auto, SetLastError=true)]
            private static extern bool FindNextFile(FileEntry.FindHandle findHandle, [In, Out, MarshalAs(UnmanagedType.LPStruct)] FindData findData);
            [DllImport("kernel32.dll", EntryPoint="FindFirstFileEx", CharSet=CharSet.Auto, SetLastError=true)]
            private static extern FileEntry.FindHandle FindFirstFileEx(string fileName, int infoLevel, [In, Out] FindData findData, int searchOp, string searchFilter, int additionalFlags);

            private string rootPath;
            private System.IO.SearchOption searchOption;
            private string searchPattern;
            private string currentPath;
            private FileEntry.FindHandle findHandle;
            private FindData findData;
            private int pathIndex;
            private IList<string> paths;
            private IList<string> subDirs;
            private Queue<IList<string>> pending;
            private bool needToCallFindNext;
            private bool wildcardDir;
            private bool scanSubDirs;
            private bool hasCurrent;
            private bool useFindEx;
            private int infoLevel;
            private int searchOp;
            private int additionalFlags;

            public FileSearchEnumerator(string path, string searchPattern, SearchOption searchOption) {
                Initialize(path, searchPattern, searchOption);
            }

            /// <summary>
            /// infoLevel 1 is FindExInfoBasic, which leaves AlternateFileName empty. Flag 1 is
            /// FIND_FIRST_EX_CASE_SENSITIVE and flag 2 is FIND_FIRST_EX_LARGE_FETCH. searchOp stays
            /// 0, a plain name match.
            /// </summary>
            public FileSearchEnumerator(string path, string searchPattern, SearchOption searchOption, bool findBasicInfoOnly, bool findCaseSensitively, bool findLargeFetch) {
                Initialize(path, searchPattern, searchOption);
                useFindEx = true;
                infoLevel = findBasicInfoOnly ? 1 : 0;
                additionalFlags |= findCaseSensitively ? 1 : 0;
                additionalFlags |= findLargeFetch ? 2 : 0;
            }

            private void Initialize(string path, string searchPattern, SearchOption searchOption) {
                rootPath = path;
                this.searchPattern = searchPattern;
                this.searchOption = searchOption;
                // Only when the pattern is one of these two strings and the search is recursive
                // does one listing per folder give both files and subfolders. Otherwise
                // scanSubDirs adds a second pass per folder.
                wildcardDir = (searchPattern == App2.UiStrings.dvq() || searchPattern == App2.UiStrings.dor()) && (searchOption == SearchOption.AllDirectories);
                scanSubDirs = !wildcardDir && (searchOption == SearchOption.AllDirectories);
                // Reset opens the first native search, so constructing an enumerator already
                // touches the file system and can throw.
                this.Reset();
            }

            /// <summary>
            /// Returns a new FileEntry on each read. It copies the current fields, so later
            /// MoveNext calls don't change entries already handed out.
            /// </summary>
            public FileEntry Current {
                get {
                    return new FileEntry(currentPath, findData);
                }
            }

            /// <summary>
            /// Repeated calls do nothing after the first.
            /// </summary>
            public void Dispose() {
                if (findHandle != null) {
                    findHandle.Dispose();
                    findHandle = null;
                }
            }

            object IEnumerator.Current {
                get {
                    return new FileEntry(currentPath, findData);
                }
            }

            public bool MoveNext() {
                return this.MoveNextCore();
            }

            internal bool MoveNextCore() {
                do {
                    if (needToCallFindNext) {
                        hasCurrent = FindNextFile(findHandle, findData);
                    }
                    // Right after StartFind (needToCallFindNext false), the first match already
                    // sits in findData and must be examined before any FindNextFile call.
                    var checkEntry = hasCurrent || !needToCallFindNext;
                    // Directory entries are never returned as results. With wildcardDir, the same
                    // listing also supplies the subfolders to queue.
                    while (checkEntry && (findData.Attributes & FileAttributes.Directory) == FileAttributes.Directory) {
                        if (wildcardDir) {
                            string str = findData.FileName;
                            // Skips exactly "." and "..". Names that only start with a dot, such
                            // as ".cache", are still descended into.
                            if ((str[0] != '.') || ((str.Length != 1) && ((str[1] != '.') || (str.Length != 2)))) {
                                subDirs.Add(Path.Combine(currentPath, str));
                            }
                        }
                        hasCurrent = FindNextFile(findHandle, findData);
                        checkEntry = hasCurrent;
                    }
                    if (hasCurrent) {
                        needToCallFindNext = true;
                        return true;
                    }
                    // This is a separate directory-only pass, used when the file pattern alone
                    // would not list the subfolders. It reuses findData, which works only because
                    // no entry is current at this point.
                    if (scanSubDirs) {
                        FileEntry.FindHandle subDirHandle = FindFirstFileEx(Path.Combine(currentPath, App2.UiStrings.dvq()), 1, findData, 1, null, 0); // FindExInfoBasic, FindExSearchLimitToDirectories
                        if (!subDirHandle.IsInvalid) {
                            do {
                                if ((findData.Attributes & FileAttributes.Directory) == FileAttributes.Directory) {
                                    string str = findData.FileName;
                                    if ((str[0] != '.') || ((str.Length != 1) && ((str[1] != '.') || (str.Length != 2)))) {
                                        subDirs.Add(Path.Combine(currentPath, str));
                                    }
                                }
                            } while (FindNextFile(subDirHandle, findData));
                        }
                        subDirHandle.Dispose();
                    }
                    // Each folder's subfolders are queued as one batch and batches are taken in
                    // order, so the walk is breadth-first: all folders of one level before the
                    // next level.
                    if (subDirs.Count > 0) {
                        pending.Enqueue(subDirs);
                        subDirs = new List<string>();
                    }
                    pathIndex++;
                    if (pathIndex == paths.Count) {
                        if (pending.Count == 0) {
                            // Stepping back keeps pathIndex + 1 == paths.Count, so a further
                            // MoveNext ends here again and returns false.
                            pathIndex--;
                            return false;
                        }
                        paths = pending.Dequeue();
                        pathIndex = 0;
                    }
                    string path = paths[pathIndex];
                    this.StartFind(path);
                } while (true);
            }

            private void StartFind(string path) {
                // The previous folder's handle is closed before the next one is opened, so only
                // one folder search is open at a time.
                if (findHandle != null) {
                    findHandle.Dispose();
                }
                var fileIOPermission = new FileIOPermission(FileIOPermissionAccess.PathDiscovery, path);
                // This throws before any native call if path discovery is denied for the folder.
                fileIOPermission.Demand();
                string lpFileName = Path.Combine(path, searchPattern);
                if (useFindEx) {
                    findHandle = FindFirstFileEx(lpFileName, infoLevel, findData, searchOp, null, additionalFlags);
                } else {
                    findHandle = FindFirstFile(lpFileName, findData);
                }
                currentPath = path;
                // FindFirstFile(Ex) has already filled findData with the first match, so the next
                // MoveNextCore must not start with FindNextFile.
                needToCallFindNext = false;
                hasCurrent = !findHandle.IsInvalid; // hasCurrent 仍可能會被 MoveNextCore 的 while 重設為 false
            }

            /// <summary>
            /// Drops all queued folders and starts again at rootPath.
            /// </summary>
            internal void ResetState() {
                pathIndex = 0;
                needToCallFindNext = false;
                hasCurrent = false;
                paths = new string[] { rootPath };
                findData = new FindData();
                subDirs = new List<string>();
                pending = new Queue<IList<string>>();
                this.StartFind(rootPath);
            }

            public void Reset() {
                ResetState();
            }
        }
    }
}
