/*
 * Draws a dialog header band: a bold caption over an indented description, on a background painted
 * by hand with a horizontal gradient, a corner icon, a shadowed watermark word and an etched
 * bottom line. The icon comes from a hidden picture box, so the box itself never shows and the
 * control only uses its image while painting. Setting Text or Description forwards the value to
 * the matching label, and each font change rebuilds the caption's bold font. On load the control
 * docks itself to the top of its parent.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using System.ComponentModel;

namespace Veldetor.Core
{
    [ToolboxBitmap(typeof(DialogHead), "DialogHead.ico")]
    public class DialogHead : UserControl
    {
        private Label lblCaption;
        private Label lblDescription;
        /// <summary>
        /// Hidden in InitializeComponent; it only holds the image that OnPaintBackground draws in
        /// the lower right corner.
        /// </summary>
        private PictureBox pictureBox1;

        public DialogHead()
        {
            InitializeComponent();

            // Everything painted in OnPaintBackground depends on the client size, so the whole
            // control must repaint on every resize, not only the newly exposed strip.
            SetStyle(ControlStyles.ResizeRedraw, true);

            TabStop = false;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogHead));
            this.lblCaption = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCaption.BackColor = System.Drawing.Color.Transparent;
            this.lblCaption.Location = new System.Drawing.Point(8, 4);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(256, 20);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "Title";
            this.lblCaption.UseMnemonic = false;
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Location = new System.Drawing.Point(24, 24);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(240, 48);
            this.lblDescription.TabIndex = 1;
            this.lblDescription.Text = "Description";
            this.lblDescription.UseMnemonic = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(136, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(136, 104);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // DialogHead
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CausesValidation = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblCaption);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DialogHead";
            this.Size = new System.Drawing.Size(280, 80);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        [DebuggerStepThrough]
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // In high-contrast mode nothing at all is painted here, not even the base background.
            if (SystemInformation.HighContrast)
                return;

            // Any exception while painting is discarded, leaving whatever was drawn before it.
            try
            {
                {
                    //paint large blue background
                    Rectangle r = this.ClientRectangle;
                    // The brush rectangle is widened by half the width on each side, so a 280
                    // pixel client gives a rectangle from -140 to 420, of which only the middle
                    // half is visible.
                    r.Inflate(r.Width / 2, 0);
                    LinearGradientBrush fbrush =
                        new LinearGradientBrush(
                        r, SystemColors.Highlight, SystemColors.Window,
                        LinearGradientMode.Horizontal);
                    // With focus 0.5 and scale 1 the blend peaks at the centre of the widened
                    // rectangle, so the control's centre is pure Window colour and the colour
                    // turns toward Highlight on the way to both edges.
                    fbrush.SetSigmaBellShape(0.5f, 1.0f);
                    pevent.Graphics.FillRectangle(fbrush, r);
                    fbrush.Dispose();
                }

                pevent.Graphics.CompositingQuality = CompositingQuality.HighQuality;
                pevent.Graphics.TextRenderingHint
                    = System.Drawing.Text.TextRenderingHint.AntiAlias;

                //paint an icon on the right
                const int MAXSIZE = 96;
                // The icon is a square of at most 96 pixels that never exceeds the client height;
                // at the default 80 pixel height it is 80 by 80 and sits flush in the lower right
                // corner.
                int size = MAXSIZE;
                if (this.ClientSize.Height < MAXSIZE)
                    size = this.ClientSize.Height;

                pevent.Graphics.DrawImage(
                    pictureBox1.Image,
                    new Rectangle(this.ClientSize.Width - size,
                    this.ClientSize.Height - size, size, size));


                //Paint the watermark text
                int fontsize = 32;
                int fontsize2 = 18;
                using (StringFormat watermarkFormat =
                    new StringFormat(StringFormatFlags.FitBlackBox |
                    StringFormatFlags.MeasureTrailingSpaces |
                    StringFormatFlags.NoWrap))
                {

                    Font font1 = null;
                    Font font2 = null;

                    SizeF marksize;
                    // Starting at 32 points, the font shrinks one point per pass until the
                    // measured text fits strictly inside the control, stopping at 8 points even if
                    // it still does not fit. The measured string carries two trailing spaces,
                    // which MeasureTrailingSpaces counts, so the drawn word ends that much left of
                    // the right edge.
                    do
                    {
                        // The first pass has no font yet; every later pass disposes the font that
                        // did not fit before making a smaller one.
                        if (font1 != null)
                        {
                            font1.Dispose();
                            fontsize--;
                            fontsize2--;
                        }
                        font1 = new Font("Times New Roman", fontsize);
                        marksize = pevent.Graphics.MeasureString("Veldetor  ",
                            font1, Screen.PrimaryScreen.Bounds.Width, watermarkFormat);
                    }
                    while ((marksize.Width >= this.Width ||
                        marksize.Height >= this.Height) && fontsize != 8);


                    if (fontsize2 < 8)
                        fontsize2 = 8;

                    using (SolidBrush b = new SolidBrush(Color.FromArgb(126, Color.White)))
                    {
                        // A translucent white copy one pixel down and right of the main text gives
                        // it a raised edge.
                        pevent.Graphics.DrawString("Veldetor", font1, b,
                            this.Width - marksize.Width + 1,
                            this.Height - marksize.Height + 1, watermarkFormat);
                    }

                    using (SolidBrush b = new SolidBrush(Color.FromArgb(192, Color.LightGray)))
                    {
                        // The main light gray text is placed so its measured box ends at the
                        // bottom right corner.
                        pevent.Graphics.DrawString("Veldetor", font1, b,
                            this.Width - marksize.Width,
                            this.Height - marksize.Height, watermarkFormat);
                    }

                    if (font1 != null)
                        font1.Dispose();
                    if (font2 != null)
                        font2.Dispose();
                }

                //paint single pixel line at bottom
                ControlPaint.DrawBorder3D(pevent.Graphics, ClientRectangle,
                    Border3DStyle.Etched, Border3DSide.Bottom);

            }
            catch
            {
            }

        }

        protected override void OnLoad(EventArgs e)
        {
            // Docking is set before the base load runs, and OnFontChanged is then called once so
            // the caption gets its bold font and FontChanged handlers run even if the font was
            // never changed.
            this.Dock = DockStyle.Top;
            base.OnLoad(e);
            this.OnFontChanged(e);
        }

        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // TextChanged is raised explicitly on every set, whether or not the value
                // differed, before the caption label takes the same text.
                base.Text = value;
                this.OnTextChanged(EventArgs.Empty);
                this.lblCaption.Text = value;
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        [Localizable(true)]
        public virtual string Description
        {
            // The value lives only in the description label, so the designer and localized
            // resources read and write the label's text.
            get { return lblDescription.Text; }
            set { lblDescription.Text = value; }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // The caption is always the bold form of the control's current font. The previous bold
            // form is released; before the first one the label shows the control's own font.
            Font previous = this.lblCaption.Font;
            this.lblCaption.Font = new Font(Font, FontStyle.Bold);
            if (previous != Font) previous.Dispose();
        }
    }
}
