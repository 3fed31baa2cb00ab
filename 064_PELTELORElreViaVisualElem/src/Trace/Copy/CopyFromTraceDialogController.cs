/*
 * Lets a dialog offer the project's traces and copies the chosen trace's configuration into a
 * trace manager packet. Initialize fetches every trace object, hands them to the model listener
 * and preselects the first one. TraceChanged updates the selection, and ExecuteCopy writes the
 * trigger, flag, buffer, variable and appearance settings into the packet passed to the internal
 * constructor, then recomputes the buffer size through Utils. Convert runs the same copy into a
 * fresh packet, so it needs neither the listener nor the packet, which the parameterless
 * constructor leaves null.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.VisualElem.Trace.Objects;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem.Trace.Copy
{
	#region Class CopyFromTraceDialogController
	/// <summary>
	/// Controller part of the copy from trace dialog.
	/// </summary>
	[TypeGuid("{7C8294A7-ADFB-47C3-A567-E5D2D1CDE595}")]
	public sealed class CopyFromTraceDialogController : ICopyFromTraceDialogViewListener, ITraceObjectConverter
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CopyFromTraceDialogController()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="copyFromTraceDialogModelListener">Model listener that is informed in case of changes.</param>
		internal CopyFromTraceDialogController(ICopyFromTraceDialogModelListener copyFromTraceDialogModelListener, ITraceMgrPacket traceMgrPacket)
		{
			m_CopyFromTraceDialogModelListener = copyFromTraceDialogModelListener;
			m_TraceMgrPacket = traceMgrPacket;
		}

		#region ICopyFromTraceDialogViewListener Members

		/// <summary>
		/// Initializes the controller.
		/// </summary>
		/// <param name="nProjectHandle">The handle of the project whose traces are offered.</param>
		public void Initialize(int nProjectHandle)
		{
			// Asks for every trace object in the project, whichever application owns it.
			IObjectManagerUtilities3 objectManagerUtiltities3 = ComponentManager.Singleton.CreateInstance(Common.Utils.GUID_OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities3;
			List<IObject> traces = objectManagerUtiltities3.GetAllObjects(nProjectHandle, typeof(ITraceObject));

			m_CopyFromTraceDialogModelListener.ShowAvailableTraces(traces);

			// With no traces, OK is disabled and an error is shown, and the selection stays null,
			// so ExecuteCopy then copies nothing.
			if (0 == traces.Count)
			{
				m_CopyFromTraceDialogModelListener.SetEnabled(EditorPosition.Ok, false);
				m_CopyFromTraceDialogModelListener.ShowError(EditorPosition.AvailableTrace, Strings.NoTracesAvailable);
				return;
			}

			// The first trace is preselected so that OK works without an explicit choice; the cast
			// gives null if the object is not an ITraceObject.
			m_SelectedTrace = traces[0] as ITraceObject;

			m_CopyFromTraceDialogModelListener.ShowTrace(m_SelectedTrace);
		}
		
		/// <summary>
		/// Updates the controller when the trace instance has changed.
		/// </summary>
		/// <param name="trace">
		/// The currently selected trace instance or <c>null</c> if no trace is selected.
		/// </param>
		public void TraceChanged(ITraceObject trace)
		{
			// A null selection is accepted, and ExecuteCopy then does nothing.
			m_SelectedTrace = trace;
		}

		/// <summary>
		/// Copies the selected trace configuration into the trace manager packet.
		/// </summary>
		public void ExecuteCopy()
		{
			// Only an ITraceObject6 provides Record and TraceSettings, so any other selection is
			// skipped without notice.
			ITraceObject6 selectedTraceObject6 = m_SelectedTrace as ITraceObject6;
			if(null != selectedTraceObject6)
			{
				ExecuteCopy(selectedTraceObject6, m_TraceMgrPacket);
			}
		}

		private void ExecuteCopy(ITraceObject6 source, ITraceMgrPacket target)
		{
			ITraceRecord traceRecord = source.Record;
			target.TriggerVariable = traceRecord.stTriggerVariable;
			target.TriggerEdge = traceRecord.teTriggerEdge;
			// Post-trigger samples are copied only when the record also implements
			// ITraceMgrPacket3; otherwise the target keeps its earlier value.
			ITraceMgrPacket3 traceMgrPacket3 = traceRecord as ITraceMgrPacket3;
			if (null != traceMgrPacket3)
			{
				target.PostTriggerSamples = traceMgrPacket3.uiPostTriggerSamples;
			}
			target.TriggerLevel = traceRecord.stTriggerLevel;
			target.TaskName = traceRecord.stTaskName;

			// Flags are cleared first so that no old resolution or autostart bits remain. Exactly
			// one of MicroSeconds or MilliSeconds is then set, and Utils.IsResolutionMicroseconds
			// reads it further down.
			target.PacketFlags = PacketFlags.None;
			if (traceRecord.bMicroSeconds)
			{
				target.PacketFlags = target.PacketFlags | PacketFlags.MicroSeconds;
			}
			else
			{
				target.PacketFlags = target.PacketFlags | PacketFlags.MilliSeconds;
			}
			if (traceRecord.bAutostart)
			{
				// Autostart
				target.PacketFlags = target.PacketFlags | PacketFlags.Autostart;
			}

			target.Condition = traceRecord.stCondition;
			target.BufferEntries = traceRecord.uiBufferEntries;
			target.EveryNCycles = traceRecord.uiEveryNCycles;

			// This value is overwritten further down by CalculateBufferSize whenever a task cycle
			// time is found.
			ITraceSettings2 traceSettings2 = source.TraceSettings as ITraceSettings2;
			if (null != traceSettings2)
			{
				target.BufferPerVariable = traceSettings2.uiBufferPerVariable;
			}
			target.Comment = traceRecord.stComment;

			PELTELOR.ElreVia.Core.Online.ITraceMgrVariable[] variables = traceRecord.Variables;
			// A null variable array turns into an empty one, so target.Variables is never null
			// after a copy. Each entry is copied into a new TraceMgrVariable, and the stored
			// integer graph type is cast to EGraphType.
			int iLength = 0;
			if(null != variables)
			{
				iLength = variables.Length;
			}
			ITraceMgrVariable[] variablesCopy = new ITraceMgrVariable[iLength];
			if (null != variables)
			{
				for (int iIndex = 0; iIndex < iLength; iIndex++)
				{
					variablesCopy[iIndex] = new PELTELOR.ElreVia.VisualElem.Trace.Objects.TraceMgrVariable();
					variablesCopy[iIndex].VariableName = variables[iIndex].stVariableName;
					variablesCopy[iIndex].GraphColor = variables[iIndex].nGraphColor;
					variablesCopy[iIndex].GraphType = (EGraphType)variables[iIndex].nGraphType;
					variablesCopy[iIndex].ActivateMinWarning = variables[iIndex].bActivateMinWarning;
					variablesCopy[iIndex].ActivateMaxWarning = variables[iIndex].bActivateMaxWarning;
					variablesCopy[iIndex].MinWarningArea = variables[iIndex].fMinWarningArea;
					variablesCopy[iIndex].MaxWarningArea = variables[iIndex].fMaxWarningArea;
					variablesCopy[iIndex].MinColor = variables[iIndex].nMinColor;
					variablesCopy[iIndex].MaxColor = variables[iIndex].nMaxColor;
				}
			}
			
			target.Variables = variablesCopy;

			// Appearance is copied only from an ITraceRecord4, and only the diagram background,
			// the time axis and the common Y axis, with font name and size. Otherwise the target
			// keeps its own appearance.
			ITraceRecord4 traceRecord4 = traceRecord as ITraceRecord4;
			if (null != traceRecord4)
			{
				PELTELOR.ElreVia.TraceObject.IAppearanceSettings sourceAppearance = traceRecord4.Appearance;
				target.Appearance.Diagram.BgColor = sourceAppearance.Diagram.BgColor;
				target.Appearance.TimeAxis.Mode = sourceAppearance.TimeAxis.Mode;
				target.Appearance.TimeAxis.MinVal = sourceAppearance.TimeAxis.MinVal;
				target.Appearance.TimeAxis.MaxVal = sourceAppearance.TimeAxis.MaxVal;
				target.Appearance.TimeAxis.Range = sourceAppearance.TimeAxis.Range;
				target.Appearance.TimeAxis.DrawGrid = sourceAppearance.TimeAxis.DrawGrid;
				target.Appearance.TimeAxis.DrawDescription = sourceAppearance.TimeAxis.DrawDescription;
				target.Appearance.TimeAxis.GridColor = sourceAppearance.TimeAxis.GridColor;
				target.Appearance.TimeAxis.Description = sourceAppearance.TimeAxis.Description;
				target.Appearance.TimeAxis.Font.Name = sourceAppearance.TimeAxis.Font.Name;
				target.Appearance.TimeAxis.Font.Size = sourceAppearance.TimeAxis.Font.Size;

				target.Appearance.YAxisCommon.Mode = sourceAppearance.YAxisCommon.Mode;
				target.Appearance.YAxisCommon.MinVal = sourceAppearance.YAxisCommon.MinVal;
				target.Appearance.YAxisCommon.MaxVal = sourceAppearance.YAxisCommon.MaxVal;
				target.Appearance.YAxisCommon.Range = sourceAppearance.YAxisCommon.Range;
				target.Appearance.YAxisCommon.DrawGrid = sourceAppearance.YAxisCommon.DrawGrid;
				target.Appearance.YAxisCommon.DrawDescription = sourceAppearance.YAxisCommon.DrawDescription;
				target.Appearance.YAxisCommon.GridColor = sourceAppearance.YAxisCommon.GridColor;
				target.Appearance.YAxisCommon.Description = sourceAppearance.YAxisCommon.Description;
				target.Appearance.YAxisCommon.Font.Name = sourceAppearance.YAxisCommon.Font.Name;
				target.Appearance.YAxisCommon.Font.Size = sourceAppearance.YAxisCommon.Font.Size;
			}

			// Gives the time axis span in microseconds. With millisecond resolution and an axis
			// from 0 to 10, the span is 10 * 1000 = 10000.
			ulong ulTimeAxisRange = Utils.GetTimeAxisRange(target.Appearance.TimeAxis, Utils.IsResolutionMicroseconds(target));

			// The buffer is recomputed only when the trace has an owning application. For example,
			// a range of 10000 µs, a cycle of 1000 µs and every 2nd cycle give ceil(10000 / 2000)
			// + 1 = 6, which is written to BufferEntries and BufferPerVariable. If no cycle time
			// is found, the copied buffer values stay.
			IMetaObjectStub owningApplicationStub = Utils.ObjectManagerUtilities3.FindOwningObject(source.MetaObject.ProjectHandle, source.MetaObject.ObjectGuid, typeof(IApplicationObject));
			if (null != owningApplicationStub)
			{
				Guid gdApplication = owningApplicationStub.ObjectGuid;
				ITaskObject[] allTasks = Utils.DetermineAllTasksOfApplication(source.MetaObject.ProjectHandle, gdApplication);
				ulong? ulTaskCycleTimeMicros = Utils.GetTaskCycleTimeMicros(target.TaskName, allTasks, source.MetaObject.ProjectHandle, gdApplication);
				Utils.CalculateBufferSize(ulTimeAxisRange, ulTaskCycleTimeMicros, target.EveryNCycles, target);
			}
		}

		#endregion

		#region ITraceObjectConverter Members

		/// <summary>
		/// Converts a visualization trace object to a trace manager packet (working copy),
		/// i.e. copies all appearance settings and ensures that all properties of the working copy have
		/// a valid value (e.g. yes/no in the target flags are consistent
		/// </summary>
		/// <param name="traceObject">The trace object, from which the settings are taken</param>
		/// <returns>The created trace manager packet (working copy)</returns>
		public ITraceMgrPacket Convert(ITraceObject6 traceObject)
		{
			// Uses none of the instance fields, so it works on an instance made with the
			// parameterless constructor.
			TraceMgrPacket trgConfiguration = TraceMgrPacket.CreateInstance();
			ExecuteCopy(traceObject, trgConfiguration);
			ITraceMgrVariable[] trgVariablesCollection = trgConfiguration.Variables;
			if(null != trgVariablesCollection)
			{
				// Every variable's copied graph type is replaced with e_Area.
				foreach(ITraceMgrVariable variable in trgVariablesCollection)
				{
					variable.GraphType = EGraphType.e_Area;
				}
			}
			return trgConfiguration;
		}

		#endregion
		
		#region fields

		/// <summary>The model listener that is informed of changes.</summary>
		private ICopyFromTraceDialogModelListener m_CopyFromTraceDialogModelListener;

		/// <summary>
		/// Target packet for ExecuteCopy(), set once by the internal constructor.
		/// </summary>
		private ITraceMgrPacket m_TraceMgrPacket;

		/// <summary>
		/// Set by Initialize and TraceChanged, and read only by ExecuteCopy.
		/// </summary>
		private ITraceObject m_SelectedTrace;
		#endregion
	}
	#endregion //class CopyFromTraceDialogController
}
