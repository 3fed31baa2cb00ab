/*
 * Shows and edits a task's interval parameters by returning that list from the task given to
 * GetInstances.
 */
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
	public class IntervalParameterWindow : TaskParameterWindow
	{
		public IntervalParameterWindow()
			: base(null)
		{	
		}
		
		protected override IParamInstanceList GetInstances( ITaskObject task )
		{
			System.Diagnostics.Debug.Assert( task != null );
			return task.IntervalParameters;
		}
	}
}
