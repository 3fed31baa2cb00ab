/*
 * Lets the host create data source editors. Create returns a new, still unbound DataSourceEditor
 * on each call, and it needs SetObject before its object can be fetched. AcceptsObjectType accepts
 * any type assignable to IDataSourceObject. Icons and texts come from the engine resource manager,
 * and the icons use the same resource names as the editor's.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Text;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DataSourceEditor
{
    [TypeGuid("{2FA0B4A2-CB9A-461c-AF1B-BDDE9EE6F7CD}")]
    public class DataSourceEditorViewFactory : IModelessEditorViewFactory
    {
        #region IEditorViewFactory Members

        
        public IEditorView Create()
        {
            return new DataSourceEditor();
        }
        
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // embeddedObjectTypes plays no part here, so a null array is accepted too.
            return typeof(IDataSourceObject).IsAssignableFrom(objectType);
        }
        
        public Icon LargeIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.DataSourceLarge.ico");
                
            }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DataSourceEditor_Description"); }
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DataSourceEditor_Name"); }
        }

        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DataSourceEditor.Resources.DataSourceSmall.ico");
            }
        }

        #endregion
    }
}
