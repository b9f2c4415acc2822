/*
 * A virtual-mode grid of the books in a Library: one root row per record and, for records with
 * more than one file, one child row per file that can be collapsed under its root. The node list
 * items and the dictionary itemIndices map row index to node and back; RebuildRows rebuilds both
 * whenever the list changes. Cell text, tooltips and colours are computed on demand from the node
 * at each row. ConfigureGrid must run first, because it sets the column index fields that every
 * other method uses. SetLibrary loads the data, and the Select methods raise itemSelected exactly
 * once per programmatic selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App2;
using Support;
using Cryptography;

namespace AlteNix
{
	public class BookDetailsGridView : BetterGridView
	{
		// UI

		private ContextMenuStrip groupMenu;
		/// <summary>
		/// Items of the context menu opened by right-clicking the toggle column; their Click
		/// handlers are attached in ConfigureGrid and removed in DetachLibraryEvents.
		/// </summary>
		private ToolStripMenuItem expandAllMenuItem;
		private ToolStripMenuItem collapseAllMenuItem;
		private System.ComponentModel.IContainer components;
		internal const int DefaultColumnIndex = 1;

		/// <summary>
		/// Column positions set by ConfigureGrid; until it runs, they all hold zero.
		/// </summary>
		private int toggleColumnIndex;
		private int keyColumnIndex;
		private int primaryFileColumnIndex;
		private int mainFileColumnIndex;
		private int altFileColumnIndex;
		private int dateColumnIndex;

		/// <summary>
		/// Suppression des appels récursifs au gestionnaire de sélection.
		/// </summary>
		private bool suppressSelectionEvents = false;

		// Listes synchrones

		/// <summary>
		/// Éléments affichés.
		/// </summary>
		private List<BookNode> items = new List<BookNode>();

		/// <summary>
		/// Elément → indice.
		/// </summary>
		private Dictionary<BookNode, int> itemIndices = new Dictionary<BookNode, int>();

		// Tri

		private BetterGridView.SortParams sortParams = new BetterGridView.SortParams();

		/// <summary>
		/// Collapsed group roots. RebuildRows and IsExpanded test these entries against nodes in
		/// items, so SortByColumn remaps them by record key after the list is rebuilt.
		/// </summary>
		private HashSet<BookRootNode> collapsedGroups = new HashSet<BookRootNode>();

		// Dernier livre affiché.

		private BookNode lastSelectedItem = null;

		private EventHandler<ItemSelectedArgs> itemSelected;

		private Library library;

		/// <summary>
		/// Set only while RebuildRows adds rows; OnRowStateChanged skips the base handler while it
		/// is true.
		/// </summary>
		private bool rebuildingRows = false;

		public BookDetailsGridView()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupMenu = new System.Windows.Forms.ContextMenuStrip(components);
			this.expandAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.collapseAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();

			this.groupMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();

			// groupMenu

			this.groupMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
					this.expandAllMenuItem, this.collapseAllMenuItem });
			this.groupMenu.Name = UiStrings.ContextMenuName();
			this.groupMenu.ShowImageMargin = false;
			this.groupMenu.Size = new System.Drawing.Size(110, 48);

			// expandAllMenuItem

			this.expandAllMenuItem.Name = UiStrings.ExpandAllItemName();
			this.expandAllMenuItem.Size = new System.Drawing.Size(109, 22);
			this.expandAllMenuItem.Text = UiStrings.ExpandAllText();

			// collapseAllMenuItem

			this.collapseAllMenuItem.Name = UiStrings.CollapseAllItemName();
			this.collapseAllMenuItem.Size = new System.Drawing.Size(109, 22);
			this.collapseAllMenuItem.Text = UiStrings.CollapseAllText();

			this.groupMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);
		}

		internal void ApplyToolTipSettings()
		{
			// One config flag controls both the cell tooltips and the tooltips of the group menu.
			ShowCellToolTips = groupMenu.ShowItemToolTips = AppController.Config.ShowToolTips;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private List<BookNode> BuildItemList(Library source)
		{
			// A null library or a null Records collection gives an empty list. The final false is
			// the descending flag, as SortItems passes !Ascending there, so rows come out in
			// ascending key order.
			if (source != null && source.Records != null)
				lock (source.Records)
					return BookNode.SortRecords(source.Records.Values, item => item.GetRoot().GetRecord().Key, false);
			else
				return new List<BookNode>();
		}

		internal void SelectRecord(BookRecord record)
		{
			// Reloading goes through SetLibrary, which resets the sort to key ascending and
			// expands every group before the record is looked up.
			this.SetLibrary(library, false, false);

			// Invalidate followed by Update repaints the reloaded grid at once, before the
			// selection moves.
			Invalidate();
			Update();

			var root = this.FindRoot(record.Key);

			if (root != null)
			{
				// A record with null or empty Files selects nothing.
				if (root.GetRecord().Files != null)
				{
					int fileCount = root.GetRecord().Files.Count;
					if (fileCount > 0)
					{
						// Groupe à plusieurs fichiers : l'enfant du dernier fichier.

						BookNode target = (fileCount > 1 && root.Children != null) ?
							root.Children.Find(new Predicate<BookChildNode>(delegate (BookChildNode child)
							{
								// The child is matched by == against the last entry of Files. If
								// no child matches, Find gives null and SelectItemInView does
								// nothing.
								return child.GetFile() == root.GetRecord().Files.Last();
							})) : (BookNode)root;
						// findMatch is true here, so the row is found again by record key and file
						// through FindMatchingItem.
						this.SelectItemInView(target, true, primaryFileColumnIndex);
					}
				}
			}
		}

		internal void SelectItem(BookNode item)
		{
			// Same reload as SelectRecord, so the root is searched for in a freshly built list.
			this.SetLibrary(library, false, false);

			Invalidate();
			Update();

			// Find volume.

			var root = this.FindRoot(item.GetRecord().Key);

			// findMatch is false because FindRoot already returned a node taken from items.
			if (root != null)
				this.SelectItemInView(root, false, primaryFileColumnIndex);
		}

		private int IndexOf(BookNode item)
		{
			// Throws KeyNotFoundException for a node that is not in the current list, so callers
			// must pass nodes taken from items.
			return itemIndices[item];
		}

		private BookNode ItemAt(int index)
		{
			return items[index];
		}

		/// <summary>
		/// Initialise la grille.
		/// </summary>
		internal void ConfigureGrid()
		{
			HorizontalScrollBar.Visible = false;
			RowTemplate.Height = 20;
			InitializeStyle();

			// Double-buffered to stop flickering on scroll
			DoubleBuffered = true;
			// In virtual mode the cells store no values; OnCellValueNeeded supplies each one from
			// items when the grid asks for it.
			VirtualMode = true; // La montagne de données n'est pas smoothable.

			// These handlers and the library handler below are added on every call, so a second
			// call would subscribe them twice; DetachLibraryEvents removes one subscription of
			// each.
			expandAllMenuItem.Click += OnExpandAllClick;
			collapseAllMenuItem.Click += OnCollapseAllClick;

			Rows.Clear();
			Columns.Clear();

			toggleColumnIndex = AddColumn(UiStrings.ToggleColumnHeader());
			SetColumnToolTip(toggleColumnIndex, UiStrings.ToggleColumnToolTip());

			keyColumnIndex = AddColumn(UiStrings.KeyColumnHeader(), 100, UiStrings.KeyColumnToolTip() + Environment.NewLine + UiStrings.KeyColumnToolTipDetail());
			primaryFileColumnIndex = AddColumn(UiStrings.PrimaryFileColumnHeader(), 100, UiStrings.PrimaryFileColumnToolTip() + Environment.NewLine + UiStrings.FileColumnToolTipDetail());
			Columns[primaryFileColumnIndex].MinimumWidth = 100;
			mainFileColumnIndex = AddColumn(UiStrings.MainFileColumnHeader(), 100, UiStrings.MainFileColumnToolTip() + Environment.NewLine + UiStrings.MainFileColumnToolTipDetail());
			Columns[mainFileColumnIndex].MinimumWidth = 100;
			altFileColumnIndex = AddColumn(UiStrings.AltFileColumnHeader(), 100, UiStrings.AltFileColumnToolTip() + Environment.NewLine + UiStrings.FileColumnToolTipDetail());
			Columns[altFileColumnIndex].MinimumWidth = 100;
			dateColumnIndex = AddColumn(UiStrings.DateColumnHeader(), 100, UiStrings.DateColumnToolTip());
			Columns[dateColumnIndex].MinimumWidth = 100;

			// The key column and the three file columns are searchable; the toggle and date
			// columns are not.
			AddSearchableColumn(keyColumnIndex);
			AddSearchableColumn(primaryFileColumnIndex);
			AddSearchableColumn(mainFileColumnIndex);
			AddSearchableColumn(altFileColumnIndex);

			ApplyColumnStyles(true);

			ResizeColumns();

			AppEvents.AddLibraryChangedHandler(OnLibraryChanged);
		}

		private void OnLibraryChanged(object sender, LibraryChangedArgs args)
		{
			// Only changes to the library shown here count. Every row with the changed record's
			// key is invalidated, root and child alike, so the grid asks for its values again;
			// items itself is not rebuilt.
			if (library != null && args.GetLibrary().GetId() == library.GetId())
			{
				foreach (var item in items)
				{
					if (item.GetRecord().Key == args.GetRecord().Key) // Askip on ne s'embêtera pas à regarder si le résultat diffère... ? En tout cas cette méthode est appelée très souvent.
					{
						InvalidateRow(IndexOf(item));
					}
				}
			}
		}

		/// <summary>
		/// Élément de la ligne courante.
		/// </summary>
		internal BookNode GetCurrentItem()
		{
			// Gives null when there is no current row or its index lies outside items.
			BookNode current = null;

			if (CurrentRow != null)
			{
				var rowIndex = CurrentRow.Index;

				if (rowIndex >= 0 && rowIndex < items.Count)
					current = items[rowIndex];
			}

			return current;
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			// Selections made through SelectItemInView and RebuildRows set
			// suppressSelectionEvents, so they do not come through here.
			if (!suppressSelectionEvents)
			{
				var current = GetCurrentItem();

				if (current != null)
				{
					// Comparing with lastSelectedItem stops repeated notifications for the same
					// item. An empty selection raises null every time.
					if (current != lastSelectedItem)
					{
						lastSelectedItem = current;
						RaiseItemSelected(current);
					}
				}
				else // si e == null si passé au mode recherche par ex.
					RaiseItemSelected(null);
			}
		}

		/// <summary>
		/// Rafraîchit la source en conservant le tri, la sélection et le
		/// défilement.
		/// </summary>
		internal void ReloadPreservingState()
		{
			// Drawing stays suspended until the end, so the reload, the re-sort and the scroll
			// restore appear as one repaint.
			GridDrawing.SuspendDrawing(this);

			int sortColumn = SortColumn;
			// With no sort column, ascending is false; the block at the end then does nothing.
			bool ascending = sortColumn != -1 ? IsColumnAscending(sortColumn) : false;

			// CurrentRow buggue après le rafraîchissement, on le refait
			// manuellement.
			var current = GetCurrentItem();
			int columnIndex = -1;

			if (current != null && CurrentCell != null)
			{
				columnIndex = CurrentCell.ColumnIndex;
			}

			// Scroll positions are saved before SetLibrary clears and rebuilds the rows.
			int firstColumn = FirstDisplayedScrollingColumnIndex;
			int firstRow = FirstDisplayedScrollingRowIndex;

			// Re-affiche la grille.
			this.SetLibrary(library, false, false);

			// findMatch finds the row again by key and file, because the saved node may no longer
			// be in the rebuilt list. A column of -1 lets SelectItemInView choose one.
			this.SelectItemInView(current, true, columnIndex);

			// Si on était sur une grille ordonnée, on la garde.
			if (sortColumn != -1)
			{
				// SetLibrary has already sorted by key ascending, so only a different sort is
				// applied again. Example: date descending leads to SortByColumn(dateColumnIndex,
				// false); key ascending is skipped.
				if (sortColumn != keyColumnIndex || !ascending)
				{
					SortByColumn(sortColumn, ascending);
				}
			}

			// Setting a scroll index that is out of range after the reload throws; the exception
			// is ignored and the default position stays.
			try { FirstDisplayedScrollingColumnIndex = firstColumn; }
			catch { }
			try { FirstDisplayedScrollingRowIndex = firstRow; }
			catch { }

			UpdateStatus();

			GridDrawing.ResumeDrawing(this);
		}

		/// <summary>
		/// Livre courant modifié.
		/// </summary>
		internal void AddItemSelectedHandler(EventHandler<ItemSelectedArgs> handler)
		{
			itemSelected += handler;
		}

		internal void RemoveItemSelectedHandler(EventHandler<ItemSelectedArgs> handler)
		{
			itemSelected -= handler;
		}

		/// <summary>
		/// Livre actuel modifié.
		/// </summary>
		private void RaiseItemSelected(BookNode item)
		{
			// With no handler attached, nothing is raised.
			itemSelected?.Invoke(this, new ItemSelectedArgs(item));
		}

		/// <summary>
		/// Trouve un livre par identifiant.
		/// </summary>
		private BookRootNode FindRoot(String key)
		{
			// Linear scan. It returns the first root row whose record key equals key, or null.
			int foundIndex = -1;

			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				if (item is BookRootNode && item.GetRecord().Key == key)
				{
					foundIndex = i;
					break;
				}
			}

			return foundIndex >= 0 ? items[foundIndex] as BookRootNode : null;
		}

		/// <summary>
		/// Trouve la ligne d'un livre.
		/// </summary>
		private BookNode FindMatchingItem(BookNode target)
		{
			// Matches on record key together with BookFile.AreEqual on the file. This is how a
			// node is found again in a list built after the one it came from.
			int foundIndex = -1;

			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				if (item.GetRecord().Key == target.GetRecord().Key && BookFile.AreEqual(item.GetFile(), target.GetFile()))
				{
					foundIndex = i;
					break;
				}
			}

			return foundIndex >= 0 ? items[foundIndex] : null;
		}

		/// <summary>
		/// Livre désigné par identifiant.
		/// </summary>
		internal void SelectByKey(String key)
		{
			// The first row with the key is taken, root or child, and selected without matching
			// because it already comes from items.
			int foundIndex = -1;

			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				if (item.GetRecord().Key == key)
				{
					foundIndex = i;
					break;
				}
			}

			if (foundIndex >= 0)
			{
				var found = items[foundIndex];
				this.SelectItemInView(found, false, DefaultColumnIndex);
			}
		}

		/// <summary>
		/// Livre en cours affiché.
		/// </summary>
		internal void SelectItemInView(BookNode item, bool findMatch = true, int columnIndex = DefaultColumnIndex)
		{
			// A null item does nothing. An item with no matching row selects the first row
			// instead, which does nothing on an empty grid.
			if (item != null)
			{
				var target = findMatch ? FindMatchingItem(item) : item;
				if (target != null)
				{
					// Déplier le groupe de l'élément.
					SetGroupExpanded(target.GetRoot(), true);

					// The group is expanded first so the target row is visible before it is
					// selected.
					int rowIndex = itemIndices[target];

					int column = columnIndex;
					// With column -1, the current cell's column is kept when there is a valid
					// current row. Otherwise a child node gets the primary file column; a root
					// keeps -1, which SelectCell turns into DefaultColumnIndex.
					if (column == -1) // pas d'index
					{
						if (CurrentRow != null && CurrentRow.Index >= 0 && CurrentRow.Index < items.Count)
						{
							// Cellule en cours → même colonne.
							column = CurrentCell.ColumnIndex;
						}
						else if (item is BookChildNode)
						{
							// Sur un fichier → colonne du fichier.
							column = primaryFileColumnIndex;
						}
					}

					// Suppression keeps OnSelectionChanged quiet while the cell moves. The event
					// is then raised once, explicitly, with the matched node.
					suppressSelectionEvents = true;
					SelectCell(rowIndex, column);
					suppressSelectionEvents = false;

					RaiseItemSelected(target);
				}
				else
				{
					SelectCell(0, DefaultColumnIndex);
				}
			}
		}

		private bool IsValidCell(int rowIndex, int columnIndex)
		{
			// Checks the index against both Rows and items, so a row index is used only when it is
			// valid for the grid and for the list.
			return
				(rowIndex < Rows.Count)
				&&
				(rowIndex >= 0)
				&&
				(columnIndex < Columns.Count)
				&&
				(columnIndex >= 0)
				&&
				(items != null)
				&&
				(rowIndex < items.Count);
		}

		protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
		{
			if (!IsValidCell(e.RowIndex, e.ColumnIndex))
				return;

			_ = Rows[e.RowIndex].Cells[e.ColumnIndex];

			var item = ItemAt(e.RowIndex);

			// The toggle column shows a symbol only for groups, meaning roots with more than one
			// file: the expand symbol when collapsed and the collapse symbol when expanded.
			if (e.ColumnIndex == toggleColumnIndex)
			{
				// Toggle

				// Empty if not a volume with more than 1 item.
				if (!IsGroup(item))
				{
					e.Value = string.Empty;
					return;
				}

				var collapsed = !IsExpanded(item as BookRootNode);
				// Groupe replié → symbole de dépliage, sinon de repliage.
				e.Value = collapsed ? UiStrings.ExpandSymbol() : UiStrings.CollapseSymbol();
				return;
			}

			var record = item.GetRecord();
			// The key, main file, alternate file and date columns show text only on root rows. The
			// primary file column shows each node's own file, so child rows show their file there.
			var isRoot = (item is BookRootNode);

			if (e.ColumnIndex == keyColumnIndex)
			{
				e.Value = isRoot ? record.Key : string.Empty;
			}
			else if (e.ColumnIndex == primaryFileColumnIndex)
			{
				e.Value = GetFileName(item.GetFile());
			}
			else if (e.ColumnIndex == mainFileColumnIndex)
			{
				e.Value = isRoot ? GetFileName(record.MainFile) : string.Empty;
			}
			else if (e.ColumnIndex == altFileColumnIndex)
			{
				e.Value = isRoot ? GetFileName(record.AltFile) : string.Empty;
			}
			else if (e.ColumnIndex == dateColumnIndex)
			{
				// DateTime.MinValue stands for no date and shows as an empty cell.
				e.Value = (isRoot && record.Date != DateTime.MinValue) ? DateFormatter.Format(record.Date) : string.Empty;
			}
		}

		private static String GetFileName(BookFile file)
		{
			String fileName = string.Empty;
			if (file != null)
			{
				// Path.GetFileName can throw on characters it rejects in a path; such a name, like
				// a null file, shows as an empty string.
				try
				{
					fileName = System.IO.Path.GetFileName(file.Name);
				}
				catch (System.Exception) { }
			}
			return fileName;
		}

		/// <summary>
		/// Texte de la cellule courante.
		/// </summary>
		protected override void OnCellToolTipTextNeeded(DataGridViewCellToolTipTextNeededEventArgs e)
		{
			if (!IsValidCell(e.RowIndex, e.ColumnIndex))
				return;

			var item = items[e.RowIndex];

			// Tooltips for the main and alternate files are shown on child rows too, although
			// those cells are empty there. The date column falls through to the base handler only.
			if (e.ColumnIndex == toggleColumnIndex && IsGroup(item))
				e.ToolTipText = UiStrings.ToggleColumnToolTip();
			else if (e.ColumnIndex == keyColumnIndex)
				e.ToolTipText = BuildPathToolTip(library.RootPath, item.GetRecord().Key);
			else if (e.ColumnIndex == primaryFileColumnIndex)
				e.ToolTipText = GetFileToolTip(item.GetFile());
			else if (e.ColumnIndex == altFileColumnIndex)
				e.ToolTipText = GetFileToolTip(item.GetRecord().AltFile);
			else if (e.ColumnIndex == mainFileColumnIndex)
				e.ToolTipText = GetFileToolTip(item.GetRecord().MainFile);

			base.OnCellToolTipTextNeeded(e);
		}

		private String GetItemPath(BookNode item)
		{
			return System.IO.Path.Combine(library.RootPath, item.GetRecord().Key);
		}

		private String GetFilePath(BookFile file)
		{
			// file must not be null, since file.Name is read without a check.
			return System.IO.Path.Combine(GetFolder(file), file.Name);
		}

		private String GetFolder(BookFile file)
		{
			String folder = string.Empty;
			// Files in the primary location live under RootPath and all others under
			// SecondaryPath; a null file gives an empty folder.
			if (file != null)
				folder = (file.Location == BookFile.BookLocation.Primary) ? library.RootPath : library.SecondaryPath;
			return folder;
		}

		private String GetFileToolTip(BookFile file)
		{
			if (file == null) return string.Empty;
			return BuildPathToolTip(GetFolder(file), file.Name);
		}

		private String BuildPathToolTip(String folder, String name)
		{
			// A blank folder, for example an unset secondary path, gives no tooltip at all.
			if (string.IsNullOrWhiteSpace(folder))
				return string.Empty;

			// Assurer que ce n'est pas un chemin malformé.
			if (!folder.EndsWith(UiStrings.PathSeparator()))
				folder += UiStrings.PathSeparator();

			// The tooltip is the folder, ending in a separator, on one line, and the prefixed file
			// name on the next.
			return folder + Environment.NewLine + UiStrings.FileNamePrefix() + name;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Espace → déplie ou replie le groupe dans la colonne de bascule.
			if (e.KeyCode == Keys.Space)
			{
				// Space acts only on a valid current cell in the toggle column of a group row;
				// other key presses are left to the base grid.
				if (CurrentCell != null && IsValidCell(CurrentCell.RowIndex, CurrentCell.ColumnIndex) && CurrentCell.ColumnIndex == toggleColumnIndex)
				{
					var item = ItemAt(CurrentCell.RowIndex);
					if (IsGroup(item))
					{
						var root = (item as BookRootNode);
						SetGroupExpanded(root, !IsExpanded(root));
					}
				}
			}
		}

		protected override void OnCellContentClick(DataGridViewCellEventArgs e)
		{
			base.OnCellContentClick(e);

			int rowIndex = e.RowIndex;
			// The header row has index -1 and is skipped.
			if (rowIndex >= 0)
			{
				var item = ItemAt(rowIndex);
				if (e.ColumnIndex == toggleColumnIndex && IsGroup(item))
				{
					ToggleGroup(item as BookRootNode);
				}
			}
		}

		protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
		{
			if (e.RowIndex >= 0)
			{
				var item = ItemAt(e.RowIndex);

				bool succeeded = true;
				BookFile file = null;
				// The key column opens the book's folder. The file columns only pick a file here,
				// so a missing file counts as a failure.
				if (e.ColumnIndex == keyColumnIndex)
					succeeded = CollectionHelpers.OpenFolder(GetItemPath(item));
				else if (e.ColumnIndex == primaryFileColumnIndex)
					succeeded = (file = item.GetFile()) != null;
				else if (e.ColumnIndex == altFileColumnIndex)
					succeeded = (file = item.GetRecord().AltFile) != null;
				else if (e.ColumnIndex == mainFileColumnIndex)
					succeeded = (file = item.GetRecord().MainFile) != null;

				// A selected file is opened from GetFilePath; a failed open replaces the earlier
				// result.
				if (file != null)
					succeeded = CollectionHelpers.OpenFile(GetFilePath(file));

				// Only a failure beeps. Double-clicks on the toggle or date column keep succeeded
				// true and do nothing.
				if (!succeeded) AppController.PlayWarningBeep();
			}

			base.OnCellDoubleClick(e);
		}

		// Affichage ordonné par colonne
		private void SortByColumn(int columnIndex, bool ascending)
		{
			// The current item and column are saved first, because RebuildRows clears the rows and
			// the selection with them.
			SuspendDrawing();
			{
				// Conserver la sélection.
				BookNode selected = null;
				int selectedColumn = -1;
				if (CurrentRow != null && CurrentRow.Index >= 0 && CurrentRow.Index < items.Count)
				{
					selected = items[CurrentRow.Index];
					selectedColumn = CurrentCell.ColumnIndex;
				}

				// Ascending is stored before the column check, so an unsortable column such as the
				// toggle column changes it but leaves the rows as they were.
				sortParams.Ascending = ascending;

				bool sorted = true;

				if (columnIndex == keyColumnIndex)
				{
					SortItems(item => item.GetRecord().Key);
				}
				else if (columnIndex == primaryFileColumnIndex)
				{
					SortItems(item => GetFileName(item.GetFile()));
				}
				else if (columnIndex == altFileColumnIndex)
				{
					SortItems(item => GetFileName(item.GetRecord().AltFile));
				}
				else if (columnIndex == mainFileColumnIndex)
				{
					SortItems(item => GetFileName(item.GetRecord().MainFile));
				}
				else if (columnIndex == dateColumnIndex)
				{
					SortItems(item => item.GetRecord().Date);
				}
				else
				{
					sorted = false;
				}

				if (sorted)
				{
					sortParams.Column = columnIndex;

					// Marquer la bonne colonne (tri asc / desc)
					SetSortGlyphs(sortParams);

					// Reconstruire la grille.
					var previousCollapsed = collapsedGroups;
					// Rows are rebuilt without selecting the first row or resizing, since the
					// selection is restored just below.
					this.RebuildRows(false, false);

					// Restorer la sélection.
					if (selected != null)
					{
						// The old node is found again by key and file in the newly sorted list.
						var match = this.FindMatchingItem(selected);
						if (match != null)
						{
							int rowIndex = itemIndices[match];
							suppressSelectionEvents = true;
							SelectCell(rowIndex, selectedColumn);
							suppressSelectionEvents = false;
						}
					}

					// Conserver les dépliages.
					collapsedGroups = new HashSet<BookRootNode>();
					foreach (var oldRoot in previousCollapsed)
					{
						var root = this.FindRoot(oldRoot.GetRecord().Key);
						if (root != null)
						{
							collapsedGroups.Add(root);
							SetGroupExpanded(root, false);
						}
					}
				}
			}

			ResumeDrawing(true);
		}

		protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
		{
			base.OnColumnHeaderMouseClick(e);

			if (e.ColumnIndex != -1)
			{
				// The new direction is the opposite of the column's current one. Clicking a column
				// shown ascending sorts it descending.
				SortByColumn(e.ColumnIndex, !IsColumnAscending(e.ColumnIndex));
			}
		}

		/// <summary>
		/// Source triée par colonne.
		/// </summary>
		private void SortItems<TKey>(Func<BookNode, TKey> keySelector)
		{
			// Sorted under the lock on the records collection, as BuildItemList does.
			if (library != null)
				lock (library.Records)
					items = BookNode.SortRecords(library.Records.Values, keySelector, !sortParams.Ascending);
		}

		internal void DetachLibraryEvents()
		{
			AppEvents.RemoveLibraryChangedHandler(OnLibraryChanged);

			// The flag stays set until the next RebuildRows, so selection changes raise nothing
			// until then.
			suppressSelectionEvents = true;

			expandAllMenuItem.Click -= OnExpandAllClick;
			collapseAllMenuItem.Click -= OnCollapseAllClick;
		}

		private bool IsGroup(BookNode item)
		{
			var root = (item as BookRootNode);
			// Only a root with more than one file forms a group; single-file roots have no toggle
			// and no child rows shown under them.
			return (root != null && root.GetRecord().Files != null && root.GetRecord().Files.Count > 1);
		}

		private bool IsExpanded(BookRootNode root)
		{
			// A non-group is never expanded, so IsExpanded is only meaningful for group roots.
			return IsGroup(root) && !collapsedGroups.Contains(root);
		}

		private void OnExpandAllClick(object sender, EventArgs e)
		{
			this.SetAllGroupsExpanded(true);
		}

		private void OnCollapseAllClick(object sender, EventArgs e)
		{
			this.SetAllGroupsExpanded(false);
		}

		private void SetChildRowsVisible(BookRootNode root, bool visible)
		{
			if (root.Children != null)
			{
				foreach (var child in root.Children)
				{
					// Every child must be in itemIndices, otherwise IndexOf throws.
					int rowIndex = IndexOf(child);
					Rows[rowIndex].Visible = visible;
					// Don't leave a hidden row selected when actual selection
					// switching is enabled, it is disruptive when using the
					// keyboard.
					if (!visible && Rows[rowIndex].Selected) Rows[IndexOf(root)].Selected = true;
				}
			}
		}

		private void SetGroupExpanded(BookRootNode root, bool expanded)
		{
			// Called for any root by SetAllGroupsExpanded, so roots that are not groups are also
			// added to or removed from collapsedGroups.
			SetChildRowsVisible(root, expanded);

			if (expanded)
				collapsedGroups.Remove(root);
			else
				collapsedGroups.Add(root);

			// Repaints the root's toggle cell so its symbol follows the new state.
			InvalidateCell(toggleColumnIndex, IndexOf(root));
		}

		private void ToggleGroup(BookRootNode root)
		{
			SetGroupExpanded(root, !IsExpanded(root));
		}

		internal void SetAllGroupsExpanded(bool expanded)
		{
			// Hiding or showing child rows can move the scroll position, so the first visible row
			// is saved and set back afterwards.
			int firstRow = FirstDisplayedScrollingRowIndex;

			foreach (var item in items)
			{
				if (item is BookRootNode root)
					SetGroupExpanded(root, expanded);
			}

			if (firstRow >= 0 && firstRow < RowCount)
			{
				try { FirstDisplayedScrollingRowIndex = firstRow; }
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Charge et affiche une liste d'ouvrages.
		/// </summary>
		internal void SetLibrary(Library source, bool selectFirst = true, bool resize = true)
		{
			// Loading always resets to key ascending order and expands every group, because
			// collapsedGroups is cleared.
			library = source;

			// On réinitialisera toujours à l'identifiant.
			sortParams.Column = keyColumnIndex;
			sortParams.Ascending = true;
			SetSortGlyphs(sortParams);

			collapsedGroups.Clear();

			items = BuildItemList(source);

			this.RebuildRows(selectFirst, resize);
		}

		private void RebuildRows(bool selectFirst = true, bool resize = true)
		{
			// Clears the search text, then suppresses selection events while the rows are cleared
			// and added.
			SetSearchText(string.Empty);
			suppressSelectionEvents = true;

			Rows.Clear();
			itemIndices.Clear();

			// Row i always shows items[i]. A node listed twice would make Dictionary.Add throw.
			for (int i = 0; i < items.Count; i++)
				itemIndices.Add(items[i], i);

			// One flag per row. Only child rows of collapsed groups are hidden; root rows always
			// stay visible.
			bool[] hidden = new bool[itemIndices.Count];

			// 1st pass → create an array of rows to hide.
			foreach (var item in items)
			{
				if (IsGroup(item))
				{
					var root = (item as BookRootNode);
					bool hide = !IsExpanded(root);
					foreach (var child in root.Children)
					{
						hidden[IndexOf(child)] = hide;
					}
				}
			}

			// 2nd pass → add multiple lines of non-hidden rows for
			// efficiency, add separate rows for hidden rows (can't add a
			// multi-line range with some hidden rows in it).
			rebuildingRows = true;
			// Visible rows are added in runs. Example: hidden flags F, F, T, F give Rows.Add(2),
			// one hidden row, then Rows.Add(1) after the loop.
			int pendingRows = 0;
			for (int i = 0; i < itemIndices.Count; i++)
			{
				if (hidden[i])
				{
					if (pendingRows > 0)
					{
						Rows.Add(pendingRows);
						pendingRows = 0;
					}
					Rows.Add(new DataGridViewRow() { Visible = false });
				}
				else
				{
					pendingRows++;
				}
			}

			if (pendingRows > 0)
				Rows.Add(pendingRows);

			rebuildingRows = false;

			// Prevent first/last row borders bug (can't be modified): force
			// repaint.
			if (Rows.Count > 0)
			{
				Rows[0].Visible = !Rows[0].Visible;
				Rows[0].Visible = !Rows[0].Visible;
			}

			if (resize)
			{
				ResizeColumns();
			}

			// Suppression ends before the optional first-row selection, so that selection raises
			// the usual event.
			suppressSelectionEvents = false;

			if (selectFirst && Rows.Count > 0)
				SelectCell(0, DefaultColumnIndex);
		}

		protected override void OnRowStateChanged(int rowIndex, DataGridViewRowStateChangedEventArgs e)
		{
			// Fix buggy line update on de/select when an expand/collapse
			// is being done.

			if (!rebuildingRows)
				base.OnRowStateChanged(rowIndex, e);
		}

		internal void SelectCell(int rowIndex, int columnIndex = DefaultColumnIndex)
		{
			// rowIndex must also be below RowCount; only negative indices and an empty grid are
			// checked.
			if (rowIndex >= 0 && RowCount > 0)
			{
				var row = Rows[rowIndex];
				row.Selected = true;                                    // ligne foncée
				// A negative column, such as the -1 passed through from SelectItemInView, falls
				// back to DefaultColumnIndex.
				if (columnIndex < 0) columnIndex = DefaultColumnIndex;
				CurrentCell = row.Cells[columnIndex];                   // cellule vraiment active
				UpdateStatus();

				if (!suppressSelectionEvents)
				{
					// Clearing lastSelectedItem makes OnSelectionChanged raise the event even when
					// the same item is selected again.
					lastSelectedItem = null;
					OnSelectionChanged(new EventArgs());
				}
			}
		}

		private void ResizeColumns()
		{
			if (Columns.Count > 0)  // peut arriver à cause des événement de resize au démarrage = null error
			{
				int clientWidth = ClientRectangle.Width;
				if (clientWidth > 0)
				{
					int fixedWidth = 0;

					// Compute date column width required to display datetimes.
					int dateWidth = 0;
					using (Graphics g = CreateGraphics())
					{
						// The widest formatted date, with padding on both sides, sets the date
						// column width.
						DateTime longestDate = new DateTime(9999, 12, 31, 23, 59, 59);

						SizeF size = g.MeasureString(UiStrings.DateMeasurePadding() + DateFormatter.Format(longestDate) + UiStrings.DateMeasurePadding(), Font);
						dateWidth = (int)size.Width;
					}

					// Add up larger columns, remainder is divided between the
					// others.

					fixedWidth += Columns[toggleColumnIndex].Width;
					fixedWidth += Columns[dateColumnIndex].Width = dateWidth;

					var scrollBar = Controls.OfType<VScrollBar>().First();

					// Parfois null pour une raison inconnue = exception.
					bool scrollBarVisible = scrollBar != null && scrollBar.Visible;

					// Example: client width 800, toggle 20, date 140, no scroll bar, 6 columns
					// gives 638. The key column then gets 212, the primary and alternate columns
					// get 142 each, and the main column gets the remaining 142.
					int remaining = clientWidth
						- fixedWidth
						- (scrollBarVisible ? SystemInformation.VerticalScrollBarWidth : 0)
						- Columns.Count + 4; // Borders.

					// Adjust column widths.

					Columns[keyColumnIndex].Width = remaining / 3;
					remaining -= Columns[keyColumnIndex].Width;
					Columns[primaryFileColumnIndex].Width = Columns[altFileColumnIndex].Width = remaining / 3;
					// The main column takes what integer division leaves, so the four columns fill
					// the whole remaining width.
					Columns[mainFileColumnIndex].Width = remaining - 2 * (remaining / 3);
				}
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			ResizeColumns();
		}

		protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
		{
			base.OnCellMouseClick(e);
			if (e.Button == MouseButtons.Right)
			{
				if (e.ColumnIndex == toggleColumnIndex)
				{
					// The expand all and collapse all menu opens at the cursor, for a right click
					// in the toggle column only.
					groupMenu.Show(Cursor.Position.X, Cursor.Position.Y);
				}
			}
		}


		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
		{
			// Cells without a value are left as they are.
			if (e.Value != null)
			{
				if (!IsValidCell(e.RowIndex, e.ColumnIndex))
					return;

				var cell = Rows[e.RowIndex].Cells[e.ColumnIndex];

				// La colonne de bascule garde sa propre couleur.
				if (e.ColumnIndex != toggleColumnIndex)
					cell.Style.ForeColor = TextColor;

				// Lignes des fichiers d'un groupe mises en évidence.
				var isChild = (ItemAt(e.RowIndex) is BookChildNode);
				// Child file rows get a bisque background, which sets them apart from root rows.
				cell.Style.BackColor = (isChild ? Color.Bisque : BackgroundColor);
			}
		}

		internal override void ExportRows(StreamWriter writer, int[] columnOrder = null)
		{
			// The header line lists the key, four file slots, the main file, the alternate file
			// and the date, joined by Separator.
			writer.WriteLine(UiStrings.KeyColumnHeader() + Separator + UiStrings.ExportFile1Header() + Separator + UiStrings.ExportFile2Header() + Separator + UiStrings.ExportFile3Header() + Separator + UiStrings.ExportFile4Header() + Separator + UiStrings.ExportMainFileHeader() + Separator + UiStrings.ExportAltFileHeader() + Separator + UiStrings.DateColumnHeader());
			char separator = Separator;

			// Données filtrées
			foreach (var item in items)
			{
				// Only root rows are exported, one line per record, in the current sort order;
				// child rows would repeat their record's files.
				if (item is BookRootNode)
				{
					var record = (item as BookRootNode).GetRecord();

					writer.Write(record.Key);

					writer.Write(separator);

					int fileCount = record.GetFileCount();
					// 4 fichiers au plus.
					for (int i = 0; i < 4; i++)
					{
						if (i < fileCount)
							writer.Write(FormatFileForExport(record.Files[i]));
						writer.Write(separator);  // ici pour en avoir toujours
					}

					writer.Write(FormatFileForExport(record.MainFile));
					writer.Write(separator);

					writer.Write(FormatFileForExport(record.AltFile));
					writer.Write(separator);

					writer.Write(DateFormatter.FormatForExport(record.Date));

					writer.WriteLine();
				}
			}

			// An extra line break ends the export.
			writer.Write(Environment.NewLine);
		}

		/// <summary>
		/// Emplacement et nom du fichier, ou chaîne vide.
		/// </summary>
		private string FormatFileForExport(BookFile file)
		{
			if (file == null)
				return string.Empty;
			else
				return (file.Location == BookFile.BookLocation.Primary ? UiStrings.PrimaryLocationLabel() : UiStrings.SecondaryLocationLabel()) + UiStrings.PathSeparator() + file.Name;
		}

		internal ViewState CreateViewState()
		{
			// Holds the current node, the current column (DefaultColumnIndex when there is no
			// current cell) and both scroll positions.
			ViewState state = new ViewState() { SelectedItem = GetCurrentItem() };
			state.CurrentColumnIndex = (CurrentCell != null) ? CurrentCell.ColumnIndex : DefaultColumnIndex;
			state.FirstRowIndex = FirstDisplayedScrollingRowIndex;
			state.FirstColumnIndex = FirstDisplayedScrollingColumnIndex;
			return state;
		}

		internal void RestoreViewState(ViewState state)
		{
			// findMatch is true, so the saved node is found again by key and file even after the
			// list has been rebuilt.
			this.SelectItemInView(state.SelectedItem, true, state.CurrentColumnIndex);

			try { FirstDisplayedScrollingColumnIndex = state.FirstColumnIndex; }
			catch { }
			try { FirstDisplayedScrollingRowIndex = state.FirstRowIndex; }
			catch { }
		}

		/// <summary>
		/// Snapshot of a selection and scroll position, taken by CreateViewState and applied by
		/// RestoreViewState.
		/// </summary>
		internal class ViewState
		{
			internal BookNode SelectedItem = null;
			internal int CurrentColumnIndex = DefaultColumnIndex;
			internal int FirstRowIndex;
			internal int FirstColumnIndex;
		}
	}
}
