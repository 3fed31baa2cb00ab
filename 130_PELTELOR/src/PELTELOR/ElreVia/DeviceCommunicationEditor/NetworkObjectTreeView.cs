using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	public class NetworkNodeRenderer : PELTELOR.ElreVia.Controls.Controls.ITreeTableViewRenderer
	{
		
		/// <summary>
		/// One shared format for all cells: single line, vertically centred, trimmed with an
		/// ellipsis. With no hotkey prefix, '&amp;' in names is drawn as is.
		/// </summary>
		static NetworkNodeRenderer()
		{
			STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
			STRING_FORMAT.Alignment = System.Drawing.StringAlignment.Near;
			STRING_FORMAT.FormatFlags = 
				System.Drawing.StringFormatFlags.MeasureTrailingSpaces | System.Drawing.StringFormatFlags.NoWrap;
			STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			STRING_FORMAT.LineAlignment = System.Drawing.StringAlignment.Center;
			STRING_FORMAT.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
		}
		
		/// <summary>ImageList containing images to be displayed in the NetworkObjectTreeView.</summary>
		public NetworkNodeRenderer(System.Windows.Forms.ImageList networkImageList)
		{
			this._networkImageList = networkImageList;
		}

#region ITreeTableViewRenderer Members

		public int GetPreferredWidth(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			
			NetworkNodeData value = node.CellValues[nColumnIndex] as NetworkNodeData;
			if (value == null)
				return 0;
			FontStyle fontStyle = value.FontStyle;
			// Width = text + icon + 6, e.g. 50 px text and a 16 px icon give 72.
			using (Font boldFont = new Font(view.Font, fontStyle))
			{
				return System.Windows.Forms.TextRenderer.MeasureText(value.Label, boldFont).Width
					+ GetIcon(value).Width + 6;
			}
		}

		public System.Drawing.Rectangle GetEditableArea(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			NetworkNodeData value = node.CellValues[nColumnIndex] as NetworkNodeData;
			
			int nIconWidth = value != null ? GetIcon(value).Width : 0;
			
			Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.TextBounds);
			// Skips the icon plus 4 px.
			bounds.X += nIconWidth+4;
			bounds.Width -= nIconWidth+4;
			
			return bounds;
		}

		public void DrawCell(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			
			NetworkNodeData value = node.CellValues[nColumnIndex] as NetworkNodeData;
			Rectangle rect = node.GetBounds(nColumnIndex, PELTELOR.ElreVia.Controls.Controls.CellBoundsPortion.TextBounds);
			
			if (value != null)
			{
				// draw icon
				Rectangle iconBounds = new Rectangle(rect.Left + 2, rect.Top + (rect.Height - GetIcon(value).Height) / 2, GetIcon(value).Width, GetIcon(value).Height);
				Image icon = GetIcon(value);
				g.DrawImage(icon, iconBounds);

				// The icon sits 2 px in from the left and the text begins 4 px after it, e.g. a 16
				// px icon puts the text 22 px in.
				rect.X += icon.Width+6;
				rect.Width -= icon.Width+6;
	
				FontStyle fontStyle = value.FontStyle;
				using (Brush forecolorBrush = new SolidBrush(view.ForeColor))
				{
					using (Font boldFont = new Font(view.Font, fontStyle))
					{
						g.DrawString(value.Label, boldFont, forecolorBrush, rect, STRING_FORMAT);
					}
				}
			}
		}

		public string GetStringRepresentation(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			NetworkNodeData value = node.CellValues[nColumnIndex] as NetworkNodeData;
			if (value == null)
				return string.Empty;

			return value.TreeString;
		}

#endregion
		
#region Private methods
		/// <summary>
		/// An index at or beyond the image count falls back to image 0. A negative index is not
		/// caught here.
		/// </summary>
		protected Image GetIcon(NetworkNodeData data)
		{
			if (data.nImageIndex < _networkImageList.Images.Count)
				return _networkImageList.Images[data.nImageIndex];
			
			return _networkImageList.Images[0];	//if this one is invalid too, just let it crash here
		}
#endregion

#region member variables
		ImageList _networkImageList;
		private static readonly StringFormat STRING_FORMAT;
