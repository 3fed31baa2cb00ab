using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Editor
{
	/// <summary>
	/// Implements the ITreeTableViewEditor interface for editing the column ObservationType (not complete)
	/// </summary>
	/// <remarks>
	/// Editing the column ObservationType:
	/// Uses a combobox to edit the value.
	/// The item to select is determined by comparing the name of the observation type with the texts of the combobox items.
	/// </remarks>
	internal sealed class ObservationTypeComboBoxTreeTableViewEditor : IconComboBoxTreeTableViewEditor
	{
        private string[] _stComboItems;

        internal ObservationTypeComboBoxTreeTableViewEditor(List<IconComboBoxItem> comboBoxItems)
            : base(comboBoxItems)
        {
            // Item texts are taken at construction, in item order, so array indexes match combo
            // box indexes.
            _stComboItems = new string[comboBoxItems.Count];
            for (int j = 0; j < comboBoxItems.Count; j++)
            {
                _stComboItems[j] = comboBoxItems[j].Text;
            }
        }

        /// <summary>
        /// Returns the index of the first item whose text equals the observation type's Name,
        /// compared case-sensitively. Returns -1 for null, for values that are not
        /// IObservationType, and when no item matches.
        /// </summary>
        public override int GetIndexToSelect(object value)
        {
            int nIndex = -1;
            if (null != value && value is IObservationType)
            {
                int i = 0;
                bool bFound = false;

                string stValue = ((IObservationType)value).Name;
                while (i < _stComboItems.Length && !bFound)
                {
                    if (stValue.Equals(_stComboItems[i]))
                    {
                        bFound = true;
                        nIndex = i;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return nIndex;
        }
    }
}
