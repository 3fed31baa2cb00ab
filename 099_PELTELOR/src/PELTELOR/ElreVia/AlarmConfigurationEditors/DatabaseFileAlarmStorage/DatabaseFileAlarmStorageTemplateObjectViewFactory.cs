/*
 * Factory that offers the template editor view for any object type assignable to
 * IDatabaseFileAlarmStorageTemplateObject, judging by the object type alone and ignoring the
 * embedded types. Its name and description come from localized strings. Like the view, it loads
 * the template icon by resource name and reuses it as the large icon.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;


using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.AlarmConfigurationObjects;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
	[TypeGuid("{EE7354EF-1496-4F50-A8C2-C76C519CAE89}")]
	internal sealed class DatabaseFileAlarmStorageTemplateObjectViewFactory : IModelessEditorViewFactory, IEditorViewFactory
	{
		#region IEditorViewFactory Members

		public IEditorView Create()
		{
			// Each call builds a new view, which in turn creates its own controller.
			return new DatabaseFileAlarmStorageTemplateObjectEditorView();
		}

		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return typeof(IDatabaseFileAlarmStorageTemplateObject).IsAssignableFrom(objectType);
		}

		#endregion
		#region IObjectViewFactory Members

		public Icon LargeIcon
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
				return Strings.DatabaseFileAlarmStorageTemplateObjectEditor_Description;
			}
		}

		public string Name
		{
			get
			{
				return Strings.DatabaseFileAlarmStorageTemplateObject_Name;
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmStorageTemplateSmall.ico");
			}
		}

		#endregion
	}
}
