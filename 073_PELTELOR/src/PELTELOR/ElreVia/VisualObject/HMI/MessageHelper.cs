namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;

    /// <summary>
    /// Counts warnings and errors of the messages passing through and forwards each message to the
    /// handler. AddResultMessage summarizes the counts.
    /// </summary>
    public class MessageHelper
    {
        private IHMIMessageHandler _msgHandler;

        private int _iWarningCount;

        private int _iErrorCount;

        /// <summary>
        /// Set by Cancelled. It takes precedence over the error count in the result text.
        /// </summary>
        private bool _bCancelled;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="msgHandler">notified with messages</param>
        public MessageHelper(IHMIMessageHandler msgHandler)
        {
            if (msgHandler == null)
            {
                throw new ArgumentNullException("msgHandler");
            }
            _msgHandler = msgHandler;
        }

        /// <summary>
        /// Gets the warning count.
        /// </summary>
        public int WarningCount
        {
            get
            {
                return _iWarningCount;
            }
        }

        /// <summary>
        /// Gets the error count.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                return _iErrorCount;
            }
        }

        /// <summary>
        /// Adds a result message.
        /// </summary>
        public void AddResultMessage()
        {
            string stMsg;
            // A cancelled run reports as cancelled even when errors were counted.
            if (_bCancelled)
            {
                stMsg = HMIMessages.BuildHMICancelled;
            }
            else if (_iErrorCount > 0)
            {
                stMsg = HMIMessages.BuildHMIFailed;
            }
            else
            {
                stMsg = HMIMessages.BuildHMISucceeded;
            }

            // Format arguments are {0} error count and {1} warning count. Severity.Text leaves
            // both counts unchanged.
            AddMessage(new VisualMessage(Guid.Empty,
                                         -1,
                                         string.Format(stMsg, _iErrorCount, _iWarningCount),
                                         Severity.Text));
        }

        /// <summary>
        /// Adds a message: HMI is consider to be running.
        /// </summary>
        /// <param name="hmi">HMI object</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddBuildHMIStartMessage(IHMIVisualizationObject hmi)
        {
            if (hmi == null)
            {
                throw new ArgumentNullException("hmi");
            }

            IMetaObjectStub mosDevice = Utilities.GetParentDeviceObjectStub(hmi.MetaObject.ProjectHandle, hmi.MetaObject.ObjectGuid);
            System.Diagnostics.Debug.Assert(mosDevice != null, "mosDevice != null");

            Guid gdParentApp = Utilities.GetApplicationGuid(
                 SystemInstances.ObjectMgr.GetMetaObjectStub(hmi.MetaObject.ProjectHandle, hmi.MetaObject.ObjectGuid));
            System.Diagnostics.Debug.Assert(gdParentApp != Guid.Empty, "gdParentApp != Guid.Empty");

            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(hmi.MetaObject.ProjectHandle, gdParentApp);
            System.Diagnostics.Debug.Assert(mosApp != null, "mosApp != null");

            // The HMI must sit under a device and an application, because both names are used
            // here. The designation reads Device.Application.HMI.
            string stObjectDesignation = string.Format("{0}.{1}.{2}", mosDevice.Name, mosApp.Name, hmi.MetaObject.Name);
            AddMessage(new VisualMessage(Guid.Empty,
                                         -1,
                                         string.Format(HMIMessages.BuildHMIStarted, stObjectDesignation),
                                         Severity.Text));
        }

        /// <summary>
        /// Adds a message
        /// </summary>
        /// <param name="msg">the message</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddMessage(IMessage msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }
            // Only Warning counts as a warning. Error and Fatal both count as errors. Any other
            // severity is only forwarded.
            if (msg.Severity == Severity.Warning)
            {
                ++_iWarningCount;
            }
            else if (msg.Severity == Severity.Error || msg.Severity == Severity.Fatal)
            {
                ++_iErrorCount;
            }

            // Counting happens before forwarding, so a message is counted even if the handler
            // throws.
            _msgHandler.HandleMessage(msg);
        }

        /// <summary>
        /// Adds a message to the message storage
        /// </summary>
        /// <param name="hmiObject">the current hmiObject</param>
        /// <param name="stText">message text</param>
        /// <param name="sev">message severity</param>
        public void AddMessage(IHMIVisualizationObject hmiObject, string stText, Severity sev)
        {
            // Source position defaults to 0.
            AddMessage(hmiObject, stText, 0, sev);
        }

        /// <summary>
        /// Adds a message to the message storage
        /// </summary>
        public void AddMessage(Int32 nProjectHandle, System.Guid gdObject, string stText, Int64 lSourcePosition, Severity sev)
        {
            // Every overload ends in AddMessage(IMessage), so all messages are counted.
            AddMessage(new VisualMessage(gdObject, nProjectHandle, stText, sev, 1, lSourcePosition));
        }

        /// <summary>
        /// Adds a message to the message storage
        /// </summary>
        /// <param name="hmiObject">the current hmiObject</param>
        /// <param name="stText">message text</param>
        /// <param name="lSourcePosition">message source position</param>
        /// <param name="sev">message severity</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddMessage(IHMIVisualizationObject hmiObject, string stText, Int64 lSourcePosition, Severity sev)
        {
            if (hmiObject == null)
            {
                throw new ArgumentNullException("hmiObject");
            }

            AddMessage(hmiObject.MetaObject.ProjectHandle, hmiObject.MetaObject.ObjectGuid, stText, lSourcePosition, sev);
        }

        /// <summary>
        /// Marks the result messages as cancelled (instead of successfull)
        /// </summary>
        internal void Cancelled()
        {
            // Changes only the result text; the counts are kept.
            _bCancelled = true;
        }
    }
}
