/*
 * Shows one advertisement at a time in a strip made of a picture box and a label, drawing entries
 * at random from a fixed table. Each entry carries a kind and a text. The kind selects the entry's
 * image from an image list and its link from a ten-element link array, and the text goes into the
 * label. NextAd writes currentIndex and updates the picture, label and tooltips. Ad_Click reads
 * currentIndex and opens the current link through the shell. The constructor builds the controls
 * and then calls NextAd once, after which a ten-minute Windows Forms timer keeps calling it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using App2;

namespace AlteNix {
    /// <summary>
    ///     Контрол со скачущей рекламой :-)
    /// </summary>
    public class AdBarControl:UserControl {
        /// <summary>
        /// The value -1 marks that no entry has been chosen yet. The constructor's NextAd call
        /// replaces it with a real index into ads before any tick or click handler can read it.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// A single Random instance per control keeps successive draws in one sequence. Next(n)
        /// returns a value from 0 to n-1, so with 119 entries each draw lands between 0 and 118.
        /// </summary>
        private readonly Random random = new Random();

        /// <summary>
        /// Indexed by (int)AdKind, so it needs one link per AdKind value, Group0 to Group9, in enum
        /// order.
        /// </summary>
        private readonly string[] adLinks = {UiStrings.dfr(), UiStrings.dfs(), UiStrings.dft(), UiStrings.dfu(), UiStrings.dfv(), UiStrings.dfw(), UiStrings.dfx(), UiStrings.dfy(), UiStrings.dfz(),
            UiStrings.dga()};

        /// <summary>
        /// Each entry's Kind picks both its link in adLinks and its image in adImages. Of the 119
        /// entries, 11 are Group0 and NextAd never shows them. Group8 appears in two separate runs.
        /// </summary>
        private readonly AdBarControl.AdEntry[] ads = {
            new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgb()), new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgc()),
            new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgd()),
            new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dge()), new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgf()),
            new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgg()),
            new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgh()), new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgi()),
            new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgj()),
            new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgk()), new AdBarControl.AdEntry(AdKind.Group0,UiStrings.dgl()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgm()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgn()), new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgo()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgp()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgq()), new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgr()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgs()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgt()), new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgu()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgv()),
            new AdBarControl.AdEntry(AdKind.Group1,UiStrings.dgw()), new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dgx()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dgy()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dgz()), new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dha()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhb()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhc()), new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhd()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhe()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhf()), new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhg()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhh()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhi()), new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhj()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhk()),
            new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhl()), new AdBarControl.AdEntry(AdKind.Group2,UiStrings.dhm()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhn()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dho()), new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhp()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhq()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhr()), new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhs()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dht()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhu()), new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhv()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhw()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhx()), new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhy()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dhz()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dia()), new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dib()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dic()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.did()), new AdBarControl.AdEntry(AdKind.Group3,UiStrings.die()),
            new AdBarControl.AdEntry(AdKind.Group3,UiStrings.dif()),
            new AdBarControl.AdEntry(AdKind.Group4,UiStrings.dig()), new AdBarControl.AdEntry(AdKind.Group4,UiStrings.dih()),
            new AdBarControl.AdEntry(AdKind.Group4,UiStrings.dii()),
            new AdBarControl.AdEntry(AdKind.Group4,UiStrings.dij()), new AdBarControl.AdEntry(AdKind.Group4,UiStrings.dik()),
            new AdBarControl.AdEntry(AdKind.Group4,UiStrings.dil()),
            new AdBarControl.AdEntry(AdKind.Group5,UiStrings.dim()), new AdBarControl.AdEntry(AdKind.Group5,UiStrings.din()),
            new AdBarControl.AdEntry(AdKind.Group5,UiStrings.dio()),
            new AdBarControl.AdEntry(AdKind.Group5,UiStrings.dip()), new AdBarControl.AdEntry(AdKind.Group5,UiStrings.diq()),
            new AdBarControl.AdEntry(AdKind.Group5,UiStrings.dir()),
            new AdBarControl.AdEntry(AdKind.Group5,UiStrings.dis()), new AdBarControl.AdEntry(AdKind.Group6,UiStrings.dit()),
            new AdBarControl.AdEntry(AdKind.Group6,UiStrings.diu()),
            new AdBarControl.AdEntry(AdKind.Group6,UiStrings.div()), new AdBarControl.AdEntry(AdKind.Group6,UiStrings.diw()),
            new AdBarControl.AdEntry(AdKind.Group6,UiStrings.dix()),
            new AdBarControl.AdEntry(AdKind.Group6,UiStrings.diy()), new AdBarControl.AdEntry(AdKind.Group7,UiStrings.diz()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.dja()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djb()), new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djc()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djd()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.dje()), new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djf()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djg()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djh()), new AdBarControl.AdEntry(AdKind.Group7,UiStrings.dji()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djj()),
            new AdBarControl.AdEntry(AdKind.Group7,UiStrings.djk()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djl()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djm()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djn()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djo()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djp()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djq()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djr()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djs()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djt()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dju()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djv()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djw()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djx()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djy()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.djz()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dka()),
            new AdBarControl.AdEntry(AdKind.Group9,UiStrings.dkb()),
            new AdBarControl.AdEntry(AdKind.Group9,UiStrings.dkc()), new AdBarControl.AdEntry(AdKind.Group9,UiStrings.dkd()),
            new AdBarControl.AdEntry(AdKind.Group9,UiStrings.dke()),
            new AdBarControl.AdEntry(AdKind.Group9,UiStrings.dkf()), new AdBarControl.AdEntry(AdKind.Group9,UiStrings.dkg()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dkh()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dki()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dkj()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dkk()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dkl()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dkm()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dkn()),
            new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dko()), new AdBarControl.AdEntry(AdKind.Group8,UiStrings.dkp())
        };


        /// <summary>
        /// NextAd must follow InitializeComponent because it writes to controls created there. It
        /// also makes currentIndex a valid index before the first click can arrive.
        /// </summary>
        internal AdBarControl() {
            // Creates the child controls, image list, tooltip and timer, and attaches the Click
            // and Tick handlers. It runs before NextAd so that NextAd has controls to write to.
            InitializeComponent();
            // Overwrites the placeholder label text and tooltips that InitializeComponent just set
            // with the first randomly chosen entry.
            NextAd();
        }

        /// <summary>
        /// Picks a random eligible entry and shows it. The picture, label and both tooltips are
        /// updated together, so the strip always shows a single entry's image, text and link.
        /// </summary>
        private void NextAd() {
            // A do-while loop is used so that at least one draw happens even on the first call,
            // when currentIndex is still -1.
            do {
                // Draws repeat until a non-Group0 entry comes up. With 108 of the 119 entries
                // eligible, most calls need only one draw. The array must keep at least one
                // non-Group0 entry, or this loop never ends. The same entry may be chosen twice in
                // a row.
                this.currentIndex = this.random.Next(this.ads.Length);
            }
            while (this.currentIndex == -1 || this.ads[this.currentIndex].Kind == AdKind.Group0);
            // After the loop, currentIndex is between 0 and ads.Length-1, and the entry it points
            // to is not Group0.
            AdBarControl.AdEntry entry = this.ads[this.currentIndex];
            // The image index equals (int)Kind, so adImages must hold ten images in enum order.
            this.adPicture.Image = this.adImages.Images[(int)entry.Kind];
            // The label has AutoEllipsis set, so text longer than its 480-pixel width is cut off
            // with an ellipsis rather than wrapped.
            this.adLabel.Text = entry.Text;
            // адрес ссылки спрятаны в комментарий под рекламой
            string comment = UiStrings.dkq()+adLinks[(int)entry.Kind]+UiStrings.dkr();
            // This replaces the tooltips set in InitializeComponent on both controls.
            this.toolTip.SetToolTip(this.adLabel, comment);
            // Both the label and the picture get the same tooltip string, so hovering either part
            // of the strip shows the same link text.
            this.toolTip.SetToolTip(this.adPicture, comment);
        }

        /// <summary>
        /// A Windows Forms Timer ticks on the UI thread, so NextAd can set control properties
        /// directly. In design mode the ticks leave the current ad in place.
        /// </summary>
        private void RotateTimer_Tick(object sender=null, EventArgs e=null) {
            // The timer starts enabled inside InitializeComponent, so it ticks even when the
            // control is hosted in a form designer. DesignMode is what keeps the ad from changing
            // there.
            if (!this.DesignMode) {
                this.NextAd();
            }
        }

        /// <summary>
        /// Attached to the Click event of both the label and the picture, so a click anywhere on
        /// the strip opens the same link. The default parameters also allow it to be called with no
        /// arguments.
        /// </summary>
        private void Ad_Click(object sender=null, EventArgs e=null) {
            // currentIndex is valid here because the constructor already ran NextAd.
            AdBarControl.AdEntry entry = this.ads[this.currentIndex];
            // The link depends only on the entry's kind, not on the entry itself. For example,
            // every Group3 entry opens the prefix followed by adLinks[3], whatever its text.
            string url = UiStrings.dks()+this.adLinks[(int)entry.Kind];
            // Any exception, such as one from a link the shell cannot open, is caught, so a click
            // never brings down the UI.
            try {
                // Process.Start hands the string to the shell. Any failure is ignored and the
                // click then does nothing.
                Support.CollectionHelpers.ShellOpen(url, string.Empty);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// components owns the image list, tooltip and timer, so disposing it also stops rotation.
        /// The label and picture are disposed by base.Dispose as child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // When disposing is false, the call comes from finalization and managed components are
            // left alone. The null check covers the case where components was never assigned.
            if (disposing && components!=null) {
                // Disposing the container disposes the image list, tooltip and timer that were
                // created with it as owner.
                components.Dispose();
            }
            // The base call always runs, whatever the value of disposing, and it releases the
            // control's own resources.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer starts enabled with an Interval of 600000 ms, so it rotates once every 10
        /// minutes. The label text and tooltips set here are replaced by the first NextAd call.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(AdBarControl));
            this.adLabel = new Label();
            this.adPicture = new PictureBox();
            this.adImages = new ImageList(this.components);
            this.toolTip = new ToolTip(this.components);
            this.rotateTimer = new Timer(this.components);
            ((ISupportInitialize)this.adPicture).BeginInit();
            this.SuspendLayout();
            this.adLabel.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
            this.adLabel.AutoEllipsis = true;
            this.adLabel.BackColor = SystemColors.Info;
            this.adLabel.BorderStyle = BorderStyle.FixedSingle;
            this.adLabel.Cursor = Cursors.Hand;
            this.adLabel.ForeColor = SystemColors.HotTrack;
            this.adLabel.Location = new Point(37, 2);
            this.adLabel.Name = UiStrings.dkt();
            this.adLabel.Padding = new Padding(3, 0, 0, 0);
            this.adLabel.Size = new Size(480, 33);
            this.adLabel.TabIndex = 3;
            this.adLabel.Text = UiStrings.dhl();
            this.adLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.toolTip.SetToolTip(this.adLabel, UiStrings.dku());
            this.adLabel.Click += new EventHandler(this.Ad_Click);
            this.adPicture.Cursor = Cursors.Hand;
            this.adPicture.Image = (Image)componentResourceManager.GetObject(UiStrings.dkv());
            this.adPicture.InitialImage = null;
            this.adPicture.Location = new Point(2, 2);
            this.adPicture.Margin = new Padding(0);
            this.adPicture.Name = UiStrings.dkw();
            this.adPicture.Size = new Size(33, 32);
            this.adPicture.SizeMode = PictureBoxSizeMode.Zoom;
            this.adPicture.TabIndex = 2;
            this.adPicture.TabStop = false;
            this.toolTip.SetToolTip(this.adPicture, UiStrings.dku());
            this.adPicture.Click += new EventHandler(this.Ad_Click);
            this.adImages.ImageStream = (ImageListStreamer)componentResourceManager.GetObject(UiStrings.dkx());
            this.adImages.TransparentColor = Color.Transparent;
            this.adImages.Images.SetKeyName(0, UiStrings.dky());
            this.adImages.Images.SetKeyName(1, UiStrings.dkz());
            this.adImages.Images.SetKeyName(2, UiStrings.dla());
            this.adImages.Images.SetKeyName(3, UiStrings.dlb());
            this.adImages.Images.SetKeyName(4, UiStrings.dlc());
            this.adImages.Images.SetKeyName(5, UiStrings.dld());
            this.adImages.Images.SetKeyName(6, UiStrings.dle());
            this.adImages.Images.SetKeyName(7, UiStrings.dlf());
            this.adImages.Images.SetKeyName(8, UiStrings.dlg());
            this.adImages.Images.SetKeyName(9, UiStrings.dlh());
            this.rotateTimer.Enabled = true;
            this.rotateTimer.Interval = 600000;
            this.rotateTimer.Tick += new EventHandler(this.RotateTimer_Tick);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.adLabel);
            this.Controls.Add(this.adPicture);
            this.Name = UiStrings.dli();
            this.Size = new Size(518, 36);
            ((ISupportInitialize)this.adPicture).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each of these fields is assigned only in InitializeComponent, so any code that uses them
        /// has to run after it, as the constructor does.
        /// </summary>
        private Label adLabel;
        private IContainer components;
        private ToolTip toolTip;
        private PictureBox adPicture;
        /// <summary>
        /// The image list holds ten images with key names set at positions 0 to 9. NextAd looks
        /// images up by position, not by key name.
        /// </summary>
        private ImageList adImages;
        /// <summary>
        /// The timer is owned by components, and its Tick event is handled by RotateTimer_Tick. Its
        /// Interval is 600000 ms.
        /// </summary>
        private Timer rotateTimer;
        /// <summary>
        /// Equal to Group0, which is the one kind NextAd never displays.
        /// </summary>
        private const AdKind DefaultKind = AdKind.Group0;

        /// <summary>
        /// One row of the ads table. Kind selects both the link and the image, and Text is shown as
        /// the label text.
        /// </summary>
        private class AdEntry {
            internal AdKind Kind;
            internal string Text;

            /// <summary>
            /// Stores both values as given. Entries are created only in the ads field initializer.
            /// </summary>
            internal AdEntry(AdKind kind, string text) {
                this.Kind = kind;
                this.Text = text;
            }
        }

        /// <summary>
        /// Values double as indexes into adLinks and adImages, so renumbering or adding a value
        /// needs matching entries in both.
        /// </summary>
        private enum AdKind {
            /// <summary>
            /// Group0 entries stay in the table but are never drawn. Slot 0 of adLinks and of the
            /// image list still has to exist so that kinds 1 to 9 line up with their own indexes.
            /// </summary>
            Group0 = 0,
            Group1 = 1,
            Group2 = 2,
            Group3 = 3,
            Group4 = 4,
            Group5 = 5,
            Group6 = 6,
            Group7 = 7,
            /// <summary>
            /// The table holds two separate runs of Group8 entries, and all of them share
            /// adLinks[8] and image 8.
            /// </summary>
            Group8 = 8,
            /// <summary>
            /// This is the highest value, so adLinks and adImages each need at least ten entries.
            /// Indexing with (int)Group9 reads slot 9.
            /// </summary>
            Group9 = 9
        }
    }
}
