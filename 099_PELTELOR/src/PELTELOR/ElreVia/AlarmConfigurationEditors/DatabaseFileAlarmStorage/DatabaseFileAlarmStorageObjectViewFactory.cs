namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
	using System;
	using System.Drawing;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;
    using PELTELOR.ElreVia.Core.Components;

    using PELTELOR.ElreVia.AlarmConfigurationObjects;

	/// <summary>
	/// The TypeGuid gives this factory a fixed identifier that does not depend on its class name.
	/// </summary>
	[TypeGuid("{C8783216-8168-4630-8E9F-5F652EF672D8}")]
	sealed class DatabaseFileAlarmStorageObjectViewFactory : IModelessEditorViewFactory
	{
		#region IEditorViewFactory implementation
		/// <summary>
		/// Returns a new view instance
		/// </summary>
		/// <returns>The new view</returns>
		public IEditorView Create()
		{
			return new DatabaseFileAlarmStorageObjectEditorView();
		}


		/// <summary>
        /// Determines whether the given <paramref name="objectType"/> can be edited with this factory.
        /// </summary>
        /// <param name="objectType">The object type to be edited</param>
        /// <param name="embeddedObjectTypes">The types of embedded objects</param>
        /// <returns>True if the object can be handled, false otherwise</returns>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
            // Template objects also implement IDatabaseFileAlarmStorageObject, but this factory
            // excludes them. embeddedObjectTypes is not consulted.
            return typeof(IDatabaseFileAlarmStorageObject).IsAssignableFrom(objectType)
                && !typeof(IDatabaseFileAlarmStorageTemplateObject).IsAssignableFrom(objectType);
          }

        /// <summary>
        /// The large icon is the same image as the small one.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// The description of this factory
        /// </summary>
        public string Description
        {
            get { return Strings.DatabaseFileAlarmStorageObjectEditor_Description; }
        }

        /// <summary>
        /// The name of this factory
        /// </summary>
        public string Name
        {
            get { return Strings.DatabaseFileAlarmStorageObject_Name; }
        }

        public Icon SmallIcon
        {
            // The icon is looked up by its full resource name. Renaming the .ico file or its
            // resource namespace breaks the lookup.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmStorageFilesystemSmall.ico"); }
        }
		#endregion
	}
}
