/*
 * Creates online trace objects for one visual element. It holds the element, its initialization
 * parameters, the application stub and the call object, so every packet and variable it creates
 * shares that context. Packets wrap the visual packet description currently held, which
 * SetTraceMgrPacket can replace between calls.
 */
using System;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Project;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisuInterfaceExtensions;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
	/// <summary>
	/// Used object factory
	/// </summary>
	internal sealed class TraceObjectFactory : ITraceObjectFactory
	{
		private PELTELOR.ElreVia.VisualElem.ITraceMgrPacket _traceMgrPacket;
		private IMetaObjectStub _mosApplication;
		private IComplexElementCallInitializeParameters _initParams;
		private IVisualElem _visualElem;
		private TraceComplexElementCall2 _traceComplexElementCall2;

		internal TraceObjectFactory(PELTELOR.ElreVia.VisualElem.ITraceMgrPacket traceMgrPacket, IMetaObjectStub mosApplication, IComplexElementCallInitializeParameters initParams, IVisualElem visualElem, TraceComplexElementCall2 traceComplexElementCall2)
		{
			_traceMgrPacket = traceMgrPacket;
			_mosApplication = mosApplication;
			_initParams = initParams;
			_visualElem = visualElem;
			_traceComplexElementCall2 = traceComplexElementCall2;
		}

		/// <summary>
		/// Affects only packets created afterwards; packets already created keep the description
		/// they were given.
		/// </summary>
		internal void SetTraceMgrPacket(VisualElem.ITraceMgrPacket traceMgrPacket)
		{
			_traceMgrPacket = traceMgrPacket;
		}

		#region ITraceObjectFactory Members
		public Core.Online.ITraceMgrPacket CreateTraceMgrPacket()
		{
			return new TraceMgrPacket(_traceMgrPacket, _mosApplication, _initParams, _visualElem, _traceComplexElementCall2);
		}

		public Core.Online.ITraceMgrVariable CreateTraceMgrVariable()
		{
			// Each call builds a new wrapper around ComponentManagerAccess.TraceMgrVariable, not
			// around an entry of the held packet.
			return new TraceMgrVariable(ComponentManagerAccess.TraceMgrVariable, _mosApplication, _initParams, _visualElem, _traceComplexElementCall2);
		}

		/// <summary>
		/// Always throws; address info for expressions is available from a packet's tmiTrigger and
		/// tmiCondition.
		/// </summary>
		public ITraceMgrInfo CreateTraceMgrVariableInfo()
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
