using System.Windows.Forms;

namespace CCWin.SkinControl
{
    // The host's rich text box, which FrmCapture pastes the finished capture into.
    public class RtfRichTextBox : RichTextBox
    {
    }
}
