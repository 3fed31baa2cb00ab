/*
 * Handles releasing forced values, adds and removes monitoring and flow expressions through two
 * helpers, and polls flow values from the device. ReadFlowValues groups flow expressions by
 * breakpoint, sends one asynchronous request and sets _flowAsyncResult and _flowTimeStamp.
 * FlowCallback then copies the reply into the expressions it finds by ID in _dicflows. A non-null
 * _flowAsyncResult blocks a new request until the callback clears it, and the timestamp keeps
 * requests at least 150 ms apart.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineUI;

#pragma warning disable 1591

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// This class specifies an application object that can be loaded to a device for execution.
	/// </summary>
	/// <remarks>
	/// An application object specifies a part of a project, usually a global list of variables or a program, that can be loaded to a device for execution.
	/// </remarks>
	public partial class OnlineApplication : IOnlineApplication17
	{
		public event OnForcingVariablesEventHandler OnForcingVariables;
		public event OnWritingVariablesEventHandler OnWritingVariables;
		public event BeforeOfflineBootApplicationEventHandler BeforeOfflineBootapplication;
		public event AfterOfflineBootApplicationEventHandler AfterOfflineBootapplication;
		public event AfterApplicationResetEventHandler AfterApplicationReset;
		public event BeforeMonitoringCycleStartingEventHandler BeforeMonitoringCycleStarting;
		public event AfterMonitoringCycleFinishedEventHandler AfterMonitoringCycleFinished;
		public event BeforeApplicationResetEventHandler BeforeApplicationReset;

		/// <summary>
		/// Returns true only if the reply holds a tag with ID 0; only then is Forced cleared on
		/// every expression in both watch lists, otherwise it returns false and the flags stay as
		/// they are.
		/// </summary>
		public bool ReleaseForceValues()
		{
			if (!IsLoggedIn)
				throw new InvalidOperationException("Not logged in");

			ITaggedServiceWriter sw = _device.CreateService(2L, 32);
			IComplexNodeWriter forceControl = sw.AddComplexTag(129);
			IDataNodeWriter appSessionId = forceControl.AddDataTag(17, ContentAlignment.Align40);

			appSessionId.Write((uint)ApplicationSessionId);
			IServiceReader answer = _device.ExecuteService(sw);
			foreach (IServiceTagReader readTag in answer)
			{
				if (readTag.TagId == 0)
				{
					foreach (IMonitoringExpression monexp in _monitoringHelper.WatchList.AllExpressions)
						monexp.Forced = false;
					foreach (IMonitoringExpression flowexp in _flowHelper.WatchList.AllExpressions)
						flowexp.Forced = false;
					return true;
				}
			}
			return false;
		}
		// Monitoring
		public void AddMonitoringExpression(IMonitoringExpression monexp)
		{
			_monitoringHelper.AddMonitoringExpression(monexp);
		}

		public void RemoveMonitoringExpression(IMonitoringExpression monexp)
		{
			_monitoringHelper.RemoveMonitoringExpression(monexp);
		}

		private bool UpdateWatchList()
		{
			return _monitoringHelper.UpdateWatchList();
		}

		private void ResetForceList()
		{
			_monitoringHelper.ForceList.Reset();
			_flowHelper.ForceList.Reset();
		}

		public void AddFlowExpression(IMonitoringExpression monexp)
		{
			_flowHelper.AddMonitoringExpression(monexp);
		}

		public void RemoveFlowExpression(IMonitoringExpression monexp)
		{
			_flowHelper.RemoveMonitoringExpression(monexp);
		}

		public void SuspendFlowExpression(IMonitoringExpression monexp)
		{
			_flowHelper.SuspendFlowExpression(monexp);
		}

		public void ResumeFlowExpression(IMonitoringExpression monexp)
		{
			_flowHelper.ResumeFlowExpression(monexp);
		}

		/// <summary>
		/// Passes null as the second argument and discards the length that the three-argument
		/// overload gives back.
		/// </summary>
		LList<BreakpointFlows> SortByBreakpoints(WatchList watchlist)
		{
			int nlen;
			return SortByBreakpoints(watchlist, null, out nlen);
		}

		void UpdateFlowList()
		{
			_flowHelper.UpdateWatchList();
		}

		/// <summary>
		/// Example: "dev.app.x.y" gives device "dev", application "app" and access "x.y". With
		/// "a.b" the device is "a", the application stays null and access keeps the whole "a.b". A
		/// leading dot (index 0) is not split. A null input throws inside the try, so all three
		/// outputs end up null.
		/// </summary>
		internal static void Splitpath(string stIn, out string stDevice, out string stApplication, out string stAccess)
		{
			stDevice = null;
			stApplication = null;
			stAccess = stIn;
			try
			{
				int index = stIn.IndexOf('.');
				if (index > 0)
				{
					stDevice = stIn.Substring(0, index);
					stIn = stIn.Substring(index + 1);
				}
				index = stIn.IndexOf('.');
				if (index > 0)
				{
					stApplication = stIn.Substring(0, index); ;
					stAccess = stIn.Substring(index + 1);
				}
			}
			catch
			{
				// Nothing to be done if a parsing error occurs.
			}
		}

		/// <summary>
		/// Groups are matched by breakpoint offset, code area and offset, and instance path. Each
		/// pair's bool is true when this breakpoint is the flow reference's own breakpoint. A group
		/// is created even without an expression, so a breakpoint is still sent with no flows
		/// attached.
		/// </summary>
		void InsertBreakpointInfo(IBreakpoint bp, LList<BreakpointFlows> lbps, ICompiledPOU cpou, string stInstancePath, IMonitoringExpression exp, IFlowVarRef fvr)
		{
			if (bp == null)
				return;

			bool found = false;
			foreach (BreakpointFlows bpf in lbps)
			{
				if (bpf._bp.Offset == bp.Offset
					&& bpf._cpou.CompiledCode.Location.Area == cpou.CompiledCode.Location.Area
					&& bpf._cpou.CompiledCode.Location.Offset == cpou.CompiledCode.Location.Offset
					&& bpf._stInstancePath == stInstancePath)
				{
					found = true;
					if (exp != null && fvr != null)
						bpf._lflows.Add(new KeyValuePair<IMonitoringExpression, bool>(exp, fvr.Breakpoint == bp));
					break;
				}
			}
			if (!found)
			{
				BreakpointFlows newFlows = new BreakpointFlows();
				newFlows._bp = bp;
				newFlows._cpou = cpou;
				newFlows._stInstancePath = stInstancePath;
				newFlows._lflows = new LList<KeyValuePair<IMonitoringExpression, bool>>();
				if (exp != null && fvr != null)
					newFlows._lflows.Add(new KeyValuePair<IMonitoringExpression, bool>(exp, fvr.Breakpoint == bp));
				lbps.Add(newFlows);
			}
		}

		/// <summary>
		/// MaxValue in both outputs means the path is empty or could not be resolved; the offset is
		/// only taken when the area itself is not MaxValue.
		/// </summary>
		void GetInstancePathAreaOffset(string stInstancePath, out ushort usArea, out uint uiOffset)
		{
			usArea = ushort.MaxValue;
			uiOffset = uint.MaxValue;
			if (string.IsNullOrEmpty(stInstancePath))
				return;
			try
			{
				IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(stInstancePath);
				if (varRef != null && varRef.AddressInfo is IAbsoluteAddressInfo)
				{
					IAbsoluteAddressInfo addressInfo = varRef.AddressInfo as IAbsoluteAddressInfo;
					usArea = (ushort)addressInfo.Area;
					if (usArea != ushort.MaxValue)
						uiOffset = (uint)addressInfo.Offset;
				}
			}
			catch
			{
				// Instance path could not be resolved; keep the invalid area and offset.
			}
		}

		// Held while a request's async result is stored, so a callback that comes on another
		// thread before that compares against the stored result.
		private readonly object _asyncResultLock = new object();

		/// <summary>
		/// A result that is no longer the stored pending one is ignored, so late replies cannot
		/// overwrite newer state.
		/// </summary>
		void FlowCallback(IAsyncResult asyncResult)
		{
			lock (_asyncResultLock)
			{
				if (asyncResult != _flowAsyncResult)
					return;
			}

			LDictionary<IMonitoringExpression, IMonitoringExpression> received = new LDictionary<IMonitoringExpression, IMonitoringExpression>();
			try
			{
				try
				{
					IServiceReader answer = GetDevice().EndExecuteService(asyncResult);
					bool bUseCmpMonitor2 = MonH.UseCmpMonitor2(_device);
					MonH.TargetProps targetProps = MonH.DetermineTargetProps(_device);
					foreach (IServiceTagReader readTag in answer)
					{
						// Each tag 23 entry holds a ushort ID, a short reached flag, a short
						// length and then that many data bytes; IDs not in _dicflows are skipped.
						if (readTag.TagId == 23)
						{
							ushort usId = readTag.ReadUShort();
							short sReached = readTag.ReadShort();
							if (!_dicflows.ContainsKey(usId))
								continue;

							IMonitoringExpression exp = _dicflows[usId];
							received[exp] = exp;
							short sLen = readTag.ReadShort();
							byte[] data = new byte[sLen];
							for (short i = 0; i < sLen; i++)
								data[i] = readTag.ReadByte();

							if (exp.VarRef is IFlowVarRef)
							{
								IFlowVarRef fvr = exp.VarRef as IFlowVarRef;
								bool bReached = sReached != 0;
								// While execution is halted at this expression's own breakpoint,
								// it is not reported as reached.
								if (_dlCurrentPosition != null && _bpCurrent != null && _bpCurrent == fvr.Breakpoint)
									bReached = false;
								if (!bUseCmpMonitor2)
								{
									ByteOrder byteOrder = MonH.TargetByteOrderToByteOrder(targetProps.targetByteOrder);
									MonitoringServiceReaderOld.EvaluateBitAccess(((IVarRef)fvr).AddressInfo, data, targetProps.bByteSupport, byteOrder);
								}
								// Read-access references take both value and reached state.
								// Otherwise _dicdoreached decides whether only reached is updated
								// or only the raw value.
								if (fvr.ReadAccess)
								{
									exp.RawValue = data;
									fvr.Reached = bReached;
									if (exp is IMonitoringExpression2)
										(exp as IMonitoringExpression2).Reached = fvr.Reached;
								}
								else if (_dicdoreached[usId])
								{
									fvr.Reached = bReached;
									if (exp is IMonitoringExpression2)
										(exp as IMonitoringExpression2).Reached = fvr.Reached;
								}
								else
								{
									exp.RawValue = data;
								}
							}
						}
						else if (readTag.TagId == 1)
						{
							ERROR error = (ERROR)readTag.ReadUShort();
							// A nonzero error throws into the catch below, which skips marking
							// missing expressions Invalid.
							if (error != 0)
								OnlineUtility.ThrowResultException(error);
						}
					}
					// Only on a successful parse: active expressions that had no entry in this
					// reply are marked Invalid.
					foreach (IMonitoringExpression exp in _flowHelper.WatchList.GetExpressions())
					{
						if (!exp.MonitoringSuspended && !received.ContainsKey(exp))
							exp.State = VarRefState.Invalid;
					}
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex);
					// Resetting the timestamp after a failure makes ReadFlowValues wait another
					// 150 ms before retrying.
					_flowTimeStamp = DateTime.Now;
				}
			}
			finally
			{
				// Clearing the pending result lets the next ReadFlowValues call send a new
				// request.
				_flowAsyncResult = null;
			}
		}

		void ReadFlowValues()
		{
			if (!IsLoggedIn)
				return;
			if (_flowAsyncResult != null)
				return;

			// If the clock went backwards, the timestamp is reset and the request goes ahead
			// instead of waiting.
			TimeSpan elapsed = DateTime.Now - _flowTimeStamp;
			if (elapsed < TimeSpan.Zero)
				_flowTimeStamp = DateTime.Now;
			else if (elapsed < new TimeSpan(0, 0, 0, 0, 150))
				return;

			if (OnlineDevice is IOnlineDevice15 && ((IOnlineDevice15)OnlineDevice).AreStatusAndMonitoringUpdatesSuspended)
				return;

			try
			{
				ITaggedServiceWriter sw = OnlineDevice.CreateService(2L, 51);
				IComplexNodeWriter request = sw.AddComplexTag(129);
				IDataNodeWriter appSessionId = request.AddDataTag(17, ContentAlignment.Align40);
				appSessionId.Write(_dwSessionId);

				LList<BreakpointFlows> lbps = SortByBreakpoints(_flowHelper.WatchList);
				foreach (BreakpointFlows bpf in lbps)
				{
					// Per group, four values are written: code area, instance area, absolute
					// breakpoint offset and instance offset. Example: code at offset 0x100 with
					// breakpoint offset 0x20 gives 0x120. An unresolved instance writes the
					// MaxValue markers.
					IDataNodeWriter flowTag = request.AddDataTag(22, ContentAlignment.Align40);
					flowTag.Write((short)bpf._cpou.CompiledCode.Location.Area);
					ushort usArea;
					uint uiOffset;
					GetInstancePathAreaOffset(bpf._stInstancePath, out usArea, out uiOffset);
					flowTag.Write((short)usArea);
					flowTag.Write((uint)(bpf._cpou.CompiledCode.Location.Offset + bpf._bp.Offset));
					flowTag.Write(uiOffset);
				}

				_flowTimeStamp = DateTime.Now;
				// If the callback runs synchronously inside BeginExecuteService on this thread,
				// the lock is re-entered before _flowAsyncResult is assigned, so that call returns
				// early as stale; the explicit call below then processes the reply.
				lock (_asyncResultLock)
					_flowAsyncResult = OnlineDevice.BeginExecuteService(sw, new AsyncCallback(FlowCallback), null);
				if (_flowAsyncResult.CompletedSynchronously)
					FlowCallback(_flowAsyncResult);
			}
			catch (Exception)
			{
				// Clearing the result on any failure keeps later calls from being blocked by a
				// request that never started.
				_flowAsyncResult = null;
			}
		}
	}
}
