/*
 * Shows and edits a task's freewheeling parameters by returning that list from the task given to
 * GetInstances.
 */
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskEditor
{
	public class FreewheelingParameterWindow : TaskParameterWindow
	{
		public FreewheelingParameterWindow()
			: base(null)
		{
		}
		
		protected override IParamInstanceList GetInstances( ITaskObject task )
		{
			System.Diagnostics.Debug.Assert( task != null );
			return task.FreewheelingParameters;
		}
	}
}
