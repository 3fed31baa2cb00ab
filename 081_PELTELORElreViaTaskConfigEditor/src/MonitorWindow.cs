/*
 * Shows each task of the editor's task configuration as a row in a details list and, while an
 * application is monitored, fills the row's cells with live values. AddTask binds a TaskVariable
 * to each value cell and keeps the list of them in the row's Tag. StartMonitoring and
 * StopMonitoring walk those lists to create or release watches, and each watch's change event
 * writes its converted value into its own cell. Object manager events rebuild the rows, or defer
 * the rebuild until monitoring stops. A right-click menu writes zero to the selected rows'
 * non-status values.
 */
using System;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Menus;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
	#region Class MonitorWindow

	public class MonitorWindow : UserControl
	{
		#region static fields and properties
		
		/// <summary>
		/// Per-task variable names, each prefixed by TaskVariable with "__" and the task name, so
		/// for a task "Main" the cycle count is watched as "__Main.dwCycleCount".
		/// </summary>
		private static readonly string VAR_LASTCYCLETIME        = "dwLastCycleTime";
		private static readonly string VAR_AVERAGECYCLETIME     = "dwAverageCycleTime";
		private static readonly string VAR_MAXCYCLETIME         = "dwMaxCycleTime";
		private static readonly string VAR_MINCYCLETIME         = "dwMinCycleTime";
        private static readonly string VAR_JITTER               = "diJitter";
        private static readonly string VAR_JITTERMIN            = "diJitterMin";
        private static readonly string VAR_JITTERMAX            = "diJitterMax";
		private static readonly string VAR_CYCLECOUNT           = "dwCycleCount";
		private static readonly string VAR_TASKSTATUS           = "wTaskStatus";
		private static readonly string VAR_IECCYCLECOUNT        = "dwIECCycleCount";

		/// <summary>
		/// Icons are loaded once for the type; the constructor adds them to the image list in
		/// declaration order, which fixes the image indices that AddTask chooses per task kind.
		/// </summary>
		private static System.Drawing.Icon _iconCyclic = 
			SystemInstances.Engine.ResourceManager.GetIcon(
			typeof(MonitorWindow),
			"PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskPeriodic.ico");
		
		private static System.Drawing.Icon _iconFree = 
			SystemInstances.Engine.ResourceManager.GetIcon(
			typeof(MonitorWindow),
			"PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskFree.ico");
		
		private static System.Drawing.Icon _iconEventInternal = 
			SystemInstances.Engine.ResourceManager.GetIcon(
			typeof(MonitorWindow),
			"PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskEventInternal.ico");
		
		private static System.Drawing.Icon _iconEventExternal = 
			SystemInstances.Engine.ResourceManager.GetIcon(
			typeof(MonitorWindow),
			"PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskEventExternal.ico");
		
		private static System.Drawing.Icon _iconEventStatus = 
			SystemInstances.Engine.ResourceManager.GetIcon(
			typeof(MonitorWindow),
			"PELTELOR.ElreVia.TaskConfigEditor.Resources.TaskEventStatus.ico");
		
		#endregion

		#region fields

		private TaskConfigEditor _editor; //parent editor window
		/// <summary>
		/// Set by AddTask for each task; the status variable is added first to each list, so
		/// ArrayList.Add returns 0 every time.
		/// </summary>
		private int _iIndexStatus = -1; //index of wStatus-variable in ArrayList
		/// <summary>
		/// Set by TasksChanged when tasks change during monitoring; StopMonitoring then rebuilds
		/// the rows and clears it.
		/// </summary>
		private bool _bRefresh = false; //refresh after monitoring was stopped
		private ColumnHeader chTaskName;
		private ColumnHeader chTaskStatus;
		private ColumnHeader chIECCycleCount;
		private ColumnHeader chCycleCount;
		private ColumnHeader chLastCycleTime;
		private ColumnHeader chAverageCycleTime;
		private ColumnHeader chMaxCycleTime;
		private ColumnHeader chMinCycleTime;
		private ColumnHeader chJitter;
		private ColumnHeader chJitterMin;
		private ColumnHeader chJitterMax;
		private IContainer components;
		private ImageList _imageList;
		private ListView _listView;
		private bool _bInMouseUp; //necessary for exception during MouseUps

		#endregion

		#region construction

		public MonitorWindow()
		{
			InitializeComponent();
			_listView.MouseUp += new MouseEventHandler(OnListViewMouseUp);
			// The add order must stay cyclic, free, event internal, event external, status,
			// matching ImageIndex values 0 to 4 in AddTask.
			_imageList.Images.Add(_iconCyclic);
			_imageList.Images.Add(_iconFree);
			_imageList.Images.Add(_iconEventInternal);
			_imageList.Images.Add(_iconEventExternal);
			_imageList.Images.Add(_iconEventStatus);
		}

		#endregion

		#region windows events

		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose (disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// watch object update events to update active applications
			SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
			SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);
			SystemInstances.ObjectMgr.ObjectRenamed += new ObjectRenamedEventHandler(OnObjectRenamed);
			SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
            // Removing a newly created delegate for the same method and instance works because
            // delegate equality compares target and method; this undoes the subscriptions made in
            // OnLoad.
            SystemInstances.ObjectMgr.ObjectAdded -= new ObjectEventHandler(OnObjectAdded);
            SystemInstances.ObjectMgr.ObjectRemoved -= new ObjectRemovedEventHandler(OnObjectRemoved);
            SystemInstances.ObjectMgr.ObjectRenamed -= new ObjectRenamedEventHandler(OnObjectRenamed);
            SystemInstances.ObjectMgr.ObjectModified -= new ObjectModifiedEventHandler(OnObjectModified);
			base.OnHandleDestroyed (e);
		}

		#endregion

		#region designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonitorWindow));
			this._listView = new System.Windows.Forms.ListView();
			this.chTaskName = new System.Windows.Forms.ColumnHeader();
			this.chTaskStatus = new System.Windows.Forms.ColumnHeader();
			this.chIECCycleCount = new System.Windows.Forms.ColumnHeader();
			this.chCycleCount = new System.Windows.Forms.ColumnHeader();
			this.chLastCycleTime = new System.Windows.Forms.ColumnHeader();
			this.chAverageCycleTime = new System.Windows.Forms.ColumnHeader();
			this.chMaxCycleTime = new System.Windows.Forms.ColumnHeader();
			this.chMinCycleTime = new System.Windows.Forms.ColumnHeader();
			this.chJitter = new System.Windows.Forms.ColumnHeader();
			this.chJitterMin = new System.Windows.Forms.ColumnHeader();
			this.chJitterMax = new System.Windows.Forms.ColumnHeader();
			this._imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// _listView
			// 
			this._listView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.chTaskName,
																						this.chTaskStatus,
																						this.chIECCycleCount,
																						this.chCycleCount,
																						this.chLastCycleTime,
																						this.chAverageCycleTime,
																						this.chMaxCycleTime,
																						this.chMinCycleTime,
																						this.chJitter,
																						this.chJitterMin,
																						this.chJitterMax});
			resources.ApplyResources(this._listView, "_listView");
			this._listView.FullRowSelect = true;
			this._listView.GridLines = true;
			this._listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._listView.Name = "_listView";
			this._listView.SmallImageList = this._imageList;
			this._listView.UseCompatibleStateImageBehavior = false;
			this._listView.View = System.Windows.Forms.View.Details;
			// 
			// chTaskName
			// 
			resources.ApplyResources(this.chTaskName, "chTaskName");
			// 
			// chTaskStatus
			// 
			resources.ApplyResources(this.chTaskStatus, "chTaskStatus");
			// 
			// chIECCycleCount
			// 
			resources.ApplyResources(this.chIECCycleCount, "chIECCycleCount");
			// 
			// chCycleCount
			// 
			resources.ApplyResources(this.chCycleCount, "chCycleCount");
			// 
			// chLastCycleTime
			// 
			resources.ApplyResources(this.chLastCycleTime, "chLastCycleTime");
			// 
			// chAverageCycleTime
			// 
			resources.ApplyResources(this.chAverageCycleTime, "chAverageCycleTime");
			// 
			// chMaxCycleTime
			// 
			resources.ApplyResources(this.chMaxCycleTime, "chMaxCycleTime");
			// 
			// chMinCycleTime
			// 
			resources.ApplyResources(this.chMinCycleTime, "chMinCycleTime");
			// 
			// chJitter
			// 
			resources.ApplyResources(this.chJitter, "chJitter");
			// 
			// chJitterMin
			// 
			resources.ApplyResources(this.chJitterMin, "chJitterMin");
			// 
			// chJitterMax
			// 
			resources.ApplyResources(this.chJitterMax, "chJitterMax");
			// 
			// _imageList
			// 
			this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this._imageList, "_imageList");
			this._imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// MonitorWindow
			// 
			this.Controls.Add(this._listView);
			this.Name = "MonitorWindow";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}

		#endregion

		#region control methods

		/// <summary>
		/// Setting the editor rebuilds the rows at once; the mouse and object handlers read _editor
		/// without a null check, so this must run before they do.
		/// </summary>
		public void SetEditor(TaskConfigEditor editor)
		{
			_editor = editor;
			ShowTasks();
		}

		/// <summary>
		/// BeginUpdate and EndUpdate suppress repainting while the rows are rebuilt; the finally
		/// block makes EndUpdate run even if Refill throws.
		/// </summary>
		public void ShowTasks()
		{
			try
			{
				_listView.BeginUpdate();
				Refill();
			}
			finally
			{
				_listView.EndUpdate();
			}
		}
		
		/// <summary>
		/// Clears first, so with no editor or no task configuration the list stays empty.
		/// TasksChanged reaches this only when monitoring is off, and StopMonitoring only after all
		/// watches are released.
		/// </summary>
		public void Refill()
		{
			// delete old items from list
			_listView.Items.Clear();
			if (_editor == null)
				return;
			
			ITaskConfigObject cfg = _editor.GetTaskConfigObject(false);
			if (cfg == null)
				return;

			ITaskObject[] tasks = cfg.Tasks;
			for (int iTask = 0; iTask < tasks.Length; iTask++)
				AddTask(tasks[iTask], iTask);
		}
		
		/// <summary>
		/// Builds one row: the task name as item text, one empty cell per monitored value in column
		/// header order, and a TaskVariable bound to each cell. The list stored in Tag is what
		/// StartMonitoring, StopMonitoring and the reset menu iterate.
		/// </summary>
		private void AddTask(ITaskObject task, int iTaskIndex)
		{
			string stName = task.Name;
			
			// ArrayList - Tag
			ArrayList arrVarExpr = new ArrayList();
            
			// Create new item
			ListViewItem lvi = new ListViewItem(stName);

			// set correct image for item
			switch (task.KindOf)
			{
				case KindOfTask.Cyclic: lvi.ImageIndex = 0; break;
				case KindOfTask.Free: lvi.ImageIndex = 1; break;
				case KindOfTask.EventInternal: lvi.ImageIndex = 2; break;
				case KindOfTask.EventExternal: lvi.ImageIndex = 3; break;
				case KindOfTask.Status: lvi.ImageIndex = 4; break;
			}
			
			// Create the subitems
			ListViewItem.ListViewSubItem lvsi = lvi.SubItems.Add("");
            TaskVariable varExpr = new TaskVariable(VAR_TASKSTATUS, VarType.VT_STATE, stName, lvsi);
            _iIndexStatus = arrVarExpr.Add(varExpr);

			lvsi = lvi.SubItems.Add("");
            varExpr = new TaskVariable(VAR_IECCYCLECOUNT, VarType.VT_DWORD, stName, lvsi);
			arrVarExpr.Add(varExpr);

			lvsi = lvi.SubItems.Add("");
			varExpr = new TaskVariable(VAR_CYCLECOUNT, VarType.VT_DWORD, stName, lvsi);
			arrVarExpr.Add(varExpr);

			lvsi = lvi.SubItems.Add("");
			varExpr = new TaskVariable(VAR_LASTCYCLETIME, VarType.VT_TIME, stName, lvsi);
			arrVarExpr.Add(varExpr);

			lvsi = lvi.SubItems.Add("");
			varExpr = new TaskVariable(VAR_AVERAGECYCLETIME, VarType.VT_TIME, stName, lvsi);
			arrVarExpr.Add(varExpr);
			
			lvsi = lvi.SubItems.Add("");
			varExpr = new TaskVariable(VAR_MAXCYCLETIME, VarType.VT_TIME, stName, lvsi);
			arrVarExpr.Add(varExpr);
			
			lvsi = lvi.SubItems.Add("");
			varExpr = new TaskVariable(VAR_MINCYCLETIME, VarType.VT_TIME, stName, lvsi);
			arrVarExpr.Add(varExpr);

            // Only cyclic tasks get jitter cells, so a cyclic row has ten value cells and any
            // other row seven, leaving the three jitter columns blank.
            if (task.KindOf == KindOfTask.Cyclic)
            {
                lvsi = lvi.SubItems.Add("");
                varExpr = new TaskVariable(VAR_JITTER, VarType.VT_DINT, stName, lvsi);
                arrVarExpr.Add(varExpr);

                lvsi = lvi.SubItems.Add("");
                varExpr = new TaskVariable(VAR_JITTERMIN, VarType.VT_DINT, stName, lvsi);
                arrVarExpr.Add(varExpr);

                lvsi = lvi.SubItems.Add("");
                varExpr = new TaskVariable(VAR_JITTERMAX, VarType.VT_DINT, stName, lvsi);
                arrVarExpr.Add(varExpr);
            }
			
			lvi.Tag = arrVarExpr;
			_listView.Items.Add(lvi);
		}
		
		#endregion

		#region monitor functions

		/// <summary>
		/// An empty guid makes every TaskVariable return without creating a watch. Rows built after
		/// this call have no watches until it is called again.
		/// </summary>
		public void StartMonitoring(Guid guidApplication)
		{ 
			foreach (ListViewItem lvi in _listView.Items)
			{
				ArrayList arrVarExpr = (ArrayList) lvi.Tag;
				foreach (TaskVariable varExpr in arrVarExpr)
					varExpr.StartMonitoring(guidApplication);
			}			
		}
		
		/// <summary>
		/// Releases every watch first and only then performs a rebuild deferred by TasksChanged, so
		/// the rows being discarded no longer hold live watches.
		/// </summary>
		public void StopMonitoring()
		{
			foreach (ListViewItem lvi in _listView.Items)
			{
				ArrayList arrVarExpr = (ArrayList) lvi.Tag;
				foreach (TaskVariable varExpr in arrVarExpr)
					varExpr.StopMonitoring();
			}			

			// refresh TaskTable
			if (_bRefresh)
			{	
				ShowTasks();
				_bRefresh = false;
			}
		}

		private void OnListViewMouseUp(object sender, MouseEventArgs e)
		{
			// Guards against re-entry: a MouseUp that arrives while this handler is still running
			// returns at once. The finally block clears the flag even when an exception is
			// caught.
			if (_bInMouseUp)
				return;			

			try
			{
				_bInMouseUp = true;

				// The reset menu is offered only while monitoring; left clicks just select rows.
				if (!_editor.Monitoring)
					return;
				
				if (e.Button == MouseButtons.Left)
					return;
                
				ListView.SelectedIndexCollection sic = _listView.SelectedIndices;   
				if (sic.Count == 0)
					return;
				
				PopupMenu popup = new PopupMenu();
				MenuCommand cmdSet0 = new MenuCommand(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextReset"));
				cmdSet0.Enabled = true;
				popup.MenuCommands.Add(cmdSet0);
				
				// TrackPopup returns null when the menu is dismissed; with Reset as the only
				// entry, any non-null result means reset.
				MenuCommand mc = popup.TrackPopup(PointToScreen(new Point(e.X, e.Y)));					
				if (mc == null)
					return;
				
				ITaskConfigObject to = _editor.GetTaskConfigObject(false);
				// The online application is looked up by the task configuration's parent object;
				// without one, nothing is written.
				IOnlineApplication oa = SystemInstances.OnlineMgr.GetApplication(to.MetaObject.ParentObjectGuid);
				if (oa == null)
					return;
				
				// write selected variables
				ArrayList arrOnlVarRef = new ArrayList();
				// For example, with two cyclic rows selected, the nine values of each row other
				// than status are zeroed, giving eighteen references passed in one call. Values
				// whose watch was never created have no OnlVarRef and are skipped.
				foreach (int i in sic)
				{
					ListViewItem lvi = _listView.Items[i];
					ArrayList arrVarExpr = (ArrayList) lvi.Tag;
					
					for (int iVarExpr = 0; iVarExpr < arrVarExpr.Count; iVarExpr++)
					{
						// skip status
						if (iVarExpr != _iIndexStatus)
						{
							TaskVariable varExpr = arrVarExpr[iVarExpr] as TaskVariable;
							if (varExpr != null)
							{
								IOnlineVarRef orv = varExpr.OnlVarRef;
								if (orv != null)
								{
									// PreparedValue holds the value to write; WriteVariables below
									// receives every prepared reference in one call.
									orv.PreparedValue = 0;
									arrOnlVarRef.Add(orv);
								}
							}
						}
					}
				}
				
				IOnlineVarRef[] irv = new IOnlineVarRef[arrOnlVarRef.Count];
				arrOnlVarRef.CopyTo(irv);
				oa.WriteVariables(irv);
			}
			catch (Exception ex)
			{
				// Any failure, whether reading the configuration or writing, is reported as an
				// error message and does not propagate out of the event handler.
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				_bInMouseUp = false;
			}
		}
		
		#endregion

		#region MetaObjectMgr Events
		
		/// <summary>
		/// Rebuilds only when the added object belongs to the same project and is one of the task
		/// configuration's sub-objects.
		/// </summary>
		private void OnObjectAdded(object sender, ObjectEventArgs e)
		{
			ITaskConfigObject to = _editor.GetTaskConfigObject(false);
			if (to == null)
				return;
			
			// Test project
			if (e.ProjectHandle != to.MetaObject.ProjectHandle)
				return;

			// Test if a TaskObject was added
			foreach (Guid guid in to.MetaObject.SubObjectGuids)
			{
				if (e.ObjectGuid == guid)
				{
					TasksChanged();
					break;
				}
			}
		}
		
		/// <summary>
		/// The removed object is matched by its project and parent guid rather than by searching
		/// the sub-object list.
		/// </summary>
		private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
		{
			ITaskConfigObject to = _editor.GetTaskConfigObject(false);
			if (to == null)
				return;

			// Test whether a task was removed
			if (e.MetaObject.ProjectHandle == to.MetaObject.ProjectHandle &&
				e.MetaObject.ParentObjectGuid == to.MetaObject.ObjectGuid)
				TasksChanged();
		}
		
		
		/// <summary>
		/// Both the row text and the watch expressions are built from the task name, so a renamed
		/// task requires a rebuild.
		/// </summary>
		private void OnObjectRenamed(object sender, ObjectRenamedEventArgs e)
		{
			ITaskConfigObject to = _editor.GetTaskConfigObject(false); 
			if (to == null)
				return;

			// skip other projects
			if (e.ProjectHandle != to.MetaObject.ProjectHandle)
				return;
			
			// Test whether a task was renamed
			foreach (Guid guid in to.MetaObject.SubObjectGuids)
			{
				if (e.ObjectGuid == guid)
				{
					TasksChanged();
					break;
				}
			}
		}
		
		/// <summary>
		/// A modified task may have another kind, which changes its icon and whether jitter cells
		/// exist, so its rows are rebuilt.
		/// </summary>
		private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
		{
			ITaskConfigObject to = _editor.GetTaskConfigObject(false); 
			if (to == null)
				return;

			// Test whether a task has been modified
			if (e.ProjectHandle != to.MetaObject.ProjectHandle)
				return;

			foreach (Guid guid in to.MetaObject.SubObjectGuids)
			{
				if (e.ObjectGuid == guid)
				{
					TasksChanged();
					break;
				}
			}
		}
		
		/// <summary>
		/// While monitoring, a rebuild would clear rows whose Tag lists hold active watches,
		/// leaving StopMonitoring unable to release them; the rebuild is therefore deferred through
		/// _bRefresh.
		/// </summary>
		private void TasksChanged()
		{
			if (_editor.Monitoring)
				_bRefresh = true;
			else
				ShowTasks();
		}
		#endregion
	}
	#endregion
	
	/// <summary>
	/// Binds one task variable expression to one list cell: it creates an online watch for the
	/// expression, converts each new value to text written into the cell, and releases the watch on
	/// request.
	/// </summary>
	public class TaskVariable
	{
		#region construction

        public TaskVariable(string stVarName, VarType varType, string stTaskName, ListViewItem.ListViewSubItem lvsi)
		{
			// For example, task "Main" and variable "wTaskStatus" give "__Main.wTaskStatus".
			_stExpr = string.Format("__{0}.{1}", stTaskName, stVarName);
            _varType = varType;
			_lvsi = lvsi;
			_onlVarRef = null;
			// The type class stays TC_NONE until StartMonitoring reads it from the resolved
			// expression.
			_tc = TypeClass.TC_NONE;
		}
		
		#endregion
		
		#region variable GetString
		
		private ListViewItem.ListViewSubItem _lvsi;
		
		/// <summary>
		/// Labels for the state bits, looked up once for the type and shared by all instances.
		/// </summary>
		private static string TEXT_NOTCREATED = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextNotCreated");
		private static string TEXT_VALID = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextValid");
		private static string TEXT_ACTIVE = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextActive");
		private static string TEXT_SUSPENDED = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextSuspended");
		private static string TEXT_DELETED = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextDeleted");
		private static string TEXT_EXCEPTION = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextException");
		private static string TEXT_DONT_SCHEDULE = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextDontSchedule");
		private static string TEXT_TIMES_DISABLED = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "TextMonitoringNotSupported");

		/// <summary>
		/// The converter and builder are static, so all instances share one of each; GetStateString
		/// clears the builder before each use.
		/// </summary>
		private static IConverterToIEC _converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Character);
		private static StringBuilder _sb = new StringBuilder();
		
		/// <summary>
		/// Turns the decimal text of the status word into a comma-separated list of labels, one per
		/// set bit tested below. For example, "3" sets 0x01 and 0x02 and yields the valid and
		/// active labels joined by ", "; "0" yields the not-created label alone. Bits not tested
		/// add nothing, so "64" yields an empty string. uint.Parse throws on text that is not an
		/// unsigned integer.
		/// </summary>
		public string GetStateString(string stValue)
		{
			// reset stringbuilder	
			uint stateBits = uint.Parse(stValue);
			_sb.Length = 0;
			if (stateBits == 0x00)
				return TEXT_NOTCREATED;
			else
			{
				if ((stateBits & 0x01) == 0x01)
					_sb.Append(TEXT_VALID);
			
				if ((stateBits & 0x02) == 0x02)
				{
					// The separator is added only after an earlier label, so the text never starts
					// with a comma.
					if (_sb.Length != 0)
						_sb.Append(", ");
				
					_sb.Append(TEXT_ACTIVE);
				}
			
				if ((stateBits & 0x04) == 0x04)
				{
					if (_sb.Length != 0)
						_sb.Append(", ");
				
					_sb.Append(TEXT_SUSPENDED);
				}

				if ((stateBits & 0x08) == 0x08)
				{
					if (_sb.Length != 0)
						_sb.Append(", ");
				
					_sb.Append(TEXT_DELETED);
				}

				if ((stateBits & 0x10) == 0x10)
				{
					if (_sb.Length != 0)
						_sb.Append(", ");				

					_sb.Append(TEXT_EXCEPTION);
				}

				if ((stateBits & 0x20) == 0x20)
				{
					if (_sb.Length != 0)
						_sb.Append(", ");				

					_sb.Append(TEXT_DONT_SCHEDULE);
				}

				if ((stateBits & 0x80) == 0x80)
				{
					if (_sb.Length != 0)
						_sb.Append(", ");				

					_sb.Append(TEXT_TIMES_DISABLED);
				}

				return _sb.ToString();
			}

		}
		
		#endregion

		#region monitor functions

       #region public properties
          
		public IOnlineVarRef OnlVarRef
		{
			get { return _onlVarRef; }
			set { _onlVarRef = value; }
		}
		
		public TypeClass tc
		{
			get { return _tc; }
			set { _tc = value; }
		}
       #endregion

		/// <summary>
		/// Resolves the expression in the given application; if it does not resolve or has no type,
		/// no watch is created and the cell keeps its text.
		/// </summary>
		public void StartMonitoring(Guid guidApplication)
		{
			if (guidApplication == Guid.Empty)
				return;

			IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(guidApplication, _stExpr);
			if (varRef != null && varRef.WatchExpression != null && varRef.WatchExpression.Type != null)
            {
				// The type class is kept for the converter used in OnOnlineVarRefChanged.
				_tc = varRef.WatchExpression.Type.Class;
				if (_tc == TypeClass.TC_FLOAT) // determine two cases: float (4) or double(8)
					_tc = TypeClass.TC_REAL;

				_onlVarRef = SystemInstances.OnlineMgr.CreateWatch(varRef);
				if (_onlVarRef != null)
				{
					// Subscribing before the first manual read means every later change also
					// reaches the cell.
					_onlVarRef.Changed += new OnlineVarRefEventHandler(OnOnlineVarRefChanged);
                    
					// Read current Value;
					OnOnlineVarRefChanged(_onlVarRef);
            	}
            }
		}
		
		/// <summary>
		/// Does nothing when no watch exists, so a repeated call or a call before StartMonitoring
		/// has no effect. Clearing the reference also makes the reset menu skip this value.
		/// </summary>
		public void StopMonitoring()
		{
			if (_onlVarRef != null)
			{
				_onlVarRef.Release();
				_onlVarRef.Changed -= new OnlineVarRefEventHandler(OnOnlineVarRefChanged);

				_onlVarRef = null;
				_tc = TypeClass.TC_NONE;
			}
		}
		
		#endregion

		#region VarRef events

		/// <summary>
		/// Reads the stored watch rather than the argument. Idle leaves the cell text unchanged; Ok
		/// with a non-empty raw value shows the converted integer, as state labels for the status
		/// variable; any other state or an empty value shows "???".
		/// </summary>
		public virtual void OnOnlineVarRefChanged(IOnlineVarRef onlineVarRef)
		{
			if (_onlVarRef != null && _onlVarRef.State != VarRefState.Idle) 
			{
				if (_onlVarRef.State == VarRefState.Ok && _onlVarRef.RawValue.Length > 0)
				{ 
					if (_varType == VarType.VT_STATE) 
						_lvsi.Text = GetStateString(_converter.GetInteger(_onlVarRef.Value, _tc));
					else
						_lvsi.Text = _converter.GetInteger(_onlVarRef.Value, _tc);
				}
				else
					_lvsi.Text = "???";
			}
		}
		
		#endregion
		
		#region private members
		
		private string _stExpr;
        private IOnlineVarRef _onlVarRef;
		private TypeClass _tc;
        private VarType _varType;

		#endregion
	}
}
