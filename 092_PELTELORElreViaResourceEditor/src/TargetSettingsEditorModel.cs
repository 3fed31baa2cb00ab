/*
 * Shows target settings as a tree/table of sections and their settings, with key, value and
 * default-value columns. Refill discards the current rows and builds one root category node per
 * section. Each category node builds its subsection nodes recursively and then one key node per
 * setting, all inside its constructor. Key nodes pick a check-box or fixed-choice editor and
 * renderer from the setting's access and type. The Value and DefaultValue columns reach these
 * through the Common editor and renderer; everything else uses the text and label defaults.
 */
using System;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.TargetSettings;
using System.Windows.Forms;
using System.Diagnostics;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Tree/table editor model for Target Settings
	/// </summary>
	internal class TargetSettingsEditorModel : AbstractTreeTableModel
	{
		internal TargetSettingsEditorModel()	
		{
			// The Key column is bound directly to the label renderer and text-box editor, so it
			// never consults a node's own editor or renderer; only Value is added with the last
			// argument true.
			UnderlyingModel.AddColumn("Key", HorizontalAlignment.Left, 
			 LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			UnderlyingModel.AddColumn("Value", HorizontalAlignment.Left,
				CommonTreeTableViewRenderer.Common, CommonTreeTableViewEditor.Common, true);

			UnderlyingModel.AddColumn("DefaultValue", HorizontalAlignment.Left,
				CommonTreeTableViewRenderer.Common, CommonTreeTableViewEditor.Common, false);
		}

		internal void Refill(ITargetSettings tarset)	
		{
			// Clearing first means a second Refill replaces the rows instead of adding another
			// copy of every section.
			UnderlyingModel.ClearRootNodes();
			foreach(ITargetSection tsed in tarset.Sections)
				UnderlyingModel.AddRootNode(new TargetSettingsCategoryNode(tsed, tarset, this));
		}

		internal void Clear()	
		{
			UnderlyingModel.ClearRootNodes();
		}
	}

	/// <summary>
	/// Category node in TreeTableEditor
	/// </summary>
	internal class TargetSettingsCategoryNode : ITreeTableNode
	{
		public TargetSettingsCategoryNode(ITargetSection category, ITargetSettings tarset, 
			TargetSettingsEditorModel tsem)
		{
			_category = category;

			// Children are laid out subsections first, then settings. With 2 subsections and 3
			// settings the array has 5 slots: subsections at 0–1 and settings at 2–4.
			_nodes = new ITreeTableNode[ChildCount];
			ITargetSettingList Settings = category.Settings;
			ITargetSectionList Subsections = category.SubSections;

			int nAdded = 0;
			for(; nAdded < Subsections.Count; nAdded++)
			{
				TargetSettingsCategoryNode subnode = new TargetSettingsCategoryNode(Subsections[nAdded], tarset, tsem);
				// Only subsection nodes get their parent set here; root category nodes created by
				// Refill keep a null Parent.
				subnode._parent = this;
				_nodes[nAdded] = subnode;
			}

			// nAdded carries on from the subsection count, so settings fill the slots after the
			// subsections.
			foreach(ITargetSetting tsy in Settings)
				_nodes[nAdded++] = new TargetSettingsKeyNode(tsy, this, tarset, tsem);
		}

		#region ITreeTableNode Members
		public bool HasChildren	
		{
			get 	
			{
				return true;
			}
		}

		public int ChildCount	
		{
			get 	
			{
				return _category.SubSections.Count + _category.Settings.Count;
			}
		}

		public object GetValue(int nColumnIndex)	
		{
			if(nColumnIndex == 0) 
				return _category.Name;

			return "";
		}

		public void SetValue(int nColumnIndex, object value)	
		{
			Debug.Assert(false);
		}

		/// <summary>
		/// Compares by reference; a node that is not a child also yields 0, the same as the first
		/// child.
		/// </summary>
		public int GetIndex(ITreeTableNode node)	
		{
			int i = 0;
			foreach(ITreeTableNode nd in _nodes) 
			{
				if(nd == node)
					return i;
				i++;
			}
			return 0;
		}

		public void SwapChildren(int nIndex1, int nIndex2)	
		{
			return;
		}

		public ITreeTableNode GetChild(int nIndex)	
		{
			return _nodes[nIndex];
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
		}
		#endregion

		#region Fields
		// additional Fields
		private ITargetSection _category;
		private ITreeTableNode[] _nodes;
		private ITreeTableNode _parent;
		#endregion
	}

	/// <summary>
	/// Tree/table node for target setting keys
	/// </summary>
	internal class TargetSettingsKeyNode : IGenericTreeTableNode
	{
		public TargetSettingsKeyNode(ITargetSetting tarsky, TargetSettingsCategoryNode tarsetcnode, 
			ITargetSettings tarset, TargetSettingsEditorModel tsem)
		{
			_tarsky = tarsky;
			_tarsetcnode = tarsetcnode;
			_model = tsem;

			// Only read-write settings can get their own editor and renderer. Read-only settings
			// and unhandled types keep null, so the Common dispatch falls back to the text box and
			// label.
			if(_tarsky.Access == TargetSettingAccess.A_READWRITE)	
			{
				switch(_tarsky.Type)	
				{
					case SettingType.ST_BOOL:
						_treeed = CheckBoxTreeTableViewEditor.CheckBox;
						_treerenderer = CheckBoxTreeTableViewRenderer.CheckBox;
						break;

					case SettingType.ST_ENUM:
						// When GetEnumType returns null there is no choice list, and the node
						// falls back to the defaults like any other type.
						_stEnumValues = tarset.GetEnumType(tarsky.TypeName);
						if(_stEnumValues != null)	
						{
							_treeed = new FixedChoiceTreeTableViewEditor(_stEnumValues);
							_treerenderer = new FixedChoiceTreeTableViewRenderer(_stEnumValues);
						}
						else	
						{
							_treeed = null;
							_treerenderer = null;
						}
						break;

					default:
						_treeed = null;
						_treerenderer = null;
						break;
				}
			}
			else	
			{
				_treeed = null;
				_treerenderer = null;
			}
		}

		#region ITreeTableNode Members
		public bool HasChildren	
		{
			get 	
			{
				return false;
			}
		}

		public int ChildCount	
		{
			get 	
			{
				return 0;
			}
		}

		public object GetValue(int nColumnIndex)	
		{
			switch(nColumnIndex)	
			{
				case NAME_INDEX:
					return _tarsky.Name;

				case VALUE_INDEX:

					// For an enum with a choice list, the value cell is the position of the
					// default value's text in that list. For example, values Low, High with
					// default High give 1. If nothing matches, the raw default value is returned.
					if(_tarsky.Type == SettingType.ST_ENUM && _stEnumValues != null)	
					{
						int nCnt = 0;
						foreach(string stEnumVal in _stEnumValues)	
						{
							if(stEnumVal == _tarsky.DefaultValue.ToString())	
							{
								return nCnt;
							}
							nCnt++;
						}
					}

					return _tarsky.DefaultValue;

				case DEFAULT_VALUE_INDEX:

					return _tarsky.DefaultValue;
			}
			return null;
		}

		public void SetValue(int nColumnIndex, object value)	
		{
		}

		public int GetIndex(ITreeTableNode node)	
		{
			return 0;
		}

		public void SwapChildren(int nIndex1, int nIndex2)	
		{
			// no children - so nothing to do
			return;
		}

		public ITreeTableNode GetChild(int nIndex)	
		{
			return null;
		}

		public bool IsEditable(int nColumnIndex)	
		{
			return false;
		}

		public ITreeTableNode Parent	
		{
			get	
			{
				return _tarsetcnode;
			}
		}
		#endregion

		#region IGenericTreeTableNode Members
		public ITreeTableViewEditor TreeTableViewEditor	
		{
			get	
			{
				return _treeed;
			}
		}

		public ITreeTableViewRenderer TreeTableViewRenderer	
		{
			get	
			{
				return _treerenderer;
			}
		}
		#endregion

		#region Members
		private const int NAME_INDEX = 0;
		private const int VALUE_INDEX = 1;
		private const int DEFAULT_VALUE_INDEX = 2;

		private ITargetSetting _tarsky;
		private TargetSettingsCategoryNode _tarsetcnode;
		private ITreeTableViewEditor _treeed;
		private ITreeTableViewRenderer _treerenderer;
		private TargetSettingsEditorModel _model;
		private string[] _stEnumValues;
		#endregion
	}
}
