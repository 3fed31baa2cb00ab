/*
 * Combo-box editor for the conversion type column that selects the entry whose text matches the
 * cell's item. The constructor keeps a copy of the item texts in list order, and GetIndexToSelect
 * compares the cell item's Text against them exactly and case-sensitively.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTable
{
	sealed class ConversionTypeComboBoxTreeTableViewEditor : IconComboBoxTreeTableViewEditor
	{
		string[] _stComboItems;

		internal ConversionTypeComboBoxTreeTableViewEditor(List<IconComboBoxItem> comboBoxItems)
            : base (comboBoxItems)
        {
			_stComboItems= new string[comboBoxItems.Count];

			for (int i = 0; i < comboBoxItems.Count; i++)
			{
				_stComboItems[i] = comboBoxItems[i].Text;
			}	
		}

		/// <summary>
		/// Returns the first matching index. Example: with items "A" and "B", a cell item "B" gives
		/// 1. A value that is not an IconComboBoxItem, has empty text, or matches nothing gives -1.
		/// </summary>
		public override int GetIndexToSelect(Object value)
		{
			int returnIndex = -1;
			if ((value != null) && (value is IconComboBoxItem))
			{
				int i = 0;
				bool bfound = false;
				IconComboBoxItem item = value as IconComboBoxItem;
				if (!string.IsNullOrEmpty(item.Text))
				{
					string stText = item.Text;
					while ((i < _stComboItems.Length) && !bfound)
					{
						if (stText.Equals(_stComboItems[i]))
						{
							bfound = true;
							returnIndex = i;
						}
						else
						{
							i++;
						}
					}
				}
			}
			return returnIndex;
		}

	}
}
