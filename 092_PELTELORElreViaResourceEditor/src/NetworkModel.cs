using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Gateway nodes are children of the Sentinel, and device nodes hang below them. At most one
	/// device is active at a time, and it is held in _activeDevice.
	/// </summary>
	public class NetworkModel : AbstractTreeTableModel
	{
		private ResourceEditorForm _resourceEditorForm;
		private DeviceNetworkNode _activeDevice;

		// Events
		public event BeforeActivePathChangedHandler BeforeActivePathChanged = null;
		public event ActivePathChangedHandler ActivePathChanged = null;

		#region Operations
		internal NetworkModel(ResourceEditorForm mainForm)
		{
			_resourceEditorForm = mainForm;

			// There is a single column with an empty header, drawn by NetworkNodeRenderer.
			this.UnderlyingModel.AddColumn("", System.Windows.Forms.HorizontalAlignment.Left,
				new NetworkNodeRenderer(_resourceEditorForm), TextBoxTreeTableViewEditor.TextBox, false);
		}

		//------------------------------------------------------------------------------
		// Name:		Rebuild
		// Description:	Rebuilds the entire model.
		//
		// Parameters:
		//	-


		//------------------------------------------------------------------------------
		public void Rebuild()
		{
			this.UnderlyingModel.ClearRootNodes();
			foreach(IGateway gw in SystemInstances.OnlineMgr.GetGateways())
			{
				// Add the gateway to the model
				GatewayNetworkNode gwNode = AddGateway(gw);

				// Rebuild the device subtree from the cache
				RebuildFromGateway(gwNode);
			}

		}

		private void RebuildFromGateway(GatewayNetworkNode gwNode)
		{
			// Old children are dropped and the view is told before the cache is replayed. Each
			// device added afterwards raises its own insert event.
			gwNode.ClearChildren();

			this.RaiseStructureChanged(new TreeTableModelEventArgs(gwNode, 0, null));

			foreach(ITargetDescription device in gwNode.Gateway.GetCachedDevices())
				this.AddDeviceToModel(gwNode, device);
		}

		public GatewayNetworkNode AddGateway(string stName, Guid guidDriver, IGatewayParams paramsDriver)
		{
			IGateway gw = SystemInstances.OnlineMgr.AddGateway(stName, guidDriver, paramsDriver);
			return this.AddGateway(gw);
		}

		/// <summary>
		/// If the active device sits under this gateway, listeners are asked first. On a veto
		/// nothing is changed and the node is returned as is.
		/// </summary>
		public GatewayNetworkNode ChangeGateway(GatewayNetworkNode gwNode, string stName, Guid guidDriver, IGatewayParams paramsDriver)
		{
			// Check to see if the active device is in the target.
			// If it is, make sure we can change the active device first.
			GatewayNetworkNode activeDevGwNode = null;
			bool bRebuildActiveDevice = false;
			if(this.ActiveDeviceNode != null)
			{
				activeDevGwNode = NetworkModelHelper.GetGatewayNode(this.ActiveDeviceNode);
				if(Object.ReferenceEquals(activeDevGwNode, gwNode))
				{
					// Query listeners.
					if(!RaiseBeforeActivePathChanged())
						return gwNode;

					bRebuildActiveDevice = true;
				}
			}

			// Change the gateway.
			gwNode.Gateway.Name = stName;
			gwNode.Gateway.DriverGuid = guidDriver;
			gwNode.Gateway.DriverParameters = paramsDriver;

			// Rebuild the device of the active device, if necessary.
			if(bRebuildActiveDevice)
				SetActiveDevice(this.ActiveDeviceNode, false);

			return gwNode;
		}

		/// <summary>
		/// The active device's description is copied into a dummy before the cache is cleared.
		/// After the rebuild, if no node has that address any more, the dummy is reinserted so the
		/// active device stays visible. Otherwise the rebuilt node is used.
		/// </summary>
		public void ClearGatewayCache(GatewayNetworkNode gwNode)
		{
			DeviceNetworkNode activeDevice = null;

			// If the active device is online, keep it so it can be restored at first.
			if(this.ActiveDeviceNode != null && NetworkModelHelper.GetGatewayNode(this.ActiveDeviceNode) == gwNode)
			{
				activeDevice = new DeviceNetworkNode(this.ActiveDeviceNode.DeviceDescription);
				activeDevice.IsDummy = true;
			}

			// Delete all cached nodes and rebuild it from the gateway.
			gwNode.Gateway.ClearDeviceCache();
			RebuildFromGateway(gwNode);

			// Restore the node.
			if(activeDevice != null)
			{
				DeviceNetworkNode found = gwNode.FindDevice(activeDevice.DeviceAddress);
				if(found == null)
				{
					this.AddDeviceNode(gwNode, activeDevice);
					// _activeDevice is assigned directly, so no ActivePathChanged is raised here.
					_activeDevice = activeDevice;
				}
				else
					_activeDevice = found;
				_activeDevice.Active = true;
			}
		}

		public void RemoveGateway(GatewayNetworkNode gwNode)
		{
			// The online manager removes the gateway by name, so names must tell gateways apart.
			SystemInstances.OnlineMgr.RemoveGateway(gwNode.Gateway.Name);

			gwNode.Parent = null;
			this.UnderlyingModel.RemoveRootNode(gwNode);
		}

		public GatewayNetworkNode FindGateway(string stGatewayName)
		{		
			// Every Sentinel child is taken to be a gateway. The name match is ordinal and
			// case-sensitive. The first match wins, and null is returned if none matches.
			for(int i = 0; i < this.Sentinel.ChildCount; ++i)
			{
				GatewayNetworkNode gw = (GatewayNetworkNode) this.Sentinel.GetChild(i);
				if(gw.Name.Equals(stGatewayName))
					return gw;
			}

			return null;
		}

		//------------------------------------------------------------------------------
		// Name:		AddDevice
		// Description:	Adds the specified device under this gateway.
		//
		// Parameters:
		//	stAddress	The device address of the device to be added.
		// Return value:
		//	The node that holds the target description of the specified device.
		public DeviceNetworkNode AddDevice(GatewayNetworkNode gwNode, string stAddress, string stName)
		{
			IDeviceAddress devAddress = gwNode.Gateway.Driver.CreateDeviceAddress(stAddress);
			IDeviceAddress parentAddr = gwNode.Gateway.Driver.CreateDeviceAddress("");
			ITargetDescription devDesc = SystemInstances.OnlineMgr.CreateTargetDescription(devAddress, parentAddr, stName);
			return this.AddDevice(gwNode, devDesc);
		}

		/// <summary>
		/// The node is added to the model before the cache. If AddDeviceToModel throws
		/// NodeExistsException, the cache is left untouched.
		/// </summary>
		public DeviceNetworkNode AddDevice(GatewayNetworkNode gwNode, ITargetDescription devDesc)
		{
			// Add it to the cache.
			DeviceNetworkNode newNode = this.AddDeviceToModel(gwNode, devDesc);
			gwNode.Gateway.AddDeviceToCache(devDesc);

			return newNode;
		}

		/// <summary>
		/// A dummy node with the same address is promoted in place: it takes the description, stops
		/// being a dummy and keeps its position and children. A non-dummy duplicate throws
		/// NodeExistsException.
		/// </summary>
		internal DeviceNetworkNode AddDeviceToModel(GatewayNetworkNode gwNode, ITargetDescription device)
		{
			// If it already exists, modify it.
			DeviceNetworkNode node = gwNode.FindDevice(device.Address);
			if(node != null)
			{
				// If the node currently exists and is not a dummy, throw an exception.
				if(!node.IsDummy)
					throw new NodeExistsException("Cannot add an existing node");

				// Otherwise, just update the description.
				node.DeviceDescription = device;

				// If the node already existed as a dummy, update the model.
				node.IsDummy = false;
				this.RaiseChanged(new TreeTableModelEventArgs(node.Parent, node.Parent.GetIndex(node), node));
			}

			    // Otherwise, add it.
			else
			{
				node = new DeviceNetworkNode(device);
				this.AddDeviceNode(gwNode, node);
			}

			return node;
		}

		/// <summary>
		/// On a veto the original node is returned unchanged. The new node is added before the old
		/// one is removed. So a new description whose address matches an existing non-dummy node
		/// throws NodeExistsException before anything is removed.
		/// </summary>
		public DeviceNetworkNode ChangeDeviceDescription(DeviceNetworkNode device, ITargetDescription newDescription)
		{
			// If the node is active, make sure we're allowed to disturb the entire app.
			bool bIsActiveDevice = false;
			if(object.ReferenceEquals(device, this.ActiveDeviceNode))
			{
				// Query listeners.
				if(!RaiseBeforeActivePathChanged())
					return device;

				bIsActiveDevice = true;
			}

			// Get a reference to the gateway.
			GatewayNetworkNode gwNode = NetworkModelHelper.GetGatewayNode(device);

			// Remove the old node and add the new one from the model.
			DeviceNetworkNode newNode = this.AddDevice(gwNode, newDescription);
			this.RemoveDevice(device);

			// If the node is active, restore it from the new node.
			if(bIsActiveDevice)
				this.SetActiveDevice(newNode, false);

			return newNode;
		}

		/// <summary>
		/// The index is read before removal so the removed event can report it. Children are then
		/// re-placed under the gateway through AddDeviceNode, which can nest them again by parent
		/// address or closest ancestor. The cache entry is removed last.
		/// </summary>
		public void RemoveDevice(DeviceNetworkNode device)
		{
			// The gateway remains the same
			GatewayNetworkNode gw = NetworkModelHelper.GetGatewayNode(device);
			NetworkNode parent = (NetworkNode) device.Parent;
			int nOldIndex = parent.GetIndex(device);

			Debug.Assert(gw != null);

			// Restore the active device.
			if(Object.ReferenceEquals(_activeDevice, device))
				SetActiveDevice(null, false);

			// Remember the children and transplant them.
			parent.RemoveChild(device);
			this.RaiseRemoved(new TreeTableModelEventArgs(parent, nOldIndex, device));

			// Move the children of the node to the gatway and refresh the model.
			if(device.HasChildren)
			{
				while(device.HasChildren)
				{
					// Children returns a fresh array each time, so index 0 is always the current
					// first child.
					DeviceNetworkNode child = (DeviceNetworkNode) device.Children[0];
					device.RemoveChild(child);
					this.AddDeviceNode(gw, child);
				}
			}

			gw.Gateway.RemoveDeviceFromCache(device.DeviceDescription);
		}

		public DeviceNetworkNode FindDevice(string stGatewayName, string stDeviceAddress)
		{
			GatewayNetworkNode gw = this.FindGateway(stGatewayName);
			if(gw != null)
				return gw.FindDevice(gw.Gateway.Driver.CreateDeviceAddress(stDeviceAddress));

			return null;
		}

		#region Active Target
		public DeviceNetworkNode ActiveDeviceNode
		{
			get { return _activeDevice; }
			// The setter asks listeners first. On a veto the active device is left as it was.
			set { SetActiveDevice(value, true); }
		}
		#endregion Active Target

		#region Network Path
		/// <summary>
		/// A gateway yields its name, a device yields "gateway:address". For example, gateway "GW1"
		/// with device address "3" gives "GW1:3". A device not under a gateway yields null.
		/// </summary>
		public string GetNetworkPath(NetworkNode node)
		{
			if(node is GatewayNetworkNode)
				return node.Name;
			
			if(node is DeviceNetworkNode)
			{
				GatewayNetworkNode gw = NetworkModelHelper.GetGatewayNode(node);
				if(gw == null)
					return null;

				string stDeviceAddress = node.GetNodeAddress();

				return gw.Name + ":" + stDeviceAddress;
			}

			return null;
		}

		public NetworkNode FindNode(string stNetworkPath)
		{
			// More than one ':' throws ArgumentException. Names and addresses must therefore not
			// contain ':' if a path is to round-trip.
			string[] items = stNetworkPath.Split(':');
			switch(items.Length)
			{
				case 0:
					return null;
				case 1:
					return FindGateway(items[0]);
				case 2:
					return FindDevice(items[0], items[1]);
				default:
					throw new ArgumentException("Invalid network path");
			}
		}
		#endregion Network Path
		#endregion

		#region Online
		//------------------------------------------------------------------------------
		// Name:		UpdateOnlineState
		// Description:	Trigger an online state update for all target devices
		//
		//
		// Parameters:
		//	-
		// Return value:
		//	-
		public void UpdateOnlineState()
		{
			// One query is started per gateway, with the gateway node passed as the state. When it
			// completes synchronously, the callback is run here. A null result is skipped.
			for(int i = 0; i < Sentinel.ChildCount; ++i)
			{
				GatewayNetworkNode gw = (GatewayNetworkNode) Sentinel.GetChild(i);
				IAsyncResult res = gw.BeginUpdateOnlineState(new AsyncCallback(UpdateOnlineStateCallback), gw);

				// Handle synchronous operations
				if(res != null && res.CompletedSynchronously)
					UpdateOnlineStateCallback(res);
			}
		}

		public void UpdateOnlineStateCallback(IAsyncResult asyncRes)
		{
			// The node may have been removed while the query ran. A change event is raised only if
			// the node is still attached and its state actually differs.
			if(asyncRes.AsyncState is NetworkNode)
			{
				NetworkNode node = (NetworkNode) asyncRes.AsyncState;

				// Check if the node is still valid
				if(NodeIsValid(node))
				{
					// Update the node's online state
					OnlineState stateBefore = node.OnlineState;
					if(stateBefore != node.EndUpdateOnlineState(asyncRes))
						this.RaiseChanged(new TreeTableModelEventArgs(node.Parent, node.Parent.GetIndex(node), node));
				}
			}
		}
		#endregion Online
		#region Image List Access
		public System.Drawing.Image GetNetworkImage(int nImageIndex)
		{
			return _resourceEditorForm.GetNetworkImage(nImageIndex);
		}
		#endregion Image List Access

		#region Event Management
		/// <summary>
		/// A listener vetoes by setting Exception on the event arguments. With no listeners the
		/// change is always allowed.
		/// </summary>
		protected bool RaiseBeforeActivePathChanged()
		{
			CancelEventArgsEx e = new CancelEventArgsEx();
			if(BeforeActivePathChanged != null)
			{
				BeforeActivePathChanged(this, e);
				if(e.Exception != null)
					return false;
			}

			return true;
		}

		protected void RaiseActivePathChanged()
		{
			if(ActivePathChanged != null)
				ActivePathChanged(this, new EventArgs());
		}
		#endregion Event Management

		#region Helper Functions
		/// <summary>
		/// Each step up must still be listed by its parent, and the topmost gateway must still be a
		/// Sentinel child. A parent that is not a NetworkNode makes the path invalid. A gateway
		/// passed in skips the loop.
		/// </summary>
		protected bool NodeIsValid(NetworkNode node)
		{
			// Check if there is valid path from the top to the node.
			NetworkNode cur = node;
			while(!(cur is GatewayNetworkNode))
			{
				if(cur.Parent == null)
					return false;

				if(cur.Parent.GetIndex(cur) < 0)
					return false;

				cur = cur.Parent as NetworkNode;
				if(cur == null)
					return false;
			}

			// cur is now the top of the valid path.  Check if it is really the root.
			if(this.Sentinel.GetIndex(cur) < 0)
				return false;

			return true;
		}

		private GatewayNetworkNode AddGateway(IGateway gateway)
		{
			GatewayNetworkNode gw = new GatewayNetworkNode(gateway);
			// Parent is set to the Sentinel before the node is handed to the underlying model.
			gw.Parent = this.Sentinel;
			this.UnderlyingModel.AddRootNode(gw);
			return gw;
		}

		/// <summary>
		/// A device with a parent address goes under that node. If that node is missing, a dummy is
		/// created for it recursively, and any failure falls back to the gateway. A device without
		/// a parent address goes under its closest ancestor by address, or else under the gateway.
		/// </summary>
		private void AddDeviceNode(GatewayNetworkNode gatewayNode, DeviceNetworkNode devNode)
		{
			// Find the parent node.
			NetworkNode parent;
			ITargetDescription targetDesc = devNode.DeviceDescription;
			if(targetDesc.ParentAddress != null && targetDesc.ParentAddress.Length > 0)
			{
				// This is a device that has a parent address.
				parent = gatewayNode.FindDevice(targetDesc.ParentAddress);

				// if the parent node doesn't exist, create a dummy node and add it to the network.
				try
				{
					if(parent == null)
					{
						// Create a dummy. Use 0 as the address since we don't know it.
						DeviceNetworkNode dummyNode;
						IDeviceAddress addrDummy = gatewayNode.Gateway.Driver.CreateDeviceAddress();
						dummyNode = new DeviceNetworkNode(SystemInstances.OnlineMgr.CreateTargetDescription(targetDesc.ParentAddress, addrDummy, ""));
						dummyNode.IsDummy = true;

						// Add it to the model
						AddDeviceNode(gatewayNode, dummyNode);

						parent = dummyNode;
					}
				}

				    // If the addition fails, add the device to the gateway.
					// This exception will never happen unless the driver has a bug.
				catch
				{
					parent = gatewayNode;
				}
			}

			    // Otherwise, find the closest ancestor node to parent it.
			else
			{
				parent = gatewayNode.FindClosestAncestor(targetDesc.Address);
				if(parent == null)
					parent = gatewayNode;
			}

			// Add the new node to the parent.
			int nIndex = parent.AddChild(devNode);
			this.RaiseInserted(new TreeTableModelEventArgs(parent, nIndex, devNode));

			// Check if the new node serves as a bridge to one of the node's siblings.
			for(int i = parent.ChildCount - 1; i >= 0; --i)
			{
				DeviceNetworkNode sibling = (DeviceNetworkNode) parent.GetChild(i);
				if(devNode.DeviceAddress.IsAncestorOf(sibling.DeviceAddress))
				{
					// Move the sibling to the new node.
					parent.RemoveChild(sibling);
					this.RaiseRemoved(new TreeTableModelEventArgs(parent, i, sibling));

					int newIndex = devNode.AddChild(sibling);
					this.RaiseInserted(new TreeTableModelEventArgs(devNode, newIndex, sibling));
				}
			}
		}

		#region Active Target Helpers
		/// <summary>
		/// The old node is cleared and the new node is set, each with a change event.
		/// ActivePathChanged is raised even when devNode is null or unchanged.
		/// </summary>
		private void SetActiveDevice(DeviceNetworkNode devNode, bool bRaiseBeforeEvent)
		{
			// Query listeners.
			if(bRaiseBeforeEvent && !RaiseBeforeActivePathChanged())
				return;

			// Disable the previously active target if it exists.
			if(_activeDevice != null)
			{
				_activeDevice.Active = false;
				this.RaiseChanged(new TreeTableModelEventArgs(_activeDevice.Parent, _activeDevice.Parent.GetIndex(_activeDevice),_activeDevice));
			}

			// Enable the new device if it exists.
			_activeDevice = devNode;
			if(_activeDevice != null)
			{
				_activeDevice.Active = true;
				this.RaiseChanged(new TreeTableModelEventArgs(_activeDevice.Parent, _activeDevice.Parent.GetIndex(_activeDevice), _activeDevice));
			}

			// Notify the main form.		
			this.RaiseActivePathChanged();
		}
		#endregion Active Target Helpers
		#endregion Helper Functions
	}

	public class NodeExistsException : Exception
	{
		public NodeExistsException(string stMessage) : base(stMessage)
		{
		}
	}
}
