/*
 * A user control that shows a task's profiler call tree in a tree table, with per-element profile
 * and coverage checkboxes. SetObject gets the profiler from the profiler manager and subscribes to
 * its CalltreeChanged event. Each such event rebuilds the view for the editor's current task
 * through ShowTask. ShowTask wraps the call tree in a new ProfilingConfigModel and expands every
 * row. The subscription is removed when the profiler is replaced, in TreatHandleDestroyed and in
 * Dispose.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TaskEditor
{
	public class ProfilerConfigWindow : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		private TaskEditor					_editor;
		private TreeTableView				_configView;
		/// <summary>
		/// The profiler this window listens to. It stays null until SetObject finds one, and
		/// ShowTask needs it set.
		/// </summary>
		Profiler							_profiler;

		public ProfilerConfigWindow(TaskEditor editor)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			_editor = editor;
			_profiler = null;
		}

        private void OnCalltreeChanged(Object sender, EventArgs e)
        {
            ShowTask(_editor.GetTaskToRead());
        }

        /// <summary>
        /// The profiler is chosen by nProjectHandle and the parent object guid of the editor's task
        /// configuration; objectGuid is not read. A null result, or the profiler already held,
        /// leaves the subscription unchanged.
        /// </summary>
        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            ITaskConfigObject taskConfigObject = _editor.GetTaskConfigObjectToRead();
            IMetaObject taskConfigMetaObject = taskConfigObject.MetaObject;
            IProfilerManager profilerMgr = (IProfilerManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IProfilerManager).FullName);

            IProfiler profiler = profilerMgr.GetProfiler(taskConfigMetaObject.ParentObjectGuid, nProjectHandle);
            if (profiler != _profiler && profiler != null)
            {
                // Unsubscribing the old profiler first keeps a replaced profiler from still
                // triggering rebuilds of this view.
                if (_profiler != null)
                {
                    _profiler.CalltreeChanged -= new EventHandler(OnCalltreeChanged);
                }
                _profiler = profiler as Profiler;

                _profiler.CalltreeChanged += new EventHandler(OnCalltreeChanged);
            }
        }

		/// <summary>
		/// Each call replaces the whole model, so the check states come from the call tree the
		/// profiler returns for the task's name. A null tree gives the model's placeholder row.
		/// </summary>
		public void ShowTask(ITaskObject task)
		{
			IProfilingInfoNode node = _profiler.GetCallTree(task.Name);

			try
			{
				// Updates are suspended so that assigning the model, expanding and sizing column 0
				// redraw once. The finally block resumes them even if building the model throws.
				SuspendLayout();
				_configView.BeginUpdate();

				_configView.Model = new ProfilingConfigModel(_editor, task, node, _configView, _profiler);
				_configView.ExpandAll();
				_configView.AdjustColumnWidth( 0, false );

			}
			finally
			{
				_configView.EndUpdate();
				ResumeLayout();
			}
		}

		/// <summary>
		/// Removing the handler through a new delegate works because delegates for the same method
		/// and target compare equal.
		/// </summary>
		public void TreatHandleDestroyed()
		{
			if (_profiler != null)
				_profiler.CalltreeChanged -= new EventHandler(OnCalltreeChanged);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (_profiler != null)
					_profiler.CalltreeChanged -= new EventHandler(OnCalltreeChanged);
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilerConfigWindow));
			this._configView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.SuspendLayout();
			// 
			// _configView
			// 
			this._configView.BackColor = System.Drawing.SystemColors.Window;
			this._configView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this._configView, "_configView");
			this._configView.DoNotShrinkColumnsAutomatically = false;
			this._configView.GridLines = false;
			this._configView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._configView.HideSelection = true;
			this._configView.ImmediateEdit = false;
			this._configView.Indent = 20;
			this._configView.KeepColumnWidthsAdjusted = false;
			this._configView.Model = null;
			this._configView.MultiSelect = true;
			this._configView.Name = "_configView";
			this._configView.OpenEditOnDblClk = false;
			this._configView.Scrollable = true;
			this._configView.ShowLines = true;
			this._configView.ShowPlusMinus = true;
			this._configView.ShowRootLines = true;
            _configView.LostFocus += new EventHandler(_configView_LostFocus);
			this.Controls.Add(_configView);
			this.Name = "ProfilerConfigWindow";
            resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}
        #endregion

        private void _configView_LostFocus(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Position-based selection is not supported: Select returns false, and GetSelection
        /// returns false with -1.
        /// </summary>
        public bool Select(long lPosition)
        {
            return false;
        }

		public bool GetSelection(out long lPosition)
        {
            lPosition = -1;
            return false;
        }
} 
}
