/*
 * Tells the editor framework that alarm group objects are edited in AlarmGroupObjectEditorView. It
 * also supplies the name, description and icon shown for that editor. Create returns a new view on
 * each call, and AcceptsObjectType decides which objects the factory applies to.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup
{
    // Attribute defines type guid of AlarmGroupObjectViewFactory class
    [TypeGuidAttribute("{58585B75-F2B6-4350-BDB4-8AEE170633A0}")]
    internal sealed class AlarmGroupObjectViewFactory : IModelessEditorViewFactory
    {
        #region ### IEditorViewFactory ###

        public IEditorView Create()
        {
            return new AlarmGroupObjectEditorView();
        }

        /// <summary>
        /// Accepts any type that implements or derives from IAlarmGroupObject; the embedded types
        /// are not consulted.
        /// </summary>
        public bool AcceptsObjectType(System.Type objectType, System.Type[] embeddedObjectTypes)
        {
            return typeof(IAlarmGroupObject).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Returns the same icon as SmallIcon, fetched again from the resource manager on each
        /// read.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return this.SmallIcon;
            }
        }

        public string Description
        {
            get
            {
                return Strings.AlarmGroupObjectEditor_Description;
            }
        }

        public string Name
        {
            get
            {
                return Strings.AlarmGroupObject_Name;
            }
        }

        // Get small icon

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(
                    this.GetType(),
                    "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmGroupSmall.ico");
            }
        }

        #endregion
    }
}
