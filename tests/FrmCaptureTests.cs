/*
 * Drives a screen-capture overlay through a Capture fixture, sending pointer input as Xdo command
 * strings and polling with WaitFor until the box's selection state changes. Each test opens its
 * own Capture in a using block. The tests cover hover snapping, press, drag and click selection,
 * right-click cancel and close, and moving and resizing the selection, which is checked against
 * the cropped _currentBitmap read through Get.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace CCWin.Tests
{
    public class FrmCaptureTests
    {
        /// <summary>
        /// Spans (100,100) to (300,250), so a drag that selects it ends at its bottom-right corner.
        /// </summary>
        private static readonly Rectangle Region = new Rectangle(100, 100, 200, 150);

        [Fact]
        public void OpensOverTheWholeScreenWithItsGrab()
        {
            using (Capture c = new Capture())
            {
                Assert.Equal(Screen.PrimaryScreen.Bounds, Capture.Ui(() => c.Form.Bounds));
                Assert.Equal(Screen.PrimaryScreen.Bounds.Size, Capture.Ui(() => c.Box.Bitmap.Size));
            }
        }

        [Fact]
        public void HoverSnapsTheSelectionToTheWindowUnderThePointer()
        {
            using (Capture c = new Capture())
            {
                Capture.Xdo("mousemove 300 200");
                // The overlay is the top window under the pointer, and the box its deepest child.
                Capture.WaitFor(() => c.Box.SelectedRectangle == c.Box.RectangleToScreen(c.Box.ClientRectangle));
            }
        }

        [Fact]
        public void APressEnablesTheFormBeforeItReachesTheBoxAndADragSelects()
        {
            using (Capture c = new Capture())
            {
                List<bool> enabledAtPress = new List<bool>();
                // The handler records Form.Enabled on every box MouseDown, so the list holding
                // exactly one true shows a single press arrived with the form already enabled.
                Capture.Ui(() => { c.Box.MouseDown += delegate { enabledAtPress.Add(c.Form.Enabled); }; return 0; });
                c.Select(Region);
                Assert.Equal(new[] { true }, enabledAtPress);
                Assert.Equal(Region, c.Box.SelectedRectangle);
                Assert.Equal(Region.Size, Capture.Ui(() => c.Get<Bitmap>("_currentBitmap").Size));
            }
        }

        [Fact]
        public void AClickSelectsThePlacedRectangle()
        {
            using (Capture c = new Capture())
            {
                Capture.Xdo("mousemove 300 200");
                Capture.WaitFor(() => !c.Box.SelectedRectangle.IsEmpty);
                Rectangle placed = Capture.Ui(() => c.Box.SelectedRectangle);
                Capture.Xdo("click 1");
                Capture.WaitFor(() => c.Box.IsDrawed);
                Assert.Equal(placed, c.Box.SelectedRectangle);
            }
        }

        [Fact]
        public void AReleaseWithNoSelectionGoesBackToHover()
        {
            using (Capture c = new Capture())
            {
                // A vertical drag has zero width and so leaves no selection.
                c.Drag(100, 100, 100, 300);
                Capture.WaitFor(() => !c.Form.Enabled);
                Assert.False(Capture.Ui(() => c.Box.IsDrawed));
            }
        }

        [Fact]
        public void ARightClickDropsTheSelectionThenCloses()
        {
            using (Capture c = new Capture())
            {
                c.Select(Region);
                Capture.Xdo("click 3");
                // The first right-click only clears the selection and disables the form; the
                // second one disposes it.
                Capture.WaitFor(() => !c.Form.Enabled && !c.Box.IsDrawed);
                Assert.False(Capture.Ui(() => c.Form.IsDisposed));
                Capture.Xdo("click 3");
                Capture.WaitFor(() => c.Form.IsDisposed);
            }
        }

        // Pixel (x, y) of the pattern that replaces the grab, so that places can be told apart.
        private static Color Pattern(int x, int y)
        {
            // Taking each component modulo 256 keeps it within 0–255, for example (150,125) gives
            // (150,125,19).
            return Color.FromArgb(255, x % 256, y % 256, (x + y) % 256);
        }

        private static void UsePattern(Capture c)
        {
            Capture.Ui(() =>
            {
                // Sized to the box so that box pixel (x,y) shows Pattern(x,y), which lets a crop's
                // first pixel reveal where the crop starts.
                Bitmap bitmap = new Bitmap(c.Box.Width, c.Box.Height);
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        bitmap.SetPixel(x, y, Pattern(x, y));
                c.Box.Bitmap = bitmap;
                return 0;
            });
        }

        [Fact]
        public void TheSelectionMovesAndResizesInsideTheScreen()
        {
            using (Capture c = new Capture())
            {
                UsePattern(c);
                c.Select(Region);
                // Starts inside the selection and moves by (50,25), so the location goes from
                // (100,100) to (150,125) while the size stays 200x150.
                c.Drag(200, 175, 250, 200);
                Capture.WaitFor(() => c.Box.SelectedRectangle.Location == new Point(150, 125));
                Assert.Equal(Pattern(150, 125), Capture.Ui(() => c.Get<Bitmap>("_currentBitmap").GetPixel(0, 0)));
                // (349,274) is the moved selection's bottom-right pixel, 150+200-1 by 125+150-1,
                // and dragging it by (50,30) gives 250x180.
                c.Drag(349, 274, 399, 304);
                Capture.WaitFor(() => c.Box.SelectedRectangle == new Rectangle(150, 125, 250, 180));
                Assert.Equal(new Size(250, 180), Capture.Ui(() => c.Get<Bitmap>("_currentBitmap").Size));
                // A move past the screen's edge stops at it.
                c.Drag(275, 215, 1023, 215);
                // The drag of 748 pixels would put the left edge at 898. On the 1024-pixel-wide
                // screen this test expects, it stops at 1024-250=774.
                Capture.WaitFor(() => c.Box.SelectedRectangle == new Rectangle(1024 - 250, 125, 250, 180));
            }
        }
    }
}
