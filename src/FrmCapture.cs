/*
 * A full-screen, borderless, topmost form that freezes a picture of the primary screen, lets the
 * user pick a region of it, mark it up with shapes, freehand strokes and text, and then save it,
 * copy it or paste it. The form runs in two modes told apart by Enabled. While disabled, a global
 * mouse hook and a 500 ms timer keep the region snapped to the window under the pointer. A left or
 * right press enables the form, and mouse handlers on sImgProcessBox then track a manual selection
 * and drawing. Drawing goes into a transparent layer bitmap, and on release it is merged into a
 * working bitmap whose snapshots form an undo stack. Closing unhooks the mouse and disposes every
 * bitmap the form holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


using CCWin.Win32;
using CCWin.Win32.Struct;

namespace CCWin.SkinControl
{
    /// <summary>
    /// Load needs IsCaptureCursor to be set already, because the screen is captured during Load.
    /// Closing runs Destroy, so a closed instance can't be shown again with its images.
    /// </summary>
    public class FrmCapture : Form
    {
        private System.ComponentModel.IContainer components;
        private Panel panToolBar;
        private SymbolButton btnOk;
        private SymbolButton btnRect;
        private SymbolButton btnEllipse;
        private SymbolButton btnBrush;
        private SymbolButton btnArrow;
        private SymbolButton btnCancel;
        private SymbolButton btnSave;
        private SymbolButton btnClose;
        private SymbolButton btnText;
        private PictureBox separator;
        private PictureBox separator2;
        private ImgProcessBox sImgProcessBox;
        private Panel panSizeColor;
        private SymbolButton btnSmall;
        private SymbolButton btnLarge;
        private SymbolButton btnMiddle;
        private FontComboBox cbColor;
        private TextBox txtText;
        private Timer timer;
        private RtfRichTextBox _rtfText;


        private bool _isCaptureCursor;
        private MouseHook mh;
        /// <summary>
        /// Undo history. Each entry is a full copy of the selection with every mark committed so
        /// far, and the last entry is what Paint draws under the layer.
        /// </summary>
        private List<Bitmap> _listBitmap;
        private bool isMouseDown = false;
        /// <summary>
        /// Anchor of the current drag, in form coordinates. The brush moves it forward after each
        /// segment, and the other tools keep it fixed at the press point.
        /// </summary>
        private Point pt;
        private Point endmousePoint;
        /// <summary>
        /// The selected area with its committed marks, and a transparent overlay of the same size
        /// holding the shape being dragged. Both are created on the first release that leaves a
        /// valid selection.
        /// </summary>
        private Bitmap _currentBitmap;
        private Bitmap _currentLayerBitmap;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //组件设计器生成的代码
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panToolBar = new System.Windows.Forms.Panel();
            this.separator2 = new System.Windows.Forms.PictureBox();
            this.separator = new System.Windows.Forms.PictureBox();
            this.btnText = new CCWin.SkinControl.SymbolButton();
            this.btnClose = new CCWin.SkinControl.SymbolButton();
            this.btnOk = new CCWin.SkinControl.SymbolButton();
            this.btnSave = new CCWin.SkinControl.SymbolButton();
            this.btnCancel = new CCWin.SkinControl.SymbolButton();
            this.btnBrush = new CCWin.SkinControl.SymbolButton();
            this.btnArrow = new CCWin.SkinControl.SymbolButton();
            this.btnEllipse = new CCWin.SkinControl.SymbolButton();
            this.btnRect = new CCWin.SkinControl.SymbolButton();
            this.sImgProcessBox = new CCWin.SkinControl.ImgProcessBox();
            this.panSizeColor = new System.Windows.Forms.Panel();
            this.btnSmall = new CCWin.SkinControl.SymbolButton();
            this.btnLarge = new CCWin.SkinControl.SymbolButton();
            this.btnMiddle = new CCWin.SkinControl.SymbolButton();
            this.cbColor = new CCWin.SkinControl.FontComboBox();
            this.txtText = new System.Windows.Forms.TextBox();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.panToolBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.separator2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.separator)).BeginInit();
            this.panSizeColor.SuspendLayout();
            this.SuspendLayout();
            // 
            // panToolBar
            // 
            this.panToolBar.Controls.Add(this.separator2);
            this.panToolBar.Controls.Add(this.separator);
            this.panToolBar.Controls.Add(this.btnOk);
            this.panToolBar.Controls.Add(this.btnClose);
            this.panToolBar.Controls.Add(this.btnSave);
            this.panToolBar.Controls.Add(this.btnCancel);
            this.panToolBar.Controls.Add(this.btnText);
            this.panToolBar.Controls.Add(this.btnBrush);
            this.panToolBar.Controls.Add(this.btnArrow);
            this.panToolBar.Controls.Add(this.btnEllipse);
            this.panToolBar.Controls.Add(this.btnRect);
            this.panToolBar.Location = new System.Drawing.Point(12, 83);
            this.panToolBar.Name = "panToolBar";
            this.panToolBar.Size = new System.Drawing.Size(294, 25);
            this.panToolBar.TabIndex = 1;
            // 
            // separator2
            // 
            this.separator2.Image = global::CCWin.Properties.Resources.separator;
            this.separator2.Location = new System.Drawing.Point(199, 5);
            this.separator2.Name = "separator2";
            this.separator2.Size = new System.Drawing.Size(1, 17);
            this.separator2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.separator2.TabIndex = 10;
            this.separator2.TabStop = false;
            // 
            // separator
            // 
            this.separator.Image = global::CCWin.Properties.Resources.separator;
            this.separator.Location = new System.Drawing.Point(138, 5);
            this.separator.Name = "separator";
            this.separator.Size = new System.Drawing.Size(1, 17);
            this.separator.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.separator.TabIndex = 9;
            this.separator.TabStop = false;
            // 
            // btnText
            // 
            this.btnText.Image = global::CCWin.Properties.Resources.text;
            this.btnText.isActive = false;
            this.btnText.isSelectable = true;
            this.btnText.isShowBorder = false;
            this.btnText.Location = new System.Drawing.Point(111, 3);
            this.btnText.Name = "btnText";
            this.btnText.Size = new System.Drawing.Size(21, 21);
            this.btnText.TabIndex = 4;
            // 
            // btnClose
            // 
            this.btnClose.Image = global::CCWin.Properties.Resources.close;
            this.btnClose.isActive = false;
            this.btnClose.isSelectable = false;
            this.btnClose.isShowBorder = false;
            this.btnClose.Location = new System.Drawing.Point(206, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(21, 21);
            this.btnClose.TabIndex = 7;
            // 
            // btnOk
            // 
            this.btnOk.Image = global::CCWin.Properties.Resources.ok;
            this.btnOk.isActive = false;
            this.btnOk.isSelectable = false;
            this.btnOk.isShowBorder = false;
            this.btnOk.Location = new System.Drawing.Point(233, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(68, 21);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "完成";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnSave
            // 
            this.btnSave.Image = global::CCWin.Properties.Resources.save;
            this.btnSave.isActive = false;
            this.btnSave.isSelectable = false;
            this.btnSave.isShowBorder = false;
            this.btnSave.Location = new System.Drawing.Point(172, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(21, 21);
            this.btnSave.TabIndex = 6;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Image = global::CCWin.Properties.Resources.cancel;
            this.btnCancel.isActive = false;
            this.btnCancel.isSelectable = false;
            this.btnCancel.isShowBorder = false;
            this.btnCancel.Location = new System.Drawing.Point(145, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(21, 21);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnBrush
            // 
            this.btnBrush.Image = global::CCWin.Properties.Resources.brush;
            this.btnBrush.isActive = false;
            this.btnBrush.isSelectable = true;
            this.btnBrush.isShowBorder = false;
            this.btnBrush.Location = new System.Drawing.Point(84, 3);
            this.btnBrush.Name = "btnBrush";
            this.btnBrush.Size = new System.Drawing.Size(21, 21);
            this.btnBrush.TabIndex = 3;
            // 
            // btnArrow
            // 
            this.btnArrow.Image = global::CCWin.Properties.Resources.arrow;
            this.btnArrow.isActive = false;
            this.btnArrow.isSelectable = true;
            this.btnArrow.isShowBorder = false;
            this.btnArrow.Location = new System.Drawing.Point(57, 3);
            this.btnArrow.Name = "btnArrow";
            this.btnArrow.Size = new System.Drawing.Size(21, 21);
            this.btnArrow.TabIndex = 2;
            // 
            // btnEllipse
            // 
            this.btnEllipse.Image = global::CCWin.Properties.Resources.ellips;
            this.btnEllipse.isActive = false;
            this.btnEllipse.isSelectable = true;
            this.btnEllipse.isShowBorder = false;
            this.btnEllipse.Location = new System.Drawing.Point(30, 3);
            this.btnEllipse.Name = "btnEllipse";
            this.btnEllipse.Size = new System.Drawing.Size(21, 21);
            this.btnEllipse.TabIndex = 1;
            // 
            // btnRect
            // 
            this.btnRect.Image = global::CCWin.Properties.Resources.rect;
            this.btnRect.isActive = false;
            this.btnRect.isSelectable = true;
            this.btnRect.isShowBorder = false;
            this.btnRect.Location = new System.Drawing.Point(3, 3);
            this.btnRect.Name = "btnRect";
            this.btnRect.Size = new System.Drawing.Size(21, 21);
            this.btnRect.TabIndex = 0;
            // 
            // sImgProcessBox
            // 
            this.sImgProcessBox.BackColor = System.Drawing.Color.Black;
            this.sImgProcessBox.Bitmap = null;
            this.sImgProcessBox.CanReset = true;
            this.sImgProcessBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.sImgProcessBox.Dock = DockStyle.Fill;
            this.sImgProcessBox.ForeColor = System.Drawing.Color.White;
            this.sImgProcessBox.Location = new System.Drawing.Point(0, 0);
            this.sImgProcessBox.Name = "imgProcessBox1";
            this.sImgProcessBox.Size = new System.Drawing.Size(363, 247);
            this.sImgProcessBox.TabIndex = 0;
            this.sImgProcessBox.Text = "sImgProcessBox1";
            this.sImgProcessBox.Paint += new System.Windows.Forms.PaintEventHandler(this.sImgProcessBox_Paint);
            this.sImgProcessBox.DoubleClick += new System.EventHandler(this.sImgProcessBox_DoubleClick);
            this.sImgProcessBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.sImgProcessBox_MouseDown);
            this.sImgProcessBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.sImgProcessBox_MouseMove);
            this.sImgProcessBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.sImgProcessBox_MouseUp);
            // 
            // panSizeColor
            // 
            this.panSizeColor.Controls.Add(this.btnSmall);
            this.panSizeColor.Controls.Add(this.btnLarge);
            this.panSizeColor.Controls.Add(this.btnMiddle);
            this.panSizeColor.Controls.Add(this.cbColor);
            this.panSizeColor.Location = new System.Drawing.Point(12, 114);
            this.panSizeColor.Name = "panSizeColor";
            this.panSizeColor.Size = new System.Drawing.Size(250, 32);
            this.panSizeColor.TabIndex = 2;
            // 
            // btnSmall
            // 
            this.btnSmall.Image = global::CCWin.Properties.Resources.small;
            this.btnSmall.isActive = true;
            this.btnSmall.isSelectable = true;
            this.btnSmall.isShowBorder = true;
            this.btnSmall.Location = new System.Drawing.Point(3, 6);
            this.btnSmall.Name = "btnSmall";
            this.btnSmall.Size = new System.Drawing.Size(21, 21);
            this.btnSmall.TabIndex = 4;
            // 
            // btnLarge
            // 
            this.btnLarge.Image = global::CCWin.Properties.Resources.large;
            this.btnLarge.isActive = false;
            this.btnLarge.isSelectable = true;
            this.btnLarge.isShowBorder = true;
            this.btnLarge.Location = new System.Drawing.Point(57, 6);
            this.btnLarge.Name = "btnLarge";
            this.btnLarge.Size = new System.Drawing.Size(21, 21);
            this.btnLarge.TabIndex = 3;
            // 
            // btnMiddle
            // 
            this.btnMiddle.Image = global::CCWin.Properties.Resources.middle;
            this.btnMiddle.isActive = false;
            this.btnMiddle.isSelectable = true;
            this.btnMiddle.isShowBorder = true;
            this.btnMiddle.Location = new System.Drawing.Point(30, 6);
            this.btnMiddle.Name = "btnMiddle";
            this.btnMiddle.Size = new System.Drawing.Size(21, 21);
            this.btnMiddle.TabIndex = 2;
            // 
            // cbColor
            // 
            this.cbColor.Location = new System.Drawing.Point(85, 0);
            this.cbColor.Name = "cbColor";
            this.cbColor.Size = new System.Drawing.Size(165, 35);
            this.cbColor.TabIndex = 0;
            this.cbColor.Text = "字体大小";
            // 
            // txtText
            // 
            this.txtText.Location = new System.Drawing.Point(12, 24);
            this.txtText.Multiline = true;
            this.txtText.Name = "txtText";
            this.txtText.Size = new System.Drawing.Size(100, 19);
            this.txtText.TabIndex = 3;
            this.txtText.TextChanged += new System.EventHandler(this.txtText_TextChanged);
            this.txtText.Resize += new System.EventHandler(this.txtText_Resize);
            this.txtText.Validating += new System.ComponentModel.CancelEventHandler(this.txtText_Validating);
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // FrmCapture
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(363, 247);
            this.Controls.Add(this.txtText);
            this.Controls.Add(this.panSizeColor);
            this.Controls.Add(this.panToolBar);
            this.Controls.Add(this.sImgProcessBox);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Name = "FrmCapture";
            this.Text = "截屏工具";
            this.Load += new System.EventHandler(this.FrmCapture_Load);
            this.panToolBar.ResumeLayout(false);
            this.panToolBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.separator2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.separator)).EndInit();
            this.panSizeColor.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        // 构造方法
        public FrmCapture()
        {

            // Sizes the form to the primary screen at the origin, so form coordinates match screen
            // coordinates there. GetUnderneathRect depends on this when it passes screen
            // rectangles straight to the selection.
            InitializeComponent();
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(0, 0);
            this.Size = new System.Drawing.Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            this.TopMost = true;
            this.ShowInTaskbar = false;

            mh = new MouseHook();


            //订阅事件
            this.FormClosing += delegate (object sender, FormClosingEventArgs e)
            {
                // The hook is removed before the bitmaps are disposed, so no hook callback can
                // reach a released image.
                mh.UnLoadHook();
                Destroy();
            };
            this.sImgProcessBox.MouseLeave += delegate (object sender, EventArgs e)
            {
                // Resets the cursor that MouseMove sets to Cross over the selection.
                Cursor = Cursors.Default;
            };


            _listBitmap = new List<Bitmap>();

        }

        /// <summary>
        /// Same setup as the parameterless constructor. It also keeps the rich text box that OK and
        /// double-click paste the result into.
        /// </summary>
        public FrmCapture(RtfRichTextBox rcTxt)
        {

            InitializeComponent();
            _rtfText = rcTxt;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(0, 0);
            this.Size = new System.Drawing.Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            this.TopMost = true;
            this.ShowInTaskbar = false;

            mh = new MouseHook();

            //订阅事件
            this.FormClosing += delegate (object sender, FormClosingEventArgs e)
            {
                mh.UnLoadHook();
                Destroy();
            };
            this.sImgProcessBox.MouseLeave += delegate (object sender, EventArgs e)
            {
                Cursor = Cursors.Default;
            };


            _listBitmap = new List<Bitmap>();

        }


        //销毁方法
        private void Destroy()
        {
            // Disposes every bitmap the form owns, then asks the box to release its own resources.
            if (_currentLayerBitmap != null) _currentLayerBitmap.Dispose();
            if (_currentBitmap != null) _currentBitmap.Dispose();

            foreach (Bitmap bmp in _listBitmap) bmp.Dispose();
            _listBitmap.Clear();
            sImgProcessBox.ReleaseResources();

            System.GC.Collect();

        }
        /// <summary>
        /// Read only while Load captures the screen, so a later change has no effect on the current
        /// capture.
        /// </summary>
        public bool IsCaptureCursor
        {
            get { return _isCaptureCursor; }
            set { _isCaptureCursor = value; }
        }

        /// <summary>
        /// This property and the four that follow pass straight through to sImgProcessBox, and the
        /// form keeps no copy of their values.
        /// </summary>
        public bool ImgProcessBoxIsShowInfo
        {

            get
            {
                return sImgProcessBox.IsShowInfo;
            }
            set
            {
                sImgProcessBox.IsShowInfo = value;
            }
        }

        public Color ImgProcessBoxDotColor
        {
            get
            {
                return sImgProcessBox.DotColor;
            }
            set
            {
                sImgProcessBox.DotColor = value;
            }
        }

        public Color ImgProcessBoxLineColor
        {
            get
            {
                return sImgProcessBox.LineColor;
            }
            set
            {
                sImgProcessBox.LineColor = value;
            }
        }

        public Size ImgProcessBoxMagnifySize
        {
            get
            {
                return sImgProcessBox.MagnifySize;
            }
            set
            {
                sImgProcessBox.MagnifySize = value;
            }
        }

        public int ImgProcessBoxMagnifyTimes
        {
            get
            {
                return sImgProcessBox.MagnifyTimes;
            }
            set
            {
                sImgProcessBox.MagnifyTimes = value;
            }
        }
        private void InitToolBars()
        {
            panToolBar.Visible = false;
            panSizeColor.Visible = false;
            panToolBar.BackColor = Color.White;
            panSizeColor.BackColor = Color.White;
            // The toolbar's size comes from the OK button, the right-most one in the layout. For
            // example, Bottom 3+21 and Right 233+68 give a toolbar 27 high and 304 wide.
            this.panToolBar.Height = this.btnOk.Bottom + 3;
            this.panToolBar.Width = this.btnOk.Right + 3;
            this.panSizeColor.Height = this.cbColor.Height;

            // InitToolBars runs once from Load, so these handlers are attached once.
            panToolBar.Paint += delegate (object sender, PaintEventArgs e)
            {
                e.Graphics.DrawRectangle(Pens.SteelBlue, 0, 0, this.panToolBar.Width - 1, this.panToolBar.Height - 1);
            };
            panSizeColor.Paint += delegate (object sender, PaintEventArgs e)
            {
                e.Graphics.DrawRectangle(Pens.SteelBlue, 0, 0, this.panSizeColor.Width - 1, this.panSizeColor.Height - 1);
            };
            this.btnRect.Click += new EventHandler(this.ToolBar_Click);
            this.btnEllipse.Click += new EventHandler(this.ToolBar_Click);
            this.btnArrow.Click += new EventHandler(this.ToolBar_Click);
            this.btnBrush.Click += new EventHandler(this.ToolBar_Click);
            this.btnText.Click += new EventHandler(this.ToolBar_Click);
            this.btnClose.Click += delegate (object sender, EventArgs e)
            {
                this.Close();
            };

            //初始化文本信息
            this.txtText.BorderStyle = BorderStyle.None;
            this.txtText.Visible = false;
            this.txtText.ForeColor = Color.Red;

            this.cbColor.ColorChangedEvent += cbColor_ColorChangedEvent;

           
        }

 
        private void FrmCapture_Load(object sender, EventArgs e)
        {
           
            InitToolBars();
            // The frozen screen image is taken before the hook is set, while this overlay is not
            // yet visible.
            sImgProcessBox.Bitmap = GetScreenAreaImage();
            mh.SetHook();
            mh.MHookEvent += new MouseHook.MHookEventHandler(this.mh_MHookEvent);
            // Setting IsChanged to false and then posting Enabled = false puts the form into hover
            // mode once Load has returned. Hover mode is the state the hook and the timer check.
            sImgProcessBox.IsChanged = false;
            this.BeginInvoke(new MethodInvoker(() =>
            {
                this.Enabled = false;
            }));

            timer.Interval = 500;
            timer.Enabled = true;

        }

     

        //截屏
        private void mh_MHookEvent(object sender, MHookEventArgs e)
        {
           
            // In hover mode, each hook event refreshes the box at the pointer. Hover mode ends on
            // any left or right press, which turns on the manual selection handlers.
            if (!this.Enabled)
            {
                sImgProcessBox.ManualRefresh(Control.MousePosition.X, Control.MousePosition.Y);
            }

            if (e.MButton == ButtonStatus.LeftDown || e.MButton == ButtonStatus.RightDown)
            {
                this.Enabled = true;
                sImgProcessBox.IsChanged = true;
            }
            // A right release with nothing selected closes the overlay. Otherwise it drops the
            // selection, the undo history and both working bitmaps, and goes back to hover mode.
            // The close is posted so it runs after the hook callback returns. It enables the form
            // first, because Mono ignores Close on a disabled form.
            if (e.MButton == ButtonStatus.RightUp)
            {
                
                if (!sImgProcessBox.IsDrawed)
                {

                    this.BeginInvoke(new System.Windows.Forms.MethodInvoker(
                        () => { this.Enabled = true; this.Close(); }
                    ));
                }
                this.Enabled = false;
                sImgProcessBox.ClearDraw();
                sImgProcessBox.CanReset = true;
                sImgProcessBox.IsChanged = false;
                foreach (Bitmap bmp in _listBitmap) bmp.Dispose();
                _listBitmap.Clear();
                if (_currentBitmap != null) _currentBitmap.Dispose();
                if (_currentLayerBitmap != null) _currentLayerBitmap.Dispose();
                _currentBitmap = null;
                _currentLayerBitmap = null;
                UncheckTools();
                panToolBar.Visible = false;
                panSizeColor.Visible = false;
            }
            // Runs again after the right-release branch, which has just disabled the form, so the
            // selection snaps back to the window under the pointer at once.
            if (!this.Enabled)
            {
                GetUnderneathRect();
            }

        }

        //工具栏单击事件
        private void ToolBar_Click(object sender, EventArgs e)
        {
            // The size and colour panel is shown only while the clicked tool button reports itself
            // active. Resetting the selection is blocked while it is shown, and otherwise allowed
            // only when no marks have been committed.
            panSizeColor.Visible = ((SymbolButton)sender).isActive;
            if (panSizeColor.Visible)
                sImgProcessBox.CanReset = false;
            else
                sImgProcessBox.CanReset = _listBitmap.Count == 0;

            PlaceToolBars();
        }

        //窗口重绘时重绘底图
        private void sImgProcessBox_Paint(object sender, PaintEventArgs e)
        {
            // Draws the latest committed snapshot first and the in-progress layer over it, both
            // placed at the selection's top-left corner, because both bitmaps use coordinates
            // relative to the selection.
            Graphics g = e.Graphics;
            if (_listBitmap.Count > 0)
                g.DrawImage(_listBitmap[_listBitmap.Count - 1], sImgProcessBox.SelectedRectangle.Location);
            if (_currentLayerBitmap != null)
                g.DrawImage(_currentLayerBitmap, sImgProcessBox.SelectedRectangle.Location);
        }



        private void sImgProcessBox_MouseDown(object sender, MouseEventArgs e)
        {
            // A cursor other than move or default means a resize handle is being dragged, so the
            // toolbar is hidden until the release places it again.
            if (sImgProcessBox.Cursor != Cursors.SizeAll && sImgProcessBox.Cursor != Cursors.Default)
            {
                panToolBar.Visible = false;
                
            }
            if (e.Button == MouseButtons.Left && sImgProcessBox.IsDrawed && IsAnyToolActive())
            {

                if (sImgProcessBox.SelectedRectangle.Contains(e.Location))
                {
                    // With the text tool, the press only opens the text box at the click point.
                    // The early return leaves pt unchanged and skips the clipped drag.
                    if (btnText.isActive)
                    {

                        txtText.Location = e.Location;
                        txtText.Visible = true;
                        txtText.Focus();
                        return;

                    }
                    else
                    {
                        isMouseDown = true;
                        // Clipping the pointer to the selection keeps a drag from drawing outside
                        // the layer bitmap.
                        Cursor.Clip = sImgProcessBox.SelectedRectangle;
                    }

                }


            }
            pt = e.Location;
        }

        private void sImgProcessBox_MouseMove(object sender, MouseEventArgs e)
        {
            endmousePoint = e.Location;

            // The cross cursor appears only over a finished selection with a tool chosen. Outside
            // the selection the default cursor is restored.
            if (sImgProcessBox.SelectedRectangle.Contains(e.Location) && IsAnyToolActive() && sImgProcessBox.IsDrawed)
            {
                this.Cursor = Cursors.Cross;

            }
            else if (!sImgProcessBox.SelectedRectangle.Contains(e.Location))
            {
                this.Cursor = Cursors.Default;
            }

            if (sImgProcessBox.IsMoving && panToolBar.Visible)
            {

                PlaceToolBars();
            }




            // Needs a drag that started inside the selection. The layer exists only after the
            // first valid release, so an earlier drag draws nothing.
            if (isMouseDown && _currentLayerBitmap != null)
            {
                using (Graphics g = Graphics.FromImage(_currentLayerBitmap))
                {
                    // Pen width follows the size buttons: 1, 3 or 5. btnLarge wins if both it and
                    // btnMiddle are active.
                    int size=1;
                    //判断所选的画笔的类型
                    if (btnMiddle.isActive) size = 3;
                    if (btnLarge.isActive) size = 5;

                    Pen pen = new Pen(cbColor.getcolor(), size);

                    //重绘临时显示的那层图
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    // The rectangle is normalised so any drag direction works. For example, pt
                    // (100,80) and e (60,120) give x 60, y 80 and a 40×40 rectangle. With the
                    // selection at (50,50), it is drawn at (10,30) in the layer.
                    if (btnRect.isActive)
                    {
                        int x = e.X - pt.X > 0 ? pt.X : e.X;
                        int y = e.Y - pt.Y > 0 ? pt.Y : e.Y;
                        g.Clear(Color.Transparent);
                        g.DrawRectangle(pen, x - sImgProcessBox.SelectedRectangle.Left, y - sImgProcessBox.SelectedRectangle.Top, Math.Abs(e.X - pt.X), Math.Abs(e.Y - pt.Y));
                        sImgProcessBox.Invalidate();
                    }
                    // The rectangle, ellipse and arrow clear the layer on each move and redraw
                    // from pt to the pointer, so only the latest shape stays until release.
                    if (btnEllipse.isActive)
                    {
                        g.Clear(Color.Transparent);
                        g.DrawEllipse(pen, pt.X - sImgProcessBox.SelectedRectangle.Left, pt.Y - sImgProcessBox.SelectedRectangle.Top, e.X - pt.X, e.Y - pt.Y);
                        sImgProcessBox.Invalidate();
                    }
                    if (btnArrow.isActive)
                    {
                        g.Clear(Color.Transparent);//清空那层图块
                        AdjustableArrowCap bigArrow = new AdjustableArrowCap(4, 4, true);//箭头的一些属性设置 
                        pen.CustomEndCap = bigArrow;
                        g.DrawLine(pen, pt - (Size)sImgProcessBox.SelectedRectangle.Location, endmousePoint - (Size)sImgProcessBox.SelectedRectangle.Location);
                        sImgProcessBox.Invalidate();
                    }
                    // The brush never clears the layer. It adds the segment from the last point
                    // and then moves pt up to the pointer, so the segments join into one stroke.
                    if (btnBrush.isActive)
                    {
                        pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        g.DrawLine(pen, pt - (Size)sImgProcessBox.SelectedRectangle.Location, e.Location - (Size)sImgProcessBox.SelectedRectangle.Location);
                        pt = e.Location;
                        sImgProcessBox.Invalidate();
                    }
                    pen.Dispose();
                }
            }


        }




        private void sImgProcessBox_MouseUp(object sender, MouseEventArgs e)
        {

            // A release without a usable selection returns to hover mode.
            if (!sImgProcessBox.IsDrawed) //不能截图
            {
                
                this.Enabled = false;
                sImgProcessBox.IsChanged = false;
            }
            else if (!panToolBar.Visible)
            {
                // The first release on a valid selection shows the toolbar and crops the working
                // bitmap from the selection. It also makes a blank layer of the same size.
                PlaceToolBars();
                panToolBar.Visible = true;
                if (_currentBitmap != null) _currentBitmap.Dispose();
                if (_currentLayerBitmap != null) _currentLayerBitmap.Dispose();
                _currentBitmap = sImgProcessBox.GetResultBitmap();
                _currentLayerBitmap = new Bitmap(_currentBitmap.Width, _currentBitmap.Height);
            }
            // 当拖动截图区域的时候截图
            if (sImgProcessBox.Cursor == Cursors.SizeAll)
            {
                // A move that changed the selection's position crops the working bitmap again from
                // the new area.
                if (pt != e.Location)
                {

                    if (_currentBitmap != null) _currentBitmap.Dispose();
                    _currentBitmap = sImgProcessBox.GetResultBitmap();

                }
            }
            if (isMouseDown)
            {

                Cursor.Clip = Rectangle.Empty;
                isMouseDown = false;

                // A click that didn't move commits nothing, except with the brush.
                if (e.Location == pt && !btnBrush.isActive)
                {//鼠标当前位置与按下时的位置相同
                    return;
                }

                SaveCurrentBitmap();



            }

        }




        private void txtText_TextChanged(object sender, EventArgs e)
        {
            // The box grows to fit its text. Empty text measures as an empty size, so a
            // 50-pixel-wide box one line high is used so the caret stays visible.
            Size size = TextRenderer.MeasureText(txtText.Text, txtText.Font);
            txtText.Size = size.IsEmpty ? new Size(50, txtText.Font.Height) : size;
        }

        private void txtText_Validating(object sender, CancelEventArgs e)
        {
            // Leaving the box hides it. Text that is only whitespace is thrown away, and other
            // text is drawn onto the working bitmap at the box's position relative to the
            // selection and then committed as one undo step.
            txtText.Visible = false;
            if (string.IsNullOrEmpty(txtText.Text.Trim()))
            {
                txtText.Text = "";
                return;
            }
            using (Graphics g = Graphics.FromImage(_currentBitmap))
            {



                SolidBrush sb = new SolidBrush(cbColor.getcolor());
                g.DrawString(txtText.Text, txtText.Font, sb, txtText.Left - sImgProcessBox.SelectedRectangle.Left, txtText.Top - sImgProcessBox.SelectedRectangle.Top);
                sb.Dispose();

                txtText.Text = "";
                SaveCurrentBitmap();
                sImgProcessBox.Invalidate();
            }
        }


        private void txtText_Resize(object sender, EventArgs e)
        {
            // The font size follows the size buttons: 10, 12 or 14, with btnLarge taking
            // precedence. The early return skips creating a new Font when the size already
            // matches.
            int fontSize = 10;
            if (btnMiddle.isActive) fontSize = 12;
            if (btnLarge.isActive) fontSize = 14;

            if (txtText.Font.Size == fontSize) return;
            txtText.Font = new Font(this.Font.FontFamily, fontSize);
        }


        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Undo. The in-progress layer is always cleared first. If there are snapshots, the
            // last one is removed and the working bitmap is rebuilt from the new last one, or
            // cropped again from the selection when none remain.
            using (Graphics g = Graphics.FromImage(_currentLayerBitmap))
            {
                g.Clear(Color.Transparent);
            }


            if (_listBitmap.Count > 0)
            {
                _listBitmap.RemoveAt(_listBitmap.Count - 1);
                if (_listBitmap.Count > 0)
                {
                    _currentBitmap = _listBitmap[_listBitmap.Count - 1].Clone(new Rectangle(0, 0, _currentBitmap.Width, _currentBitmap.Height), _currentBitmap.PixelFormat);
                }
                else
                {
                    _currentBitmap = sImgProcessBox.GetResultBitmap();
                }
                sImgProcessBox.Invalidate();

                // Resetting the selection is allowed again only when the history is empty and no
                // tool is chosen.
                sImgProcessBox.CanReset = _listBitmap.Count == 0 && !IsAnyToolActive();
            }

            else
            {
                // With nothing to undo, Cancel drops the selection and returns to hover mode with
                // both toolbars hidden.
                this.Enabled = false;
                sImgProcessBox.ClearDraw();
                sImgProcessBox.IsChanged = false;
                panToolBar.Visible = false;
                panSizeColor.Visible = false;
            }

        }


        private void btnSave_Click(object sender, EventArgs e)
        {
            // The suggested name is "img_" plus the local timestamp. FilterIndex is 1-based, so 1
            // is BMP and 2 is JPG, and either save closes the form.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "位图(*.BMP)|*.BMP|JPG(*.jpg)|*.jpg";
            dialog.FilterIndex = 1;

            dialog.FileName = "img_" + GetTimeStamp();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                switch (dialog.FilterIndex)
                {
                    case 1:
                        // BMP output is copied to 24 bits per pixel first, so no alpha channel is
                        // written. JPG saves the bitmap as it is. The copy is drawn, because
                        // Mono's Clone keeps the source's pixel format.
                        Bitmap imgCopy = new Bitmap(_currentBitmap.Width, _currentBitmap.Height, PixelFormat.Format24bppRgb);
                        using (Graphics g = Graphics.FromImage(imgCopy))
                            g.DrawImage(_currentBitmap, 0, 0, _currentBitmap.Width, _currentBitmap.Height);
                        imgCopy.Save(dialog.FileName, ImageFormat.Bmp);
                        imgCopy.Dispose();
                        this.Close();
                        break;

                    case 2:
                        {
                            _currentBitmap.Save(dialog.FileName, ImageFormat.Jpeg);
                            this.Close();
                        }
                        break;

                }
            }

        }
        /// <summary>
        /// Finishes with the working bitmap, which holds every committed mark but not an
        /// uncommitted layer.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // The result goes through the clipboard, and the rich text box, when given, pastes it
            // from there. It gets a copy, because Mono's clipboard keeps the image itself, which
            // closing disposes.
            Clipboard.SetImage(new Bitmap(_currentBitmap));
            if (_rtfText != null) _rtfText.Paste();
            this.Close();

        }

        private void sImgProcessBox_DoubleClick(object sender, EventArgs e)
        {

            // Double-clicking does the same as OK: it copies the result to the clipboard, pastes
            // it into the rich text box when there is one, and closes.
            Clipboard.SetImage(new Bitmap(_currentBitmap));

            if (_rtfText != null) _rtfText.Paste();

            this.Close();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Refreshes the box every 500 ms while in hover mode, so the view stays current even
            // when no hook event arrives.
            if (!this.Enabled)
            {
                sImgProcessBox.ManualRefresh(Control.MousePosition.X, Control.MousePosition.Y);
            }

        }


        //-----------------------------------逻辑处理类----------------------------------//

        private void GetUnderneathRect()
        {
            // 获取当前鼠标指针的坐标
            NativeMethods.Point pt = new NativeMethods.Point();
            // Starts from the desktop at the pointer's screen position and steps down through
            // child windows to the deepest one under the pointer.
            pt.x = Control.MousePosition.X;
            pt.y = Control.MousePosition.Y;
            // 获取当前鼠标指针所在点的窗口句柄
            IntPtr WindowUnderCursor = NativeMethods.ChildWindowFromPointEx(
                NativeMethods.GetDesktopWindow(),
                pt,
                3);
            if (WindowUnderCursor != IntPtr.Zero)
            {
                // 如果窗口句柄有效则循环取得当前鼠标指针所在控件的句柄
                IntPtr ctrlWindow = WindowUnderCursor;
                while (true)
                {
                    // ScreenToClient overwrites pt, so pt is reset to screen coordinates before
                    // each deeper step. Without that, the next conversion would start from client
                    // coordinates.
                    NativeMethods.ScreenToClient(ctrlWindow, ref pt);
                    ctrlWindow = NativeMethods.ChildWindowFromPointEx(ctrlWindow, pt, 0);
                    // The loop ends when there is no child at the point, or when the window
                    // returns itself, which means there is no deeper child.
                    if (ctrlWindow == IntPtr.Zero || ctrlWindow == WindowUnderCursor)
                    {
                        break;
                    }
                    WindowUnderCursor = ctrlWindow;
                    pt.x = Control.MousePosition.X;
                    pt.y = Control.MousePosition.Y;
                }

                RECT rct = new RECT();
                // 获取控件窗口的坐标
                NativeMethods.GetWindowRect(WindowUnderCursor, ref rct);

                // GetWindowRect gives screen coordinates, and these equal form coordinates because
                // the form sits at the origin and fills the primary screen.
                sImgProcessBox.SetSelectRect(new Rectangle(rct.Left, rct.Top, rct.Right - rct.Left, rct.Bottom - rct.Top));
            }
        }
        //获取屏幕截图
        private Bitmap GetScreenAreaImage()
        {
            // The bitmap covers only the primary screen, matching the form's size.
            var bmp = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            // When cursor capture is on, the current cursor is drawn through a Graphics for the
            // whole screen at the pointer minus its hotspot. This happens before the copy below,
            // so the cursor image is part of what that copy reads.
            if (_isCaptureCursor)
            {
                NativeMethods.PCURSORINFO ci = default(NativeMethods.PCURSORINFO);
                using (Graphics cg = Graphics.FromHwnd(IntPtr.Zero))
                {
                    ci.cbSize = Marshal.SizeOf(typeof(NativeMethods.PCURSORINFO));
                    NativeMethods.GetCursorInfo(out ci);
                    if (ci.hCursor != IntPtr.Zero)
                    {
                        Cursor cur = new Cursor(ci.hCursor);
                        cg.CopyFromScreen(
                            0, 0,
                            0, 0,
                            bmp.Size);
                        cur.Draw(cg, new Rectangle(Control.MousePosition - (Size)cur.HotSpot, cur.Size));
                    }
                }

            }
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(
                    0, 0,
                    0, 0,
                    bmp.Size);
            }
            return bmp;
        }

        //div工具栏显示位置控制
        private void PlaceToolBars()
        {
            // Puts the toolbar 5 px below the selection, aligned with its left edge, and moves it
            // when it would run off the form. For example, on a 768-high form with a 27-high
            // toolbar and no colour panel, a selection with bottom 700 gives y 705. A bottom of
            // 750 gives 755, and 755+27 ≥ 768, so the toolbar goes above at top − 27 − 10 − font
            // height.
            int xPt = sImgProcessBox.SelectedRectangle.Left;
            int yPt = sImgProcessBox.SelectedRectangle.Bottom + 5;
            int panelHeight = panSizeColor.Visible ? panSizeColor.Height + 2 : 0;
            if (yPt + panToolBar.Height + panelHeight >= this.Height)
            {
                yPt = sImgProcessBox.SelectedRectangle.Top - panToolBar.Height - 10 - sImgProcessBox.Font.Height;
            }
            // If that places it at or above the top edge, the toolbar goes inside the selection
            // instead. It sits 5 px below the top when there is room above for a line of text, or
            // else lower by the font height.
            if (yPt - panelHeight <= 0)
            {
                if (sImgProcessBox.SelectedRectangle.Top - 5 - sImgProcessBox.Font.Height >= 0)
                {
                    yPt = sImgProcessBox.SelectedRectangle.Top + 5;
                }
                else
                {
                    yPt = sImgProcessBox.SelectedRectangle.Top + 10 + sImgProcessBox.Font.Height;
                }

            }
            // A toolbar that would cross the right edge is shifted to end 5 px inside the form.
            if (xPt + panToolBar.Width >= this.Width)
            {
                xPt = this.Width - panToolBar.Width - 5;
            }
            panToolBar.Left = xPt;
            panSizeColor.Left = xPt;

            panToolBar.Top = yPt;
            // When the toolbar is above the selection, the colour panel is stacked above the
            // toolbar. Otherwise the panel goes 2 px below it.
            panSizeColor.Top = sImgProcessBox.SelectedRectangle.Top > yPt ? yPt - panelHeight : panToolBar.Bottom + 2;
        }

        private bool IsAnyToolActive()
        {
            // The text tool counts as a tool here, so MouseDown, MouseMove and undo all treat it
            // like the drawing tools.
            return btnRect.isActive || btnEllipse.isActive || btnArrow.isActive || btnBrush.isActive || btnText.isActive;
        }

        //将当前选择的层改为未选择
        private void UncheckTools()
        {
            // Only the five drawing and text tools are cleared. The size buttons keep their state.
            btnRect.isActive = btnEllipse.isActive = btnArrow.isActive = btnBrush.isActive = btnText.isActive = false;
        }

        //保存当前的图片
        private void SaveCurrentBitmap()
        {
            // Merges the layer into the working bitmap and pushes a full copy onto the undo stack.
            // The layer is not cleared here, and the shape tools clear it on their next move.
            if (this.IsDisposed)
                return;
            using (Graphics g = Graphics.FromImage(_currentBitmap))
            {
                g.DrawImage(_currentLayerBitmap, 0, 0);
            }
            _listBitmap.Add(_currentBitmap.Clone(new Rectangle(0, 0, _currentBitmap.Width, _currentBitmap.Height), _currentBitmap.PixelFormat));
        }

        private string GetTimeStamp()
        {
            DateTime now = DateTime.Now;
            // Builds the name from the current culture's short date and long time, with every "/"
            // and ":" removed so they can't break the file name. Other separators a culture uses
            // are kept.
            return now.Date.ToShortDateString().Replace("/", "") + "_" + now.ToLongTimeString().Replace(":", "");
        }

        private void cbColor_ColorChangedEvent(object sender, ColorChangedEventArgs e)
        {
            // Only the text box's preview colour follows the picker. Drawn text and shapes read
            // cbColor.getcolor() at the moment they are drawn.
            txtText.ForeColor = e.Color;
        }
    }

}