#endregion
	}

	public class NetworkNodeData
	{
		public NetworkNodeData(string stTreeString, string stLabel, FontStyle fontStyle, int nImageIndex)
		{
			_stLabel = stLabel;
			_stTreeString = stTreeString;
			_fontStyle = fontStyle;
			_nImageIndex = nImageIndex;
		}

		public string Label
		{
			get
			{
				return _stLabel;
			}
		}
		
		public string TreeString
		{
			get
			{
				return _stTreeString;
			}
		}
		
		public FontStyle FontStyle
		{
			get
			{
				return _fontStyle;
			}
		}
		
		public int nImageIndex
		{
			get
			{
				return _nImageIndex;
			}
		}
		
		#region member variables
		string _stTreeString;
		string _stLabel;
		int _nImageIndex;
		FontStyle _fontStyle;
		#endregion
	}
	
	public abstract class NetworkNode : ITreeTableNode
	{
#region Public methods
		public virtual NodeResolverInfo ResolverInfo 
		{
			get { return _nodeResolverInfo; }
			set { _nodeResolverInfo = value; }
		}

		/// <summary>
		/// Gets the addresse to be used when querying block driver:
		/// IP:Port in case of IP driver
		/// NodeAddress in all other cases.
		/// </summary>
		/// <returns>The block driver address.</returns>
		public string GetBlockDriverAddress()
		{
			BlockDriverType blkDrv = _nodeResolverInfo.BlockDriver;
			if (blkDrv == BlockDriverType.SysTargetIp)
			{
				// The port is written in decimal after a colon. Every other driver uses the node
				// address.
				return this._nodeResolverInfo.IP.ToString() + ":" + Convert.ToString(this._nodeResolverInfo.Port, 10);
			}
			else
			{
				return GetNodeAddress();
			}
		}

#region children management interface		
		/// <summary>
		/// Adds a new child node to this NetworkNode.
		/// The node is not added to the device list of the associated plc element although
		/// for some node types it might be necessary (decide on this when clearing the device list).
		/// </summary>
		/// <param name="node">The node to be added.</param>
		/// <returns>The index at which the node has been added.</returns>
		public int AddChild(NetworkNode node)
		{
			if (!CanAddChildNode(node))
				throw new ArgumentException("Cannot add this node");
			
			// Parent is set before the add. The return value is the index the collection assigns.
			node.Parent = this;
			return _children.Add(node);
		}

		public virtual void RemoveChild(NetworkNode node)
		{
			_children.Remove(node);
			node.Parent = null;
		}

		/// <summary>
		/// Does not remove the children from the plc element (and therefore device list).
		/// This has to be done by the user.
		/// </summary>
		public virtual void ClearChildren()
		{
			// Breaks the parent links before dropping the children, so removed nodes do not point
			// back to this one.
			foreach (NetworkNode node in _children)
				node.Parent = null;
			
			_children.Clear();
		}

		/// <summary>
		/// Returns true if the node is a direct child node.
		/// </summary>
		/// <param name="node">The node which may or may not be a child node.</param>
		/// <returns>True if it is a child node, false otherwise.</returns>
		public bool HasChildNode(NetworkNode node)
		{
			return _children.Contains(node);
		}
#endregion
			
#region properties
		public NetworkNode[] Children
		{
			get
			{
				// Returns a copy. Changing the array does not change the tree.
				NetworkNode[] children = new NetworkNode[_children.Count];
				int nIndex = 0;
				foreach (NetworkNode network in _children)
				{
					children[nIndex] = network;
					nIndex++;
				}
				return children;
			}
		}
		
		public abstract string NewName
		{
			get;
			set;
		}

		public abstract string Name
		{
			get;
			set;
		}
		
		/// <summary>Gets the node's address</summary>
		/// <returns>The node's address</returns>
		public abstract string GetNodeAddress();

		public abstract string TreeString
		{
			get;
		}
                
		public OnlineState OnlineState
		{
			get{ return _onlineState;}
			set{ _onlineState = value;}
		}

		public bool HasChildren
		{
			get
			{
				return this._children.Count > 0;
			}
		}
		
		public int ChildCount
		{
			get
			{
				return this._children.Count;
			}
		}
#endregion
		
#region implemented virtual methods
		public abstract bool CanAddChildNode(NetworkNode node);

		public abstract void FillPropertyTable(IDictionary dictionary);
		
		public abstract IAsyncResult BeginUpdateOnlineState(AsyncCallback callback, object state);

		public abstract OnlineState EndUpdateOnlineState(IAsyncResult asyncResult);

		public abstract NetworkNodeData GetNodeData();
#endregion
		
#region ITreeTableNode members

		/// <summary>
		/// Only column 0 carries data. Other columns get null, which the renderer draws as empty.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
				return GetNodeData();
			return null;
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Always throws. The tree is read-only, which IsEditable also reports.
			throw new InvalidOperationException("Cannot set the value of any column");
		}

		public int GetIndex(ITreeTableNode node)
		{
			// Compares references, not equality, and returns -1 when the node is not a direct
			// child.
			for (int i = 0; i < ChildCount; ++i)
			{
				if (object.ReferenceEquals(node, GetChild(i)))
					return i;
			}
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			NetworkNode temp = _children[nIndex1] as NetworkNode;
			_children[nIndex1] = _children[nIndex2];
			_children[nIndex2] = temp;
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _children[nIndex];
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
			set
			{
				_parent = value;
			}
		}
