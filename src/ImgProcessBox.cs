/*
 * A press records the pointer, the current selection and what it hit. Each later move rebuilds the
 * selection from that record, so a drag is measured from the press rather than summed step by
 * step. Depending on the press, a left drag spans a new rectangle, moves the whole selection, or
 * moves the edges one handle owns; release turns a drawn span into IsDrawed. Painting lays the
 * bitmap unscaled at the origin, shades all outside the selection, then adds its border, handles,
 * size text and a magnifier. With that layout, GetResultBitmap can crop the bitmap with the
 * selection's client coordinates as they are.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CCWin.SkinControl
{
    // Shows the screenshot and the selected area of it. The mouse makes the selection while
    // IsChanged, and moves or resizes it by its handles while CanReset. Its own state is updated
    // before its mouse events are raised, and its Paint event draws on top of the selection.
    public class ImgProcessBox : Control
    {
        /// <summary>
        /// Handles are 5 by 5 and centred on their point; HitTest grows each by 2 on every side, so
        /// a 9 by 9 area grabs it.
        /// </summary>
        private const int HandleSize = 5;
        // What the mouse is over: a handle (0 to 7, clockwise from the top-left corner), the
        // inside of the selection (Inside), or neither (None).
        private const int None = -1;
        private const int Inside = 8;
        /// <summary>
        /// Indexed by the hit value: 0 to 7 for handles, 8 (Inside) for moving; None is handled in
        /// CursorAt and never reaches this table.
        /// </summary>
        private static readonly Cursor[] HandleCursors =
        {
            Cursors.SizeNWSE, Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE,
            Cursors.SizeNWSE, Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE, Cursors.SizeAll
        };

        private Bitmap _bitmap;
        private Rectangle _selectedRectangle;
        /// <summary>
        /// Starts outside every client rectangle, so no magnifier is painted before the first
        /// pointer position arrives.
        /// </summary>
        private Point _pointer = new Point(-1, -1);
        private Point _pressPoint;
        private Rectangle _pressRectangle;
        private int _pressHit = None;
        /// <summary>
        /// True only for a press made while IsChanged and before a selection is drawn; only then
        /// does a drag span a new rectangle.
        /// </summary>
        private bool _isDrawing;
        private bool _isShowInfo = true;
        private Color _dotColor = Color.Yellow;
        private Color _lineColor = Color.Cyan;
        private Size _magnifySize = new Size(15, 15);
        private int _magnifyTimes = 7;

        public ImgProcessBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Bitmap Bitmap
        {
            get { return _bitmap; }
            set { _bitmap = value; Invalidate(); }
        }

        public Rectangle SelectedRectangle
        {
            get { return _selectedRectangle; }
        }

        /// <summary>
        /// Set on a left release that ended a drawing drag with non-zero width and height;
        /// ClearDraw resets it.
        /// </summary>
        public bool IsDrawed { get; private set; }

        public bool IsMoving { get; private set; }

        public bool IsChanged { get; set; }

        public bool CanReset { get; set; }

        public bool IsShowInfo
        {
            get { return _isShowInfo; }
            set { _isShowInfo = value; Invalidate(); }
        }

        public Color DotColor
        {
            get { return _dotColor; }
            set { _dotColor = value; Invalidate(); }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set { _lineColor = value; Invalidate(); }
        }

        public Size MagnifySize
        {
            get { return _magnifySize; }
            set { _magnifySize = value; Invalidate(); }
        }

        public int MagnifyTimes
        {
            get { return _magnifyTimes; }
            set { _magnifyTimes = value; Invalidate(); }
        }

        public Bitmap GetResultBitmap()
        {
            return _bitmap.Clone(_selectedRectangle, _bitmap.PixelFormat);
        }

        public void ClearDraw()
        {
            _selectedRectangle = Rectangle.Empty;
            IsDrawed = false;
            Invalidate();
        }

        /// <summary>
        /// Clips to the client area and leaves IsDrawed as it was; on an 800 by 600 box, (-10, -10,
        /// 50, 50) becomes (0, 0, 40, 40).
        /// </summary>
        public void SetSelectRect(Rectangle rect)
        {
            _selectedRectangle = Rectangle.Intersect(rect, ClientRectangle);
            Invalidate();
        }

        // Screen coordinates: while the form is disabled the box gets no mouse events.
        public void ManualRefresh(int x, int y)
        {
            _pointer = PointToClient(new Point(x, y));
            Invalidate();
        }

        public void ReleaseResources()
        {
            if (_bitmap != null) _bitmap.Dispose();
            _bitmap = null;
        }

        private Rectangle HandleBounds(int i)
        {
            Rectangle r = _selectedRectangle;
            // Handle x is the left edge for 0, 6, 7, the middle for 1, 5, the right pixel for 2,
            // 3, 4; y is the top for 0 to 2, the middle for 3, 7, the bottom pixel for 4 to 6. For
            // (10, 20, 100, 50), handle 3 sits at (109, 45), bounds (107, 43, 5, 5).
            int x = i == 0 || i == 6 || i == 7 ? r.Left : i == 1 || i == 5 ? r.Left + r.Width / 2 : r.Right - 1;
            int y = i <= 2 ? r.Top : i == 3 || i == 7 ? r.Top + r.Height / 2 : r.Bottom - 1;
            return new Rectangle(x - HandleSize / 2, y - HandleSize / 2, HandleSize, HandleSize);
        }

        private int HitTest(Point p)
        {
            // Without a finished selection, or while CanReset is off, every press counts as None
            // and can at most start drawing.
            if (!IsDrawed || !CanReset) return None;
            // Handles are tested before the inside, so where a small selection puts them over its
            // interior the handle wins.
            for (int i = 0; i < 8; i++)
            {
                Rectangle handle = HandleBounds(i);
                handle.Inflate(2, 2);
                if (handle.Contains(p)) return i;
            }
            return _selectedRectangle.Contains(p) ? Inside : None;
        }

        private static Cursor CursorAt(int hit)
        {
            return hit == None ? Cursors.Default : HandleCursors[hit];
        }

        // The rectangle between two corners, in either order.
        private static Rectangle Span(int x1, int y1, int x2, int y2)
        {
            return Rectangle.FromLTRB(Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Takes the focus first, so a text box being edited over the box is validated.
            Focus();
            _pointer = e.Location;
            if (e.Button == MouseButtons.Left)
            {
                _pressPoint = e.Location;
                _pressRectangle = _selectedRectangle;
                _pressHit = HitTest(e.Location);
                _isDrawing = IsChanged && !IsDrawed;
                Cursor = CursorAt(_pressHit);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            _pointer = e.Location;
            // Clamped to 0 to Width and 0 to Height, so dragging past an edge stops the selection
            // at that edge.
            Point p = new Point(Math.Max(0, Math.Min(e.X, Width)), Math.Max(0, Math.Min(e.Y, Height)));
            int dx = p.X - _pressPoint.X, dy = p.Y - _pressPoint.Y;
            // Without the left button only the cursor follows the hit; the selection is unchanged,
            // yet the repaint below still moves the magnifier.
            if (e.Button != MouseButtons.Left)
            {
                Cursor = CursorAt(HitTest(e.Location));
            }
            else if (_isDrawing && p != _pressPoint)
            {
                // Span orders the corners, so dragging up or left from the press works the same as
                // down or right.
                _selectedRectangle = Span(p.X, p.Y, _pressPoint.X, _pressPoint.Y);
            }
            else if (_pressHit == Inside)
            {
                IsMoving = true;
                Rectangle r = _pressRectangle;
                // Keeps the moved selection inside the box: with Width 800 and a 200-wide
                // selection, X + dx = 700 is clamped to 600.
                r.X = Math.Max(0, Math.Min(r.X + dx, Width - r.Width));
                r.Y = Math.Max(0, Math.Min(r.Y + dy, Height - r.Height));
                _selectedRectangle = r;
            }
            else if (_pressHit != None)
            {
                IsMoving = true;
                int i = _pressHit, left = _pressRectangle.Left, top = _pressRectangle.Top;
                int right = _pressRectangle.Right, bottom = _pressRectangle.Bottom;
                // Each handle moves only its own edges, and Span then reorders them: pulling
                // handle 0 of (100, 100, 200, 150) right by 250 gives left 300, right 350, so the
                // selection flips instead of getting a negative width.
                if (i == 0 || i == 6 || i == 7) left += dx;
                if (i >= 2 && i <= 4) right += dx;
                if (i <= 2) top += dy;
                if (i >= 4 && i <= 6) bottom += dy;
                _selectedRectangle = Span(left, top, right, bottom);
            }
            Invalidate();
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A click without a drag keeps the rectangle that SetSelectRect placed.
                if (_isDrawing) IsDrawed = _selectedRectangle.Width > 0 && _selectedRectangle.Height > 0;
                _isDrawing = false;
                _pressHit = None;
                IsMoving = false;
                Invalidate();
            }
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = _selectedRectangle;
            if (_bitmap != null) g.DrawImage(_bitmap, 0, 0, _bitmap.Width, _bitmap.Height);
            using (Region outside = new Region(ClientRectangle))
            using (SolidBrush shade = new SolidBrush(Color.FromArgb(120, Color.Black)))
            {
                // With an empty selection nothing is excluded and the whole box is shaded.
                outside.Exclude(r);
                g.FillRegion(shade, outside);
            }
            if (r.Width > 0 && r.Height > 0)
            {
                using (Pen line = new Pen(_lineColor))
                    g.DrawRectangle(line, r.X, r.Y, r.Width - 1, r.Height - 1);
                if (IsDrawed)
                {
                    using (SolidBrush dot = new SolidBrush(_dotColor))
                        for (int i = 0; i < 8; i++) g.FillRectangle(dot, HandleBounds(i));
                }
                if (_isShowInfo) DrawInfo(g, r);
            }
            // The magnifier shows while a selection is being chosen, moved or resized, and only
            // with the pointer inside the box.
            if (_isShowInfo && _bitmap != null && (!IsDrawed || IsMoving) && ClientRectangle.Contains(_pointer))
                DrawMagnifier(g);
            base.OnPaint(e);
        }

        // The selection's position and size, one line just above it (inside it at the top edge).
        private void DrawInfo(Graphics g, Rectangle r)
        {
            string info = string.Format("{0}, {1}  {2} x {3}", r.X, r.Y, r.Width, r.Height);
            Size size = TextRenderer.MeasureText(info, Font);
            // Above the selection when it fits, else just inside its top edge; a selection at Top
            // 5 with 15-pixel text puts it at y = 7.
            int y = r.Top - size.Height - 2 >= 0 ? r.Top - size.Height - 2 : r.Top + 2;
            Rectangle box = new Rectangle(r.Left, y, size.Width, size.Height);
            using (SolidBrush back = new SolidBrush(Color.FromArgb(200, Color.Black)))
                g.FillRectangle(back, box);
            TextRenderer.DrawText(g, info, Font, box.Location, ForeColor);
        }

        // MagnifySize pixels around the pointer, MagnifyTimes larger, beside the pointer.
        private void DrawMagnifier(Graphics g)
        {
            // With the defaults, 15 by 15 source pixels become a 105 by 105 view.
            Size size = new Size(_magnifySize.Width * _magnifyTimes, _magnifySize.Height * _magnifyTimes);
            // Centred on the pointer: at (200, 100) the source is (193, 93, 15, 15).
            Rectangle source = new Rectangle(_pointer.X - _magnifySize.Width / 2, _pointer.Y - _magnifySize.Height / 2,
                _magnifySize.Width, _magnifySize.Height);
            Point at = new Point(_pointer.X + 20, _pointer.Y + 20);
            // Placed 20 pixels below and right of the pointer, or mirrored to the other side when
            // it would overflow: at x = 750 on an 800-wide box, 770 + 105 > 800, so the view
            // starts at 625.
            if (at.X + size.Width > Width) at.X = _pointer.X - 20 - size.Width;
            if (at.Y + size.Height > Height) at.Y = _pointer.Y - 20 - size.Height;
            Rectangle view = new Rectangle(at, size);
            // Nearest neighbour with a half-pixel offset draws each source pixel as a sharp square
            // block aligned to the view.
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.FillRectangle(Brushes.Black, view);
            g.DrawImage(_bitmap, view, source, GraphicsUnit.Pixel);
            g.PixelOffsetMode = PixelOffsetMode.Default;
            // A pen MagnifyTimes wide makes each crosshair arm cover one magnified source pixel.
            using (Pen cross = new Pen(Color.FromArgb(150, _lineColor), _magnifyTimes))
            {
                g.DrawLine(cross, view.Left, view.Top + size.Height / 2, view.Right, view.Top + size.Height / 2);
                g.DrawLine(cross, view.Left + size.Width / 2, view.Top, view.Left + size.Width / 2, view.Bottom);
            }
            using (Pen line = new Pen(_lineColor))
                g.DrawRectangle(line, view.X, view.Y, view.Width - 1, view.Height - 1);
        }
    }
}
