using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace AltaRo.Framework.Converters
{
    /// <summary>
    /// Turns the images an assembly was built with into bytes, so they can be stored with a test.
    /// </summary>
    public class BinaryToImageConverter
    {
        /// <summary>
        /// Reads "/Assembly;component/path". The build keeps such images in the assembly's
        /// "Assembly.g.resources" under the lower-case path.
        /// </summary>
        public static byte[] UriSourceToBinaryImage(string uriSource)
        {
            var parts = uriSource.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var assembly = Assembly.Load(parts[0]);
            using (var resources = new ResourceSet(assembly.GetManifestResourceStream(parts[0] + ".g.resources")))
            using (var image = (Stream)resources.GetObject(parts[1].ToLowerInvariant()))
            using (var bytes = new MemoryStream())
            {
                image.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
