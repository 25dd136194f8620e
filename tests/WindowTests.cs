/*
 * Builds a MainWindow over a Notebook, shows it and pumps messages, then drives it through its
 * controls the way a person would and checks both the screen and the Notebook object, which the
 * window edits in place. Controls are found by walking the control tree for a type and a test on
 * text or AccessibleName. Combo commits and key presses are raised through the protected On...
 * methods by reflection. Modal dialogs are handled with timers whose ticks run inside the dialog's
 * own message loop. Store.PathName points into a fresh temp folder, so saves from one test never
 * reach another's files.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace StickyStudio.Tests
{
    /// <summary>
    /// Drives the note window as the program builds it, through the controls a person uses.
    /// </summary>
    public class WindowTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private MainWindow window;

        public WindowTests() { Store.PathName = Path.Combine(folder, "notes.xml"); }

        /// <summary>
        /// Every test must call Open, because the window is disposed here without a null check.
        /// </summary>
        public void Dispose() { window.Dispose(); }

        private void Open(Notebook book)
        {
            // Only one window is live at a time, so Find searches the notebook most recently
            // opened.
            if (window != null) window.Dispose();
            window = new MainWindow(book);
            window.Show();
            // Pumping messages lets the window's load and show handlers finish before the test
            // reads its controls.
            Application.DoEvents();
        }

        /// <summary>
        /// Depth-first search that tests each child before its descendants and returns the first
        /// match in Controls order, or null; callers such as Counter dereference the result, so a
        /// missing control throws.
        /// </summary>
        private T Find<T>(Func<T, bool> match, Control root = null) where T : Control
        {
            foreach (Control child in (root ?? window).Controls)
            {
                T found = child is T && match((T)child) ? (T)child : Find(match, child);
                if (found != null) return found;
            }
            return null;
        }

        private Button Button(string text) { return Find<Button>(b => b.Text == text); }
        private TextBox NameBox { get { return Find<TextBox>(t => t.AccessibleName == "Note name"); } }
        private NoteEditor Editor { get { return Find<NoteEditor>(e => true); } }
        /// <summary>
        /// Matches the position label by its digits-slash-digits shape, for example "02 / 03".
        /// </summary>
        private string Counter { get { return Find<Label>(l => Regex.IsMatch(l.Text, @"^\d+ / \d+$")).Text; } }

        private static void Raise(Control control, string handler, EventArgs e)
        {
            // Calls the protected On... method so the control's own handlers run as for real
            // input; GetMethod with NonPublic also finds the protected methods the control
            // inherits.
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        private void Pick(string combo, string item)
        {
            ComboBox box = Find<ComboBox>(c => c.AccessibleName == combo);
            box.SelectedItem = item;
            // Setting SelectedItem in code does not raise SelectionChangeCommitted, so the commit
            // is raised here.
            Raise(box, "OnSelectionChangeCommitted", EventArgs.Empty);
        }

        private void Press(Keys keys) { Raise(window, "OnKeyDown", new KeyEventArgs(keys)); }

        /// <summary>
        /// This moves the editor's selection, so tests select again before each action that depends
        /// on it.
        /// </summary>
        private Font FontAt(int start, int length)
        {
            Editor.Select(start, length);
            return Editor.SelectionFont;
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls every 10 ms for up to 5 seconds, pumping messages so timer-driven work such as
            // autosave can run; returns false on timeout.
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 5000; System.Threading.Thread.Sleep(10))
            {
                Application.DoEvents();
                if (done()) return true;
            }
            return false;
        }

        private static long ShowSplash(bool click)
        {
            // The guard closes the splash after 10 seconds, so a splash that never closes fails on
            // timing instead of hanging the test.
            using (var splash = new StartupScreen())
            using (var guard = new Timer { Interval = 10000 })
            {
                guard.Tick += delegate { splash.Close(); };
                // BeginInvoke queues the click until after Shown returns, so it runs inside the
                // modal loop that ShowDialog starts.
                if (click) splash.Shown += delegate { splash.BeginInvoke((Action)(() => Raise(splash, "OnClick", EventArgs.Empty))); };
                Stopwatch watch = Stopwatch.StartNew();
                guard.Start();
                splash.ShowDialog();
                return watch.ElapsedMilliseconds;
            }
        }

        [Fact]
        public void StartShowsTheSplashThenOpensOnTheStoredNote()
        {
            // Left alone, the splash closes itself within 1.5 to 5 seconds; a click closes it
            // within one second.
            Assert.InRange(ShowSplash(false), 1500, 5000);
            Assert.InRange(ShowSplash(true), 0, 1000);
            Store.Save(new Notebook { Index = 1, Notes = { new Note { Name = "first" }, new Note { Name = "second" } } });
            // Index 1 selects the second note, and the counter shows one-based positions padded to
            // two digits.
            Open(Store.Load());
            Assert.Equal("second", NameBox.Text);
            Assert.Equal("02 / 02", Counter);
            // Index 5 is past the two notes, yet the window opens on the last one.
            Store.Save(new Notebook { Index = 5, Notes = { new Note { Name = "first" }, new Note { Name = "last" } } });
            Open(Store.Load());
            Assert.Equal("last", NameBox.Text);
        }

        [Fact]
        public void TypedNameAndTextAreKeptAndAutosaved()
        {
            var book = new Notebook();
            Open(book);
            NameBox.Text = "Shopping";
            // The title is the note name, a dash, then the program's name; the blank name below
            // falls back to "Untitled note".
            Assert.Equal("Shopping — TuinNoteStudio", window.Text);
            Editor.SelectedText = "milk and eggs";
            // Autosave is not immediate, so the test waits for the file to contain the typed text.
            Assert.True(WaitFor(() => File.Exists(Store.PathName) && File.ReadAllText(Store.PathName).Contains("milk and eggs")));
            Assert.Contains("<Name>Shopping</Name>", File.ReadAllText(Store.PathName));
            Assert.Equal("Shopping", book.Notes[0].Name);
            Assert.Contains("milk and eggs", book.Notes[0].Rtf);
            NameBox.Text = " ";
            Assert.Equal("Untitled note — TuinNoteStudio", window.Text);
        }

        [Fact]
        public void NewNoteGoesAfterTheCurrentOneWithItsLook()
        {
            var book = new Notebook { Notes = { new Note { Name = "first", Theme = "Neon", FontName = "Consolas", FontSize = 20 } } };
            Open(book);
            Editor.SelectedText = "kept";
            // "+" inserts after the current note, copies its theme, font and size, leaves the name
            // blank, and stores the current note's text before switching.
            Button("+").PerformClick();
            Assert.Equal("02 / 02", Counter);
            Note added = book.Notes[1];
            Assert.Equal(new object[] { "", "Neon", "Consolas", 20F }, new object[] { added.Name, added.Theme, added.FontName, added.FontSize });
            Assert.Equal("", NameBox.Text);
            Assert.DoesNotContain("kept", Editor.Text);
            Assert.Contains("kept", book.Notes[0].Rtf);
            Button("←").PerformClick();
            // From note 1 of 2, Ctrl+N inserts at index 1, so the note added earlier moves to
            // index 2 and the counter reads "02 / 03".
            Press(Keys.Control | Keys.N);
            Assert.Equal("02 / 03", Counter);
            Assert.Same(added, book.Notes[2]);
        }

        [Fact]
        public void SteppingKeepsEachNoteAndWrapsAround()
        {
            // Malformed RTF; visiting this note without editing it must leave the stored string
            // exactly as it was.
            const string damaged = @"{\rtf1\ansi caf\'zz}";
            var book = new Notebook { Notes = { new Note { Name = "a" }, new Note { Name = "b", Rtf = damaged }, new Note { Name = "c" } } };
            Open(book);
            NameBox.Text = "a edited";
            Editor.SelectedText = "kept";
            Button("→").PerformClick();
            Assert.Equal("b", NameBox.Text);
            Assert.Equal("a edited", book.Notes[0].Name);
            Button("←").PerformClick();
            Assert.Contains("kept", Editor.Text);
            Assert.Equal(damaged, book.Notes[1].Rtf);
            // Stepping back from the first note wraps to the last, and Ctrl+Right from the last
            // wraps to the first.
            Button("←").PerformClick();
            Assert.Equal("c", NameBox.Text);
            Assert.Equal("03 / 03", Counter);
            Press(Keys.Control | Keys.Right);
            Assert.Equal("a edited", NameBox.Text);
            Press(Keys.Control | Keys.Left);
            Assert.Equal("c", NameBox.Text);
        }

        private void Delete(string answer)
        {
            // Clicking Delete blocks in the modal dialog; the timer ticks inside that loop, stops
            // itself and clicks the chosen button.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                        if (form is DeleteConfirmation) { timer.Stop(); Find<Button>(b => b.Text == answer, form).PerformClick(); break; }
                };
                timer.Start();
                Button("Delete").PerformClick();
            }
        }

        [Fact]
        public void DeleteAsksFirstAndNeverLeavesTheNotebookEmpty()
        {
            // With Index 1, the first delete removes "b", shows "a" and saves at once; deleting
            // the last note leaves one blank note.
            var book = new Notebook { Index = 1, Notes = { new Note { Name = "a" }, new Note { Name = "b" } } };
            Open(book);
            Delete("Keep note");
            Assert.Equal(2, book.Notes.Count);
            Delete("Delete note");
            Assert.Equal("a", Assert.Single(book.Notes).Name);
            Assert.Equal("a", NameBox.Text);
            Assert.Equal("a", Assert.Single(Store.Load().Notes).Name);
            Delete("Delete note");
            Assert.Equal("", Assert.Single(book.Notes).Name);
            Assert.Equal("01 / 01", Counter);
        }

        [Fact]
        public void FontAndSizeChangeTheSelectionOrTheWholeNote()
        {
            var book = new Notebook();
            Open(book);
            Editor.SelectedText = "Alpha beta";
            Editor.Select(0, 5);
            // With text selected, family and size change only the selection; the note's stored
            // font stays at the default Segoe UI 16.
            Pick("Font family", "Courier New");
            Pick("Font size", "24");
            Assert.Equal("Courier New 24", FaceAndSize(FontAt(0, 5)));
            Assert.Equal("Segoe UI 16", FaceAndSize(FontAt(6, 4)));
            Assert.Equal("Segoe UI 16", book.Notes[0].FontName + " " + book.Notes[0].FontSize);
            // With an empty selection, family and size apply to the whole note and become its
            // stored font.
            Editor.Select(0, 0);
            Pick("Font family", "Consolas");
            Pick("Font size", "32");
            Assert.Equal("Consolas 32", FaceAndSize(FontAt(0, 5)));
            Assert.Equal("Consolas 32", FaceAndSize(FontAt(6, 4)));
            Assert.Equal("Consolas 32", book.Notes[0].FontName + " " + book.Notes[0].FontSize);
        }

        private static string FaceAndSize(Font font) { return font.Name + " " + font.SizeInPoints; }

        [Fact]
        public void StyleButtonsSetAndClearTheSelectionsStyle()
        {
            Open(new Notebook());
            Editor.SelectedText = "Alpha beta";
            // Each button toggles its style on "Alpha" only; masking with the flag ignores the
            // other style bits, and the second click clears it.
            foreach (var style in new[] { Tuple.Create("B", FontStyle.Bold), Tuple.Create("I", FontStyle.Italic), Tuple.Create("U", FontStyle.Underline) })
            {
                Editor.Select(0, 5);
                Button(style.Item1).PerformClick();
                Assert.Equal(style.Item2, FontAt(0, 5).Style & style.Item2);
                Assert.Equal(FontStyle.Regular, FontAt(6, 4).Style & style.Item2);
                Editor.Select(0, 5);
                Button(style.Item1).PerformClick();
                Assert.Equal(FontStyle.Regular, FontAt(0, 5).Style & style.Item2);
            }
        }

        [Fact]
        public void PickingAStyleStoresItAndRecoloursTheWindow()
        {
            var book = new Notebook();
            Open(book);
            Pick("Note style", "Midnight");
            Assert.Equal("Midnight", book.Notes[0].Theme);
            // The chosen palette's Paper colour becomes the editor's background.
            Assert.Equal(Array.Find(MainWindow.Palettes, p => p.Name == "Midnight").Paper, Editor.BackColor);
        }

        [Fact]
        public void KeepOnTopTogglesTopMostAndItsMark()
        {
            Open(new Notebook());
            // The button's mark switches from ◇ to ◆ while the window is kept on top, and back
            // when the mode is turned off.
            Button("◇").PerformClick();
            Assert.True(window.TopMost);
            Button("◆").PerformClick();
            Assert.False(window.TopMost);
            Assert.NotNull(Button("◇"));
        }

        [Fact]
        public void ClosingSavesAndStaysOpenWhenTheSaveFails()
        {
            Open(new Notebook());
            Editor.SelectedText = "last words";
            window.Close();
            Assert.Contains("last words", Store.Load().Notes[0].Rtf);
            Open(new Notebook());
            // A plain file named "file" makes the folder path below impossible to create, so the
            // save fails; the close is then cancelled and an error label shows.
            File.WriteAllText(Path.Combine(folder, "file"), "");
            Store.PathName = Path.Combine(folder, "file", "notes.xml");
            window.Close();
            Assert.True(window.Visible);
            Assert.NotNull(Find<Label>(l => l.Text == "Could not save — check disk access"));
        }

        [Fact]
        public void SavedPlaceIsUsedOnlyWhenOnAScreen()
        {
            Open(new Notebook { X = 100, Y = 120, Width = 500, Height = 600 });
            Assert.Equal(new Rectangle(100, 120, 500, 600), window.Bounds);
            // A place far off every screen is ignored and the saved size is centred in the primary
            // working area; for a 1920×1040 area at 0,0 that gives X (1920−500)/2 = 710 and Y
            // (1040−600)/2 = 220.
            Open(new Notebook { X = -5000, Y = -5000, Width = 500, Height = 600 });
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            Assert.Equal(new Rectangle(screen.X + (screen.Width - 500) / 2, screen.Y + (screen.Height - 600) / 2, 500, 600), window.Bounds);
        }
    }
}
