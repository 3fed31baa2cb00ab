/*
 * Sends one application's program and runtime requests to a controller: it downloads code either
 * as a compact stream built here or through the plain download command, creates a boot project,
 * writes and forces variable values, starts the application, and sets breakpoints and the next
 * statement. Most operations first reject a disposed object. Most then require a login and build a
 * tagged service request that carries the session id, run it through the shared device, and turn
 * error codes in the reply into exceptions. The downloads share _guidData and _guidCode, the ids
 * of what the device holds, which DownloadCommand.Execute receives by reference. Writing and
 * forcing use up each expression's PreparedValue and clear it once it has been accepted into the
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	public partial class OnlineApplication : 
		IOnlineApplication6, IOnlineApplication5, IOnlineApplication4, IOnlineApplication3, IOnlineApplication2, IOnlineApplication,
		IOnlineApplication7, IOnlineApplication8, IOnlineApplication9, IOnlineApplication10, IOnlineApplication11,
		IOnlineApplication12, IOnlineApplication13, IOnlineApplication14, IOnlineApplication15, IOnlineApplication16, IOnlineApplication17,
		IDisposable
	{
		/// <summary>
		/// Download a Compact format AP6 stream to the controller 
		/// </summary>
		public void DownloadCompact(bool bOnlineChange, IDownloadInfo dli)
		{
			// The disposed check comes before any work, so no stream is built and no device
			// request is made after Dispose.
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// online change is not supported in a compact download
			if (bOnlineChange)
			{
				// An online change request is refused before any stream is generated or any state
				// is reset.
				throw new OnlineManagerException("No online change supported");
			}

			// check if codeid AND dataid are the same as the device containes already...
			// we have to abort the handling without any communication in such a case 
			if ((dli.DataId == _guidData) && (dli.CodeId == _guidCode))
			{
				// When both ids equal those stored from the last download, nothing is generated or
				// sent, and the application state and its event are left untouched.
				return;
			}

			// create AP6 compact format apx header
			IDeviceObject deviceObject = GetDeviceObjectFromGuid(this.DeviceGuid);
			// Only TargetByteOrder.BigEndian sets the flag; any other byte order leaves the stream
			// little-endian.
			bool bBigEndian = false;
			if (this.TargetByteOrder == TargetByteOrder.BigEndian) bBigEndian = true;

			// The `as` cast gives null when the application object lacks
			// IOnlineApplicationObject5, and Generate then receives that null.
			IOnlineApplicationObject5 apl = GetOnlApplObjectFromGuid(this.ApplicationGuid) as IOnlineApplicationObject5; // source app object

			// The compact image is built in memory: cdl writes through bw into xms, and the same
			// bw is later passed to Execute, so the writer must stay open until Execute returns.
			ChunkedMemoryStream xms = new ChunkedMemoryStream();
			BinaryWriter bw = new BinaryWriter(xms);
			CompactDownloadStream cdl = new CompactDownloadStream(bw);

			// Compact format logic 

			// write apx header into chunked stream
			// analyse application originally as each subsequent call will change the device content until a new info has been handled
			// may contain the compact data...

			UInt32 fsize = 0;
			try
			{
				// Generate returns the size of the written content, which is passed on to Execute
				// as fsize.
				fsize = cdl.Generate(apl, deviceObject.DeviceIdentification, bBigEndian, dli);
			}
			catch (Exception xe)
			{
				// cdl.Error() runs before the exception is translated, whatever its message.
				cdl.Error();
				// The message decides the exception: exactly "Code area too short" becomes
				// out-of-memory, any other non-empty text is embedded in
				// DownloadFailedWithDetails, and an empty message gives the plain DownloadFailed;
				// the original exception is not attached as inner exception.
				if (xe.Message == "Code area too short")
				{
					throw new DeviceOutOfMemoryException(Strings.OutOfMemory);
				}
				else if (xe.Message != "")
				{
					string message = String.Format(Strings.DownloadFailedWithDetails, xe.Message);
					throw new OnlineManagerException(message);
				}
				else
				{
					throw new OnlineManagerException(Strings.DownloadFailed);
				}
			}

			// Only the generator reference is dropped; bw still holds xms with the generated data.
			cdl = null;

			// check if codeid AND dataid are the same as the device containes already...
			// we have to abort the handling without any communication in such a case 
			if (bOnlineChange && ((dli.DataId == _guidData) && (dli.CodeId == _guidCode)))
			{
				return;
			}

			// reset status
			if (!bOnlineChange)
			{
				// The state is reset only when it differs from Undefined, so the event fires only
				// on a real change.
				if (this._appState != ApplicationState.Undefined)
				{
					this._appState = ApplicationState.Undefined;
					// The event is raised only when there are subscribers.
					if (this._onApplicationStateChanged != null)
					{
						// occurs ApplicationStateChanged-Event with modified Argument
						this._onApplicationStateChanged(this, new OnlineEventArgs(ApplicationGuid));
					}
				}
			}

			// download the app header via new http1 download command
			DownloadCommand command = new DownloadCommand(this, bOnlineChange, false);
			// Execute gets the writer with the compact data and its size, along with the stored
			// ids by reference.
			command.Execute(ref _guidData, ref _guidCode, dli, bw, fsize);
			// BinaryWriter.Close also closes the underlying stream, so xms is released here after
			// the command has finished with it.
			bw.Close();

			// remove invalid watch state
			ResetForceList();

			// The result arrays are read after ResetForceList, and all of them are checked before
			// the runtime reply code.
			string[] unresolvedReferences = command.GetUnresolvedReferences();
			SignatureMismatch[] signatureMismatches = command.GetSignatureMismatches();
			VersionMismatch[] versionMismatches = command.GetVersionMismatches();
			string[] unresolvedSystemApplications = command.GetUnresolvedApplications();

			// A non-empty array from any of the first three raises one combined exception: with
			// two unresolved names and empty mismatch arrays, the message is formatted with 2, 0
			// and 0.
			if ((unresolvedReferences != null && unresolvedReferences.Length > 0) ||
				(signatureMismatches != null && signatureMismatches.Length > 0) ||
				(versionMismatches != null && versionMismatches.Length > 0))
			{
				string strMessage = Strings.UnresolvedReferencesException;
				string message = string.Format(strMessage, unresolvedReferences.Length, signatureMismatches.Length, versionMismatches.Length);
				throw new UnresolvedReferencesException2(message, unresolvedReferences, signatureMismatches, versionMismatches);
			}

			// Unresolved system applications are checked only after references, so when both occur
			// the references exception is thrown.
			if (unresolvedSystemApplications != null && unresolvedSystemApplications.Length > 0)
			{
				string strMessage = Strings.UnresolvedApplicationException;
				string message = string.Format(strMessage, unresolvedSystemApplications.Length);
				throw new UnresolvedSystemApplicationsException(message, unresolvedSystemApplications);
			}

			// Only ERROR.NoError lets the method return normally; three codes get their own
			// message.
			ERROR runtimerc = command.Reply;

			if (runtimerc == ERROR.NoMemory)
			{
				throw new DeviceOutOfMemoryException(Strings.OutOfMemory);
			}
			else if (runtimerc == ERROR.AppCreateBootprojectFailed)
			{
				throw new OnlineManagerException(Strings.CreateBootprojectFailed);
			}
			else if (runtimerc == ERROR.Exception)
			{
				throw new OnlineManagerException(Strings.DownloadException);
			}
			else if (runtimerc != ERROR.NoError)
			{
				// For codes without a mapping, the code name goes only to debug output and the
				// caller sees the generic DownloadFailed.
				Debug.WriteLine(string.Format(Strings.DownloadFailedWithDetails, "Runtime error code: " + runtimerc.ToString()));
				throw new OnlineManagerException(Strings.DownloadFailed);
			}
		}

		/// <summary>
		/// Downloads without a compact stream: Execute receives a null writer and size 0, and the
		/// rest follows the same steps as DownloadCompact.
		/// </summary>
		internal void Download(bool bOnlineChange, IDownloadInfo dli)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// check if codeid AND dataid are the same as the device containes already...
			// we have to abort the handling without any communication in such a case 
			DownloadCommand command = new DownloadCommand(this, bOnlineChange, false);
			// The early return applies only to an online change with matching ids; a full download
			// with identical ids is still sent to the device.
			if ((bOnlineChange) && ((dli.DataId == _guidData) && (dli.CodeId == _guidCode)))
			{
				return;
			}

			// reset status
			if (!bOnlineChange)
			{
				if (this._appState != ApplicationState.Undefined)
				{
					this._appState = ApplicationState.Undefined;

					if (this._onApplicationStateChanged != null)
					{
						// occurs ApplicationStateChanged-Event with modified Argument
						this._onApplicationStateChanged(this, new OnlineEventArgs(ApplicationGuid));
					}
				}
			}

			// No compact data: the null writer and zero size leave the content to the command
			// itself.
			command.Execute(ref _guidData, ref _guidCode, dli, null, 0);

			// remove invalid watch state
			ResetForceList();

			string[] unresolvedReferences = command.GetUnresolvedReferences();
			SignatureMismatch[] signatureMismatches = command.GetSignatureMismatches();
			VersionMismatch[] versionMismatches = command.GetVersionMismatches();
			string[] unresolvedSystemApplications = command.GetUnresolvedApplications();

			if ((unresolvedReferences != null && unresolvedReferences.Length > 0) ||
				(signatureMismatches != null && signatureMismatches.Length > 0) ||
				(versionMismatches != null && versionMismatches.Length > 0))
			{
				string strMessage = Strings.UnresolvedReferencesException;
				string message = string.Format(strMessage, unresolvedReferences.Length, signatureMismatches.Length, versionMismatches.Length);
				throw new UnresolvedReferencesException2(message, unresolvedReferences, signatureMismatches, versionMismatches);
			}

			if (unresolvedSystemApplications != null && unresolvedSystemApplications.Length > 0)
			{
				string strMessage = Strings.UnresolvedApplicationException;
				string message = string.Format(strMessage, unresolvedSystemApplications.Length);
				throw new UnresolvedSystemApplicationsException(message, unresolvedSystemApplications);
			}

			// The reply mapping matches DownloadCompact, except that unmapped codes are not
			// written to debug output.
			ERROR runtimerc = command.Reply;

			if (runtimerc == ERROR.NoMemory)
			{
				throw new DeviceOutOfMemoryException(Strings.OutOfMemory);
			}
			else if (runtimerc == ERROR.AppCreateBootprojectFailed)
			{
				throw new OnlineManagerException(Strings.CreateBootprojectFailed);
			}
			else if (runtimerc == ERROR.Exception)
			{
				throw new OnlineManagerException(Strings.DownloadException);
			}
			else if (runtimerc != ERROR.NoError)
			{
				throw new OnlineManagerException(Strings.DownloadFailed);
			}
		}

		// create the boot project on target in case of $static$ boot prefix 
		public void CreateBootProject()
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// The download info is the language model's boot-project info for this application,
			// not the regular download info.
			IDownloadInfo dli = (SystemInstances.LanguageModelMgr as ILanguageModelManager4).GetOnlineBootProjectInfo(this.ApplicationGuid);

			// The third argument marks a boot-project request, and online change is always off
			// here.
			DownloadCommand command = new DownloadCommand(this, false, true);
			// Local empty ids are passed in, so this command does not change the stored _guidData
			// and _guidCode.
			Guid gCode = Guid.Empty;
			Guid gData = Guid.Empty;
			command.Execute(ref gCode, ref gData, dli, null, 0);

			// An unimplemented service is reported before force list reset and result checks, with
			// its text loaded through the resource manager.
			if (command.ServiceNotImplemented)
			{
				string exception = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CreateBootProjectNotImplemented");
				throw new OnlineManagerException(exception);
			}

			// remove invalid watch state
			ResetForceList();

			string[] unresolvedReferences = command.GetUnresolvedReferences();
			SignatureMismatch[] signatureMismatches = command.GetSignatureMismatches();
			VersionMismatch[] versionMismatches = command.GetVersionMismatches();

			// Unlike the downloads, unresolved system applications are not checked here.
			if ((unresolvedReferences != null && unresolvedReferences.Length > 0) ||
				(signatureMismatches != null && signatureMismatches.Length > 0) ||
				(versionMismatches != null && versionMismatches.Length > 0))
			{
				string strMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UnresolvedReferencesException");
				string message = string.Format(strMessage, unresolvedReferences.Length, signatureMismatches.Length, versionMismatches.Length);
				throw new UnresolvedReferencesException2(message, unresolvedReferences, signatureMismatches, versionMismatches);
			}

			ERROR runtimerc = command.Reply;

			if (runtimerc == ERROR.NoMemory)
			{
				throw new DeviceOutOfMemoryException(Strings.OutOfMemory);
			}
			else if (runtimerc == ERROR.AppCreateBootprojectFailed)
			{
				throw new OnlineManagerException(Strings.CreateBootprojectFailed);
			}
			else if (runtimerc == ERROR.AppNotCreated)
			{
				// AppNotCreated is mapped only for boot-project creation, to the NotPresent
				// message.
				throw new OnlineManagerException(Strings.NotPresent);
			}
			else if (runtimerc != ERROR.NoError)
			{
				throw new OnlineManagerException(Strings.DownloadFailed);
			}

			// Reached only when the reply was NoError.
			OnAfterDownload2(35);

			// The boot duplicate is created only when the manager implements
			// ILanguageModelManager11; otherwise this step is skipped without error.
			if (SystemInstances.LanguageModelMgr is ILanguageModelManager11)
				((ILanguageModelManager11)SystemInstances.LanguageModelMgr).CreateBootDuplicate(ApplicationGuid);
		}

		// asnyc download 
		public IAsyncResult BeginDownload(AsyncCallback callback, Object state, bool bOnlineChange)
		{
			return null;
		}

		public void EndDownload(IAsyncResult asyncResult)
		{

		}

		public void WriteVariables(IOnlineVarRef[] ovrs)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// List of forced & prepared Expressions
			LList<IMonitoringExpression> Expressions = new LList<IMonitoringExpression>();
			// Set when a flow variable has a prepared value; such values are not put into the
			// write request but applied through DefineFlowValues.
			bool bFlow = false;

			// The login check comes before the ids are read and before any request is built.
			if (!this.IsLoggedIn)
			{
				throw new ApplicationNotLoggedInException(Strings.ApplicationNotLoggedIn);
			}

			Guid guidCode, guidData;
			guidCode = guidData = Guid.Empty;
			// Note the argument order, data id before code id; only guidCode is written into the
			// request header.
			SystemInstances.LanguageModelMgr.GetDownloadIds(ApplicationGuid, ref guidData, ref guidCode);

			// The writer must be used in order: CreateService, WriteAppHeader, BeginExpressions,
			// the Add calls, then EndExpressions before GetServiceWriter.
			IMonitoringServiceWriter msWriter = MonH.CreateMonitoringServiceWriter(this.OnlineDevice);
			msWriter.CreateService(EMonitoringServiceCmd.EWrite);
			msWriter.WriteAppHeader(this.ApplicationSessionId, guidCode);
			msWriter.BeginExpressions();

			IMonitoringExpression[] monexprs = SystemInstances.OnlineMgr.GetMonitoringExpressions(ovrs);

			// The loop below assumes a non-null array; the assert checks this only in debug
			// builds.
			Debug.Assert(monexprs != null);

			IScope signatureGlobalScope = null;
			ISignature signatureRetains = null;
			ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(ApplicationGuid);
			if (compileContext != null)
			{
				// The retain signature is looked up by name, and the global scope is created only
				// when it exists, so LookForImplicitRetainVariables never gets a null scope.
				signatureRetains = ((ICompileContextCommon)compileContext).GetSignature("__var__retain__definitions");
				if (signatureRetains != null)
				{
					signatureGlobalScope = compileContext.CreateGlobalIScope();
				}
			}

			foreach (IMonitoringExpression monexpr in monexprs)
			{
				// Only expressions that have a prepared value and are not currently forced are
				// written; forced ones are skipped entirely.
				if (monexpr.PreparedValue != null && !monexpr.Forced)
				{
					if (monexpr.VarRef is IFlowVarRef)
					{
						bFlow = true;
					}
					else
					{
						// if a variable has to be handled and these variable might be a retain variable
						// check for it and add it explicitly to the list of variables to download
						string message = null;
						if (signatureRetains != null)
						{
							// A matching retain expression is added before the variable itself, so
							// both go out in the same request.
							IMonitoringExpression me = LookForImplicitRetainVariables(signatureRetains, monexpr, compileContext, signatureGlobalScope);
							if (null != me)
							{
								// A rejected expression does not stop the loop; its message is
								// logged only when non-empty, and it is not added to Expressions.
								if (msWriter.AddWriteExpression(me, out message))
								{
									Expressions.Add(me);
								}
								else if (!string.IsNullOrEmpty(message))
								{
									Debug.WriteLine(message);
								}
							}
						}

						// The variable itself is added regardless of whether a retain expression
						// was found or accepted.
						if (msWriter.AddWriteExpression(monexpr, out message))
						{
							Expressions.Add(monexpr);
						}
						else if (!string.IsNullOrEmpty(message))
						{
							Debug.WriteLine(message);
						}
					}
				}
			}

			msWriter.EndExpressions();

			// The device is contacted only when at least one expression was accepted.
			if (Expressions.Count > 0) // Device->ExecuteService and UpdateValues
			{
				_device.ExecuteService(msWriter.GetServiceWriter());

				// The value read before is no longer the device's: it is read anew (Refreshing).
				foreach (IMonitoringExpression monexpr in Expressions)
				{
					// Only accepted expressions are reset; rejected ones keep their prepared
					// value.
					monexpr.PreparedValue = null;
					monexpr.State = VarRefState.NotMonitoredYet;
				}
			}

			if (bFlow)
			{
				// Flow values are defined after the regular write, and the flag records that this
				// has happened.
				DefineFlowValues();
				this._bFlowValuesDefined = true;
			}

			// The event fires when anything was written or flow values were defined: a single flow
			// value causes no device request but still raises it.
			if (Expressions.Count > 0 || bFlow)
			{
				if (this.OnWritingVariables != null)
				{
					this.OnWritingVariables(this, new OnlineEventArgs(ApplicationGuid));
				}
			}
		}

		public void ForceVariables(IOnlineVarRef[] ovrs)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// List of forced & prepared Expressions
			LList<IMonitoringExpression> Expressions = new LList<IMonitoringExpression>();

			if (!this.IsLoggedIn)
			{
				throw new ApplicationNotLoggedInException(Strings.ApplicationNotLoggedIn);
			}

			Guid guidCode, guidData;
			guidCode = guidData = Guid.Empty;
			SystemInstances.LanguageModelMgr.GetDownloadIds(ApplicationGuid, ref guidData, ref guidCode);

			IMonitoringServiceWriter msWriter = MonH.CreateMonitoringServiceWriter(this.OnlineDevice);
			msWriter.CreateService(EMonitoringServiceCmd.EForce);
			msWriter.WriteAppHeader(this.ApplicationSessionId, guidCode);
			msWriter.BeginExpressions();

			IMonitoringExpression[] monexprs = SystemInstances.OnlineMgr.GetMonitoringExpressions(ovrs);

			Debug.Assert(monexprs != null);

			foreach (IMonitoringExpression monexpr in monexprs)
			{
				// Unlike writing, already forced expressions are included, so a prepared value can
				// change or remove a force.
				if (monexpr.PreparedValue != null)
				{
					string message;
					if (msWriter.AddForceExpression(monexpr, out message))
					{
						Expressions.Add(monexpr);
					}
					else
					{
						// A rejection is always logged here, even when the message is empty.
						Debug.WriteLine(message);
					}
				}
			}

			msWriter.EndExpressions();

			if (Expressions.Count > 0)
			{
				_device.ExecuteService(msWriter.GetServiceWriter());
			}

			foreach (IMonitoringExpression monexpr in Expressions)
			{
				// The forced flag must be derived before PreparedValue is cleared: Unforce or
				// UnforceAndRestore gives false, any other prepared value gives true.
				monexpr.Forced = monexpr.PreparedValue != PreparedValues.Unforce && monexpr.PreparedValue != PreparedValues.UnforceAndRestore;

				monexpr.PreparedValue = null;
			}

			// The event fires only when at least one expression was accepted and subscribers
			// exist.
			if (Expressions.Count > 0 && this.OnForcingVariables != null)
			{
				this.OnForcingVariables(this, new OnlineEventArgs(ApplicationGuid));
			}
		}

		/// <SUMMARY>
		/// start an application on the controller
		/// </SUMMARY>
		/// <exception cref="ApplicationNotLoggedInException"/>
		public void Start()
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			if (!IsLoggedIn)
			{
				throw new ApplicationNotLoggedInException(Strings.ApplicationNotLoggedIn);
			}

			// The request carries only the session id, in a data tag nested in a complex tag.
			ITaggedServiceWriter ts = _device.CreateService(2, 16);
			IComplexNodeWriter cn = ts.AddComplexTag(129); // boot data
			IDataNodeWriter dn1 = cn.AddDataTag(17, PELTELOR.ElreVia.Core.Online.ContentAlignment.Align40);
			dn1.Write(_dwSessionId);

			// execute request
			IServiceReader sr = null;
			try
			{
				// A communication failure is logged and passed on to the caller, so the position,
				// the event and the status read are skipped.
				sr = _device.ExecuteService(ts);
			}
			catch (Exception e)
			{
				Debug.WriteLine("Starting the application failed: " + e.Message);
				throw;
			}

			// The reply is scanned for tag 117, read as a ushort error code; any code other than
			// NoError throws through ThrowResultException, so the position reset and the status
			// read below are skipped.
			if (sr != null)
			{
				foreach (IServiceTagReader rr in sr)
				{
					if (rr.TagId == 117)
					{
						ERROR error = (ERROR)rr.ReadUShort();
						if (error != ERROR.NoError)
						{
							OnlineUtility.ThrowResultException(error);
						}
					}
				}
			}

			// Reached only after a reply without error: the stored current position is cleared,
			// listeners are told, and the status is read anew.
			this._dlCurrentPosition = null;
			if (this._onCurrentPositionChanged != null)
			{
				this._onCurrentPositionChanged(this, new OnlineEventArgs(ApplicationGuid));
			}

			// status update 
			ReadStatus();
		}

		public void ClearPermanentBreakpoint(ICompiledPOU cpou, IBreakpoint breakpoint)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// The absolute address is the POU code offset plus the breakpoint offset, in the POU's
			// area: code offset 0x100 and breakpoint offset 0x24 give 0x124.
			UInt16 area = cpou.CompiledCode.Location.Area;
			Int32 offset = cpou.CompiledCode.Location.Offset + breakpoint.Offset;

			DataLocation breakpointlocation = new DataLocation(area, offset);

			// The cast selects the IDataLocation overload, which performs the login check and
			// sends the request.
			ClearPermanentBreakpoint((IDataLocation)breakpointlocation);
		}

		public void ClearPermanentBreakpoint(IDataLocation datloc)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			if (!this.IsLoggedIn)
			{
				throw new ApplicationNotLoggedInException(Strings.ApplicationNotLoggedIn);
			}

			// The request holds the session id, then a second data tag with the area as UInt16 and
			// the offset as Int32; the reply is not examined.
			ITaggedServiceWriter taggedWriter = _device.CreateService(2, 21);
			IComplexNodeWriter complexNodeWriter = taggedWriter.AddComplexTag(129);
			IDataNodeWriter idnodewriter = complexNodeWriter.AddDataTag(17, ContentAlignment.Align40);
			idnodewriter.Write(_dwSessionId);
			IDataNodeWriter datanodewriter = complexNodeWriter.AddDataTag(18, ContentAlignment.Align42);

			UInt16 Area = datloc.Area;
			Int32 Offset = datloc.Offset;

			// breakpoint position
			datanodewriter.Write(Area);
			datanodewriter.Write(Offset);

			_device.ExecuteService(taggedWriter);
		}

		public void SetNextStatement(IBreakpoint breakpoint, ICompiledPOU compiledPOU)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			if (!this.IsLoggedIn)
			{
				throw new ApplicationNotLoggedInException(Strings.ApplicationNotLoggedIn);
			}

			ITaggedServiceWriter taggedWriter = _device.CreateService(2, 25);
			IComplexNodeWriter complexNodeWriter = taggedWriter.AddComplexTag(129);
			IDataNodeWriter idnodewriter = complexNodeWriter.AddDataTag(17, ContentAlignment.Align40);
			idnodewriter.Write(_dwSessionId);
			IDataNodeWriter datanodewriter = complexNodeWriter.AddDataTag(18, ContentAlignment.Align42);

			UInt16 Area = compiledPOU.CompiledCode.Location.Area;
			// The sum is formed as a signed value and then cast to UInt32, whereas clearing a
			// breakpoint writes the offset as Int32.
			UInt32 Offset = (UInt32)(compiledPOU.CompiledCode.Location.Offset + breakpoint.Offset);

			// update next ip
			datanodewriter.Write(Area);
			datanodewriter.Write(Offset);

			// As with clearing a breakpoint, the reply is not examined.
			_device.ExecuteService(taggedWriter);
		}

		public void SetPermanentBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, Int32 nHitCount)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// Permanent breakpoint: the temporary flag is false and the condition is an empty
			// string.
			SetBreakpoint(compiledPOU, breakpoint, stInstancePath, tasks, hitCountCondition, nHitCount, false, string.Empty);
		}

		public void SetConditionalBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, Int32 nHitCount, string stCondition)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// Same as permanent, except that the condition text is passed on.
			SetBreakpoint(compiledPOU, breakpoint, stInstancePath, tasks, hitCountCondition, nHitCount, false, stCondition);
		}

		public void SetTemporaryBreakpoint(ICompiledPOU compiledPOU, IBreakpoint breakpoint, string stInstancePath, string[] tasks)
		{
			if (_bDisposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}

			// Temporary breakpoint: fixed EqualToBp with hit count 0, the temporary flag set and
			// no condition.
			SetBreakpoint(compiledPOU, breakpoint, stInstancePath, tasks, HitCountCondition.EqualToBp, 0, true, string.Empty);
		}

		/// <summary>
		/// Returns address info for a boolean condition, or null on any failure: missing utilities,
		/// an error or fatal parse message, a non-boolean type, or any exception, which the catch
		/// swallows.
		/// </summary>
		private IAddressInfo ParseBreakpointCondition(string stExpression, string stInstancePath, ICompiledPOU cpou)
		{
			try
			{
				ILanguageModelUtilities2 langUtils = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
					typeof(ILanguageModelUtilities).FullName) as ILanguageModelUtilities2;

				if (langUtils == null)
				{
					return null;
				}

				IEnumerable<IMessage> lstMessages;
				// The expression is parsed and typed in the scope of the POU's signature, so it
				// can refer to that POU's variables.
				IExpression cond = langUtils.CompileUtils.ParseAndTypifyExpression(this.ApplicationGuid, stExpression, cpou.SignatureId, out lstMessages);

				foreach (IMessage msg in lstMessages)
				{
					if (msg.Severity == Severity.Error || msg.Severity == Severity.Fatal)
					{
						return null;
					}
				}

				// A condition with no resolved type is rejected in the same way as one of a
				// non-boolean type.
				if (cond.Type == null || cond.Type.Class != TypeClass.BoolType)
				{
					return null;
				}

				IAddressInfoCreator aicreator = langUtils.CompileUtils.CreateAddressInfoCreator();

				if (string.IsNullOrEmpty(stInstancePath))
				{
					// Without an instance path, one is built from device object name, application
					// name and POU name, as in "Dev.App.Main".
					stInstancePath = ((IObject)((OnlineDevice)this.OnlineDevice).DeviceObject).MetaObject.Name + "." + this.ApplicationName + "." + cpou.Name;
				}

				string stMessage;
				// The message from the creator is not used; the caller sees only the result, which
				// can be null.
				return aicreator.GetAddressInfo(stInstancePath, cond, out stMessage);
			}
			catch
			{
				return null;
			}
		}
	}
}
