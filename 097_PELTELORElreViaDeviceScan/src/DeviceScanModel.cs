/*
 * Tree-table model and node types for the device scan view. DeviceScanModel sets up the name and
 * type columns and adds nodes inside a view update bracket. Each DeviceScanNode wraps one
 * ScannedDevice, returns its cell text, decides which cells are editable and writes edits back.
 * Column 0 is the device name, column 1 the device type, and any higher column is served by the
 * device's AdditionalParams entry with the same nColumnIndex. An edit to the type column arrives
 * as a combo-box index, which SetValue turns into a device-description choice before raising a
 * change event.
 */
namespace PELTELOR.ElreVia.DeviceScan {
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Utilities;

class DeviceScanModel : AbstractTreeTableModel {
	private TreeTableView _view;
	public DeviceScanModel(TreeTableView view) {
		_view = view ;

		// Column order must match COLUMN_STATIONNAME (0) and COLUMN_DEVICETYPE (1) in
		// DeviceScanNode, and the renderer's checks for nColumnIndex below 2.
		UnderlyingModel.AddColumn( strings.ColumnDeviceName , HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true );
		// The type column's editor picks a combo box or a text box separately for each row.
		UnderlyingModel.AddColumn (strings.ColumnDeviceType, HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, new DevicesTreeTableViewEditor(this), true);
	}

	public void AddColumn (string stName, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable) {
		UnderlyingModel.AddColumn (stName, alignment, renderer, editor, bEditable);
	}

	public DeviceScanNode AddRootNode (ScannedDevice item) {
		DeviceScanNode node = null;
		try {
			// The try/finally makes sure EndUpdate runs even if creating or adding the node
			// throws.
			_view.BeginUpdate ();
			node = new DeviceScanNode (item, this, null);
			UnderlyingModel.AddRootNode (node);
		}
		finally {
			_view.EndUpdate();
		}
		return node;
	}

	public DeviceScanNode AddChild (ScannedDevice item, DeviceScanNode parent) {
		DeviceScanNode node = null;
		try {
			_view.BeginUpdate ();
			node = new DeviceScanNode (item, this, parent);
			// The node constructor has already appended the node to parent's child list, so
			// GetIndex returns its last position; parent must not be null because GetIndex is
			// called on it.
			RaiseInserted (new TreeTableModelEventArgs(parent, parent.GetIndex(node), node));
		}
		finally {
			_view.EndUpdate();
		}
		return node;
	}

	/// <summary>
	/// Runs outside a BeginUpdate/EndUpdate bracket, unlike the add methods.
	/// </summary>
	public void ClearRootNodes() {
		UnderlyingModel.ClearRootNodes ();
	}

	public TreeTableView View {
		get {
			return _view;
		}
	}
}

class DeviceScanNode : ITreeTableNode {
	private const int COLUMN_STATIONNAME = 0;
	private const int COLUMN_DEVICETYPE = 1;

	private ScannedDevice _node;
	public ScannedDevice ItemData
	{
		get { return _node; }
	}
	private DeviceScanModel _model;
	private DeviceScanNode _root;
	private DeviceScanNode _parent;
    /// <summary>
    /// Cached by GetDevicesEditor, so the description list is read from the device only once per
    /// node.
    /// </summary>
    private MultipleDeviceTreeTableViewEditor _DevicesEditor;

