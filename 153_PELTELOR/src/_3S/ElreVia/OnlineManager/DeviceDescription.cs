/*
 * Holds one device found online as a storable object: its identity, its own address and its
 * parent's address, its name, type and vendor names, an open table of extra properties, a
 * cache-lock flag, and the block-driver type and address. The constructor fills these fields once.
 * Afterwards, only LockToCache, VendorName and the two block-driver properties can be changed
 * through properties. The Properties table is handed out by reference, so callers edit its entries
 * in place. Each field carries attributes that name it for serialization.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Utilities;
using System.Collections;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region DeviceDescription

	[TypeGuid( "{99B1D16D-0343-4882-AA7D-B9A9B8AF03E2}" )]
	[StorageVersion( "3.3.0.0" )]
	public class DeviceDescription : GenericObject2, ITargetDescription3
	{
		/// <summary>
		/// Chains to the full constructor with null identity and addresses and empty names, so
		/// every reference field that constructor sets ends up null or empty.
		/// </summary>
		public DeviceDescription()
			: this( null, null, null, "", "", "" )
		{

		}

		public DeviceDescription( IDeviceAddress addrDevice, IDeviceAddress addrParent,
			TargetIdent ident, string stName, string stTypeName, string stVendorName )
		{
			_addrDevice = addrDevice;
			_stName = stName;
			_stTypeName = stTypeName;
			_addrParent = addrParent;
			_stVendorName = stVendorName;
			// Field initializers run before this body, so the value passed here replaces the
			// TargetIdent created at the field; the parameterless constructor therefore leaves
			// Ident null.
			_ident = ident;
			
			// The block-driver fields are not constructor parameters, so they always start as an
			// empty address and BlockDriverType.None.
			_stBlockDriverAddress = string.Empty;
			_byBlockDriverType = (byte)BlockDriverType.None;
		}

		#region ITargetDescription Members
		public PELTELOR.ElreVia.Core.Online.ITargetIdent Ident
		{
			get { return _ident; }
		}

		public PELTELOR.ElreVia.Core.Online.IDeviceAddress Address
		{
			get { return _addrDevice; }
		}

		public PELTELOR.ElreVia.Core.Online.IDeviceAddress ParentAddress
		{
			get { return _addrParent; }
		}

		public string Name
		{
			get { return _stName; }
		}

		/// <summary>
		/// There is no setter, but callers get the live Hashtable, so entries they add or remove
		/// change this object directly.
		/// </summary>
		public System.Collections.Hashtable Properties
		{
			get { return _properties; }
		}

		public string TypeName
		{
			get { return _stTypeName; }
		}

		public bool LockToCache
		{
			get { return _bLockToCache; }
			set { _bLockToCache = value; }
		}

		public string VendorName
		{
			get { return _stVendorName; }
			set { _stVendorName = value; }
		}
		#endregion

		#region attribute
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization( "Ident" )]
		[DefaultDuplication( DuplicationMethod.ReferenceShared )]
		protected PELTELOR.ElreVia.Core.Online.ITargetIdent _ident = new TargetIdent();

		[DefaultSerialization( "DeviceAddress" )]
		[StorageVersion( "3.3.0.0" )]
		protected PELTELOR.ElreVia.Core.Online.IDeviceAddress _addrDevice;

		[StorageVersion( "3.3.0.0" )]
		[DefaultSerialization( "ParentAddress" )]
		protected PELTELOR.ElreVia.Core.Online.IDeviceAddress _addrParent;

		[StorageVersion( "3.3.0.0" )]
		[DefaultSerialization( "Name" )]
		protected string _stName;

		[DefaultSerialization( "Properties" )]
		[StorageVersion( "3.3.0.0" )]
		protected System.Collections.Hashtable _properties = new System.Collections.Hashtable();

		[StorageVersion( "3.3.0.0" )]
		[DefaultSerialization( "TypeName" )]
		protected string _stTypeName;

		[DefaultSerialization( "VendorName" )]
		[StorageVersion( "3.3.0.0" )]
		protected string _stVendorName;

		[DefaultSerialization( "LockToCache" )]
		[StorageVersion( "3.3.0.0" )]
		protected bool _bLockToCache;

		#region BlockDriver

		//Interface version: ITargetDescription3
		/// <summary>
		/// Blockdriver Typ
		/// </summary>
		[StorageVersion("3.4.2.0")]
		[DefaultSerialization("BlockDriver")]
		protected byte _byBlockDriverType;

		//Interface version: ITargetDescription3
		/// <summary>
		/// Blockdriver Adresse
		/// </summary>
		[StorageVersion("3.4.2.0")]
		[DefaultSerialization("BlockDriverAddress")]
		protected string _stBlockDriverAddress;
		#endregion BlockDriver

		#endregion attribute

		#region ITargetDescription3 Members
		//Interface version: ITargetDescription3
		/// <summary>
		/// Adaptive BlockDriver.
		/// </summary>
		public BlockDriverType BlockDriver
		{
			get
			{
				// The type is held as a byte and cast both ways, so only enum values that fit in 0
				// to 255 read back unchanged.
				return (BlockDriverType)_byBlockDriverType;
			}
			set
			{
				_byBlockDriverType = (byte)value;
			}
		}

		//Interface version: ITargetDescription3
		/// <summary>
		/// Adaptive Blockdriver address
		/// </summary>
		public string BlockDriverAddress
		{
			get
			{
				return _stBlockDriverAddress;
			}
			set
			{
				_stBlockDriverAddress = value;
			}
		}
		#endregion ITargetDescription3 Members
	}

	#endregion DeviceDescription
}
