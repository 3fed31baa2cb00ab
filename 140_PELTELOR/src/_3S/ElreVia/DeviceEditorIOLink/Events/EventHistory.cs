/*
 * Connects an event history page to a reader for a status page. Refreshing runs as a loop: a timer
 * tick, or switching refresh on, stops the timer and starts an asynchronous read. The read
 * callback restarts the timer whatever the result and binds any returned entries on success.
 * Switching refresh off or disposing the page stops the timer and ends the reader.
 * ConnectorEditorFrame and ConnectorId are passed to each read, so they need to be set before
 * refresh is switched on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events
{
    [AssociatedOnlineHelpTopic("core_IOLink_Configuration_Editor.chm::/IOLink_status.htm")]
    class EventHistory : IStatusPageAdditionalControl
    {
        private EventHistoryPage ehp;
        private EventHistoryReader ehr;

        private IConnectorEditorFrame connectorEditorFrame;
        private int connectorId;

        public EventHistory(int Port, IEnumerationDataElement EventStringEnum)
        {
            ehp = new EventHistoryPage(Port, EventStringEnum);
            ehr = new EventHistoryReader();
            ehp.refreshTimer.Tick += new EventHandler(refreshTimer_Tick);
            ehp.RefreshChanged += new EventHistoryPage.RefreshChangedHandler(ehp_RefreshChanged);
            ehp.Disposed += new EventHandler(ehp_Disposed);
        }

        /// <summary>
        /// Switching on reads at once instead of waiting for a tick; switching off runs the same
        /// cleanup as disposal.
        /// </summary>
        void ehp_RefreshChanged(bool refresh)
        {
            if (refresh)
            {
                this.refreshTimer_Tick(null, null);
            }
            else
            {
                this.ehp_Disposed(null, null);
            }
        }

        void ehp_Disposed(object sender, EventArgs e)
        {
            ehp.refreshTimer.Stop();
            ehr.EndReadAsync();
        }

        /// <summary>
        /// The timer is stopped before the read starts, so if BeginReadAsync throws, the message is
        /// shown and polling stays stopped until refresh is switched on again.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ehp.refreshTimer.Stop();
                ehr.BeginReadAsync(readCallback, connectorEditorFrame, connectorId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void readCallback(EventHistoryReadResult result, List<ILoggerEntries> data)
        {
            ehp.refreshTimer.Start();
            if (result == EventHistoryReadResult.Success)
            {
                if (data != null && data.Count > 0)
                {
                    ehp.Bind(data);
                }
            }
        }

        #region IStatusPageAdditionalControl Members

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return connectorEditorFrame; }
            set { connectorEditorFrame = value; }
        }

        public int ConnectorId
        {
            get { return connectorId; }
            set { connectorId = value; }
        }

        public UserControl GetControl()
        {
            return ehp;
        }

        #endregion
    }
}
