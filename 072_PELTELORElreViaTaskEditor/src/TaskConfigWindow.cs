/*
 * Edits one task in a WinForms user control: its priority, its kind with the matching type panel
 * and parameter window, its watchdog settings and the ordered list of program POUs it calls. Each
 * edit handler compares the control's value with the task from GetTaskToRead. Only when they
 * differ does it ask the editor for a writable task through GetTaskToModify; if that returns null,
 * the control is set back to the stored value or the time change is cancelled.
 * SetEditorConfiguration has to run first: it stores the target limits, fills the combo boxes and
 * then calls ShowTask and ShowPOUs. POU list edits change task.POUs, call ShowPOUs to refill
 * _pouModel and reselect a row, and then store the task's meta object through SetObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.POUEditor;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Implements IInputAssistantTarget, so the input assistant can write a chosen name back into
	/// the selected POU row.
	/// </summary>
	public class TaskConfigWindow: UserControl, IInputAssistantTarget
	{
		#region Designer Code
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.TextBox tbPriority;
		private System.Windows.Forms.Label lblPriorityRight;
		private System.Windows.Forms.Label lblPriorityRange;
		private System.Windows.Forms.Label lblPriorityLeft;
		private System.Windows.Forms.Panel panelName;
		private System.Windows.Forms.Panel panelPriority;
		private System.Windows.Forms.Panel panelType;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cbType;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.TextBox tbEvent;
		private System.Windows.Forms.Button _btnEventSelect;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox _cbExternalEvent;
		private System.Windows.Forms.Panel _typeIntervalPanel;
		private System.Windows.Forms.Panel _typeExternalEventPanel;
		private System.Windows.Forms.Panel _typeEventPanel;
		private System.Windows.Forms.Panel panelWatchdog;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Panel panelWatchdogConfig;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox _chkEnableWatchdog;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.TextBox _tbWatchdogSensitivity;

		private IECTimeInput _iecInterval;
		private IECTimeInput _iecWatchdogTime;
		private IntervalParameterWindow _intervalParams;
		private EventParameterWindow _eventParams;
		private ExternalEventParameterWindow _externalEventParams;

		private Container components = null;

		#endregion

		#region Membervariables / Constants

		/// <summary>
		/// Component identifiers passed to ComponentManager.Singleton.CreateInstance to get the
		/// input assistant service, its POU and variable categories, and the binary archive reader.
		/// </summary>
		private static readonly Guid GUID_INPUTASSISTANTSERVICE  = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		private static readonly Guid GUID_CATEGORY_POUS          = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
		private static readonly Guid GUID_CATEGORY_VARIABLES     = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
		private static readonly Guid GUID_BINARYARCHIVEREADER    = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");


		/// <summary>
		/// Source of every task object read or modified here, and of the task configuration object
		/// whose Checker validates the input.
		/// </summary>
		TaskEditor _editor;
		/// <summary>
		/// Set in SetEditorConfiguration and null before that; holds the target's priority range,
		/// the supported kinds, the time limits and the external events.
		/// </summary>
		ITargetTaskInfo4 _targetTaskInfo;
		/// <summary>
		/// Model behind _treeTableView. ShowPOUs refills it after every change to the task's POU
		/// list.
		/// </summary>
		POUModel _pouModel;

		#endregion

		#region Constructors / Destructors
		public TaskConfigWindow(TaskEditor editor)
		{
			// Must run first, because it creates every control the rest of the constructor uses.
			InitializeComponent();

			_editor = editor;

			_intervalParams.SetEditor(editor);
			_eventParams.SetEditor(editor);
			_externalEventParams.SetEditor(editor);
			_freewheelingParams.SetEditor(editor);


			// Every type panel and parameter window is registered with the switch; ShowTask later
			// calls Enable with the one that fits the task's kind.
			_typeControlsSwitch.HideDisabled = true;

			_typeControlsSwitch.AddControl(_typeIntervalPanel);
			_typeControlsSwitch.AddControl(_typeExternalEventPanel);
			_typeControlsSwitch.AddControl(_typeEventPanel);

			_typeControlsSwitch.AddControl(_intervalParams);
			_typeControlsSwitch.AddControl(_eventParams);
			_typeControlsSwitch.AddControl(_externalEventParams);
			_typeControlsSwitch.AddControl(_freewheelingParams);

			_iecInterval.Editor = _editor;
			_iecWatchdogTime.Editor = _editor;
			_iecInterval.TimeChangedEvent += new IECTimeInput.TimeChangedHandler(OnIECIntervalTimeChanged);

			_treeTableView.SelectionChanged += new EventHandler(OnPOUListSelectionChanged);
			// The model is created here, but SetEditorConfiguration gives it its back reference to
			// this window before the first fill.
			_pouModel = new POUModel();
			_treeTableView.Model = _pouModel;

			// Nothing is selected yet, so only Add is usable; OnPOUListSelectionChanged and
			// ShowPOUs update these states later.
			_addPOUCallButton.Enabled = true;
			_removePOUCallButton.Enabled = false;
			_changePOUCallButton.Enabled = false;
			_openPOUButton.Enabled = false;
			_moveUpPOUCallButton.Enabled = false;
			_moveDownPOUCallButton.Enabled = false;

			// These three handlers are detached again in OnHandleDestroyed.
			_treeTableView.SizeChanged += new EventHandler(OnTreeTableViewSizeChanged);
			_treeTableView.DragOver += new DragEventHandler(OnTreeTableViewDragOver);
			_treeTableView.DragDrop += new DragEventHandler(OnTreeTableViewDragDrop);

			toolStrip1.Renderer = new ProfessionalToolStripRenderer();
		}

		/// <summary>
		/// Detaches the tree view handlers attached in the constructor. A new delegate instance
		/// removes the old one because delegates compare equal by target and method.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);

			_treeTableView.SizeChanged -= new EventHandler(OnTreeTableViewSizeChanged);
			_treeTableView.DragOver -= new DragEventHandler(OnTreeTableViewDragOver);
			_treeTableView.DragDrop -= new DragEventHandler(OnTreeTableViewDragDrop);

		}
		#endregion

		#region IInputAssistantTarget Members

		/// <summary>
		/// The formatter properties return null, so no argument formatting is supplied for any kind
		/// of call.
		/// </summary>
		public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
		{
			get { return null; }
		}

		public IInputAssistantCategory[] GetInputAssistantCategories()
		{
			return InputAssistantCategories;
		}

		/// <summary>
		/// The input assistant calls this with the chosen text, or with null when nothing was
		/// chosen. The text becomes the name of the single selected POU call in the writable task,
		/// and the list is refilled with the same row selected.
		/// </summary>
		public void InputAssistantCompleted(string stText)
		{
			if (stText != null)
			{
				PouNode[] nodes = GetSelectedPOUNodes();
				if (nodes.Length != 1)
				{
					return;
				}

				ITaskObject task = _editor.GetTaskToModify();
				if (task == null)
				{
					return;
				}

				int nIndexToSelect = GetPOUIndex(nodes[0]);
				task.POUs[nIndexToSelect].Name = stText;

				ShowPOUs(nIndexToSelect);
			}
		}

		public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
		{
			get { return null; }
		}

		public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
		{
			get { return null; }
		}

		/// <summary>
		/// The assistant counts as available only while the POU list has focus and exactly one row
		/// is selected.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				if (_treeTableView.ContainsFocus)
				{
					PouNode[] nodes = GetSelectedPOUNodes();
					if (nodes.Length == 1)
					{
						return true;
					}
				}
				return false;
			}
		}

		public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
		{
			get { return null; }
		}

		public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
		{
			get { return null; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Both task accessors pass straight through to the editor.
		/// </summary>
		public ITaskObject GetTaskToRead()
		{
			return _editor.GetTaskToRead();
		}

		public ITaskObject GetTaskToModify()
		{
			return _editor.GetTaskToModify();
		}

		/// <summary>
		/// Forwards the commit flag to all four parameter windows, in a fixed order.
		/// </summary>
		public void Save(bool bCommit)
		{
			_intervalParams.Save(bCommit);
			_externalEventParams.Save(bCommit);
			_eventParams.Save(bCommit);
			_freewheelingParams.Save(bCommit);
		}

		#endregion

		#region Public Properties

		public Control Control
		{
			get { return this; }
		}

		#endregion

		#region Command and Editor Methods

		/// <summary>
		/// lPos is either a PositionInfo value naming a field, or the Id of a POU row. Field cases
		/// focus the control and select its whole text. For example, (long)PositionInfo.PosPriority
		/// focuses tbPriority with all of its text selected. Any exception is swallowed and
		/// reported as false.
		/// </summary>
		public bool Select(long lPos)
		{
			try
			{
				switch ((PositionInfo)lPos)
				{
				case PositionInfo.PosTaskEvent:
					tbEvent.Select();
					tbEvent.SelectionStart = 0;
					tbEvent.SelectionLength = tbEvent.Text.Length;
					return true;

				case PositionInfo.PosPriority:
					tbPriority.Select();
					tbPriority.SelectionStart = 0;
					tbPriority.SelectionLength = tbPriority.Text.Length;
					return true;

				case PositionInfo.PosType:
					cbType.Select();
					cbType.SelectionStart = 0;
					cbType.SelectionLength = cbType.Text.Length;
					return true;

				case PositionInfo.PosInterval:
					_iecInterval.Select();
					return true;

				case PositionInfo.PosIntervaltime:
					_iecInterval.textBox.Select();
					_iecInterval.textBox.SelectionStart = 0;
					_iecInterval.textBox.SelectionLength = _iecInterval.textBox.Text.Length;
					return true;

				// PosExtEventCyleTime and PosExtEventCyleTimeUnit select the watchdog time input's
				// text box and combo box.
				case PositionInfo.PosExtEventCyleTime:
					_iecWatchdogTime.textBox.Select();
					_iecWatchdogTime.textBox.SelectionStart = 0;
					_iecWatchdogTime.textBox.SelectionLength = _iecWatchdogTime.textBox.Text.Length;
					return true;

				case PositionInfo.PosExtEventCyleTimeUnit:
					_iecWatchdogTime.comboBox.Select();
					return true;

				case PositionInfo.PosExtendedWatchdogSensitivity:
					_tbWatchdogSensitivity.Select();
					_tbWatchdogSensitivity.SelectionStart = 0;
					_tbWatchdogSensitivity.SelectionLength = _tbWatchdogSensitivity.Text.Length;
					return true;

				case PositionInfo.PosExternalEvent:
					_cbExternalEvent.Select();
					_cbExternalEvent.SelectionStart = 0;
					_cbExternalEvent.SelectionLength = _cbExternalEvent.Text.Length;
					return true;

				default:
					// Any other value is matched against the Id of each top-level row. A match
					// focuses the tree view, scrolls the row into view and selects it; no match
					// returns false.
					for (int nIndex = 0; nIndex < _treeTableView.Nodes.Count; nIndex++)
					{
						TreeTableViewNode node = _treeTableView.Nodes[nIndex];
						PouNode pouNode = _treeTableView.GetModelNode(node) as PouNode;
						if (pouNode.Id == lPos)
						{
							this.ActiveControl = _treeTableView;
							_treeTableView.Focus();
							node.EnsureVisible(0);
							node.Selected = true;
							node.Focus(0);
							_treeTableView.Nodes[nIndex].Selected = true;
							_treeTableView.Nodes[nIndex].Focus(0);
							return true;
						}
					}
					return false;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// The counterpart of Select. It reports the position key and the text length of the active
		/// control. For the POU list, the key is the Id of the single selected row and the length
		/// is that POU name's length. For example, priority text "15" gives PosPriority and a
		/// length of 2. With no match it returns false, with -1 and 0.
		/// </summary>
		public bool GetSelection(out long lPosition, out int nLength)
		{
			lPosition = -1;
			nLength = 0;
			if (this.ActiveControl == _treeTableView)
			{
				PouNode[] nodes = GetSelectedPOUNodes();
				if (nodes.Length != 1)
				{
					return false;
				}
				lPosition = nodes[0].Id;
				nLength = nodes[0].POUName.Length;
				return true;
			}
			if (this.ActiveControl == tbPriority)
			{
				lPosition = (long)PositionInfo.PosPriority;
				nLength = tbPriority.Text.Length;
				return true;
			}
			if (this.ActiveControl == cbType)
			{
				lPosition = (long)PositionInfo.PosType;
				nLength = cbType.Text.Length;
				return true;
			}
			// The interval input reports PosIntervaltime, which Select maps to the input's text
			// box.
			if (this.ActiveControl == _iecInterval)
			{
				lPosition = (long)PositionInfo.PosIntervaltime;
				nLength = _iecInterval.Text.Length;
				return true;
			}
			if (this.ActiveControl == _iecWatchdogTime)
			{
				lPosition = (long)PositionInfo.PosExtEventCyleTime;
				nLength = _iecWatchdogTime.Text.Length;
				return true;
			}
			if (this.ActiveControl == _tbWatchdogSensitivity)
			{
				lPosition = (long)PositionInfo.PosExtendedWatchdogSensitivity;
				nLength = _tbWatchdogSensitivity.Text.Length;
				return true;
			}
			if (this.ActiveControl == _cbExternalEvent)
			{
				lPosition = (long)PositionInfo.PosExternalEvent;
				nLength = _cbExternalEvent.Text.Length;
				return true;
			}
			if (this.ActiveControl == tbEvent)
			{
				lPosition = (long)PositionInfo.PosTaskEvent;
				nLength = tbEvent.Text.Length;
				return true;
			}

			return false;
		}

		#endregion

		#region TreeTableView drag and drop

		/// <summary>
		/// Splits the usable width 1:3 after subtracting 5 pixels. For example, a width of 405
		/// gives (405-5)/4 = 100, so the columns are 100 and 300.
		/// </summary>
		void OnTreeTableViewSizeChanged(object sender, EventArgs e)
		{
			int nFirstWidth = (_treeTableView.Width - 5) / 4;
			_treeTableView.Columns[0].Width = nFirstWidth;
			_treeTableView.Columns[1].Width = nFirstWidth * 3;
		}

		/// <summary>
		/// Accepts only the "NavigatorDragData" format whose bytes load as INavigatorDragData. The
		/// data must come from the primary project in this same process. The effect is Copy as soon
		/// as one dragged object passes IsValidPOUForTask, and None otherwise.
		/// </summary>
		void OnTreeTableViewDragOver(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("NavigatorDragData"))
			{
				return;
			}
			byte[] data = (byte[])e.Data.GetData("NavigatorDragData");
			INavigatorDragData dragData = LoadNavigatorDragData(data);
			if (dragData == null)
			{
				return;
			}

			if (dragData.SourceProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle &&
				dragData.SourceProcessHandle == System.Diagnostics.Process.GetCurrentProcess().Id)
			{
				bool bOk = false;
				foreach (Guid objGuid in dragData.ObjectGuids)
				{
					IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(dragData.SourceProjectHandle, objGuid);
					if (IsValidPOUForTask(stub.ProjectHandle, stub.ObjectGuid)) 
					{
						bOk = true;
						break;
					}
				}
				if (bOk)
				{
					e.Effect = DragDropEffects.Copy;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Repeats the DragOver checks, then appends one new POU call, named after the object, for
		/// each dragged object that passes IsValidPOUForTask. The wait cursor is restored in the
		/// finally block even if an addition throws.
		/// </summary>
		void OnTreeTableViewDragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("NavigatorDragData"))
			{
				return;
			}
			byte[] data = (byte[])e.Data.GetData("NavigatorDragData");
			INavigatorDragData dragData = LoadNavigatorDragData(data);
			if (dragData == null)
			{
				return;
			}

			if (dragData.SourceProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle &&
				dragData.SourceProcessHandle == System.Diagnostics.Process.GetCurrentProcess().Id)
			{
				try
				{
					this.Cursor = Cursors.WaitCursor;

					// The writable task is fetched lazily, on the first valid object only, and
					// reused for the rest.
					ITaskObject task = null;
					foreach (Guid objGuid in dragData.ObjectGuids)
					{
						IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(dragData.SourceProjectHandle, objGuid);
						if (IsValidPOUForTask(stub.ProjectHandle, stub.ObjectGuid)) 
						{
							if (task == null)
							{
								task = GetTaskToModify();
							}

							if (task != null)
							{
								IPouObject pou = task.CreatePOU(stub.Name);

								task.POUs.Add(pou);
								// Each addition selects the new last row and stores the task
								// object right away.
								ShowPOUs(task.POUs.Count - 1);
								SystemInstances.ObjectMgr.SetObject(task.MetaObject, true, this);
							}
						}
					}
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
			else
			{
				// A drop from another project or process beeps and is refused.
				User32.MessageBeep(0);
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// A dragged object qualifies when four checks pass: it is in the editor's project, it is
		/// an IPOUObject, the first operator token of its declaration is PROGRAM, and its
		/// application fits the task's application.
		/// </summary>
		bool IsValidPOUForTask(int nProjectHandle, Guid objGuid)
		{
			if (_editor.ProjectHandle != nProjectHandle)
			{
				return false;
			}

			// Should be a POUObject
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objGuid);
			if (metaObject == null || !(metaObject.Object is IPOUObject))
			{
				return false;
			}
			IPOUObject pou = metaObject.Object as IPOUObject;
			if (pou == null)
			{
				return false;
			}

			// Should be a Program POU
			string snippet = pou.Interface.GetDeclarationSnippet();
			// Scans tokens up to the first OPERATOR token and takes its operator. If the snippet
			// holds no operator, op stays NONE and the object is rejected.
			if (snippet != null)
			{
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(snippet, false, false, false, false);
				Debug.Assert(scanner != null);

				IToken token = null;
				Operator  op = Operator.NONE;
				while (scanner.GetNext(ref token) !=  TokenType.EOF)
				{
					if (token.Type == TokenType.OPERATOR)
					{
						op = scanner.GetOperator(token);
						break;
					}
				}
				
				if (op != Operator.PROGRAM)
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			// Check that POU and Task should belong to the same Application. Note that POU is added as new, 
			// i.e. it can not already be assigned any Task
			Guid taskApp = GetApplicationGuid(_editor.ProjectHandle, _editor.ObjectGuid);
			Guid pouApp = GetApplicationGuid(nProjectHandle, objGuid);
			if (pouApp == Guid.Empty)
			{
				// Not member of any application, can go everywhere
				return true;
			}
			if (pouApp == taskApp)
			{
				return true;
			}
			string taskAppDottedName = SystemInstances.ObjectMgr.GetDottedFullName(_editor.ProjectHandle, taskApp);
			string pouAppDottedName = SystemInstances.ObjectMgr.GetDottedFullName(nProjectHandle, pouApp);
			if (taskAppDottedName.StartsWith(pouAppDottedName + "."))
			{
				return true;
			}
			return false;

		}

		/// <summary>
		/// Applies the same first-operator test as IsValidPOUForTask to any object: true only for
		/// an IPOUObject whose declaration starts with the PROGRAM operator.
		/// </summary>
		static bool IsPLCPRG(IObject obj)
		{
			IPOUObject pou = obj as IPOUObject;
			if (pou == null)
			{
				return false;
			}

			string snippet = pou.Interface.GetDeclarationSnippet();
			if (snippet != null)
			{
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(snippet, false, false, false, false);
				Debug.Assert(scanner != null);

				IToken token = null;
				Operator op = Operator.NONE;
				while (scanner.GetNext(ref token) !=  TokenType.EOF)
				{
					if (token.Type == TokenType.OPERATOR)
					{
						op = scanner.GetOperator(token);
						break;
					}
				}
				
				return op == Operator.PROGRAM;
			}
			return false;
		}
		/// <summary>
		/// Walks up the parent chain, starting with the object itself, and returns the first object
		/// whose type is assignable to IApplicationObject. The loop stops at a stub whose parent
		/// Guid is empty, so that top-level object is not tested, and Guid.Empty is returned.
		/// </summary>
		private static Guid GetApplicationGuid(int nProjectHandle, Guid objGuid)
		{
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objGuid);
			while (stub.ParentObjectGuid != Guid.Empty)
			{
				if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
				{
					return stub.ObjectGuid;
				}
				stub = SystemInstances.ObjectMgr.GetMetaObjectStub(stub.ProjectHandle, stub.ParentObjectGuid);
			}
			return Guid.Empty;
		}
		/// <summary>
		/// Loads the dragged bytes through a binary archive reader; the using block disposes the
		/// stream. The as cast yields null when the loaded object is not INavigatorDragData, and
		/// both drag handlers then ignore the drag.
		/// </summary>
		private static INavigatorDragData LoadNavigatorDragData(byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				IArchiveReader rArchive = ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEREADER) as IArchiveReader;
				Debug.Assert(rArchive != null);
				rArchive.Initialize(stream);
				return rArchive.Load() as INavigatorDragData;
			}
		}

		#endregion

		#region Update of View

		/// <summary>
		/// The target info is cast to ITargetTaskInfo4, and the code below relies on that cast
		/// succeeding. The range label reads "min..max", for example "0..31". Supported kinds are
		/// added to the type combo in the fixed order Interval, Event, ExternalEvent, Freewheeling,
		/// Status.
		/// </summary>
		public void SetEditorConfiguration(ITargetTaskInfo2 targetTaskInfo, ITaskConfigObject3 tco3)
		{
			// Set Info boundaries
			_targetTaskInfo = targetTaskInfo as ITargetTaskInfo4;

			lblPriorityRange.Text = _targetTaskInfo.MinTaskPriority + ".." + _targetTaskInfo.MaxTaskPriority;

			// Add the supported types
			cbType.Items.Clear();
			if (_targetTaskInfo.SupportInterval)
			{
				cbType.Items.Add(new CBTypeItem(KindOfTask.Interval));
			}
			if (_targetTaskInfo.SupportEvent)
			{
				cbType.Items.Add(new CBTypeItem(KindOfTask.Event));
			}
			if (_targetTaskInfo.SupportExternal)
			{
				cbType.Items.Add(new CBTypeItem(KindOfTask.ExternalEvent));
			}
			if (_targetTaskInfo.SupportFreewheeling)
			{
				cbType.Items.Add(new CBTypeItem(KindOfTask.Freewheeling));
			}
			if (_targetTaskInfo.SupportStatus)
			{
				cbType.Items.Add(new CBTypeItem(KindOfTask.Status));
			}

			panelWatchdog.Visible = _targetTaskInfo.SupportExtendedWatchdog;

			// Setup time input controls
			_iecInterval.SupportMicroseconds = _targetTaskInfo.SupportMicroseconds;
			// The target's cycle time limits and modulo constrain the interval input.
			_iecInterval.Min = _targetTaskInfo.CycleTimeMin;
			_iecInterval.Max = _targetTaskInfo.CycleTimeMax;
			_iecInterval.Modulo = _targetTaskInfo.CycleTimeModulo;
			// The system tick stays 0 unless the target names one and the checker can parse it
			// into microseconds.
			_iecInterval.SystemTickUs = 0;
			ITaskConfigObject tco = _editor.GetTaskConfigObjectToRead();
			ITaskChecker3 itaskChecker3 = tco.Checker as ITaskChecker3;
			string tickVal = _targetTaskInfo.SystemTick;
			if (!string.IsNullOrEmpty(tickVal))
			{
				uint cycValue = 0;
				if (itaskChecker3.ScanDurationUs(tickVal, out cycValue))
					_iecInterval.SystemTickUs = cycValue;
			}

			// Only targets that implement ITargetTaskInfo7 put the watchdog input into watchdog
			// mode, with an upper limit of WatchDogTimeMax.
			var targetTaskIEX = _targetTaskInfo as ITargetTaskInfo7;
			if (targetTaskIEX != null)
			{
				_iecWatchdogTime.WatchDog = true;
				_iecWatchdogTime.Min = 0;
				_iecWatchdogTime.Max = targetTaskIEX.WatchDogTimeMax;
			}
			_iecWatchdogTime.SupportMicroseconds = _targetTaskInfo.SupportMicroseconds;

			// Setup parameter view

			_intervalParams.SetParameterConfig(_targetTaskInfo.IntervalParameters);
			_eventParams.SetParameterConfig(_targetTaskInfo.EventParameters);
			_freewheelingParams.SetParameterConfig(_targetTaskInfo.FreewheelingParameters);

			// The target's external events are listed first, and the interrupt names from the task
			// configuration are appended after them.
			IExternalEventInfo[] externalEvents = _targetTaskInfo.ExternalEvents;
			_cbExternalEvent.Items.Clear();
			foreach (IExternalEventInfo info in externalEvents)
			{
				_cbExternalEvent.Items.Add(info.Name);
			}

			//Add the possibility to use interrupt 
			List<string> interrupts = tco3.ExternalEvents;
			if(interrupts != null)
			{
				foreach (string interrupt in interrupts)
				{
					this._cbExternalEvent.Items.Add(interrupt);
				}
			}		

			// Fills the controls before the model gets its back reference; ShowPOUs(0) then fills
			// the list and selects the first row.
			ShowTask();

			_pouModel.taskConfigWindow = this;
			ShowPOUs(0);
		}

		/// <summary>
		/// Rebuilds the whole view from the read-only task. _typePropPanel is cleared, and only the
		/// panel or panels for the task's kind are added back and made visible. The matching
		/// parameter window is enabled through the switch. Validation and watchdog display follow,
		/// and an implicit task disables the entire control.
		/// </summary>
		protected void ShowTask()
		{
			ITaskObject task = GetTaskToRead();
			if (task == null)
			{
				return;
			}

			tbPriority.Text = task.Priority.ToString();
			SelectType(task);
				
			_typeIntervalPanel.Visible = false;
			_typeExternalEventPanel.Visible = false;
			_typeEventPanel.Visible = false;

			_typePropPanel.Controls.Clear();
			bool bTypeParameters = false;

			switch (task.KindOf)
			{
				case KindOfTask.Interval:
				_intervalParams.SetActiveTask(task);
				_typeControlsSwitch.Enable(_intervalParams);
				_iecInterval.Time = task.Interval;
				_iecInterval.Unit = task.IntervalUnit;
				// If the stored unit is microseconds but the target does not offer them,
				// microseconds are turned on so the stored value can still be shown.
				if (!_iecInterval.SupportMicroseconds && task.IntervalUnit == "µs")
				{
					_iecInterval.SupportMicroseconds = true;
				}

				_typePropPanel.Controls.Add(_typeIntervalPanel);
				_typeIntervalPanel.Dock = DockStyle.Fill;
				_typeIntervalPanel.Visible = true;

				if (task.IntervalParameters.Count > 0)
				{
					bTypeParameters = true;
				}
				break;

				case KindOfTask.Event:
				// Event and Status tasks share the event panel and the event parameter window.
				case KindOfTask.Status:
				_eventParams.SetActiveTask(task);
				_typeControlsSwitch.Enable(_eventParams);
				tbEvent.Text = task.Event;

				_typePropPanel.Controls.Add(_typeEventPanel);
				_typeEventPanel.Dock = DockStyle.Fill;
				_typeEventPanel.Visible = true;

				if (task.EventParameters.Count > 0)
				{
					bTypeParameters = true;
				}

				break;

				case KindOfTask.ExternalEvent:
				_externalEventParams.SetActiveTask(task);
				_typeControlsSwitch.Enable(_externalEventParams);

				// Associated Event
				SelectExternalEvent();

				bool bHasCycleTime = false;
				if (_targetTaskInfo != null)
				{
					bHasCycleTime = _targetTaskInfo.bExternalEventCycleTime;
				}
				// When the target has an external event cycle time, the interval and event panels
				// sit side by side, both docked left; otherwise the event panel fills the area.
				if (bHasCycleTime)
				{
					_iecInterval.Time = task.Interval;
					_iecInterval.Unit = task.IntervalUnit;
					if (!_iecInterval.SupportMicroseconds && task.IntervalUnit == "µs")
					{
						_iecInterval.SupportMicroseconds = true;
					}

					_typePropPanel.Controls.Add(_typeIntervalPanel);
					_typeIntervalPanel.Dock = DockStyle.Left;
					_typeIntervalPanel.Visible = true;

					_typePropPanel.Controls.Add(_typeExternalEventPanel);
					_typeExternalEventPanel.Dock = DockStyle.Left;
					_typeExternalEventPanel.Visible = true;
				}
				else
				{
					_typePropPanel.Controls.Add(_typeExternalEventPanel);
					_typeExternalEventPanel.Dock = DockStyle.Fill;
					_typeExternalEventPanel.Visible = true;
				}

				if (task.ExternalEventParameters.Count > 0)
				{
					bTypeParameters = true;
				}
				break;

				case KindOfTask.Freewheeling:
				_freewheelingParams.SetActiveTask(task);
				_typeControlsSwitch.Enable(_freewheelingParams);

				if (task.FreewheelingParameters.Count > 0)
				{
					bTypeParameters = true;
				}
				break;

				default:
				// An empty array leaves the switch with no active parameter window for an unknown
				// kind.
				_typeControlsSwitch.Enable(new Control[] {});
				break;
			}

			UpdateWatchdogConfiguration();

			// The parameters panel stays visible only when the active kind has at least one
			// parameter.
			_paramsPanel.Show();
			if (!bTypeParameters)
			{
				_paramsPanel.Hide();
			}

			AdjustTypePanel();
			CheckEvent();
			CheckPriority(false);
			CheckWatchdogSensitivity();

			ITaskObject2 task2 = task as ITaskObject2;
			if (task2 != null && task2.Implicit)
			{
				this.Enabled = false;
			}
		}

		/// <summary>
		/// Refills the model between BeginUpdate and EndUpdate and clamps the selection to the
		/// existing rows. For example, with 3 rows, 3 becomes 2 and -1 becomes 0. With no rows,
		/// every button except Add is disabled.
		/// </summary>
		void ShowPOUs(int nToSelect)
		{
			try
			{
				_treeTableView.BeginUpdate();

				_pouModel.Refill();
				if (_treeTableView.Nodes.Count > 0)
				{
					if (nToSelect >=  _treeTableView.Nodes.Count)
					{
						nToSelect = _treeTableView.Nodes.Count - 1;
					}
					if (nToSelect < 0)
					{
						nToSelect = 0;
					}
					_treeTableView.Nodes[nToSelect].Selected = true;
				}
				else
				{
					_removePOUCallButton.Enabled = false;
					_changePOUCallButton.Enabled = false;
					_openPOUButton.Enabled = false;
					_moveUpPOUCallButton.Enabled = false;
					_moveDownPOUCallButton.Enabled = false;
				}
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Copies the watchdog fields into the controls. The sensitivity box and the time panel are
		/// enabled only when the watchdog is enabled.
		/// </summary>
		protected void UpdateWatchdogConfiguration()
		{
			ITaskObject task = GetTaskToRead();
			if (task == null)
			{
				return;
			}
	
			_chkEnableWatchdog.Checked = task.Watchdog.Enabled;
			_iecWatchdogTime.Time = task.Watchdog.Time;
			_iecWatchdogTime.Unit = task.Watchdog.TimeUnit;
			_tbWatchdogSensitivity.Text = task.Watchdog.Sensitivity;

			_tbWatchdogSensitivity.Enabled = task.Watchdog.Enabled;
			panelWatchdogConfig.Enabled = task.Watchdog.Enabled;


			if (!_iecWatchdogTime.SupportMicroseconds && task.Watchdog.TimeUnit == "µs")
			{
				_iecWatchdogTime.SupportMicroseconds = true;
			}
		}

		/// <summary>
		/// Selects the combo entry for the task's kind. If the target does not offer that kind, a
		/// disabled entry is added for it so the current kind still shows. At most one leftover
		/// disabled entry for another kind is removed. The selection change reaches
		/// OnCbTypeSelectedIndexChanged, which returns at once because the kind matches.
		/// </summary>
		protected void SelectType(ITaskObject task)
		{
			// Add if type is not available
			CBTypeItem current = null;
			CBTypeItem toRemove = null;
			foreach (CBTypeItem i in cbType.Items)
			{
				if (i.Type == task.KindOf)
				{
					current = i;
				}
				else if (i.Disabled)
				{
					toRemove = i;
				}
			}

			// Remove unused disabled items
			if (toRemove != null)
			{
				cbType.Items.Remove(toRemove);
			}

			if (current == null)
			{
				int nPos = cbType.Items.Add(new CBTypeItem(task.KindOf, true));
				cbType.SelectedIndex = nPos;
			}
			else
			{
				cbType.SelectedItem = current;
			}
		}

		/// <summary>
		/// Selects the task's external event. If it is missing from the list, it is appended and
		/// selected. If the task names no event, the first entry is selected; the
		/// SelectedIndexChanged handler then sees a difference and may write that entry into the
		/// task. Finally the parameter window gets the parameters of the task's event.
		/// </summary>
		protected void SelectExternalEvent()
		{
			bool bFound = false;
			ITaskObject task = GetTaskToRead();
			if (task == null)
			{
				return;
			}

			// Select associated event
			foreach (string stEvent in _cbExternalEvent.Items)
			{
				if (stEvent.Equals(task.ExternalEvent))
				{
					_cbExternalEvent.SelectedItem = stEvent;
					bFound = true;
					break;
				}
			}
			if (!bFound)
			{
				// No item matches event, select first one
				if (!string.IsNullOrEmpty(task.ExternalEvent))
				{
					_cbExternalEvent.Items.Add(task.ExternalEvent);
					_cbExternalEvent.SelectedItem = task.ExternalEvent;
				}
				else
				{
					if (_cbExternalEvent.Items != null && _cbExternalEvent.Items.Count > 0)
					{
						_cbExternalEvent.SelectedItem = _cbExternalEvent.Items[0].ToString();
					}
				}
			}

			// Update list of parameters
			_externalEventParams.SetParameterConfig(_targetTaskInfo.GetExternalEventParameters(task.ExternalEvent));
		}

		/// <summary>
		/// Sizes panelType to its visible content: the largest Bottom of the visible controls in
		/// groupBox1, plus top and bottom dock padding, plus 2. For example, bottoms of 40 and 95
		/// with padding 4 and 4 give 105.
		/// </summary>
		protected void AdjustTypePanel()
		{
			// Calculate height of panel
			Size size = new Size(0, 0);
			foreach (Control c in groupBox1.Controls)
			{
				if (c.Visible)
				{
					Rectangle rect = c.Bounds;
					if (rect.Bottom > size.Height)
					{
						size.Height = c.Bounds.Bottom;
					}
				}
			}
			size.Height += panelType.DockPadding.Top + panelType.DockPadding.Bottom + 2;

			if (panelType.Height != size.Height)
			{
				panelType.Height = size.Height;
			}
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Disposes the component container, which holds both error providers.
		/// </summary>
		protected override void Dispose( bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Child controls report Visible as false while this control is hidden, so the panel
			// height is computed again once it becomes visible.
			if (this.Visible)
			{
				AdjustTypePanel();
			}
			base.OnVisibleChanged(e);
		}

		#region Designer Code

		/// <summary>
		/// Layout and texts come from the resource file through ApplyResources. The text,
		/// selection, check and click handlers wired here are the route by which every edit reaches
		/// the task.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskConfigWindow));
			this.panelName = new System.Windows.Forms.Panel();
			this.panelPriority = new System.Windows.Forms.Panel();
			this.tbPriority = new System.Windows.Forms.TextBox();
			this.panel4 = new System.Windows.Forms.Panel();
			this.lblPriorityRight = new System.Windows.Forms.Label();
			this.lblPriorityRange = new System.Windows.Forms.Label();
			this.lblPriorityLeft = new System.Windows.Forms.Label();
			this.panelType = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel9 = new System.Windows.Forms.Panel();
			this._paramsPanel = new System.Windows.Forms.Panel();
			this._externalEventParams = new PELTELOR.ElreVia.TaskEditor.ExternalEventParameterWindow();
			this._eventParams = new PELTELOR.ElreVia.TaskEditor.EventParameterWindow();
			this._intervalParams = new PELTELOR.ElreVia.TaskEditor.IntervalParameterWindow();
			this._typeIntervalPanel = new System.Windows.Forms.Panel();
			this._iecInterval = new PELTELOR.ElreVia.TaskEditor.IECTimeInput();
			this.label1 = new System.Windows.Forms.Label();
			this._typeExternalEventPanel = new System.Windows.Forms.Panel();
			this.panel10 = new System.Windows.Forms.Panel();
			this._cbExternalEvent = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this._typeEventPanel = new System.Windows.Forms.Panel();
			this.tbEvent = new System.Windows.Forms.TextBox();
			this.panel7 = new System.Windows.Forms.Panel();
			this._btnEventSelect = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.panel6 = new System.Windows.Forms.Panel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.panel5 = new System.Windows.Forms.Panel();
			this._typePropPanel = new System.Windows.Forms.Panel();
			this.cbType = new System.Windows.Forms.ComboBox();
			this.panelWatchdog = new System.Windows.Forms.Panel();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.panelWatchdogConfig = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this._tbWatchdogSensitivity = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.panel8 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this._iecWatchdogTime = new PELTELOR.ElreVia.TaskEditor.IECTimeInput();
			this.label4 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this._chkEnableWatchdog = new System.Windows.Forms.CheckBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.textBox1 = new System.Windows.Forms.TextBox();
			this._panelPOUs = new System.Windows.Forms.Panel();
			this._panelPOUList = new System.Windows.Forms.Panel();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this._addPOUCallButton = new System.Windows.Forms.ToolStripButton();
			this._removePOUCallButton = new System.Windows.Forms.ToolStripButton();
			this._changePOUCallButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this._moveUpPOUCallButton = new System.Windows.Forms.ToolStripButton();
			this._moveDownPOUCallButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this._openPOUButton = new System.Windows.Forms.ToolStripButton();
			this.infoProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._freewheelingParams = new PELTELOR.ElreVia.TaskEditor.FreewheelingParameterWindow();
			this.panelPriority.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panelType.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this._paramsPanel.SuspendLayout();
			this._typeIntervalPanel.SuspendLayout();
			this._typeExternalEventPanel.SuspendLayout();
			this.panel10.SuspendLayout();
			this._typeEventPanel.SuspendLayout();
			this.panel6.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panelWatchdog.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.panelWatchdogConfig.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this._panelPOUs.SuspendLayout();
			this._panelPOUList.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.infoProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// panelName
			// 
			resources.ApplyResources(this.panelName, "panelName");
			this.panelName.Name = "panelName";
			// 
			// panelPriority
			// 
			this.panelPriority.Controls.Add(this.tbPriority);
			this.panelPriority.Controls.Add(this.panel4);
			resources.ApplyResources(this.panelPriority, "panelPriority");
			this.panelPriority.Name = "panelPriority";
			// 
			// tbPriority
			// 
			resources.ApplyResources(this.tbPriority, "tbPriority");
			this.infoProvider.SetIconPadding(this.tbPriority, ((int)(resources.GetObject("tbPriority.IconPadding"))));
			this.errorProvider.SetIconPadding(this.tbPriority, ((int)(resources.GetObject("tbPriority.IconPadding1"))));
			this.tbPriority.Name = "tbPriority";
			this.tbPriority.TextChanged += new System.EventHandler(this.OnTbPriorityTextChanged);
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.lblPriorityRight);
			this.panel4.Controls.Add(this.lblPriorityRange);
			this.panel4.Controls.Add(this.lblPriorityLeft);
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Name = "panel4";
			// 
			// lblPriorityRight
			// 
			resources.ApplyResources(this.lblPriorityRight, "lblPriorityRight");
			this.lblPriorityRight.Name = "lblPriorityRight";
			// 
			// lblPriorityRange
			// 
			resources.ApplyResources(this.lblPriorityRange, "lblPriorityRange");
			this.lblPriorityRange.Name = "lblPriorityRange";
			// 
			// lblPriorityLeft
			// 
			resources.ApplyResources(this.lblPriorityLeft, "lblPriorityLeft");
			this.lblPriorityLeft.Name = "lblPriorityLeft";
			// 
			// panelType
			// 
			this.panelType.Controls.Add(this.groupBox1);
			resources.ApplyResources(this.panelType, "panelType");
			this.panelType.Name = "panelType";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.panel9);
			this.groupBox1.Controls.Add(this._paramsPanel);
			this.groupBox1.Controls.Add(this._typeIntervalPanel);
			this.groupBox1.Controls.Add(this._typeExternalEventPanel);
			this.groupBox1.Controls.Add(this._typeEventPanel);
			this.groupBox1.Controls.Add(this.panel6);
			this.groupBox1.Controls.Add(this.panel5);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// panel9
			// 
			resources.ApplyResources(this.panel9, "panel9");
			this.panel9.Name = "panel9";
			// 
			// _paramsPanel
			// 
			this._paramsPanel.Controls.Add(this._externalEventParams);
			this._paramsPanel.Controls.Add(this._eventParams);
			this._paramsPanel.Controls.Add(this._intervalParams);
			this._paramsPanel.Controls.Add(this._freewheelingParams);
			resources.ApplyResources(this._paramsPanel, "_paramsPanel");
			this._paramsPanel.Name = "_paramsPanel";
			// 
			// _externalEventParams
			// 
			resources.ApplyResources(this._externalEventParams, "_externalEventParams");
			this._externalEventParams.Name = "_externalEventParams";
			// 
			// _eventParams
			// 
			resources.ApplyResources(this._eventParams, "_eventParams");
			this._eventParams.Name = "_eventParams";
			// 
			// _intervalParams
			// 
			resources.ApplyResources(this._intervalParams, "_intervalParams");
			this._intervalParams.Name = "_intervalParams";
			// 
			// _typeIntervalPanel
			// 
			this._typeIntervalPanel.Controls.Add(this._iecInterval);
			this._typeIntervalPanel.Controls.Add(this.label1);
			resources.ApplyResources(this._typeIntervalPanel, "_typeIntervalPanel");
			this._typeIntervalPanel.ForeColor = System.Drawing.SystemColors.ControlText;
			this._typeIntervalPanel.Name = "_typeIntervalPanel";
			// 
			// _iecInterval
			// 
			resources.ApplyResources(this._iecInterval, "_iecInterval");
			this._iecInterval.Max = ((uint)(4294967295u));
			this._iecInterval.Min = ((uint)(0u));
			this._iecInterval.Modulo = ((uint)(0u));
			this._iecInterval.Name = "_iecInterval";
			this._iecInterval.SupportMicroseconds = false;
			this._iecInterval.SystemTickUs = ((uint)(0u));
			this._iecInterval.Time = "Time";
			this._iecInterval.Unit = "";
			this._iecInterval.WatchDog = false;
			this._iecInterval.TimeChangedEvent += new PELTELOR.ElreVia.TaskEditor.IECTimeInput.TimeChangedHandler(this.OnIECIntervalTimeChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _typeExternalEventPanel
			// 
			this._typeExternalEventPanel.Controls.Add(this.panel10);
			this._typeExternalEventPanel.Controls.Add(this.label3);
			resources.ApplyResources(this._typeExternalEventPanel, "_typeExternalEventPanel");
			this._typeExternalEventPanel.Name = "_typeExternalEventPanel";
			// 
			// panel10
			// 
			this.panel10.Controls.Add(this._cbExternalEvent);
			resources.ApplyResources(this.panel10, "panel10");
			this.panel10.Name = "panel10";
			// 
			// _cbExternalEvent
			// 
			resources.ApplyResources(this._cbExternalEvent, "_cbExternalEvent");
			this._cbExternalEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbExternalEvent.Name = "_cbExternalEvent";
			this._cbExternalEvent.SelectedIndexChanged += new System.EventHandler(this.OnCBExternalEvent_TextChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _typeEventPanel
			// 
			this._typeEventPanel.Controls.Add(this.tbEvent);
			this._typeEventPanel.Controls.Add(this.panel7);
			this._typeEventPanel.Controls.Add(this._btnEventSelect);
			this._typeEventPanel.Controls.Add(this.label2);
			resources.ApplyResources(this._typeEventPanel, "_typeEventPanel");
			this._typeEventPanel.Name = "_typeEventPanel";
			// 
			// tbEvent
			// 
			resources.ApplyResources(this.tbEvent, "tbEvent");
			this.errorProvider.SetIconPadding(this.tbEvent, ((int)(resources.GetObject("tbEvent.IconPadding"))));
			this.tbEvent.Name = "tbEvent";
			this.tbEvent.TextChanged += new System.EventHandler(this.OnTbEventTextChanged);
			// 
			// panel7
			// 
			resources.ApplyResources(this.panel7, "panel7");
			this.panel7.Name = "panel7";
			// 
			// _btnEventSelect
			// 
			resources.ApplyResources(this._btnEventSelect, "_btnEventSelect");
			this._btnEventSelect.Name = "_btnEventSelect";
			this._btnEventSelect.Click += new System.EventHandler(this.OnBtnEventSelectClick);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.groupBox2);
			resources.ApplyResources(this.panel6, "panel6");
			this.panel6.Name = "panel6";
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this._typePropPanel);
			this.panel5.Controls.Add(this.cbType);
			resources.ApplyResources(this.panel5, "panel5");
			this.panel5.Name = "panel5";
			// 
			// _typePropPanel
			// 
			resources.ApplyResources(this._typePropPanel, "_typePropPanel");
			this._typePropPanel.Name = "_typePropPanel";
			// 
			// cbType
			// 
			resources.ApplyResources(this.cbType, "cbType");
			this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbType.Name = "cbType";
			this.cbType.SelectedIndexChanged += new System.EventHandler(this.OnCbTypeSelectedIndexChanged);
			// 
			// panelWatchdog
			// 
			this.panelWatchdog.Controls.Add(this.groupBox3);
			resources.ApplyResources(this.panelWatchdog, "panelWatchdog");
			this.panelWatchdog.Name = "panelWatchdog";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.panelWatchdogConfig);
			this.groupBox3.Controls.Add(this.panel1);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// panelWatchdogConfig
			// 
			this.panelWatchdogConfig.Controls.Add(this.panel3);
			this.panelWatchdogConfig.Controls.Add(this.panel2);
			resources.ApplyResources(this.panelWatchdogConfig, "panelWatchdogConfig");
			this.panelWatchdogConfig.Name = "panelWatchdogConfig";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this._tbWatchdogSensitivity);
			this.panel3.Controls.Add(this.label5);
			this.panel3.Controls.Add(this.panel8);
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// _tbWatchdogSensitivity
			// 
			resources.ApplyResources(this._tbWatchdogSensitivity, "_tbWatchdogSensitivity");
			this.errorProvider.SetError(this._tbWatchdogSensitivity, resources.GetString("_tbWatchdogSensitivity.Error"));
			this.errorProvider.SetIconPadding(this._tbWatchdogSensitivity, ((int)(resources.GetObject("_tbWatchdogSensitivity.IconPadding"))));
			this._tbWatchdogSensitivity.Name = "_tbWatchdogSensitivity";
			this._tbWatchdogSensitivity.EnabledChanged += new System.EventHandler(this.OnTbWatchdogSensitivity_EnabledChanged);
			this._tbWatchdogSensitivity.TextChanged += new System.EventHandler(this.OnTbWatchdogSensitivityTextChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// panel8
			// 
			resources.ApplyResources(this.panel8, "panel8");
			this.panel8.Name = "panel8";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this._iecWatchdogTime);
			this.panel2.Controls.Add(this.label4);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// _iecWatchdogTime
			// 
			resources.ApplyResources(this._iecWatchdogTime, "_iecWatchdogTime");
			this._iecWatchdogTime.Max = ((uint)(4294967295u));
			this._iecWatchdogTime.Min = ((uint)(0u));
			this._iecWatchdogTime.Modulo = ((uint)(0u));
			this._iecWatchdogTime.Name = "_iecWatchdogTime";
			this._iecWatchdogTime.SupportMicroseconds = false;
			this._iecWatchdogTime.SystemTickUs = ((uint)(0u));
			this._iecWatchdogTime.Time = "Time";
			this._iecWatchdogTime.Unit = "";
			this._iecWatchdogTime.WatchDog = false;
			this._iecWatchdogTime.TimeChangedEvent += new PELTELOR.ElreVia.TaskEditor.IECTimeInput.TimeChangedHandler(this.OnWatchdogTime_TimeChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this._chkEnableWatchdog);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// _chkEnableWatchdog
			// 
			resources.ApplyResources(this._chkEnableWatchdog, "_chkEnableWatchdog");
			this._chkEnableWatchdog.Name = "_chkEnableWatchdog";
			this._chkEnableWatchdog.CheckedChanged += new System.EventHandler(this.OnChkEnableWatchdogCheckedChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			// 
			// _panelPOUs
			// 
			this._panelPOUs.Controls.Add(this._panelPOUList);
			resources.ApplyResources(this._panelPOUs, "_panelPOUs");
			this._panelPOUs.Name = "_panelPOUs";
			// 
			// _panelPOUList
			// 
			this._panelPOUList.Controls.Add(this._treeTableView);
			this._panelPOUList.Controls.Add(this.toolStrip1);
			resources.ApplyResources(this._panelPOUList, "_panelPOUList");
			this._panelPOUList.Name = "_panelPOUList";
			// 
			// _treeTableView
			// 
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.DoNotShrinkColumnsAutomatically = true;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = true;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = true;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = false;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.ToggleOnDblClk = false;
			// 
			// toolStrip1
			// 
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._addPOUCallButton,
            this._removePOUCallButton,
            this._changePOUCallButton,
            this.toolStripSeparator1,
            this._moveUpPOUCallButton,
            this._moveDownPOUCallButton,
            this.toolStripSeparator2,
            this._openPOUButton});
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.Name = "toolStrip1";
			// 
			// _addPOUCallButton
			// 
			resources.ApplyResources(this._addPOUCallButton, "_addPOUCallButton");
			this._addPOUCallButton.Name = "_addPOUCallButton";
			this._addPOUCallButton.Click += new System.EventHandler(this.OnAddPOUCallButtonClicked);
			// 
			// _removePOUCallButton
			// 
			resources.ApplyResources(this._removePOUCallButton, "_removePOUCallButton");
			this._removePOUCallButton.Name = "_removePOUCallButton";
			this._removePOUCallButton.Click += new System.EventHandler(this.OnRemovePOUCallButtonClicked);
			// 
			// _changePOUCallButton
			// 
			resources.ApplyResources(this._changePOUCallButton, "_changePOUCallButton");
			this._changePOUCallButton.Name = "_changePOUCallButton";
			this._changePOUCallButton.Click += new System.EventHandler(this.OnChangePOUCallButtonClicked);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// _moveUpPOUCallButton
			// 
			resources.ApplyResources(this._moveUpPOUCallButton, "_moveUpPOUCallButton");
			this._moveUpPOUCallButton.Name = "_moveUpPOUCallButton";
			this._moveUpPOUCallButton.Click += new System.EventHandler(this.OnMoveUpPOUCallButtonClicked);
			// 
			// _moveDownPOUCallButton
			// 
			resources.ApplyResources(this._moveDownPOUCallButton, "_moveDownPOUCallButton");
			this._moveDownPOUCallButton.Name = "_moveDownPOUCallButton";
			this._moveDownPOUCallButton.Click += new System.EventHandler(this.OnMoveDownPOUCallButtonClicked);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// _openPOUButton
			// 
			resources.ApplyResources(this._openPOUButton, "_openPOUButton");
			this._openPOUButton.Name = "_openPOUButton";
			this._openPOUButton.Click += new System.EventHandler(this.OnOpenPOUButtonClicked);
			// 
			// infoProvider
			// 
			this.infoProvider.ContainerControl = this;
			resources.ApplyResources(this.infoProvider, "infoProvider");
			// 
			// _freewheelingParams
			// 
			resources.ApplyResources(this._freewheelingParams, "_freewheelingParams");
			this._freewheelingParams.Name = "_freewheelingParams";
			// 
			// TaskConfigWindow
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._panelPOUs);
			this.Controls.Add(this.panelWatchdog);
			this.Controls.Add(this.panelType);
			this.Controls.Add(this.panelPriority);
			this.Controls.Add(this.panelName);
			this.Name = "TaskConfigWindow";
			this.Load += new System.EventHandler(this.TaskConfigWindow_Load);
			this.panelPriority.ResumeLayout(false);
			this.panelPriority.PerformLayout();
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			this.panelType.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this._paramsPanel.ResumeLayout(false);
			this._typeIntervalPanel.ResumeLayout(false);
			this._typeExternalEventPanel.ResumeLayout(false);
			this.panel10.ResumeLayout(false);
			this._typeEventPanel.ResumeLayout(false);
			this._typeEventPanel.PerformLayout();
			this.panel6.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panelWatchdog.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.panelWatchdogConfig.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this._panelPOUs.ResumeLayout(false);
			this._panelPOUList.ResumeLayout(false);
			this._panelPOUList.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.infoProvider)).EndInit();
			this.ResumeLayout(false);

		}

		private void TaskConfigWindow_Load(object sender, EventArgs e)
		{

		}
		#endregion

		/// <summary>
		/// Implicit tasks are checked against the fixed bounds -31 and 62, and all other tasks
		/// against the target's range. An invalid value shows an error and clears the info text. A
		/// valid value clears the error. Only a value the user changed looks up an info text under
		/// "priority-" plus the trimmed text; for example, " 5 " gives the key "priority-5".
		/// </summary>
		void CheckPriority(bool bChanged)
		{
			ITaskObject2 task = GetTaskToRead() as ITaskObject2;
			ITaskConfigObject tco = _editor.GetTaskConfigObjectToRead();

			bool bValid = true;
			if (task != null && task.Implicit)
			{
				bValid = tco.Checker.CheckPriority(tbPriority.Text.Trim(), -31, 62);
			}
			else
			{
				bValid = tco.Checker.CheckPriority(tbPriority.Text.Trim(), _targetTaskInfo.MinTaskPriority, _targetTaskInfo.MaxTaskPriority);
			}

			if (!bValid)
			{
				// This error will always be set/reset
				infoProvider.SetError(tbPriority, null);
				errorProvider.SetError(tbPriority, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrPriorityOutOfRange"));
			}
			else
			{
				errorProvider.SetError(tbPriority, null);
				if (!bChanged)
				{
					infoProvider.SetError(tbPriority, null);
					return;
				}

				var ti7 = _targetTaskInfo as ITargetTaskInfo7;
				if (ti7 != null && ti7.PriorityInfo != null)
				{
					string infoKey = "priority-" + tbPriority.Text.Trim();
					if (ti7.PriorityInfo.ContainsKey(infoKey))
					{
						infoProvider.SetError(tbPriority, ti7.PriorityInfo[infoKey]);
					}
					else
					{
						infoProvider.SetError(tbPriority, null);
					}
				}
				else
				{
					infoProvider.SetError(tbPriority, null);
				}
			}

		}
		/// <summary>
		/// The raw text is compared with the stored priority, but the trimmed text is what gets
		/// stored. Without a writable task the old value is put back, and that assignment raises
		/// this handler again, where the values now match.
		/// </summary>
		void OnTbPriorityTextChanged(object sender, EventArgs e)
		{
			ITaskObject task = GetTaskToRead();
			if (!task.Priority.Equals(tbPriority.Text))
			{
				ITaskObject editTask = GetTaskToModify();
				if (editTask == null)
				{
					tbPriority.Text = task.Priority;
				}
				else
				{
					editTask.Priority = tbPriority.Text.Trim();
				}

				CheckPriority(true);
			}
		}
		/// <summary>
		/// A selection that matches the current kind, as after SelectType, is ignored. When the
		/// editor reports that the maximum count for the new kind is reached, an error is shown and
		/// ShowTask resets the combo. Otherwise KindOf is changed and ShowTask rebuilds the type
		/// panels.
		/// </summary>
		void OnCbTypeSelectedIndexChanged(object sender, EventArgs e)
		{
			CBTypeItem item = cbType.SelectedItem as CBTypeItem;
			ITaskObject selectTask = GetTaskToRead();
			if (item == null || item.Type == selectTask.KindOf)
			{
				// Not changed
				return;
			}
			string stError = string.Empty;
			if (_editor.MaxTasksOfTypeReached(item.Type, out stError))
			{
				SystemInstances.Engine.MessageService.Error(stError);
				ShowTask();
				return;
			}
			ITaskObject task = GetTaskToModify();
			if (task == null)
			{
				ShowTask();
				return;
			}
			// Set KindOf
			task.KindOf = item.Type;
			ShowTask();
		}
		/// <summary>
		/// Does nothing if an earlier handler already cancelled the change. Time and unit are both
		/// copied when either one differs; without a writable task the change is cancelled instead.
		/// </summary>
		void OnIECIntervalTimeChanged(Control sender, IECTimeChangedEventArgs e)
		{
			if (e.Cancel)
			{
				return;
			}

			ITaskObject task = GetTaskToRead();
			if (!task.Interval.Equals(_iecInterval.Time) ||
				!task.IntervalUnit.Equals(_iecInterval.Unit))
			{
				ITaskObject editTask = GetTaskToModify();
				if (editTask == null)
				{
					e.Cancel = true;
					return;
				}
				editTask.Interval = _iecInterval.Time;
				editTask.IntervalUnit = _iecInterval.Unit;
			}
		}
		/// <summary>
		/// Without a writable task the checkbox is reset to the stored state. Either way, the
		/// watchdog inputs follow the checkbox, and enabling the sensitivity box revalidates it
		/// through its EnabledChanged handler.
		/// </summary>
		void OnChkEnableWatchdogCheckedChanged(object sender, EventArgs e)
		{
			ITaskObject task = GetTaskToRead();
			if (task.Watchdog.Enabled != _chkEnableWatchdog.Checked)
			{
				ITaskObject editTask = GetTaskToModify();
				if (editTask == null)
				{
					_chkEnableWatchdog.Checked = task.Watchdog.Enabled;
				}
				else
				{
					editTask.Watchdog.Enabled = _chkEnableWatchdog.Checked;
				}
			}

			panelWatchdogConfig.Enabled = _chkEnableWatchdog.Checked;
			_tbWatchdogSensitivity.Enabled = _chkEnableWatchdog.Checked;
		}
		/// <summary>
		/// Same pattern as the interval handler, applied to the watchdog time and unit.
		/// </summary>
		void OnWatchdogTime_TimeChanged(Control sender, IECTimeChangedEventArgs e)
		{
			if (e.Cancel)
			{
				return;
			}

			ITaskObject task = GetTaskToRead();
			if (!task.Watchdog.Time.Equals(_iecWatchdogTime.Time) ||
				!task.Watchdog.TimeUnit.Equals(_iecWatchdogTime.Unit))
			{
				ITaskObject editTask = GetTaskToModify();
				if (editTask == null)
				{
					e.Cancel = true;
					return;
				}
				editTask.Watchdog.Time = _iecWatchdogTime.Time;
				editTask.Watchdog.TimeUnit = _iecWatchdogTime.Unit;
			}
		}

		/// <summary>
		/// A disabled sensitivity box never shows an error. Otherwise the trimmed text is validated
		/// by the configuration's checker.
		/// </summary>
		void CheckWatchdogSensitivity()
		{
			if (!_tbWatchdogSensitivity.Enabled)
			{
				errorProvider.SetError(_tbWatchdogSensitivity, null);
				return;
			}

			try
			{
				ITaskConfigObject tco = _editor.GetTaskConfigObjectToRead();
				if (!tco.Checker.CheckSensitivity(_tbWatchdogSensitivity.Text.Trim()))
				{
					errorProvider.SetError(_tbWatchdogSensitivity, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrWatchdogSensitivityInvalid"));
				}
				else
				{
					errorProvider.SetError(_tbWatchdogSensitivity, null);
				}
			}
			catch
			{
				// Component might not be available e.g. on master
				errorProvider.SetError(_tbWatchdogSensitivity, null);
			}
		}
		void OnTbWatchdogSensitivity_EnabledChanged(object sender, EventArgs e)
		{
			CheckWatchdogSensitivity();
		}
		/// <summary>
		/// The sensitivity is stored exactly as typed, while validation uses the trimmed text.
		/// </summary>
		void OnTbWatchdogSensitivityTextChanged(object sender, EventArgs e)
		{
			ITaskObject task = GetTaskToRead();
			if (!task.Watchdog.Sensitivity.Equals(_tbWatchdogSensitivity.Text))
			{
				ITaskObject editTask = GetTaskToModify();
				if (editTask == null)
				{
					_tbWatchdogSensitivity.Text = task.Watchdog.Sensitivity;
				}
				else
				{
					editTask.Watchdog.Sensitivity = _tbWatchdogSensitivity.Text;
				}
			}

			CheckWatchdogSensitivity();
		}

		/// <summary>
		/// Shows an error on tbEvent when the checker rejects the trimmed event text.
		/// </summary>
		void CheckEvent()
		{
			ITaskConfigObject tco = _editor.GetTaskConfigObjectToRead();
			if (!tco.Checker.CheckEvent(tbEvent.Text.Trim()))
			{
				errorProvider.SetError(tbEvent, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorEventNotIdentifier"));
			}
			else
			{
				errorProvider.SetError(tbEvent, null);
			}
		}
		/// <summary>
		/// Stores the event text as typed, or puts the stored value back when no writable task is
		/// available, and then revalidates.
		/// </summary>
		void OnTbEventTextChanged(object sender, EventArgs e)
		{
			ITaskObject task = GetTaskToRead();
			if (!task.Event.Equals(tbEvent.Text))
			{
				ITaskObject editTask = GetTaskToModify();
				if (editTask == null)
				{
					tbEvent.Text = task.Event;
				}
				else
				{
					editTask.Event = tbEvent.Text;
				}
				
			}
			CheckEvent();
		}
		/// <summary>
		/// Bound to SelectedIndexChanged of a drop-down list, so Text is the chosen entry. A
		/// successful change also reloads the parameter window for the new event.
		/// </summary>
		void OnCBExternalEvent_TextChanged(object sender, EventArgs e)
		{
			ITaskObject task = GetTaskToRead();
			if (!task.ExternalEvent.Equals(_cbExternalEvent.Text))
			{
				ITaskObject editTask = GetTaskToModify();
				if (editTask == null)
				{
					_cbExternalEvent.Text = task.ExternalEvent;
					return;
				}
				editTask.ExternalEvent = _cbExternalEvent.Text;

				// Adjust list of parameters
				_externalEventParams.SetParameterConfig(_targetTaskInfo.GetExternalEventParameters(editTask.ExternalEvent));
			}
		}
		/// <summary>
		/// Opens the input assistant with the program category. A null or empty result adds
		/// nothing. Otherwise a POU call with that name is appended, the new last row is selected
		/// and the task object is stored.
		/// </summary>
		void OnAddPOUCallButtonClicked(object sender, System.EventArgs e)
		{
			ITaskObject task = _editor.GetTaskToModify();
			if (task == null)
			{
				return;
			}

			IInputAssistantService assSvc = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
			Debug.Assert(assSvc != null);
			string stTypename = assSvc.Invoke(InputAssistantCategories, null, null, null, null, null, task.MetaObject.ProjectHandle, task.MetaObject.ObjectGuid, this);
			if (stTypename == null || stTypename == string.Empty)
			{
				return;
			}
			IPouObject pou = task.CreatePOU(stTypename);

			task.POUs.Add(pou);
			ShowPOUs(task.POUs.Count - 1);
			SystemInstances.ObjectMgr.SetObject(task.MetaObject, true, this);
		}
		/// <summary>
		/// Removes the selected call and selects the row that takes its place. For example,
		/// removing row 2 of 3 gives ShowPOUs(2), which clamps to the new last row, 1.
		/// </summary>
		void OnRemovePOUCallButtonClicked(object sender, System.EventArgs e)
		{
			PouNode[] nodes = GetSelectedPOUNodes();
			if (nodes.Length != 1)
			{
				return;
			}

			ITaskObject task = _editor.GetTaskToModify();
			if (task == null)
			{
				return;
			}

			int nIndexToSelect = GetPOUIndex(nodes[0]);

			IPouObject pou = task.POUs[nIndexToSelect];
			task.POUs.Remove(pou);
			ShowPOUs(nIndexToSelect);
			SystemInstances.ObjectMgr.SetObject(task.MetaObject, true, this);
		}
		/// <summary>
		/// Renames the selected call to the name picked in the input assistant. The task object is
		/// stored whether or not a name was picked.
		/// </summary>
		void OnChangePOUCallButtonClicked(object sender, System.EventArgs e)
		{
			ITaskObject task = _editor.GetTaskToModify();
			if (task == null)
			{
				return;
			}

			IInputAssistantService assSvc = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
			Debug.Assert(assSvc != null);
			string stTypename = assSvc.Invoke(InputAssistantCategories, null, null, null, null, null, task.MetaObject.ProjectHandle, task.MetaObject.ObjectGuid, this);
			if (stTypename != null && stTypename != string.Empty)
			{
				PouNode[] nodes = GetSelectedPOUNodes();
				if (nodes.Length != 1)
				{
					return;
				}

				int nIndexToSelect = GetPOUIndex(nodes[0]);
				task.POUs[nIndexToSelect].Name = stTypename;

				ShowPOUs(nIndexToSelect);
			}
			SystemInstances.ObjectMgr.SetObject(task.MetaObject, true, this);
		}
		/// <summary>
		/// Moves the selected call one place down by removing it and reinserting it one index
		/// later. For example, index 1 of 3 moves to 2. OnPOUListSelectionChanged enables this
		/// button only when a following row exists.
		/// </summary>
		void OnMoveDownPOUCallButtonClicked(object sender, System.EventArgs e)
		{
			PouNode[] nodes = GetSelectedPOUNodes();
			if (nodes.Length != 1)
			{
				return;
			}

			ITaskObject task = _editor.GetTaskToModify();
			if (task == null)
			{
				return;
			}

			int nIndexToSelect = GetPOUIndex(nodes[0]);

			IPouObject pou = task.POUs[nIndexToSelect];
			task.POUs.Remove(pou);
			task.POUs.Insert(nIndexToSelect + 1, pou);
			ShowPOUs(nIndexToSelect + 1);
			SystemInstances.ObjectMgr.SetObject(task.MetaObject, true, this);
		}
		/// <summary>
		/// Mirrors the move down, one index earlier; OnPOUListSelectionChanged enables the button
		/// only when the row index is above 0.
		/// </summary>
		void OnMoveUpPOUCallButtonClicked(object sender, System.EventArgs e)
		{
			PouNode[] nodes = GetSelectedPOUNodes();
			if (nodes.Length != 1)
			{
				return;
			}

			ITaskObject task = _editor.GetTaskToModify();
			if (task == null)
			{
				return;
			}

			int nIndexToSelect = GetPOUIndex(nodes[0]);

			IPouObject pou = task.POUs[nIndexToSelect];
			task.POUs.Remove(pou);
			task.POUs.Insert(nIndexToSelect - 1, pou);
			ShowPOUs(nIndexToSelect - 1);
			SystemInstances.ObjectMgr.SetObject(task.MetaObject, true, this);
		}
		/// <summary>
		/// Resolves the selected call's name to an object stub, picks the default editor view
		/// factory for its type and embedded types, and opens that editor.
		/// </summary>
		void OnOpenPOUButtonClicked(object sender, System.EventArgs e)
		{
			ITaskObject task = _editor.GetTaskToRead();
			if (task == null)
			{
				return;
			}

			PouNode[] nodes = GetSelectedPOUNodes();
			if (nodes.Length != 1)
			{
				return;
			}

			IMetaObjectStub stub = FindMetaObjectStub(nodes[0].POUName);
			if (stub == null)
			{
				return;
			}
			Type objectType = stub.ObjectType;
			Type[] embeddedTypes = stub.EmbeddedObjectTypes;
			Guid defaultFactory = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(objectType, embeddedTypes);
			SystemInstances.Engine.Frame.OpenEditorView(stub, defaultFactory, (string)null);
		}

		/// <summary>
		/// Recomputes whether the selected call's name still resolves to an object, and enables the
		/// Open button only if it does.
		/// </summary>
		public void TaskNameChanged()
		{
			PouNode[] nodes = GetSelectedPOUNodes();
			if (nodes.Length != 1)
			{
				return;
			}

			IMetaObjectStub stub = FindMetaObjectStub(nodes[0].POUName);
			if (stub != null)
			{
				_openPOUButton.Enabled = true;
			}
			else
			{
				_openPOUButton.Enabled = false;
			}
		}

		/// <summary>
		/// Resolves a POU name to its object stub. It takes the task's parent and that object's
		/// parent, which must be an application, builds a global precompile scope for that
		/// application and looks up the signature under the upper-cased name, so "plc_prg" is
		/// searched as "PLC_PRG". Any missing step, or a failing stub lookup, returns null.
		/// </summary>
		IMetaObjectStub FindMetaObjectStub(string stName)
		{
			ITaskObject task = _editor.GetTaskToRead();
			if (task == null)
			{
				return null;
			}

			IMetaObject metaConfig = SystemInstances.ObjectMgr.GetObjectToRead(task.MetaObject.ProjectHandle, task.MetaObject.ParentObjectGuid);
			Debug.Assert(metaConfig != null);
			IMetaObject metaApp = SystemInstances.ObjectMgr.GetObjectToRead(metaConfig.ProjectHandle, metaConfig.ParentObjectGuid);
			Debug.Assert(metaApp != null);
			IApplicationObject appApp = metaApp.Object as IApplicationObject;
			if (appApp == null)
			{
				return null;
			}

			IPreCompileContext pcc  = SystemInstances.LanguageModelMgr.GetPrecompileContext(metaApp.ObjectGuid);
			if (pcc == null)
			{
				return null;
			}

			IPrecompileScope scope = pcc.CreatePrecompileScope(Guid.Empty);
			if (scope == null)
			{
				return null;
			}

			ISignature sign = scope.FindSignatureGlobal(stName.ToUpperInvariant());
			if (sign == null)
			{
				return null;
			}

			IMetaObjectStub stub = null;
			try
			{
				stub = SystemInstances.ObjectMgr.GetMetaObjectStub(task.MetaObject.ProjectHandle, sign.ObjectGuid);
			}
			catch
			{
				return null;
			}

			return stub;
		}

		/// <summary>
		/// Called from the InputAssistant to filter valid events
		/// </summary>
		public static bool OnEventVariableAccept(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
		{
			// A null variable is accepted; only variables flagged CONSTANT are filtered out.
			if (variable != null && variable.HasFlag(VarFlag.CONSTANT))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requires a writable task first. The input assistant offers variables of type class EVENT
		/// or BOOL, and constants are rejected through OnEventVariableAccept. A chosen name goes
		/// into tbEvent, whose TextChanged handler stores it in the task.
		/// </summary>
		void OnBtnEventSelectClick(object sender, System.EventArgs e)
		{
			ITaskObject task = _editor.GetTaskToModify();
			if (task == null)
			{
				return;
			}

			IInputAssistantService assSvc = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
			Debug.Assert(assSvc != null);
			List<IInputAssistantCategory> cats = new List<IInputAssistantCategory>();
			IVariablesInputAssistantCategory varCategory = (IVariablesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_VARIABLES);
			varCategory.Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EventVariableCategory");
			varCategory.typeClasses = s_tcInputAssistantEventTypeClasses;
			varCategory.SetFlag(CategoryFlags.NoPouInterfaceInDecl, false);
			varCategory.CallbackVariable = OnEventVariableAccept;
			cats.Add(varCategory);
			string stEvent = assSvc.Invoke(cats.ToArray(), null, null, null, null, null, task.MetaObject.ProjectHandle, task.MetaObject.ObjectGuid, this);
			if (stEvent != null)
			{
				tbEvent.Text = stEvent;
			}
		}
		/// <summary>
		/// With exactly one row selected, Remove and Change are enabled. Up is enabled when the
		/// index is above 0, and Down when it is below the call count minus one; for example, index
		/// 2 of 3 calls enables Up only. Open depends on whether the name resolves to an object.
		/// Add always stays enabled.
		/// </summary>
		void OnPOUListSelectionChanged(object sender, EventArgs e)
		{
			PouNode[] nodes = GetSelectedPOUNodes();
			if (nodes.Length == 1)
			{
				_removePOUCallButton.Enabled = true;
				_changePOUCallButton.Enabled = true;
				_openPOUButton.Enabled = true;

				ITaskObject task = _editor.GetTaskToRead();
				if (task == null)
				{
					return;
				}
				int nLength = task.POUs.Count;

				int nIndex = GetPOUIndex(nodes[0]);
				if (nIndex > 0)
				{
					_moveUpPOUCallButton.Enabled = true;
				}
				else
				{
					_moveUpPOUCallButton.Enabled = false;
				}
				if (nIndex < nLength - 1)
				{
					_moveDownPOUCallButton.Enabled = true;
				}
				else
				{
					_moveDownPOUCallButton.Enabled = false;
				}

				IMetaObjectStub stub = FindMetaObjectStub(nodes[0].POUName);
				if (stub != null)
				{
					_openPOUButton.Enabled = true;
				}
				else
				{
					_openPOUButton.Enabled = false;
				}
			}
			else
			{
				_removePOUCallButton.Enabled = false;
				_changePOUCallButton.Enabled = false;
				_openPOUButton.Enabled = false;
				_moveUpPOUCallButton.Enabled = false;
				_moveDownPOUCallButton.Enabled = false;
			}
			_addPOUCallButton.Enabled = true;
		}
		/// <summary>
		/// Maps the selected view nodes to their model nodes. The array is empty when nothing is
		/// selected.
		/// </summary>
		PouNode[] GetSelectedPOUNodes()
		{
			PouNode[] nodes = new PouNode[_treeTableView.SelectedNodes.Count];
			for (int nIndex = 0; nIndex < _treeTableView.SelectedNodes.Count; nIndex++)
			{
				TreeTableViewNode node = _treeTableView.SelectedNodes[nIndex];
				PouNode pouNode = _treeTableView.GetModelNode(node) as PouNode;
				Debug.Assert(pouNode != null);
				nodes[nIndex] = pouNode;
			}
			return nodes;
		}
		/// <summary>
		/// Finds a model node's row by reference and returns -1 when it is absent. Callers use the
		/// result as the index into task.POUs, so the row order is taken as the list order.
		/// </summary>
		int GetPOUIndex(PouNode node)
		{
			for (int nIndex = 0; nIndex < _treeTableView.Nodes.Count; nIndex++)
			{
				TreeTableViewNode ttNode = _treeTableView.Nodes[nIndex];
				PouNode pouNode = _treeTableView.GetModelNode(ttNode) as PouNode;
				if (node == pouNode)
				{
					return nIndex;
				}
			}
			return -1;
		}
		/// <summary>
		/// Hides from the POU picker any signature that carries the hide-from-task-configuration
		/// attribute.
		/// </summary>
		static bool InputHelpCallback(IPreCompileContext pcc, ISignature signature, ISignature signParent, ISignature signCurrent)
		{
			if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE_FROM_TASK_CONFIGURATION))
			{
				return false;
			}
			return true;
		}

		#region Constants

		/// <summary>
		/// Restricts the POU picker to programs, and the event picker to the EVENT and BOOL type
		/// classes.
		/// </summary>
		private static readonly Operator[] s_InputAssistantOperators = new Operator[] { Operator.PROGRAM };
		private static readonly TypeClass[] s_tcInputAssistantEventTypeClasses = new TypeClass[] { TypeClass.EVENT, TypeClass.BOOL };


		#endregion

		#region Properties

		/// <summary>
		/// Builds a new one-element category array, with a fresh category instance, on every read.
		/// </summary>
		private static IInputAssistantCategory[] InputAssistantCategories
		{
			get
			{
				IInputAssistantCategory[] ret = new IInputAssistantCategory[1];
				IPOUsInputAssistantCategory poucat = (IPOUsInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_POUS);
				poucat.Name = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ProgramInputAssistantCategory");
				poucat.POUTypes = s_InputAssistantOperators;
				poucat.SetFlag(CategoryFlags.NoStructuredView, false);
				poucat.CallbackSignature = InputHelpCallback;
				ret[0] = poucat;
				return ret;
			}
		}

		#endregion
		/// <summary>
		/// Created by a field initializer, which runs before the constructor body that registers
		/// controls with it.
		/// </summary>
		ControlSwitch _typeControlsSwitch = new ControlSwitch();
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
		private System.Windows.Forms.Panel _panelPOUs;
		private System.Windows.Forms.Panel _paramsPanel;
		private System.Windows.Forms.Panel panel9;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private FreewheelingParameterWindow _freewheelingParams;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Panel _panelPOUList;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton _addPOUCallButton;
		private System.Windows.Forms.ToolStripButton _removePOUCallButton;
		private System.Windows.Forms.ToolStripButton _changePOUCallButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton _moveUpPOUCallButton;
		private System.Windows.Forms.ToolStripButton _moveDownPOUCallButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton _openPOUButton;
		private System.Windows.Forms.Panel panel10;
		private Panel _typePropPanel;
		/// <summary>
		/// Shows informational priority texts from the target, separate from the validation errors
		/// that errorProvider shows.
		/// </summary>
		private ErrorProvider infoProvider;
	}
}
