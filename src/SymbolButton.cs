/*
 * Paints one of three looks: active gets a LightSteelBlue fill, hover an AliceBlue fill, both with
 * a SteelBlue border, and an idle button only a Silver border when isShowBorder is set. With text,
 * the image sits 2 pixels from the left and the text is centred in the width left over; without
 * text the image is centred.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinControl
{
    // A flat toolbar button: its image, and its text beside it where it has one. A selectable one
    // toggles isActive when clicked, and clears the other selectable buttons of its parent.
    public class SymbolButton : Control
    {
        private Image _image;
        private bool _isActive;
        private bool _isHover;

        public SymbolButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; Invalidate(); }
        }

        public bool isActive
        {
            get { return _isActive; }
            set { _isActive = value; Invalidate(); }
        }

        public bool isSelectable { get; set; }

        public bool isShowBorder { get; set; }

        protected override void OnClick(EventArgs e)
        {
            if (isSelectable)
            {
                // Read before the loop, which clears this button too, since it is one of its
                // parent's controls; clicking the active one therefore turns it off.
                bool active = !isActive;
                if (Parent != null)
                {
                    foreach (Control control in Parent.Controls)
                    {
                        SymbolButton button = control as SymbolButton;
                        if (button != null && button.isSelectable) button.isActive = false;
                    }
                }
                isActive = active;
            }
            base.OnClick(e);
        }

        // Each of two quick clicks is a click, as on a button: undo takes one step for each.
        protected override void OnDoubleClick(EventArgs e)
        {
            // OnClick runs directly, so a selectable button toggles again on the double click and
            // ends a quick pair of clicks where it started.
            OnClick(e);
            base.OnDoubleClick(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _isHover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isHover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // One pixel less than the size, so DrawRectangle's right and bottom lines stay inside
            // the control.
            Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            if (isActive || _isHover)
            {
                using (SolidBrush brush = new SolidBrush(isActive ? Color.LightSteelBlue : Color.AliceBlue))
                    g.FillRectangle(brush, bounds);
            }
            if (isActive || _isHover || isShowBorder)
                g.DrawRectangle(isActive || _isHover ? Pens.SteelBlue : Pens.Silver, bounds);
            int x = 0;
            if (_image != null)
            {
                // A 24-wide button with a 16-wide image and no text draws it at x = 4.
                x = Text.Length > 0 ? 2 : (Width - _image.Width) / 2;
                g.DrawImage(_image, x, (Height - _image.Height) / 2, _image.Width, _image.Height);
                x += _image.Width;
            }
            if (Text.Length > 0)
            {
                // x is the image's right edge, or 0 without an image.
                Rectangle text = new Rectangle(x, 0, Width - x, Height);
                TextRenderer.DrawText(g, Text, Font, text, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            base.OnPaint(e);
        }
    }
}
