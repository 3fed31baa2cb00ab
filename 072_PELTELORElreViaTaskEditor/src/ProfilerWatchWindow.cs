/*
 * Shows the profiling call tree of one task in a tree table, with links to start, stop and reset
 * profiling and to open the selected element's editor. ShowTask builds a ProfilingWatchModel from
 * the profiler's call tree for the task and binds it to the table. It then sets _bActive when the
 * task is the profiler's current task, and only in that case subscribes to watch-change and
 * selection events. InitLinkLabels derives the enabled links from _bActive, the model's row count
 * and the profiler's online and running state. Login, logout and handle destruction refresh or
 * release watches only while _bActive is set. Every profiler access goes through GetProfiler,
 * which returns null on any failure.
 */
#region Using directives
using System;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
#endregion

namespace PELTELOR.ElreVia.TaskEditor
{
	// host for profiling model
	public class ProfilerWatchWindow : UserControl
	{
		#region Vars

		private System.ComponentModel.Container	components=null;
		private TreeTableView					_profilerResults;
		private Panel							_panelMenu;
		private LinkLabel						_linkLabelResetProfiling;
		private LinkLabel						_linkLabelStopProfiling;
		private LinkLabel						_linkLabelStartProfiling;
		/// <summary>
		/// Supplies the task configuration that GetProfiler and ShowTask use to locate the
		/// profiler.
		/// </summary>
		private TaskEditor						_editor;
		/// <summary>
		/// Model currently bound to the table; replaced on every ShowTask and read by
		/// InitLinkLabels.
		/// </summary>
		private ProfilingWatchModel				_model;
		private Panel							_panelLeft;
		private LinkLabel _linkLabelShowPOU;
		/// <summary>
		/// Tracks whether the two event handlers are attached, so repeated ShowTask calls never
		/// subscribe twice and unsubscribing happens only after subscribing.
		/// </summary>
		private bool _bRegistered;
		/// <summary>
		/// True only while the shown task is the profiler's current task; gates all watch updates,
		/// watch releases and link enabling.
		/// </summary>
		private bool _bActive;
		
		#endregion

		#region Constructors

		public ProfilerWatchWindow(TaskEditor editor)
		{
			_editor = editor;		
			InitializeComponent();
		}

		#endregion

		#region Public Members

		public TaskEditor Editor
		{
			get { return _editor; }
		}

		/// <summary>
		/// Rebuilds the table for a task; returns early without changes if the task is null or no
		/// profiler can be found.
		/// </summary>
		public void ShowTask(ITaskObject task)
		{
			if (task == null)
				return;
				
			Profiler profiler = GetProfiler();
			if (profiler == null)
				return;
			// The call tree is looked up by the task's name; the cast yields null if the result is
			// not a ProfilingInfoNode.
			ProfilingInfoNode infoNode = profiler.GetCallTree(task.Name) as ProfilingInfoNode;

			profiler.UnmarkUnits();

			ITaskConfigObject taskConfig = _editor.GetTaskConfigObjectToRead();
						
			IMetaObject taskConfigMetaObject = taskConfig.MetaObject;
			
			_model = new ProfilingWatchModel(infoNode, taskConfigMetaObject.ParentObjectGuid);
			_profilerResults.Model = _model;

			// Watches are only live for the task being profiled; other tasks show a static tree
			// with every link disabled.
			_bActive = profiler.CurrentTaskGuid == task.MetaObject.ObjectGuid;

			try
			{
				SuspendLayout();
				_profilerResults.BeginUpdate();
				// Eight weights, one per column in the order of ProfilingWatchNode's column
				// constants; of a total of 46, the name column gets 6/46 and each bar column
				// 10/46.
				_profilerResults.DistributeColumnWidths(6, 4, 4, 4, 4, 4, 10, 10);
							
				_model.Refill(_bActive); // watches may be initialized...		
			}
			finally
			{
				_profilerResults.EndUpdate();
				ResumeLayout();
			}

			// All links start disabled; InitLinkLabels then enables only those valid for the
			// current profiler state.
			_linkLabelResetProfiling.Enabled = false;
			_linkLabelStopProfiling.Enabled	= false;		
			_linkLabelStartProfiling.Enabled = false;

			InitLinkLabels();

			if (_bActive)
			{
				if (!_bRegistered)
				{
					profiler.ControlWatchesChanged += OnControlWatchesChanged;
					_profilerResults.SelectionChanged += OnSelectionChanged;
					_bRegistered = true;
				}

				if (profiler != null)
				{
					profiler.UpdateWatches();
				}
			}
			else if (_bRegistered)
			{
				// Switching to an inactive task detaches the handlers so watch changes and
				// selections no longer drive the links.
				profiler.ControlWatchesChanged -= OnControlWatchesChanged;
				_profilerResults.SelectionChanged -= OnSelectionChanged;
				_bRegistered = false;
			}
		}

