/*
 * Each test opens a capture through Capture, drags out Region, works the toolbar by clicking
 * controls found by private field name, then checks the image read from _currentBitmap, a saved
 * file, the clipboard or the form's closing. Result pixels are offsets from Region's corner, so
 * screen (150, 150) is (50, 50) in the result.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CCWin.SkinControl;
using Xunit;

namespace CCWin.Tests
{
    public class EditTests
    {
        private static readonly Rectangle Region = new Rectangle(100, 100, 200, 150);

        private static Bitmap Result(Capture c)
        {
            // Cloned on the UI thread, so the test reads a copy the form is not drawing on.
            return Capture.Ui(() => (Bitmap)c.Get<Bitmap>("_currentBitmap").Clone());
        }

        // Draws a rectangle from (150, 150) to (250, 200) with the rectangle tool, after the given
        // clicks on the size and colour panel, and waits for the commit. Its left edge is at x = 50
        // of the result.
        private static void DrawRectangle(Capture c, params string[] panelClicks)
        {
            c.Click("btnRect");
            foreach (string control in panelClicks) c.Click(control);
            c.Drag(150, 150, 250, 200);
            // _listBitmap gains one entry per committed edit; undo takes them back one at a time.
            Capture.WaitFor(() => c.Get<System.Collections.IList>("_listBitmap").Count == 1);
        }

        [Fact]
        public void ARectangleIsDrawnInTheChosenColourAndSize()
        {
            using (Capture c = new Capture())
            {
                c.Select(Region);
                DrawRectangle(c, "btnLarge", "cbColor");
                Color colour = Capture.Ui(() => c.Get<FontComboBox>("cbColor").getcolor());
                // Red is the palette's starting colour, so a change proves the click on cbColor
                // picked another.
                Assert.NotEqual(Color.Red, colour);
                Bitmap result = Result(c);
                // The large size draws five pixels wide around the edge.
                Assert.All(new[] { 48, 50, 52 }, x => Assert.Equal(colour.ToArgb(), result.GetPixel(x, 75).ToArgb()));
                Assert.All(new[] { 45, 55 }, x => Assert.NotEqual(colour.ToArgb(), result.GetPixel(x, 75).ToArgb()));
            }
        }

        [Fact]
        public void TypedTextIsDrawnWhenTheTextBoxIsLeft()
        {
            using (Capture c = new Capture())
            {
                c.Select(Region);
                c.Click("btnText");
                Capture.Xdo("mousemove 150 150 click 1");
                Capture.Xdo("type WWW");
                // The click elsewhere leaves the text box, which commits the text.
                Capture.Xdo("mousemove 250 220 click 1");
                Capture.WaitFor(() => c.Get<System.Collections.IList>("_listBitmap").Count == 1);
                Bitmap result = Result(c);
                // Looks for a strongly red pixel in the 30 by 15 area starting where the text was
                // placed, the text being drawn in the palette's starting red.
                Assert.Contains(Enumerable.Range(50, 30).SelectMany(x => Enumerable.Range(50, 15), (x, y) => result.GetPixel(x, y)),
                    p => p.R > 200 && p.G < 80 && p.B < 80);
            }
        }

        [Fact]
        public void UndoRestoresTheImageThenGoesBackToHover()
        {
            using (Capture c = new Capture())
            {
                c.Select(Region);
                // The pixel under the rectangle's left edge before anything is drawn.
                int before = Result(c).GetPixel(50, 75).ToArgb();
                DrawRectangle(c);
                Assert.NotEqual(before, Result(c).GetPixel(50, 75).ToArgb());
                c.Click("btnCancel");
                Capture.WaitFor(() => c.Get<System.Collections.IList>("_listBitmap").Count == 0);
                Assert.Equal(before, Result(c).GetPixel(50, 75).ToArgb());
                // With nothing left to undo, cancel drops the selection: the form is disabled
                // again and the toolbar hidden.
                c.Click("btnCancel");
                Capture.WaitFor(() => !c.Form.Enabled && !c.Get<Panel>("panToolBar").Visible);
            }
        }

        private static T DialogControl<T>(string text) where T : Control
        {
            // Searches the direct children of every open form for the first control of type T
            // whose text starts with the prefix, which finds the save dialog's boxes.
            return Capture.Ui(() => Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.Cast<Control>())
                .OfType<T>().FirstOrDefault(k => k.Text.StartsWith(text)));
        }

        // Saves through the save dialog: the file type picked in its list, the file name typed.
        private static Image Save(string name, bool jpg)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + name);
            using (Capture c = new Capture())
            {
                c.Select(Region);
                c.Click("btnSave");
                Capture.WaitFor(() => DialogControl<ComboBox>("img_") != null);
                // Index 1 of the file type list is taken as the JPEG type, which the assertions
                // check.
                if (jpg) Capture.Ui(() => DialogControl<ComboBox>("位图").SelectedIndex = 1);
                // Focuses the name box, replaces its text with the full path, and confirms.
                Capture.Click(DialogControl<ComboBox>("img_"));
                Capture.Xdo("key ctrl+a");
                Capture.Xdo("type " + path);
                Capture.Xdo("key Return");
                Capture.WaitFor(() => c.Form.IsDisposed);
            }
            return Image.FromFile(path);
        }

        [Fact]
        public void SaveWritesA24BitBitmapOrAJpeg()
        {
            Image bmp = Save("cap.bmp", false);
            Assert.Equal(ImageFormat.Bmp, bmp.RawFormat);
            Assert.Equal(PixelFormat.Format24bppRgb, bmp.PixelFormat);
            // The file has the selection's size, 200 by 150.
            Assert.Equal(Region.Size, bmp.Size);
            Image jpg = Save("cap.jpg", true);
            Assert.Equal(ImageFormat.Jpeg, jpg.RawFormat);
            Assert.Equal(Region.Size, jpg.Size);
        }

        [Fact]
        public void FinishPutsTheImageOnTheClipboardAndCloses()
        {
            using (Capture c = new Capture())
            {
                c.Select(Region);
                c.Click("btnOk");
                Capture.WaitFor(() => c.Form.IsDisposed);
                Assert.True(Capture.Ui(() => Clipboard.ContainsImage()));
            }
        }

        [Fact]
        public void CloseClosesTheForm()
        {
            using (Capture c = new Capture())
            {
                c.Select(Region);
                c.Click("btnClose");
                Capture.WaitFor(() => c.Form.IsDisposed);
            }
        }
    }
}
