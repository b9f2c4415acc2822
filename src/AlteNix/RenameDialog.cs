/*
 * A small modal dialog that shows a current name and takes a new one. The caller sets the name,
 * shows the dialog and reads the trimmed new name on OK. Its texts and control names come from
 * UiStrings.
 */
namespace AlteNix {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class RenameDialog : Form {
        private IContainer components;

        private Button buttonOK;

        private Button buttonCancel;

        private Label labelOldName;

        private Label labelNewName;

        private TextBox textBoxNewName;

        private Label labelCurrentName;

        public RenameDialog() {
            InitializeComponent();
            this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            // Prepends the prefix to the title InitializeComponent set, giving "AlteNix - Rename",
            // so it must run after InitializeComponent.
            this.Text = App2.UiStrings.dth() + this.Text;
            Support.CollectionHelpers.ApplyFormSettings(this);
        }

        internal String GetCurrentName() {
            return this.labelCurrentName.Text;
        }

        internal void SetCurrentName(String value) {
            // Fills both the label and the edit box, so the box starts with the current name and
            // an untouched OK returns that name.
            this.textBoxNewName.Text = this.labelCurrentName.Text = value;
        }

        internal String GetNewName() {
            return this.textBoxNewName.Text.Trim();
        }

        private void buttonOK_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.OK;
        }

        private void RenameDialog_Activated(object sender, EventArgs e) {
            this.textBoxNewName.Focus();
        }

        protected override void Dispose(Boolean disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelOldName = new System.Windows.Forms.Label();
            this.labelNewName = new System.Windows.Forms.Label();
            this.textBoxNewName = new System.Windows.Forms.TextBox();
            this.labelCurrentName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(118, 79);
            this.buttonOK.Name = App2.UiStrings.dtt();
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = App2.UiStrings.dtu();
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(210, 79);
            this.buttonCancel.Name = App2.UiStrings.dtr();
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = App2.UiStrings.dts();
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelOldName
            // 
            this.labelOldName.AutoSize = true;
            this.labelOldName.Location = new System.Drawing.Point(14, 15);
            this.labelOldName.Name = App2.UiStrings.dwb();
            this.labelOldName.Size = new System.Drawing.Size(76, 13);
            this.labelOldName.TabIndex = 2;
            this.labelOldName.Text = App2.UiStrings.dwc();
            // 
            // labelNewName
            // 
            this.labelNewName.AutoSize = true;
            this.labelNewName.Location = new System.Drawing.Point(27, 42);
            this.labelNewName.Name = App2.UiStrings.dwd();
            this.labelNewName.Size = new System.Drawing.Size(63, 13);
            this.labelNewName.TabIndex = 3;
            this.labelNewName.Text = App2.UiStrings.dwe();
            // 
            // textBoxNewName
            // 
            this.textBoxNewName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxNewName.Location = new System.Drawing.Point(97, 39);
            this.textBoxNewName.Name = App2.UiStrings.dwf();
            this.textBoxNewName.Size = new System.Drawing.Size(187, 20);
            this.textBoxNewName.TabIndex = 5;
            // 
            // labelCurrentName
            // 
            this.labelCurrentName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCurrentName.Location = new System.Drawing.Point(97, 11);
            this.labelCurrentName.Name = App2.UiStrings.dwg();
            this.labelCurrentName.Size = new System.Drawing.Size(187, 21);
            this.labelCurrentName.TabIndex = 7;
            this.labelCurrentName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RenameDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(297, 112);
            this.ControlBox = false;
            this.Controls.Add(this.labelCurrentName);
            this.Controls.Add(this.textBoxNewName);
            this.Controls.Add(this.labelNewName);
            this.Controls.Add(this.labelOldName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = App2.UiStrings.dwh();
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = App2.UiStrings.dwi();
            this.Activated += new System.EventHandler(this.RenameDialog_Activated);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
