// Part of the stand-in for the platform: the engine's access to the resources of the parts.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Core
{
    public interface IResourceManager
    {
        /// <summary>A string of the resources whose base name is the type's full name.</summary>
        string GetString(Type type, string stName);

        /// <summary>An icon embedded in the type's assembly under the given name, or null.</summary>
        Icon GetIcon(Type type, string stResourceName);

        Bitmap GetBitmap(Type type, string stResourceName);

        /// <summary>A cursor embedded in the type's assembly under the given name, or null.</summary>
        System.Windows.Forms.Cursor GetCursor(Type type, string stResourceName);
    }
}
