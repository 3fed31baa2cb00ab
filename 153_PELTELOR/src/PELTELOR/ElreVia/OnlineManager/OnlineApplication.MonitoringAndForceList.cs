/*
 * Builds the device services for flow control, the cyclic watch list read and force list upload,
 * and raises the download events of the application. DefineFlowValues writes one code section per
 * breakpoint and fills each with flow sections from CreateReadMonitoringService, which numbers
 * them with _flowvarid and records them in _dicflows and _dicdoreached. ReadMonitoringValues sends
 * a read of the watch list, or of the pending expressions, keyed by list index plus one.
 * MonitoringCallback maps the results back by that key; on buffer overflow it can queue unread
 * expressions and read them at once. Force list reading is paged: each answer adds items and may
 * request the next page from the list counter.
 */
namespace PELTELOR.ElreVia.OnlineManager 
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	
	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.PlcLogicObject;
	
	using PELTELOR.ElreVia.Utilities;
	
	public partial class OnlineApplication : IOnlineApplication17
	{
		/// <summary>
		/// Returns false only while a flow request is still pending. It returns true in every other
		/// case, including when logged out, when the reentrance flag is set, or when an exception
		/// is swallowed.
		/// </summary>
		private bool DefineFlowValues()
		{
			if (this._flowAsyncResult != null)
				return false;
			
			this.UpdateFlowList();

			// When logged out, every non-suspended flow expression is marked not monitorable, and
			// the id maps and counter are reset so numbering restarts at zero.
			if (!IsLoggedIn)
			{
				IMonitoringExpression[] exp = _flowHelper.WatchList.GetExpressions();
				foreach (IMonitoringExpression e in exp)
				{
					if (e.MonitoringSuspended == false)
					{
						e.State = VarRefState.MonitoringNotPossible;
					}
				}
				_dicflows.Clear();
				_dicdoreached.Clear();
				_flowvarid = 0;
				return true;
			}

			// The flag is set only around the FlowControlEnabled assignment further down, so this
			// returns early for any call made while that assignment runs.
			if (_bFlowReentranceBreak) return true;
			IServiceReader reader = null;
			
			try
			{
				// Reset so ids handed out by CreateReadMonitoringService start at 0 for each new
				// definition.
				_dicflows.Clear();
				_dicdoreached.Clear();
				_flowvarid = 0;
				
				ICompileContext context = (PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(this.ApplicationGuid);
				
				int instanceAreaSize = -1;
				LList<BreakpointFlows> pous = SortByBreakpoints(_flowHelper.WatchList, context, out instanceAreaSize);
				// A size of -1 left by SortByBreakpoints is written as 0.
				if(instanceAreaSize == -1)
					instanceAreaSize = 0; //set default value
				
				// Service group 2, command 50: the 129 tag holds a header of session id and
				// instance area size, then one 130 section per breakpoint.
				ITaggedServiceWriter service = this.OnlineDevice.CreateService(2, 50);
				IComplexNodeWriter cmplx = service.AddComplexTag(129);
				IDataNodeWriter w = cmplx.AddDataTag(17, ContentAlignment.Align40);
				w.Write(_dwSessionId);
				w.Write(instanceAreaSize);

				for (int i = 0; i < pous.Count; ++i)
				{
					BreakpointFlows item = pous[i];

					// Tag 18 writes the successor count, so a breakpoint without a successor list
					// gets no section.
					if(item._bp.AssemblySuccessors == null)
						continue;

					ushort len = (ushort)item._bp.AssemblySuccessors.Length;

					int lastStartPos = -1;
					try
					{
						// 130: start of code section
						IComplexNodeWriter codeSectionStart = cmplx.AddComplexTag(130);
						// The section's index is kept so an EndOfBufferException can remove the
						// partly written section and carry on with the next breakpoint.
						lastStartPos = cmplx.Count - 1;
						// Tag 18 holds area, successor count, the constant 3, the absolute
						// breakpoint offset, then each successor's absolute offset. With code at
						// 0x1000 and successors 0x20 and 0x34, it writes 0x1020 and 0x1034.
						IDataNodeWriter code = codeSectionStart.AddDataTag(18, ContentAlignment.Align40);
						code.Write(item._cpou.CompiledCode.Location.Area);
						code.Write(len);
						code.Write(3);
						code.Write(item._cpou.CompiledCode.Location.Offset + item._bp.Offset); // Code-Offset
						IBreakpoint bppp = item._bp;
						foreach (int rel_offset in bppp.AssemblySuccessors)
						{
							uint offset = (uint)(item._cpou.CompiledCode.Location.Offset + rel_offset);
							code.Write(offset);
						}

						// Tags 19 and 20 are written only with an instance path. The defaults
						// 0xFFFF, -1 and -1 stay when the path has no absolute address or the
						// signature has no __INSTANCEPOINTER.
						if (!string.IsNullOrEmpty(item._stInstancePath))
						{
							try
							{
								ushort instancearea = 0xFFFF;
								int instanceoffset = -1;
								int instancearea_offset = -1;
								IVarRef flowInstanceVarref = SystemInstances.LanguageModelMgr.GetVarReference(item._stInstancePath);
								if (flowInstanceVarref != null && flowInstanceVarref.AddressInfo is IAbsoluteAddressInfo)
								{
									IAbsoluteAddressInfo instance_ai = flowInstanceVarref.AddressInfo as IAbsoluteAddressInfo;

									ISignature instance_sig = null;
									IVariable idvar = null;
									if (context != null)
										instance_sig = context.GetSignatureById(item._cpou.SignatureId);
									if (instance_sig != null)
										idvar = instance_sig["__INSTANCEPOINTER"];
									if (idvar != null)
									{
										instancearea = (ushort)instance_ai.Area;
										instanceoffset = instance_ai.Offset;
										instancearea_offset = idvar.DataLocation.Offset;
										// context cannot be null here, since idvar came from a
										// signature fetched through it.
										ICodegenerator3 codegen3 = context.Codegenerator as ICodegenerator3;
										bool absolute = false;
										if (codegen3 != null)
											absolute = codegen3.GetProperty(CodegeneratorProperties.DereferenceLocalVarInOutOnce);

										// The stack displacement is added when the offset is
										// non-negative and the property is false, or negative and
										// true. For example, offset 8 with displacement 16 and the
										// property false gives 24, while offset -4 with the
										// property false stays -4.
										if ((instancearea_offset >= 0 && !absolute) || ((instancearea_offset < 0 && absolute != false)))
											instancearea_offset += context.Codegenerator.StackDisplacement;
									}
								}

								IDataNodeWriter w1 = codeSectionStart.AddDataTag(19, ContentAlignment.Align40);
								w1.Write((uint)0); //offset ignored
								w1.Write((ushort)0); //id ignored
								w1.Write(instancearea);
								w1.Write(instanceoffset);
								w1.Write(instancearea_offset);
								w1.Write((int)0);
								IDataNodeWriter p = codeSectionStart.AddDataTag(20, ContentAlignment.Align40);
								p.Write(item._cpou.SignatureId);
								// 1 marks the first breakpoint, 2 the last and 0 any other. A
								// breakpoint that is both is written as 1, because first is tested
								// first.
								if (item.IsFirstBreakpoint())
									p.Write((short)1);
								else if (item.IsLastBreakpoint())
									p.Write((short)2);
								else 
									p.Write((short)0);
								p.Write((short)0);
							}
							catch {}
						}

						IMonitoringServiceWriter ms = MonH.CreateMonitoringServiceWriter(this.OnlineDevice);
						IDataNodeWriter monw = codeSectionStart.AddDataTag(21, ContentAlignment.Align40);
						// Tag 21 concatenates the serialized flow section of each expression.
						// Constants are skipped, and rejected expressions add zero bytes.
						foreach (KeyValuePair<IMonitoringExpression, bool> p in item._lflows)
						{
							IMonitoringExpression exp = p.Key;
							if (exp.VarRef.ConstantValue != null)
							{	//no consts
								continue;
							}
							monw.Write(this.CreateReadMonitoringService(ms, exp, p.Value));
						}
						monw.AlignWithFillByte(0);
					}
					catch (EndOfBufferException)
					{
						// Either way the iteration ends; the section is removed only if it had
						// been added before the buffer ran out.
						if (lastStartPos >= 0)
						{
							cmplx.RemoveAt(lastStartPos);
							continue;
						}
					}
				}

				// Sent synchronously. An error code in tag 1 becomes an exception, which the outer
				// catch swallows.
				reader = this.OnlineDevice.ExecuteService(service);
				foreach (IServiceTagReader tagReader in reader)
				{
					if (tagReader.TagId == 1)
					{
						ERROR err = (ERROR)tagReader.ReadUShort();
						if (err != ERROR.Ok)
						{
							OnlineUtility.ThrowResultException(err);
						}
					}
					else if (tagReader.TagId == 65407 && tagReader.UnreadContentSize == 2)
					{
						ushort eEntity = (ushort)tagReader.ReadShort();
						if (eEntity == 770
							|| eEntity == 769)
						{
							SystemInstances.Engine.MessageService.Error(Strings.FlowControl_NotSupported);
							this._bFlowReentranceBreak = true;
							this.FlowControlEnabled = false;
							this._bFlowReentranceBreak = false;
						}
					}
				}
			}
			catch {}
			finally
			{
				// The flag is cleared and the reader closed on every path.
				this._bFlowReentranceBreak = false;
				if (reader != null)
					reader.Close();
			}
			return true;
		}

		/// <summary>
		/// Serializes one flow expression as a standalone 131 section and uses up one id on
		/// success. It returns an empty array for references that are not flow references, have no
		/// type or have a namespace type. It also returns one when embedding fails; the id's map
		/// entries are then removed and the counter stays, so the next expression reuses the id.
		/// </summary>
		private byte[] CreateReadMonitoringService(IMonitoringServiceWriter ms, IMonitoringExpression monexp, bool bDoReached)
		{
			IFlowVarRef fvr = monexp.VarRef as IFlowVarRef;
			if (fvr == null
				|| (fvr.WatchExpression.Type == null)
				|| (fvr.WatchExpression.Type.DeRefType.Class == TypeClass.Namespace))
			{
				return new byte[0];
			}
			// The id is registered before embedding. ContainsKey avoids a duplicate-key exception
			// if an entry for this id is still present.
			if (!this._dicflows.ContainsKey(_flowvarid))
			{
				this._dicflows.Add(_flowvarid, monexp);
				this._dicdoreached.Add(_flowvarid, bDoReached);
			}
			// The reached mode applies only when requested and the reference is not a read access;
			// it writes kind 3 instead of 1.
			bool doReached = bDoReached && !fvr.ReadAccess;

			ContentAlignment al4 = new ContentAlignment(4, 0);
			ITaggedServiceWriter service = this.OnlineDevice.CreateService(2, 50);
			// 131: start of flow section
			IComplexNodeWriter sectionWriter = service.AddComplexTag(131);
			IDataNodeWriter fw = sectionWriter.AddDataTag(19, al4);

			bool hasvalue = false;
			if (doReached)
			{
				fw.Write((ushort)3);
			}
			else if (monexp.PreparedRawValue == null)
			{
				fw.Write((ushort)1);
			}
			else
			{
				fw.Write((ushort)1);
			}

			if (fvr.WatchExpression.Type.DeRefType.Class == TypeClass.Namespace)
			{
				return new byte[0];
			}
			// The size comes from the type, but for bit addresses without CmpMonitor2 the address
			// info's own size is used.
			int size = fvr.WatchExpression.Type.Size(null);
			bool useCmpMonitor = MonH.UseCmpMonitor2(this._device);
			if (fvr.AddressInfo is IBitAddressInfo && useCmpMonitor == false)
				size = fvr.AddressInfo.Size;
			fw.Write((ushort)size);

			// Tag 19 layout: kind, value size, id, then size value bytes, padded to 4.
			fw.Write(this._flowvarid);

			if (monexp.PreparedRawValue != null && hasvalue == false && !doReached)
			{
				// empty
				for (int i = 0; i < size; i++)
					fw.Write((byte)0);
			}
			else if(monexp.PreparedRawValue != null && !doReached)
			{
				byte[] prepVal = monexp.PreparedRawValue;
				Debug.Assert(prepVal.Length == size);
				for (int i = 0; i < size; i++)
					fw.Write((byte)prepVal[i]);
				monexp.PreparedValue = null;
			}
			else
			{
				// empty
				for (int i = 0; i < size; i++)
					fw.Write((byte)0);
			}
			fw.AlignWithFillByte(0);

			if (ms.EmbedFlowExpression(sectionWriter, fvr, this._flowvarid, hasvalue) == false)
			{
				this._dicflows.Remove(_flowvarid);
				this._dicdoreached.Remove(_flowvarid);
				return new byte[0];
			}
			// The section is written into a buffer of exactly its own size, which the caller puts
			// into tag 21.
			byte[] buffer = new byte[sectionWriter.Size];
			ChunkedMemoryStream stream = new ChunkedMemoryStream(buffer, true);
			BinaryWriter writer = new BinaryWriter(stream);
			sectionWriter.WriteTo(writer);
			writer.Flush();

			// The id advances only after a successful serialization.
			_flowvarid++;
			return buffer;
		}

		/// <summary>
		/// Normal cycles are throttled to 150 ms, raise BeforeMonitoringCycleStarting and read
		/// every non-suspended watch expression. A continuation cycle reads only
		/// _pendingMonitoringExpressions, suspended or not, without throttle or event.
		/// </summary>
		private void ReadMonitoringValues()
		{
			if (this._monitoringAsyncResult != null)
				return;

			//Stop further comm if awaiting watch list from device (for ex. during login)
			if (_pendingMonitoringExpressions.Count == 0)
			{
				this._bIsCycleIndependentMonitoringInProgress = false;
				// With nothing pending, no request is sent while the device suspends status and
				// monitoring updates.
				if (this.OnlineDevice is IOnlineDevice15 && (this.OnlineDevice as IOnlineDevice15).AreStatusAndMonitoringUpdatesSuspended)
					return;
			}

			if (_bIsCycleIndependentMonitoringInProgress == false)
			{
				// check time
				TimeSpan elapsed = DateTime.Now - _monitoringTimeStamp;
				// A negative elapsed time means the clock went back; the timestamp is reset and
				// the cycle goes on.
				if (elapsed < TimeSpan.Zero)
				{	//System changed the time
					_monitoringTimeStamp = DateTime.Now;
				}
				else if (elapsed < new TimeSpan(0, 0, 0, 0, 150))
				{
					return;
				}
				if (this.BeforeMonitoringCycleStarting != null)//raise event
				{
					OnlineEventArgs args = new OnlineEventArgs(this.ApplicationGuid);
					this.BeforeMonitoringCycleStarting(this, args);
				}
			}
			// always read watch list before monitoring
			if (this.UpdateWatchList())
			{	// watch list is read completely
				// Once the watch list is fully read, any continuation is dropped and the whole
				// list is read.
				_pendingMonitoringExpressions.Clear();
				_bIsCycleIndependentMonitoringInProgress = false;
			}
			if (!IsLoggedIn)
			{
				_pendingMonitoringExpressions.Clear();
				_bIsCycleIndependentMonitoringInProgress = false;
				// must reset state, because user will see still old var values on some places
				IMonitoringExpression[] expressions = _monitoringHelper.WatchList.GetExpressions();
				foreach (IMonitoringExpression e in expressions)
				{
					if (e.MonitoringSuspended == false)
					{
						e.State = VarRefState.MonitoringNotPossible;
					}
				}
				return;
			}

			// The application guid filled in here goes into the request header.
			Guid appguid = Guid.Empty, modulguid = Guid.Empty;
			SystemInstances.LanguageModelMgr.GetDownloadIds(this.ApplicationGuid, ref modulguid, ref appguid);

			IMonitoringServiceWriter ms = MonH.CreateMonitoringServiceWriter(this.OnlineDevice);
			// add read-header
			ms.CreateService(EMonitoringServiceCmd.ERead);
			// add application id header
			ms.WriteAppHeader(this.ApplicationSessionId, appguid);
			//begin
			ms.BeginExpressions();
			
			IMonitoringExpression[] exp;
			// This choice must match the one in MonitoringCallback, because results are mapped
			// back by index.
			if (_bIsCycleIndependentMonitoringInProgress)
				exp = _pendingMonitoringExpressions.ToArray();
			else
				exp = _monitoringHelper.WatchList.GetExpressions();


			this._bBufferException = false;

			int num_added_expressions = 0;
			// An expression's var id is its index plus one, e.g. the third expression gets id 3.
			// Skipped entries keep their index, so the ids stay aligned, and indexes of 0xFFFF or
			// more are not added.
			for (uint i = 0; i < exp.Length; ++i)
			{
				IMonitoringExpression monexp = exp[i];

				if (this._bIsCycleIndependentMonitoringInProgress || !monexp.MonitoringSuspended)
				{
					if (monexp.VarRef.ConstantValue != null)
						continue; //constants will not be monitored from PLC
					if(monexp.VarRef.AddressInfo.Size == -1)
						continue; //VLA will not be monitored

					try
					{
						string error_message = "Value cannot be monitored, var id exceeded";
						if (i < 0x0000FFFF && //in case to big we will just not measure the value, hopefully the id is present somewhere else in the monitoringlist
							ms.AddReadExpression(monexp.VarRef.AddressInfo, (ushort)(i + 1), out error_message))
						{ //this is a not so nice consequence of the id sharing with the BreakpointFlow list
							num_added_expressions++;
						}
						else
							System.Diagnostics.Debug.WriteLine(error_message);

					}
					catch (EndOfBufferException) //Execption only in Monitoring2 mode
					{
						// The buffer is full, so the remaining expressions are not added. The flag
						// tells the callback to queue the unread ones for a continuation.
						this._bBufferException = true;
						break;
					}
					catch (ArgumentException)
					{
						// An ArgumentException also stops adding, but without setting the flag, so
						// nothing is queued.
						break;
					}
				}
			}
			ms.EndExpressions();

			// No request is sent, no callback runs, and AfterMonitoringCycleFinished is not raised
			// for this cycle.
			if (num_added_expressions == 0)
				return; //Break if no valid expression will be asked

			try
			{
				if (num_added_expressions > 0)
				{
					IServiceWriter writer = ms.GetServiceWriter();
					// Assigned under the lock because the callback reads it under the same lock to
					// reject stale results. A request that completes synchronously is handled on
					// this thread.
					lock (_asyncResultLock)
						this._monitoringAsyncResult = this.OnlineDevice.BeginExecuteService(writer, this.MonitoringCallback, null);
					if (this._monitoringAsyncResult.CompletedSynchronously)
					{
						this.MonitoringCallback(_monitoringAsyncResult);
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e);
				// Clearing the pending result lets the next cycle send again.
				_monitoringAsyncResult = null;
				return;
			}
		}

		/// <summary>
		/// A result whose async handle differs from the pending one is only ended and closed.
		/// Otherwise each result is mapped through its var id minus one to the same list the
		/// request was built from.
		/// </summary>
		private void MonitoringCallback(IAsyncResult asyncResult)
		{
			if (this._device == null)
			{
				this._monitoringAsyncResult = null;
				return;
			}

			IAsyncResult pending;
			lock (_asyncResultLock)
				pending = this._monitoringAsyncResult;
			if (asyncResult != pending)
			{	// don't process it, it's a service that has been issued
				// on behalf of an elapsed or finished monitoring task.
				// Just release it, otherwise the components of this target
				// platform will not be serviced any more.
				// This can happen if TestTechnology (test with timeout) is
				// running and monitoring tasks are running at the same time.
				// Test with timeout creates a new thread and calls the
				// timeout handler there, that might clear the
				// monitoring expression list.
				try
				{
					IServiceReader r1 = this.OnlineDevice.EndExecuteService(asyncResult);
					r1.Close();
				}
				catch {}
				return;
			}


			IServiceReader reader = null;
			try
			{
				if (this.OnlineDevice == null)
				{
					return;
				}
				reader = this.OnlineDevice.EndExecuteService(asyncResult);

				bool bGatewayDidntForwardMonitorCmd = false;
				uint x;
				IList<IMonitoringExpression> exps = null;

				if (_bIsCycleIndependentMonitoringInProgress)
					exps = _pendingMonitoringExpressions.ToArray();
				else
					exps = this._monitoringHelper.WatchList.GetExpressions();
				
				// An entry stays false when no result arrived or the value size did not match, so
				// the loop below handles it.
				bool[] bResultsProcessed = new bool[exps.Count];
				for (x = 0; x < bResultsProcessed.Length; ++x)
				{
					bResultsProcessed[x] = false;
				}

				IMonitoringServiceReader msr = MonH.CreateMonitoringServiceReader(this.OnlineDevice, exps);
				foreach (MonitoringReadResult result in msr.GetValues(reader))
				{
					int vid = result.VarId - 1; //in the exps list we do not start with 0
					if (vid < 0 || vid >= exps.Count)
						continue;
					IMonitoringExpression self = exps[vid];

					// A non-zero code becomes the translated state and counts as processed. A size
					// mismatch sets a result error but stays unprocessed, so the loop below may
					// overwrite it.
					if ((ushort)result.Code != 0)
					{
						bResultsProcessed[vid] = true;
						self.State = MonH.TranslateMonitoringError(result.Code);
					}
					else if (result.Value.Length != msr.GetResultValueSize(self.VarRef.AddressInfo))
					{
						self.State = VarRefState.MonitoringResultError;
					}
					else
					{
						self.RawValue = result.Value;
						bResultsProcessed[vid] = true;
					}
				}
				// A consistency error means the gateway did not forward the command; unprocessed
				// expressions then become MonitoringNotSupported.
				bGatewayDidntForwardMonitorCmd = (msr.ErrorCode == MonitoringErrorCode.ConsistencyError);

				//Set Monitoring not possible for all expressions, which were not processed in the loop above
				DateTime now = DateTime.Now;
				_pendingMonitoringExpressions.Clear();
				for(int j = 0; j < bResultsProcessed.Length; j++)
				{
					if (bResultsProcessed[j] == false && exps[j].VarRef.ConstantValue == null)
					{
						if (_bIsCycleIndependentMonitoringInProgress || !exps[j].MonitoringSuspended)
						{
							if (bGatewayDidntForwardMonitorCmd)
								exps[j].State = VarRefState.MonitoringNotSupported;
							else if (_bBufferException)
							{
								// After an overflow, unprocessed expressions are queued if
								// cycle-independent monitoring is supported, and their state is
								// left unchanged. Without that support they get VarLengthTooLong.
								if (_bCycleIndependentMonitoringSupported)
								{
									_bIsCycleIndependentMonitoringInProgress = true;
									try
									{
										if (!_pendingMonitoringExpressions.Contains(exps[j]))
											_pendingMonitoringExpressions.Add(exps[j]);
									}
									catch (Exception exc)
									{
										Debug.WriteLine(exc.Message);
									}
									continue; //do not give others any info, so they stay the same -> does no flicker
								}
								else
									exps[j].State = VarRefState.VarLengthTooLong;
							}
							else
							{
								// delays state change, if VarRefState.NotInScope
								// or VarRefState.MonitoringNotPossible are set
								if (exps[j].State == VarRefState.NotInScope || exps[j].State == VarRefState.MonitoringNotPossible)
								{
									// NotInScope or MonitoringNotPossible turns into a result
									// error only when the timestamp is at least 1.5 s old
									// (15,000,000 ticks of 100 ns). Any other state changes at
									// once.
									if (now - exps[j].Timestamp >= new TimeSpan(15000000))
									{
										exps[j].State = VarRefState.MonitoringResultError;
									}
								}
								else
									exps[j].State = VarRefState.MonitoringResultError;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e);
				// The throttle now counts its 150 ms from this failure.
				_monitoringTimeStamp = DateTime.Now;
			}
			finally
			{
				if (reader != null)
					reader.Close();
				// Without an overflow the continuation ends. The pending result is cleared before
				// the nested read below, so that read is not blocked.
				if(_bBufferException == false)
				{	//all pending expressions served. clear them
					_bIsCycleIndependentMonitoringInProgress = false;
					_pendingMonitoringExpressions.Clear();
				}
				_bBufferException = false;
				_monitoringAsyncResult = null;

				// Queued expressions are read again at once after Windows messages are pumped.
				// AfterMonitoringCycleFinished is raised only when nothing is left queued.
				if (_pendingMonitoringExpressions.Count > 0)
				{	// try to read results which could not read in this cycle (due to a too long result rawarea)
					System.Windows.Forms.Application.DoEvents(); //send outstanding msg queue
					try
					{	
						this.ReadMonitoringValues(); // will only read _pendingMonitoringExpressions
					}
					catch (Exception e)
					{
						Debug.WriteLine(e);
					}
				}
				else if (this.AfterMonitoringCycleFinished != null)//raise event
				{
					OnlineEventArgs args = new OnlineEventArgs(this.ApplicationGuid);
					this.AfterMonitoringCycleFinished(this, args);
				}
			}
		}

		/// <summary>
		/// Uploads only when the list is unknown or an upload is forced. The list is reset, and
		/// paging starts at index 0.
		/// </summary>
		private void ReadForceList(bool bUploadFromDeviceAlways, bool bSynchronous)
		{
			if (this._monitoringHelper.ForceList.IsUnknown == false && bUploadFromDeviceAlways == false)
			{
				return;
			}
			this._monitoringHelper.ForceList.Reset();
			this._monitoringHelper.ForceList.IsUnknown = false;
			this.ReadForceList(0, bSynchronous);
		}

		/// <summary>
		/// Service group 2, command 33 carries the session id, DataId bytes and start index. It
		/// runs synchronously or asynchronously, with the force list state as async state. Nothing
		/// is sent when logged out, and exceptions are only logged.
		/// </summary>
		private void ReadForceList(int nStartIndex, bool bSynchronous)
		{
			if (!IsLoggedIn)
			{
				return;
			}

			try
			{
				ITaggedServiceWriter service = this.OnlineDevice.CreateService(2, 33);
				IComplexNodeWriter complexTag = service.AddComplexTag(129);
				IDataNodeWriter dataWriter = complexTag.AddDataTag(17, ContentAlignment.Align40);
				dataWriter.Write(this.ApplicationSessionId);
				dataWriter.Write(this.DataId.ToByteArray());
				dataWriter.Write(nStartIndex); //we always read the complete force, so we can start where we want

				if (bSynchronous)
				{
					IServiceReader ir = null;
					try
					{
						ir = this.OnlineDevice.ExecuteService(service);
						ReadForceList(ir);
					}
					finally
					{
						if (ir != null)
							ir.Close();
					}
				}
				else
				{
					IAsyncResult asyncRes = this.OnlineDevice.BeginExecuteService(service, this.ReadForceListCallback, this._monitoringHelper.ForceList.State);
					if (asyncRes.CompletedSynchronously)
					{
						this.ReadForceListCallback(asyncRes);
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e);
			}
		}

		/// <summary>
		/// Tag 65407 ends parsing, and tag 129 carries items. Forced flags are updated unless
		/// ReadForceListItems asked for another page; that page's answer then does it. Without a
		/// 129 tag, the flags follow the current list.
		/// </summary>
		private void ReadForceList(IServiceReader reader)
		{
			bool bNextReadList = true;
			try
			{
				foreach (IServiceTagReader tagResult in reader)
				{
					if (tagResult.TagId == 65407)
					{	// most likely unknown cmd id if code is old (cmp 3.2)
						break;
					}
					if (tagResult.TagId == 129)
					{
						bNextReadList = this.ReadForceListItems(tagResult);
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e);
			}

			if (bNextReadList)
			{
				IMonitoringExpression[] exp = this._monitoringHelper.WatchList.GetExpressions();
				foreach (IMonitoringExpression monexp in exp)
				{
					ForceItem f = this._monitoringHelper.ForceList.GetForceItem(monexp.VarRef.AddressInfo);
					if (f != null)
					{
						monexp.Forced = true;
					}
					else
					{
						monexp.Forced = false;
					}
				}
			}
		}

		/// <summary>
		/// Only null reference and online manager exceptions are caught; the reader is closed in
		/// every case.
		/// </summary>
		private void ReadForceListCallback(IAsyncResult asyncres)
		{
			IServiceReader reader = null;
			try
			{
				reader = this.OnlineDevice.EndExecuteService(asyncres);
				this.ReadForceList(reader);
			}
			catch (NullReferenceException e)
			{
				Debug.WriteLine(e);
			}
			catch (OnlineManagerException e)
			{	// e.g. target doesn't support forcedata -> get outta here
				Debug.WriteLine(e);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// In tag 1, Failed or Parameter ends paging with true, and other codes are kept. Tag 17
		/// adds an absolute item (area, address, size, value) and tag 32 a property item. At the
		/// end, Ok returns true; any other kept code requests the next page from ForceList.Counter
		/// asynchronously and returns false.
		/// </summary>
		private bool ReadForceListItems(IServiceTagReader tagResult)
		{
			ERROR bOk = ERROR.Ok;
			foreach (IServiceTagReader tagRes in tagResult)
			{
				if (tagRes.TagId == 1)
				{
					bOk = (ERROR)tagRes.ReadUShort();
					if (bOk != ERROR.Failed && bOk != ERROR.Parameter) continue;
					return true;
				}
				if (tagRes.TagId == 17)
				{
					int area = tagRes.ReadUShort();
					int addr = tagRes.ReadInt();
					int size = tagRes.ReadUShort();
					byte[] value = tagRes.ReadBytes(size);
					AbsoluteAddressInfo ai = new AbsoluteAddressInfo(area, addr, 255, size);
					ForceItem item = new ForceItem(ai, null, value);
					this._monitoringHelper.ForceList.AddForceItem(item);
				}
				else if (tagRes.TagId == 32)
				{
					// Tag 32 layout: size, area, property id, property offset, side effect offset
					// and size, then value bytes. The inner absolute address is built from area
					// and property offset.
					ushort size = tagRes.ReadUShort();

					ushort area = tagRes.ReadUShort();
					ushort prop_id = tagRes.ReadUShort();

					int prop_offset = tagRes.ReadInt();
					int prop_side_effect_offset = tagRes.ReadInt();
					int prop_side_effect_size = tagRes.ReadInt();

					byte[] value = tagRes.ReadBytes(size);
					PropertyAddressInfo ai = new PropertyAddressInfo(
						size, 
						prop_id, 
						prop_side_effect_offset, 
						prop_side_effect_size,
						area,
						prop_offset
						);
					AbsoluteAddressInfo inneraddr = new AbsoluteAddressInfo(area, prop_offset, 255, size);
					ForceItem item = new ForceItem(inneraddr, ai, value);
					this._monitoringHelper.ForceList.AddForceItem(item);
				}
			}
			if (bOk == ERROR.Ok)
			{
				return true;
			}
			//-- get rest of list

			this.ReadForceList(this._monitoringHelper.ForceList.Counter, false);
			return false;
		}

		/// <summary>
		/// 35 maps to Multiple, 6 to Single, and any other command to Optional.
		/// </summary>
		internal KindOfDownloadCommand GetKindof(ushort usCmd)
		{
			if (usCmd == 35)
			{
				return KindOfDownloadCommand.Multiple;
			}
			if (usCmd == 6)
			{
				return KindOfDownloadCommand.Single;
			}
			return KindOfDownloadCommand.Optional;
		}

		/// <summary>
		/// A handler can veto the download by setting Exception, which is rethrown to the caller.
		/// </summary>
		internal void OnBeforeDownload(ushort usCmd)
		{
			if (this._onApplicationBeforeDownload != null)//raise event
			{
				OnlineCancelDownloadEventArgs args = new OnlineCancelDownloadEventArgs(this.ApplicationGuid, this.GetKindof(usCmd));
				this._onApplicationBeforeDownload(this, args);
				if (args.Exception != null)
					throw args.Exception;
			}
		}
		/// <summary>
		/// Carries the exception passed in, which may be null; OnAfterDownload does the same, while
		/// OnAfterDownload2 raises its event without one.
		/// </summary>
		internal void OnDuringDownload(ushort usCmd, Exception ex)
		{
			if (this._onApplicationDuringDownload != null)//raise event
			{
				OnlineDownloadEventArgs2 args = new OnlineDownloadEventArgs2(this.ApplicationGuid, this.GetKindof(usCmd), ex);
				this._onApplicationDuringDownload(this, args);
			}
		}
		internal void OnAfterDownload(ushort usCmd, Exception ex)
		{
			if (this._onApplicationAfterDownload != null)//raise event
			{
				OnlineDownloadEventArgs2 args = new OnlineDownloadEventArgs2(this.ApplicationGuid, this.GetKindof(usCmd), ex);
				this._onApplicationAfterDownload(this, args);
			}
		}
		internal void OnAfterDownload2(ushort usCmd)
		{
			if (this._onApplicationAfterDownload2 != null)//raise event
			{
				OnlineDownloadEventArgs args = new OnlineDownloadEventArgs(this.ApplicationGuid, this.GetKindof(usCmd));
				this._onApplicationAfterDownload2(this, args);
			}
		}
	}
}
