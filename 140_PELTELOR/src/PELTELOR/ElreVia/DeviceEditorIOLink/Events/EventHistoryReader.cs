using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorIOLink;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events {
	/// <summary>
	/// This class encapsulates the access into the event history of an IO-Link device.
	/// </summary>
	public class EventHistoryReader {
		/// <summary>
		/// The device and logger handler are created on the first read and reused by every later
		/// read on this instance.
		/// </summary>
		private IOnlineDevice3 device;
		private ILoggerServiceHandler logger;
		/// <summary>
		/// Handle of the final entry from the previous read. It starts at 0, so the first read
		/// accepts any entry with a handle above 0.
		/// </summary>
		private uint last;

		/// <summary>
		/// The method to begin the asynchronous operation to read the event history.
		/// </summary>
		/// <param name="callback">The delegate to be executed after the hole event history has been read.</param>
		/// <param name="connectorEditorFrame">A reference to the IO-Link master editor.</param>
		/// <param name="connectorId">The connector id of the device to read the event history</param>
		public void BeginReadAsync(EventHistoryReadCallback callback, IConnectorEditorFrame connectorEditorFrame, int connectorId) {
			// device has to be created first
			if (device == null) {
				IConnector8 connector = (IConnector8)connectorEditorFrame.GetConnector(connectorId, true);
				Guid guid = connector.GetHost().MetaObject.ObjectGuid;

				// Without a host object no online device can be created, so the caller gets
				// NotAbleToConnect with a null list and nothing is connected.
				if (guid == Guid.Empty) {
					callback(EventHistoryReadResult.NotAbleToConnect, null);
					return;
				}

				device = (IOnlineDevice3)SystemInstances.OnlineMgr.CreateOnlineDevice(guid);
			}

			// This reconnects on each read, so reading again after EndReadAsync works.
			if (device != null && !device.IsConnected) {
				device.Connect();
			}

			if (logger == null) {
				logger = device.CreateLoggerServiceHandler();
			}

			// async call to read all event log entries
			logger.BeginGetLoggerEntries(new AsyncCallback(internalCallback), callback, 0, new DateTime(), string.Empty);
		}

		/// <summary>
		/// Closes any existing connections to the device.
		/// </summary>
		public void EndReadAsync() {
			if (device != null && device.IsConnected) {
				device.Disconnect();
			}
		}

		/// <summary>
		/// Internal callback method do filter the event log entries.
		/// </summary>
		/// <param name="result">The result of the asynchronous operation.</param>
		private void internalCallback(IAsyncResult result) {
			List<ILoggerEntries> entries = new List<ILoggerEntries>();
			// The async state carries the caller's callback from BeginReadAsync.
			EventHistoryReadCallback callback = (EventHistoryReadCallback)result.AsyncState;
			ILoggerEntries[] allEntries = logger.EndGetLoggerEntries(result);

			foreach (ILoggerEntries entry in allEntries) {
				// Only the low 16 bits of CmpID are compared. The strict greater-than drops the
				// entry whose handle equals last, so it is not reported twice.
				if ((entry.CmpID & 0x0000FFFF) == 4256 && entry.InfoID == 125 && entry.EntryHandle > last) {
					entries.Add(entry);
				}
			}

			// save last event log information to prevent double detection
			if (allEntries.Length > 0) {
				// The handle comes from the final element of the whole result, matched or not. An
				// empty result leaves last unchanged.
				last = allEntries[allEntries.Length - 1].EntryHandle;
			}

			callback(EventHistoryReadResult.Success, entries);
		}

	}
}
