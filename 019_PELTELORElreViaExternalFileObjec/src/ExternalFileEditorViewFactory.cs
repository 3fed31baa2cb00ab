/*
 * Opens an external-file object in the program the shell associates with its file, instead of
 * showing an in-application editor, and supplies the name, description and icons for that view.
 * Create fetches the stub's metaobject for reading, takes its file reference and hands the edit
 * path to ShellExecute. A failed launch or a missing reference ends in an error message rather
 * than an exception. AcceptsObjectType limits the factory to external-file objects without
 * embedded types, and the two per-object icon methods both go through GetIcon, differing only in
 * its size flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.ElreVia.ExternalFileObject
{
	[TypeGuid("{05BF6522-82CA-4331-95A5-EA41C8BAFF8F}")]
	public partial class ExternalFileEditorViewFactory : IExternalEditorViewFactory, IHasDynamicIcons
	{
        /// <summary>
        /// P/Invoke binding to the shell's SHGetFileInfo with ANSI string marshalling;
        /// SuppressUnmanagedCodeSecurity skips the unmanaged-code permission stack walk on each
        /// call.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Ansi)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr SHGetFileInfo(string pszPath, 
                uint dwFileAttributes, 
                ref SHFILEINFO psfi, 
                uint cbSizeFileInfo,
                uint uFlags);

        /// <summary>
        /// Throws only for a null stub; launch failures and missing references are reported through
        /// the message service instead.
        /// </summary>
        public void Create(IMetaObjectStub mos)
        {
            if (mos == null)
            {
                throw new ArgumentNullException("mos");
            }

            // The object is fetched read-only. The cast below throws InvalidCastException if the
            // stored object is not an IExternalFileObject, and the asserts check only in debug
            // builds.
            IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
            System.Diagnostics.Debug.Assert(metaObject != null);

            IExternalFileObject eFileObject = (IExternalFileObject)metaObject.Object;
            System.Diagnostics.Debug.Assert(eFileObject != null);

            IFileReference fileRef = eFileObject.FileReference;

            if (fileRef != null)
            {
                // A null verb lets the shell pick the file's default action, and the main frame
                // window is the owner for any UI the shell shows.
                int nRetVal = Shell32.ShellExecute(SystemInstances.FrameForm.Handle, null, fileRef.GetEditPath(), null, null, 1);
                // ShellExecute reports failure with return values of 32 or less, so any larger
                // value means the launch went ahead and nothing more is done.
                if (nRetVal <= 32) // see the "SHELLEXECUTEINFO" structure handling
                {
                    // translate error codes to appropriate message strings
                    string stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UnknownShellExecuteError");
                    // Each listed code picks its own resource string; for example, a return of 2
                    // shows ERROR_FILE_NOT_FOUND. Any other code, such as 1, keeps the
                    // UnknownShellExecuteError text loaded above.
                    switch (nRetVal)
                    {
                        case   0: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OutOfMemory"); break;
                        case   2: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ERROR_FILE_NOT_FOUND"); break;
                        case   3: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ERROR_PATH_NOT_FOUND"); break;
                        case  11: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ERROR_BAD_FORMAT"); break;
                        case   5: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_ACCESSDENIED"); break;
                        case  27: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_ASSOCINCOMPLETE"); break;
                        case  30: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_DDEBUSY"); break;
                        case  29: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_DDEFAIL"); break;
                        case  28: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_DDETIMEOUT"); break;
                        case  32: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_DLLNOTFOUND"); break;
                        case  31: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_NOASSOC"); break;
                        case   8: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_OOM"); break;
                        case  26: stText = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SE_ERR_SHARE"); break;   
                        default: break;
                    }

                    SystemInstances.Engine.MessageService.Error(stText);
                }
            }
            else
            {
                // The resource string is used as a format pattern, with the object's name as
                // argument 0.
                string stText = String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReferencedFileNotExisting"), mos.Name);
                SystemInstances.Engine.MessageService.Error(stText);  
            }
		}

		public bool AcceptsObjectType(System.Type objectItfType, System.Type[] embeddedObjectTypes)
		{
            // True only when the object interface is assignable to IExternalFileObject and the
            // embedded types are null or an empty array.
            return typeof(IExternalFileObject).IsAssignableFrom(objectItfType) && (embeddedObjectTypes == null || embeddedObjectTypes.Length == 0);
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ExternalFileObject.Resources.ExternalFileLarge.ico"); // PreTranslated
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ViewFactory_Description");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ViewFactory_Name");
			}
		}

		public Icon SmallIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ExternalFileObject.Resources.ExternalFileSmall.ico"); // PreTranslated
			}
		}

        /// <summary>
        /// Both per-object getters pass the stub to GetIcon, with false for the small icon and true
        /// for the large one.
        /// </summary>
        public Icon GetSmallIcon(IMetaObjectStub mos)
        {
            return GetIcon(mos, false);
        }

        public Icon GetLargeIcon(IMetaObjectStub mos)
        {
            return GetIcon(mos, true);
        }
	}
}
