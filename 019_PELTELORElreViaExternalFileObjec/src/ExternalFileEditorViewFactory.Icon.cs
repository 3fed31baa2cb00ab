using System;
using System.Drawing;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.ElreVia.ExternalFileObject
{
	public partial class ExternalFileEditorViewFactory
	{
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;

        [DllImport("User32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The shell's icon of the referenced file; the factory's own icon where the object has no
        /// file reference or the shell gives no icon.
        /// </summary>
        private Icon GetIcon(IMetaObjectStub mos, bool bLarge)
        {
            Icon ownIcon = bLarge ? LargeIcon : SmallIcon;
            if (mos == null)
            {
                return ownIcon;
            }

            IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
            IExternalFileObject2 eFileObject = (metaObject != null) ? metaObject.Object as IExternalFileObject2 : null;
            Exception ex;
            IFileReference fileRef = (eFileObject != null) ? eFileObject.TryGetFileReference(out ex) : null;
            if (fileRef == null)
            {
                return ownIcon;
            }

            SHFILEINFO info = new SHFILEINFO();
            IntPtr result = SHGetFileInfo(fileRef.GetAbsolutePath(false), 0, ref info, (uint)Marshal.SizeOf(info),
                SHGFI_ICON | (bLarge ? SHGFI_LARGEICON : SHGFI_SMALLICON));
            if (result == IntPtr.Zero || info.hIcon == IntPtr.Zero)
            {
                return ownIcon;
            }

            // The icon is copied, so the shell's handle can be destroyed at once.
            Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
            return icon;
        }
	}
}
