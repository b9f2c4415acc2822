/*
 * Hosts a check list of search column definitions inside a captioned group box, with an
 * info-coloured description label docked underneath. Callers fill it through AddVariable, which
 * looks up entries by case-insensitive name so each variable is listed once. They read the checked
 * definitions back through CheckedItems. Selecting an entry copies its description into the label,
 * and every check toggle raises CheckedChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// A titled check list of search variables; the selected variable's description is shown below
	/// the list when descriptions are on.
	/// </summary>
	internal class SearchVariableSelectionControl : UserControl
	{
		private IContainer components;

		private GroupBox groupBox;

		private CheckedListBox variableListBox;

		private Label descriptionLabel;

		internal event EventHandler CheckedChanged;

		public SearchVariableSelectionControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The group caption.
		/// </summary>
		internal string VariableGroup
		{
			get { return this.groupBox.Text; }
			set { this.groupBox.Text = value; }
		}

		internal void SetShowDescription(bool show)
		{
			this.descriptionLabel.Visible = show;
		}

		/// <summary>
		/// Adds a variable; one already listed under that name is only checked when isChecked.
		/// </summary>
		internal void AddVariable(ColumnCatalog.ColumnDefinition def, bool isChecked)
		{
			// Names match ignoring case, so adding "searchcomposer" after "SearchComposer" only
			// touches the existing entry: it can be checked here but never unchecked.
			object item = this.FindVariable(def.Name);
			if (item == null)
			{
				this.variableListBox.Items.Add(def, isChecked);
			}
			else if (isChecked)
			{
				this.variableListBox.SetItemChecked(this.variableListBox.Items.IndexOf(item), true);
			}
		}

		internal IEnumerable<ColumnCatalog.ColumnDefinition> CheckedItems
		{
			get
			{
				// A new list is filled on each read, so callers get a snapshot that later check
				// changes do not alter.
				List<ColumnCatalog.ColumnDefinition> items = new List<ColumnCatalog.ColumnDefinition>();
				foreach (object item in this.variableListBox.CheckedItems)
				{
					items.Add((ColumnCatalog.ColumnDefinition)item);
				}
				return items;
			}
		}

		/// <summary>
		/// The listed variable of that name, null if none.
		/// </summary>
		internal object FindVariable(string name)
		{
			foreach (ColumnCatalog.ColumnDefinition item in this.variableListBox.Items)
			{
				if (string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return item;
				}
			}
			return null;
		}

		private void variableListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			ColumnCatalog.ColumnDefinition item = this.variableListBox.SelectedItem as ColumnCatalog.ColumnDefinition;
			this.descriptionLabel.Text = item == null ? string.Empty : item.Description;
		}

		private void variableListBox_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// ItemCheck fires before the list applies the new state, so a handler that reads
			// CheckedItems at this point still sees the old checks.
			this.CheckedChanged?.Invoke(this, EventArgs.Empty);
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
			this.groupBox = new GroupBox();
			this.variableListBox = new CheckedListBox();
			this.descriptionLabel = new Label();
			this.groupBox.SuspendLayout();
			base.SuspendLayout();
			this.groupBox.Controls.Add(this.variableListBox);
			this.groupBox.Controls.Add(this.descriptionLabel);
			this.groupBox.Dock = DockStyle.Fill;
			this.groupBox.Location = new Point(0, 0);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new Size(150, 150);
			this.groupBox.TabIndex = 0;
			this.groupBox.TabStop = false;
			this.variableListBox.CheckOnClick = true;
			this.variableListBox.Dock = DockStyle.Fill;
			this.variableListBox.IntegralHeight = false;
			this.variableListBox.Location = new Point(3, 16);
			this.variableListBox.Name = "variableListBox";
			this.variableListBox.Size = new Size(144, 97);
			this.variableListBox.TabIndex = 0;
			this.variableListBox.ItemCheck += new ItemCheckEventHandler(this.variableListBox_ItemCheck);
			this.variableListBox.SelectedIndexChanged += new EventHandler(this.variableListBox_SelectedIndexChanged);
			this.descriptionLabel.BackColor = SystemColors.Info;
			this.descriptionLabel.Dock = DockStyle.Bottom;
			this.descriptionLabel.Location = new Point(3, 113);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new Size(144, 34);
			this.descriptionLabel.TabIndex = 1;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.groupBox);
			base.Name = "SearchVariableSelectionControl";
			base.Size = new Size(150, 150);
			this.groupBox.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