	/// <summary>
	/// Built once and cached. Keys join Id and Version, plus ModuleId for modules. A repeated key
	/// is made unique, so each description keeps its position in the list.
	/// </summary>
	public ITreeTableViewEditor GetDevicesEditor() 
	{
		// Returns null when the device has no descriptions, and DevicesTreeTableViewEditor then
		// falls back to a text box.
		if (_node.DevDescCount > 0)
		{
			if (_DevicesEditor == null)
			{
				// add editor with possible devices, identified by as Device ID and version
				LDictionary<string, string> lDevices = new LDictionary<string, string>(); 
				foreach (IDeviceDescription desc in _node.MultiDevDesc)
				{
					string key, value;
					// Example: Id "A", Version "1.0" and ModuleId "M" give key "A1.0M"; without a
					// module the key is "A1.0", and a second "A1.0" becomes "A1.0#", a third
					// "A1.0##".
					if (desc.DeviceIdentification is IModuleIdentification)
						key = desc.DeviceIdentification.Id + desc.DeviceIdentification.Version + ((desc.DeviceIdentification as IModuleIdentification).ModuleId);
					else
						key = desc.DeviceIdentification.Id + desc.DeviceIdentification.Version;
					// The label has the form "Name (Version)", the same text GetValue shows for
					// the type column, so the combo box can preselect the current entry.
					value = desc.DeviceInfo.Name + " (" + desc.DeviceIdentification.Version + ")";
					if (desc != null)
					{
						while (lDevices.ContainsKey(key))
							key += "#";
						lDevices.Add(key, value);
					}
				}
				// The combo box lists these labels in dictionary order, and its selected index
				// comes back to SetValue as the description index.
				_DevicesEditor = new MultipleDeviceTreeTableViewEditor(lDevices);
			}
			return _DevicesEditor;
		}
		return null;
	}
    
    private LList<ITreeTableNode> _children = new LList<ITreeTableNode>();

	/// <summary>
	/// A child registers itself in its parent's list here, but the model is told only when AddChild
	/// raises the insert event.
	/// </summary>
	public DeviceScanNode(ScannedDevice item, DeviceScanModel model, DeviceScanNode parent) {
		if (parent == null)
			_root = this;	// Root node
		else
			parent._children.Add(this);
		_node = item;
		_model = model;
		_parent = parent;
	}

	#region ITreeTableNode Members
	public object GetValue(int nColumnIndex) {
		switch (nColumnIndex) {
			case COLUMN_STATIONNAME:
				return _node.DeviceName;
			case COLUMN_DEVICETYPE:
				// With more than one description the cell shows the selected description as "Name
				// (Version)"; otherwise it shows the device's plain type text.
				if (_node.DevDescCount > 1)
					return _node.devsdesc.DeviceInfo.Name + " (" + _node.devsdesc.DeviceIdentification.Version + ")";
				else
					return _node.DeviceType;
			default:
				// Uses the first matching parameter with a non-null value; if none is found the
				// cell shows an empty string.
				if(_node.AdditionalParams != null) {
					foreach (DeviceScanAdditionalParameters param in _node.AdditionalParams) {
						if (param.nColumnIndex == nColumnIndex) {
							if (param.stValue != null)
								return param.stValue;
						}
					}
				}
				 return string.Empty;
		}
	}

	public bool HasChildren {
		get {
			return ChildCount > 0;
		}
	}

	public int ChildCount {
		get {
			return _children.Count;
		}
	}

