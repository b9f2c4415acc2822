/*
 * Shows one image of a book chapter in a picture box, with buttons to move between the chapter
 * file and its child pages, reorder them by swapping files, insert or replace images from the
 * clipboard, and run crop, rotate and cut-point operations through PrimaryBookStorage and
 * CollectionHelpers. The host passes the current node to SetBookContext, which refreshes the
 * button states, the highlighted page button and the shown image. All positions follow the index
 * scheme of Get_Item_Index: 0 for the chapter root and n for its nth child. None of the shown
 * methods change the control's own context; navigation and edits raise PageSelected, PageActivated
 * or ImageChanged, and subscribers decide what follows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Support;
using Cryptography;

namespace AlteNix
{
    // A control with editing ability for one page in one chapter.
    public class BookDetailsImagesControl : BookDetailsControlBase
    {
        #region <class variables>
        /// <summary>
        /// Page-selector buttons in index order; Update_Buttons, Update_ToolBar and ToggledVoice
        /// all rely on a button's list position matching the page index.
        /// </summary>
        List<Button> m_btnImageSources;
        /// <summary>
        /// Back colour Update_Buttons gives the button whose position equals the current item
        /// index; the other buttons get SystemColors.Control.
        /// </summary>
        Color m_colSelected = Color.Turquoise;

        /// <summary>
        /// Owns ImageList1 and ToolTip1, which are created with it as their container, so disposing
        /// it in Dispose releases both.
        /// </summary>
        IContainer components;
        Panel m_pnlBody;
        Panel m_pnlHead;
        Label lblSource;
        /// <summary>
        /// Holds the image loaded by Refresh_Image; each replaced image is disposed there, so no
        /// other code should keep a reference to it.
        /// </summary>
        PictureBox pctImage;
        Button m_btnRedoCrop;
        Button m_btnClearRotate;
        Button m_btnRedoRotate;
        Button m_btnCapture;
        Button m_btnInsert;
        Button m_btnClearCrop;
        Panel m_pnlFoot;
        Button m_btnCut;
        Button m_btnAdd;
        Button m_btnUpdate;
        Button m_btnDelete;
        Button m_btnErase;
        Button m_btnCutHere;
        ToolTip ToolTip1;
        ImageList ImageList1;
        Button m_btnPaste;
        Button m_btnCopy;
        #endregion

        #region <constructor>
        public BookDetailsImagesControl()
        {
            InitializeComponent();

            // The list order fixes the index mapping used throughout. Position 0 stands for the
            // chapter file and position n for Children[n - 1], so only the first three pages get a
            // button. This must follow InitializeComponent, since these fields are null before it.
            m_btnImageSources = new List<Button> { m_btnAdd, m_btnErase, m_btnUpdate, m_btnCut };
        }
        #endregion

        #region <base class overrides>
        /// <summary>
        /// The refresh runs after the base call, so the toolbar, the highlight and the image read
        /// whatever context the base call has set.
        /// </summary>
        internal override void SetBookContext(BookNode node)
        {
            base.SetBookContext(node);

            Refresh_Control();
        }
        internal override ToolTip GetToolTip()
        {
            return ToolTip1;
        }
        /// <summary>
        /// Only the designer container is disposed here; the child controls are released by the
        /// base Control disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region <methods>
        /// <summary>
        /// Each of the three steps calls Get_Item_Index or GetBookContext itself, so they can run
        /// in any order; none depends on another's result.
        /// </summary>
        private void Refresh_Control ()
        {
            Update_ToolBar();
            Update_Buttons();
            Refresh_Image();
        }
        // Displays the chosen image from the delivery page in pctImage
        private void Refresh_Image()
        {
            // The image shown before is disposed once another one (or none) replaces it.
            System.Drawing.Image previousImage = pctImage.Image;
            // With no context or no file, the else branch clears the picture, and the old image is
            // disposed below.
            if (Delivery_Item_Exists())
            {
                // The node's file is turned into a full path before reading; the same pattern is
                // used by the swap, crop and rotate handlers.
                string sFile = GetAbsoluteFilePath(GetBookContext().GetFile());
                try
                {
                    // Construct memory image, dump file, so not locked. The stream stays open for
                    // the image's lifetime, as GDI+ may read it again.
                    MemoryStream msImageFile = new MemoryStream(File.ReadAllBytes(sFile));
                    pctImage.Image = System.Drawing.Image.FromStream(msImageFile);
                }
                catch (Exception ex)
                {
                    // On failure pctImage.Image is never assigned, so the previous image stays on
                    // screen; the error is both shown and logged, and only the log line carries
                    // the exception message.
                    DisplayMessage("Error opening image - {{E8FC3F31-4BDA-4BE3-8849-7DF706BF388F}} - " + Environment.NewLine + "File - " + sFile + " does not exist or cannot be accessed" + Environment.NewLine + "Exception - ", false);
                    AppController.LogMessage("Image file not found - " + sFile + "does not exist or cannot be accessed" + Environment.NewLine + " Exception Details" + ex.Message + "." );
                }
            }
            else
            {
                pctImage.Image = null;
            }
            // The inequality test matters on the failed-load path, where previousImage is still
            // displayed and must not be disposed.
            if (previousImage != null && previousImage != pctImage.Image)
            {
                previousImage.Dispose();
            }
        }
        /// <summary>
        /// Returns 0 when the work page is the chapter itself and n when it matches Children[n - 1].
        /// Returns -1 when there is no item or the file matches neither.
        /// </summary>
        private int Get_Item_Index()
        {
            // Stays -1 unless a match is found, which callers read as "no usable position" and
            // answer with a beep or disabled buttons.
            int iIndex = -1;

            if (Delivery_Item_Exists())
            {
                // The root is checked first, so a child whose file equals the root's file still
                // yields 0.
                if (GetBookContext().GetFile() == GetBookContext().GetRoot().GetFile())
                {
                    iIndex = 0;
                }
                else
                {
                    List<BookChildNode> lstPages = GetBookContext().GetRoot().Children;

                    // The loop stops at the first matching child; with children A, B, C and the
                    // context file equal to B's, the result is 2.
                    for (int iCount = 0; iCount < lstPages.Count; iCount++)
                    {
                        if (GetBookContext().GetFile() == lstPages[iCount].GetFile())
                        {
                            iIndex = iCount + 1;
                            break;
                        }
                    }
                }
            }
            return iIndex;
        }
        /// <summary>
        /// Many handlers call this before GetBookContext().GetFile(), so that call is never reached
        /// with a null context.
        /// </summary>
        private bool Delivery_Item_Exists()
        {
            return (GetBookContext() != null) && (GetBookContext().GetFile() != null);
        }
        private void Update_Buttons()
        {
            int iIndex = Get_Item_Index();
            for (int iCount = 0; iCount < m_btnImageSources.Count; iCount++)
            {
                // With index 2 only m_btnUpdate gets m_colSelected; with -1, or an index past the
                // fourth button, no button is highlighted.
                m_btnImageSources[iCount].BackColor = iCount == iIndex ? m_colSelected : SystemColors.Control;
            }
        }
        /// <summary>
        /// Click handler shared by the four page-selector buttons; the button's position in
        /// m_btnImageSources picks the target page.
        /// </summary>
        private void ToggledVoice(object sender, EventArgs e)
        {

            Button btnNewVoice = sender as Button;

            if (GetBookContext() != null)
            {
                // A sender outside the list gives -1, which matches neither branch below, so the
                // click does nothing.
                int iToggledButton = m_btnImageSources.FindIndex(B => B == btnNewVoice);
                BookRootNode cChapter = GetBookContext().GetRoot();
                BookNode cToggleVoice = null;

                if (iToggledButton == 0)
                {
                    cToggleVoice = cChapter;
                }
                else if (iToggledButton > 0)
                {
                    cToggleVoice = cChapter.Children[iToggledButton - 1];
                }

                // Clicking the button of the page already shown raises no event.
                if (cToggleVoice != null && cToggleVoice != GetBookContext())
                {
                    Set_WorkPage(cToggleVoice);
                }
            }

        }
        private void Update_ToolBar()
        {
            // Read before the enable calls, and used only for the Delete, Copy, CutHere and Paste
            // states below.
            int iCurrentImageIndex = Get_Item_Index();

            // Set tool bar status
            CollectionHelpers.SetEnabled(Delivery_Item_Exists(), m_btnRedoCrop, m_btnClearRotate, m_btnRedoRotate, m_btnCapture);
            // ClearCrop runs ReplaceButton_Click, which checks the clipboard itself, so only a
            // context is needed to enable it.
            CollectionHelpers.SetEnabled(GetBookContext() != null, m_btnClearCrop);
            // Insert needs fewer than four images to page through (cover, then pages), and also an
            // audio directory unless the count is zero.
            CollectionHelpers.SetEnabled(GetBookContext() != null && GetBookContext().GetRoot().Audio_Page_Count() < 4 && (!string.IsNullOrEmpty(PrimaryBookStorage.sAudioDirectory) || GetBookContext().GetRoot().Audio_Page_Count() == 0), m_btnInsert);

            // Every selector starts disabled, so with no context or no root all four stay off.
            m_btnImageSources.ForEach(B => B.Enabled = false);
            if (GetBookContext() != null && GetBookContext().GetRoot() != null)
            {

                // The chapter button needs the root to have a file, since ToggledVoice would
                // otherwise select a root with nothing to show.
                m_btnImageSources[0].Enabled = GetBookContext().GetRoot().GetFile() != null;
                if (GetBookContext().GetRoot().Children != null)
                {
                    // Button i is enabled when at least i pages exist. With 2 pages, buttons 1 and
                    // 2 are enabled and button 3 stays disabled from the reset above. This also
                    // keeps the Children index in ToggledVoice within range.
                    for (int iCount = 1; iCount < 4; iCount++)
                    {
                        m_btnImageSources[iCount].Enabled = GetBookContext().GetRoot().Children.Count >= iCount;

                    }
                }

            }

            // Delete runs BackImage_Click and Copy runs SwapBack_Click; both need an item before
            // the current one, so index 0 (the chapter) disables them.
            CollectionHelpers.SetEnabled(iCurrentImageIndex > 0, m_btnDelete, m_btnCopy);
            // The index test comes first, so GetBookContext() is only dereferenced when an item
            // exists. With 3 audio pages, CutHere and Paste are enabled at index 0 and 1 only.
            CollectionHelpers.SetEnabled(iCurrentImageIndex >= 0 && iCurrentImageIndex + 1 < GetBookContext().GetRoot().Audio_Page_Count(), m_btnCutHere, m_btnPaste);
        }
        // Fire Event - Tell organiser to update / move to a new control / panel.
        private void Set_WorkPage(BookNode cPage)
        {
            // The null-conditional call means nothing happens when no handler is added through
            // AddPageSelected.
            PageSelected?.Invoke(this, new ItemSelectedArgs(cPage));
        }
        // Fire Event - Tell Main form that we have an updated record.
        private void Call_Set_Chapter(BookRecord cChapter)
        {
            // Raised only after a successful clipboard insert in Instruction_Copy_Source.
            ImageChanged?.Invoke(this, new ImageEventArgs(cChapter));
        }
        // Fire Event - Tell organiser to update / move to a new control / panel.
        private void Call_Update_Page(BookNode cVoice)
        {
            // Raised after a new cut point is stored or after at least one file is redone.
            PageActivated?.Invoke(this, new ItemSelectedArgs(cVoice));
        }
        /// <summary>
        /// Returns null when there is no context or the number is out of range; with 2 children, 0
        /// gives the root, 2 gives Children[1], and 3 gives null.
        /// </summary>
        private BookNode Get_Voice_Page(int iNumber)
        {
            BookNode cPage = null;

            if (GetBookContext() != null)
            {
                BookRootNode cChapter = GetBookContext().GetRoot();

                if (iNumber == 0)
                {
                    cPage = cChapter;
                }
                else if (iNumber > 0 && iNumber - 1 < cChapter.Children.Count)
                {
                    cPage = cChapter.Children[iNumber - 1];
                }
            }
            return cPage;
        }
        /// <summary>
        /// Runs on m_btnDelete and moves the selection back one item; at index 1 it selects
        /// Get_Voice_Page(0), the chapter root.
        /// </summary>
        private void BackImage_Click(object sender, EventArgs e)
        {
            int iCurrentImage = Get_Item_Index();

            if (iCurrentImage > 0)
            {
                BookNode cNewVoice = Get_Voice_Page(iCurrentImage - 1);

                Set_WorkPage(cNewVoice);
            }
            else
            {
                AppController.PlayWarningBeep();
            }
        }
        private void ForwardVoice_Click(object sender, EventArgs e)
        {
            int iCurrentVoice = Get_Item_Index();

            // The lower bound short-circuits before GetBookContext() is used, so an empty selection
            // beeps rather than throwing.
            if (iCurrentVoice >= 0 && iCurrentVoice + 1 < GetBookContext().GetRoot().Audio_Page_Count())
            {
                // The next item is looked up by Children index, while the bound above comes from
                // Audio_Page_Count.
                BookNode cNewVoice = Get_Voice_Page(iCurrentVoice + 1);

                Set_WorkPage(cNewVoice);
            }
            else
            {
                AppController.PlayWarningBeep();
            }
        }
        private void CopyButton_Click(System.Object sender, EventArgs e)
        {
            Instruction_Copy_Source();
        }
        /// <summary>
        /// Shared by the Insert button and by ReplaceButton_Click for non-chapter records.
        /// </summary>
        private void Instruction_Copy_Source()
        {
            // Both a context and an image on the clipboard are needed; otherwise the user only
            // hears a beep.
            if (GetBookContext() != null && Clipboard.ContainsImage())
            {
                // Records that report Is_Cut are refused with a message, not a beep.
                if (!GetBookContext().GetRecord().Is_Cut())
                {
                    // A negative return from Insert_Before is treated as failure; zero or more
                    // counts as success and raises ImageChanged with the record.
                    if (PrimaryBookStorage.Insert_Before(GetBookContext().GetRecord(), Clipboard.GetImage()) >= 0)
                    {
                        Call_Set_Chapter(GetBookContext().GetRecord());
                    }
                    else
                    {
                        DisplayMessage("Doh! Couldn't insert image.", true);

                    }
                }
                else
                {
                    DisplayMessage("Sorry!. Only a chapter can have entrenched pages. Please click ('Here') to add the new image.", true);
                }
            }
            else
            {
                AppController.PlayWarningBeep();
            }
        }
        // Paste Image [Over Current Image]
        private void ReplaceButton_Click(object sender, EventArgs e)
        {
            // The clipboard is checked here and again in Instruction_Copy_Source on the delegated
            // path.
            if (GetBookContext() != null && Clipboard.ContainsImage())
            {
                // Only chapter records are overwritten in place; every other record falls back to
                // inserting the clipboard image.
                if (!GetBookContext().GetRecord().Is_Chapter())
                {
                    Instruction_Copy_Source();

                    return;
                }
                else if (DisplayYesNoQuestion("Do you want to overwrite the chapter with the clipboard image?"))
                {
                    // If the user answers No, the method returns without a beep or message.
                    if (PrimaryBookStorage.Replace_Image(GetBookContext().GetFile(), Clipboard.GetImage()))
                    {
                        // The display is reloaded from disk, since the file under the current path
                        // has just changed.
                        Refresh_Image();

                    }
                    else
                    {
                        DisplayMessage("Doh! Couldn't replace the page", true);
                    }
                }
            }
            else
            {

                AppController.PlayWarningBeep();
            }
        }
        /// <summary>
        /// Runs on m_btnCopy; swaps the current item's file with the previous item's.
        /// </summary>
        private void SwapBack_Click(object sender, EventArgs e)
        {
            int iImageIndex = Get_Item_Index();

            // Index above 0 also guarantees a context, so GetBookContext() below is not null.
            if (iImageIndex > 0)
            {
                BookNode cVoice = GetBookContext();
                BookNode cBaseVoice = Get_Voice_Page(iImageIndex - 1);
                string sCurrentImageFile = GetAbsoluteFilePath(cVoice.GetFile());
                string sBaseImageFile = GetAbsoluteFilePath(cBaseVoice.GetFile());

                if (CollectionHelpers.Swap_Files(sCurrentImageFile, sBaseImageFile))
                {
                    // The moved image now lives in the previous item's file, so selecting
                    // cBaseVoice keeps the same picture in view.
                    Set_WorkPage(cBaseVoice);
                }
                else
                {
                    DisplayMessage("Unable to move the Voice Item.", true);
                }
            }
            else
            {
                AppController.PlayWarningBeep();
            }
        }
        private void SwapForward_Click(System.Object sender, EventArgs e)
        {
            if (GetBookContext() != null)
            {
                int iCurrentVoiceIndex = Get_Item_Index();
                int iFileCount = GetBookContext().GetRoot().Audio_Page_Count();

                // The bound is the panel's own item count (cover, then pages). With 3 files, indexes 0
                // and 1 can swap forward and the last one beeps.
                if (iCurrentVoiceIndex >= 0 && iCurrentVoiceIndex < iFileCount - 1)
                {
                    BookNode cCurrentVoice = GetBookContext();
                    BookNode cNextVoice = Get_Voice_Page(iCurrentVoiceIndex + 1);
                    string sCurrentVoice = GetAbsoluteFilePath(cCurrentVoice.GetFile());
                    string sNextVoice = GetAbsoluteFilePath(cNextVoice.GetFile());

                    if (CollectionHelpers.Swap_Files(sCurrentVoice, sNextVoice))
                    {
                        // As in SwapBack_Click, the selection follows the moved image to the next
                        // item's file.
                        Set_WorkPage(cNextVoice);
                    }
                    else
                    {
                        DisplayMessage("Unable to move the Voice Item.", true);

                    }
                }
                else
                {
                    AppController.PlayWarningBeep();
                }
            }
            else
            {

                AppController.PlayWarningBeep();
            }
        }
        /// <summary>
        /// Runs on m_btnRedoCrop; the short-circuit calls Redo_Crop only when an item exists, and a
        /// beep covers both the missing item and a false result.
        /// </summary>
        private void RedoCrop_Click(object sender, EventArgs e)
        {
            if (!Delivery_Item_Exists() || !CollectionHelpers.Redo_Crop(GetAbsoluteFilePath(GetBookContext().GetFile())))
            {
                AppController.PlayWarningBeep();
            }
        }
        /// <summary>
        /// Runs on m_btnClearRotate and follows the same beep-on-missing-or-false pattern as
        /// RedoCrop_Click.
        /// </summary>
        private void ClearRotate_Click(object sender, EventArgs e)
        {
            if (!Delivery_Item_Exists() || !CollectionHelpers.Clear_Rotate(GetAbsoluteFilePath(GetBookContext().GetFile())))
            {
                AppController.PlayWarningBeep();
            }
        }
        /// <summary>
        /// Runs on m_btnCapture; a new cut point is stored only after the user confirms.
        /// </summary>
        private void CutButton_Click(System.Object sender, EventArgs e)
        {
            if (Delivery_Item_Exists())
            {
                if (DisplayYesNoQuestion("This will re-split the entire book to add a new page at point - " + Environment.NewLine + GetAbsoluteFilePath(GetBookContext().GetFile()) + "." + Environment.NewLine + "This will delete any subsequent improvements."))
                {
                    // Success raises PageActivated for the current node; failure shows a message,
                    // and declining the question does nothing.
                    if (PrimaryBookStorage.Add_CutPoint_For_Audio(GetBookContext()))
                    {
                        Call_Update_Page(GetBookContext());
                        return;
                    }
                    else
                    {
                        DisplayMessage("Unable to add a new page.", true);

                    }
                }
            }
            else
            {
                AppController.PlayWarningBeep();
            }
        }
        /// <summary>
        /// Runs on m_btnRedoRotate and redoes every file of the current record after one
        /// confirmation.
        /// </summary>
        private void RedoRotate_Click(System.Object sender, EventArgs e)
        {
            if (Delivery_Item_Exists())
            {
                if (DisplayYesNoQuestion("Do you wish to redo " + CollectionHelpers.FormatCount("{0} file(s)", GetBookContext().GetRecord().GetFileCount()) + " in " + GetBookContext().GetRecord().sTitle + "." + Environment.NewLine + "This will delete any subsequent improvements."))
                {
                    bool bChanged = false;

                    foreach (BookFile cFile in EnumerableExtensions.Copy<BookFile>(GetBookContext().GetRecord().Files))
                    {
                        // A failed file shows its own message and the loop goes on; with 3 files
                        // of which 1 fails, the user sees one message and the rest are still
                        // redone.
                        if (!PrimaryBookStorage.Redo_File(GetBookContext().GetRecord(), cFile))
                        {
                            DisplayMessage("Unable to redo " + GetAbsoluteFilePath(cFile) + ".", true);
                        }
                        else
                        {
                            bChanged = true;
                        }
                    }

                    // PageActivated is raised once, and only if at least one file succeeded.
                    if (bChanged)
                    {
                        Call_Update_Page(GetBookContext());
                    }
                }
            }
            else
            {
                AppController.PlayWarningBeep();
            }
        }
        /// <summary>
        /// Only the eight head-panel buttons are passed to UpdateButtonLayout; the foot-panel
        /// buttons keep their designer positions.
        /// </summary>
        private void Control_FontChanged(System.Object sender, EventArgs e)
        {
            CollectionHelpers.UpdateButtonLayout(1, m_btnInsert, m_btnClearCrop, m_btnCopy, m_btnPaste, m_btnCapture, m_btnRedoRotate, m_btnClearRotate, m_btnRedoCrop);
        }
        /// <summary>
        /// Besides building the layout, this wires the handlers: the four selector buttons run
        /// ToggledVoice, m_btnDelete and m_btnCutHere step back and forward, and the head buttons
        /// run the clipboard, swap, crop, rotate and cut handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(global::AlteNix.BookDetailsImagesControl));
            ImageList1 = new ImageList(components);
            ToolTip1 = new ToolTip(components);
            m_btnCut = new Button();
            m_btnAdd = new Button();
            m_btnUpdate = new Button();
            m_btnDelete = new Button();
            m_btnErase = new Button();
            m_btnCutHere = new Button();
            m_btnRedoCrop = new Button();
            m_btnClearRotate = new Button();
            m_btnRedoRotate = new Button();
            m_btnCapture = new Button();
            m_btnInsert = new Button();
            m_btnClearCrop = new Button();
            m_btnCopy = new Button();
            m_btnPaste = new Button();
            m_pnlBody = new Panel();
            pctImage = new PictureBox();
            m_pnlFoot = new Panel();
            m_pnlHead = new Panel();
            lblSource = new Label();
            m_pnlBody.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pctImage).BeginInit();
            m_pnlFoot.SuspendLayout();
            m_pnlHead.SuspendLayout();
            SuspendLayout();
            //
            // ImageList1
            //
            ImageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("ImageList1.ImageStream");
            ImageList1.TransparentColor = System.Drawing.Color.White;
            ImageList1.Images.SetKeyName(0, "VoiceOpera_Pound.ico");
            ImageList1.Images.SetKeyName(1, "VoiceOpera_CircumFlex.ico");
            ImageList1.Images.SetKeyName(2, "VoiceOpera_Left_01.ico");
            ImageList1.Images.SetKeyName(3, "VoiceOpera_Right_01.ico");
            ImageList1.Images.SetKeyName(4, "VoiceOpera_Delete.ico");
            ImageList1.Images.SetKeyName(5, "VoiceOpera_Rotate_RightDown.ico");
            ImageList1.Images.SetKeyName(6, "VoiceOpera_Rotate_LeftDown.ico");
            ImageList1.Images.SetKeyName(7, "VoiceOpera_Audio.ico");
            //
            // m_btnCut
            //
            m_btnCut.Anchor = AnchorStyles.Top;
            m_btnCut.BackColor = SystemColors.Control;
            m_btnCut.FlatStyle = FlatStyle.Popup;
            m_btnCut.ForeColor = SystemColors.ControlText;
            m_btnCut.ImageIndex = 3;
            m_btnCut.Location = new Point(171, 6);
            m_btnCut.Name = "m_btnCut";
            m_btnCut.Size = new Size(28, 25);
            m_btnCut.TabIndex = 4;
            m_btnCut.Text = "»";
            ToolTip1.SetToolTip(m_btnCut, "Re-cut all current pages in current chapter directory.");
            m_btnCut.UseVisualStyleBackColor = false;
            m_btnCut.Click += ToggledVoice;
            //
            // m_btnAdd
            //
            m_btnAdd.Anchor = AnchorStyles.Top;
            m_btnAdd.BackColor = SystemColors.Control;
            m_btnAdd.FlatStyle = FlatStyle.Popup;
            m_btnAdd.ForeColor = SystemColors.ControlText;
            m_btnAdd.ImageIndex = 3;
            m_btnAdd.Location = new Point(81, 6);
            m_btnAdd.Name = "m_btnAdd";
            m_btnAdd.Size = new Size(28, 25);
            m_btnAdd.TabIndex = 1;
            m_btnAdd.Text = "«";
            ToolTip1.SetToolTip(m_btnAdd, "Insert the new image as the next page before the current page.");
            m_btnAdd.UseVisualStyleBackColor = false;
            m_btnAdd.Click += ToggledVoice;
            //
            // m_btnUpdate
            //
            m_btnUpdate.Anchor = AnchorStyles.Top;
            m_btnUpdate.BackColor = SystemColors.Control;
            m_btnUpdate.FlatStyle = FlatStyle.Popup;
            m_btnUpdate.ForeColor = SystemColors.ControlText;
            m_btnUpdate.ImageIndex = 3;
            m_btnUpdate.Location = new Point(141, 6);
            m_btnUpdate.Name = "m_btnUpdate";
            m_btnUpdate.Size = new Size(28, 25);
            m_btnUpdate.TabIndex = 3;
            m_btnUpdate.Text = "Ω";
            ToolTip1.SetToolTip(m_btnUpdate, "Overlay the current image with the new image.");
            m_btnUpdate.UseVisualStyleBackColor = false;
            m_btnUpdate.Click += ToggledVoice;
            //
            // m_btnDelete
            //
            m_btnDelete.Anchor = AnchorStyles.Top;
            m_btnDelete.BackColor = SystemColors.Control;
            m_btnDelete.FlatStyle = FlatStyle.Popup;
            m_btnDelete.ForeColor = SystemColors.ControlText;
            m_btnDelete.ImageIndex = 3;
            m_btnDelete.Location = new Point(50, 6);
            m_btnDelete.Name = "m_btnDelete";
            m_btnDelete.Size = new Size(28, 25);
            m_btnDelete.TabIndex = 0;
            m_btnDelete.Text = "X";
            ToolTip1.SetToolTip(m_btnDelete, "Delete the current page.");
            m_btnDelete.UseVisualStyleBackColor = false;
            m_btnDelete.Click += BackImage_Click;
            //
            // m_btnErase
            //
            m_btnErase.Anchor = AnchorStyles.Top;
            m_btnErase.BackColor = SystemColors.Control;
            m_btnErase.FlatStyle = FlatStyle.Popup;
            m_btnErase.ForeColor = SystemColors.ControlText;
            m_btnErase.ImageIndex = 3;
            m_btnErase.Location = new Point(111, 6);
            m_btnErase.Name = "m_btnErase";
            m_btnErase.Size = new Size(28, 25);
            m_btnErase.TabIndex = 2;
            m_btnErase.Text = "-";
            ToolTip1.SetToolTip(m_btnErase, "Delete the current chapter.");
            m_btnErase.UseVisualStyleBackColor = false;
            m_btnErase.Click += ToggledVoice;
            //
            // m_btnCutHere
            //
            m_btnCutHere.Anchor = AnchorStyles.Top;
            m_btnCutHere.BackColor = SystemColors.Control;
            m_btnCutHere.FlatStyle = FlatStyle.Popup;
            m_btnCutHere.ForeColor = SystemColors.ControlText;
            m_btnCutHere.ImageIndex = 4;
            m_btnCutHere.Location = new Point(200, 6);
            m_btnCutHere.Name = "m_btnCutHere";
            m_btnCutHere.Size = new Size(28, 25);
            m_btnCutHere.TabIndex = 5;
            m_btnCutHere.Text = "Χ";
            ToolTip1.SetToolTip(m_btnCutHere, "Insert new Page Entry at the current page location");
            m_btnCutHere.UseVisualStyleBackColor = false;
            m_btnCutHere.Click += ForwardVoice_Click;
            //
            // m_btnRedoCrop
            //
            m_btnRedoCrop.BackColor = SystemColors.Control;
            m_btnRedoCrop.FlatStyle = FlatStyle.Popup;
            m_btnRedoCrop.ForeColor = SystemColors.ControlText;
            m_btnRedoCrop.ImageIndex = 7;
            m_btnRedoCrop.ImageList = ImageList1;
            m_btnRedoCrop.Location = new Point(250, 2);
            m_btnRedoCrop.Name = "m_btnRedoCrop";
            m_btnRedoCrop.Size = new Size(28, 25);
            m_btnRedoCrop.TabIndex = 8;
            ToolTip1.SetToolTip(m_btnRedoCrop, "Mark current image as an audio file.");
            m_btnRedoCrop.UseVisualStyleBackColor = false;
            m_btnRedoCrop.Click += RedoCrop_Click;
            //
            // m_btnClearRotate
            //
            m_btnClearRotate.BackColor = SystemColors.Control;
            m_btnClearRotate.FlatStyle = FlatStyle.Popup;
            m_btnClearRotate.ForeColor = SystemColors.ControlText;
            m_btnClearRotate.ImageIndex = 6;
            m_btnClearRotate.ImageList = ImageList1;
            m_btnClearRotate.Location = new Point(221, 2);
            m_btnClearRotate.Name = "m_btnClearRotate";
            m_btnClearRotate.Size = new Size(28, 25);
            m_btnClearRotate.TabIndex = 7;
            ToolTip1.SetToolTip(m_btnClearRotate, "Clear rotate from deskew dialog.");
            m_btnClearRotate.UseVisualStyleBackColor = false;
            m_btnClearRotate.Click += ClearRotate_Click;
            //
            // m_btnRedoRotate
            //
            m_btnRedoRotate.BackColor = SystemColors.Control;
            m_btnRedoRotate.FlatStyle = FlatStyle.Popup;
            m_btnRedoRotate.ForeColor = SystemColors.ControlText;
            m_btnRedoRotate.ImageIndex = 5;
            m_btnRedoRotate.ImageList = ImageList1;
            m_btnRedoRotate.Location = new Point(192, 2);
            m_btnRedoRotate.Name = "m_btnRedoRotate";
            m_btnRedoRotate.Size = new Size(28, 25);
            m_btnRedoRotate.TabIndex = 6;
            ToolTip1.SetToolTip(m_btnRedoRotate, "Redo rotate from from deskew dialog.");
            m_btnRedoRotate.UseVisualStyleBackColor = false;
            m_btnRedoRotate.Click += RedoRotate_Click;
            //
            // m_btnCapture
            //
            m_btnCapture.BackColor = SystemColors.Control;
            m_btnCapture.FlatStyle = FlatStyle.Popup;
            m_btnCapture.ForeColor = SystemColors.ControlText;
            m_btnCapture.ImageIndex = 4;
            m_btnCapture.ImageList = ImageList1;
            m_btnCapture.Location = new Point(163, 2);
            m_btnCapture.Name = "m_btnCapture";
            m_btnCapture.Size = new Size(28, 25);
            m_btnCapture.TabIndex = 5;
            ToolTip1.SetToolTip(m_btnCapture, "Capture Image from Source");
            m_btnCapture.UseVisualStyleBackColor = false;
            m_btnCapture.Click += CutButton_Click;
            //
            // m_btnInsert
            //
            m_btnInsert.BackColor = SystemColors.Control;
            m_btnInsert.FlatStyle = FlatStyle.Popup;
            m_btnInsert.ForeColor = SystemColors.ControlText;
            m_btnInsert.ImageIndex = 0;
            m_btnInsert.ImageList = ImageList1;
            m_btnInsert.Location = new Point(47, 2);
            m_btnInsert.Name = "m_btnInsert";
            m_btnInsert.Size = new Size(28, 25);
            m_btnInsert.TabIndex = 1;
            ToolTip1.SetToolTip(m_btnInsert, "Request Improved Image");
            m_btnInsert.UseVisualStyleBackColor = false;
            m_btnInsert.Click += CopyButton_Click;
            //
            // m_btnClearCrop
            //
            m_btnClearCrop.BackColor = SystemColors.Control;
            m_btnClearCrop.FlatStyle = FlatStyle.Popup;
            m_btnClearCrop.ForeColor = SystemColors.ControlText;
            m_btnClearCrop.ImageIndex = 1;
            m_btnClearCrop.ImageList = ImageList1;
            m_btnClearCrop.Location = new Point(76, 2);
            m_btnClearCrop.Name = "m_btnClearCrop";
            m_btnClearCrop.Size = new Size(28, 25);
            m_btnClearCrop.TabIndex = 2;
            ToolTip1.SetToolTip(m_btnClearCrop, "Clear crop (Redo) from deskew dialog.");
            m_btnClearCrop.UseVisualStyleBackColor = false;
            m_btnClearCrop.Click += ReplaceButton_Click;
            //
            // m_btnCopy
            //
            m_btnCopy.BackColor = SystemColors.Control;
            m_btnCopy.FlatStyle = FlatStyle.Popup;
            m_btnCopy.ForeColor = SystemColors.ControlText;
            m_btnCopy.ImageIndex = 2;
            m_btnCopy.ImageList = ImageList1;
            m_btnCopy.Location = new Point(105, 2);
            m_btnCopy.Name = "m_btnCopy";
            m_btnCopy.Size = new Size(28, 25);
            m_btnCopy.TabIndex = 3;
            ToolTip1.SetToolTip(m_btnCopy, "Save this Image for Updated Insersion in Updated Chapter");
            m_btnCopy.UseVisualStyleBackColor = false;
            m_btnCopy.Click += SwapBack_Click;
            //
            // m_btnPaste
            //
            m_btnPaste.BackColor = SystemColors.Control;
            m_btnPaste.FlatStyle = FlatStyle.Popup;
            m_btnPaste.ForeColor = SystemColors.ControlText;
            m_btnPaste.ImageIndex = 3;
            m_btnPaste.ImageList = ImageList1;
            m_btnPaste.Location = new Point(134, 2);
            m_btnPaste.Name = "m_btnPaste";
            m_btnPaste.Size = new Size(28, 25);
            m_btnPaste.TabIndex = 4;
            ToolTip1.SetToolTip(m_btnPaste, "Paste this Image to Insert in Current Chapter Directory");
            m_btnPaste.UseVisualStyleBackColor = false;
            m_btnPaste.Click += SwapForward_Click;
            //
            // m_pnlBody
            //
            m_pnlBody.AutoScroll = true;
            m_pnlBody.Controls.Add(pctImage);
            m_pnlBody.Dock = DockStyle.Fill;
            m_pnlBody.Location = new Point(0, 30);
            m_pnlBody.Name = "m_pnlBody";
            m_pnlBody.Size = new Size(280, 241);
            m_pnlBody.TabIndex = 1;
            //
            // m_pctImage
            //
            pctImage.Dock = DockStyle.Fill;
            pctImage.Location = new Point(0, 0);
            pctImage.Name = "m_pctImage";
            pctImage.Size = new Size(280, 241);
            pctImage.SizeMode = PictureBoxSizeMode.Zoom;
            pctImage.TabIndex = 0;
            pctImage.TabStop = false;
            //
            // m_pnlFoot
            //
            m_pnlFoot.Controls.Add(m_btnCut);
            m_pnlFoot.Controls.Add(m_btnAdd);
            m_pnlFoot.Controls.Add(m_btnUpdate);
            m_pnlFoot.Controls.Add(m_btnDelete);
            m_pnlFoot.Controls.Add(m_btnErase);
            m_pnlFoot.Controls.Add(m_btnCutHere);
            m_pnlFoot.Dock = DockStyle.Bottom;
            m_pnlFoot.Location = new Point(0, 271);
            m_pnlFoot.Name = "m_pnlFoot";
            m_pnlFoot.Size = new Size(280, 34);
            m_pnlFoot.TabIndex = 2;
            //
            // m_pnlHead
            //
            m_pnlHead.Controls.Add(m_btnPaste);
            m_pnlHead.Controls.Add(m_btnCopy);
            m_pnlHead.Controls.Add(m_btnClearCrop);
            m_pnlHead.Controls.Add(m_btnRedoCrop);
            m_pnlHead.Controls.Add(m_btnClearRotate);
            m_pnlHead.Controls.Add(m_btnRedoRotate);
            m_pnlHead.Controls.Add(m_btnCapture);
            m_pnlHead.Controls.Add(m_btnInsert);
            m_pnlHead.Controls.Add(lblSource);
            m_pnlHead.Dock = DockStyle.Top;
            m_pnlHead.Location = new Point(0, 0);
            m_pnlHead.Name = "m_pnlHead";
            m_pnlHead.Size = new Size(280, 30);
            m_pnlHead.TabIndex = 0;
            m_pnlHead.TabStop = true;
            //
            // lblSource
            //
            lblSource.AutoSize = true;
            lblSource.Location = new Point(3, 8);
            lblSource.Name = "lblSource";
            lblSource.Size = new Size(41, 13);
            lblSource.TabIndex = 0;
            lblSource.Text = "Source";
            //
            // BookDetailsImagesControl
            //
            AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_pnlBody);
            Controls.Add(m_pnlFoot);
            Controls.Add(m_pnlHead);
            Name = "BookDetailsImagesControl";
            Size = new Size(280, 305);
            FontChanged += Control_FontChanged;
            m_pnlBody.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pctImage).EndInit();
            m_pnlFoot.ResumeLayout(false);
            m_pnlHead.ResumeLayout(false);
            m_pnlHead.PerformLayout();
            ResumeLayout(false);
        }
        #endregion

        #region <event delegates>
        // Event Raised When the Image Record Changed
        event EventHandler<ImageEventArgs> ImageChanged;
        /// <summary>
        /// ImageChanged is private to the class, so outside code subscribes only through this
        /// method and RemoveImageChanged.
        /// </summary>
        internal void AddImageChanged(EventHandler<ImageEventArgs> handler)
        {
            ImageChanged += handler;
        }
        internal void RemoveImageChanged(EventHandler<ImageEventArgs> handler)
        {
            ImageChanged -= handler;
        }

        // Event Raised When a Page is Selected
        event EventHandler<ItemSelectedArgs> PageSelected;
        /// <summary>
        /// PageSelected is raised by Set_WorkPage, which serves the selector buttons, back and
        /// forward steps, and both swaps.
        /// </summary>
        internal void AddPageSelected(EventHandler<ItemSelectedArgs> handler)
        {
            PageSelected += handler;
        }
        internal void RemovePageSelected(EventHandler<ItemSelectedArgs> handler)
        {
            PageSelected -= handler;
        }

        // Event Raised When a Page has been Updated
        event EventHandler<ItemSelectedArgs> PageActivated;
        /// <summary>
        /// PageActivated is raised by Call_Update_Page from CutButton_Click and RedoRotate_Click.
        /// </summary>
        internal void AddPageActivated(EventHandler<ItemSelectedArgs> handler)
        {
            PageActivated += handler;
        }
        internal void RemovePageActivated(EventHandler<ItemSelectedArgs> handler)
        {
            PageActivated -= handler;
        }
        #endregion
    }
}
