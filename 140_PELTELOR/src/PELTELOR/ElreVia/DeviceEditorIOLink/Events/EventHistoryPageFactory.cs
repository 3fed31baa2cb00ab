/*
 * Supplies the event history status control for IO-Link device connectors. It builds one
 * EventHistory on the first request and hands back the same instance on every later call. The
 * control is built from two things: the connector's last-event enumeration parameter, and the
 * device's position among its parent's ordered children, which is looked up through the object
 * manager.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events {
	/// <summary>
	/// EventHistoryPageFactory class implements IStatusPageAdditionalControlFactory interface to
	/// create a new EventHistory factory object.
	/// </summary>
	[TypeGuid("{C3C482F7-B1BC-4807-AAFF-95E260B2D394}")]
	class EventHistoryPageFactory : IStatusPageAdditionalControlFactory {
		/// <summary>
		/// Cached after the first successful call and never reset here, so later calls ignore their
		/// arguments.
		/// </summary>
		private EventHistory history;

		///
		/// <see cref="PELTELOR.ElreVia.DeviceEditor.IStatusPageAdditionalControlFactory.GetAddtionalControl(PELTELOR.ElreVia.DeviceObject.IDeviceObject, PELTELOR.ElreVia.DeviceObject.IConnector)"/>
		/// 
		public IStatusPageAdditionalControl GetAddtionalControl(IDeviceObject deviceObject, IConnector connector) {
			if (history == null) {
				IEnumerationDataElement lastEvent = (IEnumerationDataElement)connector.HostParameterSet.GetParameter(Constants.LASTEVENT);
				int index;

				IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ParentObjectGuid);

				// Throws when the parent cannot be read or is not an ordered device object;
				// history stays null, so the next call tries again.
				if (meta != null && meta.Object is IDeviceObject && meta.Object is IOrderedSubObjects) {
					index = ((IOrderedSubObjects)meta.Object).GetChildIndex(deviceObject.MetaObject.ObjectGuid);
					history = new EventHistory(index, lastEvent);
				} else {
					// should not happen
					throw new Exception("Could not create new event history page.");
				}
			}

			return history;
		}

		///
		/// <see cref="PELTELOR.ElreVia.DeviceEditor.IStatusPageAdditionalControlFactory.GetMatch(DeviceObject.IDeviceObject, PELTELOR.ElreVia.DeviceObject.IConnector)"/>
		/// 
		public bool GetMatch(IDeviceObject deviceObject, IConnector connector) {
			return connector.ModuleType == Constants.CT_IOLINK_DEVICE_101 | connector.ModuleType == Constants.CT_IOLINK_DEVICE_11;
		}
	}
}
