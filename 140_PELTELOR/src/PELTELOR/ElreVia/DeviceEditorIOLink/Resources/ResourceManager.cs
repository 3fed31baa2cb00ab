/*
 * Loads manifest resources of the executing assembly and hands them back as a raw stream, an Icon
 * or an Image.
 */
using System.IO;
using System.Reflection;
using System.Drawing;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Resources
{
    /// <summary>
    /// All three helpers resolve names under "PELTELOR.ElreVia.DeviceEditorIOLink.", for example
    /// "Resources.IO-Link_Device.ico".
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// Returns null when no resource has that name; the caller owns the returned stream and
        /// must dispose it.
        /// </summary>
        public static Stream GetStreamFromResource(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream("PELTELOR.ElreVia.DeviceEditorIOLink." + name);
            return stream;
        }

        public static Icon GetIconFromResource(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream("PELTELOR.ElreVia.DeviceEditorIOLink." + name);
            // A missing resource gives null instead of an exception.
            if (stream == null)
            {
                return null;
            }
            using (stream)
            {
                Icon image = new Icon(stream);
                return image;
            }
        }

        public static Image GetImageFromResource(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream("PELTELOR.ElreVia.DeviceEditorIOLink." + name);
            if (stream == null)
            {
                return null;
            }
            // The stream stays open here because the Image may keep reading from it.
            Image image = Image.FromStream(stream);
            return image;
        }
    }
}
