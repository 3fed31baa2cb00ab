/*
 * Sends one Profinet IO record data read through a ProfinetServices instance and returns the
 * finished command to a caller-supplied callback. ReadRecordData stores the callback and starts
 * the asynchronous send. When the send completes, RecordDataReadServiceFinished copies the error
 * code onto the command, closes the service and then invokes the stored callback.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.ProfinetIO.OnlineServices;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
    internal class RecordDataReadService
    {
        /// <summary>
        /// Holds the caller's callback until the read completes; starting another read before then
        /// replaces it.
        /// </summary>
        private RecordDataReadCallback callback;

        #region Constructor

        internal RecordDataReadService(ProfinetServices service)
    	{
            this._service = service;
        }

        #endregion

        #region private Attributes
        private ProfinetServices _service = new ProfinetServices();
        #endregion

        #region Service Operations

        internal bool ReadRecordData(RecordDataReadCommand cmd, RecordDataReadCallback callback)
        {
            this.callback = callback;

            try
            {
                // A read starts only while a primary project exists; without one the method
                // returns false and leaves the service untouched.
                Core.IProject project = Core.SystemInstances.Engine.Projects.PrimaryProject;
                if (project != null)
                {
                    // If the send returns false or throws, the service is closed and false is
                    // returned, so the caller must not wait for the callback.
                    if (this._service.SendRecordDataReadService(cmd, RecordDataReadServiceFinished))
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
        /// This function is called, when the Profinet IO Record Data Read service 
        /// has been finished.
        /// </summary>
        /// <param name="result">
        /// An IAsyncResult that stores state information and any user defined data 
        /// for this asynchronous operation.
        /// </param>
        public void RecordDataReadServiceFinished(IAsyncResult result)
        {
            RecordDataReadCommand cmd = null;

            if (result != null)
            {
                // The AsyncState returns our ProfinetOnlineService object
                ProfinetOnlineService resultData = result.AsyncState as ProfinetOnlineService;
                if (resultData != null)
                {
                    cmd = resultData.service as RecordDataReadCommand;
                    cmd.error = resultData.Error;
                }
            }

            // Close the service
            if (this._service != null)
            {
                // Closing before the callback lets the callback start the next request on the same
                // service, which is what the controller's read queue does.
                this._service.CloseService();
            }

            if (cmd != null)
            {
                // No callback happens when AsyncState did not hold a ProfinetOnlineService.
                callback.Invoke(cmd);
            }
        }

        #endregion
    }
}