		/// <summary>
		/// Only asks the profiler to refresh its watches; it does not rebuild the model.
		/// </summary>
		public void AfterApplicationLogin()
		{
			if (_bActive)
			{
				// no mark icons mess here!
				Profiler profiler = GetProfiler();

				if (profiler != null)
				{
					profiler.UpdateWatches();
				}
			}
		}

		public void AfterApplicationLogout()
		{
			if (_bActive)
			{			
				ProfilingWatchModel model = _profilerResults.Model as ProfilingWatchModel;

				if (model != null)
				{
					// The rows release their own watch references first, and then the profiler
					// deletes its watches.
					model.ReleaseWatches();
				}
				
				Profiler profiler = GetProfiler();
				
				if (profiler != null)
				{
					profiler.DeleteWatches();
				}
			}
		}

		/// <summary>
		/// Reapplies the same column weights as ShowTask, for example after the window is shown
		/// again.
		/// </summary>
		public void Activated()
		{
			_profilerResults.DistributeColumnWidths(6, 4, 4, 4, 4, 4, 10, 10);
		}
		#endregion

		#region Protected Members

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed (e);

			if (_bActive) // else guids may be invalid!
			{
				Profiler profiler = GetProfiler();
				
				// Handlers are detached before the watches are released, so no change event
				// reaches this control during teardown.
				if (profiler!=null && _bRegistered)
				{
					profiler.ControlWatchesChanged -= OnControlWatchesChanged;
					_profilerResults.SelectionChanged -= OnSelectionChanged;
					_bRegistered = false;
				}

				ProfilingWatchModel model = _profilerResults.Model as ProfilingWatchModel;

				if (model != null)
				{
					model.ReleaseWatches();
				}

				if (profiler != null)
				{
					profiler.DeleteWatches();
				}
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose( disposing );
		}

		#endregion

