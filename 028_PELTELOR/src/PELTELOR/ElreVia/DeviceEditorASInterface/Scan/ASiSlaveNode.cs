using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	/// <summary>
	/// A scanned slave in the scan table: its address (editable: the new address), its IO and ID codes and
	/// how it stands to the project's slave at its address (new, equal, or another configuration).
	/// </summary>
	internal class ASiSlaveNode : ITreeTableNode
	{
		private readonly SlaveConfig _config;
		private readonly ScanDialogController _controller;
		private readonly ASiSlaveTreeTableModel _model;
		private readonly ITreeTableNode _parent;
		private byte _newAddress;

		internal ASiSlaveNode(SlaveConfig config, ScanDialogController controller, ASiSlaveTreeTableModel model, ITreeTableNode parent)
		{
			_config = config;
			_controller = controller;
			_model = model;
			_parent = parent;
			_newAddress = config.Address;
		}

		internal SlaveConfig Config
		{
			get { return _config; }
		}

		/// <summary>The address the slave is to get (its scanned address until one is entered).</summary>
		internal byte NewAddress
		{
			get { return _newAddress; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public ITreeTableNode Parent
		{
			get { return _parent; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					return ASiAddressParser.Format(_newAddress);
				case 1:
					return _config.IoCode.ToString("X");
				case 2:
					return _config.IdCode0.ToString("X");
				case 3:
					return _config.IdCode1.ToString("X");
				case 4:
					return _config.IdCode2.ToString("X");
				case 5:
					return GetStatus();
			}
			return null;
		}

		/// <summary>New (no project slave at the address), OK (equal), match (the profile is equal) or mismatch.</summary>
		private IconLabelTreeTableViewCellData GetStatus()
		{
			SlaveConfig existing;
			if (!_controller.ExistingSlaves.TryGetValue(_config.Address, out existing))
			{
				return new IconLabelTreeTableViewCellData(ToImage(Icons.Module_New), Strings.moduleNew);
			}
			if (_config.IsAsiConfigEqual(existing))
			{
				return new IconLabelTreeTableViewCellData(ToImage(Icons.Module_Ok), Strings.moduleOk);
			}
			if (_config.IsProfileEqual(existing))
			{
				return new IconLabelTreeTableViewCellData(ToImage(Icons.Module_Match), Strings.moduleOk);
			}
			return new IconLabelTreeTableViewCellData(ToImage(Icons.Module_Error), Strings.moduleMismatch);
		}

		private static Image ToImage(Icon icon)
		{
			return icon != null ? icon.ToBitmap() : null;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return nColumnIndex == 0;
		}

		/// <summary>Takes a new address (a byte the address editor accepted); other values change nothing.</summary>
		public void SetValue(int nColumnIndex, object value)
		{
			if (nColumnIndex == 0 && value is byte)
			{
				_newAddress = (byte)value;
				_controller.AddressManager.SetNewAddress(_config, _newAddress);
			}
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}
	}
}
