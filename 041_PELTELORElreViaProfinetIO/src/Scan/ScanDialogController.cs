using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Online;
using ParameterSetAdapter = PELTELOR.ElreVia.DeviceEditorProfibus.Util.ParameterSetAdapter;
using StructParameter = PELTELOR.ElreVia.DeviceEditorProfibus.Util.StructParameter;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
	/// <summary>
	/// Finds the device descriptions of scanned stations in the repository: a PROFINET IO device's
	/// description has the id DevicePNIOScanFactory.CreateDeviceID gives ("0x0041_0x0001", vendor and
	/// device id), and its ident number in its module parameters (ModuleIdentNumber).
	/// </summary>
	internal static class ScanDialogController
	{
		internal static List<IDeviceDescription> GetMatchingDevdescs(IDeviceRepository repository, int iVendorID, int iProductID)
		{
			List<IDeviceDescription> res = new List<IDeviceDescription>();
			string stId = DevicePNIOScanFactory.CreateDeviceID(iVendorID, iProductID);
			foreach (IDeviceDescription devdesc in repository.GetAllDevices())
			{
				IDeviceIdentification ident = devdesc.DeviceIdentification;
				if (ident.Type == ModuleTypeIds.PNIOSlave && string.Equals(ident.Id, stId, StringComparison.OrdinalIgnoreCase))
					res.Add(devdesc);
			}
			return res;
		}

		/// <summary>The ident number in the description's station connector; 0 where it gives none.</summary>
		internal static uint GetIdentNr(IDeviceDescription devdesc)
		{
			foreach (IConnector connector in devdesc.Connectors)
			{
				IParameterSet2 paramSet = connector.HostParameterSet as IParameterSet2;
				if (connector.ModuleType != ModuleTypeIds.PNIOSlave || paramSet == null)
					continue;
				StructParameter module = new ParameterSetAdapter(paramSet).ReadStruct(Parameters.ModuleParameters.Id);
				if (module.Exists)
					return module.ReadNumber<uint>("ModuleIdentNumber");
			}
			return 0;
		}

		/// <summary>
		/// The description of the scanned station: with ident numbers, the one of the station's ident
		/// number; else the newest version of its vendor and device id. Null where none is installed.
		/// </summary>
		internal static IDeviceDescription FindSlaveDevdesc(bool bIdentNrSupported, IDeviceRepository repository, PNScanInfo station)
		{
			IDeviceDescription result = null;
			foreach (IDeviceDescription devdesc in GetMatchingDevdescs(repository, station.iVendorId, station.iProductID))
			{
				if (bIdentNrSupported && station.hasIdentNr && GetIdentNr(devdesc) != station.IdentNr)
					continue;
				if (result == null || string.Compare(result.DeviceIdentification.Version, devdesc.DeviceIdentification.Version) < 0)
					result = devdesc;
			}
			return result;
		}
	}
}
