using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Tree node for one device behind a gateway. Its icon and font reflect whether it is a dummy,
	/// failed its ping, is active, or mismatches the expected target.
	/// </summary>
	public class DeviceNetworkNode: NetworkNode
	{
		#region fields
		
		string _stNewName = string.Empty;
		string _stName = string.Empty;
		
		ITargetDescription2 _deviceDescription;
		long _lTargetID = -1;
		long _lTargetType = -1;
		bool _bActive;										// active target, if true 
		bool _bIsDummy;										// hardware described by dummy device
		bool _bPingFailed;									// ping failed
		#endregion
		
		#region construction / destruction
		public DeviceNetworkNode(ITargetDescription deviceDescription, long lTargetID, long lTargetType, NodeResolverInfo nodeResolverInfo)
		{
			_lTargetID = lTargetID;
			_lTargetType = lTargetType;
			_deviceDescription = deviceDescription as ITargetDescription2;

			if (deviceDescription.Name != null)
				_stName = deviceDescription.Name;

			// A description with this type name marks the node as a dummy from the start, which
			// makes it italic with icon 2.
			if (_deviceDescription != null && _deviceDescription.TypeName  == "89A6DC71-DA43-43e6-BD3C-DAEC43D49856")
				_bIsDummy = true;	// calculator for unelrevia-Hardware
			
			// Writing through base skips the overriding setter below, which rejects every set, so
			// resolver info can be given only at construction.
			if (nodeResolverInfo != null)
				base.ResolverInfo = nodeResolverInfo;
		}
		#endregion
		
		/// <summary>
		/// Read-only after construction: any set throws FieldAccessException.
		/// </summary>
		public override NodeResolverInfo ResolverInfo
		{
			get { return base.ResolverInfo; }
			set { throw new FieldAccessException("Set accessor not allowed on a DeviceNetworkNode"); }
		}

		#region properties
		public override string NewName
		{
			get{ return _stNewName;}
			set{ _stNewName = value;}
		}
		
		public override string Name
		{
			get{ return _stName;}
			set{ _stName = value;}
		}
		
		/// <summary>
		/// Text in edit fields
		/// </summary> 
		public override string GetNodeAddress()
		{
			return _deviceDescription.Address.ToString();
		}
		
		public override string TreeString
		{
			get{
				StringBuilder sb = new StringBuilder();
				if (_bActive)
				{
					sb.Append(" (");
					sb.Append(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Active"));
					sb.Append(")");
				}
			
				// Result looks like "PLC1 [<block driver address>] (Active)", and the suffix
				// appears only on the active node.
				return Name + " [" + GetBlockDriverAddress() + "]" + sb;
			}
		}
		
		/// <summary>
		/// check allowed hierarchy level with child node
		/// </summary>
		public override bool CanAddChildNode(NetworkNode node)
		{
			// Only device nodes may be children. FindDevice and FindClosestAncestor rely on this
			// when they cast every child to DeviceNetworkNode.
			return node is DeviceNetworkNode;
		}
		
		/// <summary>
		/// Fills the given collection with all supported properties 
		/// </summary>
		public override void FillPropertyTable(System.Collections.IDictionary dictionary)
		{
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"PropertyNodeName")] = Name;
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyAddress")] = 
							_deviceDescription.Address.ToString();
			
			// The IP:port entry is added only for TCP block drivers, and the port is written in
			// decimal.
			if (base._nodeResolverInfo.BlockDriver == BlockDriverType.TCP)
				dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyIPAddress")] =
							base._nodeResolverInfo.IP + ":" + Convert.ToString(base._nodeResolverInfo.Port, 10);
			
			// Without an ident, only name, address and, for TCP, the IP entry are listed.
			if (_deviceDescription.Ident != null)
			{
				if (_deviceDescription.TypeName != null)
					dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyTargetName")] = _deviceDescription.TypeName;

				ITargetDescription2 td2 = _deviceDescription as ITargetDescription2;
				if (td2 != null)
					dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyTargetVendor")] = td2.VendorName;

				// Type is zero-padded to four digits, e.g. 7 gives "0007".
				dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyTargetType")] = _deviceDescription.Ident.Type.ToString("0000");
				string stHexString = _deviceDescription.Ident.Id.ToString("X08");
				// An eight-digit id is split for readability, e.g. 0x1234ABCD gives "1234 ABCD".
				// Longer ids stay unsplit.
				if (stHexString.Length == 8)	// warning: PELTELOR.ElreVia.CodeMeter.TargetIdentEx - ID may be of arbitrary length, maybe up to 64 bit
					stHexString = stHexString.Insert(4, " ");
				dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyTargetId")] = stHexString;
				dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyTargetVersion")] = GetVersion(_deviceDescription.Ident.Version);
			}
		}
		
		string GetVersion(long lVersion)
		{
			return string.Format("{0}.{1}.{2}.{3}", lVersion >> 24 & 0xff, lVersion >> 16 & 0xff, lVersion >> 8 & 0xff, lVersion >> 0 & 0xff);
		}
		
		/// <summary>
		/// Begins updating the online state. After calling this method, the node is queried for its state.
		/// </summary>
		/// <returns>Returns null since DeviceNetworkNode does not support async execution</returns>
		public override IAsyncResult BeginUpdateOnlineState(AsyncCallback callback, object state)
		{
			//Pings will be done in the device tree itself
			return null;
		}
		
		/// <summary>
		/// Ends updating the online state. This requires a previous BeginUpdateOnlineState.
		/// </summary>
		/// <param name="asyncResult">The IAsyncResult returned by BeginUpdateOnlineState.</param>
		/// <returns>Returns the current online state of DeviceNetworkNode</returns>
		public override OnlineState EndUpdateOnlineState(IAsyncResult asyncResult)
		{
			// Always throws, because BeginUpdateOnlineState always returns null and never starts
			// anything to end.
			throw new System.InvalidOperationException("EndUpdateOnlineState may be called only after a previous successful BeginUpdateOnlineState.");
		}
		#endregion

		#region Device specific properties/methods
		/// <summary>
		/// Gets the node data.
		/// </summary>
		/// <returns>The complete NetworkNodeData object that is needed to render this node (online state dependend).</returns>
		public override NetworkNodeData GetNodeData()
		{
			FontStyle fontStyle;
			// Dummy or unreachable nodes are italic even when active. Bold marks only a reachable
			// active node.
			if (IsDummy || PingFailed)
				fontStyle = FontStyle.Italic;
			else if(this.Active)
				fontStyle = FontStyle.Bold;
			else
				fontStyle = FontStyle.Regular;
			
			return new NetworkNodeData(this.TreeString, this.TreeString, fontStyle, ImageIndex);
		}

		
		public IDeviceAddress DeviceAddress
		{
			get{ return _deviceDescription.Address; }
		}
		
		public ITargetDescription2 DeviceDescription
		{
			get{ return _deviceDescription; }
			set
			{
				// Only dummy nodes may have their description replaced, and debug builds assert
				// this.
				Debug.Assert(IsDummy);
				_deviceDescription = value;
			}
		}
		
		public bool IsDummy
		{
			get { return _bIsDummy; }
			set	{ _bIsDummy = value; }
		}
				
		public bool PingFailed
		{
			get	{ return _bPingFailed; }
			set	{ _bPingFailed = value;	}
		}
		
		public bool Active
		{
			get { return _bActive; }
			set	{ _bActive = value; }
		}

		public DeviceNetworkNode FindDevice(IDeviceAddress address)
		{
			// Children are searched only when this address is an ancestor of the one sought, so
			// unrelated subtrees are skipped. Returns null if nothing matches.
			if (address.Equals(_deviceDescription.Address))
				return this;
			if (_deviceDescription.Address.IsAncestorOf(address))
			{
				foreach (DeviceNetworkNode dnn in this._children)
				{
					DeviceNetworkNode deviceNode = dnn.FindDevice(address);
					if (deviceNode != null)
						return deviceNode;
				}
			}
			return null;
		}
		
		/// <summary> Returns the topmost node that is an ancestor of the given node.
		/// </summary>
		/// <param name="addrNode">The IDeviceAddress of the device node</param>
		/// <returns>The closest ancstor node or null if this is not an ancestor</returns>
		public DeviceNetworkNode FindClosestAncestor(IDeviceAddress addrNode)
		{
			// Returns the deepest node in this subtree whose address is an ancestor of the given
			// one, or null if this node's address is not.
			if (!_deviceDescription.Address.IsAncestorOf(addrNode))
				return null;
			foreach (DeviceNetworkNode dnn in this._children)
			{
				DeviceNetworkNode nAncestor = dnn.FindClosestAncestor(addrNode);
				if (nAncestor != null)
					return nAncestor;
			}
			return this;
		}
		#endregion
				
		/// <summary>
		/// Pairs are non-TCP/TCP: 0/6 when the target matches, 1/7 on error or mismatch, and 2 for
		/// dummies with the marker type name.
		/// </summary>
		protected internal int ImageIndex
		{
			get	{
				try
				{
					// SWSP 83265, if node is invalid or not responding show a questionmark icon
					if (IsDummy || PingFailed)
					{
						// Checked before the block driver, so these dummies get icon 2 even over
						// TCP.
						if (_deviceDescription.TypeName == "89A6DC71-DA43-43e6-BD3C-DAEC43D49856")
							return 2;	// calculator for coded hardware
						
						switch(_nodeResolverInfo.BlockDriver)
						{
							case BlockDriverType.TCP:
								return 7;	// gateway TCP with communication error
							default:
								return 1;	// gateway error
						}
					}

					// not elrevia communication hardware with invalid target id/target type, eg device with elreviactrl targetplugin V2.3 and lower related to SWSP 30143
					if ((_lTargetID == -1 && _lTargetType == -1) || (_lTargetID == _deviceDescription.Ident.Id && _lTargetType == _deviceDescription.Ident.Type))
					{
						// Reached when the expected id and type are both -1 (nothing expected) or
						// both equal the device ident. Any other combination takes the mismatch
						// icons.
						switch(_nodeResolverInfo.BlockDriver)
						{
							case BlockDriverType.TCP:
								return 6;		// gateway TCP
							default:
								return 0;		// gateway
						}
					}
					else
					{	// target mismatch
						switch(_nodeResolverInfo.BlockDriver)
						{
							case BlockDriverType.TCP:
								return 7;		// gateway TCP with communication error
							default:
								return 1;		// gateway error
						}
					}
				}
				catch {}
				// Any exception while reading description or resolver info falls back to icon 0.
				return 0;			// gateway
			}
		}
	}
}
