/*
 * Registers the task editor with the host. The factory accepts only object types assignable to
 * ITaskObject that carry no embedded types. It supplies icons and a localized name and description
 * from resources, and builds a new TaskEditor on each Create call.
 */
using System;
using System.Drawing;


using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TaskEditor
{
	[TypeGuid("{B87A9D29-C3C6-45af-BB46-0E848D4F33C9}")]
	public class TaskEditorFactory: IModelessEditorViewFactory
	{
	#region IEditorViewFactory Members

		public System.Boolean AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
		{
			// For example, ITaskObject with a null or empty embedded array is accepted, while any
			// non-empty embedded array is refused.
			return typeof(PELTELOR.ElreVia.TaskConfig.ITaskObject).IsAssignableFrom(objectItfType) && 
				(embeddedObjectItfTypes == null || embeddedObjectItfTypes.Length == 0);
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.TaskEditor.TaskEditorSmallIcon.ico");
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.TaskEditor.TaskEditorLargeIcon.ico");
			}
		}

		public System.String Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TaskEditorFactoryName");
			}
		}

		public System.String Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TaskEditorFactoryDescription");
			}
		}

		public IEditorView Create()
		{
			return new TaskEditor();
		}

	#endregion
		
		public static Guid TypeGuid
		{
			get
			{
				// The GUID comes from TaskEditor's attribute, not the factory's. Indexing [0]
				// throws if TaskEditor declares none, and inherit=false ignores base classes.
				TypeGuidAttribute attr = (TypeGuidAttribute)typeof(TaskEditor).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0];
				return attr.Guid;
			}
		}
	}
}
