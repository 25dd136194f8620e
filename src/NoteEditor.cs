using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;

namespace StickyStudio
{
    public class NoteEditor : RichTextBox
    {
        /// <summary>
        /// Loading msftedit.dll registers the RICHEDIT50W window class; CreateParams only uses it
        /// when this load succeeded.
        /// </summary>
        private static readonly IntPtr richEditLibrary = LoadLibrary("msftedit.dll");

        // Format exact spans without disabling undo (EM_SETCHARFORMAT = 0x444)
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CharFormat
        {
            public uint cbSize;
            public uint mask;
            public uint effects;
            public int height;
            public int offset;
            public int color;
            public byte charset;
            public byte pitch;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string face;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr handle, int msg, IntPtr flags, ref CharFormat format);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr SendMessage(IntPtr handle, int msg, int[] settings, string text);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string name);

        public void Format(string face, float? size, FontStyle? toggle, bool all)
        {
            CharFormat format = new CharFormat();
            format.cbSize = (uint)Marshal.SizeOf(typeof(CharFormat));
            if (face != null)
            {
                // Setting charset together with face keeps each span tied to a single font rather
                // than a charset substitute.
                format.mask = 0x20000000 | 0x08000000; // face + charset: exactly one font per span
                format.face = face;
                using (Font named = new Font(face, 16F)) format.charset = named.GdiCharSet;
            }
            if (size.HasValue)
            {
                format.mask |= 0x80000000;
                // RichEdit heights are in twips, 20 per point, so 16 points becomes 320.
                format.height = (int)(size.Value * 20F);
            }
            if (toggle.HasValue)
            {
                uint flag = toggle.Value == FontStyle.Bold ? 0x01U : toggle.Value == FontStyle.Italic ? 0x02U : 0x04U;
                format.mask |= flag;
                Font before = SelectionFont; // clicking a style applies it; clicking again clears it
                // The style is cleared only if the current selection already has it; a mixed
                // selection, where SelectionFont is null, gets it applied.
                format.effects = before != null && (before.Style & toggle.Value) != 0 ? 0 : flag;
            }
            int start = SelectionStart, length = SelectionLength;
            // With all set, the format first goes to the default character format, then to the
            // whole text, and finally to the original selection so the caret and typing keep it.
            if (all) { SendMessage(Handle, 0x444, IntPtr.Zero, ref format); SelectAll(); }
            SendMessage(Handle, 0x444, (IntPtr)1, ref format); // SCF_SELECTION
            if (all) { Select(start, length); SendMessage(Handle, 0x444, (IntPtr)1, ref format); }
            if (face != null)
            {
                // RichEdit writes one font table entry per span; drop the redundant
                // per-entry \fcharset, which makes every RTF viewer join spans into one fancy family
                string clean = Regex.Replace(Rtf,
                    @"\{\\f\d+[^{}]*;\}",
                    delegate(Match m) {
                        // Only font table entries ending in the chosen face name lose their
                        // charset; other fonts are left untouched.
                        return m.Value.EndsWith(" " + face + ";}")
                            ? Regex.Replace(m.Value, @"\\fcharset\d+", "") : m.Value;
                    });
                // EM_SETTEXTEX (0x461) with SETTEXTEX { ST_KEEPUNDO, CP_ACP } replaces the text and
                // keeps the undo stack. It resets the selection, so the saved start and length are
                // restored afterwards.
                SendMessage(Handle, 0x461, new[] { 1, 0 }, clean);
                Select(start, length);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams p = base.CreateParams;
                if (richEditLibrary != IntPtr.Zero) p.ClassName = "RICHEDIT50W";
                return p;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            LanguageOption = 0; // stop proofing/IME styling words
        }
    }
}
