/*
 * Keeps one current colour, red at first, and paints it as a large square on the left with sixteen
 * fixed colours in two rows of eight beside it. A press of any mouse button inside a cell makes
 * that cell's colour current, repaints, and raises ColorChangedEvent with the new colour; getcolor
 * reads it back. Painting and hit testing both take each cell's place from CellBounds, so what is
 * drawn is what is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinControl
{
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    // The colour palette beside the size buttons: the chosen colour on the left, the colours to
    // choose from in two rows on the right.
    public class FontComboBox : Control
    {
        /// <summary>
        /// Pitch of one cell; each cell is drawn two pixels smaller, which leaves the gap between
        /// cells.
        /// </summary>
        private const int Cell = 14;
        private const int Columns = 8;
        private static readonly Color[] Colors =
        {
            Color.Black, Color.Gray, Color.Maroon, Color.Olive, Color.Green, Color.Navy, Color.Purple, Color.Teal,
            Color.White, Color.Silver, Color.Red, Color.Yellow, Color.Lime, Color.Blue, Color.Fuchsia, Color.Cyan
        };

        private Color _color = Color.Red;

        public event EventHandler<ColorChangedEventArgs> ColorChangedEvent;

        public FontComboBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        public Color getcolor()
        {
            return _color;
        }

        // The palette's cell i; the chosen colour fills a square of two rows on the left.
        private Rectangle CellBounds(int i)
        {
            // The chosen square spans x = 4 to 30, so cells start at 36. For example, i = 10 is
            // column 2, row 1, giving (64, top + 14, 12, 12).
            int left = 2 * Cell + 8;
            // Centres the two rows; a Height of 32 gives top = 2.
            int top = (Height - 2 * Cell) / 2;
            return new Rectangle(left + (i % Columns) * Cell, top + (i / Columns) * Cell, Cell - 2, Cell - 2);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            for (int i = 0; i < Colors.Length; i++)
            {
                if (CellBounds(i).Contains(e.Location))
                {
                    _color = Colors[i];
                    Invalidate();
                    if (ColorChangedEvent != null) ColorChangedEvent(this, new ColorChangedEventArgs(_color));
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle chosen = new Rectangle(4, (Height - 2 * Cell) / 2, 2 * Cell - 2, 2 * Cell - 2);
            using (SolidBrush brush = new SolidBrush(_color))
                g.FillRectangle(brush, chosen);
            g.DrawRectangle(Pens.Gray, chosen);
            for (int i = 0; i < Colors.Length; i++)
            {
                using (SolidBrush brush = new SolidBrush(Colors[i]))
                    g.FillRectangle(brush, CellBounds(i));
                g.DrawRectangle(Pens.Gray, CellBounds(i));
            }
            base.OnPaint(e);
        }
    }
}
