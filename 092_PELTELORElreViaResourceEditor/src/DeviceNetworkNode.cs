/// <summary>
/// NetworkNode for ITargetDescription Interface
/// </summary>
/// <since>3.3.0.0</since>
///

using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ResourceEditor
{
	public class DeviceNetworkNode : NetworkNode
	{
		/// <summary>
		/// Source of the name, address and type name shown for this node; it can be replaced later
		/// only through DeviceDescription, whose setter expects a dummy node.
		/// </summary>
		private ITargetDescription _deviceDescription;
		private bool _bActive;
		private bool _bIsDummy;

		public DeviceNetworkNode(ITargetDescription deviceDescription) 
		{
			_deviceDescription = deviceDescription;
		}

		public override string Name
		{
			get
			{
				return _deviceDescription.Name;
			}
		}

		public override string GetNodeAddress()
		{
			return _deviceDescription.Address.ToString();
		}

		public override string TreeString
		{
			get 
			{
				StringBuilder sb = new StringBuilder();
				// An active node appends the localized Active label: name "PLC" with address "2"
				// gives "PLC [2] (Active)" when the label reads Active, and "PLC [2]" when
				// inactive.
				if(_bActive)
				{
					sb.Append(" (");
					sb.Append(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Active"));
					sb.Append(")");                
				}

				return Name + " [" + GetNodeAddress() + "]" + sb.ToString();
			}
		}

		public override bool CanAddChildNode(NetworkNode node)
		{
			return node is DeviceNetworkNode;
		}

		public override void FillPropertyTable(IDictionary dictionary)
		{
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyName")] = Name;
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyAddress")] = _deviceDescription.Address.ToString(); 
			string typeName = "N/A";
			// A null type name, an empty one or the placeholder "Dummy type name" all show as
			// "N/A" in the property table.
			if (_deviceDescription.TypeName != null && 
				_deviceDescription.TypeName.Length > 0 && 
				_deviceDescription.TypeName != "Dummy type name")
			{
				typeName = _deviceDescription.TypeName;
			}
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyTypeName")] = typeName;
		}

		/// <summary>
		/// Device nodes start no online check: this returns null, and EndUpdateOnlineState always
		/// throws, so callers must not pair the two for a device.
		/// </summary>
		public override IAsyncResult BeginUpdateOnlineState(AsyncCallback callback, object state)
		{
			return null;
		}
		
		public override OnlineState EndUpdateOnlineState(IAsyncResult asyncResult)
		{
			throw new InvalidOperationException("EndUpdateOnlineState may be called only after a previous successful BeginUpdateOnlineState.");
		}

		public override NetworkNodeData GetNodeData()
		{
			FontStyle nodeStyle;
			// Dummy takes precedence, so a dummy node that is also active is drawn italic, not
			// bold.
			if (IsDummy)
			{
				nodeStyle = FontStyle.Italic;
			}
			else
			{
				if(Active)
				{
					nodeStyle = FontStyle.Bold;
				}
				else
				{
					nodeStyle = FontStyle.Regular;
				}
			}
			
			// The tree text fills both text arguments, and the image comes from the inherited
			// OnlineState via ImageIndex.
			return new NetworkNodeData(TreeString, TreeString, nodeStyle, ImageIndex);
		}

		#region Public	

		public IDeviceAddress DeviceAddress
		{
			get 
			{
				return _deviceDescription.Address;
			}
		}

		public ITargetDescription DeviceDescription
		{
			get 
			{
				return _deviceDescription;
			}
			
			set 
			{
				// Only dummy placeholder nodes may get a new description; the assert checks this
				// in debug builds only, and release builds accept any node.
				Debug.Assert(IsDummy);
				_deviceDescription = value;
			}
		}

		public bool IsDummy
		{
			get { return _bIsDummy; }
			set { _bIsDummy = value; }
		}

		public bool Active
		{
			get {return _bActive;}
			set {_bActive  = value;}
		}
		#endregion

		#region Public

		public DeviceNetworkNode FindDevice(IDeviceAddress address)
		{
			// Recursive search: an exact address match returns this node, and children are
			// searched only when this address is an ancestor of the target, which prunes unrelated
			// branches.
			if (address.Equals(_deviceDescription.Address))
			{
				return this;
			}

			if (_deviceDescription.Address.IsAncestorOf(address))
			{
				// The foreach casts each child to DeviceNetworkNode, which matches CanAddChildNode
				// admitting only device nodes.
				foreach(DeviceNetworkNode node in _children)
				{
					DeviceNetworkNode deviceNode = node.FindDevice(address);
					if(deviceNode != null)
						return deviceNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the deepest node whose address is an ancestor of addrNode: a qualifying child
		/// wins over this node, and null means this node is not an ancestor at all.
		/// </summary>
		public DeviceNetworkNode FindClosestAncestor(IDeviceAddress addrNode)
		{
			if (!_deviceDescription.Address.IsAncestorOf(addrNode))
				return null;

			foreach(DeviceNetworkNode node in _children)
			{
				DeviceNetworkNode deviceNode = node.FindClosestAncestor(addrNode);
				if(deviceNode != null)
					return deviceNode;
			}

			return this;
		}

		#endregion
		#region Private

		protected int ImageIndex
		{
			get
			{
				// Maps the inherited OnlineState to the form's device images; an unexpected value
				// fails in debug builds and falls back to the don't-know image.
				switch (OnlineState)
				{
					case OnlineState.DontKnow:
						return ResourceEditorForm.IMAGE_DEVICE_DONTKNOW;
					case OnlineState.Online:
						return ResourceEditorForm.IMAGE_DEVICE_ONLINE;
					case OnlineState.Offline:
						return ResourceEditorForm.IMAGE_DEVICE_OFFLINE;
					default:
						Debug.Fail("Unknwon OnlineState");
						return ResourceEditorForm.IMAGE_DEVICE_DONTKNOW;
				}
			}
		}
		#endregion

	}
}
