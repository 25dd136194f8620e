/*
 * Shows a borderless splash form centered on screen with the embedded StartupImage. It closes
 * itself 1.8 seconds after it is first shown, or sooner on a click or key press.
 */
using System;
using System.Windows.Forms;

namespace StickyStudio
{
    public class StartupScreen : Form
    {
        private readonly Timer timer;
        public StartupScreen()
        {
            timer = new Timer();
            Text = "TuinNoteStudio"; Icon = Artwork.AppIcon(); FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.CenterScreen;
            // The square side is 520 px, limited to the smaller working-area dimension minus 80;
            // for example, a 1280x520 area gives 520 - 80 = 440.
            int side = Math.Min(520, Math.Min(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height) - 80); ClientSize = new System.Drawing.Size(side, side);
            // Copying into a new Bitmap lets the resource stream and the source image be disposed;
            // an image from Image.FromStream otherwise needs its stream kept open.
            using (var resource = typeof(Artwork).Assembly.GetManifestResourceStream("StartupImage")) using (var source = System.Drawing.Image.FromStream(resource)) BackgroundImage = new System.Drawing.Bitmap(source);
            BackgroundImageLayout = ImageLayout.Zoom; BackColor = System.Drawing.ColorTranslator.FromHtml("#FFF9D9");
            timer.Interval = 1800; timer.Tick += (s,e) => Close(); Shown += (s,e) => timer.Start(); Click += (s,e) => Close(); KeyDown += (s,e) => Close();
        }
        protected override void Dispose(bool disposing)
        {
            // The form owns the timer and the bitmap copy, so both are released here.
            if (disposing) { timer.Dispose(); if (BackgroundImage != null) BackgroundImage.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
