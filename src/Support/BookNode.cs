using System;
using System.Collections.Generic;
using System.Linq;

namespace Support
{
	/// <summary>
	/// A row of a book tree: the book itself (root) or one of its files (child).
	/// </summary>
	internal class BookNode
	{
		private readonly BookRecord record;
		private readonly BookFile file;
		private readonly BookRootNode root;

		internal BookNode(BookRecord record, BookFile file, BookRootNode root)
		{
			this.record = record;
			this.file = file;
			this.root = root ?? (BookRootNode)this;
		}

		internal BookRecord GetRecord()
		{
			return record;
		}

		internal BookFile GetFile()
		{
			return file;
		}

		internal BookRootNode GetRoot()
		{
			return root;
		}

		/// <summary>
		/// One root per record (showing its first file), followed by one child per file when the
		/// record has several; records are ordered by the key of their root.
		/// </summary>
		internal static List<BookNode> SortRecords<T>(IEnumerable<BookRecord> records, Func<BookNode, T> keySelector, bool descending)
		{
			var roots = new List<BookRootNode>();
			foreach (var record in records)
			{
				var root = new BookRootNode(record, record.Files.Count > 0 ? record.Files[0] : null);
				if (record.Files.Count > 1)
				{
					foreach (var file in record.Files)
						root.Children.Add(new BookChildNode(record, file, root));
				}
				roots.Add(root);
			}

			var ordered = descending ? roots.OrderByDescending<BookRootNode, T>(keySelector) : roots.OrderBy<BookRootNode, T>(keySelector);
			var result = new List<BookNode>();
			foreach (var root in ordered.ThenBy(r => r.GetRecord().Key, StringComparer.Ordinal))
			{
				result.Add(root);
				result.AddRange(root.Children);
			}
			return result;
		}
	}

	internal class BookRootNode : BookNode
	{
		internal BookRootNode(BookRecord record, BookFile file) : base(record, file, null)
		{
		}

		internal List<BookChildNode> Children = new List<BookChildNode>();

		/// <summary>
		/// Positions to page through: the root itself, then each child.
		/// </summary>
		internal int Audio_Page_Count()
		{
			return 1 + Children.Count;
		}
	}

	internal class BookChildNode : BookNode
	{
		internal BookChildNode(BookRecord record, BookFile file, BookRootNode root) : base(record, file, root)
		{
		}
	}
}
