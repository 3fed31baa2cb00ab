using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ProfinetIO.Data
{
	/// <summary>The configuration of a PROFINET IO controller and the stations below it, as read from the device tree.</summary>
	internal class PNIOConfig
	{
		internal MasterConfig masterConfig;
		internal List<SlaveConfig> slaveDevices = new List<SlaveConfig>();
	}

	/// <summary>The controller's addresses and the address range it gives its stations.</summary>
	internal class MasterConfig
	{
		internal byte[] IPAddress;
		internal byte[] DefaultSlaveSubnetMask;
		internal byte[] DefaultSlaveGateway;
		internal byte[] FirstIPAddress;
		internal byte[] LastIPAddress;
		internal bool ScanModuleIdentNrSupported;
	}

	/// <summary>The ident number of a station or module.</summary>
	internal class ModuleIdent
	{
		internal uint identNr;
	}

	/// <summary>Vendor and device id of a station.</summary>
	internal class SlaveParamsConfig
	{
		internal int vendorID;
		internal int deviceID;
	}

	/// <summary>A configured module of a station.</summary>
	internal class ModuleConfig
	{
		internal Guid guid;
		internal ModuleIdent module = new ModuleIdent();

		internal Guid Guid
		{
			get { return guid; }
		}
	}

	/// <summary>A configured station below the controller.</summary>
	internal class SlaveConfig
	{
		internal Guid guid;
		internal SlaveIdentification slaveCom;
		internal SlaveParamsConfig slaveParams = new SlaveParamsConfig();
		internal ModuleIdent module = new ModuleIdent();
		internal List<ModuleConfig> moduleDevices = new List<ModuleConfig>();

		internal Guid Guid
		{
			get { return guid; }
		}
	}
}