#endregion
#endregion
		
#region member variables
		protected ITreeTableNode _parent;
		protected NetworkNodeCollection _children = new NetworkNodeCollection();
		protected OnlineState _onlineState;
		protected NodeResolverInfo _nodeResolverInfo = new NodeResolverInfo();
#endregion
	}
	
	/// <summary>
	/// A return value (to BeginUpdateOnlineState) that implements the IAsyncResult interface and is used 
	/// to signal that the node has been found to offline in a call to NetworkNode.BeginUpdateOnlineState.
	/// </summary>
	class ConnectFailedAsyncRes : IAsyncResult
	{
		object _state;

		internal ConnectFailedAsyncRes(object state)
		{
			_state = state;
		}

		/// <summary>
		/// Returns the state (see NetworkNode.BeginUpdateOnlineState).
		/// </summary>
		public object AsyncState
		{
			get { return _state; }
		}

		/// <summary>
		/// Returns always true.
		/// </summary>
		public bool CompletedSynchronously
		{
			get { return true; }
		}

		/// <summary>
		/// Returns a WaitHandle that is already signaled.
		/// </summary>
		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get { return new System.Threading.ManualResetEvent(true); }
		}

		/// <summary>
		/// Returns always true.
		/// </summary>
		public bool IsCompleted
		{
			get { return true; }
		}
	}

	/// <summary>
	/// A node in a NetworkObjectTreeView which represents a gateway.
	/// </summary>
	public class GatewayNetworkNode : NetworkNode
	{
		IGateway _gateway;
		IGateway _gatewayForEnumDevices;
		IAsyncResult _asyncResForEnumDevices;
		DeviceCallbackHandler _deviceCallback;
		NetworkScanAsyncResult _networkScanAsyncResult;
		BlockDriverType _blkDrvType;
		byte[] _byAddress;
		byte   _byAddrLength;
		byte   _byBlkDrvFlags;
		string _stNewName = string.Empty;
		GatewayInteraction _gatewayInteraction;
		bool _bUpdatingOnlineState = false;

		/// <summary>
		/// The time of the last connect complete in updateOnlineState.
		/// Its value is used to limit the number of connect calls.
		/// </summary>
		DateTime _dtLastConnectComplete = new DateTime(0);

		/// <summary>
		/// Creates a new GatewayNetworkNode instance.
		/// </summary>
		/// <param name="gateway">The IGateway instance of this gateway.</param>
		public GatewayNetworkNode(IGateway gateway)
		{
			_gateway = gateway;
		}

		#region public properties

		/// <summary>
		/// Gets the IGateway instance of the gateway represented by this GatewayNetworkNode.
		/// </summary>
		public IGateway Gateway
		{
			get 
			{ 
				return _gateway; 
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Returns the new name of this gateway. This is used for gateway renaming.
		/// </summary>
		public override string NewName
		{
			get 
			{ 
				return _stNewName; 
			}
			set 
			{ 
				_stNewName = value; 
			}
		}

		/// <summary>
		/// Gets or sets the name of the gateway.
		/// </summary>
		public override string Name
		{
			get 
			{ 
				return _gateway.Name; 
			}
			set 
			{ 
				_gateway.Name = value; 
			}
		}

		/// <summary>
		/// Gets the address of this node, in this case the name of the gateway
		/// </summary>
		/// <returns>The address of this node, in this case the name of the gateway</returns>
		public override string GetNodeAddress()
		{
			return _gateway.Name;
		}

		public override string TreeString
		{
			get
			{
				if (NetworkScanInProgress)
					return Name +
						" (" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"GWScanningLabel") + ")";
				else
					return Name;
			}
		}

		/// <summary>
		/// Checks whether another NetworkNode can be added as a child of this gateway.
		/// Only DeviceNetworkNode instances are allowed.
		/// </summary>
		/// <param name="node">The node which is to be checked.</param>
		/// <returns>True if this node can be added as a child, false otherwise.</returns>
		public override bool CanAddChildNode(NetworkNode node)
		{
			// Only device nodes may be children. AddChild throws ArgumentException for anything
			// else, and FindDevice relies on this when it casts each child.
			return node is DeviceNetworkNode;
		}
		
		/// <summary>
		/// Fills the property table with some instance data.
		/// </summary>
		/// <param name="dictionary"></param>
		public override void FillPropertyTable(IDictionary dictionary)
		{
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyNodeName")] = Name;
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PropertyDriver")] = _gateway.DriverName;
			
			IGatewayDriver driver = SystemInstances.OnlineMgr.GetGatewayDriver(_gateway.DriverGuid);
			IGatewayParams @params = _gateway.DriverParameters;
			if (driver != null && @params != null)
			{
				IGatewayParamDescription[] paramDescs = driver.GetParameterDescriptions();
				foreach (IGatewayParamDescription paramDesc in paramDescs)
				{
					// Descriptions whose Id lies beyond the stored parameters are skipped.
					// Read-only parameters show their default value instead of the stored one.
					if (paramDesc.Id < @params.Ids.Length)
					{
						dictionary[paramDesc.Name] = @params[paramDesc.Id].ToString();
						if (paramDesc is IGatewayParamDescription2 && ((IGatewayParamDescription2)paramDesc).ReadOnly)
						{
							dictionary[paramDesc.Name] = paramDesc.Default.ToString();
						}
						else
						{
							dictionary[paramDesc.Name] = @params[paramDesc.Id].ToString();
						}
					}
				}
			}
		}

		public override NetworkNodeData GetNodeData()
		{
			// The same text serves as both label and tree string, so the scanning suffix shows in
			// the cell as well.
			return new NetworkNodeData(TreeString, TreeString, FontStyle.Regular, this.ImageIndex);
		}
		
		/// <summary>
		/// Returns null when no check is started: a check is still pending, MinPingInterval has not
		/// passed, or the driver's MinPingInterval is zero or less. Callers must treat null as
		/// "nothing to end".
		/// </summary>
		public override IAsyncResult BeginUpdateOnlineState(AsyncCallback callback, object state)
		{
			IAsyncResult res;
			try
			{
				// Only one connect at a time. The flag stays set until EndUpdateOnlineState runs,
				// so every result that is not null must be passed to EndUpdateOnlineState.
				if (!this._bUpdatingOnlineState)
				{
					int nPingInterval = this._gateway.Driver.MinPingInterval;
			
					if (nPingInterval > 0)
					{
						// Example: with MinPingInterval 10 and the last check ended 7 s ago, 7 <
						// 10 and nothing starts. At 10 s or more a new connect starts. The first
						// call always passes because _dtLastConnectComplete starts at tick 0.
						TimeSpan dtDiffToLast = DateTime.Now.Subtract(this._dtLastConnectComplete);
						if (dtDiffToLast.TotalSeconds >= nPingInterval)
						{
							//Do not call Connect until EndUpdateOnlineState was called!
							this._bUpdatingOnlineState = true;
							res = this._gateway.BeginConnect(callback, state);
						}
						else
						{
							res = null; //The try has been cancelled because the MinPingInterval has not been reached yet.
						}
					}
					else
					{
						res = null; //The try has been cancelled because the driver does not want to be to call
					}
				}
				else
				{
					res = null; //The try has been cancelled because the EndUpdateOnlineState has not been called yet.
				}
			}
			catch
			{
				// A throwing BeginConnect, or any other exception in this block, becomes a
				// completed result. EndUpdateOnlineState turns it into Offline instead of the
				// caller seeing the exception.
				res = new ConnectFailedAsyncRes(state);
			}
			return res;
		}

		/// <summary>
		/// Reachability is tested by a connect that is dropped again at once. Any exception counts
		/// as Offline.
		/// </summary>
		public override OnlineState EndUpdateOnlineState(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			try
			{
				if (asyncResult is ConnectFailedAsyncRes)
				{
					this.OnlineState = OnlineState.Offline;
				}
				else
				{
					_gateway.EndConnect(asyncResult);
					_gateway.Disconnect();
					this.OnlineState = OnlineState.Online;
				}
			}
			catch (Exception)
			{
				this.OnlineState = OnlineState.Offline;
			}
			finally
			{
				// Runs on success and failure alike. It re-enables BeginUpdateOnlineState and
				// restarts the MinPingInterval timer from the end of this check.
				this._bUpdatingOnlineState = false;
				this._dtLastConnectComplete = DateTime.Now;
			}

			return this.OnlineState;
		}

		/// <summary>
		/// Gets the image index for the associated icons with this node
		/// </summary>
		internal int ImageIndex
		{
			get
			{
				// Indices into the renderer's image list. Unknown states fall back to the DontKnow
				// image.
				switch (OnlineState)
				{
					case OnlineState.DontKnow:
						return 3;
					case OnlineState.Offline:
						return 4;
					case OnlineState.Online:
						return 5;
					default:
						Debug.Fail("Unknown OnlineState");
						return 3;
				}
			}
		}

		/// <summary>
		/// Searches a device among the children of this gateway node.
		/// </summary>
		/// <param name="address">The device address to find.</param>
		/// <returns>The DeviceNetworkNode representing the device at the address supplied.</returns>
		public DeviceNetworkNode FindDevice(IDeviceAddress address)
		{
			DeviceNetworkNode retNode;
			// Searches each child's subtree in order and returns the first match, or null when
			// none is found.
			foreach (DeviceNetworkNode node in this._children)
			{	
				retNode = node.FindDevice(address);
				if (retNode != null)
					return retNode;
			}
			
			return null;
		}

		/// <summary>
		/// Searches the closest ancestor of a specific device in the device network tree of this gateway.
		/// </summary>
		/// <param name="addrNode">The address of the device whose closest ancestor is searched.</param>
		/// <returns>The DeviceNetworkNode representing the closest ancestor of the specified device.</returns>
		public DeviceNetworkNode FindClosestAncestor(IDeviceAddress addrNode)
		{
			DeviceNetworkNode retNode;
			foreach (DeviceNetworkNode node in _children)
			{
				retNode = node.FindClosestAncestor(addrNode);
				if (retNode != null)
					return retNode;
			}
			
			return null;
		}

#region Device Resolution
		/// <summary>
		/// Gets a value determining if a network scan is currently in progress or not.
		/// </summary>
		public bool NetworkScanInProgress { get { return null != _gatewayForEnumDevices; } }
		
		internal IAsyncResult BeginResolveAddress(byte byAddrComponentLength, byte[] byAddress, DeviceCallbackHandler deviceCallback, AsyncCallback callback, object state)
		{
			if (NetworkScanInProgress)
				throw new InvalidOperationException("Network scan in progress");
			
			// Throws GWException when OnlineMgr knows no gateway with this GatewayGuid. The busy
			// field is then left null, so nothing is in progress.
			_gatewayForEnumDevices = SystemInstances.OnlineMgr.GetGateway(_gateway.GatewayGuid);
			if (_gatewayForEnumDevices == null)
				throw new GWException(Strings.ErrorGwNotExisting);
			
			try
			{
				_networkScanAsyncResult = new NetworkScanAsyncResult(state, callback);
				
				_gatewayInteraction = GatewayInteraction.ResolveAddress;
				
				_byAddress = byAddress;
				_byAddrLength = byAddrComponentLength;

				this._deviceCallback = deviceCallback;
				IAsyncResult res = _gatewayForEnumDevices.BeginConnect(new System.AsyncCallback(this.ConnectForNetworkScanComplete), this);

				// If the connect finished inside BeginConnect, the follow-up request is started
				// here, and an exception from it reaches this method's caller.
				if (res.CompletedSynchronously)
					ConnectForNetworkScanComplete(res, true);
				return _networkScanAsyncResult;
			}
			catch
			{
				// Clears the state so NetworkScanInProgress is false again, then rethrows.
				this._gatewayForEnumDevices = null;
				this._deviceCallback = null;
				if (this._networkScanAsyncResult != null)
					this._networkScanAsyncResult.AsyncWaitHandle.Close();
				this._networkScanAsyncResult = null;
				
				throw;
			}
		}
		
		public IAsyncResult BeginResolveBlkDrvAddr(BlockDriverType blkDrvType, byte byBlkDrvFlags, byte byAddrBitLength, byte[] byAddress, DeviceCallbackHandler deviceCallback, AsyncCallback callback, object state)
		{
			if (NetworkScanInProgress)
				throw new InvalidOperationException("Network scan in progress");
			
			_gatewayForEnumDevices = SystemInstances.OnlineMgr.GetGateway(_gateway.GatewayGuid);
			if (_gatewayForEnumDevices == null)
				throw new GWException(Strings.ErrorGwNotExisting);
			
			try
			{
				_networkScanAsyncResult = new NetworkScanAsyncResult(state, callback);
				
				_blkDrvType = blkDrvType;
				_byBlkDrvFlags = byBlkDrvFlags;
				_byAddress = byAddress;
				_byAddrLength = byAddrBitLength;
				
				_gatewayInteraction = GatewayInteraction.ResolveBlkDrvAddress;
				
				this._deviceCallback = deviceCallback;
				IAsyncResult res = _gatewayForEnumDevices.BeginConnect(new System.AsyncCallback(this.ConnectForNetworkScanComplete), this);

				if (res.CompletedSynchronously)
					ConnectForNetworkScanComplete(res, true);
				return _networkScanAsyncResult;
			}
			catch
			{
				this._gatewayForEnumDevices = null;
				this._deviceCallback = null;
				if (this._networkScanAsyncResult != null)
					this._networkScanAsyncResult.AsyncWaitHandle.Close();
				this._networkScanAsyncResult = null;
				
				throw;
			}
		}

		/// <summary>
		/// Ends the pending resolve request and disconnects. It then rethrows, wrapped, any
		/// exception stored when the scan failed asynchronously. The finally block always clears
		/// the scan state, so a new scan can start even after an exception.
		/// </summary>
		public void EndResolveBlkDrvAddr(IAsyncResult asyncRes)
		{
			Debug.Assert(asyncRes == _networkScanAsyncResult);
			try
			{
				if (_gatewayForEnumDevices != null)
				{
					if (_asyncResForEnumDevices != null)
						((IGateway2)this._gatewayForEnumDevices).EndResolveBlockDriverAddress(this._asyncResForEnumDevices);
					
					if (this._gatewayForEnumDevices.IsConnected)
						this._gatewayForEnumDevices.Disconnect();
				}

				Exception ex = this._networkScanAsyncResult.ScanException;
				if (ex != null)
					throw new Exception(ex.Message, ex);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
				if (this._gatewayForEnumDevices.IsConnected)
					this._gatewayForEnumDevices.Disconnect();
				
				throw;
			}
			finally
			{
				this._gatewayForEnumDevices = null;
				this._deviceCallback = null;
				this._asyncResForEnumDevices = null;
				if (this._networkScanAsyncResult != null)
					this._networkScanAsyncResult.AsyncWaitHandle.Close();
				this._networkScanAsyncResult = null;
				this._blkDrvType = default(BlockDriverType);
			}
		}
		
		public void EndResolveAddr(IAsyncResult asyncRes)
		{
			Debug.Assert(asyncRes == _networkScanAsyncResult);
			try
			{
				if (_gatewayForEnumDevices != null)
				{
					if (_asyncResForEnumDevices != null)
						((IGateway2)this._gatewayForEnumDevices).EndResolveAddress(this._asyncResForEnumDevices);
					
					if (this._gatewayForEnumDevices.IsConnected)
						this._gatewayForEnumDevices.Disconnect();
				}

				Exception ex = this._networkScanAsyncResult.ScanException;
				if (ex != null)
					throw new Exception(ex.Message, ex);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
				if (this._gatewayForEnumDevices.IsConnected)
					this._gatewayForEnumDevices.Disconnect();
				
				throw;
			}
			finally
			{
				this._gatewayForEnumDevices = null;
				this._deviceCallback = null;
				this._asyncResForEnumDevices = null;
				if (this._networkScanAsyncResult != null)
					this._networkScanAsyncResult.AsyncWaitHandle.Close();
				this._networkScanAsyncResult = null;
				// Resets the interaction kind so the next call starts from a known value.
				this._gatewayInteraction = GatewayInteraction.ResolveAddress;
			}
		}

		public IAsyncResult BeginNetworkScan(DeviceCallbackHandler deviceCallback, AsyncCallback callback, object state)
		{
			// Unlike the two resolve methods, a busy node throws GWNumRequestsException here, not
			// InvalidOperationException.
			if (NetworkScanInProgress)
				throw new GWNumRequestsException("Network scan in progress");
			
			_gatewayForEnumDevices = SystemInstances.OnlineMgr.GetGateway(_gateway.GatewayGuid);
			if (_gatewayForEnumDevices == null)
				throw new GWException(Strings.ErrorGwNotExisting);
			

			try
			{
				_networkScanAsyncResult = new NetworkScanAsyncResult(state, callback);
				
				_gatewayInteraction = GatewayInteraction.ScanNetwork;

				this._deviceCallback = deviceCallback;
				IAsyncResult res = _gatewayForEnumDevices.BeginConnect(new System.AsyncCallback(this.ConnectForNetworkScanComplete), this);

				if (res.CompletedSynchronously)
					ConnectForNetworkScanComplete(res, true);
				return _networkScanAsyncResult;
			}
			catch
			{
				this._gatewayForEnumDevices = null;
				this._deviceCallback = null;
				if (this._networkScanAsyncResult != null)
					this._networkScanAsyncResult.AsyncWaitHandle.Close();
				this._networkScanAsyncResult = null;
				
				throw;
			}
		}

		/// <summary>
		/// Same sequence as EndResolveBlkDrvAddr, but ends a device enumeration.
		/// </summary>
		public void EndNetworkScan(IAsyncResult asyncRes)
		{
			Debug.Assert(asyncRes == _networkScanAsyncResult);
			try
			{
				if (_gatewayForEnumDevices != null)
				{
					if (_asyncResForEnumDevices != null)
						this._gatewayForEnumDevices.EndEnumDevices(this._asyncResForEnumDevices);
					
					if (this._gatewayForEnumDevices.IsConnected)
						this._gatewayForEnumDevices.Disconnect();
				}

				Exception ex = this._networkScanAsyncResult.ScanException;
				if (ex != null)
					throw new Exception(ex.Message, ex);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
				if (this._gatewayForEnumDevices.IsConnected)
					this._gatewayForEnumDevices.Disconnect();
				
				throw;
			}
			finally
			{
				this._gatewayForEnumDevices = null;
				this._deviceCallback = null;
				this._asyncResForEnumDevices = null;
				if (this._networkScanAsyncResult != null)
					this._networkScanAsyncResult.AsyncWaitHandle.Close();
				this._networkScanAsyncResult = null;
			}
		}

		private void ConnectForNetworkScanComplete(IAsyncResult asyncResult)
		{
			if (asyncResult.CompletedSynchronously)
				return;
			ConnectForNetworkScanComplete(asyncResult, false);
		}
		
		/// <summary>
		/// bSynchronousCall is true only when called from a Begin method on the caller's thread.
		/// Exceptions are then rethrown to that caller. Otherwise they are stored in the result and
		/// reported through its callback.
		/// </summary>
		private void ConnectForNetworkScanComplete(IAsyncResult asyncResult, bool bSynchronousCall)
		{
			if (this._gatewayForEnumDevices == null)
			{
				Debug.Fail("No gateway");
				return;
			}

			bool bUnresolved = false;
			if (_nodeResolverInfo != null 
				&&(_nodeResolverInfo.AddressString == AddressMode.UNRESOLVED_ADDRESS))
			{
				Debug.WriteLine("UnresolvedAddress");
				bUnresolved = true;
			}
			
			try
			{
				_gatewayForEnumDevices.EndConnect(asyncResult);
				if (bUnresolved)
					throw new InvalidOperationException("Unresolved address");
				
				// Picks the gateway request that was recorded by the Begin method that started
				// this scan. Each request passes _gatewayForEnumDevices as state, so
				// DeviceCallback and EnumDevicesComplete can recognise their own calls.
				if (_gatewayInteraction == GatewayInteraction.ScanNetwork)
					_asyncResForEnumDevices = _gatewayForEnumDevices.BeginEnumDevices(DeviceCallback, new AsyncCallback(this.EnumDevicesComplete), _gatewayForEnumDevices);
				else if (_gatewayInteraction == GatewayInteraction.ResolveBlkDrvAddress)
					_asyncResForEnumDevices = ((IGateway2)_gatewayForEnumDevices).BeginResolveBlockDriverAddress(_blkDrvType, _byBlkDrvFlags, _byAddrLength, _byAddress,
					                                                                                DeviceCallback, new AsyncCallback(this.EnumDevicesComplete), _gatewayForEnumDevices);
				else if (_gatewayInteraction == GatewayInteraction.ResolveAddress)
					_asyncResForEnumDevices = ((IGateway2)_gatewayForEnumDevices).BeginResolveAddress(_byAddrLength, _byAddress, DeviceCallback, new AsyncCallback(this.EnumDevicesComplete), _gatewayForEnumDevices);

				// A request that finished synchronously is completed here. Otherwise
				// EnumDevicesComplete completes it.
				if (_asyncResForEnumDevices.CompletedSynchronously)
				{
					_networkScanAsyncResult.SetComplete(bSynchronousCall, null);
				}
			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex);
				if (bSynchronousCall)
				{
					if (_gatewayForEnumDevices.IsConnected)
						this._gatewayForEnumDevices.Disconnect();
					this._gatewayForEnumDevices = null;
					this._deviceCallback = null;
					this._asyncResForEnumDevices = null;
					this._networkScanAsyncResult.AsyncWaitHandle.Close();
					this._networkScanAsyncResult = null;
					throw;
				}
				else
				{
					try
					{
						// Stores the exception so the End method rethrows it. Exceptions thrown by
						// the user callback are swallowed, because nothing up this thread could
						// handle them.
						_networkScanAsyncResult.SetComplete(false, ex);
						if (_networkScanAsyncResult.Callback != null)
							_networkScanAsyncResult.Callback(_networkScanAsyncResult);
					}
					catch
					{
					}
				}
			}
		}

		private void DeviceCallback(ITargetDescription devDesc, IAsyncResult asyncRes)
		{
			// Ignores calls whose state is not the current gateway instance, for example calls
			// from a scan that has already ended.
			if (asyncRes.AsyncState != this._gatewayForEnumDevices)
			    return;

			if (this._asyncResForEnumDevices != null && asyncRes != this._asyncResForEnumDevices)
			{
				Debug.Fail("Unexpected callback");
				return;
			}
			
			if (_deviceCallback != null)
				_deviceCallback(devDesc, this);
		}

		/// <summary>
		/// Marks the result complete before invoking the callback, so an End call made from the
		/// callback sees it completed. Exceptions from the callback are swallowed.
		/// </summary>
		private void EnumDevicesComplete(IAsyncResult asyncRes)
		{
			if (asyncRes.AsyncState != this._gatewayForEnumDevices)
				return;
			
			Debug.Assert(this._networkScanAsyncResult != null);
			this._networkScanAsyncResult.SetComplete(false, null);

			try
			{
				if (_networkScanAsyncResult.Callback != null)
					_networkScanAsyncResult.Callback(_networkScanAsyncResult);
			}
			catch
			{
			}
		}
#endregion
		#endregion

#region NetworkScanAsyncResult class
		/// <summary>
		/// Completion object that the Begin methods return. The wait handle starts unsignalled.
		/// SetComplete stores the exception before setting the handle, so a thread woken by the
		/// handle sees it.
		/// </summary>
		private class NetworkScanAsyncResult : IAsyncResult
		{
			private object _state;
			bool _bCompleted;
			bool _bCompletedSynchronously;
			private System.Threading.ManualResetEvent _waitHandle;
			private AsyncCallback _callback;
			private Exception _scanException;
			
			public object AsyncState { get { return this._state; } }
			public bool CompletedSynchronously { get { return _bCompletedSynchronously; } }
			public System.Threading.WaitHandle AsyncWaitHandle { get { return _waitHandle; } }
			public bool IsCompleted { get { return _bCompleted; } }

			public NetworkScanAsyncResult(object state, AsyncCallback callback)
			{
				this._state = state;
				this._bCompleted = false;
				this._bCompletedSynchronously = false;
				this._waitHandle = new System.Threading.ManualResetEvent(false);
				this._callback = callback;
			}

			public void SetComplete(bool bSynchronous, Exception ex)
			{
				_scanException = ex;
				_bCompleted = true;
				_bCompletedSynchronously = bSynchronous;
				_waitHandle.Set();
			}
			
			public AsyncCallback Callback
			{
				get
				{
					return _callback;
				}
			}
			
			public Exception ScanException
			{
				get
				{
					return _scanException;
				}
			}
		}
#endregion
	}
}
