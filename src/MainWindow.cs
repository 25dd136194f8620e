/*
 * A borderless Windows Forms window that shows one note of a Notebook at a time, with a name box,
 * a rich-text editor, font and style pickers, and arrows to move between notes. Whenever the
 * window moves to a different note (adding, deleting or navigating), it follows the same sequence:
 * CaptureNote copies the on-screen state into the current Note, book.Index changes, ShowNote
 * reloads the controls, and Save writes through Store. Typing only sets the dirty flag, and a 600
 * ms timer performs that capture and save. The loading flag is shared by every change handler, so
 * the code that fills controls programmatically does not write back into the note or mark it
 * dirty. Two public methods, SelfTest and FontStressTest, drive the same controls to check font
 * handling and persistence, and they write images and reports into a given directory.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace StickyStudio {
    public class MainWindow : Form {
        /// <summary>
        /// The notebook this window edits in place; its Index chooses the note shown and is kept
        /// between 0 and Notes.Count-1.
        /// </summary>
        private readonly Notebook book;
        private readonly NoteEditor editor = new NoteEditor();
        private readonly TextBox noteName = new TextBox();
        private readonly Label nameLabel = new Label();
        private readonly Panel namePanel = new Panel();
        private readonly Panel nameLine = new Panel();
        private readonly ComboBox fonts = new ComboBox();
        private readonly ComboBox sizes = new ComboBox();
        private readonly ComboBox styles = new ComboBox();
        private readonly Label brand = new Label(), caption = new Label(), status = new Label(), counter = new Label();
        private readonly Button add = new Button(), close = new Button(), pin = new Button(), prev = new Button(), next = new Button(), delete = new Button();
        private readonly Panel header = new Panel(), tools = new Panel(), footer = new Panel(), paper = new Panel();
        private readonly System.Collections.Generic.List<Button> formatting = new System.Collections.Generic.List<Button>();
        private readonly Timer timer = new Timer();
        /// <summary>
        /// loading mutes change handlers while controls are filled by code; dirty marks edits the
        /// timer still has to save; formattingText stops SyncFontControls from running in the
        /// middle of a format; unreadable records that the stored RTF failed to load.
        /// </summary>
        private bool loading, dirty, formattingText, unreadable;
        /// <summary>
        /// The palette applied last; Theme sets it, and the delete dialog is given it so it matches
        /// the note.
        /// </summary>
        private Palette palette;
        /// <summary>
        /// ReleaseCapture and SendMessage are used together so that a press on the header starts a
        /// native window drag.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);
        /// <summary>
        /// Theme matches these names against Note.Theme, and the styles combo lists the same five
        /// names, so any rename has to be made in both places.
        /// </summary>
        public static Palette[] Palettes = new[] { new Palette("Normal","#FFF2B0","#FFF9D9","#3E3826","#817449","#D5A82F"), new Palette("Arcade","#24154A","#160E30","#F8EBFF","#BCA4DF","#F4E85C"), new Palette("Midnight","#202936","#151C26","#E7EDF7","#98A8BC","#91B8FF"), new Palette("Paper","#E6DFD1","#F7F3EA","#403F36","#827C6B","#74886B"), new Palette("Neon","#123632","#082623","#D9FFF2","#8DC5B3","#70FFC4") };

        /// <summary>
        /// Valid only while book.Index is in range, which the constructor, Navigate and delete all
        /// ensure.
        /// </summary>
        private Note Current { get { return book.Notes[book.Index]; } }

        public MainWindow(Notebook data) {
            // A notebook always holds at least one note, so Current never indexes an empty list.
            book = data; if (book.Notes.Count == 0) book.Notes.Add(new Note ());
            // Clamps a stale index: with 3 notes, Index 5 becomes 2 and -1 becomes 0.
            book.Index = Math.Max (0, Math.Min (book.Index, book.Notes.Count - 1));
            Text = "TuinNoteStudio"; Icon = Artwork.AppIcon();
            FormBorderStyle = FormBorderStyle.None; MinimumSize = new Size(420,420); Size = new Size(Math.Max(420,book.Width),Math.Max(420,book.Height));
            // The saved position is reused only if a 120×80 box at that corner touches a screen's
            // working area; X of -1 means no position was saved.
            StartPosition=FormStartPosition.CenterScreen; if (book.X!=-1 && Array.Exists(Screen.AllScreens,s=>s.WorkingArea.IntersectsWith(new Rectangle(book.X,book.Y,120,80)))) { StartPosition=FormStartPosition.Manual; Location=new Point(book.X,book.Y); }
            Font=new Font("Segoe UI",10); Padding=new Padding(1); DoubleBuffered=true;
            header.Dock=DockStyle.Top; header.Height=64; tools.Dock=DockStyle.Top; tools.Height=90; footer.Dock=DockStyle.Bottom; footer.Height=92; paper.Dock=DockStyle.Fill; paper.Padding=new Padding(24,20,24,20);
            // Docking works from the control added last, so header ends up above tools, footer
            // sits at the bottom, and paper, added first, fills the space left.
            Controls.Add(paper);Controls.Add(tools);Controls.Add(footer);Controls.Add(header);
            brand.Text="STICKY / STUDIO"; brand.SetBounds(22,13,230,22); brand.Font=new Font("Segoe UI",11,FontStyle.Bold); caption.Text="A little space for your thoughts."; caption.SetBounds(22,36,270,18); caption.Font=new Font("Segoe UI",9); header.Controls.Add(brand); header.Controls.Add(caption);
            // The current note is captured before the index moves. The new note goes right after
            // it and copies its theme, font and size, but not its name or text.
            Setup(add,"+",delegate{CaptureNote();book.Notes.Insert(book.Index+1,new Note{Theme=Current.Theme,FontName=Current.FontName,FontSize=Current.FontSize});book.Index++;ShowNote();Save();editor.Focus();});
            Setup(close,"×",delegate{Close();}); Setup(pin,"◇",delegate{TopMost=!TopMost;pin.Text=TopMost?"◆":"◇";});
            header.Controls.Add(add); header.Controls.Add(pin); header.Controls.Add(close);
            var tip=new ToolTip(); tip.SetToolTip(add,"New note (Ctrl+N)"); tip.SetToolTip(pin,"Keep on top"); tip.SetToolTip(close,"Close — notes stay saved");
            // Items are family names, so ShowNote can select editor.Font.Name directly.
            foreach (FontFamily f in FontFamily.Families) fonts.Items.Add(f.Name); fonts.DropDownStyle=ComboBoxStyle.DropDownList; fonts.SetBounds(22,5,205,28); fonts.AccessibleName="Font family"; fonts.DropDownWidth=280;
            sizes.DropDownStyle=ComboBoxStyle.DropDownList; sizes.Items.AddRange(new object[] { "10","12","14","16","18","20","24","28","32","40","48","60","72" }); sizes.SetBounds(237,5,70,28);
            sizes.AccessibleName="Font size";
            tools.Controls.Add(fonts); tools.Controls.Add(sizes);
            // SelectionChangeCommitted fires only for user picks. The size items are plain
            // integers, so float.Parse reads them back exactly.
            fonts.SelectionChangeCommitted+=delegate{CommitFont();}; sizes.SelectionChangeCommitted+=delegate{if(!loading && sizes.SelectedItem!=null)ApplyFormat(null,float.Parse(sizes.Text),null);};
            string[] marks = new[] { "B", "I", "U" };
            FontStyle[] bits = new[] { FontStyle.Bold, FontStyle.Italic, FontStyle.Underline };
            // bit is copied per iteration because the delegate would otherwise capture f, which is
            // 3 once the loop ends.
            for (int f = 0; f < bits.Length; f++) { Button b=new Button(); FontStyle bit=bits[f]; Setup(b,marks[f],delegate{ApplyFont(bit);}); b.Font=new Font("Segoe UI",11,bits[f]); b.SetBounds(22+f*39,44,33,30); tools.Controls.Add(b); formatting.Add(b); tip.SetToolTip(b,new[]{"Bold","Italic","Underline"}[f]); }

            styles.DropDownStyle=ComboBoxStyle.DropDownList; styles.Items.AddRange(new object[] { "Normal","Arcade","Midnight","Paper","Neon" }); styles.SetBounds(155,44,152,30); styles.AccessibleName="Note style"; tools.Controls.Add(styles);
            // SelectedIndexChanged also fires when ShowNote sets the item, which is why loading is
            // checked before the note's theme is changed.
            styles.SelectedIndexChanged+=delegate{if(!loading){Current.Theme=styles.Text;Theme();dirty=true;}};

            editor.BorderStyle=BorderStyle.None; editor.Dock=DockStyle.Fill; editor.AcceptsTab=true; editor.DetectUrls=false; editor.HideSelection=false; editor.ScrollBars=RichTextBoxScrollBars.Vertical; paper.Controls.Add(editor);
            namePanel.Dock=DockStyle.Top; namePanel.Height=78; paper.Controls.Add(namePanel);
            nameLabel.Text="NOTE NAME"; nameLabel.Font=new Font("Segoe UI",8,FontStyle.Bold); nameLabel.SetBounds(0,0,150,18);
            noteName.BorderStyle=BorderStyle.None; noteName.Font=new Font("Segoe UI",15,FontStyle.Bold); noteName.MaxLength=120; noteName.AccessibleName="Note name"; noteName.SetBounds(0,23,360,30); noteName.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            nameLine.SetBounds(0,59,360,1); nameLine.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            namePanel.Controls.AddRange(new Control[] { nameLabel, noteName, nameLine });
            namePanel.TabIndex=0; editor.TabIndex=1;
            // Renaming updates the window title at once. Saving waits for the timer.
            noteName.TextChanged+=delegate{if(!loading){Current.Name=noteName.Text;Text=(string.IsNullOrWhiteSpace(noteName.Text)?"Untitled note":noteName.Text)+" — TuinNoteStudio";dirty=true;status.Text="Saving…";}};
            // Enter moves focus to the body, and suppressing the key stops it from reaching the
            // single-line box.
            noteName.KeyDown+=delegate(object sender,KeyEventArgs e){if(e.KeyCode==Keys.Return){editor.Focus();e.SuppressKeyPress=true;}};
            editor.TextChanged+=delegate{if(!loading){dirty=true;status.Text="Saving…";}}; editor.SelectionChanged+=delegate{SyncFontControls();};
            // After a confirmed delete, an empty notebook gets a fresh note, and the index is
            // clamped: deleting index 2 of 3 leaves 2 notes with Index 1.
            Setup(prev,"←",delegate{Navigate(-1);}); Setup(next,"→",delegate{Navigate(1);}); Setup(delete,"Delete",delegate{using(DeleteConfirmation de=new DeleteConfirmation(palette)){if(de.ShowDialog(this)==DialogResult.Yes){book.Notes.RemoveAt(book.Index);if(book.Notes.Count==0){book.Notes.Add(new Note());}book.Index=Math.Min(book.Index,book.Notes.Count-1);ShowNote();Save();}}});
            prev.AccessibleName="Previous note"; next.AccessibleName="Next note"; counter.TextAlign=ContentAlignment.MiddleCenter; counter.Font=new Font("Segoe UI",10,FontStyle.Bold); footer.Controls.AddRange(new Control[] { prev,next,counter,status,delete }); status.Font=new Font("Segoe UI",8); status.Text="Saved on this PC";
            // Sends WM_NCLBUTTONDOWN with HTCAPTION, so Windows treats a left press on the header
            // or its labels as a title-bar drag.
            foreach (Control moveable in new Control[]{header,brand,caption}) moveable.MouseDown+=delegate(object sender,MouseEventArgs e){if(e.Button==MouseButtons.Left){ReleaseCapture();SendMessage(Handle,0xA1,(IntPtr)2,IntPtr.Zero);}};
            // If the final save fails, the close is cancelled, so the window stays open instead of
            // losing edits.
            Resize+=delegate{LayoutChrome();}; FormClosing+=delegate(object sender,FormClosingEventArgs e){CaptureNote();if(!Save()) e.Cancel=true;};
            // The timer saves only when dirty is set. KeyPreview lets the form see Ctrl+N and
            // Ctrl+arrow before the editor consumes them.
            timer.Interval=600; timer.Tick+=delegate{if(dirty){CaptureNote();Save();}}; timer.Start(); Disposed+=delegate{timer.Dispose();}; KeyPreview=true; KeyDown+=delegate(object sender,KeyEventArgs e){ if(e.Control&&e.KeyCode==Keys.N){add.PerformClick();e.SuppressKeyPress=true;} if(e.Control&&e.KeyCode==Keys.Right){Navigate(1);e.SuppressKeyPress=true;} if(e.Control&&e.KeyCode==Keys.Left){Navigate(-1);e.SuppressKeyPress=true;} };
            // Layout has to exist before ShowNote, which enables the arrows and fills the counter.
            LayoutChrome(); ShowNote();
        }

        /// <summary>
        /// Wraps the action in a Click handler, so PerformClick and keyboard activation run the
        /// same code.
        /// </summary>
        private void Setup(Button b,string text,Action action) { b.Text=text; b.FlatStyle=FlatStyle.Flat; b.FlatAppearance.BorderSize=0; b.Cursor=Cursors.Hand; b.TabStop=true; b.Click+=delegate{action();}; }
        /// <summary>
        /// Right-hand buttons are placed from the client width: at w=420, close is at x 377, pin at
        /// 339 and add at 301, while the arrows and counter stay centred on w/2.
        /// </summary>
        private void LayoutChrome() { int w=ClientSize.Width; close.SetBounds(w-43,14,30,30); pin.SetBounds(w-81,14,30,30); add.SetBounds(w-119,14,30,30); prev.SetBounds(w/2-96,9,44,35); counter.SetBounds(w/2-49,9,98,35); next.SetBounds(w/2+52,9,44,35); status.SetBounds(22,59,220,20); delete.SetBounds(w-106,49,84,32); footer.Invalidate(); }
        /// <summary>
        /// The index wraps: with 3 notes, going back from index 0 gives (0-1+3)%3 = 2.
        /// </summary>
        private void Navigate(int delta) { CaptureNote(); book.Index=(book.Index+delta+book.Notes.Count)%book.Notes.Count; ShowNote(); Save(); }
        /// <summary>
        /// Copies the editor state and window bounds into the notebook. It must run before any save
        /// or note switch, or recent edits are dropped. A note that could not be opened keeps its
        /// stored RTF, so the message shown in its place is never saved over it.
        /// </summary>
        private void CaptureNote() { Current.Name=noteName.Text; if(!unreadable)Current.Rtf=editor.Rtf; book.X=Left; book.Y=Top; book.Width=Width; book.Height=Height; }
        /// <summary>
        /// On failure dirty stays true, so the timer tries again. The message is also printed to
        /// the console while the window is hidden, as during tests.
        /// </summary>
        private bool Save() { try { Store.Save(book); dirty=false; status.Text="Saved on this PC"; return true; } catch(Exception e) { status.Text="Could not save — check disk access"; if(!Visible)Console.Error.WriteLine(e.Message); return false; } }
        /// <summary>
        /// loading is set first so the control changes below neither mark the note dirty nor write
        /// it back. If the face is not installed, the picker falls back to Segoe UI. The counter
        /// pads to two digits, for example "01 / 03". SyncFontControls runs after finally, because
        /// it returns early while loading is set.
        /// </summary>
        private void ShowNote() { loading=true; unreadable=false; try { noteName.Text=Current.Name??""; Text=(string.IsNullOrWhiteSpace(noteName.Text)?"Untitled note":noteName.Text)+" — TuinNoteStudio"; editor.Clear(); editor.Font=MakeFont(Current.FontName,Current.FontSize,FontStyle.Regular); editor.SelectionFont=editor.Font; editor.Format(Current.FontName,Current.FontSize,null,true); if(!string.IsNullOrEmpty(Current.Rtf)){try{editor.Rtf=Current.Rtf;}catch{unreadable=true;editor.Text="This note could not be opened. A backup may be available in the data folder.";}} fonts.SelectedItem=editor.Font.Name; if(fonts.SelectedIndex<0)fonts.SelectedItem="Segoe UI"; sizes.SelectedItem=Current.FontSize.ToString(); styles.SelectedItem=Current.Theme; counter.Text=(book.Index+1).ToString("00")+" / "+book.Notes.Count.ToString("00"); Theme(); prev.Enabled=next.Enabled=book.Notes.Count>1; } finally{loading=false;} SyncFontControls(); }
        /// <summary>
        /// The size is clamped to 8–72 points (100 becomes 72, 4 becomes 8), and an unknown face
        /// falls back to 16-point Segoe UI.
        /// </summary>
        private static Font MakeFont(string name,float size,FontStyle style) { try { return new Font(name,Math.Max(8f,Math.Min(72f,size)),style); } catch { return new Font("Segoe UI",16f,style); } }
        private void CommitFont() { if(!loading&&fonts.SelectedItem!=null)ApplyFormat(fonts.Text,null,null); }
        /// <summary>
        /// SelectionFont is null when the selection mixes fonts, and then both pickers are cleared.
        /// Setting loading keeps the guarded handlers from reacting to these programmatic
        /// selections.
        /// </summary>
        private void SyncFontControls() { if(loading||formattingText)return; loading=true; try { Font f=editor.SelectionFont; fonts.SelectedItem=f==null?null:f.Name; sizes.SelectedItem=f==null?null:f.SizeInPoints.ToString(); } finally{loading=false;} }
        /// <summary>
        /// With no selection, the face and size also become the note's defaults, so text typed next
        /// uses them. formattingText makes the sync run once, after formatting, not for each
        /// selection event.
        /// </summary>
        private void ApplyFormat(string face,float? size,FontStyle? toggle) { bool empty=editor.SelectionLength==0; formattingText=true; try { editor.Format(face,size,toggle,empty); if(empty){ if(face!=null)Current.FontName=face; if(size.HasValue)Current.FontSize=size.Value; } } finally{formattingText=false;} SyncFontControls(); editor.Focus(); dirty=true; status.Text="Saving…"; }
        /// <summary>
        /// A null toggle applies the note's stored face and size again instead of a style bit.
        /// </summary>
        private void ApplyFont(FontStyle? toggle) { if(toggle.HasValue)ApplyFormat(null,null,toggle); else ApplyFormat(Current.FontName,Current.FontSize,null); }
        /// <summary>
        /// An unknown theme name falls back to the first palette. Every run of text is recoloured
        /// with the ink colour by selecting all, and the user's selection is then restored.
        /// </summary>
        private void Theme() { palette=Array.Find(Palettes,p=>p.Name==Current.Theme)??Palettes[0]; BackColor=palette.Accent; footer.BackColor=header.BackColor=tools.BackColor=palette.Frame; paper.BackColor=editor.BackColor=palette.Paper; editor.ForeColor=palette.Ink; noteName.BackColor=namePanel.BackColor=palette.Paper; noteName.ForeColor=palette.Ink; nameLabel.ForeColor=palette.Muted; nameLine.BackColor=palette.Accent; int selection=editor.SelectionStart,length=editor.SelectionLength; editor.SelectAll(); editor.SelectionColor=palette.Ink; editor.Select(selection,length); brand.ForeColor=palette.Ink; status.ForeColor=caption.ForeColor=palette.Muted; counter.ForeColor=palette.Ink; foreach(Button m in new[] {add,close,pin,prev,next,delete}){ m.BackColor=palette.Frame; m.ForeColor=palette.Ink; m.FlatAppearance.MouseOverBackColor=palette.Paper;} foreach(Button m in formatting){ m.BackColor=palette.Paper; m.ForeColor=palette.Ink;} foreach(ComboBox m in new[] {fonts,sizes,styles}){ m.BackColor=palette.Paper; m.ForeColor=palette.Ink; m.FlatStyle=FlatStyle.Flat; } prev.BackColor=next.BackColor=palette.Paper; brand.Text=Current.Theme=="Arcade"?"STICKY / PLAYER ONE":Current.Theme=="Neon"?"STICKY / AFTER HOURS":"STICKY / STUDIO"; brand.Font=new Font(Current.Theme=="Arcade"?"Consolas":"Segoe UI",11,FontStyle.Bold); }

        /// <summary>
        /// The window has no border, so a hit test (WM_NCHITTEST) that returns client within 14
        /// pixels of the bottom-right corner is changed to HTBOTTOMRIGHT, making that corner resize
        /// the window. LParam holds packed screen coordinates, which Point(int) unpacks.
        /// </summary>
        protected override void WndProc(ref Message m) { base.WndProc(ref m); if(m.Msg==0x84 && (int)m.Result==1){ Point c=PointToClient(new Point((int)(long)m.LParam)); if(c.X>=ClientSize.Width-14&&c.Y>=ClientSize.Height-14)m.Result=(IntPtr)17; } }
        /// <summary>
        /// Runs font, navigation and persistence checks against the live notebook and throws at the
        /// first mismatch. The notebook it leaves is then saved through Store, and a screenshot is
        /// written for each palette.
        /// </summary>
        public void SelfTest(string directory) { editor.Clear(); PickFont("Courier New"); editor.SelectedText="first\n\n"; editor.Select(editor.TextLength,0); editor.SelectedText="last"; editor.Select(0,editor.TextLength); if(editor.SelectionFont==null || editor.SelectionFont.Name!="Courier New") throw new Exception("Empty note typing lost chosen font"); editor.Select(editor.TextLength,0); PickFont("Consolas"); editor.SelectedText=" more"; editor.SelectAll(); if(editor.SelectionFont==null || editor.SelectionFont.Name!="Consolas") throw new Exception("Whole note font or insertion font failed");
            editor.Select(0,5); PickFont("Arial"); if(editor.SelectionFont.Name!="Arial") throw new Exception("Selection formatting failed"); editor.Select(6,4); if(editor.SelectionFont.Name!="Consolas") throw new Exception("Selection changed surrounding text"); editor.Select(0,0);
            PickFont("Consolas"); CaptureNote(); ShowNote(); editor.SelectAll(); if(editor.SelectionFont==null || editor.SelectionFont.Name!="Consolas") throw new Exception("Reopening lost font");
            if(fonts.Items.Contains("TuinDoom")) { editor.Select(0,0); PickFont("TuinDoom"); editor.SelectAll(); if(editor.SelectionFont==null || editor.SelectionFont.Name!="TuinDoom") throw new Exception("Custom font failed"); }
            // Sets the note defaults to Consolas at 20 and applies them with ApplyFont(null), then
            // confirms the face reached the captured RTF.
            editor.Select(0,0); editor.Text="Make room for a good idea.\n\nYour notes. Your type.\n\nPick a font above, then make it yours."; Current.FontName="Consolas"; Current.FontSize=20; ApplyFont(null); CaptureNote(); if(!Current.Rtf.Contains("Consolas"))throw new Exception("Font not applied");
            // The added Arcade note must open with an empty name, and going back must restore the
            // first note's name and text.
            noteName.Text="Ideas & plans"; book.Notes.Add(new Note { Theme="Arcade" }); Navigate(1); if(noteName.Text!="")throw new Exception("New note inherited name"); noteName.Text="Arcade ideas"; editor.Text="INSERT IDEA_\n\nA new level of sticky notes.\n\n←  SWITCH NOTES  →"; CaptureNote(); Navigate(-1); if(noteName.Text!="Ideas & plans")throw new Exception("Navigation lost note name"); if(!editor.Text.Contains("good idea"))throw new Exception("Navigation lost text");
            // Each palette is applied and captured, and the delete dialog must map both its accept
            // and cancel buttons to Cancel. The test ends by reloading from disk and comparing
            // names.
            for(int i=0;i<Palettes.Length;i++){Current.Theme=Palettes[i].Name;ShowNote();using(var bmp=new Bitmap(Width,Height)){DrawToBitmap(bmp,ClientRectangle);bmp.Save(System.IO.Path.Combine(directory,Palettes[i].Name+".png"));}using(DeleteConfirmation confirm=new DeleteConfirmation(Palettes[i])){if(confirm.AcceptButton.DialogResult!=DialogResult.Cancel||confirm.CancelButton.DialogResult!=DialogResult.Cancel)throw new Exception("Deletion must default to cancel");confirm.Show(this);using(var bmp=new Bitmap(confirm.Width,confirm.Height)){confirm.DrawToBitmap(bmp,confirm.ClientRectangle);bmp.Save(System.IO.Path.Combine(directory,"Confirm-"+Palettes[i].Name+".png"));}confirm.Close();}} CaptureNote(); Store.Save(book); Notebook reopened=Store.Load(); if(reopened.Notes[0].Name!="Ideas & plans"||reopened.Notes[1].Name!="Arcade ideas")throw new Exception("Note names did not persist");
            if(reopened.Notes.Count!=2||!reopened.Notes[0].Rtf.Contains("Consolas"))throw new Exception("Persistence failed"); }
        /// <summary>
        /// Assigning SelectedItem raises no SelectionChangeCommitted, so the commit is called
        /// directly, as a user pick would trigger.
        /// </summary>
        private void PickFont(string name) { fonts.SelectedItem=name; CommitFont(); }
        /// <summary>
        /// A null SelectionFont is reported as "mixed".
        /// </summary>
        private void AssertFont(string expected) { Font f=editor.SelectionFont; if(f==null||f.Name!=expected) throw new Exception("Expected "+expected+", got "+(f==null?"mixed":f.Name)); }
        /// <summary>
        /// Runs 100 cases, 10 faces by 10 scenarios. A failure is logged, its RTF is dumped, and
        /// the run carries on.
        /// </summary>
        public void FontStressTest(string directory) { var results=new System.Collections.Generic.List<string>(); int failures=0;
            string[] faces={"Arial","Consolas","Courier New","Times New Roman","Segoe UI","Georgia","Verdana","Tahoma","TuinDoom","Perfect DOS VGA 437 Win"};
            for(int n=0;n<100;n++) {
                // n/10 chooses the face and n%10 the scenario: n=37 is Times New Roman with "disk
                // reopen". Faces that are not installed are tested as Arial.
                string face=faces[n/10]; if(!fonts.Items.Contains(face))face="Arial"; int scenario=n%10; string test=face+" / "+new[]{"whole note","blank note typing","selected text only","preserve bold","preserve sizes","caret toolbar","note navigation","disk reopen","theme change","typing after change"}[scenario];
                try {
                    // Each case starts from a single fresh note, so earlier cases cannot leak into
                    // it. other is a second face that differs from face.
                    book.Notes.Clear(); book.Notes.Add(new Note()); book.Index=0; ShowNote(); editor.Text="Alpha beta\n\nGamma"; editor.Select(0,0); string other=face=="Consolas"?"Arial":"Consolas";
                    if(scenario==1)editor.Clear(); if(scenario==2) editor.Select(0,5);
                    if(scenario==3) { editor.Select(0,5);editor.SelectionFont=new Font("Segoe UI",16,FontStyle.Bold);editor.Select(0,0); }
                    if(scenario==4) { editor.Select(0,5);editor.SelectionFont=new Font("Segoe UI",28);editor.Select(0,0); }
                    // Scenarios 2 to 4 have a selection or existing formatting at this point, and
                    // the rest format at the caret.
                    PickFont(face);
                    if(scenario==1||scenario==9) { editor.SelectedText=" typed";editor.Select(editor.SelectionStart-5,5);AssertFont(face); }
                    else if(scenario==2) { editor.Select(0,5);AssertFont(face);editor.Select(6,4);AssertFont("Segoe UI"); }
                    else if(scenario==3) { editor.Select(0,5);AssertFont(face);if(!editor.SelectionFont.Bold)throw new Exception("Bold was lost");editor.Select(6,4);if(editor.SelectionFont.Bold)throw new Exception("Bold leaked to other text"); }
                    else if(scenario==4) { editor.Select(0,5);AssertFont(face);if(Math.Abs(editor.SelectionFont.SizeInPoints-28f)>0.1)throw new Exception("Size was lost"); }
                    else if(scenario==5) { editor.Select(0,5);PickFont(other);editor.Select(6,4);if(fonts.Text!=face)throw new Exception("Toolbar says "+fonts.Text+" but text uses "+face); }
                    else if(scenario==6) { book.Notes.Add(new Note());Navigate(1);Navigate(-1);editor.SelectAll();AssertFont(face); }
                    else if(scenario==7) { CaptureNote();Store.Save(book);Notebook loaded=Store.Load();using(MainWindow reopened=new MainWindow(loaded)) { reopened.Show();reopened.editor.SelectAll();reopened.AssertFont(face);reopened.Close();} }
                    else if(scenario==8) { Current.Theme="Neon";Theme();editor.SelectAll();AssertFont(face); }
                    else { editor.SelectAll();AssertFont(face);editor.Select(0,0);using(var bmp=new Bitmap(Width,Height)){DrawToBitmap(bmp,ClientRectangle);bmp.Save(System.IO.Path.Combine(directory,"Font-"+face+".png"));} }
                    // Reaching this line means every assertion in the scenario held.
                    results.Add("PASS "+(n+1)+" "+test);
                } catch(Exception ex) { System.IO.File.WriteAllText(System.IO.Path.Combine(directory,"failure-"+(n+1)+".rtf"),editor.Rtf);failures++; results.Add("FAIL "+(n+1)+" "+test+": "+ex.Message); }
            }
            // Writes one line per case followed by a summary, for example "98/100 passed; 2
            // failed".
            results.Add((100-failures)+"/100 passed; "+failures+" failed");System.IO.File.WriteAllLines(System.IO.Path.Combine(directory,"font-stress.txt"),results);
        }
    }
}
