/*
 * Supplies a constant device identification: fixed Id and Version strings and Type 0.
 */
namespace PELTELOR.ElreVia.DeviceScan {
using PELTELOR.ElreVia.Core.Device;

class EmptySlotIdentification : IDeviceIdentification {
	public string Id {
		get { return "0000 0000"; }
	}

	public string Version {
		get { return "3.0.0.0"; }
	}

	public int Type {
		get { return 0; }
	}
}
}
