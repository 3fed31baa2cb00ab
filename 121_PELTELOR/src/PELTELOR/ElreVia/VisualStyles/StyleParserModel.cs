/*
 * Supplies the rows of a flat tree-table that asks which visual style updates to apply. A
 * PromptUpdateNode shows one style's name and company, its current version, the first offered
 * version and, in column 3, an editable choice cell. Editing that cell or calling SetNewestVersion
 * stores the choice in the shared UpdateInformation and raises the owning model's change event for
 * that node. PromptUpdateDummyNode is a read-only row that shows the all-up-to-date message.
 * Neither kind has children or a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles
{
	internal class PromptUpdateNode : ITreeTableNode
	{
		private PromptUpdateModel _model;
		private UpdateInformation _updateInformation;
		private string _stTitleAndCompany;

		internal PromptUpdateNode(PromptUpdateModel model, UpdateInformation updateInformation)
		{
			if (model == null) throw new ArgumentNullException("model");
			_model = model;
			if (updateInformation == null) throw new ArgumentNullException("updateInformation");
			_updateInformation = updateInformation;
			// The title cell text is formatted once here, so later changes to the style's name or
			// company are not shown.
			_stTitleAndCompany = string.Format("{0} ({1})", updateInformation.StyleIdent.Name, updateInformation.StyleIdent.Company);
		}

		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0: return _stTitleAndCompany;
				case 1: return _updateInformation.StyleIdent.Version;
				// Column 2 shows element 0 of AvailableUpdateVersions, the same entry
				// SetNewestVersion picks. An empty array gives an empty string.
				case 2: return (_updateInformation.AvailableUpdateVersions.Length > 0) ? (object)_updateInformation.AvailableUpdateVersions[0] : string.Empty;
				// The list holds a do-not-update item at position 0, then one item per version, so
				// item n+1 maps to AvailableUpdateVersions[n]. For example, with versions [2.0,
				// 1.5] and 1.5 selected, nSelection becomes 2. Version's == compares values.
				case 3:
					List<string> items = new List<string>();
					int nSelection = 0;
					items.Add(Strings.DoNotUpdate + "            ");
					for (int n = 0; n < _updateInformation.AvailableUpdateVersions.Length; n++)
					{
						Version tempVersion = _updateInformation.AvailableUpdateVersions[n];
						items.Add(string.Format(Strings.UpdateToVersion, tempVersion));
						if (tempVersion == _updateInformation.SelectedUpdateVersion) nSelection = n + 1;
					}
					return new FixedChoiceCellTreeTableViewCellData(nSelection, items);
				default: throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return nColumnIndex == 3;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			if (nColumnIndex != 3)
				throw new InvalidOperationException("This cell is not editable.");
			if (!(value is FixedChoiceCellTreeTableViewCellData))
				throw new ArgumentException("value");
			FixedChoiceCellTreeTableViewCellData cellData = (FixedChoiceCellTreeTableViewCellData)value;
			// Selection 0 (the do-not-update item) or a value above Items.Count clears the choice.
			// Otherwise Selection-1 indexes the versions, matching the layout from GetValue, so
			// Selection 2 picks AvailableUpdateVersions[1].
			if (cellData.Selection == 0 || cellData.Selection > cellData.Items.Count)
				_updateInformation.SelectedUpdateVersion = null;
			else
				_updateInformation.SelectedUpdateVersion = _updateInformation.AvailableUpdateVersions[cellData.Selection - 1];
			// Notifies the owning model with this node as the changed row.
			_model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		/// <summary>
		/// Selects the first available version. Returns true only when the selection actually
		/// changed and the change event was raised. Returns false when no versions exist or the
		/// first one is already selected.
		/// </summary>
		public bool SetNewestVersion()
		{
			if (_updateInformation.AvailableUpdateVersions.Length > 0
				&& _updateInformation.SelectedUpdateVersion != _updateInformation.AvailableUpdateVersions[0])
			{
				_updateInformation.SelectedUpdateVersion = _updateInformation.AvailableUpdateVersions[0];
				_model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// A row without update data: the all-up-to-date text, empty version cells and an empty choice
	/// list with selection -1. Every cell is read-only, and SetValue throws.
	/// </summary>
	internal class PromptUpdateDummyNode : ITreeTableNode
	{
		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0: return Strings.AllStylesAreUpToDate;
				case 1: return string.Empty;
				case 2: return string.Empty;
				case 3: return new FixedChoiceCellTreeTableViewCellData(-1, new List<string>());
				default: throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}
	}
}
