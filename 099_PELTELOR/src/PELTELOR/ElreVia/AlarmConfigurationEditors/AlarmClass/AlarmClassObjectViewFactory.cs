using System;
using static PELTELOR.ElreVia.Core.SystemInstances;
using System.Drawing;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
    /// <summary>
    /// The ObjectViewFactory for {@link IAlarmClassObject}.
    /// </summary>
    [TypeGuid("{A6E13154-5D75-4260-B649-C6CA0E67203D}")]
    internal sealed class AlarmClassObjectViewFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// Creates a new <code>AlarmClassObjectEditorView</code> view.
        /// </summary>
        /// <returns> the created editorview</returns>
        public IEditorView Create()
        {
            // Every call creates a new view. No instance is shared between calls.
            return new AlarmClassObjectEditorView();
        }

        /// <summary>
        /// Is this view factory able to create a view for a certain type of object?
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="embeddedObjectTypes">Types of the embedded objects (will be checked in case
        /// that objectType is a container and no querying of embedded objects is possible).</param>
        /// <returns>
        /// true, if the object type is an {@link IAlarmClassObject}
        /// and it isn't an {@link IAlarmClassTemplateObject}(The exact match).
        /// </returns>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Any type that also implements IAlarmClassTemplateObject is rejected. Such types are
            // accepted by AlarmClassTemplateObjectViewFactory instead, so each type matches
            // exactly one of the two factories.
            return typeof(IAlarmClassObject).IsAssignableFrom(objectType) &&
                   !typeof(IAlarmClassTemplateObject).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Gets a large icon for this item type (e.g. for visualization in lists, catalogs, or the "Find" dialog box).
        /// </summary>
        /// <value>The large icon or null if no icon is available.</value>
        public Icon LargeIcon
        {
            // No separate large icon exists, so the small one is returned.
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description of this object.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return Strings.AlarmClassObjectEditor_Description; }
        }

        /// <summary>
        /// Gets the formal name of this item type (e.g. "Visualization").
        /// </summary>
        /// <value>The name of this item type.</value>
        public string Name
        {
            get { return Strings.AlarmClassObject_Name; }
        }

        /// <summary>
        /// Gets a small icon for this item type (e.g. for the object tree view).
        /// </summary>
        /// <value>The small icon or null if no icon is available.</value>
        public Icon SmallIcon
        {
            // The icon is looked up by its embedded resource name on each access. Renaming the
            // resource file breaks this lookup.
            get { return Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmClassSmall.ico"); }
      }
    }
}
