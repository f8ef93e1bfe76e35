using System;
using System.Windows.Forms;

using CCWin.SkinControl;

namespace Example
{
    // A chat window's part: a rich text box, and the capture dialog shown over it, which pastes
    // the finished capture into the box.
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Form chat = new Form { Text = "Chat", Width = 480, Height = 320 };
            RtfRichTextBox message = new RtfRichTextBox { Dock = DockStyle.Fill };
            chat.Controls.Add(message);
            message.Text = "Hello";
            chat.Shown += delegate { Application.DoEvents(); new FrmCapture(message).Show(); };
            Application.Run(chat);
        }
    }
}
