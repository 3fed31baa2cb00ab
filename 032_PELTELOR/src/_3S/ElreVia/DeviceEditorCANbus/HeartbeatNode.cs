using System;
using System.Collections;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	/// <summary>
	/// Für TreeViewModel ist HeartbeatNode eine Klasse die die für die Darstellung des Baum notwendige Informationen enthält
	/// Implementierung des TreeTableModel-Interfaces
	/// </summary>
	internal class HeartbeatNode: ITreeTableNode
	{
		/// <summary>Spaltenindex für die Spalte, die die Checkbox für die Auswahl der Parameter enthält</summary>
		public const int COLUMN_ENABLE = 0;
		/// <summary>Spaltenindex für die Spalte, die die NodeID enthält</summary>
		public const int COLUMN_NODEID = 1;
		/// <summary>Spaltenindex für die Spalte, die die HeartbeatTime enthält</summary>
		public const int COLUMN_GUARDTIME = 2;

		private HeartbeatProperties _node;
		/// <summary>Heartbeatparameter</summary>
		public HeartbeatProperties ItemData { get { return _node; } }

		private HeartbeatSelectModel _model;
		private ArrayList _children = new ArrayList();
		private HeartbeatNode _root;
		private HeartbeatNode _parent;

		private int _iHeartBeatDefault = CANConstants.CAN_HEARTBEATTIME_DEFAULT;
        /// <summary>Defaultwert für die Heartbeatzeit (wird angezeigt, sowie die Checkbox ausgewählt ist)</summary>
        public int HeartBeatDefault { get { return _iHeartBeatDefault; } set { _iHeartBeatDefault = value; } }

		private int _iNodeIDDefault;
        /// <summary>Defaultwert für die NodeID (wird angezeigt, sowie die Checkbox ausgewählt ist)</summary>
        public int DefaultNodeID { get { return _iNodeIDDefault; } set { _iNodeIDDefault = value; } }

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="item">Daten</param>
		/// <param name="model">Model, welches beim Ändern Events verschickt</param>
		/// <param name="parent">Übergeordneter Baumeintrag</param>
		public HeartbeatNode(HeartbeatProperties item, HeartbeatSelectModel model, HeartbeatNode parent)
		{
			// A node without a parent is the root and points _root at itself. A node with a parent
			// adds itself to that parent's child list, so the tree is built by creating the parent
			// before its children.
			if(parent == null)
				_root = this;
			else
				parent._children.Add(this);
			
			_node = item;
			_model = model;
			_parent = parent;
		}


		#region Implementation of ITreeTableNode

		/// <summary>
		/// Anzahl der Untereinträge
		/// </summary>
		public int ChildCount { get { return _children.Count; } }

		/// <summary>
		/// Untereintrag mit dem übergebenen Index
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			// Only an index past the end returns null. A negative index still throws from the
			// ArrayList.
			if(nIndex < _children.Count)
				return (ITreeTableNode)_children[nIndex];
			else
				return null;
		}

		/// <summary>
		/// gibt ein Objekt zurück, dessen ToString()-Methode den Text der Zelle für die gewünschte Spalte (Spaltenindex) liefert
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			SystemInstances.LanguageModelMgr.GetConverterToIEC(
                true, true, DisplayMode.Displayable);
			
			switch(nColumnIndex)
			{
				case COLUMN_ENABLE:
					return _node.bEnabled;
				case COLUMN_NODEID:
					if(_node.bEnabled)
					{
						// A stored node number above 127 is reset to 0 when the cell is displayed,
						// so reading this cell can change the data.
						if(_node.usNodeID < 0 || _node.usNodeID > 127)
							_node.usNodeID = 0;
						return _node.usNodeID;
					}
					else
						return string.Empty;
				case COLUMN_GUARDTIME:
					if(_node.bEnabled)
						return _node.usHeartbeatTime;
					else
						return string.Empty;
				default:
					// Only the three column indices above are valid.
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		/// <summary>
		/// gibt zurück, ob Untereinträge vorhanden sind
		/// </summary>
		public bool HasChildren { get { return ChildCount > 0; } }

		/// <summary>
		/// Übergibt einen neuen Wert für die gewünschte Zelle
		/// Sendet ein ModelChanged-Event, welches zum neuzenichnen des Baumes führt
		/// </summary>
		// siginalize changes
		public void SetValue(int nColumnIndex, object value)
		{
			bool bChanged = false;
			switch(nColumnIndex)
			{
				case COLUMN_ENABLE :
					_node.bEnabled = (bool)value;						// enable node guarding
					// A heartbeat time of 0 marks a node that was never configured, so enabling it
					// fills in both defaults. Re-enabling a node with a nonzero time keeps its
					// values.
					if(_node.bEnabled && _node.usHeartbeatTime == 0)    //new node: set default values
					{
						_node.usHeartbeatTime = (ushort)_iHeartBeatDefault;
                        _node.usNodeID = (ushort)_iNodeIDDefault;
					}
					if(!_node.bEnabled)                                 //disable node guarding
					{
						// Resetting the time to 0 makes the next enable apply the defaults again.
						// The node number is kept.
						_node.usHeartbeatTime = 0;
					}
					bChanged = true;
					break;
					
				case COLUMN_NODEID:
					// The cast requires the boxed value to be exactly a ushort. Unlike the display
					// path, values above 127 are clamped to 127 here, so 200 becomes 127.
					_node.usNodeID = (ushort)value;
					if(_node.usNodeID < 0)
						_node.usNodeID = 0;
					if(_node.usNodeID > 127)
						_node.usNodeID = 127;
					bChanged = true;
					break;
				case COLUMN_GUARDTIME:
					// The time is not range checked beyond what a ushort can hold.
					_node.usHeartbeatTime = (ushort)value;
					bChanged = true;
					break;
			}

			// An unknown column index changes nothing and raises no event.
			if(bChanged)
			{
				_model.RaiseChanged(new TreeTableModelEventArgs(this, _parent != null ? _parent.GetIndex(this) : _model.Sentinel.GetIndex(this), this));
			}
		}

		/// <summary>
		/// gibt den Index eines Untereintrages zurück
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			return _children.IndexOf(node);
		}

		/// <summary>
		/// nicht unterstützt
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// not supported...
		}

		#endregion

		#region Implementation of TreeTableNode

		/// <summary>
		/// gibt zurück ob die Zelle editiert werden kann
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			if(nColumnIndex == COLUMN_ENABLE)
				return true;
			// The node number and time cells are editable only while the row is enabled.
			return _node.bEnabled;
		}

		/// <summary>
		/// Übergeordneter Baumeintrag
		/// </summary>
		public ITreeTableNode Parent { get { return null; } }

		#endregion
		
	}
}
