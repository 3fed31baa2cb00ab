/*
 * Sends execution-control requests for an application on the connected device (setting a
 * breakpoint, stopping, single-cycling and resetting) and exposes the application's events through
 * add/remove accessors backed by private delegate fields. Each request method rejects calls after
 * disposal, builds a tagged service with complex tag 129, executes it on the device and, apart
 * from SingleCycle, scans the reply tags for error codes. SetBreakpoint, Stop and SingleCycle also
 * require a login and put _dwSessionId in data tag 17. Reset uses ApplicationSessionId instead,
 * raises before/after events around its request and then clears the force list, the flow-value
 * flags and, on a cold reset, the code/data guids and session id.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.OnlineManager
{
/// <summary>
///		an implementation of the IOnlineApplication interface
/// </summary>
public unsafe partial class OnlineApplication : IOnlineApplication17, IOnlineApplication16, IOnlineApplication15, IOnlineApplication14, IOnlineApplication13,
	IOnlineApplication12, IOnlineApplication11, IOnlineApplication10, IOnlineApplication9, IOnlineApplication8, IOnlineApplication7, IOnlineApplication6,
	IOnlineApplication5, IOnlineApplication4, IOnlineApplication3, IOnlineApplication2, IOnlineApplication, IDisposable
{
	/// <summary>
	/// Builds one breakpoint request: tag 18 carries the code position, tag 19 is added only when
	/// an instance, hit count, task list or condition is given, and tag 21 carries the compiled
	/// condition. Only the reply errors AppBPConditionTooComplex and AppBPBreakpointNotSet make it
	/// throw.
	/// </summary>
	private void SetBreakpoint( ICompiledPOU cpou, IBreakpoint breakpoint, string stInstancePath, string[] stTasks, HitCountCondition hitCountCondition, int nHitCount,
		bool bTemporary, string stCondition ) // stCondition: breakpoint condition
	{
		if ( _bDisposed )
			throw new ObjectDisposedException( this.GetType().Name );

		if ( !IsLoggedIn )
			throw new ApplicationNotLoggedInException( Strings.ApplicationNotLoggedIn );

		ITaggedServiceWriter writer = _device.CreateService( 2, 19 );
		IComplexNodeWriter oContainer = writer.AddComplexTag( 129 );

		IDataNodeWriter oNode = oContainer.AddDataTag( 17, ContentAlignment.Align40 );
		oNode.Write( _dwSessionId );
		oNode = oContainer.AddDataTag( 18, ContentAlignment.Align40 );
		
		// Tag 18 is written as area, successor count, temporary flag, breakpoint offset, then one
		// offset per successor, so the count written here must match the loop below.
		ushort area = cpou.CompiledCode.Location.Area;
		// Offsets are made absolute by adding the POU's code location, e.g. location offset 0x100
		// plus breakpoint offset 0x20 gives 0x120.
		uint offset = (uint)(cpou.CompiledCode.Location.Offset + breakpoint.Offset);
		ushort successors = (ushort)breakpoint.AssemblySuccessors.Length;
		oNode.Write( area );
		oNode.Write( successors );
		if ( bTemporary ) 
			oNode.Write( 1 );
		else oNode.Write( 0 );
		oNode.Write( offset );

		foreach ( int successor in breakpoint.AssemblySuccessors )
		{
			offset = (uint)(cpou.CompiledCode.Location.Offset + successor);
			oNode.Write( offset );
		}

		// Because && binds tighter than ||, the first clause is a complete "path is non-empty"
		// test. When all four clauses are false, tag 19 is not written at all.
		if ( stInstancePath != null && stInstancePath != String.Empty || hitCountCondition != HitCountCondition.AlwaysBreak || ( stTasks != null && stTasks.Length > 0 ) || !string.IsNullOrEmpty(stCondition) )
			try
			{
				// get the instance path ( area, address and offset )
				ushort instanceArea = 0xFFFF;
				// These defaults are sent unchanged when the path does not resolve to an absolute
				// address or the POU signature has no __INSTANCEPOINTER variable.
				int instanceOffset = -1;
				int instancePointerOffset = -1;
				uint taskMask = 0;
				if ( stInstancePath != null && stInstancePath != String.Empty )
				{
					IVarRef varref = SystemInstances.LanguageModelMgr.GetVarReference( stInstancePath );
					if ( varref != null && varref.AddressInfo is IAbsoluteAddressInfo )
					{
						IAbsoluteAddressInfo iaa = varref.AddressInfo as IAbsoluteAddressInfo;
						ICompileContext cc = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(ApplicationGuid);
                        ISignature signature = null;
						IVariable instancepointer = null;
						if ( cc != null )
							signature = cc.GetSignatureById( cpou.SignatureId );
						if ( signature != null )
							instancepointer = signature[ "__INSTANCEPOINTER" ];
						if ( instancepointer != null )
						{
							instanceArea = (ushort)iaa.Area;
							instanceOffset = iaa.Offset;
							instancePointerOffset = instancepointer.DataLocation.Offset;
                            bool frameMirroringRelative = false;
                            ICodegenerator3 cg = cc.Codegenerator as ICodegenerator3;
                            if (cg != null)
                                frameMirroringRelative = cg.GetProperty(CodegeneratorProperties.FRAMEMIRRORING_RELATIVE);
							// The stack displacement is added when the pointer offset is
							// non-negative and frame mirroring is not relative, or negative and
							// relative. For example, offset 8 with displacement 16 and no relative
							// mirroring gives 24.
							if ( ( instancePointerOffset >= 0 && !frameMirroringRelative ) || ( instancePointerOffset < 0 && frameMirroringRelative != false ) )
								instancePointerOffset += cc.Codegenerator.StackDisplacement;
						}
					}
				}

				// get the tasks ( bit mask )
				if ( stTasks != null && stTasks.Length > 0 )
				{
					ITaskConfigObject taskConfig = null;
					IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					// The task configuration is taken from the first child object of the
					// application whose type implements ITaskConfigObject. If there is none, the
					// mask stays 0.
					IMetaObject moParent = SystemInstances.ObjectMgr.GetObjectToRead( project.Handle, ApplicationGuid );
					IObject objParent = moParent.Object;				
					foreach ( Guid guidChild in moParent.SubObjectGuids )
					{
						IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub( project.Handle, guidChild );
						if ( mo != null && typeof( ITaskConfigObject ).IsAssignableFrom( mo.ObjectType ) )
						{
							IMetaObject m = SystemInstances.ObjectMgr.GetObjectToRead( project.Handle, guidChild );
							taskConfig = m.Object as ITaskConfigObject;
							break;
						}
					}
					if ( taskConfig != null )
					{
						ITaskObject[] tasks = taskConfig.Tasks;
						foreach ( string stTask in stTasks )
						{
							// A 32-bit mask holds only the first 32 tasks, so names found at index
							// 32 or later are ignored, and unknown names set no bit. For example,
							// names matching tasks 0 and 2 give mask 5.
							for ( int i = 0; i < tasks.Length; i++ )
								if ( i >= 32 ) break;
								else if ( tasks[ i ].Name == stTask )
								{
									taskMask |= ( (uint)1 << i );
									break;
								}
						}
					}
				}

				// send the info
				IDataNodeWriter oNode1 = oContainer.AddDataTag( 19, ContentAlignment.Align40 );
				oNode1.Write( nHitCount );
				oNode1.Write( (ushort)hitCountCondition );
				oNode1.Write( instanceArea );
				oNode1.Write( instanceOffset );
				oNode1.Write( instancePointerOffset );
				oNode1.Write( taskMask );
			}
			catch
			{
				throw;
			}

		if (!string.IsNullOrEmpty (stCondition))
		{
			// The condition is compiled into read bytecode by the monitoring service writer. If
			// that writer is not a MonitoringServiceWriterNew, no condition tag is sent.
			IAddressInfo expr = ParseBreakpointCondition (stCondition, stInstancePath, cpou);
			MonitoringServiceWriterNew msw = MonH.CreateMonitoringServiceWriter (this.OnlineDevice) as MonitoringServiceWriterNew;
			if (msw!=null)
			{
				string stResult;
				byte[] bytecode = msw.CreateReadByteCode (expr, out stResult);
				// A non-empty message from the compilation aborts the request before anything is
				// sent to the device.
				if (!string.IsNullOrEmpty (stResult))
					throw new OnlineManagerException (stResult);
				if (bytecode!=null)
				{
					IDataNodeWriter oWriterCondition = oContainer.AddDataTag (21, ContentAlignment.Align40);
					oWriterCondition.Write (bytecode);
					// Pads the variable-length bytecode with zero bytes to the tag's alignment.
					oWriterCondition.AlignWithFillByte (0);
				}
			}
		}

		IServiceReader reader = _device.ExecuteService( writer );
		foreach ( IServiceTagReader tagReader in reader )
		{
			GlobalReplyTags tagId = (GlobalReplyTags)tagReader.TagId;
			
			// Reply tags other than TAG_ERROR are skipped, and error codes other than the two
			// below do not raise an exception here.
			if ( tagId != GlobalReplyTags.TAG_ERROR )
				continue;

			ERROR iError = (ERROR)tagReader.ReadUShort();
			if ( iError == ERROR.AppBPConditionTooComplex )
				OnlineUtility.ThrowResultException( iError );
			if ( iError == ERROR.AppBPBreakpointNotSet )
				OnlineUtility.ThrowResultException( iError );
		}
	}

	#region IOnlineApplication Members

	/// <summary>
	///		stops the PLC
	/// </summary>
	public void Stop()
	{
		if ( _bDisposed )
			throw new ObjectDisposedException( this.GetType().Name );

		if ( !IsLoggedIn )
			throw new ApplicationNotLoggedInException( Strings.ApplicationNotLoggedIn );

		// Service 2/17 carries only the session id. Any error code in reply tag 117 other than
		// SUCCESS is turned into an exception.
		ITaggedServiceWriter writer = _device.CreateService( 2, 17 );
		IComplexNodeWriter oContainer = writer.AddComplexTag( 129 );

		IDataNodeWriter oNode = oContainer.AddDataTag( 17, ContentAlignment.Align40 );
		oNode.Write( _dwSessionId );

		IServiceReader reader = _device.ExecuteService( writer );
		foreach ( IServiceTagReader tagReader in reader ) 
		{
			if ( tagReader.TagId == 117 )
			{
				ERROR iError = (ERROR)tagReader.ReadUShort();
				if ( iError != ERROR.SUCCESS )
					OnlineUtility.ThrowResultException( iError );
			}
		}
	}

	/// <summary>
	/// Sends service 2/18's neighbour 2/34 with the session id and does not inspect the reply, so
	/// device error tags are not reported by this method.
	/// </summary>
	public void SingleCycle()
	{
		if( _bDisposed )
			throw new ObjectDisposedException( this.GetType().Name );

		if ( !IsLoggedIn )
			throw new ApplicationNotLoggedInException( Strings.ApplicationNotLoggedIn );

		ITaggedServiceWriter writer = _device.CreateService( 2, 34 );
		IComplexNodeWriter oContainer = writer.AddComplexTag( 129 );

		IDataNodeWriter oNode = oContainer.AddDataTag( 17, ContentAlignment.Align40 );
		oNode.Write( _dwSessionId );

		_device.ExecuteService( writer );
	}

	/// <summary>
	///		does a warm or cold restart of the PLC
	/// </summary>
	/// <exception cref="ObjectDisposedException">Current object is already disposed</exception>
	public void Reset( ResetOption option )
	{
		// Unlike the other requests, no login check is made, and the device comes from GetDevice
		// rather than the _device field.
		if( _bDisposed )
			throw new ObjectDisposedException( this.GetType().Name );

		// Handlers run before the request is sent. If the request then throws, the after-event is
		// not raised and none of the local state below is cleared.
		if ( BeforeApplicationReset != null )
		{
			OnlineResetEventArgs e = new OnlineResetEventArgs( ApplicationGuid, option );
			BeforeApplicationReset( this, e );
		}

		IOnlineDevice device = GetDevice();
		ITaggedServiceWriter writer = device.CreateService( 2, 18 );
		IComplexNodeWriter oContainer = writer.AddComplexTag( 129 );

		// Tag 16 carries the reset option as a 16-bit value ahead of the session id in tag 17.
		IDataNodeWriter oNode = oContainer.AddDataTag( 16, ContentAlignment.Align42 );
		oNode.Write( (short)option );

		IDataNodeWriter oNode1 = oContainer.AddDataTag( 17, ContentAlignment.Align40 );
		oNode1.Write( (uint)ApplicationSessionId );

		IServiceReader reader = device.ExecuteService( writer );
		foreach ( IServiceTagReader tagReader in reader ) 
		{
			if ( tagReader.TagId == 117 )
			{
				ERROR iError = (ERROR)tagReader.ReadUShort();
				if ( iError != ERROR.SUCCESS )
					OnlineUtility.ThrowResultException( iError );
			}
		}

		if ( AfterApplicationReset != null )
		{
			OnlineResetEventArgs e = new OnlineResetEventArgs( ApplicationGuid, option );
			AfterApplicationReset( this, e );
		}

		// After a successful reset, forced values are dropped and flow values must be defined
		// again. A redefine is requested only when the flow watch list is not empty.
		ResetForceList();
		_bFlowValuesDefined = false;
		_bFlowValuesRedefine = _flowHelper.WatchList.Length > 0;

		if ( option == ResetOption.ColdReset )
		{
			// A cold reset also forgets the code and data identities and the session id, so later
			// requests send session id 0 until these fields are set again.
			_guidCode = Guid.Empty;
			_guidData = Guid.Empty;
			_dwSessionId = 0;
		}
	}

	#endregion

	#region IOnlineApplication Members

	/// <summary>
	/// Each event accessor stores handlers in its own private delegate field instead of a
	/// field-like event.
	/// </summary>
	public event BeforeApplicationLoginEventHandler BeforeApplicationLogin
	{
		add { _onApplicationBeforeLogin += value; }
		remove { _onApplicationBeforeLogin -= value; }
	}

	public event AfterApplicationLoginEventHandler AfterApplicationLogin
	{
		add { _onApplicationAfterLogin += value; }
		remove { _onApplicationAfterLogin -= value; }
	}

	public event BeforeApplicationLogoutEventHandler BeforeApplicationLogout
	{
		add { _onApplicationBeforeLogout += value; }
		remove { _onApplicationBeforeLogout -= value; }
	}

	public event AfterApplicationLogoutEventHandler AfterApplicationLogout
	{
		add { _onApplicationAfterLogout += value; }
		remove { _onApplicationAfterLogout -= value; }
	}

	public event ApplicationStateChangedEventHandler ApplicationStateChanged
	{
		add { _onApplicationStateChanged += value; }
		remove { _onApplicationStateChanged -= value; }
	}

	public event OperatingStateChangedEventHandler OperatingStateChanged
	{
		add { _onOperatingStateChanged += value; }
		remove { _onOperatingStateChanged -= value; }
	}

	public event CurrentPositionChangedEventHandler CurrentPositionChanged
	{
		add { _onCurrentPositionChanged += value; }
		remove { _onCurrentPositionChanged -= value; }
	}

	public event BeforeApplicationDownloadEventHandler BeforeApplicationDownload
	{
		add { _onApplicationBeforeDownload += value; }
		remove { _onApplicationBeforeDownload -= value; }
	}

	public event DuringApplicationDownloadEventHandler DuringApplicationDownload
	{
		add { _onApplicationDuringDownload += value; }
		remove { _onApplicationDuringDownload -= value; }
	}

	public event AfterApplicationDownloadEventHandler AfterApplicationDownload
	{
		add { _onApplicationAfterDownload += value; }
		remove { _onApplicationAfterDownload -= value; }
	}

	public event AfterApplicationDownload2EventHandler AfterApplicationDownload2
	{
		add { _onApplicationAfterDownload2 += value; }
		remove { _onApplicationAfterDownload2 -= value; }
	}

	#endregion
}

}
