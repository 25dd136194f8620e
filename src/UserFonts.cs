/*
 * Registers fonts installed for the current user with GDI for this process only. It reads their
 * file paths from the per-user Fonts registry key, so those fonts can be used by name like system
 * fonts.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace StickyStudio
{
    internal static class UserFonts
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int AddFontResourceEx(string file, uint flags, IntPtr reserved);

        public static void Load()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts"))
            {
                if (key == null) return;
                foreach (string name in key.GetValueNames())
                {
                    string file = key.GetValue(name) as string;
                    // Skips values that are not strings or are empty.
                    if (string.IsNullOrEmpty(file)) continue;
                    file = Environment.ExpandEnvironmentVariables(file);
                    // Relative entries are resolved against the per-user fonts folder under local
                    // application data.
                    if (!Path.IsPathRooted(file)) file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Windows\Fonts", file);
                    // Flag 0x10 is FR_PRIVATE: the font is visible only to this process and goes
                    // away when the process exits.
                    if (File.Exists(file)) AddFontResourceEx(file, 0x10, IntPtr.Zero); // process-private GDI font
                }
            }
        }
    }
}
