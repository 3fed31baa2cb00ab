using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
    /// <summary>
    /// Factory for the task configuration editor
    /// </summary>
    [TypeGuid("{6A9ABA34-B09D-49ad-9563-DF41426A3701}")]
    public class TaskConfigEditorFactory : IModelessEditorViewFactory, IEditorViewFactory
    {
        private static readonly Guid GUID_TCOBJECT = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");
        private static readonly Guid GUID_TCEDITOR = new Guid("{00384AE8-6578-417f-8DA6-A948331DB309}");

        #region IEditorViewFactory Members

        /// <summary>
        /// Is the object supported by this factory
        /// </summary>
        /// <param name="objectItfType">object interface type</param>
        /// <param name="embeddedObjectItfTypes">the embedded object</param>
        /// <returns>It is supported</returns>
        public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
        {
            // Accepts only task configuration objects with nothing embedded; a null array and an
            // empty array both count as nothing embedded.
            return typeof(ITaskConfigObject).IsAssignableFrom(objectItfType)
                && (embeddedObjectItfTypes == null || embeddedObjectItfTypes.Length == 0);
        }

        /// <summary>
        /// the small icon
        /// </summary>
        public System.Drawing.Icon SmallIcon
        {
            get 
            {
                return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(
                                    this.GetType(), "PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskConfigEditor.ico" );
            }
        }

        /// <summary>
        /// The large icon, we simply use the small one
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            // Both sizes return the same icon, fetched through the resource manager on every
            // access.
            get { return SmallIcon; }
        }

        /// <summary>
        /// The name of the editor view
        /// </summary>
        public string Name
        {
            get 
            {
                // Name and description strings are looked up with the Resources type as key.
                return Core.SystemInstances.Engine.ResourceManager.GetString(
                                            typeof(Resources), "TaskConfigEditorFactoryName");
            }
        }

        /// <summary>
        /// description of the editor view
        /// </summary>
        public string Description
        {
            get 
            { 
                return Core.SystemInstances.Engine.ResourceManager.GetString(
                                            typeof(Resources), "TaskConfigEditorFactoryDescription" );
            }
        }

        /// <summary>
        /// create the editor view instance
        /// </summary>
        /// <returns>the editor view</returns>
        public IEditorView Create()
        {
            // Each call yields a new editor instance.
            return new TaskConfigEditor();
        }

        #endregion

        /// <summary>
        /// the type GUID of the task configuration editor
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                // Reads the attribute of TaskConfigEditor, not of this factory. That type must
                // carry a TypeGuidAttribute, or indexing the empty array throws.
                return ((TypeGuidAttribute)typeof(TaskConfigEditor).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            }
        }
    }
}
