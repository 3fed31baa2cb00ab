/*
 * Represents one online connection to a runtime device that is reached through a gateway, either
 * tied to a project device object by its guid or given directly as a gateway guid plus a device
 * address. SharedConnect and DoConnect resolve the gateway and address, open a channel, check the
 * device identification and log in. Owners are counted so that the last SharedDisconnect tears the
 * connection down through Disconnect and Logout. Every request is built as a tagged service
 * writer, written into a channel request stream and completed by OnExecuteService, which also asks
 * for new credentials and logs in again when the device rejects the user. While a session exists,
 * the shared monitoring timer drives ReadMonitoringValues and MonitoringCallback, and
 * ExecuteServiceSyncronously runs one service at a time on a pool thread under a timeout,
 * coordinated through _lockSyncState and _guidServiceInProgress.
 */
using PELTELOR.ElreVia.Core.Online;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Xml;
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.TargetSettings;
using System.Threading;
using System.Net;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.OnlineManager
{
  /// <summary>
  /// One class serves two modes. When _guidDeviceObject is non-empty, the settings come from the
  /// device object; when it is empty, they come from _guidGateway, _deviceAddress and an optional
  /// explicit identification. Most public members first check _bDisposed and throw
  /// ObjectDisposedException after Dispose.
  /// </summary>
  public class OnlineDevice :
    IOnlineDevice,
    IOnlineDevice2,
    IOnlineDevice3,
    IOnlineDevice4,
    IOnlineDevice5,
    IOnlineDevice6,
    IOnlineDevice7,
    IOnlineDevice8,
    IOnlineDevice9,
    IOnlineDevice10,
    IOnlineDevice11,
    IOnlineDevice12,
    IOnlineDevice13,
    IOnlineDevice14,
    IOnlineDevice15,
    IOnlineDevice16,
    IDisposable,
    IGenericInterfaceExtensionProvider
  {
    // constructors
    internal OnlineDevice(Guid guidDeviceObject)
    {
      // The guid is stored before validation, so it is already set when the type check below
      // throws.
      _guidDeviceObject = guidDeviceObject;

      // The stub is looked up in the primary project only, so this constructor needs an open
      // primary project.
      IMetaObjectStub moDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(
        SystemInstances.Engine.Projects.PrimaryProject.Handle, _guidDeviceObject);

      Debug.Assert(moDevice != null);
      Type objectType = moDevice.ObjectType;
      Debug.Assert(objectType != null);

      // Rejects any object whose type does not implement IDeviceObject, naming the actual type in
      // the message.
      if (!typeof(IDeviceObject).IsAssignableFrom(objectType))
        throw new ArgumentException(
          string.Format("nResourceId must be a valid id for an IDeviceObjectType (instead of {0})!",
          objectType.FullName));

      // Init subscribes to the shared monitoring timer, so every constructed instance must later
      // be disposed to drop that subscription.
      Init();

    }

    /// <summary>
    /// Shared by both constructors. It attaches TimerElapsed to the process-wide device monitoring
    /// timer and creates the base extension provider that backs RaiseEvent, AttachToEvent and
    /// DetachFromEvent.
    /// </summary>
    void Init()
    {
      // attach event handler for monitoring
      MonitoringTimerController.DeviceMonitoringTimer.Tick += new EventHandler(TimerElapsed);

      // If the component cannot be created or cast, the failure is swallowed and the provider
      // stays null. The three generic event methods then throw NotImplementedException.
      try
      {
        _baseGenericInterfaceExtensionProvider =
          (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Address-only mode: _guidDeviceObject stays empty, so DoConnect uses this gateway and
    /// address, and CheckTargetIdent only runs after SetDeviceIdentification has supplied an
    /// identification.
    /// </summary>
    internal OnlineDevice(Guid guidGateway, IDeviceAddress addr)
    {
      _guidGateway = guidGateway;
      _deviceAddress = addr;

      Init();
    }
    /// <summary>
    /// Dispose only detaches the timer handler and marks the instance disposed; it does not
    /// disconnect or log out. Removing a newly created delegate works because delegate equality
    /// compares target and method.
    /// </summary>
    public void Dispose()
    {
      try
      {
        // unregister event handler for monitoring
        MonitoringTimerController.DeviceMonitoringTimer.Tick -= new EventHandler(TimerElapsed);
      }
      finally
      {
        // Set in finally so the instance counts as disposed even if removing the handler throws.
        _bDisposed = true;
      }
    }
    // IOnlineDevice
    private Guid _guidDeviceObject = Guid.Empty;

    /// <summary>
    /// Resolved from the primary project on every access, so it reflects the current object and
    /// throws ArgumentException once that object no longer exists. Callers check _guidDeviceObject
    /// for Guid.Empty before using it.
    /// </summary>
    internal IDeviceObject DeviceObject
    {
      get { return GetDeviceObjectFromGuid(_guidDeviceObject); }
    }

    /// <summary>
    /// Sent with every login request. Login resets it to XOR, and the crypt-type tags in replies
    /// overwrite it so the next login uses the device's choice.
    /// </summary>
    private CryptType _cryptType = CryptType.XOR;
    private string _stUsername = "";
    private string _stPassword = "";
    /// <summary>
    /// The last username and password that the device accepted, copied in DeviceLogin on ERROR.Ok.
    /// OnExecuteService restores the current credentials from these when a request is cancelled.
    /// </summary>
    private string _stUsernameLastValid = "";
    private string _stPasswordLastValid = "";
    /// <summary>
    /// Set in DoConnect and cleared in Disconnect's finally block, so it is non-null only while a
    /// connection exists or is being built.
    /// </summary>
    internal GatewayWrapper _gateway;
    /// <summary>
    /// True from the moment the channel is opened until Disconnect. This differs from IsConnected,
    /// which asks the channel itself and can turn false first.
    /// </summary>
    private bool _bConnected;
    IChannel _channel;
    /// <summary>
    /// Zero means no session. Logout resets it before sending the logout, and TimerElapsed skips
    /// monitoring while it is zero.
    /// </summary>
    uint _dwSessionId;
    /// <summary>
    /// Taken from the challenge tags of replies. A non-zero value makes DeviceLogin send the
    /// challenge tag and an encoded password.
    /// </summary>
    uint _dwChallenge;
    /// <summary>
    /// Decides whether Disconnect shows an error message. DoConnect sets it, and the download event
    /// handlers update it.
    /// </summary>
    bool _bApplicationDownloaded;
    IDeviceAddress _deviceAddress;
    Guid _guidGateway = Guid.Empty;
    /// <summary>
    /// Property bits from the login reply (tag 36). They are reset to zero at the start of each
    /// DeviceLogin and queried by HasProperty.
    /// </summary>
    TargetProperties _flags;
    IDeviceIdentification _explicitDeviceId;
    /// <summary>
    /// Session id carried by the login request, which is sent before a real session id exists.
    /// </summary>
    const uint MAGIC_SESSION_ID = 0x00000011;
    /// <summary>
    /// Protocol id used for standard tagged services. CreateService(long, int, int) lets callers
    /// pass a different one.
    /// </summary>
    const ushort TAGGED_SERVICE_IDENTIFIER = 0xCD55;

    /// <summary>
    /// Holds the watch list, the pending monitoring request and the timestamp used for throttling
    /// reads.
    /// </summary>
    private MonitoringHelper _monitoringHelper = new MonitoringHelper();
    private bool _bDisposed;
    /// <summary>
    /// The online manager is captured when the instance is constructed. DoConnect and Disconnect
    /// subscribe to and unsubscribe from its download events.
    /// </summary>
    private IOnlineManager _onlmgr = SystemInstances.OnlineMgr;
    /// <summary>
    /// Guards TimerElapsed against re-entry while a monitoring read is being prepared.
    /// </summary>
    private bool _bInTimerElapsed;
    private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
    /// <summary>
    /// Created anew by each Login and handed to credential handlers when OnExecuteService sees an
    /// authentication failure. Logout sets it to null.
    /// </summary>
    private ProvideDeviceCredentialsArgs _provideCredentialsArgs;

    /// <summary>
    /// Everyone that called SharedConnect. RaiseAfterDeviceLogout empties it whenever the
    /// connection ends.
    /// </summary>
    private DeviceOwnerList _owners = new DeviceOwnerList();
    /// <summary>
    /// Connects only when _bConnected is false. The owner is added only after DoConnect succeeds,
    /// so a failed connect registers nobody.
    /// </summary>
    public void SharedConnect(object owner)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // Check to see if device is connected at the 
      // moment of the call.
      if (_bConnected == false)
      {
        // Make sure the channel is going to live anyway.
        _bSuspendStatusAndMonitoring = false;
        // Clearing the suspend flag first means a reconnect never starts with status and
        // monitoring updates suspended.
        DoConnect();
      }
      // Register owner.
      _owners.Add(owner);
    }

    /// <summary>
    /// Uses the instance itself as owner, so Connect and Disconnect pair up with each other just
    /// like shared callers do.
    /// </summary>
    public virtual void Connect()
    {
      SharedConnect(this);
    }

    public virtual System.IAsyncResult BeginConnect(System.AsyncCallback callback, object state)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    public virtual void EndConnect(System.IAsyncResult asyncResult)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    public IAsyncResult BeginSharedConnect(object owner, AsyncCallback callback, object state)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    public void EndSharedConnect(IAsyncResult asyncResult)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    public IAsyncResult BeginSharedDisconnect(object owner, AsyncCallback callback, object state)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    public void EndSharedDisconnect(IAsyncResult asyncResult)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    /// <summary>
    /// When the owner count reaches zero after the removal, a non-forced Disconnect runs.
    /// BeforeDeviceLogout handlers can veto it by setting an exception, which is then thrown to
    /// this caller.
    /// </summary>
    public void SharedDisconnect(object owner)
    {
      _owners.Remove(owner);
      if (_owners.Count == 0)
      {
        Disconnect(false/*only disconnect when it is allowed*/, string.Empty);
      }
    }

    /// <summary>
    /// Removes the instance's own owner entry, so the connection stays open while other shared
    /// owners remain.
    /// </summary>
    public virtual void Disconnect()
    {
      SharedDisconnect(this);
    }

    public virtual System.IAsyncResult BeginDisconnect(System.AsyncCallback callback, object state)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    public virtual void EndDisconnect(System.IAsyncResult asyncResult)
    {
      throw new NotImplementedException("This method will (hopefully) be implemented soon");
    }

    /// <summary>
    /// Asks the live channel, so it turns false as soon as the channel drops, even before
    /// Disconnect has run.
    /// </summary>
    public bool IsConnected
    {
      get { return _channel != null && _channel.IsConnected; }
    }

    public bool IsLoggedIn
    {
      get { return _bLoggedIn; }
    }

    /// <summary>
    /// Stamps the service with the current session id. Before Login that id is zero, which
    /// CheckTargetIdent depends on.
    /// </summary>
    public ITaggedServiceWriter CreateService(long lCommandGroup, int nCommand)
    {
      // use session id from logged in connection

      return CreateService(lCommandGroup, nCommand, _dwSessionId);
    }
    /// <summary>
    /// Used by Logout, which clears _dwSessionId first and passes the old id in explicitly. A call
    /// that passes a uint third argument binds here; an int binds to the protocol-id overload
    /// below.
    /// </summary>
    private ITaggedServiceWriter CreateService(long lCommandGroup, int nCommand, uint dwSessionId)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      if (!IsConnected)
        throw new DeviceNotConnectedException(Strings.DeviceNotLoggedIn);

      return new TaggedServiceWriter(
        _channel.CommunicationBufferSize, TAGGED_SERVICE_IDENTIFIER,
        _channel.ByteOrder, lCommandGroup, (ushort)nCommand, dwSessionId);
    }

    /// <summary>
    /// Same checks as the other overloads, but the caller picks the protocol id. The int is cast to
    /// ushort, so values above 65535 wrap around.
    /// </summary>
    public ITaggedServiceWriter CreateService(long lCommandGroup, int nCommand, int nProtocolId)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      if (!IsConnected)
        throw new DeviceNotConnectedException(Strings.DeviceNotLoggedIn);

      return new TaggedServiceWriter(
        _channel.CommunicationBufferSize, (ushort)nProtocolId,
        _channel.ByteOrder, lCommandGroup, (ushort)nCommand, _dwSessionId);
    }

    /// <summary>
    /// Produces a custom service writer. OnExecuteService does not scan replies to custom services
    /// for authentication failures.
    /// </summary>
    public ICustomServiceWriter CreateCustomService(long lCommandGroup, int nCommand, int nProtocolId)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      if (!IsConnected)
        throw new DeviceNotConnectedException(Strings.DeviceNotLoggedIn);

      return new CustomServiceWriter(
        _channel.CommunicationBufferSize, (ushort)nProtocolId,
        _channel.ByteOrder, lCommandGroup, (ushort)nCommand, _dwSessionId);
    }

    /// <summary>
    /// Refused while ExecuteServiceSyncronously holds _guidServiceInProgress, because both use the
    /// same channel. Otherwise it blocks in EndExecuteService until the reply is complete.
    /// </summary>
    public IServiceReader ExecuteService(IServiceWriter service)
    {
      if (_guidServiceInProgress != Guid.Empty)
      {
        throw new OnlineManagerException(Strings.ErrorSyncServiceFailedChannelIsBusy);
      }

      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // Begin and End are chained on the calling thread. The wait inside EndExecuteService ends
      // only when SetComplete runs in one of the completion handlers.
      return EndExecuteService(BeginExecuteService(service, null, null));
    }

    /// <summary>
    /// Passing -1 as thread id always selects the BeginSendRequest path, with OnExecuteService as
    /// the completion handler.
    /// </summary>
    public IAsyncResult BeginExecuteService(IServiceWriter service, AsyncCallback callback, object state)
    {
      if (_guidServiceInProgress != Guid.Empty)
      {
        throw new OnlineManagerException(Strings.ErrorSyncServiceFailedChannelIsBusy);
      }
      return BeginExecuteThreadedService(service, callback, state, -1);
    }

    /// <summary>
    /// Called in main thread to send a service to the device as an
    /// asynchronous operation. Used internal by services that must be performed syncronously.
    /// Note that (unlike for <see cref="BeginExecuteService"/>) the thread SendRequest/ RecvRequest
    /// are performed is determined by the threadID-Parameter!
    /// </summary>
    /// <param name="service"></param>
    /// <param name="callback"></param>
    /// <param name="state"></param>
    /// <returns>Created IAsyncResult</returns>
    /// <param name="nThreadID">The thread to perform the SendRequest/RecvRequest in unless a negative value or 
    /// the main form is at hand.</param>
    public IAsyncResult BeginExecuteThreadedService(IServiceWriter service, AsyncCallback callback, object state, int nThreadID)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      try
      {
        // The whole request is serialized into the channel's request stream before anything is
        // sent, so serialization errors surface here, before any channel call is made.
        Stream stream = _channel.CreateRequestStream();
        BinaryWriter writer = new BinaryWriter(stream);
        service.WriteTo(writer);
        writer.Flush();

        // The wrapper keeps the service, so OnExecuteService can send it again after a re-login
        // and can recognise custom services.
        ExecuteServiceAsyncResult result = new ExecuteServiceAsyncResult(service, callback, state);
        IAsyncResult cr = null;

        // we will use the (possibly more efficient) BeginSendRequest only if we are 
        // called in the main thread or the caller has explicitley request it.
        if (nThreadID == -1 ||
          SystemInstances.FrameForm == null ||
          !SystemInstances.FrameForm.InvokeRequired)
        {
          // Taken when the thread id is -1, when there is no frame form, or when the caller
          // already runs on the frame form's thread. Completion then goes through
          // OnExecuteService, which also handles credential prompts.
          cr = _channel.BeginSendRequest(OnExecuteService, result, stream);

          // Stored before any completion is processed, so GetServiceStatus can map this wrapper to
          // the channel's own request status.
          result.ChannelAsyncResult = cr;

          // When the channel finished during the call, completion is handled here with
          // bCompletedSynchronously set to true.
          if (cr.CompletedSynchronously)
            OnExecuteService(cr, true);
        }
        else
        {
          // if (z.B.) use main thread as EventHandler for OnlineChangeEvents 
          // (instead of OPCThread) we must not! do an active wait in the Main Thread.
          // Problem: User cannot press cancel currently!
          cr = ((IChannel3)_channel).BeginThreadedSendRequest(OnExecuteServiceWithoutActiveWait, result, stream);

          // Used when a worker thread gives its id. This path needs the channel to support
          // IChannel3 for sending and IChannel4 for receiving, and it performs no authentication
          // handling.
          result.ChannelAsyncResult = cr;

          if (cr.CompletedSynchronously)
            OnExecuteServiceWithoutActiveWait(cr, true);
        }

        // The wrapper is returned rather than the channel result, because EndExecuteService and
        // GetServiceStatus cast to ExecuteServiceAsyncResult.
        return result;
      }
      catch (GWNotConnectedException)
      {
        // Only the main-thread path disconnects here. On the worker path,
        // ExecuteServiceSyncronously disconnects itself when it sees these exceptions. The
        // exception is always rethrown.
        if (nThreadID == -1 ||
          SystemInstances.FrameForm == null ||
          !SystemInstances.FrameForm.InvokeRequired)
        {
          Disconnect(true, "GatewayNotConnected");
        }
        throw;
      }
      catch (DeviceNotConnectedException)
      {
        if (nThreadID == -1 ||
          SystemInstances.FrameForm == null ||
          !SystemInstances.FrameForm.InvokeRequired)
        {
          Disconnect(true, "DeviceNotConnected");
        }
        // Rethrown after the optional forced disconnect, so the caller always learns that the
        // request failed.
        throw;
      }
    }
    #region Threaded ExecuteService & related definitions and functions

    // used to ensure managned objects are not being touched when
    // we cancel an ongoing Service-Sync-Request but the Service-Thread is still running;
    // But we do NOT want to lock ourselves out of the *sync* service completely.
    // So only one sync service at a time so set this to a non-empty guid.
    private Guid _guidServiceInProgress = Guid.Empty;
    /// <summary>
    /// Serialises access to ServiceObject.Signal between the waiting thread, the worker thread and
    /// the completion callback, so a late result cannot touch an abandoned wait.
    /// </summary>
    private object _lockSyncState = new object();

    /// <summary>
    /// Channel callback overload; completion there is reported as asynchronous.
    /// </summary>
    internal void OnExecuteServiceWithoutActiveWait(IAsyncResult asyncResult)
    {
      OnExecuteServiceWithoutActiveWait(asyncResult, false);
    }
    /// <summary>
    /// Completion handler for the worker-thread path. It waits for the reply through IChannel4 and
    /// stores either the reply or the exception in the wrapper.
    /// </summary>
    internal void OnExecuteServiceWithoutActiveWait(IAsyncResult asyncResult, bool bCompletedSynchronously)
    {
      ExecuteServiceAsyncResult result = asyncResult.AsyncState as ExecuteServiceAsyncResult;

      try
      {
        // In release builds the assert is gone. A channel without IChannel4 then fails the cast
        // below, and the InvalidCastException completes the request through the catch block.
        Debug.Assert(_channel is IChannel4, "OnExecuteServiceSyncronously got called for an incompatible channel (!= IChannel4)");

        // The reply is wrapped in a seekable stream so EndExecuteService can rewind it. The fixed
        // argument 45 is passed to the channel unchanged.
        result.ReplyStream = new SeekableInputStream(((IChannel4)_channel).EndSendRequestWithoutActiveWait(asyncResult, 45));
        result.ByteOrder = _channel.ByteOrder;

        // Unlike OnExecuteService, no reply tags are scanned here, so credential changes and
        // re-logins never happen on this path.
        result.SetComplete(bCompletedSynchronously, null);
      }
      catch (Exception e)
      {
        Debug.WriteLine("Syncronous Service Exception: " + e.Message);
        // The nested try keeps a failing SetComplete from escaping a callback that the channel
        // invokes.
        try
        {
          if (result != null)
            result.SetComplete(bCompletedSynchronously, e);
        }
        catch
        {
        }
      }
    }
    #endregion


    #region internal function called/registered in/as the OnlineManagers worker thread 
    // must be in the OPC-Thread or the main thread!!!!!

    internal void OnExecuteService(IAsyncResult asyncResult)
    {
      OnExecuteService(asyncResult, false);
    }

    /// <summary>
    /// Completion handler for the main-thread path. It reads the reply, scans standard replies for
    /// a rejected user, asks for credentials and logs in again when needed, and finally completes
    /// the wrapper. Connection errors also trigger a forced disconnect.
    /// </summary>
    internal void OnExecuteService(IAsyncResult asyncResult, bool bCompletedSynchronously)
    {
      ExecuteServiceAsyncResult result =
        (ExecuteServiceAsyncResult)asyncResult.AsyncState;

      try
      {
        // The full reply is buffered so it can be scanned here and read again from position zero
        // in EndExecuteService.
        result.ReplyStream = new SeekableInputStream(_channel.EndSendRequest(asyncResult));
        result.ByteOrder = _channel.ByteOrder;

        //
        // test for invalid user password
        //
        bool bInvalidUser = false;

        // Only standard tagged replies are scanned; custom service replies are handed to the
        // caller untouched.
        if (!(result.Service is ICustomServiceWriter))
        {
          IServiceReader svrReply = new ServiceReader(result.ReplyStream, _channel.ByteOrder, true/*Dispose*/);

          bool bHasCrypt = false;
          bool bHasChallenge = false;
          bool bHasErrorAndReturnValue = false;

          // NoObject stands for "no error tag seen yet"; it differs from any code the device can
          // return in tag 32.
          ERROR serviceErrorCode = ERROR.NoObject;

          foreach (IServiceTagReader tag in svrReply)
          {
            switch (tag.TagId)
            {
              case 34: // EWspTag ewspUcCryptType
                // Remembered for the next DeviceLogin, so a retry uses the encryption the device
                // asked for.
                _cryptType = (CryptType)tag.ReadUInt();
                bHasCrypt = true;
                break;

              case 35: // EWspTag ewspUcChallenge
                // Updated on every reply that carries a challenge. The next login encodes the
                // password with it.
                _dwChallenge = tag.ReadUInt();
                bHasChallenge = true;
                break;


              // Only inner tag 32 is accepted. The first other inner tag stops the scan of this
              // result, keeping any error code already read. Read errors inside the result are
              // ignored.
              case 130://EWSP_TAGID_RESULT
                try
                {
                  bool bConform = true;

                  // check inner structure
                  foreach (IServiceTagReader tag2 in tag)
                  {
                    int iTagId = tag2.TagId;
                    if (iTagId == 32) // error code
                    {
                      serviceErrorCode = (ERROR)tag2.ReadUShort();
                      bHasErrorAndReturnValue = true;
                    }
                    else
                    {
                      bConform = false;
                    }

                    if (!bConform)
                    {
                      break;
                    }
                  }
                }
                catch { }
                break;

              // A user notification splits its text at '|' into project and message and forwards
              // both to the online manager. With fewer than two parts the index throws, and the
              // general catch below then clears the credentials and disconnects.
              case 65405: // user notification
                uint levelmask = tag.ReadUInt();
                int fileNoId = tag.ReadInt();
                int posid = tag.ReadInt();
                int textid = tag.ReadInt();
                string stparam = tag.ReadString(Encoding.ASCII);
                string[] parameters = stparam.Split(new Char[] { '|' });
                string stPlcProject = parameters[0];
                string usermessage = parameters[1];
                IOnlineManager8 iOnlineManager8 = SystemInstances.OnlineMgr as IOnlineManager8;
                if (iOnlineManager8 != null)
                {
                  iOnlineManager8.SendUserNotification(this, stPlcProject, levelmask, fileNoId, posid, textid, usermessage);
                }
                // Always cancels the request. The cancellation catch below restores the last
                // accepted credentials and completes the request with this exception.
                throw new System.OperationCanceledException();
            }
          }

          // The user counts as rejected only when crypt type, challenge and an error code all
          // arrived and the code is not Ok. A reply that has an error but no challenge is passed
          // through as a normal reply.
          bInvalidUser = bHasCrypt && bHasChallenge && bHasErrorAndReturnValue &&
            serviceErrorCode != ERROR.Ok;
        }

        if (bInvalidUser)
        {
          // Cleared so that only a Cancel made by this round of handlers is seen below.
          _provideCredentialsArgs.Exception = null;

          // If no handler supplies credentials, the AuthenticationFailedException goes to the
          // general catch, which clears the credentials and forces a disconnect.
          if (!OnlineUtility.OnlineManager.RaiseProvideCredentials(this, _provideCredentialsArgs))
            throw new AuthenticationFailedException(Strings.InvalidUserAuthentication);

          // A handler that called Cancel ends the request with its own exception.
          if (_provideCredentialsArgs.Exception != null)
            throw _provideCredentialsArgs.Exception;

          // Only user/password credentials are accepted, which matches SupportedCredentialTypes.
          UserPasswordCredentials stc = _provideCredentialsArgs.Credentials as UserPasswordCredentials;
          if (stc == null)
            throw new AuthenticationFailedException(Strings.InvalidUserAuthentication);

          // New credentials are stored before the login, so DeviceLogin sends them. They only
          // become the last valid pair if the device answers Ok.
          _stUsername = stc.Username;
          _stPassword = stc.Password;

          // if we were already logged in: 
          if (_bLoggedIn)
          {
            // Login again
            DeviceLogin();
            // and resend the service unless it is our own internal login service.
            if (!(result.AsyncState is DeviceLoginState))
            {
              // re-issue the service again.
              Stream reqStream = _channel.CreateRequestStream();
              BinaryWriter writer = new BinaryWriter(reqStream);
              result.Service.WriteTo(writer);
              writer.Flush();

              // The resend goes through OnExecuteService again. Another rejection therefore
              // prompts again, until a handler gives up or cancels.
              IAsyncResult r = _channel.BeginSendRequest(OnExecuteService, result, reqStream);
              result.ChannelAsyncResult = r;

              if (r.CompletedSynchronously)
                OnExecuteService(r, true);
            }
            else
            {
              // For the internal login request, the original rejected reply completes it, and the
              // DeviceLogin waiting on it reads that reply.
              result.SetComplete(bCompletedSynchronously, null);
            }
          }
          else
          {
            // Before the session exists, the nested DeviceLogin retries the login with the new
            // credentials, and the outer request completes with the first reply.
            DeviceLogin();

            try
            {
              result.SetComplete(bCompletedSynchronously, null);
            }
            catch
            {
            }
          }
        }
        else
        {
          try
          {
            result.SetComplete(bCompletedSynchronously, null);
          }
          catch
          {
          }
        }
      }
      catch (GWNotConnectedException gwExc)
      {
        // The message key makes Disconnect show an error if an application was downloaded. The
        // wrapper still completes with the exception, so waiters are released.
        Disconnect(true, "GatewayNotConnected");

        result.SetComplete(bCompletedSynchronously, gwExc);
      }
      catch (DeviceNotConnectedException dncExc)
      {
        Disconnect(true, "DeviceNotConnected");
        result.SetComplete(bCompletedSynchronously, dncExc);
      }
      catch (System.OperationCanceledException opcExc)
      {
        // Restore the credentials in case the login action is pending.
        _stUsername = _stUsernameLastValid;
        // Restores the last pair the device accepted, so a cancelled prompt does not leave
        // unaccepted credentials in place.
        _stPassword = _stPasswordLastValid;
        try
        {
          result.SetComplete(bCompletedSynchronously, opcExc);
        }
        catch
        {
        }
      }
      catch (Exception e)
      {
        // Any other failure wipes the credentials, so the next connection prompts from scratch,
        // and then forces a disconnect without a message.
        _stUsername = "";
        _stPassword = "";
        try
        {
          result.SetComplete(bCompletedSynchronously, e);
        }
        catch
        {
        }
        Disconnect(true, string.Empty);
      }
    }

    /// <summary>
    /// Blocks until SetComplete has run. It then rethrows the stored failure or rejects a missing
    /// reply.
    /// </summary>
    public IServiceReader EndExecuteService(IAsyncResult asyncResult)
    {
      asyncResult.AsyncWaitHandle.WaitOne();

      ExecuteServiceAsyncResult result = (ExecuteServiceAsyncResult)asyncResult;

      if (result.Exception != null)
        throw result.Exception;

      if (result.ReplyStream == null)
        throw new OnlineManagerException(Strings.InvalidResultPackage);

      // The tag scan in OnExecuteService moved the position, so the reader has to start again from
      // the beginning.
      result.ReplyStream.Position = 0;

      return new ServiceReader(result.ReplyStream, result.ByteOrder);
    }

    /// <summary>
    /// Reports progress of a running request. Wrappers from BeginExecuteThreadedService are mapped
    /// to their channel result; other results are passed through unchanged.
    /// </summary>
    public void GetServiceStatus(IAsyncResult asyncres, out int nStatus, out byte byScalingFactor, out int nItemsComplete, out int nTotalItems)
    {
      IChannel2 channel = _channel as IChannel2;
      if (channel != null)
      {
        ExecuteServiceAsyncResult result = asyncres as ExecuteServiceAsyncResult;
        if (result != null)
        {
          channel.GetRequestStatus(result.ChannelAsyncResult, out nStatus, out byScalingFactor, out nItemsComplete, out nTotalItems);
        }
        else
        {
          channel.GetRequestStatus(asyncres, out nStatus, out byScalingFactor, out nItemsComplete, out nTotalItems);
        }
      }
      else
      {
        // Without IChannel2 no progress is known: zero status and items, with -1 total items to
        // signal "unknown".
        nStatus = 0;
        byScalingFactor = 0;
        nItemsComplete = 0;
        nTotalItems = -1;
      }
    }
    #endregion


    /// <summary>
    /// Sends command 24 of group 2 with a start index and a maximum count. It collects every inner
    /// tag 3 of each result tag 129 as an ASCII name and skips all other inner tags. An empty reply
    /// yields an empty array.
    /// </summary>
    public string[] ReadApplicationList(int nStartIndex, int nMaxCount)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // buffer for result of function
      LList<string> lstItems = new LList<string>();

      // loop to read applications
      // build service
      ITaggedServiceWriter service = CreateService(
        2L /*device application*/, 24 /*read application list*/);
      IDataNodeWriter data = service.AddDataTag(1, ContentAlignment.Align40);
      // Both limits are sent as unsigned; negative arguments become large values after the cast.
      data.Write((uint)nStartIndex);
      data.Write((uint)nMaxCount);

      // read data file
      IServiceReader replyService = ExecuteService(service);
      foreach (IServiceTagReader reader in replyService)
      {
        // 129 result
        if (reader.TagId == 129)
        {
          // read return value of function and error code
          foreach (IServiceTagReader readResult in reader)
          {
            // 3 string
            if (readResult.TagId == 3)
            {
              // read application name
              string stAppName = readResult.ReadString(Encoding.ASCII);
              lstItems.Add(stAppName);
            }
            else
            {
              //skip tag
              readResult.ReadBytes();
            }
          }
        }
      }
      // create returning array
      string[] applications = new string[lstItems.Count];
      lstItems.CopyTo(applications);

      // return array
      return applications;
    }

    /// <summary>
    /// int.MaxValue as count asks for every application from index zero.
    /// </summary>
    public string[] ReadApplicationList()
    {
      // use specific function for max count
      return ReadApplicationList(0, int.MaxValue);
    }

    /// <summary>
    /// Deletes the application named in tag 16 inside result tag 129. Only the first error code
    /// found in a reply result decides the outcome; a reply without one returns silently.
    /// </summary>
    public void DeleteApplication(string stApplication)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // buffer for service request
      ITaggedServiceWriter service = CreateService(
        2L /*device application*/, 4 /*delete application*/);

      // add params to complex tag of service
      IComplexNodeWriter complex = service.AddComplexTag(129);
      IDataNodeWriter data = complex.AddDataTag(16, ContentAlignment.Align40);
      data.Write(stApplication, Encoding.ASCII);
      // Zero bytes pad the name to the tag's alignment.
      data.AlignWithFillByte(0x00);

      // execute service request
      IServiceReader replyService = ExecuteService(service);
      foreach (IServiceTagReader reader in replyService)
      {
        if (reader.TagId == 129) // result
        {
          foreach (IServiceTagReader readerResult in reader)
          {
            if (readerResult.TagId == 1) // error code
            {
              ERROR err = (ERROR)readerResult.ReadUShort();

              // NotSupported is reported as a denied delete naming the application, not as a
              // generic result error.
              if (err == ERROR.NotSupported)
              {
                string message = string.Format(Strings.DeleteDenied, stApplication);
                throw new OnlineManagerException(message);
              }

              // Parameter is accepted like Ok, so it does not raise an error.
              if (err != ERROR.Parameter && err != ERROR.Ok)
                OnlineUtility.ThrowResultException(err);

              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Compares the connected device with the expected identification and throws
    /// TargetMismatchException2 on a difference. Without any known identification (device-object
    /// mode with no object, or address-only mode without SetDeviceIdentification) it does nothing.
    /// </summary>
    public void CheckTargetIdent()
    {
      ITaggedServiceWriter service;

      IDeviceIdentification deviceID = null;

      IDeviceObject device = null;
      uint deviceVersion = 0;
      uint deviceId = 0;

      // Normal online path with device object.
      if (_guidDeviceObject != Guid.Empty)
      {
        device = GetDeviceObjectFromGuid(_guidDeviceObject);

        if (device != null)
        {
          deviceID = device.DeviceIdentification;

          try
          {
            string[] versionParts = deviceID.Version.Split(new char[] { '.' });
            Byte Byte_3rd = Byte.Parse(versionParts[0]);
            Byte Byte_2nd = Byte.Parse(versionParts[1]);
            Byte Byte_1st = Byte.Parse(versionParts[2]);
            Byte Byte_0th = Byte.Parse(versionParts[3]);

            deviceVersion = (uint)Byte_3rd << 24;
            deviceVersion |= (uint)Byte_2nd << 16;
            deviceVersion |= (uint)Byte_1st << 8;
            deviceVersion |= (uint)Byte_0th;
          }
          catch
          {
            deviceVersion = 0;
          }
          try
          {
            // The id consists of two space-separated hex words: "0001 0002" gives 0x00010002. Any
            // parse failure gives zero.
            string[] idParts = deviceID.Id.Split(new char[] { ' ' });
            UInt16 withWord = UInt16.Parse(idParts[0], System.Globalization.NumberStyles.HexNumber);
            UInt16 deviceWord = UInt16.Parse(idParts[1], System.Globalization.NumberStyles.HexNumber);

            deviceId = (uint)withWord << 16;
            deviceId |= deviceWord;
          }
          catch
          {
            deviceId = 0;
          }
        }
      }
      else if (_explicitDeviceId != null)
      {
        // With an explicit identification only the type is filled in; deviceId and deviceVersion
        // stay zero in the request and in the comparisons below.
        deviceID = _explicitDeviceId;
      }
      // Sometimes we don't know the deviceid e.g. when a device object is scanned online.
      if (deviceID != null)
      {
        string stDeviceName = "";
        string stVendorName = "";
        uint dwRemoteType = 0;
        uint dwRemoteId = 0;
        uint dwRemoteVersion = 0;
        // Identification request with the expected type, id and version. It runs before Login, so
        // the session id is still zero.
        service = CreateService(1L /*device*/, 1 /*identification*/);
        IDataNodeWriter identify = service.AddDataTag(1, ContentAlignment.Align40);
        identify.Write((uint)deviceID.Type);
        identify.Write(deviceId);
        identify.Write(deviceVersion);

        // NoObject means the device sent no error code, and the comparison is then done locally
        // below.
        ERROR error = ERROR.NoObject;

        IServiceReader reply = ExecuteService(service);
        foreach (IServiceTagReader reader in reply)
        {
          switch (reader.TagId)
          {
            case 1: // identification of the device
              dwRemoteType = reader.ReadUInt();
              dwRemoteId = reader.ReadUInt();
              dwRemoteVersion = reader.ReadUInt();
              break;

            case 2: // device name
              reader.ReadUInt(); // read attribute flags
              stDeviceName = reader.ReadString(Encoding.Unicode);
              break;
            case 3: // vendor name
              reader.ReadUInt(); // read attribute flags
              stVendorName = reader.ReadString(Encoding.Unicode);
              break;
            case 4: // node name
              reader.ReadUInt(); // read attribute flags
              reader.ReadString(Encoding.Unicode);
              break;

            case 5: // error code
              error = (ERROR)reader.ReadUShort();
              break;

            // Tag 0xff7f marks a service the device does not support. It is mapped to NotSupported
            // and throws below.
            case 0xff7f: // service not supported
              error = ERROR.NotSupported;
              break;
          }
        }

        if (error == ERROR.NotSupported)
        {
          throw new OnlineManagerException(Strings.ErrCheckIdNotSupported);
        }
        // An explicit non-Ok code means the device itself rejected the identification. Codes other
        // than type, id and version mismatch give a reason of zero.
        if (error != ERROR.NoObject && error != ERROR.Ok)
        {
          string stError = Strings.TargetMismatch;

          TargetMismatchException.MismatchReason mismatchReason = 0;
          if (error == ERROR.TypeMismatch)
          {
            mismatchReason = TargetMismatchException.MismatchReason.DeviceType;
          }
          else if (error == ERROR.IdMismatch)
          {
            mismatchReason = TargetMismatchException.MismatchReason.DeviceID;
          }
          else if (error == ERROR.VersionMismatch)
          {
            mismatchReason = TargetMismatchException.MismatchReason.DeviceVersion;
          }
          // The detailed message is used only for id and type mismatches when both the local and
          // the remote device name are known.
          if (error == ERROR.IdMismatch || error == ERROR.TypeMismatch)
          {
            if (device != null && device.DeviceInfo != null &&
               !String.IsNullOrEmpty(device.DeviceInfo.Name) &&
               !String.IsNullOrEmpty(stDeviceName))
            {
              stError = String.Format(Strings.TargetMismatchWithDetails, (object)device.DeviceInfo.Name, stDeviceName);
            }
          }
          string stIdHex = String.Format("{0:X4} {1:X4}", (dwRemoteId >> 16) & 0xffff, dwRemoteId & 0xffff);
          string stVersionString = String.Format("{0}.{1}.{2}.{3}", (dwRemoteVersion >> 24) & 0xff, (dwRemoteVersion >> 16) & 0xff, (dwRemoteVersion >> 8) & 0xff, dwRemoteVersion & 0xff);

          IDeviceIdentification retRemoteIdentity = OnlineUtility.DeviceRepository.CreateDeviceIdentification((int)dwRemoteType, stIdHex, stVersionString);

          throw new TargetMismatchException2(stError, deviceID, retRemoteIdentity, stDeviceName, stVendorName, mismatchReason);
        }

        // No error code from the device: the reported values are compared here. Each remote value
        // of zero is skipped, and only the major version byte counts.
        if (error == ERROR.NoObject)
        {
          const uint versionMask = 0xff000000; // Only the major version is compared.

          // The values reported by the device are compared unless they are zero.
          if (dwRemoteType != 0 && dwRemoteType != deviceID.Type ||
             (dwRemoteId != 0 && dwRemoteId != deviceId) ||
             (dwRemoteVersion != 0 && (dwRemoteVersion & versionMask) != (deviceVersion & versionMask)))
          {
            // The reason bits are computed without skipping zero values, so a zero remote field
            // that differs from a non-zero local one also sets its bit once any real mismatch has
            // been found.
            TargetMismatchException.MismatchReason mismatchReason = 0;
            // Create error message.
            if (dwRemoteType != deviceID.Type)
            {
              mismatchReason |= TargetMismatchException.MismatchReason.DeviceType;
            }
            if (dwRemoteId != deviceId)
            {
              mismatchReason |= TargetMismatchException.MismatchReason.DeviceID;
            }
            if ((dwRemoteVersion & versionMask) != (deviceVersion & versionMask))
            {
              mismatchReason |= TargetMismatchException.MismatchReason.DeviceVersion;
            }

            string stIdHex = String.Format("{0:X4} {1:X4}", (dwRemoteId >> 16) & 0xffff, dwRemoteId & 0xffff);
            string stVersionString = String.Format("{0}.{1}.{2}.{3}", (dwRemoteVersion >> 24) & 0xff, (dwRemoteVersion >> 16) & 0xff, (dwRemoteVersion >> 8) & 0xff, dwRemoteVersion & 0xff);

            IDeviceIdentification retRemoteIdentity = OnlineUtility.DeviceRepository.CreateDeviceIdentification((int)dwRemoteType, stIdHex, stVersionString);
            string stError = Strings.TargetMismatch;
            throw new TargetMismatchException2(stError, deviceID, retRemoteIdentity, stDeviceName, stVendorName, mismatchReason);
          }
        }
      }
    }

    /// <summary>
    /// Set by Login and cleared by Logout. OnExecuteService uses it to tell a re-login during a
    /// session from the first login.
    /// </summary>
    protected bool _bLoggedIn;
    /// <summary>
    /// Builds the login request by hand so it carries MAGIC_SESSION_ID instead of the current
    /// session id. It reads the session id, target flags, crypt type and challenge from the reply
    /// and returns the device's error code (Ok when none arrives). It needs an open channel.
    /// </summary>
    private ERROR DeviceLogin()
    {
      _flags = 0;

      ITaggedServiceWriter service = new TaggedServiceWriter(
        _channel.CommunicationBufferSize, TAGGED_SERVICE_IDENTIFIER,
        _channel.ByteOrder,
        1L, // device service group
        2, // login command
        MAGIC_SESSION_ID);

      // crypt type and challenge
      IDataNodeWriter dataCryptType = service.AddDataTag(34, ContentAlignment.Align40);
      // The crypt type is always sent; the challenge only when an earlier reply supplied a
      // non-zero one.
      dataCryptType.Write((uint)_cryptType);
      if (_dwChallenge != 0)
      {
        IDataNodeWriter dataChallenge = service.AddDataTag(35, ContentAlignment.Align40);
        dataChallenge.Write(_dwChallenge);
      }

      // add data to service
      IComplexNodeWriter data = service.AddComplexTag(129); //Authentication Data

      // The username is sent as ASCII, padded with zero bytes to the alignment.
      IDataNodeWriter username = data.AddDataTag(16, ContentAlignment.Align42); //Username

      // send username
      username.Write(_stUsername, Encoding.ASCII);
      username.AlignWithFillByte(0x00);
      // encode password
      if (_dwChallenge != 0 && _cryptType == CryptType.XOR)
      {
        // iiUser walks the combination characters and iiPw walks the four challenge characters,
        // each starting over when it reaches its end.
        int iiUser = 0;
        int iiPw = 0;
        string stComb = "PASSWORD_COMBINATION_KEY_PLACEHOLDER";
        char[] combination = stComb.ToCharArray();
        char[] pwbytes = _stPassword.ToCharArray();
        // The length is the password plus one, raised to at least 32 and then rounded up to a
        // multiple of four. Five characters give 32 bytes, forty characters give 44.
        uint unDecodeSize = (uint)pwbytes.Length + 0x01;
        if (unDecodeSize < 0x20) // PW must be min 0x20 signs
          unDecodeSize = 0x20;
        if ((unDecodeSize % 4) != 0) // In max. 4 byte steps, so complete it.
          unDecodeSize += 4 - (unDecodeSize % 4);
        byte[] unEncodePw = new byte[unDecodeSize];
        char[] chal = new char[4];
        chal[0] = (char)(((uint)(_dwChallenge >> 0)) & 0xff);
        chal[1] = (char)(((uint)(_dwChallenge << 8)) & 0xff00);
        chal[2] = (char)(((uint)(_dwChallenge << 16)) & 0xff0000);
        chal[3] = (char)(((uint)(_dwChallenge << 24)) & 0xff000000);
        for (int i = 0; i < unDecodeSize; i++)
        {
          char chrComb = combination[iiUser];
          char chrPw = '\0';
          if (i < pwbytes.Length)
          {
            chrPw = pwbytes[i];
          }
          // Each output byte is the password character XOR (combination character + challenge
          // character), truncated to a byte. Positions past the password use '\0' and so carry
          // only the key values.
          unEncodePw[i] = (byte)(chrPw ^ (chrComb + chal[iiPw]));
          iiUser++;
          if (iiUser == combination.Length)
            iiUser = 0x0; //Start Again if at end

          iiPw++;

          if (iiPw == 4)
          {
            iiPw = 0; //Again PW split
          }
        }
        IDataNodeWriter password = data.AddDataTag(17, ContentAlignment.Align40); //Password
        // send challenge-encoded password
        password.Write(unEncodePw);
      }


      ERROR result = ERROR.Ok;

      // The DeviceLoginState marker tells OnExecuteService not to resend this request after a
      // credential prompt.
      IServiceReader reply = EndExecuteService(
        BeginExecuteService(service, null, new DeviceLoginState()));
      foreach (IServiceTagReader reader in reply)
      {
        switch (reader.TagId)
        {
          case 130: // result
            foreach (IServiceTagReader readerResult in reader)
            {
              switch (readerResult.TagId)
              {
                case 32: // error code
                  // Only an Ok result makes the current credentials the last valid pair used for
                  // restoring.
                  result = (ERROR)readerResult.ReadUShort();
                  if (result == ERROR.Ok)
                  {
                    _stUsernameLastValid = _stUsername;
                    _stPasswordLastValid = _stPassword;
                  }
                  break;
                case 33: // session id

                  _dwSessionId = readerResult.ReadUInt();
                  break;
                case 36: // target flags
                  _flags = (TargetProperties)readerResult.ReadUInt();

                  break;
              }
            }
            break;
          case 34: // crypt type
            // Crypt type and challenge at the top level are kept for the next login attempt.
            _cryptType = (CryptType)reader.ReadUInt();
            break;
          case 35: // challenge
            _dwChallenge = reader.ReadUInt();
            break;

        }
      }

      return result;
    }


    /// <summary>
    /// True only if every bit of tarp is set. Asking for two flags needs both; a tarp of zero is
    /// always true.
    /// </summary>
    public bool HasProperty(TargetProperties tarp)
    {
      return (_flags & tarp) == tarp;
    }

    /// <summary>
    /// Resets the crypt type, prepares the credential arguments, applies the device's monitoring
    /// interval when one is available, logs in and starts the device's monitoring timer. DoConnect
    /// treats a returned session id of zero as failure.
    /// </summary>
    public uint Login()
    {
      _cryptType = CryptType.XOR;

      IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
      // -1 stands for "no project" when no primary project is open.
      int nProjectHandle = proj != null ? proj.Handle : -1;
      _provideCredentialsArgs = new ProvideDeviceCredentialsArgs(
          _deviceAddress,
          _guidDeviceObject,
          nProjectHandle);

      // For a device object override the monitoring update interval
      if (SystemInstances.Engine.Projects.PrimaryProject != null)
      {
        try
        {
          // Any failure while reading the device object, including in address-only mode, is
          // swallowed and leaves the current interval in place.
          IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, _guidDeviceObject);
          IDeviceObject dev = mo.Object as IDeviceObject;
          if (dev != null && dev.CommunicationSettings is ICommunicationSettings4)
          {
            int nMonitoringIntervalMsec = ((ICommunicationSettings4)dev.CommunicationSettings).MonitoringIntervalMsec;

            // This valid range has to correlate with the OptionPageMonitoring settings.
            if (nMonitoringIntervalMsec >= 10 && nMonitoringIntervalMsec <= 1000 && (nMonitoringIntervalMsec % 10) == 0)
            {
              _nMonitoringTicks = nMonitoringIntervalMsec * TimeSpan.TicksPerMillisecond;
            }
          }
        }
        catch { }
      }

      DeviceLogin();

      // Set after DeviceLogin, so during the first login OnExecuteService takes the not-logged-in
      // branch.
      _bLoggedIn = true;

      // process monitoring variables while device is logged in
      MonitoringTimerController.StartDeviceTimer(_guidDeviceObject);

      return _dwSessionId;
    }

    public int SessionId
    {
      get { return (int)_dwSessionId; }
    }

    public event BeforeDeviceLoginEventHandler BeforeDeviceLogin;

    public event AfterDeviceLoginEventHandler AfterDeviceLogin;

    public event BeforeDeviceLogoutEventHandler BeforeDeviceLogout;

    public event AfterDeviceLogoutEventHandler AfterDeviceLogout;

    public IOnlineVarRef[] PreparedVarRefs
    {
      get
      {
        // Casts the online manager to the concrete OnlineManager to reach its monitoring instance.
        return ((OnlineManager)SystemInstances.OnlineMgr).MonitoringInstance.GetPreparedOnlineVarRefsForDevice(_guidDeviceObject);
      }
    }

    /// <summary>
    /// Writes all prepared, non-forced expressions in one write service. The service is sent only
    /// if at least one expression was added, and the prepared values are cleared only after
    /// ExecuteService returns.
    /// </summary>
    public void WriteVariables(IOnlineVarRef[] ovrs)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // expressions whose prepared value is written
      LList<IMonitoringExpression> lstWritten = new LList<IMonitoringExpression>();

      if (!IsConnected)
        throw new ApplicationNotLoggedInException(Strings.ApplicationNotLoggedIn);

      IMonitoringServiceWriter service = MonH.CreateMonitoringServiceWriter(this);
      service.CreateService(EMonitoringServiceCmd.EWrite);
      service.BeginExpressions();

      IMonitoringExpression[] exprs = SystemInstances.OnlineMgr.GetMonitoringExpressions(ovrs);
      Debug.Assert(exprs != null);

      foreach (IMonitoringExpression expr in exprs)
      {
        // only prepared and not forced values are written
        if (expr.PreparedValue == null || expr.Forced)
          continue;

        // Expressions without a parameter address are reported as errors and left out of the
        // write.
        if (!(expr.VarRef.AddressInfo is IParameterAddressInfo))
        {
          OnlineMessages.Error(_guidDeviceObject, "Unknown type of addressInfo '" + expr.VarRef.AddressInfo.GetType().FullName);
        }
        else
        {
          string stError;
          // Expressions that the writer refuses keep their prepared value, because only lstWritten
          // is cleared after sending.
          if (service.AddWriteExpression(expr, out stError))
            lstWritten.Add(expr);
          else if (!string.IsNullOrEmpty(stError))
            Debug.WriteLine(stError);
        }
      }

      service.EndExpressions();

      if (lstWritten.Count > 0)
      {
        ExecuteService(service.GetServiceWriter());

        // reset the prepared values after writing
        foreach (IMonitoringExpression expr in lstWritten)
        {
          expr.PreparedValue = null;
        }
      }
    }

    public IDirectoryFunctionService CreateDirFunctionService()
    {
      // No disposed check here; the returned service uses this device for its requests.
      return new DirectoryFunctionService(this);
    }

    public IFileDownload CreateFileDownload(Stream file, string stTargetFileName)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
      return new FileDownload(file, stTargetFileName, this);
    }

    public IFileUpload CreateFileUpload(Stream file, string stRuntimetFileName)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
      return new FileUpload(file, stRuntimetFileName, this);
    }

    public ILoggerServiceHandler CreateLoggerServiceHandler()
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
      return new LoggerServiceHandler(this);
    }

    /// <summary>
    /// Only allowed in address-only mode; a device-object instance takes its identification from
    /// the object.
    /// </summary>
    public void SetDeviceIdentification(IDeviceIdentification deviceId)
    {
      if (_guidDeviceObject != Guid.Empty)
      {
        throw new InvalidOperationException("This OnlineDevice is already linked to a device object.");
      }
      _explicitDeviceId = deviceId;
    }

    /// <summary>
    /// Any failure, such as an unknown gateway or a missing device object, returns Guid.Empty.
    /// </summary>
    public Guid GetGatewayInUse()
    {
      GatewayWrapper gateway = null;
      try
      {
        if (_guidDeviceObject.Equals(Guid.Empty))
        {
          gateway = (GatewayWrapper)SystemInstances.OnlineMgr.GetGateway(_guidGateway);
        }
        else
        {
          IDeviceObject dev = DeviceObject;
          gateway = (GatewayWrapper)SystemInstances.OnlineMgr.GetGateway(dev.CommunicationSettings.Gateway);
        }
        return gateway.GatewayGuid;
      }
      catch
      {
        return Guid.Empty;
      }
    }

    /// <summary>
    /// Returns the configured address, which does not include a tracking-mode update from
    /// TryToGetUpdatedAddress. It can therefore differ from the address DoConnect opened. Any
    /// failure returns null.
    /// </summary>
    public IDeviceAddress GetDeviceAddressInUse()
    {
      IDeviceAddress addr = null;
      GatewayWrapper gateway = null;
      try
      {
        if (_guidDeviceObject.Equals(Guid.Empty))
        {
          addr = _deviceAddress;
        }
        else
        {
          IDeviceObject dev = DeviceObject;
          gateway = (GatewayWrapper)SystemInstances.OnlineMgr.GetGateway(dev.CommunicationSettings.Gateway);
          if (gateway != null && gateway.Driver != null)
          {
            addr = dev.CommunicationSettings.Address;
          }
        }
        return addr;
      }
      catch
      {
        return null;
      }
    }

    public void AddMonitoringExpression(IMonitoringExpression monexp)
    {
      _monitoringHelper.AddMonitoringExpression(monexp);
    }

    public void RemoveMonitoringExpression(IMonitoringExpression monexp)
    {
      _monitoringHelper.RemoveMonitoringExpression(monexp);
    }

    /// <summary>
    /// Sends command 4 of group 1 and only checks the first error code tag; a reply without one
    /// returns silently.
    /// </summary>
    public void ResetOrigin()
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      ITaggedServiceWriter service = CreateService(1L /*device*/, 4 /*reset origin*/);

      // execute service request
      IServiceReader replyService = ExecuteService(service);
      foreach (IServiceTagReader reader in replyService)
      {
        if (reader.TagId == 1) // error code
        {
          ERROR err = (ERROR)reader.ReadUShort();
          if (err != ERROR.Ok)
            OnlineUtility.ThrowResultException(err);
          return;
        }
      }
    }

    public IPLCShellServiceHandler CreatePLCShellServiceHandler()
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
      return new PLCShellServiceHandler(this);
    }

    public int CommunicationBufferSize
    {
      get
      {
        // -1 means that no channel is open.
        if (_channel == null)
          return -1;

        return _channel.CommunicationBufferSize;
      }
    }

    public Guid DeviceObjectGuid
    {
      get { return _guidDeviceObject; }
    }

    /// <summary>
    /// A forced disconnect skips BeforeDeviceLogout handlers and, with an empty key, shows no
    /// message.
    /// </summary>
    public void ForceDisconnect()
    {
      Disconnect(true, string.Empty);
    }

    /// <summary>
    /// Asks the device for its own identification by sending zeros. It returns null if the device
    /// reports the service as unsupported or if anything fails, including a missing connection.
    /// </summary>
    public IDeviceIdentification GetTargetIdent(out string stDeviceName, out string stVendorName, out string stNodeName)
    {
      IDeviceIdentification deviceID = null;
      stDeviceName = string.Empty;
      stVendorName = string.Empty;
      stNodeName = string.Empty;
      uint dwType = 0;
      uint dwId = 0;
      uint dwVersion = 0;

      try
      {
        // an identification request with empty values only queries the device
        ITaggedServiceWriter service = CreateService(1L /*device*/, 1 /*identification*/);
        IDataNodeWriter identify = service.AddDataTag(1, ContentAlignment.Align40);
        identify.Write(dwType);
        identify.Write(dwId);
        identify.Write(dwVersion);

        ERROR error = ERROR.NoObject;

        IServiceReader reply = ExecuteService(service);
        foreach (IServiceTagReader reader in reply)
        {
          switch (reader.TagId)
          {
            case 1: // identification of the device
              dwType = reader.ReadUInt();
              dwId = reader.ReadUInt();
              dwVersion = reader.ReadUInt();
              break;
            case 2: // device name
              reader.ReadUInt(); // read attribute flags
              stDeviceName = reader.ReadString(Encoding.Unicode);
              break;
            case 3: // vendor name
              reader.ReadUInt(); // read attribute flags
              stVendorName = reader.ReadString(Encoding.Unicode);
              break;
            case 4: // node name
              reader.ReadUInt(); // read attribute flags
              stNodeName = reader.ReadString(Encoding.Unicode);
              break;
            case 5: // error code
              error = (ERROR)reader.ReadUShort();
              break;
            case 0xff7f: // service not supported
              error = ERROR.NotSupported;
              break;
          }
        }

        if (error == ERROR.NotSupported)
          return null;

        // Same formatting as in CheckTargetIdent: id 0x00010002 gives "0001 0002".
        string stIdHex = String.Format("{0:X4} {1:X4}", (dwId >> 16) & 0xffff, dwId & 0xffff);
        string stVersionString = String.Format("{0}.{1}.{2}.{3}", (dwVersion >> 24) & 0xff, (dwVersion >> 16) & 0xff, (dwVersion >> 8) & 0xff, dwVersion & 0xff);

        deviceID = OnlineUtility.DeviceRepository.CreateDeviceIdentification((int)dwType, stIdHex, stVersionString);
      }
      catch
      {
      }
      return deviceID;
    }

    /// <summary>
    /// The veto by BeforeDeviceLogout handlers is checked only for non-forced calls, and it comes
    /// before the re-entry guard. The finally block always resets the connection state and raises
    /// AfterDeviceLogout, even when closing fails.
    /// </summary>
    internal void Disconnect(bool bForced, string stExceptionMessageKey)
    {
      // If in an event there's an attempt to disconnect...

      if (!bForced && BeforeDeviceLogout != null)
      {
        OnlineCancelEventArgs eventArgs = new OnlineCancelEventArgs(_guidDeviceObject);
        BeforeDeviceLogout(this, eventArgs);

        // If cancel was requested...
        if (eventArgs.Exception != null)
        {
          throw eventArgs.Exception;
        }
      }

      // Disconnects triggered by failing requests during Logout land here and return without doing
      // anything more.
      if (_bInDisconnect)
        return;

      _bInDisconnect = true;

      // Removes the download handlers that DoConnect added.
      if (_onlmgr is IOnlineManager2)
      {
        ((IOnlineManager2)_onlmgr).BeforeApplicationDownload -=
          new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);

        ((IOnlineManager2)_onlmgr).AfterApplicationDownload -=
          new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
      }

      try
      {
        if (_gateway != null)
        {
          if (_bConnected)
          {
            // Logout runs first because it needs the open channel to send the logout request.
            Logout(); // logout of service at this point

            if (_gateway != null)
            {
              // disconnect from gateway by closing channel -> Gateway.Close happens syncronous
              IAsyncResult res = _channel.BeginDisconnect(null, null);
              // The gateway is disconnected only if closing the channel has not already done so.
              _channel.EndDisconnect(res);

              if (_gateway.IsConnected)
                _gateway.Disconnect();
            }
          }
          else
          {
            // The gateway was resolved but no channel was opened, so only the gateway is released.
            _gateway.Disconnect();
          }
        }
      }
      finally
      {
        _bInDisconnect = false;
        _channel = null;
        _gateway = null;
        _bConnected = false;
        _bSuspendStatusAndMonitoring = false;


        RaiseAfterDeviceLogout();

        // The message appears only when an application counts as downloaded and a key was given;
        // forced internal disconnects pass an empty key.
        if (_bApplicationDownloaded && stExceptionMessageKey != string.Empty)
        {
          IMessageService3 ms3 = (IMessageService3)SystemInstances.Engine.MessageService;
          ms3.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stExceptionMessageKey), stExceptionMessageKey, null);
        }
      }
    }

    /// <summary>
    /// Logs out the current session if there is one and resets the login state. Errors are
    /// swallowed, and the monitoring timer is always stopped.
    /// </summary>
    internal void Logout()
    {

      try
      {
        if (_dwSessionId != 0)
        {
          uint dwSessionId = _dwSessionId;

          // Cleared before sending so TimerElapsed stops monitoring at once. The old id is passed
          // to the uint overload.
          _dwSessionId = 0;
          ITaggedServiceWriter service =
             CreateService(1L /*device*/, 3 /*logout*/, dwSessionId);
          IDataNodeWriter dataSessionId = service.AddDataTag(1, ContentAlignment.Align40);
          dataSessionId.Write(dwSessionId);
          ExecuteService(service);
        }

        _provideCredentialsArgs = null;

        _monitoringHelper.AsyncResult = null;

        _bLoggedIn = false;
      }
      catch { }
      finally
      {
        // stop monitoring while device is logged out
        MonitoringTimerController.StopDeviceTimer(_guidDeviceObject);
      }
    }

    void UpdateWatchList()
    {
      _monitoringHelper.UpdateWatchList();
    }

    /// <summary>
    /// Starts one monitoring read for all watched, unsuspended expressions, unless one is already
    /// pending. When the channel is down, it marks the expressions offline instead.
    /// </summary>
    void ReadMonitoringValues()
    {
      // a monitoring request is still pending
      if (_monitoringHelper.AsyncResult != null)
        return;

      // limit the rate of monitoring calls
      TimeSpan diff = DateTime.Now - _monitoringHelper.TimeStamp;

      // A timestamp in the future (clock set back) is reset to now, and the read goes ahead.
      // Otherwise a read within 150 ms of the timestamp is skipped. In this code the timestamp is
      // set after failed reads, so the pause follows a failure.
      if (diff < TimeSpan.Zero)
      {
        _monitoringHelper.TimeStamp = DateTime.Now;
      }
      else if (diff < new TimeSpan(0, 0, 0, 0, 150))
        return;

      UpdateWatchList();

      // mark all variables as offline when device is not connected
      if (!IsConnected)
      {
        // declare array of online variable references
        IMonitoringExpression[] exprs = _monitoringHelper.WatchList.GetExpressions();

        // Suspended expressions keep their state; all others become Offline.
        for (int i = 0; i < exprs.Length; ++i)
        {
          IMonitoringExpression expr = exprs[i];

          // do not mark suspended variables
          if (expr.MonitoringSuspended)
            continue;

          expr.State = VarRefState.Offline;
        }
        return;
      }

      // Updates stay off while an allowed caller has suspended them through
      // AreStatusAndMonitoringUpdatesSuspended.
      if (_bSuspendStatusAndMonitoring)
        return;

      else
      {
        IMonitoringServiceWriter service;
        int nExpressions = 0;
        {   // declare array of online variable references
          IMonitoringExpression[] exprs;
          {
            service = MonH.CreateMonitoringServiceWriter(this);

            service.CreateService(EMonitoringServiceCmd.ERead);
            service.BeginExpressions();

            {
              {     // make a read request for all watched variables
                // get array of watched expressions
                exprs = _monitoringHelper.WatchList.GetExpressions();

                // Ids are the list index plus one, and MonitoringCallback subtracts one again.
                // Indexes of 65535 and above are skipped so the id fits in a ushort.
                for (uint i = 0; i < exprs.Length; ++i)
                {
                  IMonitoringExpression expr = exprs[i];

                  // dont't read suspended variables
                  if (expr.MonitoringSuspended)
                    continue;

                  // set running state
                  if (expr.State == VarRefState.Offline)
                    expr.State = VarRefState.Unknown;

                  IParameterAddressInfo pai = expr.VarRef.AddressInfo as IParameterAddressInfo;
                  if (pai != null)
                  {
                    if (i < 0xffff)
                    {
                      try
                      {
                        string stError;

                        if (service.AddReadExpression(pai, (ushort)(i + 1), out stError))
                          ++nExpressions;
                        else
                          Debug.WriteLine(stError);
                      }
                      catch (ArgumentException)
                      {
                        // An ArgumentException stops adding further expressions. Those left unread
                        // are later marked ServiceError by MonitoringCallback.
                        break;
                      }
                    }
                  }
                }

                service.EndExpressions();
              }
            }

            {
              try
              {
                // send the read request
                if (nExpressions > 0)
                {
                  ITaggedServiceWriter serviceWriter = service.GetServiceWriter();

                  // The pending request is stored first, because MonitoringCallback ignores any
                  // result that is not the current one.
                  _monitoringHelper.AsyncResult =
                    BeginExecuteService(serviceWriter, new AsyncCallback(MonitoringCallback), null);

                  if (_monitoringHelper.AsyncResult.CompletedSynchronously)
                    MonitoringCallback(_monitoringHelper.AsyncResult);
                }
              }
              catch (Exception e)
              {
                Debug.WriteLine(e);
                // A failed send clears the pending request so the next timer tick can try again.
                _monitoringHelper.AsyncResult = null;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// 2,000,000 ticks at 10,000 ticks per millisecond is 200 ms. Login can override this from the
    /// device settings.
    /// </summary>
    private long _nMonitoringTicks = 2000000; // default 200 milliseconds
    /// <summary>
    /// Maps each returned value to its expression by id minus one and ignores ids out of range.
    /// Values of the wrong size and expressions without any result get ServiceError. Example: three
    /// expressions with replies for ids 1 and 3 leave the second one as ServiceError.
    /// </summary>
    void MonitoringCallback(IAsyncResult asyncResult)
    {
      if (asyncResult != _monitoringHelper.AsyncResult)
        return;

      try
      {
        IServiceReader replyService = EndExecuteService(asyncResult);

        // get list of expression
        IMonitoringExpression[] exprs = _monitoringHelper.WatchList.GetExpressions();

        // init array if successful variables
        bool[] bStateArrSuc = new bool[exprs.Length];
        for (int iArrIdx = 0; iArrIdx < bStateArrSuc.Length; iArrIdx++)
          bStateArrSuc[iArrIdx] = false;

        IMonitoringServiceReader serviceParser = MonH.CreateMonitoringServiceReader(this, exprs);

        // enumerate results
        foreach (MonitoringReadResult monRes in serviceParser.GetValues(replyService))
        {
          // get variable id
          int nVarId = monRes.VarId - 1;

          // check variable id
          if (nVarId >= 0 && nVarId < exprs.Length)
          {
            IMonitoringExpression expr = exprs[nVarId];

            // set corresponding value or error code
            if (monRes.Code != MonitoringErrorCode.OK)
            {
              // An error code also counts as a result, so the final loop does not overwrite the
              // translated state.
              bStateArrSuc[nVarId] = true;
              expr.State = MonH.TranslateMonitoringError(monRes.Code);

            }
            else if (monRes.Value.Length != serviceParser.GetResultValueSize(expr.VarRef.AddressInfo))
            {
              expr.State = VarRefState.ServiceError;
            }
            else
            {
              expr.RawValue = monRes.Value;
              bStateArrSuc[nVarId] = true;
            }
          }
        }

        // in any case set service error state if other results missing
        for (int iArrIdx = 0; iArrIdx < bStateArrSuc.Length; iArrIdx++)
        {
          // check if results are missing
          if (!bStateArrSuc[iArrIdx])
          {
            // set service error state
            exprs[iArrIdx].State = VarRefState.ServiceError;
          }
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e);
        // After a failure the timestamp throttles the next read by 150 ms, and expressions keep
        // their previous states.
        _monitoringHelper.TimeStamp = DateTime.Now;

      }
      finally
      {
        // Always cleared, so the next tick can start a new read.
        _monitoringHelper.AsyncResult = null;
      }
    }


    /// <summary>
    /// Marks that a download is under way, so a disconnect during it shows no error message.
    /// </summary>
    void OnBeforeApplicationDownload(object sender, OnlineCancelEventArgs e)
    {
      _bApplicationDownloaded = false;
    }

    void OnAfterApplicationDownload(object sender, OnlineEventArgs e)
    {
      // A failed download leaves the flag false.
      if ((e is OnlineDownloadEventArgs2) && ((OnlineDownloadEventArgs2)e).DownloadException != null)
      {
        return;
      }
      _bApplicationDownloaded = true;
    }

    /// <summary>
    /// Resolves the gateway and address, applies tracking updates, connects the gateway, opens the
    /// channel, checks the identification, logs in, hooks the download events and then raises
    /// AfterDeviceLogin. Any failure undoes the connection and rethrows.
    /// </summary>
    private void DoConnect()
    {
      if (BeforeDeviceLogin != null)
      {
        OnlineCancelEventArgs eventArgs = new OnlineCancelEventArgs(_guidDeviceObject);
        BeforeDeviceLogin(this, eventArgs);

        // If cancel was requested...
        if (eventArgs.Exception != null)
          throw eventArgs.Exception;
      }

      try
      {
        IDeviceAddress addr = null;

        bool bAbortConnection = false;

        //
        // Get connection settings from device object
        //
        if (_guidDeviceObject.Equals(Guid.Empty))
        {
          _gateway = (GatewayWrapper)_onlmgr.GetGateway(_guidGateway);
          addr = _deviceAddress;
        }
        else
        {
          // Throws if the device object has disappeared; the catch below undoes the partial state.
          IDeviceObject dev = DeviceObject;
          _gateway = (GatewayWrapper)_onlmgr.GetGateway(dev.CommunicationSettings.Gateway);

          if (_gateway != null && _gateway.Driver != null)
          {
            addr = dev.CommunicationSettings.Address;

            IDeviceAddress deviceAddressInUse;

            // If a device was found in tracking mode
            // change the datas that are needed for connecting.
            if (TryToGetUpdatedAddress(dev, _gateway, out deviceAddressInUse, out bAbortConnection))
            {
              addr = deviceAddressInUse;
            }
          }
        }

        //
        // Check configuration
        //
        if (_gateway == null || addr == null || addr.Length == 0)
        {
          throw new InvalidOnlineConfigException(
            SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidGatewayConfig"));
        }

        // In tracking mode a device may not have been found - we should abort here.
        if (bAbortConnection)
        {
          // Returning from a online method without an valid connection isn't really trivial.
          // Therefor we tell the users about the reason by an exception.
          throw new DeviceNotConnectedException(Strings.DeviceNotConnected);
        }

        //
        // connect
        //
        _gateway.Connect();

        // open channel at gateway
        _channel = _gateway.Instance.OpenChannel(addr);
        // Set right after the channel opens, so failures in the identification check or the login
        // go through Disconnect.
        _bConnected = true;
        // Zero session id: CheckTargetIdent's request is sent before any session exists.
        _dwSessionId = 0;

        Debug.WriteLine(string.Format("Channel created: {0}", Environment.TickCount));

        CheckTargetIdent();

        // Login returns the session id from the login reply; zero means the device did not supply
        // one.
        if (Login() == 0)
          throw new OnlineManagerException(Strings.InvalidResultPackage);

        //
        // enable bad version check for download
        //
        if (_onlmgr is IOnlineManager2)
        {
          // Mark as downloaded initially to prevent the warning 
          // for devices we haven't downloaded to at all.
          _bApplicationDownloaded = true;

          ((IOnlineManager2)_onlmgr).BeforeApplicationDownload +=
            new BeforeApplicationDownloadEventHandler(OnBeforeApplicationDownload);
          ((IOnlineManager2)_onlmgr).AfterApplicationDownload +=
            new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
        }
        else
          _bApplicationDownloaded = false;

        if (AfterDeviceLogin != null)
          AfterDeviceLogin(this, new OnlineEventArgs(_guidDeviceObject));
      }
      catch (Exception)
      {
        // With a channel open, Disconnect() takes the owner-counted path, which BeforeDeviceLogout
        // handlers can still veto. Otherwise only the gateway is closed.
        if (_bConnected)
          Disconnect();
        else if (_gateway != null && _gateway.IsConnected)
          _gateway.Disconnect();

        _gateway = null;

        throw;
      }
    }

    /// <summary>
    /// Looks up the device's current address in tracking mode, by name or by IP address. Secure
    /// online mode, simulation mode and settings without ICommunicationSettings5 are skipped. It
    /// returns true only when an address was found and sets bAbortConnection when tracking ran but
    /// found nothing.
    /// </summary>
    private bool TryToGetUpdatedAddress(IDeviceObject device, IGateway gateway, out IDeviceAddress updatedAddress, out bool bAbortConnection)
    {
      updatedAddress = null;
      bAbortConnection = false;

      ICommunicationSettings5 commSettings = device.CommunicationSettings as ICommunicationSettings5;
      // Get the updated address for the current communication connection in tracking mode.
      if (commSettings != null &&
        !commSettings.SecureOnlineMode && device is IDeviceObject4 && !((IDeviceObject4)device).SimulationMode)
      {
        try
        {
          IDeviceAddressHandler2 handler = ComponentManager.Singleton.CreateInstance(new Guid("{E4609750-8D7E-4eff-A0C5-98572176C1AF}")) as IDeviceAddressHandler2;

          // Try to adress depending on settings.
          if (handler != null)
          {
            // Tracking on device name
            if (commSettings.TrackingMode == DeviceTrackingMode.TrackingOnDeviceName)
            {
              updatedAddress = handler.GetDeviceAddressForName(commSettings.Name, gateway);
              if (updatedAddress == null)
              {
                bAbortConnection = true;
              }
            }
            // Tracking on IP-address
            else if (commSettings.TrackingMode == DeviceTrackingMode.TrackingOnIPAddress &&
              commSettings.ScanInformation != null &&
              !String.IsNullOrWhiteSpace(commSettings.ScanInformation.IPAddressAndPort))
            {

              // Get the IPAddress and the port from string.
              string sIp = commSettings.ScanInformation.IPAddressAndPort;
              // Port used when the text has no colon. Only the first colon separates host and
              // port; ":1217" gives 1217, and an unparsable port becomes zero.
              UInt16 port = 11740;
              IPAddress ip = null;
              if (sIp.Contains(":"))
              {
                UInt16.TryParse(sIp.Substring(sIp.IndexOf(":") + 1), out port);
                sIp = sIp.Substring(0, sIp.IndexOf(":"));
              }
              // An unparsable IP address neither updates the address nor aborts, so the configured
              // address is used.
              if (IPAddress.TryParse(sIp, out ip))
              {
                updatedAddress = handler.GetDeviceAddressForIPAddress(ip, port, gateway);
                if (updatedAddress == null)
                {
                  bAbortConnection = true;
                }
              }
            }
          }
        }
        catch
        {
        }
      }
      return updatedAddress != null;
    }

    #region IGenericInterfaceExtensionProvider Members

    private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

    /// <summary>
    /// The owner list is emptied before the handlers run, so any connection after this starts with
    /// no owners.
    /// </summary>
    protected virtual void RaiseAfterDeviceLogout()
    {
      _owners.Clear();

      // Call registered events.
      if (AfterDeviceLogout != null)
      {
        AfterDeviceLogout(this, new OnlineEventArgs(_guidDeviceObject));
      }
    }

    /// <summary>
    /// Ticks of the last monitoring run; the first run waits one interval after construction.
    /// </summary>
    private long _nLastTimerElapsed = DateTime.Now.Ticks;

    /// <summary>
    /// Runs on each tick of the shared timer. It starts a read only when not already inside this
    /// handler, not disposed, connected and holding a session, and only when the monitoring
    /// interval has passed.
    /// </summary>
    private void TimerElapsed(object sender, EventArgs e)
    {
      // only one timer handler at a time
      if (_bInTimerElapsed == true
        || _bDisposed == true
        || _bConnected == false
        || _dwSessionId == 0)
      {
        return;
      }
      if (_nLastTimerElapsed > DateTime.Now.Ticks)
      {
        // A clock set back makes the stored value larger than now; resetting it to zero lets the
        // next check pass.
        _nLastTimerElapsed = 0;
      }
      DateTime dt = DateTime.Now;
      if (dt.Ticks - _nLastTimerElapsed < _nMonitoringTicks)
        return;

      try
      {
        // raise handler call
        _bInTimerElapsed = true;
        ReadMonitoringValues();
      }
      catch (Exception ex)
      {
        Debug.WriteLine(ex.ToString());
      }
      finally
      {
        _bInTimerElapsed = false;
        // Measured from the end of the previous run, so a slow read pushes the next one back.
        _nLastTimerElapsed = DateTime.Now.Ticks;
      }
    }

    /// <summary>
    /// Loads users and groups from the target settings that match the device's identification. Bad
    /// XML is reported through the message service, and the instance is returned unloaded. It needs
    /// device-object mode, because it reads DeviceObject.
    /// </summary>
    public IDeviceUserManagement CreateUserManagement()
    {
      // Get user management instance.
      IDeviceUserManagement retUserManagement = new DeviceUserManagement(this);
      // Get Deviceinfo from user management storage.
      ITargetSettings targetsetting = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(DeviceObject.DeviceIdentification);
      if (targetsetting != null)
      {
        try
        {
          string Instance = targetsetting.GetCDATAValue("device-user-management\\users-and-groups");
          if (!string.IsNullOrEmpty(Instance))
          {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(Instance);
            retUserManagement.Load(xmlDoc.DocumentElement);
          }
        }
        catch (Exception ex)
        {
          SystemInstances.Engine.MessageService.Error(string.Format(Strings.InvalidDeviceUserManagementEntry, ex.Message));
        }
      }
      // return user management.
      return retUserManagement;
    }

    /// <summary>
    /// Same pattern as CreateUserManagement, for the rights section.
    /// </summary>
    public IDeviceRightsManagement CreateRightsManagement()
    {
      // Get rights management instance.
      IDeviceRightsManagement retRightsManagement = new DeviceRightsManagement(this);
      // Get Deviceinfo from user management storage.
      ITargetSettings targetsetting = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(DeviceObject.DeviceIdentification);
      if (targetsetting != null)
      {
        try
        {
          string Instance = targetsetting.GetCDATAValue("device-user-management\\rights");
          if (!string.IsNullOrEmpty(Instance))
          {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(Instance);
            retRightsManagement.Load(xmlDoc.DocumentElement);
          }
        }
        catch (Exception ex)
        {
          SystemInstances.Engine.MessageService.Error(string.Format(Strings.InvalidDeviceRightsManagementEntry, ex.Message));
        }
      }
      // return rights management.
      return retRightsManagement;
    }

    public IDeviceTraceManager CreateTraceManager(ITraceObjectFactory traceObjectFactory)
    {
      if (traceObjectFactory == null)
      {
        throw new ArgumentNullException("traceObjectFactory");
      }
      return new DeviceTraceManager(this, traceObjectFactory);
    }

    /// <summary>
    /// The three generic event methods forward to the provider created in Init and throw
    /// NotImplementedException when it could not be created.
    /// </summary>
    public void RaiseEvent(string stEvent, XmlDocument eventData)
    {
      if (_baseGenericInterfaceExtensionProvider != null)
      {
        _baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
      }
      else
      {
        throw new NotImplementedException();
      }
    }

    public void AttachToEvent(string stEvent, GenericEventDelegate callback)
    {
      if (_baseGenericInterfaceExtensionProvider != null)
      {
        _baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
      }
      else
      {
        throw new NotImplementedException();
      }
    }

    public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
    {
      if (_baseGenericInterfaceExtensionProvider != null)
      {
        _baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
      }
      else
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Lists exactly the two function names that CallFunction handles.
    /// </summary>
    public bool IsFunctionAvailable(string stFunction)
    {
      if (stFunction == null)
      {
        throw new ArgumentNullException("stFunction");
      }
      switch (stFunction)
      {
        case "GetLoggedOnUsername":
          return true;
        case "ResetLoggedOnUser":
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns a document with one Output element; unknown function names get it empty.
    /// </summary>
    public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
    {
      if (stFunction == null)
      {
        throw new ArgumentNullException("stFunction");
      }
      if (functionData == null)
      {
        throw new ArgumentNullException("functionData");
      }
      XmlDocument retXmlDoc = new XmlDocument();
      retXmlDoc.AppendChild(retXmlDoc.CreateElement("Output"));
      switch (stFunction)
      {
        case "GetLoggedOnUsername":
          // Put out the username the device object is logged on.
          retXmlDoc.DocumentElement.InnerText = LoggedOnUsername;
          break;
        // Clears both the current and the last valid credentials, so the next prompt starts empty.
        // The session itself stays open.
        case "ResetLoggedOnUser":
          _stUsername = "";
          _stPassword = "";
          _stUsernameLastValid = "";
          _stPasswordLastValid = "";
          retXmlDoc.DocumentElement.InnerText = "";
          break;

      }
      return retXmlDoc;
    }

    #endregion

    public string LoggedOnUsername
    {
      get
      {
        return _stUsername;
      }
    }

    public string LoggedOnPassword
    {
      get
      {
        // The password is returned only if the caller passes the key flag check.
        CodeAccessSecurity.AssertCallerHasKeyFlag("LoggedOnPassword");
        return _stPassword;
      }
    }

    /// <summary>
    /// Reads names with their states through command 37. If the device answers 0xff7f, it falls
    /// back to ReadApplicationList and reports each state as the cast value of -1.
    /// </summary>
    public void ReadApplicationList(out string[] names, out ApplicationState[] states)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // buffer for result of function
      LList<string> lstNames = new LList<string>();
      LList<ApplicationState> lstStates = new LList<ApplicationState>();

      // loop to read applications
      // build service
      ITaggedServiceWriter service = CreateService(
        2L /*device application*/, 37 /*read loaded applications*/);
      IDataNodeWriter data = service.AddDataTag(1, ContentAlignment.Align40);
      data.Write((uint)0);
      data.Write((uint)int.MaxValue);

      // read data file
      IServiceReader replyService = ExecuteService(service);
      foreach (IServiceTagReader reader in replyService)
      {
        // 129 result
        if (reader.TagId == 129)
        {
          // read return value of function and error code
          foreach (IServiceTagReader readResult in reader)
          {
            // 4 application state and name
            if (readResult.TagId == 4)
            {
              // read application name
              ApplicationState appState = (ApplicationState)readResult.ReadByte();
              string stAppName = readResult.ReadString(Encoding.ASCII);
              lstNames.Add(stAppName);
              lstStates.Add(appState);
            }
            else
            {
              //skip tag
              readResult.ReadBytes();
            }
          }
        }
        else if (reader.TagId == 0xff7f)
        {
          names = ReadApplicationList();
          // Even if its deprecated we cannot return -1 in AppState because it is 
          // defined unsigned - we consider it nonsense anyway...
          if (names != null)
          {
            states = new ApplicationState[names.Length];
            for (int i = 0; i < states.Length; i++)
            {
              // The unchecked cast lets -1 convert to the state type used as "unknown".
              states[i] = unchecked((ApplicationState)(-1));
            }
          }
          else
          {
            states = null;
          }
          return;
        }
      }
      // create returning array
      names = lstNames.ToArray();
      states = lstStates.ToArray();
    }

    /// <summary>
    /// Any error code tag, or service error tag 0xff7f, is passed to ThrowResultException, and the
    /// first one ends the loop.
    /// </summary>
    public void LoadBootApplication(string stAppName)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // buffer for service request
      ITaggedServiceWriter service = CreateService(
        2L /*device application*/, 38 /*load boot application*/);

      // add params to complex tag of service
      IComplexNodeWriter complex = service.AddComplexTag(129);
      IDataNodeWriter data = complex.AddDataTag(16, ContentAlignment.Align40);
      data.Write(stAppName, Encoding.ASCII);
      data.AlignWithFillByte(0x00);

      // execute service request
      IServiceReader replyService = ExecuteService(service);
      foreach (IServiceTagReader reader in replyService)
      {
        if (reader.TagId == 1) // error code
        {
          ERROR err = (ERROR)reader.ReadUShort();
          OnlineUtility.ThrowResultException(err);
          return;
        }
        else if (reader.TagId == 0xff7f) // service error
        {
          ERROR err = (ERROR)reader.ReadUShort();
          OnlineUtility.ThrowResultException(err);
          return;
        }
      }
    }

    /// <summary>
    /// Only a service error tag 0xff7f is checked; other reply tags are ignored.
    /// </summary>
    public void RegisterBootApplication(string stAppName)
    {
      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // buffer for service request
      ITaggedServiceWriter service = CreateService(
        2L /*device application*/, 39 /*register boot application*/);

      // add params to complex tag of service
      IComplexNodeWriter complex = service.AddComplexTag(129);
      IDataNodeWriter data = complex.AddDataTag(16, ContentAlignment.Align40);
      data.Write(stAppName, Encoding.ASCII);
      data.AlignWithFillByte(0x00);

      // execute service request
      IServiceReader replyService = ExecuteService(service);
      foreach (IServiceTagReader reader in replyService)
      {
        if (reader.TagId == 0xff7f) // service error
        {
          ERROR err = (ERROR)reader.ReadUShort();
          OnlineUtility.ThrowResultException(err);
          return;
        }
      }
    }

    /// <summary>
    /// Same request as ReadApplicationList, plus tag 6 with flag 1 asking for details for every
    /// application. Names come from tag 3 and details from tag 135; the two arrays are filled
    /// separately, so their lengths match only if the device sends both for each application.
    /// </summary>
    public void ReadApplicationList2(int nStartIndex, int nMaxCount, out string[] appNames, out IOnlineApplicationInfo[] appInfos)
    {
      appNames = null;
      appInfos = null;

      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // buffer for result of function
      LList<string> lstNames = new LList<string>();
      LList<IOnlineApplicationInfo> lstInfos = new LList<IOnlineApplicationInfo>();


      // build service
      ITaggedServiceWriter service = CreateService(
          2L /*device application*/, 24 /*read application list*/);

      IDataNodeWriter data = service.AddDataTag(1, ContentAlignment.Align40);
      data.Write((uint)nStartIndex);
      data.Write((uint)nMaxCount);


      // add flags specifying desired additional information like appInfos 
      data = service.AddDataTag(6, ContentAlignment.Align40);
      data.Write((uint)(0X1)); // 0x1: app info is requested for every application
      // execute service request
      IServiceReader replyService = ExecuteService(service);

      // read data file
      foreach (IServiceTagReader reader in replyService)
      {
        // 129 result
        if (reader.TagId == 129)
        {

          // read return value of function and error code
          foreach (IServiceTagReader readResult in reader)
          {

            if (readResult.TagId == 2)
            {
              readResult.ReadUInt();//instance (not needed here)
            }
            else if (readResult.TagId == 3)
            {
              // 3 string
              // read application name
              string stAppName = readResult.ReadString(Encoding.ASCII);
              lstNames.Add(stAppName);
            }
            else if (readResult.TagId == 135)
            {
              OnlineApplicationInfo appinfo = new OnlineApplicationInfo();

              foreach (IServiceTagReader itemreader in readResult)
              {
                switch (itemreader.TagId)
                {
                  case 1: // title
                    appinfo.ProjectName = itemreader.ReadString(Encoding.ASCII);
                    break;
                  case 2: // version
                    appinfo.Version = itemreader.ReadString(Encoding.ASCII);
                    break;
                  case 3: // date and time
                    // The device sends Unix time in seconds, converted to local time; 3600 means
                    // one hour after the epoch.
                    DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(itemreader.ReadUInt());
                    DateTime dt = date.ToLocalTime();
                    appinfo.LastModification = dt;
                    break;
                  case 4: // author
                    appinfo.Author = itemreader.ReadString(Encoding.ASCII);
                    break;
                  case 5: // comment
                    appinfo.Description = itemreader.ReadString(Encoding.ASCII);
                    break;
                  case 6: // device
                    appinfo.Profile = itemreader.ReadString(Encoding.ASCII);
                    break;
                  case 0xff7f:
                    //unsupported features are skipped anyway
                    itemreader.ReadUShort();
                    break;
                }
              }

              lstInfos.Add(appinfo);
            }
            else
            {
              //skip tag
              readResult.ReadBytes();
            }


          }
        }
      }//while
      // create returning array
      appNames = lstNames.ToArray();
      appInfos = lstInfos.ToArray();
    }

    public void ReadApplicationList2(out string[] appNames, out IOnlineApplicationInfo[] appInfos)
    {
      ReadApplicationList2(0, int.MaxValue, out appNames, out appInfos);
    }

    /// <summary>
    /// Drops the error text; a failure shows up only as an empty array.
    /// </summary>
    public byte[] CreateReadMonitoringService(IVarRef varRef, int id)
    {
      if (varRef == null)
        throw new ArgumentNullException("varRef");

      string stError;
      byte[] service = CreateReadMonitoringService2(varRef.AddressInfo, id, out stError);
      return service;
    }

    public System.Collections.Generic.IList<byte> CreateMonitoring2ReadByteCode(IVarRef varRef, out uint uiByteSize)
    {
      if (varRef == null)
        throw new ArgumentNullException("varRef");

      string stErrorMsg;
      IList<byte> byteCode = CreateMonitoring2ReadByteCode2(varRef.AddressInfo, out uiByteSize, out stErrorMsg);
      return byteCode;
    }

    public long MonitoringIntervalTicks
    {
      get
      {
        return _nMonitoringTicks;
      }
    }

    /// <summary>
    /// Builds a service only to get the complex tag 129 with the address instructions, then
    /// serializes just that tag into a buffer of its exact size. An open channel is required,
    /// because CreateService throws otherwise.
    /// </summary>
    public byte[] CreateReadMonitoringService2(IAddressInfo ai, int id, out string stErrorMsg)
    {
      if (ai == null)
        throw new ArgumentNullException("ai");

      // create service node

      ITaggedServiceWriter service = CreateService(0L /*general*/, 0 /*execute*/);
      IComplexNodeWriter instr = service.AddComplexTag(129);

      {
        IAddressInfoWriter writer = AddressInfoWriterCollection.GetAddressInfoWriter(ai);

        if (writer == null)
        {
          stErrorMsg = string.Format("Unknown type of addressInfo '{0}'", ai.GetType().FullName);

          // An address type without a registered writer gives an empty array plus a message.
          return new byte[0];
        }

        if (!writer.WriteAddressInfo(instr, true, ai, id, null, null, out stErrorMsg))
        {
          return new byte[0];
        }
      }

      byte[] buffer = new byte[instr.Size];
      using (ChunkedMemoryStream stream = new ChunkedMemoryStream(buffer, true))
      using (BinaryWriter writer = new BinaryWriter(stream))
      {
        instr.WriteTo(writer);
        writer.Flush();
      }

      // Cleared only on success; the failure paths above keep the writer's message.
      stErrorMsg = "";

      return buffer;
    }

    public System.Collections.Generic.IList<byte> CreateMonitoring2ReadByteCode2(IAddressInfo ai, out uint uiByteSize, out string stErrorMsg)
    {
      return MonH.CreateMonitoring2ReadByteCode(this, ai, out uiByteSize, out stErrorMsg);
    }

    private bool _bSuspendStatusAndMonitoring;
    private bool _bInDisconnect;

    /// <summary>
    /// Setting true is allowed only from one known helper type, checked through the stack. Setting
    /// false is always allowed, and SharedConnect and Disconnect also reset the flag.
    /// </summary>
    public bool AreStatusAndMonitoringUpdatesSuspended
    {
      get
      {
        return _bSuspendStatusAndMonitoring;
      }
      set
      {
        // First a caller test.
        if (value)
        {
          // The trace is taken inside this setter, so frame 1 is the method that assigned the
          // property.
          if (IsKosherCaller(new StackTrace()))
          {
            _bSuspendStatusAndMonitoring = true;
          }
          else
          {
            throw new InvalidOperationException("Call is violating code access rules.");
          }
        }
        else
        {
          _bSuspendStatusAndMonitoring = false;
        }
      }
    }

    /// <summary>
    /// Accepts the caller only if its declaring type is named OnlineCommandHelper and its
    /// assembly-qualified name starts with the expected type and assembly.
    /// </summary>
    private bool IsKosherCaller(StackTrace trace)
    {
      if (trace.FrameCount > 1)
      {
        System.Reflection.MethodBase mb = trace.GetFrame(1).GetMethod();
        if (mb != null && mb.DeclaringType != null && mb.DeclaringType.AssemblyQualifiedName != null)
        {
          return mb.DeclaringType.Name == "OnlineCommandHelper" &&
            mb.DeclaringType.AssemblyQualifiedName.StartsWith(
              "PELTELOR.ElreVia.OnlineCommands.OnlineCommandHelper, OnlineCommands.plugin");
        }
      }
      return false;
    }

    #region ProvideDeviceCredentialsArgs
    /// <summary>
    /// Passed to credential handlers when the device rejects the user. Handlers fill Credentials or
    /// call Cancel, and OnExecuteService reads both afterwards.
    /// </summary>
    public class ProvideDeviceCredentialsArgs
      : IProvideDeviceCredentialsArgs,
      IOnlineManagerProvideCredentialsArgs,
      IProvideCredentialsArgs
    {
      public ProvideDeviceCredentialsArgs(
        IDeviceAddress address,
        Guid deviceObjectGuid,
        int deviceObjectProjectHandle)
      {
        _address = address;
        _objectGuid = deviceObjectGuid;
        _projectHandle = deviceObjectProjectHandle;
      }

      private IDeviceAddress _address;
      private Guid _objectGuid;
      private int _projectHandle;
      private CredentialSourceKind _permittedSourceKinds = CredentialSourceKind.All;
      private Credentials _credentials;
      private Exception _ex;

      public IDeviceAddress Address
      {
        get { return _address; }
      }

      public Guid DeviceObjectGuid
      {
        get { return _objectGuid; }
      }

      public int DeviceObjectProjectHandle
      {
        get { return _projectHandle; }
      }

      /// <summary>
      /// The stored exception ends the request in OnExecuteService; null is rejected so a cancel
      /// always carries a reason.
      /// </summary>
      public void Cancel(Exception ex)
      {
        if (ex == null)
          throw new ArgumentNullException("ex");

        _ex = ex;
      }

      public Credentials Credentials
      {
        get { return _credentials; }
        set { _credentials = value; }
      }

      public CredentialsType SupportedCredentialTypes
      {
        get { return CredentialsType.UserPassword; }
      }

      internal Exception Exception
      {
        get { return _ex; }
        set { _ex = value; }
      }

      public CredentialSourceKind PermittedSourceKinds
      {
        get { return _permittedSourceKinds; }
        set { _permittedSourceKinds = value; }
      }

      public bool ContextQueried { get; set; }
    }
    #endregion

    #region Misc defines
    /// <summary>
    /// Range accepted by ExecuteServiceSyncronously: 5 to 60 seconds.
    /// </summary>
    static TimeSpan MAX_SYNC_SERVICE_TIMEOUT = new TimeSpan(0, 0, 0, 60, 0);
    static TimeSpan MIN_SYNC_SERVICE_TIMEOUT = new TimeSpan(0, 0, 0, 5, 0);
    #endregion
    /// <summary>
    /// State shared by the waiting caller, the worker thread and the completion callback. A null
    /// Signal means the caller has stopped waiting, so results must be discarded.
    /// </summary>
    private class ServiceObject
    {

      private IServiceReader _reader;
      private ManualResetEvent _signal;
      private IServiceWriter _writer;
      private System.Exception _ex;

      private Guid _id = Guid.Empty;

      public ServiceObject(Guid id, ManualResetEvent manualResetEvent, IServiceWriter serviceWriter)
      {
        _id = id;
        _signal = manualResetEvent;
        _writer = serviceWriter;
      }

      internal IServiceReader Reader
      {
        get { return _reader; }
        set { _reader = value; }
      }

      internal ManualResetEvent Signal
      {
        get { return _signal; }
        set { _signal = value; }
      }

      internal IServiceWriter Writer
      {
        get { return _writer; }
      }

      internal Guid ID
      {
        get { return _id; }
      }

      internal System.Exception ServiceException
      {
        get { return _ex; }
        set { _ex = value; }
      }
    }

    /// <summary>
    /// Called in main thread to send a service to the device as an
    /// syncronous operation. Parameter timeout could be set between 5-60 seconds.
    /// </summary>
    /// <param name="serviceWriter"></param>
    /// <param name="timeout"> Must be between 5-60 seconds</param>
    /// <returns>IServiceReader is returned by the device</returns>
    public IServiceReader ExecuteServiceSyncronously(IServiceWriter serviceWriter, TimeSpan timeout)
    {

      // Out-of-range timeouts are rejected before any state is changed.
      if (timeout < MIN_SYNC_SERVICE_TIMEOUT ||
        timeout > MAX_SYNC_SERVICE_TIMEOUT)
      {
        throw new System.ArgumentException(Strings.ErrorInvalidParameter, "timeout");
      }

      // We need to associate the service with its execution (status) object.
      Guid id = Guid.NewGuid();

      ServiceObject serviceObject = null;

      if (_bDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }

      // Needs a live IChannel4 channel outside a disconnect, because the worker waits through it.
      if (_bInDisconnect || _channel == null || !_channel.IsConnected || !(_channel is IChannel4))
      {
        throw new OnlineManagerException(Strings.ErrorSyncServiceFailedChannelNotConnected);
      }

      if (_guidServiceInProgress != Guid.Empty)
      {
        throw new OnlineManagerException(Strings.ErrorSyncServiceFailedChannelIsBusy);
      }
      // Marks the channel busy, so ExecuteService and BeginExecuteService refuse requests until
      // the finally block clears it.
      _guidServiceInProgress = id;

      // We will send the service out using BeginSendRequestWithoutActiveWait
      // in a new thread. Instantiate the state object to be passed to it.
      serviceObject = new ServiceObject(id, new ManualResetEvent(false), serviceWriter);

      try
      {
        // Kick off the send service from a worker threads.
        ThreadPool.QueueUserWorkItem(new WaitCallback(this.SendServiceFromWorkerThread), serviceObject);
        // Block current thread until reply ready or timout elapsed.
        WaitHandle.WaitAll(new WaitHandle[] { serviceObject.Signal }, timeout);

        // Because we need to consider this important transaction an ATOMIC
        // operation against the worker thread, we LOCK.

        bool lockTaken = false;
        try
        {
          // Under the lock the Signal is dropped, so a worker or callback that finishes later
          // cannot record or signal anything.
          Monitor.Enter(_lockSyncState, ref lockTaken);

          // After a timeout the worker thread must no longer touch the service object.
          serviceObject.Signal = null;
        }
        finally
        {
          if (lockTaken)
          {
            Monitor.Exit(_lockSyncState);
          }
        }

        // Check for exception in the service thread... 
        if (serviceObject.ServiceException != null)
        {
          // If we have a serious connection error like GW (or device logout enforced by vendor program) then
          // we need to tell the world about this.
          try
          {
            // Lost gateway or device connections force a disconnect before the exception is
            // rethrown; errors from that disconnect are ignored.
            if (serviceObject.ServiceException is GWNotConnectedException || 
              serviceObject.ServiceException is DeviceNotConnectedException)
            {
              // notify OnlineMgr
              Disconnect(true,string.Empty);
            }
          }
          catch { }
          throw serviceObject.ServiceException;
        }
      }
      finally
      {
        // Cleared in every case, so the next synchronous or regular service can start.
        _guidServiceInProgress = Guid.Empty;
      }
      return serviceObject.Reader;
    }

    /// <summary>
    /// Runs on a pool thread. It sends the service and reports the reply or failure back through
    /// the ServiceObject, but only while the caller is still waiting.
    /// </summary>
    private void SendServiceFromWorkerThread(object state)
    {

      ServiceObject serviceObject = state as ServiceObject;

      Debug.Assert(serviceObject != null, "Unexpected state object! Object is null or not a ServiceObject!");
      if (serviceObject == null)
        return;

      if (_channel == null || !_channel.IsConnected)
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_lockSyncState, ref lockTaken);

          // A null Signal means the caller already timed out, so nothing is recorded.
          if (serviceObject.Signal != null)
          {
            serviceObject.ServiceException = new OnlineManagerException(Strings.ErrorSyncServiceFailedChannelNotConnected);
            serviceObject.Signal.Set();
          }
        }
        finally
        {
          if (lockTaken)
          {
            Monitor.Exit(_lockSyncState);
          }
        }
        return;
      }
     
      IAsyncResult result = null;

      try
      {
        // BeginExecuteThreadedService is called directly because BeginExecuteService would refuse
        // while this service holds _guidServiceInProgress. With a frame form present, the worker
        // thread takes the IChannel3 path; without one, it takes the OnExecuteService path.
        result = BeginExecuteThreadedService(
          serviceObject.Writer,
          new AsyncCallback(CallbackFromWorkerThreadService),
          serviceObject,
          // the request is performed in this worker thread and waited for using IChannel4
          Thread.CurrentThread.ManagedThreadId);

        // A synchronous completion gets its callback here.
        if (result.CompletedSynchronously)
        {
          CallbackFromWorkerThreadService(result);
        }
      }
      catch (System.Exception e)
      {
        // Failures while sending are handed to the caller under the same lock, unless the caller
        // has already given up.
        bool lockTaken = false;
        try
        {
          Monitor.Enter(_lockSyncState, ref lockTaken);

          if (serviceObject.Signal != null)
          {
            serviceObject.ServiceException = e;
            serviceObject.Signal.Set();
          }
        }
        finally
        {
          if (lockTaken)
          {
            Monitor.Exit(_lockSyncState);
          }
        }
        return;
      }
    }

    /// <summary>
    /// Completion for synchronous services. It copies the exception or the rewound reply into the
    /// ServiceObject and signals the waiting caller, all under the lock.
    /// </summary>
    private void CallbackFromWorkerThreadService(IAsyncResult asyncResult)
    {

      ExecuteServiceAsyncResult result = asyncResult as ExecuteServiceAsyncResult;

      ServiceObject serviceObject = asyncResult.AsyncState as ServiceObject;
      Debug.Assert(serviceObject != null, "Unexpected state object! Object is null or not a ServiceObject!");
      if (serviceObject == null)
        return;

      // Because we need to consider this important transaction an ATOMIC
      // operation against the worker thread, we LOCK.
      bool lockTaken = false;
      try
      {
        Monitor.Enter(_lockSyncState, ref lockTaken);
        {
          // If the manresetevent handle has already been marked.
          if (serviceObject.Signal == null) 
            return; 

          if (result.Exception != null)
          { 
            serviceObject.ServiceException = result.Exception;
          }
          else if (result.ReplyStream == null)
          {
            serviceObject.ServiceException = new OnlineManagerException(Strings.InvalidResultPackage);
          }
          else
          {
            // Rewound because OnExecuteService may have scanned the reply before this callback
            // ran.
            result.ReplyStream.Position = 0;
            ((ServiceObject)asyncResult.AsyncState).Reader = new ServiceReader(result.ReplyStream, result.ByteOrder);
          }

          // Signal that data blocks are in our hands.
          serviceObject.Signal.Set();
        }
      }
      finally
      {
        if (lockTaken)
        {
          Monitor.Exit(_lockSyncState);
        }
      }
    }

    /// <summary>
    /// Looks the device object up in the primary project and throws ArgumentException when the id
    /// is unknown or belongs to an object that is not a device.
    /// </summary>
    internal static IDeviceObject GetDeviceObjectFromGuid(Guid guidDeviceObject)
    {
      int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
      IMetaObject moDevice = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidDeviceObject);

      if (moDevice == null)
        throw new ArgumentException("Not a valid object id", "DeviceId");

      IDeviceObject objectDevice = moDevice.Object as IDeviceObject;
      if (objectDevice == null)
      {
        throw new ArgumentException(
          string.Format("DeviceId must be a valid id for an IDeviceObject (instead of a {0})!",
          moDevice.Object.GetType().FullName));
      }

      return objectDevice;
    }

    /// <summary>
    /// Instances only serve as the AsyncState marker of DeviceLogin's request.
    /// </summary>
    private class DeviceLoginState
    {
      // Empty state to identify our internal login service (needed by the logic in OnExecuteService).
    }

  }
}
