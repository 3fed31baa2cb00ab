/*
 * Supplies the modal settings dialog to the view framework and tells it which object types the
 * dialog can edit. Create returns a new, unbound WorkspaceEditor. AcceptsObjectType compares an
 * object type's TypeGuidAttribute with a fixed GUID. The display name, description and icons are
 * read from the engine resource manager.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.WorkspaceObject;

namespace PELTELOR.ElreVia.WorkspaceEditor
{
	#region factory
	[TypeGuidAttribute("{9608014A-12E8-484f-89E1-B58D093A6252}")]
	public class WorkspaceEditorFactory : IModalEditorViewFactory, IEditorViewFactory
	{		


	    #region IModalEditorViewFactory members

        public IModalEditorView Create()
        {
            // Until SetObject is called, the returned editor's project handle is 0 and its object
            // GUID is empty.
            return new WorkspaceEditor();
        }
       
        #endregion

        #region IEditorViewFactory Members

        private static readonly Guid GUID_WORKSPACEOBJECT = new Guid("{8753FE6F-4A22-4320-8103-E553C4FC8E04}");
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            TypeGuidAttribute attr = null;
            if (objectType != null)
            {
                // Attributes inherited from base types count, and only the first one returned is
                // checked.
                Object[] attrs = objectType.GetCustomAttributes(typeof(TypeGuidAttribute), true);
                if (attrs != null && attrs.Length > 0)
                {
                    attr = attrs[0] as TypeGuidAttribute;
                }
            }

            // All three conditions must hold; for example, a matching type with one embedded type
            // is rejected, while a null or empty embedded array is accepted.
            return 
                attr != null &&
                attr.Guid == WorkspaceEditorFactory.GUID_WORKSPACEOBJECT &&
                (embeddedObjectTypes == null || embeddedObjectTypes.Length == 0);
        }

        public Icon LargeIcon
        {
            get
            {
                return
                    SystemInstances.Engine.ResourceManager.GetIcon(
                        this.GetType(),
                        "PELTELOR.ElreVia.WorkspaceEditor.Resources.WorkspaceLarge.ico");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WWorkspaceEditorFactory_Description");
            }
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WWorkspaceEditorFactory_Name");
            }
        }

        public Icon SmallIcon
        {
            get
            {
                return
                    SystemInstances.Engine.ResourceManager.GetIcon(
                        this.GetType(),
                        "PELTELOR.ElreVia.WorkspaceEditor.Resources.WorkspaceSmall.ico");
            }
        }

        #endregion
	}
	#endregion
}
