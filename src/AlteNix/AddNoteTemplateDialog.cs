/*
 * Asks for a note template name and adds it to FieldNameRegistry when OK is clicked. The OK button
 * carries DialogResult.OK, so the form closes after the click unless ValidateName fails. In that
 * case ShowError resets DialogResult to None, which keeps the dialog open, and returns focus to
 * the text box. A name is accepted only if, once trimmed, it is non-empty and not already a key of
 * FieldNameRegistry.Templates.
 */
using Support;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using UiStrings = App2.UiStrings;

namespace AlteNix
{
    public class AddNoteTemplateDialog : LimitSizingForm
    {
        private IContainer components = null;

        private Button okButton;

        private Button cancelButton;

        private TextBox nameTextBox;

        private Label nameLabel;

        public AddNoteTemplateDialog()
        {
            this.InitializeComponent();
        }

        private void AddNoteTemplateDialog_Load(object sender, EventArgs e)
        {
            CollectionHelpers.ApplyFormSettings(this);
        }

        /// <summary>
        /// Clicking OK sets the form's DialogResult before this click handling runs, so resetting
        /// it to None here is what stops the dialog from closing on invalid input.
        /// </summary>
        private void ShowError(string text)
        {
            base.DialogResult = DialogResult.None;
            MainForms.MessageDialogs.ShowMessage(this, text, MessageBoxIcon.Hand);
            this.nameTextBox.Focus();
        }

        /// <summary>
        /// The text is trimmed, so a name made only of spaces counts as empty, and surrounding
        /// spaces are never stored.
        /// </summary>
        internal string TemplateName
        {
            get
            {
                return this.nameTextBox.Text.Trim();
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (this.ValidateName())
            {
                // The template is registered here, before the dialog closes, so callers reading
                // TemplateName after an OK result find it already present in the registry.
                FieldNameRegistry.AddTemplate(this.TemplateName, null);
            }
        }

        private bool ValidateName()
        {
            bool res    = false;
            string name = this.TemplateName;
            if (string.IsNullOrEmpty(name))
            {
                this.ShowError(UiStrings.EmptyTemplateNameMessage());
            }
            else
            {
                if (FieldNameRegistry.Templates.ContainsKey(name))
                {
                    this.ShowError(UiStrings.TemplateExistsPrefix() + name + UiStrings.TemplateExistsSuffix());
                }
                else
                {
                    res = true;
                }
            }
            return res;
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
            this.okButton             = new System.Windows.Forms.Button();
            this.cancelButton         = new System.Windows.Forms.Button();
            this.nameTextBox          = new System.Windows.Forms.TextBox();
            this.nameLabel            = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.okButton.Anchor      = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location    = new Point(76, 58);
            this.okButton.Name        = UiStrings.OkButtonName();
            this.okButton.Size        = new Size(75, 23);
            this.okButton.TabIndex    = 2;
            this.okButton.Text        = UiStrings.OkButtonText();
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click                   += this.okButton_Click;
            this.cancelButton.Anchor                  = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.cancelButton.DialogResult            = DialogResult.Cancel;
            this.cancelButton.Location                = new Point(157, 58);
            this.cancelButton.Name                    = UiStrings.CancelButtonName();
            this.cancelButton.Size                    = new Size(75, 23);
            this.cancelButton.TabIndex                = 3;
            this.cancelButton.Text                    = UiStrings.CancelButtonText();
            this.cancelButton.UseVisualStyleBackColor = true;
            this.nameTextBox.Anchor                  = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.nameTextBox.Location                = new Point(12, 25);
            this.nameTextBox.Name                    = UiStrings.TemplateNameTextBoxName();
            this.nameTextBox.Size                    = new Size(220, 20);
            this.nameTextBox.TabIndex                = 1;
            this.nameLabel.AutoSize                = true;
            this.nameLabel.Location                = new Point(9, 9);
            this.nameLabel.Name                    = UiStrings.TemplateNameLabelName();
            this.nameLabel.Size                    = new Size(105, 13);
            this.nameLabel.TabIndex                = 0;
            this.nameLabel.Text                    = UiStrings.TemplateNameLabelText();
            this.AcceptButton               = this.okButton;
            this.AutoScaleDimensions        = new SizeF(6f, 13f);
            this.AutoScaleMode              = AutoScaleMode.Font;
            this.CancelButton               = this.cancelButton;
            this.ClientSize                 = new Size(242, 93);
            base.Controls.Add(this.nameLabel);
            base.Controls.Add(this.nameTextBox);
            base.Controls.Add(this.okButton);
            base.Controls.Add(this.cancelButton);
            this.MaximizeBox        = false;
            this.MaximumSize        = new Size(700, 132);
            this.MinimizeBox        = false;
            this.MinimumSize        = new Size(193, 132);
            this.Name               = UiStrings.AddNoteTemplateDialogName();
            this.StartPosition      = FormStartPosition.CenterParent;
            this.Text               = UiStrings.AddNoteTemplateDialogTitle();
            base.Load               += this.AddNoteTemplateDialog_Load;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
