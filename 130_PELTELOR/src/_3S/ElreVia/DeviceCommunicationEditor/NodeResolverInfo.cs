/*
 * Bundles what a caller needs to reach and label one node; name and address are fixed at
 * construction, while driver settings, endpoint, activity flag and target description stay
 * writable.
 */
using System.Net;

using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Holds a network path through a gateway or directly to a device.
	/// </summary>
	public class NodeResolverInfo
	{
		public NodeResolverInfo()
		{
			// default(BlockDriverType) is the enum's zero value, the same as the field's implicit
			// default; name and address strings stay empty.
			_blkDrvType = default(BlockDriverType);
		}
		
		/// <summary>
		/// Leaves IP null, port 0 and flags ResolveBlkDrvAddressDirectly; those can be set through
		/// the properties.
		/// </summary>
		public NodeResolverInfo(string stName, IDeviceAddress deviceAddress, bool bIsActiveDevice)
		{
			_stName = stName;
			_address = deviceAddress;
            // AddressString is captured once here; with a null address it stays empty rather than
            // null.
            if (_address != null)
                _stAddress = deviceAddress.ToString();
			_bIsActiveDevice = bIsActiveDevice;
		}
		public BlockDriverType BlockDriver
		{
			get{return _blkDrvType;}
			set{_blkDrvType = value;}
		}

		public BlockDriverFlags BlockDriverFlags
		{
			get{return _blkDrvFlags;}
			set{_blkDrvFlags = value;}
		}

		public bool IsActiveDevice
		{
			get{return _bIsActiveDevice;}
			set{_bIsActiveDevice = value;}
		}

		public IPAddress IP
		{
			get{return _ip;}
			set{_ip = value;}
		}			

		public ushort Port
		{
			get{return _usPort;}
			set{_usPort = value;}
		}

		public string NodeName
		{
			get{return _stName;}
		}

		/// <summary>
		/// A snapshot of Address.ToString() taken at construction and never recomputed.
		/// </summary>
		public string AddressString
		{
			get{return _stAddress;}
		}

		public IDeviceAddress Address
		{
			get{return _address;}
		}
        public ITargetDescription TargetDescription
        {
            get { return _target; }
            set { _target = value; }
        }
        /// <summary>
        /// In either constructor a null stName replaces the empty-string default, so NodeName can
        /// return null.
        /// </summary>
        public NodeResolverInfo(IPAddress ip, ushort usPort, BlockDriverType blkDrvType, BlockDriverFlags blkDrvFlags, string stName, IDeviceAddress deviceAddress, bool bIsActiveDevice)
        {
            _ip = ip;
            _usPort = usPort;
            _blkDrvType = blkDrvType;
            _blkDrvFlags = blkDrvFlags;
            _stName = stName;
            _address = deviceAddress;
            if (_address != null)
                _stAddress = deviceAddress.ToString();
            _bIsActiveDevice = bIsActiveDevice;
        }

		#region data members

        IPAddress _ip = null;
        ushort _usPort = 0;
        BlockDriverType _blkDrvType;
        BlockDriverFlags _blkDrvFlags = BlockDriverFlags.ResolveBlkDrvAddressDirectly;
        string _stName = string.Empty;
        string _stAddress = string.Empty;
        IDeviceAddress _address = null;
        ITargetDescription _target;
        bool _bIsActiveDevice = false;
		#endregion
	}
}
