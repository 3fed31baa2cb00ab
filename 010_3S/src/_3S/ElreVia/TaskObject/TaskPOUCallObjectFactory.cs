/*
 * Describes and creates POU-call entries under a task, sharing one TaskCallObjectWizardPage.
 * AcceptsParentObject admits only objects that implement ITaskObject, checked by interface name.
 * It resets the page's task and comment, then hands the task to the page so its input assistant
 * can use that task's project and guid. Create returns an object whose id is -1; ObjectCreated
 * does nothing, and the base name is empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TaskObject
{
	[TypeGuid("{CD5EEA51-2345-4427-9CE7-07DDAF7C7080}")]
	public class TaskPOUCallObjectFactory : IObjectFactory
	{
		private static readonly Guid GUID_NAMESPACE = new Guid("{8D5C2E3E-9DBB-4813-8345-4F93F354D86F}");

		public Guid Namespace
		{
			get { return GUID_NAMESPACE; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TaskPOUCallObjectDefaultName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TaskPOUCallObjectDescription"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.TaskObject.POUCallSmall.ico"); }
		}

		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.TaskObject.POUCallLarge.ico"); }
		}

		public Control WizardPage
		{
			get
			{
				return _wizard;
			}
		}
		/// <summary>
		/// Reused across creations; AcceptsParentObject resets its task and comment each time.
		/// </summary>
		TaskCallObjectWizardPage _wizard = new TaskCallObjectWizardPage();

		public Control ObjectNameControl
		{
			get
			{
				return _wizard.NameControl;
			}
		}

		public string ObjectBaseName
		{
			get
			{
				// No base name is offered, so the name comes from the wizard page's name box.
				return string.Empty;
			}
		}

		public IObject Create()
		{
			TaskPOUCallObject task = (TaskPOUCallObject)ComponentManager.Singleton.CreateInstance(TaskPOUCallObject.TypeGuid);
			// The id starts at -1, matching the -1 defaults in ParamInstance.
			task.Id = -1;
			return task;
		}

		public IObject Create(string[] stBatchArguments)
		{
			return Create();
		}

		/// <summary>
		/// No steps run after creation.
		/// </summary>
		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			// Cleared first, so a null or rejected parent leaves no task or comment from an
			// earlier call on the page.
			_wizard.CurrentTask = null;
			_wizard.Comment = string.Empty;
			if (parentObject != null)
			{
				if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskObject).FullName))
				{
					_wizard.CurrentTask = (ITaskObject)parentObject;
				}
				return ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskObject).FullName);
			}
			return false;
		}

		public Type ObjectType
		{
			get { return typeof(TaskPOUCallObject); }
		}

		public Type[] EmbeddedObjectTypes
		{
			get 
			{
                return null;
			}
		}

	}
}
