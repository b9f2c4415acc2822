/*
 * Lets the user pick which extra columns the search grid shows, grouped into date, string, number
 * and URL/file-path lists. On load, each group's selection control is filled from ColumnCatalog
 * definitions. An item starts checked when a matching entry is already in selectedColumns.
 * Item-detail fields and previously chosen item fields are added to the URL group. The add button
 * puts a typed field name at the bottom of the URL group, and when the form closes selectedColumns
 * is rebuilt from whatever is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cryptography;
using Support;

namespace AlteNix
{
	public partial class ExtraSearchColumnsDialog : Form
	{
		/// <summary>
		/// Names passed to ColumnCatalog.GetVariableDefinition for the string group; the date,
		/// number and URL arrays are used the same way for their groups.
		/// </summary>
		private string[] stringFields = new string[]
		{
			"SearchInstrument",
			"SearchComposer",
			"SearchPerformer",
			"SearchProvenance",
			"SearchLabel"
		};

		private string[] dateFields = new string[]
		{
			"SearchDownload_Year",
			"SearchDigitization_Year",
			"SearchDownload_Date",
			"SearchMetadata_Update_Contents_Date",
			App2.UiStrings.ExtraDateSearchVariable()
		};

		private string[] numberFields = new string[]
		{
			"SearchSortIndex",
			"SearchTrackNo",
			"SearchTrackTotal",
			"SearchTrackDisp",
			"SearchTrackCount",
			"SearchTrackLength",
			"SearchTrackDuration",
			"SearchTimeBitrate",
			"SearchChannels",
			"SearchSampling",
			"SearchMplsCount",
			"SearchDigitization_Quality",
			"SearchDigitization_AudioQuality",
			"SearchMeasurementCount",
			"SearchSequenceCount",
			"SearchDigitization_Files",
			"SearchDigitization_Time",
			"SearchMetadata_Update_Contents_Count"
		};

		private string[] urlFields = new string[]
		{
			"SearchCallNoPage",
			"SearchItem_UniqueIDPage",
			"SearchItem_Level1IDPage",
			"SearchItem_Level2IDPage",
			"SearchItem_Level3IDPage",
			"SearchMarc_Link",
			"SearchCatalog_Page",
			"SearchPreview_Page",
			"SearchDatabase_Link"
		};

		private IContainer components;

		private Button closeButton;

		private ToolTip toolTip;

		private Label definitionInformationLabel;

		private SearchVariableSelectionControl stringVariablesSelectionControl;

		private SearchVariableSelectionControl dateVariablesSelectionControl;

		private SearchVariableSelectionControl numberVariablesSelectionControl;

		private SearchVariableSelectionControl urlVariablesSelectionControl;

		private Button addVariableButton;

		private NotesFieldNameControl notesFieldControl;

		public ExtraSearchColumnsDialog()
		{
			this.InitializeComponent();
			base.Icon = Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
			this.Text = App2.UiStrings.ProductName() + this.Text;
		}

		private void dialog_Load(object sender, EventArgs e)
		{
			CollectionHelpers.ApplyFormSettings(this);
			// These run before selectedColumns is replaced on close, so each box's initial check
			// state mirrors the columns chosen the last time the dialog was closed.
			this.linkUpControl(this.stringVariablesSelectionControl, this.stringFields);
			this.linkUpControl(this.dateVariablesSelectionControl, this.dateFields);
			this.linkUpControl(this.numberVariablesSelectionControl, this.numberFields);
			this.linkUpControl(this.urlVariablesSelectionControl, this.urlFields);
			// Each item-detail key yields two URL entries, the SearchItem_Field_ column and one
			// named with the UiStrings page prefix; for example, a key "Title" gives
			// "SearchItem_Field_Title" plus the prefixed name.
			foreach (string field in FieldNameRegistry.ItemDetailsDefinitions.Keys)
			{
				this.addVariables(this.urlVariablesSelectionControl, new string[]
				{
					"SearchItem_Field_" + field,
					App2.UiStrings.ItemFieldPagePrefix() + field
				});
			}
			// Paired with UnsubscribeFromChanges in dialog_FormClosed, so the subscription lasts
			// only while the dialog is open.
			this.notesFieldControl.SubscribeToChanges();
			// Re-adds earlier selected item-field columns as checked entries, so fields chosen
			// before stay in the URL group.
			foreach (ColumnCatalog.ColumnDefinition extraColumn in this.selectedColumns)
			{
				if (extraColumn.Name.StartsWith("SearchItem_Field_"))
				{
					this.urlVariablesSelectionControl.AddVariable(extraColumn, true);
				}
			}
			this.toolTip.Active = AppController.Config.ShowSearchVariableDescription;
		}

		private void linkUpControl(SearchVariableSelectionControl control, params string[] variableNames)
		{
			control.SetShowDescription(AppController.Config.ShowSearchVariableDescription);
			this.addVariables(control, variableNames);
		}

		private void addVariables(SearchVariableSelectionControl control, params string[] variableNames)
		{
			foreach (string name in variableNames)
			{
				ColumnCatalog.ColumnDefinition variableDefinition = ColumnCatalog.GetVariableDefinition(name);
				// An entry is checked when selectedColumns already holds a column whose name
				// matches by FolderHasher.IsNameMatch.
				control.AddVariable(variableDefinition, this.FindColumn(name) != null);
			}
		}

		private void dialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			this.notesFieldControl.UnsubscribeFromChanges();
			// Starting from an empty list drops unchecked columns, and addColumn's duplicate test
			// then sees only columns added during this rebuild.
			this.selectedColumns = new List<ColumnCatalog.ColumnDefinition>();
			foreach (ColumnCatalog.ColumnDefinition column in this.getCheckedColumns())
			{
				this.addColumn(column);
			}
		}

		private IEnumerable<ColumnCatalog.ColumnDefinition> getCheckedColumns()
		{
			// The order is date, string, number, URL, which differs from the load order; when two
			// groups hold the same name, the group earlier in this order is the one kept by
			// addColumn.
			return CollectionHelpers.FromMany<ColumnCatalog.ColumnDefinition>(new IEnumerable<ColumnCatalog.ColumnDefinition>[]
			{
				this.dateVariablesSelectionControl.CheckedItems,
				this.stringVariablesSelectionControl.CheckedItems,
				this.numberVariablesSelectionControl.CheckedItems,
				this.urlVariablesSelectionControl.CheckedItems
			});
		}

		private void addColumn(ColumnCatalog.ColumnDefinition column)
		{
			// Visibility is set even on columns that the check below then skips.
			column.IsVisible = true;
			// Skips names already added in this rebuild and checkbox columns, so neither reaches
			// selectedColumns.
			if (this.FindColumn(column.Name) == null && !column.IsCheckboxColumn)
			{
				this.selectedColumns.Add(column);
			}
		}

		private ColumnCatalog.ColumnDefinition FindColumn(string columnName)
		{
			return this.selectedColumns.Find((ColumnCatalog.ColumnDefinition column) => FolderHasher.IsNameMatch(column.Name, true, columnName));
		}

		private void addVariableButton_Click(object sender, EventArgs e)
		{
			bool canAdd = this.notesFieldControl.ValidateFieldName();
			// Read before ClearFieldName below, which would otherwise empty the text before the
			// column is built.
			string fieldName = this.notesFieldControl.GetFieldName();
			if (canAdd)
			{
				// Only the URL group is searched for a clash, because typed fields are added only
				// there.
				if (this.urlVariablesSelectionControl.FindVariable(fieldName) != null)
				{
					canAdd = false;
					MainForms.MessageDialogs.ShowMessage(this, fieldName + "の項目は [URL/ファイルパス] のグループに追加されましたので、ここでの追加はキャンセルします。", MessageBoxIcon.Hand);
					this.notesFieldControl.Focus();
				}
				else
				{
					this.notesFieldControl.ClearFieldName();
				}
			}
			if (canAdd)
			{
				// Built as a Url kind and added checked, so the new field is kept in
				// selectedColumns when the dialog closes.
				ColumnCatalog.ColumnDefinition columnDef = new ColumnCatalog.ColumnDefinition(fieldName, ColumnCatalog.ColumnKind.Url, false, false);
				this.urlVariablesSelectionControl.AddVariable(columnDef, true);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.closeButton = new Button();
			this.toolTip = new ToolTip(this.components);
			this.addVariableButton = new Button();
			this.definitionInformationLabel = new Label();
			this.notesFieldControl = new NotesFieldNameControl();
			this.urlVariablesSelectionControl = new SearchVariableSelectionControl();
			this.numberVariablesSelectionControl = new SearchVariableSelectionControl();
			this.dateVariablesSelectionControl = new SearchVariableSelectionControl();
			this.stringVariablesSelectionControl = new SearchVariableSelectionControl();
			base.SuspendLayout();
			this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.closeButton.DialogResult = DialogResult.Cancel;
			this.closeButton.Location = new Point(460, 365);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(75, 23);
			this.closeButton.TabIndex = 7;
			this.closeButton.Text = "閉じる";
			this.closeButton.UseVisualStyleBackColor = true;
			this.addVariableButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.addVariableButton.AutoSize = true;
			this.addVariableButton.Location = new Point(300, 336);
			this.addVariableButton.Name = "addVariableButton";
			this.addVariableButton.Size = new Size(92, 23);
			this.addVariableButton.TabIndex = 5;
			this.addVariableButton.Text = "タグを追加";
			this.toolTip.SetToolTip(this.addVariableButton, "URL/ファイルパスのグループの一番下に変数を追加します");
			this.addVariableButton.UseVisualStyleBackColor = true;
			this.addVariableButton.Click += new EventHandler(this.addVariableButton_Click);
			this.definitionInformationLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.definitionInformationLabel.BackColor = SystemColors.Info;
			this.definitionInformationLabel.BorderStyle = BorderStyle.FixedSingle;
			this.definitionInformationLabel.Location = new Point(12, 9);
			this.definitionInformationLabel.Name = "definitionInformationLabel";
			this.definitionInformationLabel.Padding = new Padding(4);
			this.definitionInformationLabel.Size = new Size(523, 41);
			this.definitionInformationLabel.TabIndex = 0;
			this.definitionInformationLabel.Text = "チェックを入れると、検索画面のグリッドが拡張され、有効な属性の内容が表示されます。";
			this.definitionInformationLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.notesFieldControl.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.notesFieldControl.Location = new Point(398, 337);
			this.notesFieldControl.Name = "notesFieldControl";
			this.notesFieldControl.Size = new Size(137, 20);
			this.notesFieldControl.TabIndex = 8;
			this.urlVariablesSelectionControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.urlVariablesSelectionControl.Location = new Point(300, 65);
			this.urlVariablesSelectionControl.Name = "urlVariablesSelectionControl";
			this.urlVariablesSelectionControl.Size = new Size(235, 264);
			this.urlVariablesSelectionControl.TabIndex = 4;
			this.urlVariablesSelectionControl.VariableGroup = "URL/ファイルパス";
			this.numberVariablesSelectionControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.numberVariablesSelectionControl.Location = new Point(149, 65);
			this.numberVariablesSelectionControl.Name = "numberVariablesSelectionControl";
			this.numberVariablesSelectionControl.Size = new Size(141, 294);
			this.numberVariablesSelectionControl.TabIndex = 3;
			this.numberVariablesSelectionControl.VariableGroup = "数値";
			this.dateVariablesSelectionControl.Location = new Point(12, 65);
			this.dateVariablesSelectionControl.Name = "dateVariablesSelectionControl";
			this.dateVariablesSelectionControl.Size = new Size(127, 144);
			this.dateVariablesSelectionControl.TabIndex = 1;
			this.dateVariablesSelectionControl.VariableGroup = "日時";
			this.stringVariablesSelectionControl.Location = new Point(12, 215);
			this.stringVariablesSelectionControl.Name = "stringVariablesSelectionControl";
			this.stringVariablesSelectionControl.Size = new Size(127, 144);
			this.stringVariablesSelectionControl.TabIndex = 2;
			this.stringVariablesSelectionControl.VariableGroup = "文字列";
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			base.ClientSize = new Size(547, 394);
			base.Controls.Add(this.notesFieldControl);
			base.Controls.Add(this.addVariableButton);
			base.Controls.Add(this.urlVariablesSelectionControl);
			base.Controls.Add(this.numberVariablesSelectionControl);
			base.Controls.Add(this.dateVariablesSelectionControl);
			base.Controls.Add(this.stringVariablesSelectionControl);
			base.Controls.Add(this.definitionInformationLabel);
			base.Controls.Add(this.closeButton);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.MinimumSize = new Size(549, 433);
			base.Name = "ExtraSearchColumnsDialog";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "検索画面の項目の表示切り替え";
			base.FormClosed += new FormClosedEventHandler(this.dialog_FormClosed);
			base.Load += new EventHandler(this.dialog_Load);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
