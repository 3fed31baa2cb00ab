/*
 * Drives IO-Link parameter services for one port of a connector's module over an online connection
 * to the host device, sending one request at a time. Work queues the services, opens a progress
 * display and sends the head of the queue. Each answer reaches myParameterCallback, which finishes
 * or retries that head, reports the result and calls work again, so the queue drains through this
 * chain until it is empty and the connection closes. In block mode a system-command write goes
 * before and after the batch, and results inside that bracket are held back until the closing
 * command succeeds.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceEditorIOLink.Messages;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.DeviceEditorIOLink.Services
{
	
	/// <summary>
	/// <para>IOLinkServiceHandler</para>
	/// </summary>
	public class IOLinkServiceHandler
	{
        /// <summary>
        /// Holds a callback together with the result code and value bytes it was to receive, so
        /// block-mode results can be delivered after the closing system command completes.
        /// </summary>
        class BlockResult
        {
            public IIOLinkServiceCallback callback;
            public byte res;
            public byte[] values;

            public BlockResult(IIOLinkServiceCallback callback, byte res, byte[] values)
            {
                this.callback = callback;
                this.res = res;
                this.values = values;
            }
        }

        /// <summary>
        /// Service group passed to CreateService for every request; the service's own
        /// IOLinkServices value selects the service inside that group.
        /// </summary>
        public const int IOLinkServiceGroup = 22;
		/// <summary>
		/// Number of Busy answers tolerated for one request; the fourth Busy answer in a row aborts
		/// the whole queue.
		/// </summary>
		private const int MAX_RETRIES = 3;
		/// <summary>
		/// Pending requests. The head is the request in flight and is dequeued only once its answer
		/// shows it is finished, so a Busy answer resends the same request.
		/// </summary>
		private Queue<IIOLinkService> services = new Queue<IIOLinkService>();
        /// <summary>
        /// Results deferred while blockMode is Running; endBlockCallback replays them in order.
        /// </summary>
        private List<BlockResult> blockResults = new List<BlockResult>();
        private BlockParameterState blockMode = BlockParameterState.NoBlock;
		private IOnlineDevice device;
		private IConnectorEditorFrame connectorEditorFrame;
		private int connectorId;
		private byte port;
		private ParameterErrorHandler parameterError;
		private IProgressCallback progress;
		private int progressCount;
		private int progressTotal;
		/// <summary>
		/// Busy answers in a row for the current head; each Work call and each finished request
		/// resets it to zero.
		/// </summary>
		private int retries;
	
		
		/// <param name="connectorEditorFrame">connetor editor frame.</param>
		/// <param name="connectorId">connector id.</param>
		/// <param name="port">port.</param>
		/// <param name="parameterError">parameter error.</param>
		public IOLinkServiceHandler(IConnectorEditorFrame connectorEditorFrame, int connectorId, int port, ParameterErrorHandler parameterError)
		{
			this.connectorEditorFrame = connectorEditorFrame;
			this.connectorId = connectorId;
			// Narrowed to a byte; in the default unchecked context only the low 8 bits are kept.
			this.port = (byte)port;
			this.parameterError = parameterError;
		}

        /// <summary>
        /// is done when there are no services any more
        /// </summary>
        public bool Done
        {
            get
            {
                // Also true after a failure, because every abort path clears the queue.
                return services.Count == 0;
            }
        }


        /// <summary>
        /// Creates a new online device
        /// </summary>
		private void Connect()
		{
			// Connect reports failure by clearing the queue. The empty-queue check in work then
			// ends progress and returns false instead of sending.
			IConnector3 conn = (IConnector3)connectorEditorFrame.GetConnector(connectorId, false);
            if (conn == null)
            {
                IOLinkMessage.PostMessage(Severity.Error, Strings.CannotOpenConnector);
                services.Clear();
                return;
            }
            Guid guid = conn.GetHost().MetaObject.ObjectGuid;
			if (guid == Guid.Empty)
			{
				services.Clear();
				return;
			}
            // The online device addresses the host device that owns the connector, not the
            // connector itself.
            device = SystemInstances.OnlineMgr.CreateOnlineDevice(guid);
			try
			{
				device.Connect();
			}
			catch (Exception e)
			{
                IOLinkMessage.PostMessage(Severity.Error, Strings.ConnectionError + e.Message);
                services.Clear();
                return;
            }
		}

        /// <summary>
        /// works on the next service
        /// </summary>
        public bool Work(List<IIOLinkService> servicelist, bool blockParameter)
        {
            // An empty list queues nothing and touches neither progress nor the connection.
            if (servicelist.Count == 0)
            {
                return false;
            }
            if (blockParameter)
            {
                // The first service's kind decides whether a block upload or a block download is
                // opened. The opening command goes in front of the whole list. Any kind other than
                // a read or write command rejects the batch before anything is queued.
                IOLinkServices serviceType = servicelist[0].Service;
                switch (serviceType)
                {
                    case IOLinkServices.ReadCommand:
                        services.Enqueue(new WriteParameterService((int)ImportantIndexes.SystemCommand, 0, null, startBlockCallback, new byte[] { (byte)SystemCommands.ParamUploadStart }));
                        blockMode = BlockParameterState.StartUpload;
                        break;
                    case IOLinkServices.WriteCommand:
                        services.Enqueue(new WriteParameterService((int)ImportantIndexes.SystemCommand, 0, null, startBlockCallback, new byte[] { (byte)SystemCommands.ParamDownloadStart }));
                        blockMode = BlockParameterState.StartDownload;
                        break;
                    default:
                        return false;
                }
            }
            foreach (var service in servicelist)
            {
                services.Enqueue(service);
            }
            // The progress total is taken after enqueueing, so it counts the opening block
            // command.
            retries = 0;
            StartProgress();
            return work();
        }

        public bool Work(IIOLinkService service)
        {
            services.Enqueue(service);
            retries = 0;
            StartProgress();
            return work();
        }

        /// <summary>
        /// works on the current service.
        /// </summary>
        private bool work()
        {
            // if no device, create it.
            if (device == null || !device.IsConnected)
            {
                Connect();
            }

            // Reached after the last answer or after any abort has cleared the queue; block state
            // and deferred results are reset here so the next Work starts clean.
            if (services.Count == 0)
            {
                EndProgress();
                // all has been processed. Disconnect.
                blockMode = BlockParameterState.NoBlock;
                blockResults.Clear();
                if (device != null)
                {
                    device.Disconnect();
                }
                return false;
            }

            // Peek, not Dequeue: the request stays at the head until myParameterCallback
            // classifies its answer.
            IIOLinkService service = services.Peek();
            ITaggedServiceWriter serviceWriter = device.CreateService(IOLinkServiceGroup, (int)service.Service);
            // Request layout in data tag 0: module type as 4 bytes, module instance as 4 bytes,
            // the port byte, a zero byte, then the service's own payload, padded by the alignment
            // call. For the first module of its type on port 2, the header carries instance 0 and
            // port 2.
            IDataNodeWriter dnw = serviceWriter.AddDataTag(0, ContentAlignment.Align40);
            IConnector5 conn = connectorEditorFrame.GetConnector(connectorId, false) as IConnector5;
            // The module position is looked up again for every send; see GetModuleInstance.
            uint moduleInstance = GetModuleInstance(conn.GetHost());
            dnw.Write(System.Convert.ToUInt32(conn.ModuleType));
            dnw.Write(System.Convert.ToUInt32(moduleInstance));
            dnw.Write(System.Convert.ToByte(port));
            dnw.Write((byte)0);
            service.GetService(dnw);
            dnw.AlignWithFillByte(0);

            // AsyncState carries the service, so the callback knows which request was answered.
            IAsyncResult result = device.BeginExecuteService(serviceWriter, myParameterCallback, service);
            // The online device calls back only when the service completes asynchronously; a
            // synchronous completion is handled here.
            if (result.CompletedSynchronously)
                myParameterCallback(result);
            return true;
        }

        /// <summary>
        /// parameter callback.
        /// </summary>
        /// <param name="result">result.</param>
        private void myParameterCallback(IAsyncResult result)
        {
            // A dropped connection abandons all pending and deferred work without calling any
            // service callback.
            if (!device.IsConnected)
            {
                services.Clear();
                blockMode = BlockParameterState.NoBlock;
                blockResults.Clear();
                EndProgress();
                return;
            }
            IServiceReader reader = device.EndExecuteService(result);
            IIOLinkService service = (IIOLinkService)result.AsyncState;
            byte res = 0;
            byte[] values = null;
            try
            {
                // Answer layout in data tag 0: a result code byte, a length byte, then that many
                // value bytes. With length 0, values stays null.
                foreach (IServiceTagReader t in reader)
                {
                    if (t.IsDataTag && t.TagId == 0)
                    {
                        res = t.ReadByte();
                        byte l = t.ReadByte();
                        if (l > 0)
                        {
                            values = t.ReadBytes(l);
                        }
                    }
                }
            }
            catch (Exception e)
            {
				// After the queue is cleared, the call to work finds it empty and disconnects.
				services.Clear();
				EndProgress();
                IOLinkMessage.PostMessage(Severity.Error, e.Message);
                work();
                return;
            }
            switch ((ServiceResult)res)
            {
                // The request is dropped and counted, but its callback is never called; processing
                // continues with the next request.
                case ServiceResult.InvalidRequest:
                    services.Dequeue();
                    UpdateProgress();
					IOLinkMessage.PostMessage(Severity.Error, Strings.ParameterInvalidRequest);
                    break;
                case ServiceResult.Busy:
					// With MAX_RETRIES at 3, each of the first three Busy answers waits 327 ms and
					// the same head is resent. The fourth Busy answer clears the queue.
					if (++retries > MAX_RETRIES)
					{
						services.Clear();
						EndProgress();
						IOLinkMessage.PostMessage(Severity.Error, string.Format(Strings.ParameterProgressTooManyRetries, MAX_RETRIES));
						break;
                    }
                    else
                    {
						BusyProgress();
						// Blocks the calling thread before work resends the unchanged head.
						System.Threading.Thread.Sleep(327);
					}
                    break;
                // Not-active and PLC-not-running answers abort the whole queue without calling any
                // callback.
                case ServiceResult.NotActive:
					services.Clear();
					EndProgress();
					IOLinkMessage.PostMessage(Severity.Error, Strings.ParameterProgressNotActive);
                    break;
                case ServiceResult.PLCNotRunning:
					services.Clear();
					EndProgress();
					IOLinkMessage.PostMessage(Severity.Error, Strings.ParameterPLCNotRunning);
                    break;
                // Any other code, success codes included, finishes the request and passes the raw
                // code to its callback.
                default:
					retries = 0;
                    services.Dequeue();
					UpdateProgress();

                    // Inside a running block, results are deferred while something is still
                    // queued. The last queued item is the closing command, so its result goes out
                    // at once and runs endBlockCallback. For two reads: the opening command
                    // answers, startBlockCallback queues the closing command and sets Running,
                    // both read results are deferred, and the closing command's answer replays
                    // them.
                    if (blockMode == BlockParameterState.Running && services.Count > 0)
                    {
                        blockResults.Add(new BlockResult(service.Callback, res, values));
                    }
                    else
                    {
                        service.Callback(res, values);
                    }
                    break;
            }
            // Each answer starts the next send this way, or the final disconnect once the queue is
            // empty.
            work();
        }

        /// <summary>
        /// start block callback.
        /// </summary>
        /// <param name="result">result.</param>
        /// <param name="sender">sender.</param>
        /// <param name="values">values.</param>
        private void startBlockCallback(ParameterServiceResult result, object sender, byte[] values)
        {
            // Reached through the opening command's callback, which runs at once because blockMode
            // is not yet Running. On success the matching download-end or upload-end command is
            // queued behind the caller's services.
            switch (result)
            {
                case ParameterServiceResult.WriteOk:
                    services.Enqueue(new WriteParameterService((int)ImportantIndexes.SystemCommand, 0, null, endBlockCallback, new byte[] { (byte)(blockMode == BlockParameterState.StartDownload ? SystemCommands.ParamDownloadEnd : SystemCommands.ParamUploadEnd) }));
                    blockMode = BlockParameterState.Running;
                    break;
                case ParameterServiceResult.WriteError:
                    // A failed opening drops the caller's services unsent; work then finds the
                    // queue empty and disconnects.
                    services.Clear();
                    blockMode = BlockParameterState.NoBlock;
                    IOLinkMessage.PostMessage(Severity.Error, Strings.BlockModeStartError);
                    parameterError.DisplayError(null, values);
                    break;
            }
        }

        /// <summary>
        /// end block callback.
        /// </summary>
        /// <param name="result">result.</param>
        /// <param name="sender">sender.</param>
        /// <param name="values">values.</param>
        private void endBlockCallback(ParameterServiceResult result, object sender, byte[] values)
        {
            // Cleared first, so the replayed callbacks run outside block mode.
            blockMode = BlockParameterState.NoBlock;
            switch (result)
            {
                case ParameterServiceResult.WriteOk:
                    foreach (BlockResult br in blockResults)
                    {
                        br.callback(br.res, br.values);
                    }
                    break;
                // If the closing command fails, the deferred results are discarded without calling
                // their callbacks.
                case ParameterServiceResult.WriteError:
                    IOLinkMessage.PostMessage(Severity.Error, Strings.BlockModeFinishError);
                    parameterError.DisplayError(null, values);
                    break;
            }
            blockResults.Clear();
        }

        /// <summary>
        /// start progress.
        /// </summary>
        private void StartProgress()
		{
			// Starts a progress operation that cannot be aborted. Its total is the queue size at
			// this moment, and each finished or invalid request advances it by one.
			progress = SystemInstances.Engine.StartLengthyOperation();
            progress.Abortable = false;
            progressCount = 0;
			progressTotal = services.Count;
            progress.NextTask(Strings.ParameterProgress, progressTotal, "");
            IOLinkMessage.Clear();
            SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
        }


        /// <summary>
        /// busy progress.
        /// </summary>
        private void BusyProgress()
		{
			if (progress != null)
			{
				// Shows the retry count against MAX_RETRIES without advancing the position.
				progress.TaskProgress(string.Format(Strings.ParameterProgressBusy, retries, MAX_RETRIES), progressCount);
			}
		}
		
		
        /// <summary>
        /// update progress.
        /// </summary>
        private void UpdateProgress()
        {
			if (progress != null)
            {
				// The count is incremented before formatting; after the second of five requests
				// the text reads 2/5.
				progress.TaskProgress(string.Format("{0}/{1}", ++progressCount, progressTotal), progressCount);
            }
        }

        /// <summary>
        /// end progress.
        /// </summary>
        private void EndProgress()
        {
			// The null guard means repeated calls from several abort paths finish the operation
			// only once.
			if (progress != null)
			{
                SystemInstances.FrameForm.Cursor = Cursors.Default;
                progress.Finish();
                progress = null;
            }
        }
		
		
        /// <summary>
        /// Determines the instance number of the module among the modules of the same type.
        /// </summary>
        /// <param name="rootDevice">device of the module.</param>
        /// <returns>module instance.</returns>
		private uint GetModuleInstance(IDeviceObject rootDevice)
		{
            // Works in two phases. It first climbs from the module to the device that carries its
            // communication, then walks that device's module tree depth-first, counting connector
            // modules of the same type until it meets the module itself.
            bool found = false;
            uint instance = 0;
            IDeviceObject3 parent = null;
            Guid guid = rootDevice.MetaObject.ObjectGuid;

            IMetaObjectStub stubroot = SystemInstances.ObjectMgr.GetMetaObjectStub(rootDevice.MetaObject.ProjectHandle, guid);
            // An object that is not a device object gets instance 0.
            if (!typeof(IDeviceObject).IsAssignableFrom(stubroot.ObjectType))
            {
                return instance;
            }
			do
			{
                IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(rootDevice.MetaObject.ProjectHandle, guid);
                IDeviceObject device = null;
				if (meta.Object is IDeviceObject)
				{
                    device = (IDeviceObject)meta.Object;
				}
                // An explicit connector stands for its device object; continuing from that
                // device's guid keeps the climb on device objects.
                if (meta.Object is IExplicitConnector)
                {
                    IExplicitConnector ec = meta.Object as IExplicitConnector;
                    device = ec.GetDeviceObject();
                    if (device != null)
                    {
                        guid = device.MetaObject.ObjectGuid;
                    }
                }

                // A device with a gateway set is the one whose module tree is searched. Otherwise
                // the climb moves to the parent, and the topmost object is used once no parent is
                // left.
                if ((device != null) && (((IDeviceObject)device).CommunicationSettings.Gateway != Guid.Empty))
                {
                    found = true;
					parent = (IDeviceObject3)device;
				}
                else
                {
                    guid = meta.ParentObjectGuid;
					if (guid == Guid.Empty)
					{
                        found = true;
						parent = (IDeviceObject3)device;
					}
	            }
			} while (!found);
			
            if (found)
            {
                // Depth-first walk: descend to a first child if there is one, else move to the
                // next sibling, climbing up while none exists. The walk ends when it is back at
                // level 0.
                IIoModuleIterator iter = parent.CreateModuleIterator();
                int level = 0;
                do
                {
                    if (iter.Current.IsConnector)
                    {
                        IIoModuleEditorHelper helper = iter.Current.CreateEditorHelper();
                        IConnector conn = helper.GetConnector(false);
                        // Only connectors of the same module type are counted. For the third such
                        // module in walk order, two earlier matches give instance 2.
                        if (conn.ModuleType == rootDevice.DeviceIdentification.Type)
                        {
							if (helper.ObjectGuid == rootDevice.MetaObject.ObjectGuid)
                            {
								// The helper is disposed before the early return as well as on the
								// normal path.
								helper.Dispose();
								return instance;
							}
							instance++;                            
                        }
                        helper.Dispose();
                    }
                    if (iter.MoveToFirstChild())
                    {
                        level++;
                        continue;
                    }
                    while (!iter.MoveToNextSibling() && level > 0)
                    {
                        iter.MoveToParent();
                        level--;
                    }
                } while (level > 0);
            }
            // Reached when the walk never meets the module; the result is then the number of
            // matching modules.
            return instance;
        }
    }
}
