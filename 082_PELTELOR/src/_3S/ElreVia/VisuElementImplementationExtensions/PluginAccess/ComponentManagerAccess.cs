/*
 * Gives the visual element extensions one static entry point to components of other plugins. Each
 * component is fetched from the ComponentManager singleton by a fixed GUID and cast to the
 * interface callers expect. Only the parameter helper is kept in a static field after a successful
 * lookup; every other accessor calls CreateInstance again on each read. The as-casts return null
 * when the created object lacks the interface, so callers must check for null. The online
 * expression interpreter alone comes from the system instance factory, looked up by type name.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess
{
	/// <summary>
	/// Centralized accessor class for ComponentManager based access to other plugins
	/// </summary>
	internal sealed class ComponentManagerAccess
	{
		#region Private constants

		/// <summary>
		/// Component identifiers passed to CreateInstance; each accessor below pairs one of these
		/// with its own interface cast.
		/// </summary>
		private static readonly Guid GUID_PARAM_HELPER = new Guid("{352C5672-4B3F-4768-A3F9-C114027F5870}");
		private static readonly Guid GUID_TRACE_MGR_PACKET = new Guid("{FEE3662D-4A4F-4476-A66F-BBAB4723D827}");
		private static readonly Guid GUID_TRACE_MGR_VARIABLE = new Guid("{0EB41098-5220-4127-8787-FE04D49C366B}");
		private static readonly Guid GUID_ALARM_MANAGER_SERVICE_CLIENT = new Guid("{AEB31D26-0885-4732-B22B-8A700E111015}");
		private static readonly Guid GUID_PLOTLIB = new Guid("{E18B8A7C-A226-4818-8776-C974A197E1D0}");
		private static readonly Guid GUID_TRACE_COMPLEX_ELEMENT_DELEGATE = new Guid("{33A9F00F-4C4B-40f8-A4D1-8F3BEBD53D88}");
		private static readonly Guid ALARM_MANAGER_TOOLKIT = new Guid("{D533FF5C-8CCA-4962-8368-B37DFDA6E111}");
		private static readonly Guid GUID_ALARMTABLE_COMPLEX_ELEMENT_DELEGATE = new Guid("{7BCD4C55-FDB9-4143-8DC7-7E77FF1F8352}");
		private static readonly Guid GUID_TABLE_COMPLEX_ELEMENT_DELEGATE = new Guid("{7BCF1132-711F-4482-B2EE-8362AFE0CA49}");

		#endregion Private constants

		#region Accessors

		/// <summary>
		/// The parameter helper
		/// </summary>
		/// <value>The parameter helper</value>
		internal static IParamHelper ParamHelper
		{
			get
			{
				// The helper is created on first read only. If the lookup or cast yields null, the
				// field stays null and the next read tries again.
				if (s_ParamHelper == null)
					s_ParamHelper =
						ComponentManager.Singleton.CreateInstance(GUID_PARAM_HELPER) as IParamHelper;

				return s_ParamHelper;
			}
		}

		/// <summary>
		/// Backing cache for ParamHelper, written only by its getter.
		/// </summary>
		private static IParamHelper s_ParamHelper;

		/// <summary>
		/// Private constructor to prevent creation of non-static class instances.
		/// </summary>
		private ComponentManagerAccess()
		{
		}

		internal static PELTELOR.ElreVia.VisualElem.ITraceMgrVariable TraceMgrVariable
		{
			get
			{
				// No caching here: each read issues a new CreateInstance call, and a result that
				// lacks ITraceMgrVariable becomes null.
				return ComponentManager.Singleton.CreateInstance(GUID_TRACE_MGR_VARIABLE) as PELTELOR.ElreVia.VisualElem.ITraceMgrVariable;
			}
		}

		internal static PELTELOR.ElreVia.VisualElem.ITraceMgrPacket TraceMgrPacket
		{
			get
			{
				return ComponentManager.Singleton.CreateInstance(GUID_TRACE_MGR_PACKET) as PELTELOR.ElreVia.VisualElem.ITraceMgrPacket;
			}
		}

		internal static IAlarmManagerServiceClient2 AlarmManagerServiceClient
		{
			get
			{
				// An object that does not implement IAlarmManagerServiceClient2 yields null here,
				// even if it offers an older client interface.
				return ComponentManager.Singleton.CreateInstance(GUID_ALARM_MANAGER_SERVICE_CLIENT) as IAlarmManagerServiceClient2;
			}
		}

		internal static ITableComplexElementDelegate4 TableComplexElementDelegate
		{
			get
			{
				// The cast targets ITableComplexElementDelegate4, so a component that lacks that
				// interface gives null.
				return ComponentManager.Singleton.CreateInstance(GUID_TABLE_COMPLEX_ELEMENT_DELEGATE) as ITableComplexElementDelegate4;
			}
		}

		internal static IAlarmTableComplexElementDelegate AlarmTableComplexElementDelegate
		{
			get
			{
				return ComponentManager.Singleton.CreateInstance(GUID_ALARMTABLE_COMPLEX_ELEMENT_DELEGATE) as IAlarmTableComplexElementDelegate;
			}
		}

		internal static IAlarmManagerToolkit AlarmManagerToolkit
		{
			get
			{
				// The alarm table code can use a null result here to report its missing toolkit
				// error text.
				return ComponentManager.Singleton.CreateInstance(ALARM_MANAGER_TOOLKIT) as IAlarmManagerToolkit;
			}
		}

		/// <summary>
		/// The trace complex element call delegate
		/// </summary>
		/// <value>The trace complex element call delegate</value>
		internal static ITraceComplexElementCallDelegate TraceComplexElementCallDelegate
		{
			get
			{
				return ComponentManager.Singleton.CreateInstance(GUID_TRACE_COMPLEX_ELEMENT_DELEGATE)
					as ITraceComplexElementCallDelegate;
			}
		}

		internal static IPlotLib PlotLib
		{
			get
			{
				return ComponentManager.Singleton.CreateInstance(GUID_PLOTLIB) as IPlotLib;
			}
		}

		internal static IOnlineExpressionInterpreter OnlineExpressionInterpreter
		{
			// Unlike the other accessors, this uses a direct cast, so a system instance of the
			// wrong type throws InvalidCastException instead of returning null.
			get
			{
				// get the object via system instance factory
				return
					(IOnlineExpressionInterpreter)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
						typeof (IOnlineExpressionInterpreter).FullName);
			}
		}

		#endregion Accessors
	}
}