		#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilerWatchWindow));
			_profilerResults = new TreeTableView();
			_panelMenu = new Panel();
			_linkLabelResetProfiling = new LinkLabel();
			_linkLabelStopProfiling = new LinkLabel();
			_linkLabelStartProfiling = new LinkLabel();
			_panelLeft = new Panel();
			_linkLabelShowPOU = new LinkLabel();
			_panelMenu.SuspendLayout();
			_panelLeft.SuspendLayout();
			SuspendLayout();
			// 
			// _profilerResults
			// 
			_profilerResults.BackColor = SystemColors.Window;
			_profilerResults.BorderStyle = BorderStyle.FixedSingle;
			resources.ApplyResources(_profilerResults, "_profilerResults");
			_profilerResults.DoNotShrinkColumnsAutomatically = false;
			_profilerResults.GridLines = true;
			_profilerResults.HeaderStyle = ColumnHeaderStyle.Clickable;
			_profilerResults.HideSelection = true;
			_profilerResults.ImmediateEdit = false;
			_profilerResults.Indent = 20;
			_profilerResults.KeepColumnWidthsAdjusted = false;
			_profilerResults.Model = null;
			_profilerResults.MultiSelect = true;
			_profilerResults.Name = "_profilerResults";
			_profilerResults.OpenEditOnDblClk = false;
			_profilerResults.ReadOnly = false;
			_profilerResults.Scrollable = true;
			_profilerResults.ShowLines = true;
			_profilerResults.ShowPlusMinus = false;
			_profilerResults.ShowRootLines = true;
			_profilerResults.ColumnClick += OnColumnClicked;
			// 
			// _panelMenu
			// 
			_panelMenu.BorderStyle = BorderStyle.FixedSingle;
			_panelMenu.Controls.Add(_linkLabelShowPOU);
			_panelMenu.Controls.Add(_linkLabelResetProfiling);
			_panelMenu.Controls.Add(_linkLabelStopProfiling);
			_panelMenu.Controls.Add(_linkLabelStartProfiling);
			resources.ApplyResources(_panelMenu, "_panelMenu");
			_panelMenu.Name = "_panelMenu";
			// 
			// _linkLabelResetProfiling
			// 
			resources.ApplyResources(_linkLabelResetProfiling, "_linkLabelResetProfiling");
			_linkLabelResetProfiling.Name = "_linkLabelResetProfiling";
			_linkLabelResetProfiling.TabStop = true;
			_linkLabelResetProfiling.LinkClicked += _linkLabelResetProfiling_LinkClicked;
			// 
			// _linkLabelStopProfiling
			// 
			resources.ApplyResources(_linkLabelStopProfiling, "_linkLabelStopProfiling");
			_linkLabelStopProfiling.Name = "_linkLabelStopProfiling";
			_linkLabelStopProfiling.TabStop = true;
			_linkLabelStopProfiling.LinkClicked += _linkLabelStopProfiling_LinkClicked;
			// 
			// _linkLabelStartProfiling
			// 
			resources.ApplyResources(_linkLabelStartProfiling, "_linkLabelStartProfiling");
			_linkLabelStartProfiling.Name = "_linkLabelStartProfiling";
			_linkLabelStartProfiling.TabStop = true;
			_linkLabelStartProfiling.LinkClicked += _linkLabelStartProfiling_LinkClicked;
			// 
			// _panelLeft
			// 
			_panelLeft.Controls.Add(_profilerResults);
			resources.ApplyResources(_panelLeft, "_panelLeft");
			_panelLeft.Name = "_panelLeft";
			// 
			// _linkLabelShowPOU
			// 
			resources.ApplyResources(_linkLabelShowPOU, "_linkLabelShowPOU");
			_linkLabelShowPOU.Name = "_linkLabelShowPOU";
			_linkLabelShowPOU.TabStop = true;
			_linkLabelShowPOU.Enabled = false;
			_linkLabelShowPOU.LinkClicked += _linkLabelShowPOU_LinkClicked;
			// 
			// ProfilerWatchWindow
			// 
			Controls.Add(_panelLeft);
			Controls.Add(_panelMenu);
			Name = "ProfilerWatchWindow";
			resources.ApplyResources(this, "$this");
			_panelMenu.ResumeLayout(false);
			_panelMenu.PerformLayout();
			_panelLeft.ResumeLayout(false);
			ResumeLayout(false);
		}
		#endregion

		#region Private Handlers

		private void OnControlWatchesChanged(object sender, EventArgs e)
		{
			InitLinkLabels();
		}
	
		#endregion

		#region Column Sorting
		/// <summary>
		/// Passes the clicked column index straight to the model, which does the sorting.
		/// </summary>
		private void OnColumnClicked(object sender, ColumnClickEventArgs e) 
		{
			ProfilingWatchModel model = _profilerResults.Model as ProfilingWatchModel;
			model.SortColumn(e.Column);
		}
		#endregion

		#region misc
		/// <summary>
		/// Resolves the profiler for the task configuration's parent object and project through the
		/// system instance factory.
		/// </summary>
		public Profiler GetProfiler()
		{
			try
			{
				ITaskConfigObject taskConfig = _editor.GetTaskConfigObjectToRead();
				IMetaObject taskConfigMetaObject = taskConfig.MetaObject;
			
				IProfilerManager profilerMagr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IProfilerManager).FullName) as IProfilerManager;
				IProfiler profiler = profilerMagr.GetProfiler(taskConfigMetaObject.ParentObjectGuid, taskConfigMetaObject.ProjectHandle);

