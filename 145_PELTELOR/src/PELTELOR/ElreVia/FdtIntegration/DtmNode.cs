/*
 * Parent row for one communication DTM, built from a CommDtmInfo. Columns 0 to 3 show device name,
 * DTM name, vendor and version, and each channel in info.Channels becomes a ChannelNode child.
 * AddChild links each child back to this node, which is how a selected channel finds its DTM's
 * GUID.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using OEMFDTContainer.Runtime;

namespace PELTELOR.ElreVia.FdtIntegration
{
	public class DtmNode : ITreeTableNode
	{
		#region Variablen
		private string _stDeviceName = string.Empty;
		private string _stDtmName = string.Empty;
		private string _stVendor = string.Empty;
		private string _stVersion = string.Empty;
		private Guid _objectGuid = Guid.Empty;
		private List<ChannelNode> _channels = new List<ChannelNode>();
		#endregion
		#region Konstruktor
		public DtmNode(CommDtmInfo info)
		{
			_stDeviceName = info.DeviceName;
			_objectGuid = info.ObjectGuid;
			_stDtmName = info.DtmName;
			_stVendor = info.Vendor;
			_stVersion = info.Version;
			// Children follow the key enumeration order of info.Channels.
			foreach (string stChannel in info.Channels.Keys)
			{
				string stProtocol = string.Empty;
				BusProtocolInfo[] protocols = null;
				// Protocol names are joined with a trailing space after each, e.g. names A and B
				// give "A B "; a channel with no protocols gets empty text.
				if (info.Channels.TryGetValue(stChannel, out protocols))
				{
					foreach (BusProtocolInfo protocol in protocols)
					{
						stProtocol += protocol.HumanReadableName + " ";
					}
				}
				ChannelNode node = new ChannelNode(stChannel, stProtocol);
				AddChild(node);
			}
		}
		#endregion
		#region Methoden
		public int AddChild(ChannelNode channel)
		{
			channel.Parent = this;
			_channels.Add(channel);
			// Returns the new child count, e.g. 1 after the first channel.
			return ChildCount;

		}
		#endregion

		#region Properties
		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}
		#endregion
		#region ITreeTableNode Member
		public int ChildCount
		{
			get
			{
				return _channels.Count;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// Indexes _channels directly, so any index outside 0 to ChildCount-1 throws
			// ArgumentOutOfRangeException.
			return _channels[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					return _stDeviceName;
				case 1:
					return _stDtmName;
				case 2:
					return _stVendor;
				case 3:
					return _stVersion;
			}
			// Any column past 3 shows empty text.
			return string.Empty;
		}

		public bool HasChildren
		{
			get
			{
				return (_channels.Count > 0);
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				// Always a root node.
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			switch (nColumnIndex)
			{
				case 0:
					_stDeviceName = (string)value; break;
				case 1:
					_stDtmName = (string)value; break;
				case 2:
					_stVendor = (string)value; break;
				case 3:
					_stVersion = (string)value; break;
			}
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion
	}

}
