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
    /// The ObjectViewFactory for {@link IAlarmClassTemplateObject}.
    /// </summary>
    [TypeGuid("{DF8BA1F9-8D8B-4BCB-B433-8A1BA59728EF}")]
    internal sealed class AlarmClassTemplateObjectViewFactory : IModelessEditorViewFactory
    {
        /// <summary>
        /// Every call creates a new template view.
        /// </summary>
        public IEditorView Create()
        {
            return new AlarmClassTemplateObjectEditorView();
        }

        /// <summary>
        /// Is this view factory able to create a view for
        /// a certain type of object?
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="embeddedObjectTypes">Types of the embedded objects (will
        /// be checked in case that objectType is a container and no querying of
        /// embedded objects is possible).</param>
        /// <returns>true, if the object type is an {@link IAlarmClassTemplateObject}.</returns>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // This check is the exact counterpart of the exclusion in AlarmClassObjectViewFactory,
            // so template types are opened only by this factory.
            return typeof(IAlarmClassTemplateObject).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Gets a large icon for this item type (e.g. for visualization in
        /// lists, catalogs, or the "Find" dialog box).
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
            get { return Strings.AlarmClassTemplateObjectEditor_Description; }
        }

        /// <summary>
        /// Gets the formal name of this item type (e.g. "Visualization").
        /// </summary>
        /// <value>The name of this item type.</value>
        public string Name
        {
            get { return Strings.AlarmClassTemplateObject_Name; }
        }

        /// <summary>
        /// Gets a small icon for this item type (e.g. for the object tree view).
        /// </summary>
        /// <value>The small icon or null if no icon is available.</value>
        public Icon SmallIcon
        {
            // The icon is looked up by its embedded resource name on each access. Renaming the
            // resource file breaks this lookup.
            get { return Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmClassTemplateSmall.ico"); }
        }
    }
}
