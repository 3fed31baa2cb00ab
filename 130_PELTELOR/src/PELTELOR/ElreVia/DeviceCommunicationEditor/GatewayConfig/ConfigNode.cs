/*
 * Models one node of a gateway configuration tree: a main net, sub net or setting, or a dummy
 * placeholder that the user turns into one of these. The tree-table view never reads a
 * ConfigNode's fields directly: GetValue packs them into a new ConfigNodeData, and SetValue takes
 * a ConfigNodeData back and either stores an edited setting value or converts a dummy into a real
 * node. AddChild enforces the nesting rules in CanAddChildNode and links each child to its parent.
 * ConfigNodeCollection holds the children, and the IsChanged and IsNew flags record what SetValue
 * did.
 */
using System;
using System.Collections;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
	/// <summary>
	/// Snapshot of a node's state, built by ConfigNode.GetValue and handed to the renderer and
	/// editor; SetValue later reads its InterfaceType, ID, ConfigEditor and Setting.
	/// </summary>
	public class ConfigNodeData
	{
		ConfigNodeType _type;
		GatewayConfigNodeEditorType _editor = GatewayConfigNodeEditorType.EditorPlainText;
		Icon _icon;
		
		string _stID = string.Empty;
		string _stSetting = string.Empty;
		string _stConfigString = string.Empty;
		bool _bIsDummy;
		
		GatewayConfigInterfaceType _interface = GatewayConfigInterfaceType.UDP;
		
		internal ConfigNodeData
		            (GatewayConfigInterfaceType interfaceType,
		            	ConfigNodeType type, 
		             GatewayConfigNodeEditorType editor, 
		             Icon icon,
		             string stConfigString,
		             string stID, 
		             string stSetting)
		{
			_type = type;
			_editor = editor;
			_icon = icon;
			_stConfigString = stConfigString;
			_stID = stID;
			_stSetting = stSetting;
			_interface = interfaceType;
			
			// Dummy status is fixed here from the type passed in and is never recomputed, so a
			// snapshot keeps describing the node as it was when GetValue ran.
			if(type == ConfigNodeType.MainNetDummy || type == ConfigNodeType.SubNetDummy || type == ConfigNodeType.SettingDummy) _bIsDummy = true;
		}

		public GatewayConfigInterfaceType InterfaceType { get{ return _interface; }}
		public bool IsDummy { get{ return _bIsDummy; }}
		public ConfigNodeType ConfigType { get { return _type; } }
		internal GatewayConfigNodeEditorType ConfigEditor { get{ return _editor; }}
		
		public Icon NetworkIcon
		{
			get{ return _icon;}
		}
		public string ID
		{
			get{ return _stID; }
		}
		
		public string Setting
		{
			get{ return _stSetting; }
			set{ _stSetting = value; }
		}
		
		public string ConfigString
		{
			get{ return _stConfigString;}
			set{ _stConfigString = value;}
		}
	}
	
	/// <summary>
	/// Tree node whose type can change at run time: SetValue turns MainNetDummy, SubNetDummy and
	/// SettingDummy into MainNet, SubNet and Setting.
	/// </summary>
	public class ConfigNode : ITreeTableNode
	{
		ITreeTableNode _parent;
		ConfigNodeCollection _children = new ConfigNodeCollection();
		
		ConfigNodeType _type;
		GatewayConfigNodeEditorType _editor = GatewayConfigNodeEditorType.EditorPlainText;
		Icon _icon;
		
		string _stID = string.Empty;
		string _stSetting = string.Empty;
		string _stConfigString = string.Empty;
		
		string _stDocumentation = string.Empty;
		
		GatewayConfigInterfaceType _interface;
		
		Guid _uniqueID = Guid.NewGuid();
		Guid _associatedDriverID = Guid.Empty;
		
		bool _bChanged;
		bool _bNew;
		bool _bIsReadOnly;
		
		/// <summary>
		/// Nesting rules: a Setting takes no children, a SubNet takes only Setting or SettingDummy,
		/// and a MainNet takes anything except MainNet or MainNetDummy. Any other type, dummies
		/// included, accepts every child. For example, a SubNet under a MainNet is allowed, but a
		/// MainNet under a MainNet is refused.
		/// </summary>
		public bool CanAddChildNode(ConfigNode node)
		{
			if(_type == ConfigNodeType.Setting) return false;
			if(_type == ConfigNodeType.SubNet && node.ConfigType != ConfigNodeType.SettingDummy && node.ConfigType != ConfigNodeType.Setting)
				return false;
			if(_type == ConfigNodeType.MainNet)
				if(node.ConfigType == ConfigNodeType.MainNetDummy || node.ConfigType == ConfigNodeType.MainNet) return false; else return true;
			return true;
		}
		
		/// <summary>
		/// Leaves the interface at NONE, the config string empty and the associated driver guid at
		/// Guid.Empty.
		/// </summary>
		internal ConfigNode(ConfigNodeType type, 
		                    GatewayConfigNodeEditorType editor, 
		                    Icon icon,
		                    string stID, 
		                    string stSetting)
		{
			_type = type;
			_editor = editor;
			_icon = icon;
			_stID = stID;
			_stSetting = stSetting;
			_interface = GatewayConfigInterfaceType.NONE;
		}
		
		/// <summary>
		/// UniqueParentID is stored as the associated driver guid; when a SettingDummy child is
		/// converted, SetValue passes it to FindConfigInterface to find the online settings.
		/// </summary>
		internal ConfigNode(Guid UniqueParentID,
		                    GatewayConfigInterfaceType interfaceType,
		            		ConfigNodeType type, 
		             		GatewayConfigNodeEditorType editor, 
		             		Icon icon,
		             		string stConfigString,
		             		string stID, 
		             		string stSetting)
		{
			_type = type;
			_editor = editor;
			_icon = icon;
			_stConfigString = stConfigString;
			_stID = stID;
			_stSetting = stSetting;
			_interface = interfaceType;
			_associatedDriverID = UniqueParentID;
		}
		
		/// <summary>
		/// Throws instead of returning a failure code, so GatewayConfigModel.AddNode checks
		/// CanAddChildNode first. Parent is set before the child is added, and the collection's
		/// index is returned; duplicates are not checked.
		/// </summary>
		public int AddChild(ConfigNode node)
		{
			if(!CanAddChildNode(node))
				throw new ArgumentException("Cannot add this node");
			node.Parent = this;
			return _children.Add(node);
		}
		
		/// <summary>
		/// The removed node's Parent is cleared so it no longer points into this tree.
		/// </summary>
		public virtual void RemoveChild(ConfigNode node)
		{
			_children.Remove(node);
			node.Parent = null;
		}

		public virtual void ClearChildren()
		{
			foreach (ConfigNode childNode in _children)
			{
				childNode.Parent = null;
			}
			_children.Clear();
		}
		
		#region ITreeTableNode Member

		/// <summary>
		/// Returns a new array on every call, so changing the array leaves the node's own children
		/// unchanged.
		/// </summary>
		public ConfigNode[] Children
		{
			get { 
				ConfigNode[] childrenNodes = new ConfigNode[_children.Count];
				int n = 0;
				foreach (ConfigNode childNode in _children)
				{
					childrenNodes[n] = childNode;
					n++;
				}
				return childrenNodes; 
			}
		}

		public bool HasChildren { get { return _children.Count > 0; } }

		public int ChildCount { get { return _children.Count; } }

		/// <summary>
		/// The column index is ignored: every column gets a fresh snapshot holding both ID and
		/// Setting, and the renderer picks the field for each column.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			return new ConfigNodeData(_interface, _type, _editor, _icon, _stConfigString, _stID, _stSetting);
		}

		/// <summary>
		/// Only three kinds of edit are accepted: a Setting node's value in the setting column, or
		/// a dummy's interface column, which converts the dummy. Any other type and column pair
		/// reaches the final else and throws.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			if(_type == ConfigNodeType.Setting && nColumnIndex == Helper.COLUMN_SETTING)
			{
				ConfigNodeData data = value as ConfigNodeData;
				GatewayDefaultConfigSetting setting = Helper.FindConfigBySettingName(data.InterfaceType, data.ID);
				// The range check runs only when a default config exists and the editor is a
				// numeric up-down. Then DefaultValues[0] is the minimum and DefaultValues[1] the
				// maximum. For example, with limits 0 and 65535, an entry of 70000 reports an
				// error and returns without storing it.
				if(setting != null && data.ConfigEditor == GatewayConfigNodeEditorType.EditorNumericalUpDown)
				{
					try
					{
						int nMin = -1;
						int nMax = int.MaxValue;
						int nVal = 0;
						
						// If any of the three parses fails, no check is done and the text is
						// stored as entered.
						if(int.TryParse(setting.DefaultValues[0], out nMin) && 
						   int.TryParse(setting.DefaultValues[1], out nMax) && 
						   int.TryParse(data.Setting, out nVal))
						{
							if(nVal < nMin || nVal > nMax)
							{
								string stError = string.Format(Strings.Error_ValueOutOfBounds, data.Setting, nMin.ToString(), nMax.ToString());
								SystemInstances.Engine.MessageService.Error(stError);
								return;
							}
						}
					}
					catch {}
				}
				
				_stSetting = data.Setting;
				_bChanged = true;
				return; //if we are here its a user settings: it must be locked on IP, UDP, Serial 
			}
			// The chosen interface name comes in through data.Setting and becomes the node's ID.
			// If data is null, none of the branches run and the method returns without throwing.
			if(_type == ConfigNodeType.MainNetDummy && nColumnIndex == Helper.COLUMN_INTERFACE)
			{
				ConfigNodeData data = value as ConfigNodeData;
				if(data != null)
				{
					_type = ConfigNodeType.MainNet;
					_stID = data.Setting;
					_icon = Strings.IconNetworkAdapter;
					_interface = Helper.FindInterfaceBySettingName(data.Setting).InterfaceType;
					_stDocumentation = Helper.GetInterfaceDocumentation(_interface);
					_bNew = true;
					return; //if we are here its a user modification because null nodes cannot exist
				}
			}
			else if(_type == ConfigNodeType.SubNetDummy && nColumnIndex == Helper.COLUMN_INTERFACE)
			{
				ConfigNodeData data = value as ConfigNodeData;
				if(data != null)
				{
					_type = ConfigNodeType.SubNet;
					_stID = data.Setting;
					_icon = Strings.IconNetworkAdapterSubnet;
					_interface = Helper.FindInterfaceBySettingName(data.Setting).InterfaceType;
					_stDocumentation = Helper.GetInterfaceDocumentation(_interface);
					_bNew = true;
					return; //if we are here its a user modification because null nodes cannot exist
				}
			}
			else if(_type == ConfigNodeType.SettingDummy && nColumnIndex == Helper.COLUMN_INTERFACE )
			{//we need a new setting editor for the setting
				ConfigNodeData data = value as ConfigNodeData;
				if(data != null)
				{
					_type = ConfigNodeType.Setting;
					_stID = data.Setting;
					_icon = Strings.IconEmpty;
					_interface = data.InterfaceType;
					_bNew = true;
					GatewayDefaultConfigSetting setting = Helper.FindConfigBySettingName(_interface, data.Setting);
					if(setting != null)
					{
						_stID = setting.HumanReadableName;
						_editor = setting.ConfigNodeEditor;
						_stConfigString = setting.ConfigString;
						_stDocumentation = setting.Documentation;
						
						// A value read from the device comes first: the parent's online interface
						// (the online router for a ROUTER parent) is searched for an entry with
						// the same config string. The parent is cast to ConfigNode, which is what
						// AddChild stores.
						if(this.Parent != null)
						{
							IGatewayConfigInterface IGCI = null;
							
							if(((ConfigNode)this.Parent).InterfaceType == GatewayConfigInterfaceType.ROUTER)
								IGCI = Helper.GatewayController.OnlineRouter;
							else
								IGCI = Helper.GatewayController.FindConfigInterface(((ConfigNode)this.Parent).InterfaceType, ((ConfigNode)this.Parent).AssociatedDriverGuid);
							
							if(IGCI != null && IGCI.InterfaceSettingsOnline != null)
							{
								foreach(GatewayOnlineConfigSetting setting2 in IGCI.InterfaceSettingsOnline)
								{
									if(setting2.ConfigString == setting.ConfigString)
									{
										_stSetting = setting2.Value;
										return;
									}
								}
							}
						}
						//if we get here, we havent got default values!
						if(setting.DefaultValues != null && setting.DefaultValues.Count > 0)
						{
							// With three defaults and a numeric editor, [0] and [1] are the limits
							// used by the range check above, so [2] is the starting value.
							if(setting.DefaultValues.Count == 3 && (this._editor == GatewayConfigNodeEditorType.EditorNumericalUpDown || this._editor == GatewayConfigNodeEditorType.EditorCheckbox))
							{
								_stSetting = setting.DefaultValues[2]; //(ip-default for ip-setting is 2 ,udp-default for udp-setting is 2 ...lol)
								return;
							}
							_stSetting = setting.DefaultValues[0];
						}
						else
							_stSetting = string.Empty; //zB IP_Address-InterfaceSetting
						
						return; //if we are here we have a new configString and must expect a valid value!
					}
					// If no default config has that name, the node stays a Setting marked new, and
					// the error text is shown as its ID.
					_stID = Strings.Error_InvalidConfigSetting;
				}
			}
			else
				throw new InvalidOperationException(Strings.ColumnIsReadOnly);
		}

		/// <summary>
		/// Compares by reference, not by Equals, and returns -1 when the node is not a child.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			for (int i = 0; i < this.ChildCount; ++i)
			{
				if (ReferenceEquals(node, GetChild(i)))
				{
					return i;
				}
			}
			return -1;
		}

        /// <summary>
        /// Swaps the two entries in place and raises no model event; an index out of range fails in
        /// the collection indexer.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
							ConfigNode tempNode = _children[nIndex1];
                            _children[nIndex1] = _children[nIndex2];
                            _children[nIndex2] = tempNode;
        }
		public ITreeTableNode GetChild(int nIndex)
		{
			return _children[nIndex];
		}

		/// <summary>
		/// Follows SetValue's branches: the interface column is editable only on dummies and the
		/// setting column only on Setting nodes, and IsReadOnly overrides both.
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			if(_bIsReadOnly)
				return false;
			
			if(nColumnIndex == Helper.COLUMN_INTERFACE && (
			   _type == ConfigNodeType.MainNetDummy ||
			   _type == ConfigNodeType.SettingDummy ||
			   _type == ConfigNodeType.SubNetDummy	))  return true; //user can change them
			
			if(nColumnIndex == Helper.COLUMN_SETTING && _type == ConfigNodeType.Setting) return true; //user can change them
			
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

		/// <summary>
		/// SetValue sets this after storing an edited setting value and never clears it; the setter
		/// lets other code reset it.
		/// </summary>
		internal bool IsChanged
		{
			get
			{
				return _bChanged;
			}
			set
			{
				_bChanged = value;
			}
		}
		/// <summary>
		/// SetValue sets this when it converts a dummy into a real node.
		/// </summary>
		internal bool IsNew
		{
			get
			{
				return _bNew;
			}
			set
			{
				_bNew = value;
			}
		}
		
		internal bool IsReadOnly
		{
			get
			{
				return _bIsReadOnly;
			}
			set
			{
				_bIsReadOnly = value;
			}
		}
		
		public string Documentation
		{
			get
			{
				return _stDocumentation;
			}
			set
			{
				_stDocumentation = value;
			}
		}
			
		#endregion
		
		
		public GatewayConfigInterfaceType InterfaceType
		{
			get
			{
				return _interface;
			}
		}
		public ConfigNodeType ConfigType
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
		
		internal GatewayConfigNodeEditorType ConfigEditorType
		{
			get
			{
				return _editor;
			}
			set
			{
				_editor = value;
			}
		}
		
		/// <summary>
		/// Created once per instance; GatewayConfigModel.RemoveNode matches children by this value
		/// before it falls back to a reference search.
		/// </summary>
		internal Guid UniqueInstanceObjectGuid
		{
			get
			{
				return this._uniqueID;
			}
		}
		
		internal string ConfigString
		{
			get
			{
				return _stConfigString;
			}
			set
			{
				_stConfigString = value;
			}
		}
		
		internal Guid AssociatedDriverGuid
		{
			get
			{
				return this._associatedDriverID;
			}
			set
			{
				_associatedDriverID = value;
			}
		}
	}
	/// <summary>
	/// Typed list over CollectionBase; the indexer casts each entry back to ConfigNode.
	/// </summary>
	public class ConfigNodeCollection : CollectionBase
   	{
		public ConfigNode this[int nIndex]
		{
			get
			{
				return (ConfigNode) List[nIndex];
			}
			set
			{
				List[nIndex] = value;
			}
		}
		
		public int Add(ConfigNode value)
		{
			return List.Add(value);
		}
		
		public bool Contains(ConfigNode value)
		{
			return List.Contains(value);
		}
		
		public int IndexOf(ConfigNode value)
		{
			return List.IndexOf(value);
		}
		
		public void Insert(int nIndex, ConfigNode value)
		{
			List.Insert(nIndex,value);
		}
		
		public void Remove(ConfigNode value)
		{
			List.Remove(value);
		}
		
	}
	
	
}
