// Stand-in for the Win32 entries that StickyStudio calls, for Mono on Linux only: WindowsStandIn.c
// forwards user32 SendMessage and gdi32 AddFontResourceEx here, and this does their work on Mono's own
// controls and on fontconfig.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace StickyStudio.Stubs
{
    public static class WindowsStandIn
    {
        [DllImport("libfontconfig.so.1")]
        private static extern int FcConfigAppFontAddFile(IntPtr config, byte[] file);

        /// <summary>
        /// Adds the font file to this process's fonts; answers 1 when fontconfig took it, else 0.
        /// </summary>
        public static IntPtr AddFontResourceEx(IntPtr file)
        {
            return (IntPtr)FcConfigAppFontAddFile(IntPtr.Zero, Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(file) + "\0"));
        }

        public static IntPtr SendMessage(IntPtr window, int message, IntPtr wparam, IntPtr lparam)
        {
            // WM_NCLBUTTONDOWN on HTCAPTION: the window follows the mouse while the left button is down.
            if (message == 0xA1 && wparam == (IntPtr)2) MoveWithMouse(Control.FromHandle(window));
            // EM_SETCHARFORMAT: wparam 0 is SCF_DEFAULT, 1 is SCF_SELECTION.
            else if (message == 0x444) SetCharFormat((RichTextBox)Control.FromHandle(window), wparam == (IntPtr)1, lparam);
            // EM_SETTEXTEX: lparam is RTF that replaces the whole text; Mono's Rtf setter keeps the undo list.
            else if (message == 0x461) ((RichTextBox)Control.FromHandle(window)).Rtf = Marshal.PtrToStringAnsi(lparam);
            else return IntPtr.Zero;
            return (IntPtr)1;
        }

        private static void MoveWithMouse(Control window)
        {
            Point grab = Control.MousePosition, start = window.Location;
            while ((Control.MouseButtons & MouseButtons.Left) != 0)
            {
                Application.DoEvents();
                window.Location = new Point(start.X + Control.MousePosition.X - grab.X, start.Y + Control.MousePosition.Y - grab.Y);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Reads a CHARFORMATW and changes only the attributes its mask names: face, size (twips),
        /// bold, italic and underline, each run of one font keeping the rest of its own.
        /// </summary>
        private static void SetCharFormat(RichTextBox box, bool selection, IntPtr format)
        {
            uint mask = (uint)Marshal.ReadInt32(format, 4), effects = (uint)Marshal.ReadInt32(format, 8);
            int height = Marshal.ReadInt32(format, 12);
            string face = Marshal.PtrToStringUni(format + 26, 32).Split('\0')[0];
            Func<Font, Font> change = font => new Font(
                (mask & 0x20000000) != 0 ? face : font.FontFamily.Name,
                (mask & 0x80000000) != 0 ? height / 20F : font.SizeInPoints,
                (font.Style & ~(FontStyle)(mask & 7)) | (FontStyle)(mask & effects & 7));
            int start = box.SelectionStart, length = box.SelectedText.Length;
            if (selection && length == 0)
            {
                box.SelectionFont = change(box.SelectionFont ?? box.Font);
                return;
            }
            var runs = Runs(box, selection ? start : 0, selection ? length : box.TextLength);
            // Mono's default character format is the control's Font, whose setter re-fonts all text.
            if (!selection) box.Font = change(box.Font);
            foreach (var run in runs)
            {
                box.Select(run.Start, run.Length);
                box.SelectionFont = selection ? change(run.Font) : run.Font;
            }
            box.Select(start, length);
        }

        private class Run { public int Start, Length; public Font Font; }

        /// <summary>
        /// Splits a span into runs of one font.
        /// </summary>
        private static List<Run> Runs(RichTextBox box, int start, int length)
        {
            var runs = new List<Run>();
            for (int i = start; i < start + length; i++)
            {
                box.Select(i, 1);
                Font font = box.SelectionFont;
                if (font == null) continue;
                Run last = runs.Count > 0 ? runs[runs.Count - 1] : null;
                if (last != null && last.Start + last.Length == i && last.Font.Equals(font)) last.Length++;
                else runs.Add(new Run { Start = i, Length = 1, Font = font });
            }
            return runs;
        }
    }
}
