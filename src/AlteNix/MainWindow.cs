/*
 * Builds the main window in code and connects its three tabs to shared state: the opened library,
 * the latest search job and the latest notes metadata worker. A library picked in folder dialogs,
 * or reopened from the last roots on load, goes to the grid and the three book panels. Selecting a
 * grid row then pushes that book to the panels. Search and metadata runs work in the background
 * and report back through OnWindowThread, which moves their callbacks onto the window thread.
 * Server commands go through AppController and report success or failure in the status bar,
 * beeping on failure, and the user editor reloads its list after every change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cryptography;
using Support;

namespace AlteNix
{
	/// <summary>
	/// The main window: the library with its book panels, the search and the server's admin
	/// commands.
	/// </summary>
	public class MainWindow : Form
	{
		private MenuStrip menu;
		private ToolStripMenuItem fileMenu;
		private ToolStripMenuItem openLibraryItem;
		private ToolStripMenuItem exportItem;
		private ToolStripMenuItem exitItem;
		private ToolStripMenuItem bookMenu;
		private ToolStripMenuItem renameBookItem;
		private ToolStripMenuItem addTemplateItem;
		private ToolStripMenuItem templateMenu;
		private ToolStripMenuItem writeMetadataItem;
		private ToolStripMenuItem readMetadataItem;
		private ToolStripMenuItem cancelMetadataItem;
		private ToolStripMenuItem searchMenu;
		private ToolStripMenuItem columnsItem;
		private ToolStripMenuItem serverMenu;
		private ToolStripMenuItem startServerItem;
		private ToolStripMenuItem stopServerItem;
		private ToolStripMenuItem updateCacheItem;
		private ToolStripMenuItem applyConditionsItem;
		private AdBarControl adBar;
		private TabControl tabs;
		private TabPage libraryPage;
		private TabPage searchPage;
		private TabPage serverPage;
		private SplitContainer librarySplit;
		private BookDetailsGridView grid;
		private BookDetailsUrlControl urlPanel;
		private BookDetailsNotesControl notesPanel;
		private BookDetailsImagesControl imagesPanel;
		private Panel searchBar;
		private TextBox queryBox;
		private Button searchButton;
		private FolderCheckStateControl folderControl;
		private DataGridView resultsGrid;
		private Label portLabel;
		private BetterNumericUpDown portBox;
		private Button setPortButton;
		private Label addressLabel;
		private ListBox usersList;
		private TextBox nameBox;
		private TextBox passwordBox;
		private TextBox audioPathBox;
		private TextBox docPathBox;
		private CheckBox enabledBox;
		private CheckBox showDetailsBox;
		private Button addUserButton;
		private Button saveUserButton;
		private Button renameUserButton;
		private Button removeUserButton;
		private Button refreshUsersButton;
		private ListBox bookmarksList;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel statusLabel;

		/// <summary>
		/// Null until OpenLibrary succeeds, and null again after a failed open. Search, notes
		/// metadata and book rename all return early while it is null.
		/// </summary>
		private Library library;
		/// <summary>
		/// The latest search. It is kept after it finishes so ShowResults can read its matches and
		/// RunSearch can refuse a second search while IsRunning.
		/// </summary>
		private ScanJob scanJob;
		/// <summary>
		/// The latest notes metadata run. The Cancel menu item and window closing cancel it, and
		/// StartMetadata refuses a new run while it is running.
		/// </summary>
		private MetaNotesWorker metaWorker;
		/// <summary>
		/// Null until OnLoad creates it. WndProc skips it until then.
		/// </summary>
		private SystemMenu systemMenu;

		public MainWindow()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Creates every control by hand with fixed pixel bounds. Docking follows the reverse of
		/// the add order, so the last control added takes its edge first. On the form, the status
		/// strip and menu go first, then the ad bar, and the tabs fill the rest. On the library
		/// page the link and images panels take their edges before the notes panel fills. On the
		/// server page the four boxes land at y = 40, 68, 96 and 124. Their labels sit at 42 +
		/// i·28, so each is 2 pixels lower than its box. The check boxes land at 152, the buttons
		/// at 182 with x = 216, 300, 384, 468 and 552, and the bookmarks list at 216.
		/// </summary>
		private void InitializeComponent()
		{
			this.menu = new MenuStrip();
			this.fileMenu = new ToolStripMenuItem("&File");
			this.openLibraryItem = new ToolStripMenuItem("&Open library...", null, this.openLibraryItem_Click);
			this.exportItem = new ToolStripMenuItem("&Export...", null, this.exportItem_Click);
			this.exitItem = new ToolStripMenuItem("E&xit", null, (s, e) => this.Close());
			this.bookMenu = new ToolStripMenuItem("&Book");
			this.renameBookItem = new ToolStripMenuItem("&Rename book...", null, this.renameBookItem_Click);
			this.addTemplateItem = new ToolStripMenuItem("&Add note template...", null, this.addTemplateItem_Click);
			this.templateMenu = new ToolStripMenuItem("Note &template");
			this.writeMetadataItem = new ToolStripMenuItem("&Write notes metadata", null, (s, e) => this.StartMetadata(MetaNotesWorker.WorkMode.Write));
			this.readMetadataItem = new ToolStripMenuItem("R&ead notes metadata", null, (s, e) => this.StartMetadata(MetaNotesWorker.WorkMode.Read));
			this.cancelMetadataItem = new ToolStripMenuItem("&Cancel notes metadata", null, (s, e) => this.metaWorker?.Cancel());
			this.searchMenu = new ToolStripMenuItem("&Search");
			this.columnsItem = new ToolStripMenuItem("&Columns...", null, this.columnsItem_Click);
			this.serverMenu = new ToolStripMenuItem("Se&rver");
			this.startServerItem = new ToolStripMenuItem("&Start", null, (s, e) => this.ReportResult(AppController.LaunchServer(), "Server started.", "The server could not be started."));
			this.stopServerItem = new ToolStripMenuItem("S&top", null, (s, e) => { AppController.StopServer(); this.SetStatus("Server stopped."); });
			this.updateCacheItem = new ToolStripMenuItem("&Update search cache", null, (s, e) => this.ReportResult(AppController.UpdateSearchCache(), "Search cache update sent.", "The server did not take the search cache update."));
			this.applyConditionsItem = new ToolStripMenuItem("&Apply conditions", null, this.applyConditionsItem_Click);
			this.adBar = new AdBarControl();
			this.tabs = new TabControl();
			this.libraryPage = new TabPage("Library");
			this.searchPage = new TabPage("Search");
			this.serverPage = new TabPage("Server");
			this.librarySplit = new SplitContainer();
			this.grid = new BookDetailsGridView();
			this.urlPanel = new BookDetailsUrlControl();
			this.notesPanel = new BookDetailsNotesControl();
			this.imagesPanel = new BookDetailsImagesControl();
			this.searchBar = new Panel();
			this.queryBox = new TextBox();
			this.searchButton = new Button();
			this.folderControl = new FolderCheckStateControl();
			this.resultsGrid = new DataGridView();
			this.portLabel = new Label();
			this.portBox = new BetterNumericUpDown();
			this.setPortButton = new Button();
			this.addressLabel = new Label();
			this.usersList = new ListBox();
			this.nameBox = new TextBox();
			this.passwordBox = new TextBox();
			this.audioPathBox = new TextBox();
			this.docPathBox = new TextBox();
			this.enabledBox = new CheckBox();
			this.showDetailsBox = new CheckBox();
			this.addUserButton = new Button();
			this.saveUserButton = new Button();
			this.renameUserButton = new Button();
			this.removeUserButton = new Button();
			this.refreshUsersButton = new Button();
			this.bookmarksList = new ListBox();
			this.statusStrip = new StatusStrip();
			this.statusLabel = new ToolStripStatusLabel();
			this.SuspendLayout();

			// menu
			this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] { this.openLibraryItem, this.exportItem, new ToolStripSeparator(), this.exitItem });
			this.bookMenu.DropDownItems.AddRange(new ToolStripItem[] { this.renameBookItem, this.addTemplateItem, this.templateMenu, new ToolStripSeparator(), this.writeMetadataItem, this.readMetadataItem, this.cancelMetadataItem });
			this.searchMenu.DropDownItems.Add(this.columnsItem);
			this.serverMenu.DropDownItems.AddRange(new ToolStripItem[] { this.startServerItem, this.stopServerItem, this.updateCacheItem, this.applyConditionsItem });
			this.menu.Items.AddRange(new ToolStripItem[] { this.fileMenu, this.bookMenu, this.searchMenu, this.serverMenu });

			// adBar
			this.adBar.Dock = DockStyle.Top;

			// library page: the grid on the left, the link, notes and images panels on the right
			this.librarySplit.Dock = DockStyle.Fill;
			this.grid.Dock = DockStyle.Fill;
			this.grid.AddItemSelectedHandler(this.grid_ItemSelected);
			this.grid.StatusChanged += (s, e) => this.SetStatus(this.grid.StatusText);
			this.urlPanel.Dock = DockStyle.Top;
			this.imagesPanel.Dock = DockStyle.Bottom;
			this.imagesPanel.Height = 260;
			this.imagesPanel.AddImageChanged(new EventHandler<ImageEventArgs>(this.imagesPanel_ImageChanged));
			this.imagesPanel.AddPageSelected(new EventHandler<ItemSelectedArgs>(this.imagesPanel_PageSelected));
			this.imagesPanel.AddPageActivated(this.imagesPanel_PageActivated);
			this.notesPanel.Dock = DockStyle.Fill;
			this.notesPanel.CreateNoteFields();
			// The panels start in their no-book state until a book is chosen.
			this.grid_ItemSelected(this.grid, new ItemSelectedArgs(null));
			this.librarySplit.Panel1.Controls.Add(this.grid);
			this.librarySplit.Panel2.Controls.Add(this.notesPanel);
			this.librarySplit.Panel2.Controls.Add(this.imagesPanel);
			this.librarySplit.Panel2.Controls.Add(this.urlPanel);
			this.libraryPage.Controls.Add(this.librarySplit);

			// search page
			this.searchBar.Dock = DockStyle.Top;
			this.searchBar.Height = 58;
			this.queryBox.SetBounds(6, 6, 560, 22);
			this.queryBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; this.RunSearch(); } };
			this.searchButton.SetBounds(572, 5, 90, 24);
			this.searchButton.Text = "Search";
			this.searchButton.Click += (s, e) => this.RunSearch();
			this.folderControl.SetBounds(6, 32, 560, 24);
			this.folderControl.CheckBoxProperty = "Search";
			this.folderControl.SetCheckState(CheckState.Checked);
			this.searchBar.Controls.AddRange(new Control[] { this.queryBox, this.searchButton, this.folderControl });
			this.resultsGrid.Dock = DockStyle.Fill;
			this.resultsGrid.ReadOnly = true;
			this.resultsGrid.AllowUserToAddRows = false;
			this.resultsGrid.RowHeadersVisible = false;
			this.resultsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.searchPage.Controls.Add(this.resultsGrid);
			this.searchPage.Controls.Add(this.searchBar);

			// server page
			this.portLabel.SetBounds(8, 10, 40, 20);
			this.portLabel.Text = "Port:";
			this.portBox.SetBounds(50, 8, 110, 22);
			this.portBox.Minimum = 1;
			this.portBox.Maximum = 65535;
			this.setPortButton.SetBounds(166, 7, 90, 24);
			this.setPortButton.Text = "Set port";
			this.setPortButton.Click += this.setPortButton_Click;
			this.addressLabel.SetBounds(270, 10, 300, 20);
			this.usersList.SetBounds(8, 40, 200, 300);
			this.usersList.SelectedIndexChanged += this.usersList_SelectedIndexChanged;
			int y = 40;
			foreach (TextBox box in new TextBox[] { this.nameBox, this.passwordBox, this.audioPathBox, this.docPathBox })
			{
				box.SetBounds(330, y, 300, 22);
				y += 28;
			}
			string[] captions = { "Name:", "Password:", "Audio base path:", "Doc base path:" };
			for (int i = 0; i < captions.Length; i++)
			{
				this.serverPage.Controls.Add(new Label { Text = captions[i], Bounds = new Rectangle(216, 42 + i * 28, 110, 20) });
			}
			this.enabledBox.SetBounds(330, y, 140, 22);
			this.enabledBox.Text = "Enabled";
			this.showDetailsBox.SetBounds(470, y, 160, 22);
			this.showDetailsBox.Text = "Show book details";
			y += 30;
			int x = 216;
			foreach (Button button in new Button[] { this.addUserButton, this.saveUserButton, this.renameUserButton, this.removeUserButton, this.refreshUsersButton })
			{
				button.SetBounds(x, y, 80, 26);
				x += 84;
			}
			this.addUserButton.Text = "Add";
			this.addUserButton.Click += this.addUserButton_Click;
			this.saveUserButton.Text = "Save";
			this.saveUserButton.Click += this.saveUserButton_Click;
			this.renameUserButton.Text = "Rename...";
			this.renameUserButton.Click += this.renameUserButton_Click;
			this.removeUserButton.Text = "Remove";
			this.removeUserButton.Click += this.removeUserButton_Click;
			this.refreshUsersButton.Text = "Refresh";
			this.refreshUsersButton.Click += (s, e) => this.RefreshUsers();
			this.bookmarksList.SetBounds(216, y + 34, 420, 120);
			this.serverPage.Controls.AddRange(new Control[] { this.portLabel, this.portBox, this.setPortButton, this.addressLabel, this.usersList,
				this.nameBox, this.passwordBox, this.audioPathBox, this.docPathBox, this.enabledBox, this.showDetailsBox,
				this.addUserButton, this.saveUserButton, this.renameUserButton, this.removeUserButton, this.refreshUsersButton, this.bookmarksList });

			// tabs
			this.tabs.Dock = DockStyle.Fill;
			this.tabs.TabPages.AddRange(new TabPage[] { this.libraryPage, this.searchPage, this.serverPage });

			// statusStrip
			this.statusStrip.Items.Add(this.statusLabel);

			// MainWindow
			this.ClientSize = new Size(1220, 740);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.adBar);
			this.Controls.Add(this.menu);
			this.Controls.Add(this.statusStrip);
			this.MainMenuStrip = this.menu;
			this.Text = App2.UiStrings.ProgramName();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Runs once the window has a handle, so the sizes read here are real and BeginInvoke from
		/// OnWindowThread works.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Rectangle bounds = AppController.Config.Bounds.Rectangle;
			// Saved bounds are used only when both sides are positive, so an empty saved rectangle
			// keeps the default start position.
			if (bounds.Width > 0 && bounds.Height > 0)
			{
				this.StartPosition = FormStartPosition.Manual;
				this.Bounds = bounds;
			}
			// Gives the right-hand panels 480 pixels but never more than half the split. A
			// 1200-pixel split puts the splitter at max(720, 600) = 720, and an 800-pixel split at
			// max(320, 400) = 400.
			this.librarySplit.SplitterDistance = Math.Max(this.librarySplit.Width - 480, this.librarySplit.Width / 2);
			// The columns are sized from the grid's width, so they are made once it has its place.
			this.grid.ConfigureGrid();
			this.grid.ApplyToolTipSettings();
			// The saved port is clamped to 1–65535 first, because NumericUpDown.Value throws
			// ArgumentOutOfRangeException outside Minimum–Maximum. A saved 0 shows as 1, and 70000
			// shows as 65535.
			this.portBox.Value = Math.Max(this.portBox.Minimum, Math.Min(this.portBox.Maximum, AppController.Config.CurrentPort));
			this.addressLabel.Text = "Address: " + AppController.GetLocalIpAddress();
			this.FillTemplates();
			this.SetResultColumns();
			// From here on, log lines appear in the status bar. OnFormClosing removes the same
			// handler.
			AppController.AddLogListener(this.OnLogLine);
			this.systemMenu = new SystemMenu(this);
			this.systemMenu.AddCommand("Open log file", () => CollectionHelpers.OpenFile(AppController.LogFilePath), true);
			// Reopens the last library only when a primary root is remembered. The secondary root
			// is passed as stored and may be null.
			if (!string.IsNullOrEmpty(AppEvents.LastPrimaryRoot))
			{
				this.OpenLibrary(AppEvents.LastPrimaryRoot, AppEvents.LastSecondaryRoot);
			}
			// The splash screen closes only after the optional library load, so it stays up while
			// that load runs.
			SplashScreen.CloseSplashScreen();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Pending note and link edits are saved before background work is cancelled and
			// listeners are detached.
			this.notesPanel.SaveNotesToFile();
			this.urlPanel.CommitUrl();
			this.scanJob?.Cancel();
			this.metaWorker?.Cancel();
			AppController.RemoveLogListener(this.OnLogLine);
			this.grid.DetachLibraryEvents();
			// When the window is minimized or maximized, RestoreBounds is saved instead of Bounds,
			// so the next start gets the normal-state size and position.
			AppController.Config.Bounds.Rectangle = this.WindowState == FormWindowState.Normal ? this.Bounds : this.RestoreBounds;
			base.OnFormClosing(e);
		}

		protected override void WndProc(ref Message m)
		{
			// Every message is offered to the system menu first, and the base handler always runs
			// after it.
			this.systemMenu?.HandleMessage(ref m);
			base.WndProc(ref m);
		}

		/// <summary>
		/// Log events may arrive on any thread, and SetStatus marshals the text to the window
		/// thread.
		/// </summary>
		private void OnLogLine(object sender, LogEventArgs e)
		{
			this.SetStatus(e.GetMessage());
		}

		/// <summary>
		/// Safe from any thread: the action runs on the window's thread, and is dropped once the
		/// window is gone.
		/// </summary>
		private void OnWindowThread(Action action)
		{
			// BeginInvoke throws InvalidOperationException without a handle, and after disposal
			// there is nothing to update, so in both cases the action is dropped. BeginInvoke does
			// not wait, so the calling thread never blocks on the window.
			if (!this.IsDisposed && this.IsHandleCreated)
			{
				this.BeginInvoke(action);
			}
		}

		private void SetStatus(string text)
		{
			this.OnWindowThread(() => this.statusLabel.Text = text);
		}

		/// <summary>
		/// Shows doneText or failedText in the status bar and beeps only on failure.
		/// </summary>
		private void ReportResult(bool done, string doneText, string failedText)
		{
			this.SetStatus(done ? doneText : failedText);
			if (!done)
			{
				AppController.PlayWarningBeep();
			}
		}

		// Library

		private void openLibraryItem_Click(object sender, EventArgs e)
		{
			// One dialog is used twice. Cancelling the first choice aborts. Cancelling the second
			// opens the library with a null secondary root.
			using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = "Primary library folder" })
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				string primary = dialog.SelectedPath;
				dialog.Description = "Secondary library folder (Cancel for none)";
				// Cleared so the second dialog does not start in the primary folder just chosen.
				dialog.SelectedPath = string.Empty;
				string secondary = dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
				this.OpenLibrary(primary, secondary);
			}
		}

		internal void OpenLibrary(string primary, string secondary)
		{
			// On failure only the message is shown. The grid and panels keep whatever they held,
			// while the field itself becomes null.
			this.library = AppEvents.GetLibrary(primary, secondary, true);
			if (this.library == null)
			{
				MainForms.MessageDialogs.ShowMessage(this, "The library folder " + primary + " can't be opened.", MessageBoxIcon.Hand);
				return;
			}
			// All three panels get the same library object as their book storage.
			this.notesPanel.PrimaryBookStorage = this.urlPanel.PrimaryBookStorage = this.imagesPanel.PrimaryBookStorage = this.library;
			this.grid.SetLibrary(this.library);
			AutoCompleteStringCollection folders = new AutoCompleteStringCollection();
			// Builds the folder box's autocomplete from each record key's directory part, dropping
			// empty parts and duplicates. Keys "A\b", "A\c" and "d" give the single entry "A".
			folders.AddRange(this.library.Records.Keys.Select(key => Path.GetDirectoryName(key)).Where(folder => folder.Length > 0).Distinct().ToArray());
			this.folderControl.SetAutoCompleteSource(folders);
			this.Text = App2.UiStrings.ProgramName() + " - " + primary;
		}

		/// <summary>
		/// A null node clears all three panels. The library is read only for a real node, which is
		/// why the no-book call during InitializeComponent works before any library exists.
		/// </summary>
		private void grid_ItemSelected(object sender, ItemSelectedArgs e)
		{
			BookNode node = e.GetItem();
			this.notesPanel.SetBookContext(node);
			this.urlPanel.SetBookContext(node);
			this.imagesPanel.SetBookContext(node == null ? null : this.library.GetImagesNode(node.GetRecord()));
		}

		private void imagesPanel_ImageChanged(object sender, ImageEventArgs e)
		{
			// A changed image can change what the grid shows, so the grid reloads and keeps its
			// current state.
			this.grid.ReloadPreservingState();
		}

		/// <summary>
		/// The panel's paging asks its host to move it to the chosen page.
		/// </summary>
		private void imagesPanel_PageSelected(object sender, ItemSelectedArgs e)
		{
			// The chosen node goes straight to the panel. The status bar shows its absolute path
			// only when the node has a file.
			this.imagesPanel.SetBookContext(e.GetItem());
			if (e.GetItem() != null && e.GetItem().GetFile() != null)
			{
				this.SetStatus(this.library.GetAbsoluteFilePath(e.GetItem().GetFile()));
			}
		}

		private void imagesPanel_PageActivated(object sender, ItemSelectedArgs e)
		{
			// Only a node with a record switches the panel back to that record's images node.
			// Other nodes are ignored.
			if (e.GetItem() != null && e.GetItem().GetRecord() != null)
			{
				this.imagesPanel.SetBookContext(this.library.GetImagesNode(e.GetItem().GetRecord()));
			}
		}

		private void exportItem_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog { Filter = "CSV files|*.csv", InitialDirectory = AppController.ExportFolder })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// The file is written and closed inside the using block before the status
					// reports it. The StreamWriter(string) constructor overwrites an existing
					// file.
					using (StreamWriter writer = new StreamWriter(dialog.FileName))
					{
						this.grid.ExportRows(writer);
					}
					this.SetStatus("Exported to " + dialog.FileName);
				}
			}
		}

		private void renameBookItem_Click(object sender, EventArgs e)
		{
			BookNode node = this.grid.GetCurrentItem();
			if (this.library == null || node == null)
			{
				return;
			}
			using (RenameBookDialog dialog = new RenameBookDialog { book = node.GetRecord(), primaryRoot = this.library.RootPath, secondaryRoot = this.library.SecondaryPath ?? string.Empty })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// After a rename the whole library is reloaded and the grid rebound, because
					// keys and paths of the renamed book have changed.
					this.library.Load();
					this.grid.SetLibrary(this.library);
				}
			}
		}

		private void addTemplateItem_Click(object sender, EventArgs e)
		{
			using (AddNoteTemplateDialog dialog = new AddNoteTemplateDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.FillTemplates();
					this.SelectTemplate(dialog.TemplateName);
				}
			}
		}

		private void FillTemplates()
		{
			// Rebuilds the submenu from the registry each time, checking the entry equal to the
			// notes panel's current template. Each click handler reads the clicked item's own
			// Text, so it does not depend on the loop variable.
			this.templateMenu.DropDownItems.Clear();
			foreach (string name in FieldNameRegistry.Templates.Keys)
			{
				this.templateMenu.DropDownItems.Add(new ToolStripMenuItem(name, null, (s, e) => this.SelectTemplate(((ToolStripItem)s).Text)) { Checked = name == this.notesPanel.TemplateName });
			}
		}

		/// <summary>
		/// The notes panel inserts the field names of the chosen template.
		/// </summary>
		private void SelectTemplate(string name)
		{
			// The template is set first, then exactly the items whose text equals the name are
			// checked. An unknown name leaves none checked.
			this.notesPanel.TemplateName = name;
			foreach (ToolStripMenuItem item in this.templateMenu.DropDownItems)
			{
				item.Checked = item.Text == name;
			}
		}

		/// <summary>
		/// Writes or reads the notes metadata of every book. Each result is also sent to a running
		/// server.
		/// </summary>
		private void StartMetadata(MetaNotesWorker.WorkMode mode)
		{
			// Ignored when no library is open or the previous run is still going.
			if (this.library == null || (this.metaWorker != null && this.metaWorker.IsRunning))
			{
				return;
			}
			// Edits in the notes panel are written before the run starts.
			this.notesPanel.SaveNotesToFile();
			this.metaWorker = new MetaNotesWorker { Store = this.library };
			this.metaWorker.ItemProcessed += this.metaWorker_ItemProcessed;
			// Finished may be raised off the window thread, so the summary and refresh are
			// marshalled. The summary counts items per State: three items in state S and one in
			// state T give "S 3, T 1".
			this.metaWorker.Finished += (s, e) => this.OnWindowThread(() =>
			{
				AppController.LogMessage("Notes metadata done in " + DateFormatter.FormatDuration(this.metaWorker.Elapsed(), true) + ": "
					+ string.Join(", ", this.metaWorker.Items.GroupBy(item => item.State).Select(group => group.Key + " " + group.Count())));
				// The panel is cleared and then the current row is selected again, so all panels
				// take the book afresh after the run.
				this.notesPanel.SetBookContext(null);
				this.grid_ItemSelected(this, new ItemSelectedArgs(this.grid.GetCurrentItem()));
			});
			// One item per library record, in the order of Records.Values.
			this.metaWorker.Start(this.library.Records.Values.Select(record => new MetaNotesItem { File = record }).ToList(), mode);
		}

		private void metaWorker_ItemProcessed(object sender, MetaNotesWorker.ItemProcessedEventArgs e)
		{
			MetaNotesItem item = e.Item();
			AppController.LogMessage(e.Index() + "/" + e.Total() + " " + item.File.Key + ": " + item.State + " " + item.Message);
			// Only items that came back with metadata are logged in detail and sent to the server
			// with their count, duration and size.
			if (item.Metadata != null)
			{
				AppController.LogMessage(item.File.Key + ": " + item.Number() + " tracks, " + item.Duration() + " s, " + item.Size() + " bytes");
				AppController.SendFileMetadata(new DravoTia.CommonAdmin.FileMetadataResponse { key = item.File.Key, entryCount = item.Number(), duration = item.Duration(), size = item.Size() });
			}
		}

		// Search

		private void columnsItem_Click(object sender, EventArgs e)
		{
			// The dialog keeps the choice when it closes; it has no OK button.
			using (ExtraSearchColumnsDialog dialog = new ExtraSearchColumnsDialog())
			{
				// The dialog's result is ignored. The columns are rebuilt after every close.
				dialog.ShowDialog(this);
			}
			this.SetResultColumns();
		}

		private void SetResultColumns()
		{
			// The first column holds the record key, followed by one column per extra column in
			// registry order. ShowResults adds values in the same order, so both must walk
			// ExtraColumns alike.
			this.resultsGrid.Columns.Clear();
			this.resultsGrid.Columns.Add("Key", "Book");
			foreach (string column in FieldNameRegistry.ExtraColumns)
			{
				this.resultsGrid.Columns.Add(column, column);
			}
		}

		/// <summary>
		/// Runs the query in the background. With "Search all" unchecked only books in the typed
		/// folder and its subfolders are listed.
		/// </summary>
		private void RunSearch()
		{
			if (this.library == null || (this.scanJob != null && this.scanJob.IsRunning))
			{
				return;
			}
			// A checked box means the whole library (null folder). Otherwise the trimmed typed
			// path is used, and ShowResults also treats an empty path as the whole library.
			string folder = this.folderControl.GetCheckState() == CheckState.Checked ? null : this.folderControl.GetPathText().Trim();
			this.resultsGrid.Rows.Clear();
			this.scanJob = new ScanJob { Source = this.library };
			this.scanJob.StatusChanged += (s, e) => this.SetStatus(e.GetText());
			// The folder is captured when the search starts, so later typing does not change the
			// filter. The scan itself runs over the whole library, and the folder only filters its
			// matches.
			this.scanJob.Finished += (s, e) => this.OnWindowThread(() => this.ShowResults(folder));
			this.scanJob.Start(this.queryBox.Text, false);
		}

		private void ShowResults(string folder)
		{
			foreach (ColumnCatalog match in this.scanJob.GetMatches())
			{
				// The key must start with the folder plus a separator, ignoring case. With "\" as
				// separator, folder "Sci" keeps "Sci\Dune" and "sci\a\b" but not "SciFi\X".
				if (string.IsNullOrEmpty(folder) || match.Record.Key.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				{
					List<object> values = new List<object> { match.Record.Key };
					values.AddRange(FieldNameRegistry.ExtraColumns.Select(column => match.GetColumnValue(column)));
					this.resultsGrid.Rows.Add(values.ToArray());
				}
			}
		}

		// Server

		private void applyConditionsItem_Click(object sender, EventArgs e)
		{
			if (!AppController.SendApplyConditions())
			{
				MainForms.MessageDialogs.ShowMessage(this, "The conditions were refused: no valid credentials, or the server did not accept them.", MessageBoxIcon.Hand);
			}
		}

		private void setPortButton_Click(object sender, EventArgs e)
		{
			// The port goes into the config before the server is asked, so the config keeps it
			// even when the server refuses it.
			AppController.Config.CurrentPort = (int)this.portBox.Value;
			this.ReportResult(AppController.SetServerPort(), "Port set to " + AppController.Config.CurrentPort + ".", "The server did not take the port.");
		}

		private void RefreshUsers()
		{
			// Both lists are cleared before the request, so a failed request leaves them empty.
			this.usersList.Items.Clear();
			this.bookmarksList.Items.Clear();
			if (!AppController.RequestUserList())
			{
				this.SetStatus("The server did not list its users.");
				return;
			}
			// Only the user names are listed. SelectedUser looks each name up again in
			// AppController.Users.
			this.usersList.Items.AddRange(AppController.LoadUsers(ServerChannel.LastReply).Keys.ToArray<object>());
		}

		private User SelectedUser()
		{
			return this.usersList.SelectedItem == null ? null : AppController.Users[(string)this.usersList.SelectedItem];
		}

		private void usersList_SelectedIndexChanged(object sender, EventArgs e)
		{
			User user = this.SelectedUser();
			// The bookmarks are cleared on every change, but the text boxes keep their values when
			// nothing is selected.
			this.bookmarksList.Items.Clear();
			if (user == null)
			{
				return;
			}
			this.nameBox.Text = user.GetName();
			this.passwordBox.Text = user.GetPassword();
			this.audioPathBox.Text = user.GetDefaultAudioBasePath();
			this.docPathBox.Text = user.GetDocBasePath();
			this.enabledBox.Checked = user.Enabled;
			this.showDetailsBox.Checked = user.ShowBookDetails;
			// Bookmark paths are fetched by 1-based index up to Count inclusive: three bookmarks
			// give GetBookmarkPath(1), (2) and (3).
			for (int i = 1; i <= user.GetBookmarks().Count; i++)
			{
				this.bookmarksList.Items.Add(user.GetBookmarkPath(i));
			}
		}

		private void addUserButton_Click(object sender, EventArgs e)
		{
			// The name is trimmed but the password is not, so spaces around a password are kept.
			// The list reloads whatever the result.
			this.ReportResult(AppController.AddUser(this.nameBox.Text.Trim(), this.passwordBox.Text, this.audioPathBox.Text, this.docPathBox.Text, this.showDetailsBox.Checked, this.enabledBox.Checked), "User added.", "The user was not added.");
			this.RefreshUsers();
		}

		private void saveUserButton_Click(object sender, EventArgs e)
		{
			User user = this.SelectedUser();
			if (user != null)
			{
				// The user is edited by Id, so a changed name in the box is saved as a rename.
				this.ReportResult(AppController.EditUser(user.Id, this.nameBox.Text.Trim(), this.passwordBox.Text, this.audioPathBox.Text, this.docPathBox.Text, this.showDetailsBox.Checked, this.enabledBox.Checked), "User saved.", "The user was not saved.");
				this.RefreshUsers();
			}
		}

		private void renameUserButton_Click(object sender, EventArgs e)
		{
			User user = this.SelectedUser();
			if (user == null)
			{
				return;
			}
			using (RenameDialog dialog = new RenameDialog())
			{
				dialog.SetCurrentName(user.GetName());
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// Everything except the name comes from the stored user, not from the boxes,
					// so unsaved edits in the boxes are not sent with a rename.
					this.ReportResult(AppController.EditUser(user.Id, dialog.GetNewName(), user.GetPassword(), user.GetDefaultAudioBasePath(), user.GetDocBasePath(), user.ShowBookDetails, user.Enabled), "User renamed.", "The user was not renamed.");
					this.RefreshUsers();
				}
			}
		}

		private void removeUserButton_Click(object sender, EventArgs e)
		{
			User user = this.SelectedUser();
			if (user != null)
			{
				// Removal is by name, while the edit calls use the Id.
				this.ReportResult(AppController.RemoveUser(user.GetName()), "User removed.", "The user was not removed.");
				this.RefreshUsers();
			}
		}
	}
}
