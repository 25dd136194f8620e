/*
 * A borderless confirmation form, colored from the given Palette, asks whether to delete a note.
 * The delete button sets DialogResult.Yes and the keep button sets Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StickyStudio
{
    public class DeleteConfirmation : Form
    {
        public DeleteConfirmation(Palette p)
        {
            Text = "Delete note — TuinNoteStudio";
            Icon = Artwork.AppIcon(); FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.CenterParent; ShowInTaskbar = false;
            // The form is painted Accent, and the 1-pixel padding around the Paper panel lets that
            // color show as a thin border, since the form has no system frame.
            ClientSize = new Size(350, 192); BackColor = p.Accent; Padding = new Padding(1); Font = new Font("Segoe UI", 10);
            var panel = new Panel { Dock = DockStyle.Fill, BackColor = p.Paper };
            Controls.Add(panel);
            var title = new Label { Text = "Delete this note?", ForeColor = p.Ink, Font = new Font("Segoe UI", 15, FontStyle.Bold) };
            title.SetBounds(22, 22, 305, 30);
            var body = new Label { Text = "This note will be permanently removed.", ForeColor = p.Muted };
            body.SetBounds(22, 62, 305, 38);
            var cancel = new Button { Text = "Keep note", DialogResult = DialogResult.Cancel, BackColor = p.Frame, ForeColor = p.Ink, FlatStyle = FlatStyle.Flat };
            cancel.SetBounds(22, 126, 142, 42); cancel.FlatAppearance.BorderColor = p.Accent;
            // The Paper brightness picks the text color: below 0.5 (for example 0.2) the text is
            // black, otherwise it is the palette Ink.
            var delete = new Button { Text = "Delete note", DialogResult = DialogResult.Yes, BackColor = p.Accent, ForeColor = p.Paper.GetBrightness() < .5 ? Color.Black : p.Ink, FlatStyle = FlatStyle.Flat };
            delete.SetBounds(182, 126, 142, 42); delete.FlatAppearance.BorderSize = 0;
            panel.Controls.AddRange(new Control[] { title, body, cancel, delete });
            // Enter, Escape and initial focus all go to the keep button, so pressing Enter or
            // Escape keeps the note.
            AcceptButton = cancel; CancelButton = cancel; ActiveControl = cancel;
        }
    }
}
