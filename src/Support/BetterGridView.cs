using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Read-only grid with programmatic column sorting (glyphs), column tool tips, type-ahead search
	/// over chosen columns, a status text and export of its rows.
	/// </summary>
	public class BetterGridView : DataGridView
	{
		/// <summary>
		/// Sort order shown by the grid: column index and direction.
		/// </summary>
		internal class SortParams
		{
			internal int Column = -1;
			internal bool Ascending = true;
		}

		// Typing more than this long after the previous key starts a new search.
		private const int SearchResetMilliseconds = 1000;

		private int sortColumn = -1;
		private bool sortAscending = true;
		private readonly List<int> searchableColumns = new List<int>();
		private string searchText = string.Empty;
		private DateTime lastSearchKey = DateTime.MinValue;

		/// <summary>
		/// Raised when StatusText changes.
		/// </summary>
		internal event EventHandler StatusChanged;

		/// <summary>
		/// Current row, row count and search text, for a status bar.
		/// </summary>
		internal string StatusText { get; private set; } = string.Empty;

		/// <summary>
		/// Sorted column, -1 when unsorted.
		/// </summary>
		internal int SortColumn
		{
			get { return sortColumn; }
		}

		/// <summary>
		/// True when the column is the sorted one and sorted ascending.
		/// </summary>
		internal bool IsColumnAscending(int column)
		{
			return column == sortColumn && sortAscending;
		}

		/// <summary>
		/// Records the sort order and shows its glyph on the sorted column only.
		/// </summary>
		internal void SetSortGlyphs(SortParams sortParams)
		{
			sortColumn = sortParams.Column >= 0 && sortParams.Column < Columns.Count ? sortParams.Column : -1;
			sortAscending = sortParams.Ascending;
			foreach (DataGridViewColumn column in Columns)
			{
				column.HeaderCell.SortGlyphDirection = column.Index != sortColumn ? SortOrder.None : (sortAscending ? SortOrder.Ascending : SortOrder.Descending);
			}
		}

		/// <summary>
		/// Adds a narrow column sized to its header; returns its index.
		/// </summary>
		internal int AddColumn(string header)
		{
			return AddColumn(header, TextRenderer.MeasureText(header, ColumnHeadersDefaultCellStyle.Font ?? Font).Width + 20, string.Empty);
		}

		/// <summary>
		/// Adds a text column sorted by code (header clicks); returns its index.
		/// </summary>
		internal int AddColumn(string header, int width, string toolTip)
		{
			DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
			column.Name = header;
			column.HeaderText = header;
			column.Width = width;
			column.ToolTipText = toolTip;
			column.SortMode = DataGridViewColumnSortMode.Programmatic;
			return Columns.Add(column);
		}

		internal void SetColumnToolTip(int column, string toolTip)
		{
			Columns[column].ToolTipText = toolTip;
		}

		/// <summary>
		/// Makes the column one that type-ahead search looks in.
		/// </summary>
		internal void AddSearchableColumn(int column)
		{
			if (!searchableColumns.Contains(column))
				searchableColumns.Add(column);
		}

		internal void ApplyColumnStyles(bool readOnly)
		{
			foreach (DataGridViewColumn column in Columns)
			{
				column.ReadOnly = readOnly;
				column.HeaderCell.Style.WrapMode = DataGridViewTriState.False;
				column.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
			}
		}

		/// <summary>
		/// List look: whole rows selected one at a time, no row headers, no editing by the user.
		/// </summary>
		internal void InitializeStyle()
		{
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			AllowUserToResizeRows = false;
			AllowUserToOrderColumns = false;
			RowHeadersVisible = false;
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			MultiSelect = false;
			EditMode = DataGridViewEditMode.EditProgrammatically;
			ReadOnly = true;
			BackgroundColor = SystemColors.Window;
			CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
			ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			DefaultCellStyle.ForeColor = SystemColors.WindowText;
			DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
			DefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
		}

		/// <summary>
		/// Cell text colour: grey while the grid is disabled.
		/// </summary>
		internal Color TextColor
		{
			get { return Enabled ? DefaultCellStyle.ForeColor : SystemColors.GrayText; }
		}

		/// <summary>
		/// Export field separator: the culture's list separator (what spreadsheets expect).
		/// </summary>
		internal char Separator
		{
			get { return CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]; }
		}

		/// <summary>
		/// Rebuilds StatusText (current row, row count, search text) and raises StatusChanged.
		/// </summary>
		internal void UpdateStatus()
		{
			int current = CurrentCell != null ? CurrentCell.RowIndex + 1 : 0;
			string status = string.Format("{0} / {1}", current, RowCount);
			if (searchText.Length > 0)
				status += " \u2013 " + searchText;
			if (status != StatusText)
			{
				StatusText = status;
				StatusChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets the type-ahead search text (empty ends the search).
		/// </summary>
		internal void SetSearchText(string text)
		{
			searchText = text;
			UpdateStatus();
		}

		internal void SuspendDrawing()
		{
			GridDrawing.SuspendDrawing(this);
		}

		internal void ResumeDrawing(bool refresh)
		{
			GridDrawing.ResumeDrawing(this);
			if (refresh)
				Refresh();
		}

		/// <summary>
		/// Writes the header and every visible row, fields in columnOrder (default: the visible
		/// columns in display order) separated by Separator.
		/// </summary>
		internal virtual void ExportRows(StreamWriter writer, int[] columnOrder = null)
		{
			int[] order = columnOrder ?? Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.Index).ToArray();
			string separator = Separator.ToString();
			writer.WriteLine(string.Join(separator, order.Select(i => Columns[i].HeaderText)));
			for (int row = 0; row < RowCount; row++)
			{
				if (Rows[row].Visible)
					writer.WriteLine(string.Join(separator, order.Select(i => Convert.ToString(Rows[row].Cells[i].FormattedValue))));
			}
		}

		/// <summary>
		/// Type-ahead: printable keys extend the search text and move to the next visible row
		/// (from the current one) whose searchable cell starts with it.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.Handled || char.IsControl(e.KeyChar) || searchableColumns.Count == 0)
				return;
			if ((DateTime.Now - lastSearchKey).TotalMilliseconds > SearchResetMilliseconds)
				searchText = string.Empty;
			// A space only continues a search; on its own it stays with the grid (group toggle).
			if (e.KeyChar == ' ' && searchText.Length == 0)
				return;
			lastSearchKey = DateTime.Now;
			SetSearchText(searchText + e.KeyChar);
			int start = CurrentCell != null ? CurrentCell.RowIndex : 0;
			for (int n = 0; n < RowCount; n++)
			{
				int row = (start + n) % RowCount;
				if (Rows[row].Visible && searchableColumns.Any(c => Convert.ToString(Rows[row].Cells[c].Value).StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase)))
				{
					CurrentCell = Rows[row].Cells[CurrentCell != null ? CurrentCell.ColumnIndex : searchableColumns[0]];
					UpdateStatus();
					break;
				}
			}
			e.Handled = true;
		}
	}
}
