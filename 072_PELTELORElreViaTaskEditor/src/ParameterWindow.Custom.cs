/*
 * Binds parameter tables to a task's parameter lists. TaskParameterWindow stores the active task
 * and rebuilds its table whenever the task changes. Each subclass chooses which list of the task
 * the base window reads and edits: custom parameters or event parameters.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Menus;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.TaskEditor
{
	public abstract class TaskParameterWindow : ParameterWindow
	{
		protected ITaskObject _task;
		
		public TaskParameterWindow(TaskEditor editor)
			: base (editor)
		{
		}

		public void SetActiveTask(ITaskObject task)
		{
			// RebuildTable reads instances through the editor's object, not through _task, so the
			// editor has to be set before this call.
			_task = task;
			RebuildTable();
		}
	}

	public class CustomParameterWindow : TaskParameterWindow
	{
		public CustomParameterWindow(TaskEditor editor)
			: base (editor)
		{
		}

		protected override IParamInstanceList GetInstances(ITaskObject task)
		{
			return task.CustomParameters;
		}
	}

	public class EventParameterWindow : TaskParameterWindow
	{
		public EventParameterWindow()
			: base (null)
		{
		}

		protected override IParamInstanceList GetInstances(ITaskObject task)
		{
			return task.EventParameters;
		}
	}
}
