/*
 * Each property builds a new Bitmap from the assembly's manifest resource on every read, so each
 * read returns a separate instance.
 */
using System.Drawing;

namespace CCWin.Properties
{
    // The toolbar's images, embedded from the PNG files beside this one.
    internal static class Resources
    {
        private static Bitmap Load(string name)
        {
            // The manifest name is the fixed prefix, the name and .png; separator reads
            // CCWin.Properties.separator.png, and the names must match exactly, case included.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CCWin.Properties." + name + ".png"));
        }

        internal static Bitmap separator { get { return Load("separator"); } }
        internal static Bitmap rect { get { return Load("rect"); } }
        internal static Bitmap ellips { get { return Load("ellips"); } }
        internal static Bitmap arrow { get { return Load("arrow"); } }
        internal static Bitmap brush { get { return Load("brush"); } }
        internal static Bitmap text { get { return Load("text"); } }
        internal static Bitmap cancel { get { return Load("cancel"); } }
        internal static Bitmap save { get { return Load("save"); } }
        internal static Bitmap close { get { return Load("close"); } }
        internal static Bitmap ok { get { return Load("ok"); } }
        internal static Bitmap small { get { return Load("small"); } }
        internal static Bitmap middle { get { return Load("middle"); } }
        internal static Bitmap large { get { return Load("large"); } }
    }
}
