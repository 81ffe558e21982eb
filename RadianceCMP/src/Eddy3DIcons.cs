using System;
using System.Drawing;
using System.Linq;

namespace Radiance.GUI
{
    /// <summary>Component icons embedded in this assembly.</summary>
    public static class Eddy3DIcons
    {
        /// <summary>
        /// The icon embedded as Icons/{letters and digits of the name}.png, or null where none is.
        /// </summary>
        public static Bitmap For(string componentName)
        {
            var assembly = typeof(Eddy3DIcons).Assembly;
            string file = ".Icons." + new string(componentName.Where(char.IsLetterOrDigit).ToArray()) + ".png";
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(file, StringComparison.OrdinalIgnoreCase));
            if (resource == null) return null;
            // GDI+ reads a bitmap's stream lazily, so the copy is what outlives the stream.
            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var image = new Bitmap(stream))
                return new Bitmap(image);
        }
    }
}
