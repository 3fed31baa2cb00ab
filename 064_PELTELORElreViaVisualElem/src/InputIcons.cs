/*
 * Exposes four small variable icons, each loaded by resource name through the engine's resource
 * manager with InputIcons as the locating type. Each read asks the resource manager again, because
 * nothing is cached here. It also provides a plain holder that pairs a text ID path with its text
 * path for ILocalizableTextPaths.
 */
using System.Drawing;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem
{
    internal static class InputIcons
    {
        public static Icon InputBoxSmallIcon
        {
            // The resource name is the full embedded name under the Resources folder of this
            // namespace, so renaming or moving the file breaks the lookup.
            get { return (Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputIcons), "PELTELOR.ElreVia.VisualElem.Resources.VarInputSmall.ico"); }
        }

        public static Icon VarSmallIcon
        {
            get { return (Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputIcons), "PELTELOR.ElreVia.VisualElem.Resources.VarSmall.ico"); }
        }

        public static Icon VarInOutSmallIcon
        {
            get { return (Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputIcons), "PELTELOR.ElreVia.VisualElem.Resources.VarInOutSmall.ico"); }
        }

        public static Icon VarOutputSmallIcon
        {
            get { return (Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputIcons), "PELTELOR.ElreVia.VisualElem.Resources.VarOutputSmall.ico"); }
        }
    }

    /// <summary>
    /// Helper class
    /// holds a text ID path and the corresponding text path
    /// </summary>
    internal class LocalizableTextPaths : ILocalizableTextPaths
    {
        private string _stTextIDPath;
        private string _stTextPath;
        /// <summary>
        /// Both paths are stored as given, with no checks; null is kept as null.
        /// </summary>
        internal LocalizableTextPaths(string stTextIDPath, string stTextPath)
        {
            _stTextIDPath = stTextIDPath;
            _stTextPath = stTextPath;
        }

        public string TextIDPath
        {
            get { return _stTextIDPath; }
        }

        public string TextPath
        {
            get { return _stTextPath; }
        }
    }
}
