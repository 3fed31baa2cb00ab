using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	/// <summary>
	/// The addresses of the scanned slaves, for giving a slave a new address: an address is taken where
	/// another scanned slave has it or is to get it.
	/// </summary>
	internal class ASiAddressManager
	{
		private List<SlaveConfig> _slaves = new List<SlaveConfig>();
		private Dictionary<SlaveConfig, byte> _newAddresses = new Dictionary<SlaveConfig, byte>();

		public List<SlaveConfig> Slaves
		{
			get { return _slaves; }
			set
			{
				_slaves = value ?? new List<SlaveConfig>();
				_newAddresses.Clear();
			}
		}

		/// <summary>True where a scanned slave other than the given one has the address or is to get it.</summary>
		internal bool IsUsed(byte address, SlaveConfig slave)
		{
			foreach (SlaveConfig other in _slaves)
			{
				if (other == slave)
				{
					continue;
				}
				byte newAddress;
				if (_newAddresses.TryGetValue(other, out newAddress) ? newAddress == address : other.Address == address)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Notes the address the slave is to get.</summary>
		internal void SetNewAddress(SlaveConfig slave, byte address)
		{
			_newAddresses[slave] = address;
		}
	}
}
