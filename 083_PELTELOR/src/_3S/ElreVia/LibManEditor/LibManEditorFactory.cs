using System;
using System.Text;
using System.Resources;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.Views;



namespace PELTELOR.ElreVia.LibManEditor
{
    /// <summary>
    /// Implements an editor factory for the LibMan Editor
    /// </summary>
    [TypeGuidAttribute("{E1825ADC-A79C-4e8e-8793-08D62D84BE5B}")]
    public class LibManEditorFactory : IModelessEditorViewFactory
    {
        #region IModelessEditorViewFactory Members

        /// <summary>
        /// Determines whether this editor accepts a type of object for editing.
        /// </summary>
		public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
		{
			// Accepts only library list objects with no embedded object types; a null array and an
			// empty array both count as none.
			return typeof(ILibManObject).IsAssignableFrom(objectItfType) && (embeddedObjectItfTypes == null || embeddedObjectItfTypes.Length == 0);
		}

        #endregion


        #region IEditorViewFactory Members

        /// <summary>
        /// Returns the small icon which represents the factory.
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.LibManEditorSmall.ico");
            }
        }


        /// <summary>
        /// Returns the large icon which represents the factory.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get
            {
                // There is no separate large icon, so the small one is used for both sizes.
                return SmallIcon;
            }
        }


        /// <summary>
        /// Returns the name of the factory.
        /// </summary>
        public string Name
        {
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManEditorFactory_Name");
			}
		}


        /// <summary>
        /// Returns the description of the factory.
        /// </summary>
        public string Description
        {
            get
            {
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibManEditorFactory_Description");
            }
        }


        /// <summary>
        /// Creates a new view instance.
        /// </summary>
        public IEditorView Create()
        {
            // Each call returns a new LibManControl.
            return new LibManControl();
        }

        #endregion


        #region Static Definitions

        /// <summary>
        /// Returns the type GUID.
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                // Reads the GUID from the TypeGuidAttribute declared on this class. Index 0 exists
                // because the class carries that attribute.
                object[] itfs = typeof(LibManEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false);
                TypeGuidAttribute attribute = (TypeGuidAttribute)itfs[0];
                return attribute.Guid;
            }
        }
        #endregion
    }
}
