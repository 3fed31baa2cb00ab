// Part of the stand-in for the platform: the service channel of the FDT communication manager, created by
// the TypeGuid that the fieldbus parts ask for. A service goes to the device as a request of command
// group 23 (IO drivers), command 2: an IO mapping tag (129) holding the service's key (module type, module
// instance, invoke id, service type) and the fieldbus part's request (tag 3). The reply's IO mapping tag
// holds the invoke id (tag 2) and the fieldbus part's reply (tag 4), which its reader reads; an error tag
// instead ends the service as UnknownService where the device does not support it, sends it again after
// 100 ms where the module is busy, and ends it with no result otherwise.
using System;
using System.Threading;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    [TypeGuid("{3D8C8972-DE43-4457-9EBD-4BA59F2AC6B0}")]
    public class FdtAsyncService : IFdtAsyncService
    {
        private const int COMMAND_GROUP = 23;
        private const int COMMAND_FIELDBUS_SERVICE = 2;
        private const int TAG_IO_MAPPING = 129;
        private const int TAG_SERVICE_KEY = 1;
        private const int TAG_REFERENCE_NUMBER = 2;
        private const int TAG_FIELDBUS_REQUEST = 3;
        private const int TAG_FIELDBUS_REPLY = 4;
        private const int TAG_ERROR = 65407;
        private const ushort ERROR_BUSY = 10;
        private const ushort ERROR_NOT_SUPPORTED = 24;
        private const int BUSY_RESEND_MS = 100;

        private bool _bClosed;

        public IFdtService CreateService(uint uiModuleType, uint uiModuleInstance, Guid guidInvokeId, FdtServiceTypes serviceType,
            FdtWriterCallback writerCallback, FdtReaderCallback readerCallback, AsyncCallback serviceEndCallback)
        {
            return new FdtService
            {
                ModuleType = uiModuleType,
                ModuleInstance = uiModuleInstance,
                ReferenceNumber = guidInvokeId,
                ServiceType = serviceType,
                Writer = writerCallback,
                Reader = readerCallback,
                End = serviceEndCallback
            };
        }

        public void SendAsyncService(IOnlineDevice onlineDevice, IFdtService service)
        {
            FdtService fdtService = (FdtService)service;
            fdtService.Device = onlineDevice;
            IAsyncResult result;
            try
            {
                ITaggedServiceWriter request = onlineDevice.CreateService(COMMAND_GROUP, COMMAND_FIELDBUS_SERVICE);
                IComplexNodeWriter mapping = request.AddComplexTag(TAG_IO_MAPPING);
                IDataNodeWriter writer = mapping.AddDataTag(TAG_SERVICE_KEY, ContentAlignment.Align40);
                writer.Write(fdtService.ModuleType);
                writer.Write(fdtService.ModuleInstance);
                writer.Write(fdtService.ReferenceNumber.ToByteArray());
                writer.Write((byte)fdtService.ServiceType);
                writer.AlignWithFillByte(0);
                if (fdtService.Writer != null)
                {
                    writer = mapping.AddDataTag(TAG_FIELDBUS_REQUEST, ContentAlignment.Align40);
                    fdtService.Writer(writer, fdtService);
                    writer.AlignWithFillByte(0);
                }
                result = onlineDevice.BeginExecuteService(request, OnReply, fdtService);
            }
            catch
            {
                EndService(fdtService, false);
                return;
            }
            // The online device calls back only where the reply came later.
            if (result.CompletedSynchronously)
                OnReply(result);
        }

        public void CloseService()
        {
            _bClosed = true;
        }

        private void OnReply(IAsyncResult result)
        {
            FdtService fdtService = (FdtService)result.AsyncState;
            IServiceReader reply = null;
            try
            {
                reply = fdtService.Device.EndExecuteService(result);
            }
            catch
            {
            }
            if (reply == null)
            {
                EndService(fdtService, false);
                return;
            }
            bool bRead = false, bFinished = false;
            Guid guidReference = Guid.Empty;
            try
            {
                for (IServiceTagEnumerator tags = reply.GetEnumerator(); tags.MoveNext(); )
                {
                    IServiceTagReader tag = tags.Current;
                    if (tag.IsDataTag && tag.TagId == TAG_ERROR)
                    {
                        ushort usError = tag.ReadUShort();
                        if (usError == ERROR_BUSY)
                        {
                            if (!_bClosed)
                            {
                                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = BUSY_RESEND_MS };
                                timer.Tick += (sender, e) => { timer.Dispose(); if (!_bClosed) SendAsyncService(fdtService.Device, fdtService); };
                                timer.Start();
                            }
                            return;
                        }
                        fdtService.ServiceResult = FdtServiceResults.UnknownService;
                        EndService(fdtService, usError == ERROR_NOT_SUPPORTED);
                        return;
                    }
                    if (!tag.IsDataTag && tag.TagId == TAG_IO_MAPPING)
                    {
                        for (IServiceTagEnumerator subtags = tag.GetEnumerator(); subtags.MoveNext(); )
                        {
                            IServiceTagReader subtag = subtags.Current;
                            if (subtag.IsDataTag && subtag.TagId == TAG_REFERENCE_NUMBER)
                                guidReference = new Guid(subtag.ReadBytes(16));
                            else if (subtag.IsDataTag && subtag.TagId == TAG_FIELDBUS_REPLY && guidReference == fdtService.ReferenceNumber)
                            {
                                bRead = true;
                                bFinished = fdtService.Reader == null || fdtService.Reader(subtag, fdtService);
                            }
                        }
                    }
                }
            }
            finally
            {
                reply.Close();
            }
            // No reply of this service: no result. Not finished: the reader has sent the service again for its next part.
            if (!bRead)
                EndService(fdtService, false);
            else if (bFinished)
            {
                fdtService.ServiceResult = FdtServiceResults.OK;
                EndService(fdtService, true);
            }
        }

        /// <summary>The end callback gets the service, or null where no result came.</summary>
        private static void EndService(FdtService fdtService, bool bResult)
        {
            if (fdtService.End != null)
                fdtService.End(bResult ? new FdtServiceAsyncResult(fdtService) : null);
        }

        private class FdtService : IFdtService
        {
            internal uint ModuleType;
            internal uint ModuleInstance;
            internal FdtServiceTypes ServiceType;
            internal FdtWriterCallback Writer;
            internal FdtReaderCallback Reader;
            internal AsyncCallback End;
            internal IOnlineDevice Device;

            public object FieldbusService { get; set; }

            public Guid ReferenceNumber { get; internal set; }

            public FdtServiceResults ServiceResult { get; internal set; }
        }

        private class FdtServiceAsyncResult : IAsyncResult
        {
            private readonly FdtService _service;

            internal FdtServiceAsyncResult(FdtService service)
            {
                _service = service;
            }

            public object AsyncState
            {
                get { return _service; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return new ManualResetEvent(true); }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }
    }
}
