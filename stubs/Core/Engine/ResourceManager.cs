// Part of the stand-in for the platform: the engine's resource manager over the parts' own
// resources. Strings come from the .resources named after the type; icons and bitmaps are streams
// embedded in the type's assembly. What a part doesn't hold gives null.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;

namespace PELTELOR.ElreVia.Core.Engine
{
    internal class ResourceManager : IResourceManager
    {
        private readonly Dictionary<Type, System.Resources.ResourceManager> _managers = new Dictionary<Type, System.Resources.ResourceManager>();

        private System.Resources.ResourceManager For(Type type)
        {
            lock (_managers)
            {
                System.Resources.ResourceManager rm;
                if (!_managers.TryGetValue(type, out rm))
                    _managers[type] = rm = new System.Resources.ResourceManager(type.FullName, type.Assembly);
                return rm;
            }
        }

        public string GetString(Type type, string stName)
        {
            try
            {
                return For(type).GetString(stName);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        public object GetObject(Type type, string stName)
        {
            try
            {
                return For(type).GetObject(stName);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        public Icon GetIcon(Type type, string stResourceName)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
                return stream == null ? null : new Icon(stream);
        }

        public Bitmap GetBitmap(Type type, string stResourceName)
        {
            Stream stream = type.Assembly.GetManifestResourceStream(stResourceName);
            return stream == null ? null : new Bitmap(stream);
        }

        public System.Windows.Forms.Cursor GetCursor(Type type, string stResourceName)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
                return stream == null ? null : new System.Windows.Forms.Cursor(stream);
        }
    }
}
