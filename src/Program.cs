/*
 * Chooses a startup mode from the first command-line argument: a font stress run, a font preview
 * window, a self-test that writes result.txt, or the normal single-instance run. Test modes point
 * Store.PathName at files under a test-output folder beside the executable before building
 * MainWindow. The normal run takes a named mutex, shows a splash dialog, then runs MainWindow on
 * Store.Load().
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace StickyStudio
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Runs before the mode is chosen, so it applies to every mode.
            UserFonts.Load();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Only args[0] is checked; any unrecognised first argument falls through to the normal
            // run.
            if (args.Length > 0 && args[0] == "--font-stress")
            {
                string output = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-output");
                Directory.CreateDirectory(output);
                Store.PathName = Path.Combine(output, "stress-notes.xml");
                using (MainWindow window = new MainWindow(new Notebook()))
                {
                    window.Show();
                    window.FontStressTest(output);
                    window.Close();
                }
            }
            else if (args.Length > 0 && args[0] == "--font-preview")
            {
                Note note = new Note();
                note.FontName = "TuinDoom";
                note.Rtf = @"{\rtf1\ansi{\fonttbl{\f0 TuinDoom;}}\f0\fs40 ABCDE grgrf hththth}";
                Notebook notebook = new Notebook();
                notebook.Notes.Add(note);
                Store.PathName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-output", "preview.xml");
                Application.Run(new MainWindow(notebook));
            }
            else if (args.Length > 0 && args[0] == "--self-test")
            {
                string output = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-output");
                Directory.CreateDirectory(output);
                Store.PathName = Path.Combine(output, "notes.xml");
                using (MainWindow window = new MainWindow(new Notebook()))
                {
                    window.Show();
                    // Lets messages queued by Show be processed before SelfTest drives the window,
                    // since no message loop runs here.
                    Application.DoEvents();
                    window.SelfTest(output);
                    window.Close();
                }
                // Reached only if SelfTest returns without throwing, so a failed run leaves no
                // result file.
                File.WriteAllText(Path.Combine(output, "result.txt"),
                    "PASS: font formatting, note navigation, all five themes, XML/RTF persistence.");
            }
            else
            {
                bool first;
                // The mutex is held for the whole Application.Run call below; first is true only
                // when this call created it.
                using (new Mutex(true, "StickyStudio.SingleInstance", out first))
                {
                    if (!first)
                    {
                        MessageBox.Show("TuinNoteStudio is already running. Look for it on your taskbar.");
                        return;
                    }
                    using (StartupScreen startup = new StartupScreen())
                    {
                        // Blocks until the splash closes.
                        startup.ShowDialog();
                    }
                    Application.Run(new MainWindow(Store.Load()));
                }
            }
        }
    }
}
