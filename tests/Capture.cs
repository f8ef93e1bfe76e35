using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CCWin.SkinControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CCWin.Tests
{
    // FrmCapture opened as the example opens it, over a chat window with a rich text box, on a
    // UI thread of its own, and driven by real pointer input from xdotool.
    public sealed class Capture : IDisposable
    {
        private static Form _host;
        private static RtfRichTextBox _message;
        // The first exception that the UI thread raised.
        private static Exception _error;

        // Not a static constructor: the UI thread sets these fields while the caller waits.
        private static void StartHost()
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                _host = new Form { Text = "Chat", Width = 480, Height = 320 };
                _message = new RtfRichTextBox { Dock = DockStyle.Fill };
                _host.Controls.Add(_message);
                Application.ThreadException += (s, e) => _error = _error ?? e.Exception;
                _host.Shown += delegate { shown.Set(); };
                Application.Run(_host);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            shown.WaitOne();
        }

        public readonly FrmCapture Form;

        public Capture()
        {
            lock (typeof(Capture))
                if (_host == null) StartHost();
            Xdo("mousemove 0 0");
            Form = Ui(() => { FrmCapture form = new FrmCapture(_message); form.Show(); return form; });
            WaitFor(() => !Form.Enabled);
        }

        public ImgProcessBox Box { get { return Get<ImgProcessBox>("sImgProcessBox"); } }

        public static T Ui<T>(Func<T> call)
        {
            return (T)_host.Invoke(call);
        }

        public T Get<T>(string field)
        {
            return Ui(() => (T)typeof(FrmCapture).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));
        }

        public static void Xdo(string args)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                xdotool.WaitForExit();
            Thread.Sleep(150);
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Ui(condition))
            {
                Assert.Null(_error);
                Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(20);
            }
        }

        public void Drag(int x1, int y1, int x2, int y2)
        {
            Xdo(string.Format("mousemove {0} {1} mousedown 1", x1, y1));
            Xdo(string.Format("mousemove {0} {1}", (x1 + x2) / 2, (y1 + y2) / 2));
            Xdo(string.Format("mousemove {0} {1} mouseup 1", x2, y2));
        }

        // Drags out a selection and waits until the toolbar shows.
        public void Select(Rectangle r)
        {
            Drag(r.Left, r.Top, r.Right, r.Bottom);
            WaitFor(() => Get<Panel>("panToolBar").Visible);
        }

        public void Click(string field)
        {
            Click(Get<Control>(field));
        }

        public static void Click(Control control)
        {
            Point centre = Ui(() => control.PointToScreen(new Point(control.Width / 2, control.Height / 2)));
            Xdo(string.Format("mousemove {0} {1} click 1", centre.X, centre.Y));
        }

        public void Dispose()
        {
            // Mono ignores Close on a disabled form.
            Ui(() => { if (!Form.IsDisposed) { Form.Enabled = true; Form.Close(); } return 0; });
            // Mono keeps its own record of the buttons held, and drops a release that comes after
            // the window that got the press has closed, as when a right release closes the form.
            // Clearing it lets the next test start with no button held.
            Ui(() =>
            {
                typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11")
                    .GetField("MouseState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, MouseButtons.None);
                return 0;
            });
        }
    }
}
