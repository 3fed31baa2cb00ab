/*
 * Mirrors the read service for record data writes: WriteRecordData stores a callback and starts an
 * asynchronous write on the supplied ProfinetServices instance. RecordDataWriteServiceFinished
 * runs when that write ends, moves the service error onto the command, closes the service and
 * passes the command to the stored callback. Only one callback is kept, so each write must finish
 * before the next one starts.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.ProfinetIO.OnlineServices;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
    internal class RecordDataWriteService
    {
        /// <summary>
        /// Replaced by every WriteRecordData call and read once, when that write completes.
        /// </summary>
        private RecordDataWriteCallback callback;

        #region Constructor

        internal RecordDataWriteService(ProfinetServices service)
        {
            this._service = service;
        }

        #endregion

        #region private Attributes
        private ProfinetServices _service = new ProfinetServices();
        #endregion

        #region Service Operations

        internal bool WriteRecordData(RecordDataWriteCommand cmd, RecordDataWriteCallback callback)
        {
            this.callback = callback;

            try
            {
                // Without a primary project nothing is sent, the service is not closed, and the
                // result is false.
                Core.IProject project = Core.SystemInstances.Engine.Projects.PrimaryProject;
                if (project != null)
                {
                    // A refused send or an exception closes the service and yields false, and in
                    // that case the callback is never called.
                    if (this._service.SendRecordDataWriteService(cmd, RecordDataWriteServiceFinished))
                    {
                        return true;
                    }
                    this._service.CloseService();
                }
            }
            catch
            {
                this._service.CloseService();
            }

            return false;
        }

        #endregion

        #region Callback

        /// <summary>
        /// This function is called, when the Profinet IO Record Data Write service 
        /// has been finished.
        /// </summary>
        /// <param name="result">
        /// An IAsyncResult that stores state information and any user defined data 
        /// for this asynchronous operation.
        /// </param>
        public void RecordDataWriteServiceFinished(IAsyncResult result)
        {
            RecordDataWriteCommand cmd = null;

            if (result != null)
            {
                // The AsyncState returns our ProfinetOnlineService object
                ProfinetOnlineService resultData = result.AsyncState as ProfinetOnlineService;
                if (resultData != null)
                {
                    cmd = resultData.service as RecordDataWriteCommand;
                    cmd.error = resultData.Error;
                }
            }

            // Close the service
            if (this._service != null)
            {
                // The service is closed before the callback, so the callback can send the next
                // write on it right away.
                this._service.CloseService();
            }

            if (cmd != null)
            {
                // Skipped when AsyncState held no ProfinetOnlineService, so the caller then gets
                // no result for that write.
                callback.Invoke(cmd);
            }
        }

        #endregion
    }
}