	public void SetValue(int nColumnIndex, object value) {
		bool bChanged= false;
		if (nColumnIndex == COLUMN_STATIONNAME) {
			// The typed name is passed through BuildIecIdentifier, and the result is copied to
			// OriginDevices when that is set.
			_node.DeviceName=ScannedDevice.BuildIecIdentifier((string)value);
			if (_node.OriginDevices != null) 
			{
				_node.OriginDevices.DeviceName = _node.DeviceName;
			}
			bChanged = true;
		}

		if (nColumnIndex == COLUMN_DEVICETYPE && _node.DevDescCount > 1) 
		{
			// value is the int returned by MultipleDeviceTreeTableViewEditor.AcceptEdit; an index
			// outside 0 to DevDescCount-1, such as -1, leaves the type unchanged.
			int nSelIndex = (int)value;
			if (nSelIndex >= 0 && nSelIndex < _node.DevDescCount) 
			{
				// Works out the default name the current description would give:
				// DefaultInstanceName when the info is IDeviceInfo2 and the name is not empty,
				// otherwise DeviceInfo.Name.
				string stOldDefDeviceName = _node.devsdesc.DeviceInfo.Name;
				if (_node.devsdesc.DeviceInfo is IDeviceInfo2) 
				{
					string stTmpDevName = (_node.devsdesc.DeviceInfo as IDeviceInfo2).DefaultInstanceName;
					if (!string.IsNullOrEmpty(stTmpDevName))
						stOldDefDeviceName = stTmpDevName;
				}
				string stOldDeviceName=ScannedDevice.BuildIecIdentifier(stOldDefDeviceName);
				_node.SelectMultiDevDesc(nSelIndex);

				// The name is replaced only if it still equals the old default. Example: a device
				// named "X" under a description whose default is "X" is renamed to the new
				// description's default, while a device renamed to "MyDev" keeps its name.
				if (_node.DeviceName == stOldDeviceName) 
				{
					stOldDefDeviceName = _node.devsdesc.DeviceInfo.Name;
					if (_node.devsdesc.DeviceInfo is IDeviceInfo2) 
					{
						string stTmpDevName = (_node.devsdesc.DeviceInfo as IDeviceInfo2).DefaultInstanceName;
						if (!string.IsNullOrEmpty(stTmpDevName))
							stOldDefDeviceName = stTmpDevName;
					}
					_node.DeviceName= ScannedDevice.BuildIecIdentifier(stOldDefDeviceName);
				}
				// Copies the new ID, type name and device name to OriginDevices.
				if (_node.OriginDevices != null) {
					_node.OriginDevices.DeviceID = _node.devIdent.Id;
					_node.OriginDevices.DeviceType = _node.devsdesc.DeviceInfo.Name;
					_node.OriginDevices.DeviceName = _node.DeviceName;
				}
				bChanged = true;
			}
	        
		}
		if (_node.AdditionalParams != null) 
		{
			foreach (DeviceScanAdditionalParameters param in _node.AdditionalParams) {
				if (param.nColumnIndex == nColumnIndex) {
					// A value that differs marks the parameter as edited, which the renderer shows
					// in italics; an unchanged value is still stored and counts as a change.
					if (param.stValue != value.ToString()) 
					{
						DeviceScanAdditionalInfo info;
						if (!_node.AdditionalInfo.ContainsKey(param))
							info = new DeviceScanAdditionalInfo();
						else
							info = _node.AdditionalInfo[param];
						info.bEdited = true;
						// Storing the entry back also adds a newly created entry to
						// AdditionalInfo.
						_node.AdditionalInfo[param] = info;
					}
					param.stValue = value.ToString();
					bChanged = true;
				}
			}
		}
		// Root nodes report their index from the model's Sentinel and children from their parent.
		// When no column was handled, the cell is treated as read-only and an exception is thrown.
		if (bChanged)
			_model.RaiseChanged(new TreeTableModelEventArgs(this, _parent != null ? _parent.GetIndex(this) : _model.Sentinel.GetIndex(this), this));
		else 
			throw new InvalidOperationException("This cell is read-only.");
	}

	public int GetIndex( ITreeTableNode node ) {
		// Returns -1 when node is not a direct child.
		return _children.IndexOf( node );
	}

	public void SwapChildren(int nIndex1, int nIndex2) {
	}

	public ITreeTableNode GetChild(int nIndex) {
		// An index at or past the child count returns null.
		if (nIndex < _children.Count) {
			return _children[nIndex];
		} else {
			return null;
		}
	}

	public bool IsEditable(int nColumnIndex) {
		if (nColumnIndex == COLUMN_STATIONNAME) {
			// The name is locked when the device reports an error, or when it is linked to a
			// configured device (guidConfig set) that does not match.
			if (_node.bDeviceError || (_node.bDeviceIsEqual == false && _node.guidConfig != System.Guid.Empty))
				return false;
			else
				return true;
		}
		if (nColumnIndex == COLUMN_DEVICETYPE) {
			// The type can only be edited when there is more than one description to choose from,
			// which is also when the renderer draws a drop-down arrow.
			if (_node.DevDescCount > 1)
				return true;
			else
				return false;
		}
		if(_node.AdditionalParams != null) {
			foreach (DeviceScanAdditionalParameters param in _node.AdditionalParams) {
				// A higher column is editable only if a parameter for that column is flagged
				// bEditable.
				if (param.nColumnIndex == nColumnIndex && param.bEditable) {
					return true;
				}
			}
		}
		return false;
	}

	public ITreeTableNode Parent {
		get {
			return _parent;
		}
	}

	#endregion

}

}