				return profiler as Profiler;
			}
			catch
			{
			}

			// Any exception during lookup, or a profiler that is not a Profiler, yields null;
			// every caller checks for it.
			return null;
		}
		#endregion

		#region Menus
		/// <summary>
		/// Running enables only Stop, and a stopped but online profiler enables Start and Reset.
		/// Offline, inactive or empty trees enable none, and Show POU is forced off only in the
		/// first case, being left to OnSelectionChanged otherwise.
		/// </summary>
		private void InitLinkLabels()
		{
			if (!_bActive || _model.Sentinel.ChildCount == 0)
			{
				_linkLabelShowPOU.Enabled = false;
				_linkLabelStopProfiling.Enabled = false;		
				_linkLabelStartProfiling.Enabled = false;
				_linkLabelResetProfiling.Enabled = false;
				return;
			}

			Profiler profiler = GetProfiler();

			if (profiler != null && profiler.IsOnline())
			{
				if (profiler.IsRunning())
				{
					_linkLabelStopProfiling.Enabled = true;
					_linkLabelStartProfiling.Enabled = false;
					_linkLabelResetProfiling.Enabled = false;
				}
				else
				{
					_linkLabelStopProfiling.Enabled = false;
					_linkLabelStartProfiling.Enabled = true;
					_linkLabelResetProfiling.Enabled = true;
				}
			}
			else
			{
				_linkLabelResetProfiling.Enabled = false;
				_linkLabelStopProfiling.Enabled = false;					
				_linkLabelStartProfiling.Enabled = false;
			}
		}
		
		private void _linkLabelStartProfiling_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Profiler profiler = GetProfiler();
			
			if (profiler != null)
			{
				profiler.StartProfiling();
			}
		}

		private void _linkLabelStopProfiling_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Profiler profiler = GetProfiler();
			
			if (profiler != null)
			{
				profiler.StopProfiling();
			}
		}

		private void _linkLabelResetProfiling_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Profiler profiler = GetProfiler();
			
			if (profiler != null)
			{
				profiler.ResetValues();
			}
		}

		/// <summary>
		/// Opens the default editor for the object behind the first selected row, silently doing
		/// nothing if any lookup step fails.
		/// </summary>
		private void _linkLabelShowPOU_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Profiler profiler = GetProfiler();

			if (profiler == null)
			{
				return;
			}

			ProfilingWatchNode failedNode = GetGelectedNode();

			if (failedNode == null)
			{
				return;
			}

			// The object is looked up in the primary project, not in the project handle of the
			// task configuration.
			int projectHandle = Engine.Projects.PrimaryProject.Handle;
			IProject project = Engine.Projects.GetProjectByHandle(projectHandle);

			if (project == null)
				return; 
			
			if (!ObjectMgr.ExistsObject(projectHandle, failedNode.InfoNode.ObjectGuid))
			{
				return;
			}

			IMetaObjectStub pouMetaObjectStub = ObjectMgr.GetMetaObjectStub(projectHandle, failedNode.InfoNode.ObjectGuid);

			if (pouMetaObjectStub == null)
			{
				return;
			}

			// The editor type comes from the object's type and embedded types, as the frame's
			// default for that combination.
			Guid editorGuid = Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(pouMetaObjectStub.ObjectType, pouMetaObjectStub.EmbeddedObjectTypes);		
			IEditorView editorView = Engine.Frame.OpenEditorView(pouMetaObjectStub, editorGuid, null);
		}

		/// <summary>
		/// Keeps Show POU in step with the selection; only attached while the window is active.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			ProfilingWatchNode failedNode = GetGelectedNode();

			if (failedNode == null)
			{
				_linkLabelShowPOU.Enabled = false;
			}
			else
			{
				// Names with this prefix are the entries that GetValue shows with the prefix
				// stripped.
				if (failedNode.InfoNode.Name.StartsWith("CALLTASK__"))
					_linkLabelShowPOU.Enabled = false; // graphical representation
				else
					_linkLabelShowPOU.Enabled = true;
			}
		}

		/// <summary>
		/// With multiple selection enabled, only the first selected node counts; returns null when
		/// nothing is selected or the row is not a ProfilingWatchNode.
		/// </summary>
		private ProfilingWatchNode GetGelectedNode()
		{			
			int selectedCount = _profilerResults.SelectedNodes.Count;
			if (selectedCount == 0)
			{				
				return null;
			}

			TreeTableViewNode failedView = _profilerResults.SelectedNodes[0];
			return _profilerResults.GetModelNode(failedView) as ProfilingWatchNode;
		}
		#endregion
	}
}
