/*
 * Holds the note data written to disk, the color palette type and the XML store. Notebook carries
 * the note list and the window geometry. Store serializes a Notebook with XmlSerializer to a file
 * under local application data. It writes through a temporary file and keeps the previous file as
 * a .bak backup. Load falls back to that backup, then to an empty Notebook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace StickyStudio
{
    public class Note
    {
        public string Name = "";
        public string Rtf = "";
        public string Theme = "Normal";
        public string FontName = "Segoe UI";
        public float FontSize = 16F;
    }

    public class Notebook
    {
        public int Index;
        public List<Note> Notes = new List<Note>();
        public int X = -1;
        public int Y = -1;
        public int Width = 460;
        public int Height = 540;
    }

    public class Palette
    {
        public string Name;
        public Color Frame;
        public Color Paper;
        public Color Ink;
        public Color Muted;
        public Color Accent;

        /// <summary>
        /// Each color string goes through ColorTranslator.FromHtml, so hex forms such as "#FFF9D9"
        /// and named colors are accepted; an unparsable string makes the constructor throw.
        /// </summary>
        public Palette(string name, string frame, string paper, string ink, string muted, string accent)
        {
            Name = name;
            Frame = HtmlColor(frame);
            Paper = HtmlColor(paper);
            Ink = HtmlColor(ink);
            Muted = HtmlColor(muted);
            Accent = HtmlColor(accent);
        }

        private static Color HtmlColor(string s)
        {
            return ColorTranslator.FromHtml(s);
        }
    }

    public class Store
    {
        public static string PathName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "StickyStudio", "notes.xml");

        public static Notebook Load()
        {
            // Tries the main file first, then the .bak left by Save; any read or deserialization
            // error moves on to the next candidate.
            foreach (string path in new[] { PathName, PathName + ".bak" })
            {
                try
                {
                    if (File.Exists(path))
                    {
                        using (var stream = File.OpenRead(path))
                        {
                            var notebook = (Notebook)new XmlSerializer(typeof(Notebook)).Deserialize(stream);
                            // Normalizes the result so callers can walk Notes without null checks:
                            // a missing list becomes empty and null entries are dropped.
                            if (notebook.Notes == null) notebook.Notes = new List<Note>();
                            notebook.Notes.RemoveAll(n => n == null);
                            return notebook;
                        }
                    }
                }
                catch { } // fall through to the last-good backup
            }
            // Neither file exists or both failed to load, so this starts from the field defaults.
            return new Notebook();
        }

        public static void Save(Notebook notebook)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathName));
            string temp = PathName + ".tmp";
            // Serializing into a .tmp file first means a failure partway through leaves notes.xml
            // untouched.
            using (var stream = File.Create(temp))
                new XmlSerializer(typeof(Notebook)).Serialize(stream, notebook);
            // File.Replace swaps the new file in and keeps the old notes.xml as notes.xml.bak for
            // Load to fall back on; on the first save there is nothing to replace, so the temp
            // file is renamed.
            if (File.Exists(PathName)) File.Replace(temp, PathName, PathName + ".bak");
            else File.Move(temp, PathName);
        }
    }
}
