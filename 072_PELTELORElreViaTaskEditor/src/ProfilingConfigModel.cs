/*
 * Adapts a profiler call tree to the tree table as a model, consisting of columns plus one root
 * ProfilingConfigNode that recursively wraps the whole tree. With a call tree there are three
 * columns: the element name and checkboxes for profile and coverage. Without one there is only the
 * name column and a single placeholder row asking for a build. Nodes reach the editor, the task
 * and the profiler through this model's accessors, and they use I18N for localized messages.
 */
using System;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TaskConfig;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Model per CallTree für den DataViewer
	/// </summary>
	internal class ProfilingConfigModel : AbstractTreeTableModel
	{
        private TaskEditor			    _editor;
        private ITaskObject             _task;
		private IProfilingInfoNode		_root;
		private TreeTableView			_view;
		private Profiler				_profiler;

        public ProfilingConfigModel(TaskEditor editor, ITaskObject task, IProfilingInfoNode node, TreeTableView view, Profiler profiler)
		{
			_editor = editor;
			_task = task;
			_root = node;
			_view = view;
            _profiler = profiler;
			
			// A null node means the profiler has no call tree for this task. Only in that case is
			// the one-column placeholder shown instead of the checkbox columns.
			if (_root != null)
			{
				base.UnderlyingModel.AddColumn( "POU",
											   HorizontalAlignment.Left,
											   LabelTreeTableViewRenderer.NormalString,
											   TextBoxTreeTableViewEditor.TextBox,
											   false );
				base.UnderlyingModel.AddColumn( I18N("ColumnProfile"),
											   HorizontalAlignment.Left,
											   CheckBoxTreeTableViewRenderer.CheckBox,
											   CheckBoxTreeTableViewEditor.CheckBox,
											   true );
				base.UnderlyingModel.AddColumn( I18N("ColumnCoverage"),
											   HorizontalAlignment.Left,
											   CheckBoxTreeTableViewRenderer.CheckBox,
											   CheckBoxTreeTableViewEditor.CheckBox,
											   true );
				Refill();
			}
			else
			{
					base.UnderlyingModel.AddColumn( "POU",
											   HorizontalAlignment.Left,
											   LabelTreeTableViewRenderer.NormalString,
											   TextBoxTreeTableViewEditor.TextBox,
											   false );
				// The placeholder info node has an empty child array, so the node constructor's
				// recursion stops at once and exactly one row appears.
				IProfilingInfoNode infoNode = new ProfilingInfoNode("<please build application first>", Guid.Empty, new string[]{});
				base.UnderlyingModel.AddRootNode( new ProfilingConfigNode(_view, infoNode, this, null, null) );
			}
		}

		/// <summary>
		/// Clearing first keeps a repeated call from adding the tree twice. With a null call tree
		/// the model is left with no rows.
		/// </summary>
		private void Refill()
		{
			base.UnderlyingModel.ClearRootNodes();
			if (_root == null)
			{
				return;
			}
			// Passing null as root and parent makes the new node its own root, which its whole
			// subtree then shares.
			base.UnderlyingModel.AddRootNode( new ProfilingConfigNode(_view, _root, this, null, null) );
		}

		public TreeTableView View
		{
			get	{ return _view; }
		}

		public TaskEditor Editor
		{
			get{ return _editor; }
		}

        public Profiler GetProfiler()
        {
            return _profiler;
        }

        public ITaskObject GetTask()
        {
            return _task;
        }

		/// <summary>
		/// Looks up st as a key in the Strings resources through the engine's resource manager, for
		/// column headers and the profiling-conflict message.
		/// </summary>
		public static string I18N(string st)
		{
			return Engine.ResourceManager.GetString( typeof(Strings), st );
		}
	}
}
