/*
 * Checks that Store keeps the previous save as a fallback: after two saves, Load returns the newer
 * notebook, and once the main file is corrupted it returns the older one from the ".bak" file
 * beside it. When both files are unreadable, Load gives an empty notebook whose X is -1.
 */
using System.IO;
using Xunit;

namespace StickyStudio.Tests
{
    public class StoreTests
    {
        [Fact]
        public void SavedNotebookComesBackAndBrokenFilesFallBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Store.PathName = Path.Combine(folder, "notes.xml");
            Store.Save(new Notebook { Index = 1, Notes = { new Note { Name = "first" }, new Note { Name = "second", Theme = "Neon", FontSize = 24 } } });
            // This second save must move the first notebook into the ".bak" file, which the
            // fallback below depends on.
            Store.Save(new Notebook { Notes = { new Note { Name = "newer" } } });

            Notebook loaded = Store.Load();
            Assert.Equal("newer", Assert.Single(loaded.Notes).Name);

            // Truncated XML in the main file sends Load to the backup, which holds the first
            // notebook with its Index, Theme and FontSize.
            File.WriteAllText(Store.PathName, "<Notebook><broken");
            loaded = Store.Load();
            Assert.Equal(1, loaded.Index);
            Assert.Equal(new[] { "first", "second" }, loaded.Notes.ConvertAll(n => n.Name));
            Assert.Equal("Neon", loaded.Notes[1].Theme);
            Assert.Equal(24F, loaded.Notes[1].FontSize);

            File.WriteAllText(Store.PathName + ".bak", "not xml");
            loaded = Store.Load();
            Assert.Empty(loaded.Notes);
            // With no readable file, the notebook is the default one, so X -1 is its unset
            // position.
            Assert.Equal(-1, loaded.X);
        }
    }
}
