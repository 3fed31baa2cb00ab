/*
 * A user control that lists the event history entries of one port, with each newly bound entry
 * inserted at the top. Bind is fed by the reader callback in EventHistory. Clear hides entries
 * older than the top row's timestamp, and the refresh button toggles polling through the
 * RefreshChanged event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events
{
    public partial class EventHistoryPage : UserControl
    {
        public delegate void RefreshChangedHandler(bool refresh);
        public event RefreshChangedHandler RefreshChanged;

        public EventHistoryPage(int port, IEnumerationDataElement eventStringEnum)
        {
            this.port = port;
            this.eventStringEnum = eventStringEnum;

            InitializeComponent();
        }

        /// <summary>
        /// Holds DateTime's default value until the first clear, so no entry is skipped before
        /// then.
        /// </summary>
        private DateTime lastClear = new DateTime();

        public void Bind(List<ILoggerEntries> data)
        {
            eventHistory.BeginUpdate();
            foreach (var row in data)
            {
                // Each row is converted inside its own try, so an invalid entry is dropped without
                // stopping the rest; rows from other ports come back null and are skipped.
                try
                {
                    // The comparison is strict, so entries with exactly the cleared timestamp are
                    // shown again.
                    if (row.TimeStamp < lastClear)
                        continue;

                    var item = EventHistoryItemConverter.ToListViewItem(row, port, eventStringEnum);
                    if (item != null)
                        item.Tag = row;

                    // Inserting at index 0 puts later entries of data above earlier ones.
                    if (item != null)
                        eventHistory.Items.Insert(0, item);
                }
                catch
                { }
            }
            eventHistory.EndUpdate();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            if (eventHistory.Items.Count > 0)
            {
                // The top row is the last one inserted, and its Tag holds the logger entry set in
                // Bind.
                lastClear = ((ILoggerEntries)eventHistory.Items[0].Tag).TimeStamp;
            }
            eventHistory.Items.Clear();
            Parent.Focus();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // The button colour marks the state: light green while polling, and the designer's
            // translucent white otherwise.
            refresh = !refresh;
            if (refresh)
            {
                btnRefresh.BackColor = Color.LightGreen;
            }
            else
            {
                btnRefresh.BackColor = Color.FromArgb(128, 255, 255, 255);
            }
            if (RefreshChanged != null) RefreshChanged(refresh);

            Parent.Focus();
        }

        bool refresh = false;
        int port;
        private IEnumerationDataElement eventStringEnum;
    }
}
