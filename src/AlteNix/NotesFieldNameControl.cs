namespace AlteNix {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Support;

    public class NotesFieldNameControl : UserControl {
        private IContainer components;

        private CueTextBox cueTextBox;

        private ToolTip toolTip;

        public NotesFieldNameControl() {
            this.InitializeComponent();
        }

        internal void SetToolTipText(String value) {
            this.toolTip.SetToolTip(this.cueTextBox, value);
        }

        internal void SetToolTipActive(Boolean value) {
            this.toolTip.Active = value;
        }

        internal String GetFieldName() {
            return this.cueTextBox.Text;
        }

        internal void SetFieldName(String value) {
            this.cueTextBox.Text = value;
        }

        internal void ClearFieldName() {
            this.cueTextBox.Text = String.Empty;
        }

        /// <summary>
        /// Pair with UnsubscribeFromChanges, which removes this same handler.
        /// </summary>
        internal void SubscribeToChanges() {
            this.RefreshAutoCompleteSource();
            FieldNameRegistry.AddChangedHandler(this.FieldNameRegistry_Changed);
        }

        private void FieldNameRegistry_Changed(object sender, EventArgs e) {
            this.RefreshAutoCompleteSource();
        }

        internal void UnsubscribeFromChanges() {
            FieldNameRegistry.RemoveChangedHandler(this.FieldNameRegistry_Changed);
        }

        /// <summary>
        /// Replaces the whole collection. Each suggestion carries the same prefix ValidateFieldName
        /// requires, so picked suggestions pass the prefix check.
        /// </summary>
        private void RefreshAutoCompleteSource() {
            this.cueTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this.cueTextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.cueTextBox.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            foreach (var templateName in FieldNameRegistry.Templates.Keys) {
                var fieldNames = FieldNameRegistry.Templates[templateName];
                foreach (var item in fieldNames) {
                    this.cueTextBox.AutoCompleteCustomSource.Add(App2.UiStrings.dwj() + item);
                }
            }
        }

        /// <summary>
        /// Checks run in order and only the first failure is reported: the prefix is required, the
        /// prefix alone is not enough, and none of $ [ ] . ( ) may follow it. On failure a message
        /// is shown, focus returns to the box and false is returned.
        /// </summary>
        internal Boolean ValidateFieldName() {
            var parameterName = this.cueTextBox.Text;
            var error = String.Empty;
            var parameterNamePrefix = App2.UiStrings.dwj();
            var parameterNamePrefixLength = parameterNamePrefix.Length;
            if (FolderHasher.FindPrefix(parameterName, true, new String[] { parameterNamePrefix }) < 0) {
                error = App2.UiStrings.dwk() + parameterNamePrefix + App2.UiStrings.dpr();
            } else if (parameterName.Length == parameterNamePrefixLength) {
                error = App2.UiStrings.dwl();
            } else if (FolderHasher.ContainsAny(parameterName.Substring(parameterNamePrefixLength), new Char[] { '$', '[', ']', '.', '(', ')' })) {
                error = App2.UiStrings.dwm();
            }
            var result = String.IsNullOrEmpty(error);
            if (!result) {
                MainForms.MessageDialogs.ShowMessage(this.FindForm(), error, MessageBoxIcon.Hand);
                this.cueTextBox.Focus();
            }
            return result;
        }

        protected override void Dispose(Boolean disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.cueTextBox = new CueTextBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // cueTextBox
            // 
            this.cueTextBox.CueText = App2.UiStrings.dwn();
            this.cueTextBox.Dock = DockStyle.Fill;
            this.cueTextBox.Location = new System.Drawing.Point(0, 0);
            this.cueTextBox.Name = App2.UiStrings.dwo();
            this.cueTextBox.Size = new System.Drawing.Size(180, 20);
            this.cueTextBox.TabIndex = 0;
            // 
            // NotesFieldNameControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cueTextBox);
            this.Name = App2.UiStrings.dwp();
            this.Size = new System.Drawing.Size(180, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
