namespace Support {
    using System;
    using Microsoft.Win32.SafeHandles;
    using System.Security.Permissions;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Field order and sizes must match the Win32 WIN32_FIND_DATA layout. Being a class, it is
    /// passed by reference, so the native calls fill this instance in place.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto), BestFitMapping(false)]
    internal class FindData {

		// 公開欄位
		public FileAttributes Attributes;
		public uint CreationTimeLow;
		public uint CreationTimeHigh;
		public uint LastAccessTimeLow;
		public uint LastAccessTimeHigh;
		public uint LastWriteTimeLow;
		public uint LastWriteTimeHigh;
		/// <summary>
		/// The high part comes first, as in the native struct.
		/// </summary>
		public uint SizeHigh;
		public uint SizeLow;
		public int Reserved0;
		public int Reserved1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
		public string FileName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)]
		public string AlternateFileName;

        public override string ToString() {
            return App2.UiStrings.dvu() + this.FileName;
        }
    }
}
