/*
 * Holds four public filter fields with fixed defaults and no logic.
 */
namespace PELTELOR.ElreVia.DeviceScan {

class DeviceFilter {
	public bool NotInProject = false;
	public int VendorId = -1;
	public int DeviceId = -1;
	public string DeviceType = "";
}
}
