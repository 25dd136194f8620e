/*
 * Builds a new Icon from the embedded AppIcon resource on every call.
 */
using System.Drawing;

namespace StickyStudio
{
    internal static class Artwork
    {
        public static Icon AppIcon()
        {
            using (var resource = typeof(Artwork).Assembly.GetManifestResourceStream("AppIcon"))
                return new Icon(resource);
        }
    }
}
