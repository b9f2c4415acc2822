/*
 * Represents a saved position as a base path, folder, file name and index. It is parsed from a
 * '`'-separated line of key/value pairs, and can be written back through Serialize or flattened
 * with JoinFields. Exists checks that the combined path is present on disk.
 */
using System.IO;

namespace Support
{
   internal class BookmarkEntry
   {
      /// <summary>
      /// Stays 0 unless an Index pair is parsed.
      /// </summary>
      internal int Index;
      private const char FieldSeparator = '`';

      internal string BasePath = string.Empty;
      internal string Folder = string.Empty;
      internal string FileName = string.Empty;

      internal BookmarkEntry()
      { }

      /// <summary>
      /// Sets only the base path, so Exists is false for this entry until a file name is filled in.
      /// </summary>
      internal BookmarkEntry(AlteNix.User user)
      {
         BasePath = user.GetDefaultAudioBasePath();
      }

      internal BookmarkEntry(string line)
      {
         // Pairs that fail to split or carry unrecognised keys are ignored. A later duplicate key
         // overwrites an earlier one.
         foreach (string pair in line.Split(FieldSeparator))
         {
            if (SettingsTextCodec.Split(pair, out string key, out string value))
            {
               if (key == App2.UiStrings.BasePathKey())
               {
                  BasePath = value;
               }
               else if (key == App2.UiStrings.FolderKey())
               {
                  Folder = value;
               }
               else if (key == App2.UiStrings.FileNameKey())
               {
                  FileName = value;
               }
               else if (key == App2.UiStrings.IndexKey())
               {
                  // int.Parse throws on non-numeric text, which stops construction of the entry.
                  Index = int.Parse(value);
               }
            }
         }
      }

      internal bool Exists()
      {
         // Short-circuits, so the disk is touched only when both base path and file name are
         // non-empty. An empty folder is allowed.
         return !string.IsNullOrEmpty(BasePath)
             && !string.IsNullOrEmpty(FileName)
             && File.Exists(GetFullPath());
      }

      internal string GetFullPath()
      {
         // Path.Combine skips empty segments, and a rooted later segment discards those before it.
         // For example, an empty folder yields BasePath joined directly to FileName.
         return Path.Combine(BasePath, Folder, FileName);
      }

      internal string JoinFields()
      {
         return
               BasePath + App2.UiStrings.JoinSeparator()
             + Folder + App2.UiStrings.JoinSeparator()
             + FileName + App2.UiStrings.JoinSeparator()
             + Index;
      }

      internal string Serialize()
      {
         return
               App2.UiStrings.BasePathEntry() + BasePath + App2.UiStrings.EntrySeparator()
             + App2.UiStrings.FolderEntry() + Folder + App2.UiStrings.EntrySeparator()
             + App2.UiStrings.FileNameEntry() + FileName + App2.UiStrings.EntrySeparator()
             + App2.UiStrings.IndexEntry() + Index;
      }
   }
}
