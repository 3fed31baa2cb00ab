/*
 * Runs a modal WinForms dialog that creates a breakpoint, or replaces an existing one, in a POU of
 * one application. The caller must call the internal Initialize before showing the dialog, because
 * OnLoad throws without an application. On load the dialog fills the POU and task lists. Each POU
 * selection then refills the code positions and instance paths, and every control change passes
 * through UpdateControlStates, which decides what is enabled and whether OK can be pressed. OK
 * checks any condition text as a Bool expression, builds the breakpoint through Common.BPManager,
 * stores it in _bp for the Breakpoint property and closes with DialogResult.OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// Dialog to create breakpoints in a POU.
	/// Use member Breakpoint to get the breakpoint to be created/edited.
	/// </summary>
	[global::PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic(@"core.Breakpoints.Breakpoints.chm::/New_Breakpoint.htm")]
	public class BreakpointDialog : System.Windows.Forms.Form
	{
		#region fields

		/// <summary>
		/// The index of the "Break always" entry in the combo box listing the hit count conditions.
		/// </summary>
		private const int IDX_BREAKALWAYS = 0;

		/// <summary>
		/// The index of the "Break when it has been hit" entry in the combo box listing the hit count conditions.
		/// </summary>
		private const int IDX_BREAKEQUAL = 1;

		/// <summary>
		/// The index of the "Break when a multiple has been hit" entry in the combo box listing the hit count conditions.
		/// </summary>
		private const int IDX_BREAKMULTIPLE = 2;

		/// <summary>
		/// The index of the "Break when greater or equal by did hit" entry in the combo box listing the hit count conditions.
		/// </summary>
		private const int IDX_BREAKGREATEROREQUAL = 3;

		/// <summary>
		/// A reference to the application object in which this breakpoint is created.
		/// </summary>
		private ObjectId _application;

		/// <summary>
		/// A reference to the breakpoint to create or to edit.
		/// </summary>
		private IBP _bp;

		/// <summary>
		/// Indicates whether a breakpoint is edited or it is created.
		/// </summary>
		private bool _bEditBreakpoint;

		#endregion

		#region public methods

		/// <summary>
		/// Create a new instance of BreakpointDialog.
		/// </summary>
		public BreakpointDialog()
		{
			// The designer controls must exist before the condition tab can be removed or the
			// editor placed into _panel.
			InitializeComponent();

			// When the online device lacks the condition feature, the whole condition tab,
			// including the hit count and task settings on it, is dropped from the tab control.
			if(!OnlineDeviceFeatureHelper.CheckFeatureSupport(OnlineFeatureEnum.BreakpointCondition)){
				_tabControl.Controls.Remove(_conditionTabPage);
			}
			// The single-line IEC editor comes from the component manager, not the designer, so it
			// is sized to fill _panel by hand below and inherits the dialog font.
			_conditionIntellisense = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(GUID_SINGLELINEIECTEXTEDITOR);
			//emergency if IEC++ not installed correctly:
			System.Diagnostics.Debug.Assert(_conditionIntellisense != null);
			_conditionIntellisense.Bounds = new Rectangle(0, 0, _panel.Bounds.Width, _panel.Bounds.Height);
			_conditionIntellisense.Font = this.Font;
			_conditionIntellisense.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));
			// Only editors that implement the newer interface can be told to leave Enter, Tab and
			// Escape alone and can report key presses; older editors get neither setting.
			if( _conditionIntellisense is ISingleLineIECTextEditor6 ){
				( _conditionIntellisense as ISingleLineIECTextEditor6 ).AcceptsEnter = false;
				( _conditionIntellisense as ISingleLineIECTextEditor6 ).AcceptsTab = false;
				( _conditionIntellisense as ISingleLineIECTextEditor6 ).AcceptsEscape = false;
				( _conditionIntellisense as ISingleLineIECTextEditor6 ).KeyDown += new System.Windows.Forms.KeyEventHandler(BreakpointDialog_KeyDown);
			}
			// The editor is both stored in the panel's Tag and added as its only child control, so
			// Controls[0] is the editor control that receives the initial focus.
			_panel.Tag = _conditionIntellisense;
			_panel.Controls.Add(_conditionIntellisense.Control);
			_panel.Controls[0].Select();
		}

		/// <summary>
		/// Any key pressed in the condition editor ticks the condition box; ticking raises
		/// CheckedChanged, which runs UpdateControlStates, so typing a condition also switches the
		/// condition on.
		/// </summary>
		private void BreakpointDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(!this._checkCondition.Checked)
				this._checkCondition.Checked = true;
		}

		/// <summary>
		/// Initialize the dialog to create a new breakpoint.
		/// </summary>
		/// <param name="application">The application in which the breakpoint is to be created.</param>
		/// <param name="bpToEdit">A breakpoint to edit; <code>null</code> if no breakpoint has to be edited.</param>
		internal void Initialize(ObjectId application, IBP bpToEdit, bool bShowConditionTab)
		{
			// A null application would leave the dialog uninitialized and make OnLoad throw, so it
			// is rejected here.
			if(application == null)
				throw new ArgumentNullException("application");

			_application = application;
			_bp = bpToEdit;

			// The enable-immediately choice only matters for a new breakpoint, so the box is
			// hidden in edit mode; its initial state comes from the shared Common setting either
			// way.
			_enableImmediatelyCheckBox.Visible = bpToEdit == null;
			_enableImmediatelyCheckBox.Checked = Common.EnableNewBreakpointsImmediately;

			_bEditBreakpoint = !(bpToEdit == null);
			// Only breakpoints that implement IBP3 and carry a non-empty condition preload the
			// editor; the box is ticked as well because UpdateControlStates clears the editor text
			// whenever the box is unchecked.
			if(_bp != null && _bp is IBP3 && !string.IsNullOrEmpty((_bp as IBP3).Condition)){
				this._checkCondition.Checked = true;
				this._conditionIntellisense.Text = (_bp as IBP3).Condition;
			}
			// A new breakpoint starts on the location tab, where a POU and position must be chosen
			// first.
			if(! _bEditBreakpoint) _tabControl.SelectedTab = _locationTabPage;
		}

		/// <summary>
		/// Dummy interface for compatibility reasons
		/// </summary>
		/// <param name="firstCall"></param>
		public void Initialize(bool firstCall)
		{
		}

		/// <summary>
		/// Return the breakpoint created/edited by the user.
		/// </summary>
		internal IBP Breakpoint
		{
			// Holds the breakpoint passed to Initialize until OK succeeds, then the newly created
			// one; after Cancel it is still the value given to Initialize.
			get{ return _bp; }
		}

		/// <summary>
		/// Return whether to enable the new breakpoint immediately.
		/// </summary>
		internal bool EnableImmediately
		{
			// Read straight from the check box, so it reflects the user's choice only while the
			// dialog still exists.
			get { return _enableImmediatelyCheckBox.Checked; }
		}

		#endregion

		#region public overrides

		/// <summary>
		/// Release the resources used by the dialog.
		/// </summary>
		/// <param name="disposing"><code>true</code> to release both managed and unmanaged resources; <code>false</code> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is released here; the condition editor lives as a child
			// of _panel.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region protected overrides

		/// <summary>
		/// Raise the Load event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			// Initialize must have run first, because every list below is derived from
			// _application.
			if(_application == null)
				throw new InvalidOperationException("This dialog has not been initialized yet.");

			base.OnLoad (e);

			// In edit mode the POU list holds only the breakpoint's own POU, so the breakpoint
			// can't be moved to another POU.
			if(_bEditBreakpoint && _bp != null)
			{
				ObjectId oid = new ObjectId(_bp.ProjectHandle, _bp.ObjectGuid);
				_pouComboBox.Items.Add(oid);
			}
			else
			{
				// FillPOUList selects the first entry, and that selection change already fills
				// positions and instance paths through OnPOUComboBoxSelectedIndexChanged.
				FillPOUList();
			}

			FillTaskList();

			// Setting index 0 raises the hit count change handler, which runs UpdateControlStates
			// once before any breakpoint values are applied.
			_hitCountComboBox.SelectedIndex = 0;

			UpdateControlStates();

			if(_bp != null)
			{
				// Set POU
				ObjectId pou = new ObjectId(_bp.ProjectHandle, _bp.ObjectGuid);
				// The combo finds the entry by equality with a freshly built ObjectId; a matching
				// selection change refills the position and instance path lists for that POU.
				_pouComboBox.SelectedItem = pou;

				// Set Position
				_positionComboBox.SelectedItem = new PositionData(pou, _bp.Position);

				// Set Application Path
				if(_bp.InstancePath != null)
				{
					// If the stored path is not among the paths collected for the POU,
					// SelectedIndex stays at -1 and the instance path box stays unchecked.
					_instancePathComboBox.SelectedItem = _bp.InstancePath;
					if(_instancePathComboBox.SelectedIndex >= 0)
						_instancePathCheckBox.Checked = true;
				}

				// Set Tasks
				if(_bp.Tasks != null)
				{
					// A non-null task array turns on task filtering; stored task names that are no
					// longer in the list are skipped.
					_tasksCheckBox.Checked = true;
					foreach(string task in _bp.Tasks)
					{
						int nIdx = _tasksCheckedListBox.Items.IndexOf(task);
						if(nIdx >= 0)
							_tasksCheckedListBox.SetItemChecked(nIdx, true);
					}
				}

				// Set Hit Count Conditions
				switch (_bp.HitCountCondition)
				{
					case HitCountCondition.BreakAlways:
						_hitCountComboBox.SelectedIndex = IDX_BREAKALWAYS;
						break;
					case HitCountCondition.BreakEqual:
						_hitCountComboBox.SelectedIndex = IDX_BREAKEQUAL;
						// NumericUpDown throws on a value outside its 1..65536 range, so the
						// stored hit count must lie in that range.
						_hitCountUpDown.Value = _bp.HitCount;
						break;
					case HitCountCondition.BreakGreaterOrEqual:
						_hitCountComboBox.SelectedIndex = IDX_BREAKGREATEROREQUAL;
						_hitCountUpDown.Value = _bp.HitCount;
						break;
					case HitCountCondition.BreakMultiple:
						_hitCountComboBox.SelectedIndex = IDX_BREAKMULTIPLE;
						_hitCountUpDown.Value = _bp.HitCount;
						break;
					default:
						_hitCountComboBox.SelectedIndex = IDX_BREAKALWAYS;
						break;
				}
				// The title tells an edit from a creation: a breakpoint passed in gets the
				// properties title, otherwise the new-breakpoint title.
				this.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BreakpointProperties");
			}
			else
			{
				this.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NewBreakpoint");
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// BeginUpdate and EndUpdate sit in try/finally so the combo redraws even if collection
		/// throws; the first entry is selected only after the list is complete.
		/// </summary>
		private void FillPOUList()
		{
			try
			{
				_pouComboBox.BeginUpdate();
				_pouComboBox.Items.Clear();

				ArrayList pouList = new ArrayList();
				CollectPOUs(pouList);
				foreach(ObjectId oid in pouList)
				{
					_pouComboBox.Items.Add(oid);
				}
			}
			finally
			{
				_pouComboBox.EndUpdate();
			}

			if(_pouComboBox.Items.Count > 0)
				_pouComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Task names are gathered into a separate collection first; the checked list box is
		/// sorted, so its order need not match collection order.
		/// </summary>
		private void FillTaskList()
		{
			_tasksCheckedListBox.Items.Clear();
			StringCollection tasks = new StringCollection();
			CollectTasks(tasks);

			foreach(string task in tasks)
			{
				_tasksCheckedListBox.Items.Add(task);
			}
		}

		/// <summary>
		/// Supplies completion entries to the condition editor as three parallel arrays of equal
		/// length, looked up as sub-elements of the access path inside the selected POU; with no
		/// POU selected, or when the lookup returns null, all outputs stay null.
		/// </summary>
		private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
			icons = null;
			texts = null;
			descriptions = null;
			bIncludeKeywordsIfAppropriate = false;
			ObjectId pouId = _pouComboBox.SelectedItem as ObjectId;
			if(pouId == null)
				return;
			// The precompile context is requested with an empty application GUID rather than
			// _application.
			IPreCompileContext pcContext = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
			bool bHasError = false;
			IIdentifierInfo[] members = pcContext.FindSubelements(pouId.ObjectGuid, stAccessPath, FindSubelementsFlags.SearchAll, out bHasError);
			if(members != null)
			{
				icons = new Icon[members.Length];
				texts = new string[members.Length];
				descriptions = new string[members.Length];
				for(int i = 0; i < members.Length; i++)
				{
					// No icons are provided, and a member without a comment gets an empty
					// description so the array has no null entries.
					icons[i] = null;
					texts[i] = members[i].Name;
					if (members[i].Comment != null)
						descriptions[i] = members[i].Comment;
					else
						descriptions[i] = string.Empty;
				}
			}
		}

		/// <summary>
		/// Collect all POUs that have their byte code generated
		/// </summary>
		/// <param name="oidList">All POUs of the application</param>
		private void CollectPOUs(ArrayList oidList)
		{
			// Prefers the compile context: a signature qualifies only if its compiled POU has at
			// least one breakpoint entry, is not marked with the hide attribute, still exists and
			// is not an empty object.
			Debug.Assert(_application != null);
			Debug.Assert(oidList != null);

			// If the compile context doesn't implement ICompileContext11, for example when no
			// compile has produced one, the precompile contexts are scanned instead.
			ICompileContext11 cc = SystemInstances.LanguageModelMgr.GetCompileContext(_application.ObjectGuid) as ICompileContext11;
			if(cc != null)
			{
				foreach(ISignature signature in ((ICompileContext10)cc).GetAllSignaturesFlatEx())
				{
					ICompiledPOU pou = cc.GetCompiledPOUById(signature.Id);
					if (pou != null && pou.BreakpointList != null && pou.BreakpointList.Count > 0)
					{
						int nHandle; //necessary if there are more projects
						// Signatures from a library name it by path; the project with that Id
						// supplies the handle, and an unknown library falls back to the
						// application's project.
						if(string.IsNullOrEmpty(signature.LibraryPath))
						{	
							nHandle = _application.ProjectHandle;
						}
						else
						{
							IProject proj = GetProjectById(signature.LibraryPath);
							if(proj != null) nHandle = proj.Handle;
							else  nHandle = _application.ProjectHandle;
						}
						if(!signature.HasAttribute("hide") && SystemInstances.ObjectMgr.ExistsObject(nHandle, signature.ObjectGuid))
						{
							IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nHandle, signature.ObjectGuid);
							if (! typeof(IEmptyObject).IsAssignableFrom(mos.ObjectType))
								oidList.Add(new ObjectId(nHandle, signature.ObjectGuid));
						}
					}
				}
			}
			else
			{
				IPreCompileContext[] pccs;
				try
				{
					// Contexts with an empty application GUID or the dialog's application GUID are
					// searched, and any exception ends the scan, leaving whatever was collected so
					// far.
					pccs = SystemInstances.LanguageModelMgr.AllPreCompileContexts(true, true);
					if (pccs != null)
					{
						foreach (IPreCompileContext pcc in pccs)
						{
							if (pcc.ApplicationGuid == (Guid.Empty) || pcc.ApplicationGuid == (_application.ObjectGuid))
							{
								CollectPOUs(pcc, oidList);
							}
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Collects all POUs that have their byte code generated.
		/// </summary>
		/// <param name="pcc">An IPreCompileContext containing information about compiled objects</param>
		/// <param name="oidList">All POUs of the application</param>
		private void CollectPOUs(IPreCompileContext pcc, ArrayList oidList)
		{
			// Chooses one project handle for every signature of the context from its library path,
			// then walks the signature tree; an exception leaves oidList with the entries added so
			// far.
			Debug.Assert(pcc != null);
			Debug.Assert(oidList != null);

			try
			{
				ISignature[] signs = pcc.AllSignatures;
				int nProjectHandle;

				if(pcc.LibraryPath == null || pcc.LibraryPath.Length == 0)
				{
					nProjectHandle = _application.ProjectHandle;
				}
				else
				{
					IProject proj = GetProjectById(pcc.LibraryPath);
					if(proj != null)
						nProjectHandle = proj.Handle;
					else
						nProjectHandle = _application.ProjectHandle;
				}

				if(signs != null)
					CollectPOUs(pcc, nProjectHandle, signs, oidList);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the first open project whose Id equals stId ignoring case, or null when none
		/// matches.
		/// </summary>
		private static IProject GetProjectById(string stId)
		{
			IProject[] projs = SystemInstances.Engine.Projects.Projects;
			Debug.Assert(projs != null);
			foreach(IProject proj in projs)
			{
				if(String.Compare(stId, proj.Id, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return proj;
				}
			}
			return null;
		}

		/// <summary>
		/// Collects all POUs that have their byte code generated.
		/// </summary>
		/// <param name="pcc">An IPreCompileContext containing information about compiled objects</param>
		/// <param name="nProjectHandle">The project handle</param>
		/// <param name="signs">An array of input signatures</param>
		/// <param name="oidList"> All POUs of the application</param>
		private void CollectPOUs(IPreCompileContext pcc, int nProjectHandle, ISignature[] signs, ArrayList oidList)
		{
			// Walks signatures depth first; each signature is handled inside its own try, so one
			// failing signature doesn't stop its siblings.
			Debug.Assert(signs != null);
			Debug.Assert(oidList != null);

			foreach(ISignature sign in signs)
			{
				try
				{
					// Signatures of type sICASE, sIEXIT or sNONE are skipped together with
					// everything below them.
					if (sign.POUType == Operator.sICASE || sign.POUType == Operator.sIEXIT || sign.POUType == Operator.sNONE)
						continue;

					// Hidden signatures and signatures without an existing object are not listed,
					// but their children are still visited.
					if (! sign.HasAttribute("hide") && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, sign.ObjectGuid))
					{
						oidList.Add(new ObjectId(nProjectHandle, sign.ObjectGuid));
					}

					ISignature[] subSigns = sign.SubSignatures;
					// An empty, non-null sub-signature array on an sInamespace, sITASK or
					// sICONFIGURATION signature is refilled from the context by object GUID; a
					// null array is left alone and stops the descent.
					if (subSigns != null && subSigns.Length == 0)
					{
						if (sign.POUType == Operator.sInamespace 
							|| sign.POUType == Operator.sITASK 
							|| sign.POUType == Operator.sICONFIGURATION )
						{
							subSigns = pcc.GetSubSignatures(sign.ObjectGuid);
						}
					}
					if (subSigns != null)
						CollectPOUs(pcc, nProjectHandle, subSigns, oidList);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Builds the selectable code positions of a POU in display order, ending with the implicit
		/// return position if the manager reports one.
		/// </summary>
		private void CollectPositions(ObjectId oid, ArrayList positionList)
		{
			Debug.Assert(oid != null);
			Debug.Assert(positionList != null);

			long[] positions;
			int[] line; //not used for dialog

			// The line numbers returned alongside the positions are not shown in the dialog.
			Common.BPManager.GetBreakpointPositions(_application.ObjectGuid, oid.ProjectHandle, oid.ObjectGuid, out positions, out line);
			Debug.Assert(positions != null);
			foreach(long position in positions)
			{
				positionList.Add(new PositionData(oid, position));
			}

			IEditorView v = null;
			try
			{
				// Resort position list
				v = CreateEditorView(oid);
				if (v != null)
				{
					// The order comes from a comparer bound to a temporary editor view; without a
					// view the manager's order is kept.
					positionList.Sort(new PositionDataComparer(v));

					// The view was only needed for sorting, so its control is disposed at once.
					if (v.Control != null)
						v.Control.Dispose();
				}
				long nPosition;
				int nLine;
				// Only the first entry with the implicit return position is moved to the end; for
				// example A, R, C with R at that position becomes A, C, R.
				if (Common.BPManager.GetImplicitReturnPosition(oid.ProjectHandle, oid.ObjectGuid, out nPosition, out nLine))
				{
					PositionData pdToMove = null;
					for (int i = 0; i < positionList.Count; i++)
					{
						if ((positionList[i] as PositionData).Position == nPosition)
						{
							pdToMove = positionList[i] as PositionData;
							positionList.RemoveAt(i);
							break;
						}
					}
					if (pdToMove != null)
						positionList.Add(pdToMove);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns an editor view loaded with the given object, or null when no view factory is
		/// registered for the object type or the factory isn't a modeless editor view factory.
		/// </summary>
		private IEditorView CreateEditorView(ObjectId oid)
		{
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(oid.ProjectHandle, oid.ObjectGuid);
			Debug.Assert(mos != null);

			Guid viewFactoryGuid = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes);
			if (viewFactoryGuid == Guid.Empty)
			{
				// Without a default factory, the first registered factory for the object type is
				// used.
				Guid[] viewFactories = SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactories(mos.ObjectType, mos.EmbeddedObjectTypes);
				if (viewFactories != null && viewFactories.Length > 0)
					viewFactoryGuid = viewFactories[0];
			}
			if (viewFactoryGuid == Guid.Empty)
				return null;

			IModelessEditorViewFactory ev = ComponentManager.Singleton.CreateInstance(viewFactoryGuid) as IModelessEditorViewFactory;
			if (ev == null)
				return null;

			IEditorView v = ev.Create();
			if (v != null)
			{
				// The editor must be bound to the object and reloaded before the view can be used
				// to order positions.
				v.Editor.SetObject(mos.ProjectHandle, mos.ObjectGuid);
				v.Editor.Reload();
			}

			return v;
		}

		/// <summary>
		/// Adds one entry per instance of the POU, each prefixed with the application name; for
		/// example application App and instance PLC_PRG.fb1 give App.PLC_PRG.fb1.
		/// </summary>
		private void CollectInstancePaths(ObjectId oid, StringCollection allInstancePaths)
		{
			Debug.Assert(oid != null);
			Debug.Assert(allInstancePaths != null);

			try
			{
				ICompileContext cc = Common.GetCompileContext(_application.ObjectGuid);
				if (cc != null)
				{
					ISignature sign = Common.FindSignature(cc, oid.ProjectHandle, oid.ObjectGuid);

					IVariable[] vars;
					ISignature[] pous;
					string[] instPaths = cc.InstancePaths(sign, out vars, out pous);
					// Paths are added only when the path array and variable array are the same
					// length; otherwise nothing is added and the instance path box later gets
					// disabled.
					if (instPaths != null && (instPaths.Length == vars.Length))
					{
						for (int i = 0; i < instPaths.Length; i++)
						{
							string stInstPath = SystemInstances.LanguageModelMgr.GetApplicationNameByGuid(_application.ObjectGuid) + "." + instPaths[i];
							allInstancePaths.Add(stInstPath);
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Collect all available task names
		/// </summary>
		/// <param name="taskList">All available tasks</param>
		private void CollectTasks(StringCollection taskList)
		{
			// Only direct sub-objects of the application are checked for a task configuration, and
			// every task in each one adds its name; an exception keeps the names collected so far.
			Debug.Assert(taskList != null);

			try
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_application.ProjectHandle, _application.ObjectGuid);
				Debug.Assert(mos != null);

				Guid[] subObjGuids = mos.SubObjectGuids;
				Debug.Assert(subObjGuids != null);
				foreach(Guid subObjGuid in subObjGuids)
				{
					mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_application.ProjectHandle, subObjGuid);
					Debug.Assert(mos != null);

					if(typeof(TaskConfig.ITaskConfigObject).IsAssignableFrom(mos.ObjectType))
					{
						IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_application.ProjectHandle, subObjGuid);
						Debug.Assert(mo != null);
						TaskConfig.ITaskConfigObject taskConfigObj = mo.Object as TaskConfig.ITaskConfigObject;
						Debug.Assert(taskConfigObj != null);

						TaskConfig.ITaskObject[] tasks = taskConfigObj.Tasks;
						if(tasks != null)
						{
							foreach(TaskConfig.ITaskObject task in tasks)
							{
								taskList.Add(task.Name);
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Derives every enabled and visible state from current selections, so each control change
		/// handler calls this method after it changes anything.
		/// </summary>
		private void UpdateControlStates()
		{
			_instancePathComboBox.Enabled = _instancePathCheckBox.Checked;
			bool bDummy = false;
			// The out-of-date hint is shown only while an instance path is requested and the
			// application's language model is not up to date.
			_outOfDateLabel.Visible = (_instancePathCheckBox.Checked
										&& (!SystemInstances.LanguageModelMgr.IsUpToDate(_application.ObjectGuid, out bDummy)));
			_tasksCheckedListBox.Enabled = _tasksCheckBox.Checked;
			// The hit count box is hidden only for the break-always choice.
			_hitCountUpDown.Visible = _hitCountComboBox.SelectedIndex != IDX_BREAKALWAYS;
			_okButton.Enabled = true;
			
			// With no instance paths the box is forced off and disabled; unchecking raises
			// CheckedChanged, which reenters this method once with the box already off.
			if (_instancePathComboBox.Items.Count == 0)
			{
				_instancePathCheckBox.Checked = false;
				_instancePathCheckBox.Enabled = false;
			}
			else
				_instancePathCheckBox.Enabled = true;
			
			// OK needs a POU and a position, and also an instance path when the instance path box
			// is on.
			if(_pouComboBox.SelectedIndex < 0
				|| _positionComboBox.SelectedIndex < 0
				|| (_instancePathCheckBox.Checked && _instancePathComboBox.SelectedIndex < 0))
			{
				_okButton.Enabled = false;
			}

			// The condition box and editor are enabled together from EnableCondition, which
			// queries the language model and the online device each time.
			this._checkCondition.Enabled = this.EnableCondition();
			this._conditionIntellisense.Control.Enabled = this._checkCondition.Enabled;
			// Unchecking the condition box erases the text, so OK then sends an empty condition
			// and skips validation.
			if(!this._checkCondition.Checked)
				this._conditionIntellisense.Text = string.Empty;
		}

		/// <summary>
		/// Replaces the list contents with the GUIDs of all objects in the project whose type
		/// implements IApplicationObject.
		/// </summary>
		private static void GetAllAppObjectGuids(int nProjectHandle, ArrayList collToFill)
		{
			if(collToFill == null)
				throw new ArgumentNullException("collToFill");
			collToFill.Clear();

			Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
			Debug.Assert(guids != null);

			foreach(Guid guid in guids)
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				Debug.Assert(mos != null);

				if(typeof(global::PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
				{
					collToFill.Add(guid);
				}
			}
		}

		/// <summary>
		/// Builds a dotted name: an application object is prefixed with its PLC logic ancestor, any
		/// other object with its parent names up to, but not including, the first PLC logic or
		/// application ancestor; for example object A in folder F under an application gives F.A.
		/// </summary>
		private static string GetSignatureName(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);

			StringBuilder sb = new StringBuilder(mos.Name);

			if(typeof(global::PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
			{
				Guid guid = GetResObjectGuid(mos.ProjectHandle, mos.ObjectGuid);

				IMetaObjectStub resObj = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, guid);
				Debug.Assert(resObj != null);
				sb.Insert(0, resObj.Name + ".");
			}
			else
			{
				while(mos.ParentObjectGuid != Guid.Empty)
				{
					mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
					Debug.Assert(mos != null);

					if(typeof(global::PELTELOR.ElreVia.PlcLogicObject.IPlcLogicObject).IsAssignableFrom(mos.ObjectType)
						|| typeof(global::PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
					{
						break;
					}

					sb.Insert(0, mos.Name + ".");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Walks up the parents and returns the first ancestor that is a PLC logic object, or
		/// Guid.Empty when the root is reached without one.
		/// </summary>
		private static Guid GetResObjectGuid(int nProjectHandle, Guid appObjectGuid)
		{
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, appObjectGuid);
			Debug.Assert(mos != null);

			while(mos.ParentObjectGuid != Guid.Empty)
			{
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
				Debug.Assert(mos != null);

				if(typeof(global::PELTELOR.ElreVia.PlcLogicObject.IPlcLogicObject).IsAssignableFrom(mos.ObjectType))
					return mos.ObjectGuid;
			}

			return Guid.Empty;
		}

		#endregion

		#region Windows.Forms.Designer generated code

		/// <summary>
		/// The four hit count items come from resources in the order the IDX_ constants assume, and
		/// the up-down is limited to 1..65536.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BreakpointDialog));
			this._tabControl = new System.Windows.Forms.TabControl();
			this._conditionTabPage = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._panel = new System.Windows.Forms.Panel();
			this._checkCondition = new System.Windows.Forms.CheckBox();
			this._hitCountGroupBox = new System.Windows.Forms.GroupBox();
			this._hitCountUpDown = new System.Windows.Forms.NumericUpDown();
			this._hitCountComboBox = new System.Windows.Forms.ComboBox();
			this._tasksGroupBox = new System.Windows.Forms.GroupBox();
			this._tasksCheckedListBox = new System.Windows.Forms.CheckedListBox();
			this._tasksCheckBox = new System.Windows.Forms.CheckBox();
			this._locationTabPage = new System.Windows.Forms.TabPage();
			this._instancePathComboBox = new System.Windows.Forms.ComboBox();
			this._positionComboBox = new System.Windows.Forms.ComboBox();
			this._pouComboBox = new System.Windows.Forms.ComboBox();
			this._instancePathCheckBox = new System.Windows.Forms.CheckBox();
			this._positionLabel = new System.Windows.Forms.Label();
			this._pouLabel = new System.Windows.Forms.Label();
			this._outOfDateLabel = new System.Windows.Forms.Label();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._enableImmediatelyCheckBox = new System.Windows.Forms.CheckBox();
			this._tabControl.SuspendLayout();
			this._conditionTabPage.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this._hitCountGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._hitCountUpDown)).BeginInit();
			this._tasksGroupBox.SuspendLayout();
			this._locationTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tabControl
			// 
			this._tabControl.Controls.Add(this._conditionTabPage);
			this._tabControl.Controls.Add(this._locationTabPage);
			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			// 
			// _conditionTabPage
			// 
			this._conditionTabPage.Controls.Add(this.groupBox1);
			this._conditionTabPage.Controls.Add(this._hitCountGroupBox);
			this._conditionTabPage.Controls.Add(this._tasksGroupBox);
			resources.ApplyResources(this._conditionTabPage, "_conditionTabPage");
			this._conditionTabPage.Name = "_conditionTabPage";
			this._conditionTabPage.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._panel);
			this.groupBox1.Controls.Add(this._checkCondition);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _panel
			// 
			this._panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._panel, "_panel");
			this._panel.Name = "_panel";
			// 
			// _checkCondition
			// 
			resources.ApplyResources(this._checkCondition, "_checkCondition");
			this._checkCondition.Name = "_checkCondition";
			this._checkCondition.UseVisualStyleBackColor = true;
			this._checkCondition.CheckedChanged += new System.EventHandler(this._checkCondition_CheckedChanged);
			// 
			// _hitCountGroupBox
			// 
			this._hitCountGroupBox.Controls.Add(this._hitCountUpDown);
			this._hitCountGroupBox.Controls.Add(this._hitCountComboBox);
			resources.ApplyResources(this._hitCountGroupBox, "_hitCountGroupBox");
			this._hitCountGroupBox.Name = "_hitCountGroupBox";
			this._hitCountGroupBox.TabStop = false;
			// 
			// _hitCountUpDown
			// 
			resources.ApplyResources(this._hitCountUpDown, "_hitCountUpDown");
			this._hitCountUpDown.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
			this._hitCountUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._hitCountUpDown.Name = "_hitCountUpDown";
			this._hitCountUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// _hitCountComboBox
			// 
			this._hitCountComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._hitCountComboBox, "_hitCountComboBox");
			this._hitCountComboBox.Items.AddRange(new object[] {
            resources.GetString("_hitCountComboBox.Items"),
            resources.GetString("_hitCountComboBox.Items1"),
            resources.GetString("_hitCountComboBox.Items2"),
            resources.GetString("_hitCountComboBox.Items3")});
			this._hitCountComboBox.Name = "_hitCountComboBox";
			this._hitCountComboBox.SelectedIndexChanged += new System.EventHandler(this.OnHitCountComboBoxSelectedIndexChanged);
			// 
			// _tasksGroupBox
			// 
			this._tasksGroupBox.Controls.Add(this._tasksCheckedListBox);
			this._tasksGroupBox.Controls.Add(this._tasksCheckBox);
			resources.ApplyResources(this._tasksGroupBox, "_tasksGroupBox");
			this._tasksGroupBox.Name = "_tasksGroupBox";
			this._tasksGroupBox.TabStop = false;
			// 
			// _tasksCheckedListBox
			// 
			resources.ApplyResources(this._tasksCheckedListBox, "_tasksCheckedListBox");
			this._tasksCheckedListBox.Name = "_tasksCheckedListBox";
			this._tasksCheckedListBox.Sorted = true;
			// 
			// _tasksCheckBox
			// 
			resources.ApplyResources(this._tasksCheckBox, "_tasksCheckBox");
			this._tasksCheckBox.Name = "_tasksCheckBox";
			this._tasksCheckBox.CheckedChanged += new System.EventHandler(this.OnTasksCheckBoxCheckedChanged);
			// 
			// _locationTabPage
			// 
			this._locationTabPage.Controls.Add(this._instancePathComboBox);
			this._locationTabPage.Controls.Add(this._positionComboBox);
			this._locationTabPage.Controls.Add(this._pouComboBox);
			this._locationTabPage.Controls.Add(this._instancePathCheckBox);
			this._locationTabPage.Controls.Add(this._positionLabel);
			this._locationTabPage.Controls.Add(this._pouLabel);
			this._locationTabPage.Controls.Add(this._outOfDateLabel);
			resources.ApplyResources(this._locationTabPage, "_locationTabPage");
			this._locationTabPage.Name = "_locationTabPage";
			this._locationTabPage.UseVisualStyleBackColor = true;
			// 
			// _instancePathComboBox
			// 
			this._instancePathComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._instancePathComboBox, "_instancePathComboBox");
			this._instancePathComboBox.Name = "_instancePathComboBox";
			this._instancePathComboBox.SelectedIndexChanged += new System.EventHandler(this.OnInstancePathComboBoxSelectedIndexChanged);
			// 
			// _positionComboBox
			// 
			this._positionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._positionComboBox, "_positionComboBox");
			this._positionComboBox.Name = "_positionComboBox";
			this._positionComboBox.SelectedIndexChanged += new System.EventHandler(this.OnPositionComboBoxSelectedIndexChanged);
			// 
			// _pouComboBox
			// 
			this._pouComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this._pouComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this._pouComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._pouComboBox, "_pouComboBox");
			this._pouComboBox.Name = "_pouComboBox";
			this._pouComboBox.Sorted = true;
			this._pouComboBox.SelectedIndexChanged += new System.EventHandler(this.OnPOUComboBoxSelectedIndexChanged);
			// 
			// _instancePathCheckBox
			// 
			resources.ApplyResources(this._instancePathCheckBox, "_instancePathCheckBox");
			this._instancePathCheckBox.Name = "_instancePathCheckBox";
			this._instancePathCheckBox.CheckedChanged += new System.EventHandler(this.OnInstancePathCheckBoxCheckedChanged);
			// 
			// _positionLabel
			// 
			resources.ApplyResources(this._positionLabel, "_positionLabel");
			this._positionLabel.Name = "_positionLabel";
			// 
			// _pouLabel
			// 
			resources.ApplyResources(this._pouLabel, "_pouLabel");
			this._pouLabel.Name = "_pouLabel";
			// 
			// _outOfDateLabel
			// 
			resources.ApplyResources(this._outOfDateLabel, "_outOfDateLabel");
			this._outOfDateLabel.Name = "_outOfDateLabel";
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			// 
			// _enableImmediatelyCheckBox
			// 
			resources.ApplyResources(this._enableImmediatelyCheckBox, "_enableImmediatelyCheckBox");
			this._enableImmediatelyCheckBox.Name = "_enableImmediatelyCheckBox";
			this._enableImmediatelyCheckBox.UseVisualStyleBackColor = true;
			// 
			// BreakpointDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._enableImmediatelyCheckBox);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BreakpointDialog";
			this.ShowInTaskbar = false;
			this._tabControl.ResumeLayout(false);
			this._conditionTabPage.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this._hitCountGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._hitCountUpDown)).EndInit();
			this._tasksGroupBox.ResumeLayout(false);
			this._locationTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event handler methods

		private void OnInstancePathCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnTasksCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnHitCountComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Refills the position and instance path lists for the new POU; the finally block ends
		/// both updates, selects the first position and refreshes control states even if collection
		/// throws.
		/// </summary>
		private void OnPOUComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				_positionComboBox.BeginUpdate();
				_positionComboBox.Items.Clear();

				_instancePathComboBox.BeginUpdate();
				_instancePathComboBox.Items.Clear();

				ObjectId oid = _pouComboBox.SelectedItem as ObjectId;
				ArrayList positionList = new ArrayList();
				StringCollection allInstancePaths = new StringCollection();

				if(oid != null)
				{
					CollectPositions(oid, positionList);
					CollectInstancePaths(oid, allInstancePaths);
				}

				foreach(PositionData data in positionList)
				{
					// Positions whose ToString returns null have no displayable text and are left
					// out of the list.
					if(data.ToString() != null)
						_positionComboBox.Items.Add(data);
				}

				foreach(string stPath in allInstancePaths)
				{
					_instancePathComboBox.Items.Add(stPath);
				}
			}
			finally
			{
				_positionComboBox.EndUpdate();
				_instancePathComboBox.EndUpdate();
				if(_positionComboBox.Items.Count > 0)
					_positionComboBox.SelectedIndex = 0;

				UpdateControlStates();
			}
		}

		private bool EnableCondition()
		{
			ILanguageModelManager20 lmmgr = SystemInstances.LanguageModelMgr as ILanguageModelManager20;
			if(lmmgr == null) return false;
			ObjectId oid = _pouComboBox.SelectedItem as ObjectId;
			if(oid == null)return false;
			ICompileContext cc = lmmgr.GetCompileContext(_application.ObjectGuid);
			if(cc == null)
				return false;

			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(oid.ProjectHandle, oid.ObjectGuid);
			if(stub == null)
				return false;

			ISignature scope = cc.GetSignature(stub.ObjectGuid);
			if(scope == null)
				return false;

			// The POU's scope is created in the compile context before the typifier for that scope
			// is requested.
			cc.CreateIScope(scope.Id);

			ILanguageModelBuilder3 lmb = lmmgr.CreateLanguageModelBuilder() as ILanguageModelBuilder3;
			if(lmb == null)
				return false;

			IExpressionTypifier6 typifier = lmmgr.CreateTypifier(_application.ObjectGuid, scope.Id, false, false) as IExpressionTypifier6;
			if(typifier == null)
				return false;
			IOnlineApplication onlineApplication = SystemInstances.OnlineMgr.GetApplication(_application.ObjectGuid);
			if(onlineApplication != null)
			{
				if(onlineApplication is IOnlineApplication17)
				{
					IOnlineDevice10 onlineDev = onlineApplication.OnlineDevice as IOnlineDevice10;
					if(onlineDev == null)
					{
						return false;
					}
					IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_application.ProjectHandle, onlineDev.DeviceObjectGuid);
					global::PELTELOR.ElreVia.DeviceObject.IDeviceObject dev = mo.Object as global::PELTELOR.ElreVia.DeviceObject.IDeviceObject;
					if(dev == null)
					{
						return false;
					}
					global::PELTELOR.ElreVia.Core.Device.IDeviceIdentification id = dev.DeviceIdentification;
					System.Version version;
					if(!System.Version.TryParse(id.Version, out version))
					{
						return false;
					}
					return version >= new System.Version(3, 5, 4, 0);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Parses and types the condition in the POU's scope; it returns true only for a Bool
		/// expression with no error or exception messages, and otherwise false, with any reasons
		/// added to errors.
		/// </summary>
		private bool ValidateCondition(LList<string> errors)
		{
			try
			{
				ILanguageModelManager20 lmmgr = SystemInstances.LanguageModelMgr as ILanguageModelManager20;
				if(lmmgr == null) return false;
				ObjectId oid = _pouComboBox.SelectedItem as ObjectId;
				ICompileContext cc = lmmgr.GetCompileContext(_application.ObjectGuid);
				if(cc == null)
					return false;

				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(oid.ProjectHandle, oid.ObjectGuid);
				if(stub == null)
					return false;

				ISignature scope = cc.GetSignature(stub.ObjectGuid);
				if(scope == null)
					return false;

				ILanguageModelUtilities2 lmu = (ILanguageModelUtilities2)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILanguageModelUtilities).FullName);
				if(lmu == null)
					return false;
				IEnumerable<IMessage> messages;
				IExpression e = lmu.CompileUtils.ParseAndTypifyExpression(_application.ObjectGuid, this._conditionIntellisense.Text, scope.Id, out messages);
				foreach(IMessage message in messages)
				{
					// Warnings and informational messages don't block the condition; only errors
					// and exceptions count.
					if(message.Severity == Severity.Error || message.Severity == Severity.Exception)
						errors.Add(message.Text);
				}
				if(errors.Count == 0)
				{
					// An expression that parses but is not Bool, such as an INT sum, adds the
					// not-boolean message.
					if((e.Type == null) || (e.Type.Class != TypeClass.Bool))
						errors.Add(Strings.ConditionNotBoolean);
					else
						return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// A failing condition keeps the dialog open and shows each collected error on its own
		/// line, or a generic message naming the condition when none was collected.
		/// </summary>
		private void OnOkButtonClick(object sender, System.EventArgs e)
		{
			string condition = this._conditionIntellisense.Text;
			LList<string> errors = new LList<string>();
			if(!string.IsNullOrEmpty(condition) && !ValidateCondition(errors))
			{
				StringBuilder sb = new StringBuilder();
				string mes = string.Format("Unexpected Problem in condition: {0}", condition);
				if(errors.Count > 0)
				{
					foreach(string err in errors)
					{
						sb.AppendLine(err);
					}
					mes = sb.ToString();
				}
				SystemInstances.Engine.MessageService.Error(mes);
				return;
			}
			ObjectId oid = _pouComboBox.SelectedItem as ObjectId;
			Debug.Assert(oid != null);

			PositionData posData = _positionComboBox.SelectedItem as PositionData;
			Debug.Assert(posData != null);

			string stInstPath = null;
			if(_instancePathCheckBox.Checked)
				stInstPath = (string)_instancePathComboBox.SelectedItem;

			// Ticking the task box with no task checked gives an empty array, which differs from
			// the null used when the box is off.
			string[] tasks = null;
			if(_tasksCheckBox.Checked)
			{
				tasks = new string[_tasksCheckedListBox.CheckedItems.Count];
				_tasksCheckedListBox.CheckedItems.CopyTo(tasks, 0);
			}

			HitCountCondition hitCountCond;
			int nHitCount;
			// Break-always always sends a hit count of 0; the other choices send the up-down
			// value.
			switch (_hitCountComboBox.SelectedIndex)
			{
				case IDX_BREAKALWAYS:
					hitCountCond = HitCountCondition.BreakAlways;
					nHitCount = 0;
					break;
				case IDX_BREAKEQUAL:
					hitCountCond = HitCountCondition.BreakEqual;
					nHitCount = (int)_hitCountUpDown.Value;
					break;
				case IDX_BREAKGREATEROREQUAL:
					hitCountCond = HitCountCondition.BreakGreaterOrEqual;
					nHitCount = (int)_hitCountUpDown.Value;
					break;
				case IDX_BREAKMULTIPLE:
					hitCountCond = HitCountCondition.BreakMultiple;
					nHitCount = (int)_hitCountUpDown.Value;
					break;
				default:
					hitCountCond = HitCountCondition.BreakAlways;
					nHitCount = 0;
					break;
			}

			// The overload with the condition receives the editor text and false for its extra
			// flag; in edit mode the result replaces the breakpoint given to Initialize.
			if(Common.BPManager != null)
				_bp = Common.BPManager.CreateBreakpoint(_application.ObjectGuid, oid.ProjectHandle, oid.ObjectGuid, (long)posData.Position, stInstPath, tasks, hitCountCond, nHitCount, false, condition);
			else
				_bp = ((IBPManager)Common.BPManager).CreateBreakpoint(_application.ObjectGuid, oid.ProjectHandle, oid.ObjectGuid, (long) posData.Position, stInstPath, tasks, hitCountCond, nHitCount);

			// Setting DialogResult before Close makes ShowDialog return OK to the caller.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void OnPositionComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnInstancePathComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Toggling the condition box refreshes control states, which also clears the editor text
		/// when the box is unchecked.
		/// </summary>
		private void _checkCondition_CheckedChanged(object sender, System.EventArgs e)
		{
			this.UpdateControlStates();
		}

		#endregion

		#region Windows.Forms.Designer generated code variables

		private TabControl _tabControl;
		private TabPage _locationTabPage;
		private TabPage _conditionTabPage;
		private Button _okButton;
		private Button _cancelButton;
		private Label _pouLabel;
		private Label _positionLabel;
		private CheckBox _instancePathCheckBox;
		private GroupBox _tasksGroupBox;
		private CheckedListBox _tasksCheckedListBox;
		private GroupBox _hitCountGroupBox;
		private ComboBox _hitCountComboBox;
		private CheckBox _tasksCheckBox;
		private ComboBox _pouComboBox;
		private ComboBox _positionComboBox;
		private ComboBox _instancePathComboBox;
		private Label _outOfDateLabel;
		private NumericUpDown _hitCountUpDown;
		private CheckBox _enableImmediatelyCheckBox;
		private GroupBox groupBox1;
		/// <summary>
		/// Created in the constructor rather than by the designer; its Control is the child of
		/// _panel and its Text is the condition used by OK.
		/// </summary>
		private ISingleLineIECTextEditor _conditionIntellisense;
		private CheckBox _checkCondition;
		/// <summary>
		/// Component identity passed to the component manager to create the condition editor.
		/// </summary>
		private static readonly Guid GUID_SINGLELINEIECTEXTEDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
		private static readonly Guid GUID_INTELLISENSEBUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");

		/// <summary>
		/// This variable is required by the Windows.Forms Designer.
		/// It must be serialized with the .resx file.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Host panel for the condition editor; its Tag holds the same editor instance.
		/// </summary>
		private System.Windows.Forms.Panel _panel;

		#endregion
	}
}
