/*
 * Edits the record settings of a trace packet's working copy for a trace or trend visual element
 * and keeps the view in step with it. The view calls the public change handlers. Each handler
 * writes the new value into the working copy, sends the normalized value back to the view through
 * the model listener, and runs the matching check, which shows or clears an error at its editor
 * position. Initialize must run before any handler, because they all read the working copy it
 * stores. The trigger signal kind and the kind of variable being edited are shared state that
 * steer validation, input assistant categories and completion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualElem.Trace.Appearance;
using static PELTELOR.ElreVia.VisualElem.Trace.Common.Utils;
using PELTELOR.ElreVia.VisualElem.Trace.Copy;
using PELTELOR.ElreVia.VisualElem.Trace.Advanced;
using PELTELOR.ElreVia.VisualElem.Trend.Advanced;


namespace PELTELOR.ElreVia.VisualElem.Trace.Record
{
	internal sealed class RecordSettingsControlController : AbstractTraceConfigController, IRecordSettingsControlViewListener
	{
		/// <summary>
		/// Passed to ComponentManager to create the offline device trace manager that validates
		/// trigger levels.
		/// </summary>
		private static readonly Guid GUID_OFFLINE_DEVICE_TRACE_MANAGER = new Guid("{4611170C-E69B-434C-A029-1ACD3B5B31AB}");

		private static readonly IConverterFromIEC s_converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

        /// <summary>
        /// Created on first access through OfflineDeviceTraceManager and shared by every instance
        /// of this controller.
        /// </summary>
        private static IOfflineDeviceTraceManager s_OfflineDeviceTraceManager = null;

        private IRecordSettingsControlModelListener _recordSettingsControlModelListener;

		/// <summary>
		/// Null until Initialize stores the packet; every change handler reads and writes it, so
		/// none may run before that.
		/// </summary>
		private ITraceMgrPacket _traceMgrPacketWorkingCopy = null;

		/// <summary>
		/// Tasks of the application, read once in the constructor; used to find the selected task
		/// and its cycle time.
		/// </summary>
		private ITaskObject[] _allTasks;

		private IInputAssistantCategory[] _inputAssistantCategoriesTriggerVariable;

		private IInputAssistantCategory[] _inputAssistantCategoriesRecordCondition;

		/// <summary>
		/// Single-category arrays for completion, split from the trigger categories so
		/// IntellisenseCategories can offer only variables or only parameters.
		/// </summary>
		private IInputAssistantCategory[] _intellisenseCategoriesTriggerVariable;

		private IInputAssistantCategory[] _intellisenseCategoriesTriggerParameters;

		/// <summary>
		/// Set by BeforeVariableSelection and LauchInputAssistant and read by
		/// IntellisenseCategories to pick which categories completion uses.
		/// </summary>
		private EKindOfVariable _eKindOfVariableForInputAssistant = EKindOfVariable.TriggerVariable;

		/// <summary>
		/// False until Initialize runs or PostTriggerChanged parses a value; while false,
		/// UpdateBufferDuration shows an empty duration.
		/// </summary>
		private bool _bPostTriggerSamplesSyntaxOk = false;

		/// <summary>
		/// Filled by CreateVarInputCategory in the constructor and copied into AllowPointers before
		/// the input assistant opens for that kind.
		/// </summary>
		private bool _bAllowPointerForTriggerVariable;

		private bool _bAllowPointerForConditionVariable;

		/// <summary>
		/// Whether the trigger names a variable or a parameter; this decides how the trigger is
		/// checked, typed and completed.
		/// </summary>
		private ESignal _eTriggerSignal = ESignal.None;

		private IVisualElem _element;

		/// <summary>
		/// Creates the manager lazily. The as cast yields null if the created instance lacks the
		/// interface; the field then stays null, so creation is attempted again on the next access.
		/// </summary>
		private static IOfflineDeviceTraceManager OfflineDeviceTraceManager
		{
			get
			{
				if (s_OfflineDeviceTraceManager == null)
				{
					s_OfflineDeviceTraceManager = ComponentManager.Singleton.CreateInstance(GUID_OFFLINE_DEVICE_TRACE_MANAGER) as IOfflineDeviceTraceManager;
				}
				return s_OfflineDeviceTraceManager;
			}
		}

		/// <summary>
		/// Shows the tasks of the application and the trigger edges, and builds the input assistant
		/// categories: variables or parameters for the trigger, bool and integer variables for the
		/// record condition.
		/// </summary>
		internal RecordSettingsControlController(IRecordSettingsControlModelListener recordSettingsControlModelListener, int iProjectHandle, Guid gdApplication, Guid gdVisualization, IVisualElem element)
			: base(iProjectHandle, gdApplication, gdVisualization)
		{
			Debug.Assert(null != recordSettingsControlModelListener);
			_recordSettingsControlModelListener = recordSettingsControlModelListener;
			_element = element;

			// The tasks are sent to the view once here, and the offered trigger edges are fixed to
			// positive, negative and both.
			_allTasks = Utils.DetermineAllTasksOfApplication(_iProjectHandle, _gdApplication);
			_recordSettingsControlModelListener.ShowTasks(_allTasks);
			_recordSettingsControlModelListener.ShowTriggerEdges(new TriggerEdge[] { TriggerEdge.Positive, TriggerEdge.Negative, TriggerEdge.Both });

			// Index 0 is the variable category and index 1 the parameter category; completion
			// offers only the kind that matches the trigger signal.
			_inputAssistantCategoriesTriggerVariable = new IInputAssistantCategory[2];
			_inputAssistantCategoriesTriggerVariable[0] = CreateVarInputCategory(Strings.TraceVariablesCategory, s_PrimitiveTypeClasses, OnInputAssistantVariable, out _bAllowPointerForTriggerVariable);
			_inputAssistantCategoriesTriggerVariable[1] = CreateParamInputCategory();
			_intellisenseCategoriesTriggerVariable = new IInputAssistantCategory[] { _inputAssistantCategoriesTriggerVariable[0] };
			_intellisenseCategoriesTriggerParameters = new IInputAssistantCategory[] { _inputAssistantCategoriesTriggerVariable[1] };

			// The record condition has one category, filtered by the allowed condition type
			// classes rather than the primitive ones used for the trigger.
			_inputAssistantCategoriesRecordCondition = new IInputAssistantCategory[1];
			_inputAssistantCategoriesRecordCondition[0] = CreateVarInputCategory(Strings.TraceVariablesCategory, s_AllowedConditionTypeClasses, OnInputAssistantVariable, out _bAllowPointerForConditionVariable);
		}

		/// <summary>
		/// Validates the trigger name for the current signal kind, shows the result at the trigger
		/// variable editor, and returns true when no error text remains. A parameter only needs to
		/// exist. A variable must be a trace variable and must not be a pointer dereference; when
		/// IsTraceVariable fails, its own error text is shown.
		/// </summary>
		private bool CheckTriggerVar()
		{
			IType triggetType;
			string stError = String.Empty;
			bool bInvalid = false;

			if (ESignal.Parameter == _eTriggerSignal)
			{
				if (!ParamHelper.ParameterExists(_traceMgrPacketWorkingCopy.TriggerVariable))
				{
					stError = Strings.UnknownTriggerParameter;
				}
			}
			else
			{
				if (IsTraceVariable(_traceMgrPacketWorkingCopy.TriggerVariable, out triggetType, out stError, out bInvalid))
				{
					if (IsPointerDeref(_traceMgrPacketWorkingCopy.TriggerVariable))
					{
						stError = Strings.TriggerIsPointerDeRef;
					}
				}
			}

            _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerVariable, stError);

			return String.IsNullOrEmpty(stError);
		}

		/// <summary>
		/// Checks the trigger level against the trigger type: a non-boolean type needs a level and
		/// a boolean one must have none. A level that passes is then handed to the offline device
		/// trace manager with the type class and application. With an unknown type, an empty level
		/// gives no error and a non-empty one is invalid; for example, an integer trigger with an
		/// empty level shows the analog-trigger error.
		/// </summary>
		private bool CheckTriggerLevel()
		{
			string triggerLevel = _traceMgrPacketWorkingCopy.TriggerLevel;
			string stError = String.Empty;

			// Check type level combination
            IType type = GetTriggerType();
            if (type != null)
            {
                // True when the trigger type is not boolean, which is when a level is required.
                bool bBool = !IsBool(type.Class);
                if (bBool && String.IsNullOrEmpty(triggerLevel))
                {
                    stError = Strings.ExpectedTriggerLevelForAnalogTrigger;
                }
                else if (!bBool && !String.IsNullOrEmpty(triggerLevel))
                {
                    stError = Strings.NoTriggerLevelAllowedForBooleanTrigger;
                }
            }

			if (String.IsNullOrEmpty(stError) && !String.IsNullOrEmpty(triggerLevel))
			{
				// Check validity of trigger level
				if ((null == type) || (!OfflineDeviceTraceManager.IsTriggerLevelValid(triggerLevel, type.Class, _gdApplication)))
				{
					stError = Strings.InvalidTriggerLevel;
				}
			}

			_recordSettingsControlModelListener.ShowError(EditorPosition.TriggerLevel, stError);
            
            return String.IsNullOrEmpty(stError);
		}

		/// <summary>
		/// Validates the record condition in this order: resolvable trace expression, known type,
		/// no pointer dereference, boolean type. The first failure stops the later checks, and its
		/// text is shown. An empty condition is valid and clears the error.
		/// </summary>
		private bool CheckCondition()
		{
			string stError = String.Empty;
			bool bRecordConditionCheckOk = true;
			string stCondition = _traceMgrPacketWorkingCopy.Condition;
            if (String.IsNullOrEmpty(stCondition))
            {
                _recordSettingsControlModelListener.ShowError(EditorPosition.RecordCondition, string.Empty);
                return true;
            }

			IType type = null;          
            bool bInvalidTerm = false;
			if (bRecordConditionCheckOk && !IsTraceVariable(stCondition, out type, out stError, out bInvalidTerm))
			{
				// When IsTraceVariable flagged an invalid term, its own message is kept; otherwise
				// the generic unknown-condition text replaces it.
				if(!bInvalidTerm)
				{
                    stError = Strings.UnknownCondition;
				}
				bRecordConditionCheckOk = false;
			}

			if (bRecordConditionCheckOk && null == type)
			{
                stError = Strings.UnknownCondition;
				bRecordConditionCheckOk = false;
			}

            if (bRecordConditionCheckOk && TraceTypeHelper2.ContainsPointerDeref(stCondition))
            {
                stError = Strings.RecordConditionContainsPointerDeRef;
                bRecordConditionCheckOk = false;
            }

			// Reached only with a non-null type, because the check above sets the flag to false
			// otherwise.
			if (bRecordConditionCheckOk && !IsBool(type.Class))
			{
                stError = String.Format(Strings.RecordConditionInvalidType_1, type.ToString());
				bRecordConditionCheckOk = false;
			}

            _recordSettingsControlModelListener.ShowError(EditorPosition.RecordCondition, stError);

            return bRecordConditionCheckOk;
		}
		
        /// <summary>
        /// Boolean here means BOOL, BIT or BITCONST; this decides that a trigger takes no level and
        /// that a record condition has a usable type.
        /// </summary>
        public static bool IsBool(TypeClass tc)
        {
            return TypeClass.T_BOOL == tc || TypeClass.T_BIT == tc || TypeClass.T_BITCONST == tc;
        }

		private ulong? GetTaskCycleMicros()
		{
			return Utils.GetTaskCycleTimeMicros(_traceMgrPacketWorkingCopy.TaskName, _allTasks, _iProjectHandle, _gdApplication);
		}

		/// <summary>
		/// Shows how long the buffer covers, or an empty text when the task cycle time is unknown
		/// or the post-trigger text failed to parse. The result of BufferDurationMicros is divided
		/// by 1000 before MillisToStr formats it, so 250000 becomes 250.
		/// </summary>
		private void UpdateBufferDuration()
		{
            ulong? optCycleTimeMicros = GetTaskCycleMicros();
			string stBufferDuration = String.Empty;
            if (optCycleTimeMicros != null && _bPostTriggerSamplesSyntaxOk)
            {
                double dTBufferMicros =  (double)Utils.TraceConfigurationUtilities.BufferDurationMicros(_traceMgrPacketWorkingCopy.PostTriggerSamples, _traceMgrPacketWorkingCopy.EveryNCycles, optCycleTimeMicros.GetValueOrDefault())/1000;
                stBufferDuration = MillisToStr(dTBufferMicros);
            }

            _recordSettingsControlModelListener.ShowBufferDuration(stBufferDuration);
		}

		/// <summary>
		/// A parameter is typed by ParamHelper; anything else is typed by parsing the trigger as an
		/// IEC expression in the application, returning null when it cannot be parsed.
		/// </summary>
		private IType GetTriggerType()
		{
			if (ESignal.Parameter == _eTriggerSignal)
			{
				return ParamHelper.GetParamType(_traceMgrPacketWorkingCopy.TriggerVariable);
			}
			else
			{
				ITraceTypeHelper2 traceTypeHelper = TraceTypeHelper2;
				IIECExprInfo iecExprInfo = traceTypeHelper.GetIECExprInfo(_traceMgrPacketWorkingCopy.TriggerVariable, _gdApplication);
				if (null == iecExprInfo)
				{
					return null;
				}
				return iecExprInfo.Type;
			}
		}

		/// <summary>
		/// Returns false when no trace type helper is available; the variable name that
		/// IsPointerDeref reports is discarded.
		/// </summary>
		private bool IsPointerDeref(string stExp)
		{
			ITraceTypeHelper2 traceTypeHelper;
			traceTypeHelper = TraceTypeHelper2;
			bool bRetValue = false;
			if (traceTypeHelper != null)
			{
				string stVariableName = null;
				bRetValue = traceTypeHelper.IsPointerDeref(stExp, out stVariableName);
			}
			return bRetValue;
		}

		/// <summary>
		/// Enables or disables the trigger editors together. Enabling defaults a missing edge to
		/// rising, shows the stored values again and revalidates through TriggerVariableChanged.
		/// Disabling clears the edge and variable in the working copy; post-trigger samples and
		/// level stay in the packet and are only blanked on screen, and all four error markers are
		/// cleared.
		/// </summary>
		public void TriggerEnabledChanged(bool bEnabled)
		{
			_recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerVariable, bEnabled);
			_recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerEdge, bEnabled);
			_recordSettingsControlModelListener.SetEnabled(EditorPosition.PostTrigger, bEnabled);
            _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerLevel, bEnabled);

			if (bEnabled)
			{
				if (_traceMgrPacketWorkingCopy.TriggerEdge == TriggerEdge.None)
					_traceMgrPacketWorkingCopy.TriggerEdge = TriggerEdge.Rising;
				_recordSettingsControlModelListener.ShowTriggerEdge(_traceMgrPacketWorkingCopy.TriggerEdge);
                _recordSettingsControlModelListener.ShowPostTrigger(_traceMgrPacketWorkingCopy.PostTriggerSamples);
                _recordSettingsControlModelListener.ShowTriggerLevel(_traceMgrPacketWorkingCopy.TriggerLevel);
				TriggerVariableChanged(_traceMgrPacketWorkingCopy.TriggerVariable);
			}
			else
			{
				_traceMgrPacketWorkingCopy.TriggerEdge = TriggerEdge.None;
				_traceMgrPacketWorkingCopy.TriggerVariable = string.Empty;

				_recordSettingsControlModelListener.ShowTriggerVariable(String.Empty);
				_recordSettingsControlModelListener.ShowTriggerEdge(TriggerEdge.None);
                _recordSettingsControlModelListener.ShowPostTrigger(0);
                _recordSettingsControlModelListener.ShowTriggerLevel(String.Empty);

				_recordSettingsControlModelListener.ShowError(EditorPosition.TriggerVariable, String.Empty);
				_recordSettingsControlModelListener.ShowError(EditorPosition.TriggerEdge, String.Empty);
                _recordSettingsControlModelListener.ShowError(EditorPosition.PostTrigger, String.Empty);
                _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerLevel, String.Empty);
			}
		}

		/// <summary>
		/// The signal is stored before the variable is cleared, so the following
		/// TriggerVariableChanged checks and types the empty trigger as the new kind.
		/// </summary>
		public void TriggerSignalChanged(ESignal eTriggerSignal)
		{
			_eTriggerSignal = eTriggerSignal;
			_recordSettingsControlModelListener.ShowTriggerVariable(string.Empty);
			TriggerVariableChanged(String.Empty);
		}

		/// <summary>
		/// Stores the trigger in the working copy, shows it, validates it, then enables the level
		/// editor unless the trigger type is boolean. For parameters, a display path that resolves
		/// is replaced by the raw parameter location; the packet keeps that location while the view
		/// shows its visible name. An unresolved type leaves the level editor enabled.
		/// </summary>
		public void TriggerVariableChanged(string stVariable)
		{
            bool bIsProjectParameter = false;

            if (!String.IsNullOrEmpty(stVariable))
            {
                if (ESignal.Parameter == _eTriggerSignal)
                {
                    string stParamRawName = ParamHelper.FindParamLocByDisplayPath(_iProjectHandle, _gdApplication, stVariable);
                    if (!String.IsNullOrEmpty(stParamRawName))
                    {
                        stVariable = stParamRawName;
                    }
                }

                bIsProjectParameter = ParamHelper.IsParamLoc(stVariable);
            }
            _traceMgrPacketWorkingCopy.TriggerVariable = stVariable;
            if (bIsProjectParameter)
            {
                stVariable = ParamHelper.VisibleName(stVariable, false);
            }
			_recordSettingsControlModelListener.ShowTriggerVariable(stVariable);

			CheckTriggerVar();
			bool bEnableTriggerLevel = true;

			IType type = GetTriggerType();
			if (type != null)
			{
				bEnableTriggerLevel = !IsBool(type.Class);
			}
			_recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerLevel, bEnableTriggerLevel);
			if (bEnableTriggerLevel)
			{
				CheckTriggerLevel();
			}
			else
			{
				_traceMgrPacketWorkingCopy.TriggerLevel = string.Empty;
				_recordSettingsControlModelListener.ShowTriggerLevel(string.Empty);
				_recordSettingsControlModelListener.ShowError(EditorPosition.TriggerLevel, string.Empty);
			}
		}

        public void TriggerLevelChanged(string stVariable)
        {
            _traceMgrPacketWorkingCopy.TriggerLevel = stVariable;
            _recordSettingsControlModelListener.ShowTriggerLevel(stVariable);
            CheckTriggerLevel();
        }

        /// <summary>
        /// The keep-when-condition-false flag depends only on whether the condition text is empty,
        /// not on whether CheckCondition accepted it.
        /// </summary>
        public void RecordConditionChanged(string stVariable)
        {
            _traceMgrPacketWorkingCopy.Condition = stVariable;
            _recordSettingsControlModelListener.ShowRecordCondition(stVariable);
            CheckCondition();
            PacketFlags flags = _traceMgrPacketWorkingCopy.PacketFlags;
            if (!String.IsNullOrEmpty(stVariable))
            {
                flags |= PacketFlags.PackageKeepWhenCondtionFalse;
            }
            else
            {
                flags &= ~PacketFlags.PackageKeepWhenCondtionFalse;
            }
            _traceMgrPacketWorkingCopy.PacketFlags = flags;
        }

		public void BeforeVariableSelection(EKindOfVariable eKindOfVariable)
		{
            _eKindOfVariableForInputAssistant = eKindOfVariable;
		}

		/// <summary>
		/// Opens the input assistant for the trigger or the record condition, with the pointer rule
		/// computed for that kind. For a trigger selection, DetermineSignal sets the signal kind
		/// first, so TriggerVariableChanged resolves it correctly as a parameter or a variable. An
		/// empty selection changes nothing.
		/// </summary>
		public void LauchInputAssistant(System.Windows.Forms.IWin32Window owner, EKindOfVariable eKindOfVariable)
		{
            _eKindOfVariableForInputAssistant = eKindOfVariable;

            string stSelection = null;        
			switch (eKindOfVariable)
			{
				case EKindOfVariable.TriggerVariable:
                    AllowPointers = _bAllowPointerForTriggerVariable;
                    stSelection = LauchInputAssistant(owner, _inputAssistantCategoriesTriggerVariable);
                    if (!String.IsNullOrEmpty(stSelection))
                    {
                        _eTriggerSignal = DetermineSignal(stSelection);
                        _recordSettingsControlModelListener.ShowTriggerSignal(_eTriggerSignal);
                        TriggerVariableChanged(stSelection);
                    }
					break;
				case EKindOfVariable.RecordCondition:
                    AllowPointers = _bAllowPointerForConditionVariable;
                    stSelection = LauchInputAssistant(owner, _inputAssistantCategoriesRecordCondition);
                    if(!String.IsNullOrEmpty(stSelection))
                    {
                        RecordConditionChanged(stSelection);
                    }
					break;
			}
		}

		/// <summary>
		/// Shows the trend or trace variant of the advanced dialog for the element; both variants
		/// get the task cycle time and the working copy. On OK the dialog position is saved and the
		/// buffer duration is recalculated, and the form is disposed in either case.
		/// </summary>
		public void OpenAdvancedSettingsDialog(System.Windows.Forms.IWin32Window owner)
		{
            Form f = null;
            try
            {
                if (Utils.IsTrendElement(_element))
                {
                    f = new Trend.Advanced.AdvancedSettingsDialog(GetTaskCycleMicros(), _traceMgrPacketWorkingCopy);
                }
                else
                {
                    f = new Trace.Advanced.AdvancedSettingsDialog(GetTaskCycleMicros(), _traceMgrPacketWorkingCopy);
                }
                // This GUID only keys the stored dialog state, and it must stay the same for the
                // saved position to be found again.
                Guid guidDialogPosition = new Guid("{4A3FB68B-D8B0-4B91-B1C6-F671D7EB721D}");
                DialogHelper.RestoreStateWithPosition(f, guidDialogPosition);
                if (DialogResult.OK == f.ShowDialog(owner))
                {
                    DialogHelper.StoreState(f, guidDialogPosition);
                    UpdateBufferDuration();
                }
            }
            finally
            {
                if (f != null)
                {
                    f.Dispose();
                }
            }
		}

		public void OpenAppearanceDialog(IWin32Window owner)
		{
            using (AppearanceSettingsDialog f = new AppearanceSettingsDialog(_traceMgrPacketWorkingCopy, GetTaskCycleMicros(), _iProjectHandle, _gdVisualization, _element))
			{
				Guid guidDialogPosition = new Guid("{5D74C3C3-5DD4-4CF8-9BFF-FF3764AEAA22}");
                DialogHelper.RestoreStateWithPosition(f, guidDialogPosition);
				if (DialogResult.OK == f.ShowDialog(owner))
				{
                    DialogHelper.StoreState(f, guidDialogPosition);
				}
			}
		}

        /// <summary>
        /// The dialog receives the working copy itself. On OK, Initialize reads that packet again
        /// into every editor, and only then are ConfigurationCopied subscribers told.
        /// </summary>
        public void CopyFromTrace(IWin32Window owner)
        {
            using (CopyFromTraceDialog f = new CopyFromTraceDialog(_iProjectHandle, _traceMgrPacketWorkingCopy))
            {
                Guid guidDialogPosition = new Guid("{AC349E24-FF63-4F2B-A2A0-2465A1905B65}");
                DialogHelper.RestoreStateWithPosition(f, guidDialogPosition);
                if (DialogResult.OK == f.ShowDialog(owner))
                {
                    DialogHelper.StoreState(f, guidDialogPosition);
                    Initialize(_traceMgrPacketWorkingCopy);
                    if (ConfigurationCopied != null)
                        ConfigurationCopied(this, new EventArgs());
                }
            }
        }

        public event EventHandler ConfigurationCopied;

        public void AutostartOptionChanged(bool bAutostart)
		{
			PacketFlags flags = _traceMgrPacketWorkingCopy.PacketFlags;
            if (bAutostart)
            {
                flags |= PacketFlags.PackageAutoStart;
            }
            else
            {
                flags &= ~PacketFlags.PackageAutoStart;
            }
			_traceMgrPacketWorkingCopy.PacketFlags = flags;
		}

		public void CommentChanged(string stComment)
		{
			_traceMgrPacketWorkingCopy.Comment = stComment;
		}

		public void TriggerEdgeChanged(TriggerEdge eTriggerEdge)
		{
			_traceMgrPacketWorkingCopy.TriggerEdge = eTriggerEdge;
		}

		public void ResolutionChanged(Resolution eResolution)
		{
			// Clears both resolution flags before setting one, then rescales the time axis using
			// the range read before any change. Millisecond resolution divides by 1000 and
			// microsecond resolution multiplies by 1000; for milliseconds, min 0, max 5000 and
			// range 5000 become 0, 5 and 5. Any other value leaves neither flag set and the axis
			// unchanged.
			PacketFlags flags = _traceMgrPacketWorkingCopy.PacketFlags;
			flags &= ~PacketFlags.PackageMilliseconds;
			flags &= ~PacketFlags.PackageMicroseconds;
			IAxisSettings timeAxis = _traceMgrPacketWorkingCopy.Appearance.TimeAxis;
			double dRange = timeAxis.Range;
			switch (eResolution)
			{
				case Resolution.MilliSeconds:
					flags |= PacketFlags.PackageMilliseconds;
					timeAxis.MinVal /= 1000.0;
					timeAxis.MaxVal /= 1000.0;
					timeAxis.Range = (dRange / 1000.0);
					break;
				case Resolution.MicroSeconds:
					flags |= PacketFlags.PackageMicroseconds;
					timeAxis.MinVal *= 1000.0;
                    timeAxis.MaxVal *= 1000.0;
                    timeAxis.Range = (dRange * 1000.0);
					break;
			}
			_traceMgrPacketWorkingCopy.PacketFlags = flags;
		}

		/// <summary>
		/// After the task changes, the buffer duration is shown again and the buffer size is
		/// recomputed from the visible time axis range, the new cycle time and the every-N-cycles
		/// setting.
		/// </summary>
		public void TaskChanged(ITaskObject task)
		{
			_traceMgrPacketWorkingCopy.TaskName = task.MetaObject.Name;
			_recordSettingsControlModelListener.ShowError(EditorPosition.Task, String.Empty);
			UpdateBufferDuration();

            ulong ulVisibleTimeRange = Utils.GetTimeAxisRange(_traceMgrPacketWorkingCopy.Appearance.TimeAxis, Utils.IsResolutionMicroseconds(_traceMgrPacketWorkingCopy));
            Utils.CalculateBufferSize(ulVisibleTimeRange, GetTaskCycleMicros(), _traceMgrPacketWorkingCopy.EveryNCycles, _traceMgrPacketWorkingCopy);
		}

        /// <summary>
        /// A text that does not parse as an unsigned integer, such as "abc", leaves the stored
        /// samples unchanged but marks the syntax bad. This shows an error and blanks the buffer
        /// duration until a valid value arrives.
        /// </summary>
        public void PostTriggerChanged(string stValue)
		{
			uint uiPostTriggerSamples = 0;
            _bPostTriggerSamplesSyntaxOk = Utils.ParseUInt(stValue, out uiPostTriggerSamples);

			string stError = String.Empty;
			if (_bPostTriggerSamplesSyntaxOk)
			{
				_traceMgrPacketWorkingCopy.PostTriggerSamples = uiPostTriggerSamples;
			}
			else
			{
				stError = Strings.InvalidPostTriggerSyntax;
			}

			_recordSettingsControlModelListener.ShowError(EditorPosition.PostTrigger, stError);
			UpdateBufferDuration();
		}

		/// <summary>
		/// Loads a packet into the controller and refreshes every editor; it must run before any
		/// change handler, and it runs again after a copy. The handlers it calls also rewrite
		/// packet fields: RecordConditionChanged resets the keep flag, and for a trend element the
		/// trigger is forced off, which clears the trigger edge and variable in the packet.
		/// </summary>
		internal void Initialize(ITraceMgrPacket traceMgrPacketWorkingCopy)
		{
            _traceMgrPacketWorkingCopy = traceMgrPacketWorkingCopy;

			_recordSettingsControlModelListener.InitializeTriggerVariableSelection(_inputAssistantCategoriesTriggerVariable, IntelliSenseItemsCallback);
			_recordSettingsControlModelListener.InitializeRecordConditionSelection(_inputAssistantCategoriesRecordCondition, IntelliSenseItemsCallback);
			// The signal kind is derived from the stored trigger before TriggerVariableChanged
			// runs, so a stored parameter is resolved as one.
			_eTriggerSignal = DetermineSignal(_traceMgrPacketWorkingCopy.TriggerVariable);
			_recordSettingsControlModelListener.ShowSignal(_eTriggerSignal);
			_recordSettingsControlModelListener.ShowTriggerVariable(_traceMgrPacketWorkingCopy.TriggerVariable);
			TriggerVariableChanged(_traceMgrPacketWorkingCopy.TriggerVariable);
            _recordSettingsControlModelListener.ShowTriggerLevel(_traceMgrPacketWorkingCopy.TriggerLevel);
            CheckTriggerLevel();

            _recordSettingsControlModelListener.ShowRecordCondition(_traceMgrPacketWorkingCopy.Condition);
            RecordConditionChanged(_traceMgrPacketWorkingCopy.Condition);

			PacketFlags flags = _traceMgrPacketWorkingCopy.PacketFlags;
			bool bAutostart = (PacketFlags.PackageAutoStart == (flags & PacketFlags.PackageAutoStart));
			_recordSettingsControlModelListener.ShowAutostartOption(bAutostart);
			_recordSettingsControlModelListener.ShowComment(_traceMgrPacketWorkingCopy.Comment);
			if (_traceMgrPacketWorkingCopy.TriggerEdge == TriggerEdge.None)
			{
				_recordSettingsControlModelListener.ShowTriggerEnabled(false);
			}
			else
			{
				_recordSettingsControlModelListener.ShowTriggerEnabled(true);
				_recordSettingsControlModelListener.ShowTriggerEdge(_traceMgrPacketWorkingCopy.TriggerEdge);
			}

			// Milliseconds is the default when neither flag is set, and it wins when both are set.
			Resolution eResolution = Resolution.MilliSeconds;
			if ((flags & PacketFlags.PackageMilliseconds) == PacketFlags.PackageMilliseconds)
			{
				eResolution = Resolution.MilliSeconds;
			}
			else if ((flags & PacketFlags.PackageMicroseconds) == PacketFlags.PackageMicroseconds)
			{
				eResolution = Resolution.MicroSeconds;
			}
			_recordSettingsControlModelListener.ShowResolution(eResolution);

			_recordSettingsControlModelListener.ShowPostTrigger(_traceMgrPacketWorkingCopy.PostTriggerSamples);
			// The stored samples are already an unsigned integer, so the syntax is taken as valid.
			_bPostTriggerSamplesSyntaxOk = true;

			ITaskObject task = Utils.FindTaskByName(_traceMgrPacketWorkingCopy.TaskName, _allTasks);;
			string stError = String.Empty;
			// There are three error cases: the application has no tasks, the packet names no task,
			// or the named task is absent.
			if (null == task)
			{
                if (_allTasks.Length == 0)
                {
                    stError = Strings.NoTaskDefined;
                }
                else if (String.IsNullOrEmpty(_traceMgrPacketWorkingCopy.TaskName))
                {
                    stError = Strings.TaskNotDefined;
                }
                else
                {
				    stError = String.Format(Strings.TaskNotFound_1, _traceMgrPacketWorkingCopy.TaskName);
                }
			}
			else
			{
				_recordSettingsControlModelListener.ShowTask(task);
			}
			_recordSettingsControlModelListener.ShowError(EditorPosition.Task, stError);

			UpdateBufferDuration();

            // Trend elements never use a trigger: the whole trigger group is disabled regardless
            // of the stored edge.
            bool bTriggerEnabled = (TriggerEdge.None != _traceMgrPacketWorkingCopy.TriggerEdge);
            if (Utils.IsTrendElement(_element))
            {
                bTriggerEnabled = false;
                _recordSettingsControlModelListener.SetEnabled(EditorPosition.Trigger, false);
            }

			_recordSettingsControlModelListener.ShowTriggerEnabled(bTriggerEnabled);
            TriggerEnabledChanged(bTriggerEnabled);

		}
 
        private static string MillisToStr(double dTMillis)
        {
            return Utils.TraceConfigurationUtilities.TimeToStr(dTMillis, 1);
        }

		/// <summary>
		/// Completion categories for the kind of variable being edited. For the trigger, the signal
		/// kind picks parameters or variables; an unrecognized kind yields an empty array.
		/// </summary>
		protected override IInputAssistantCategory[] IntellisenseCategories
		{
			get
			{
                IInputAssistantCategory[] intellisenseCategories = null;
				switch (_eKindOfVariableForInputAssistant)
				{
					case EKindOfVariable.TriggerVariable:
						if (ESignal.Parameter == _eTriggerSignal)
						{
							intellisenseCategories = _intellisenseCategoriesTriggerParameters;
						}
						else
						{
							intellisenseCategories = _intellisenseCategoriesTriggerVariable;
						}
						break;
					case EKindOfVariable.RecordCondition:
						intellisenseCategories = _inputAssistantCategoriesRecordCondition;
						break;
					default:
						intellisenseCategories = new IInputAssistantCategory[0];
						break;
				}
				return intellisenseCategories;
			}
		}
	}

}
