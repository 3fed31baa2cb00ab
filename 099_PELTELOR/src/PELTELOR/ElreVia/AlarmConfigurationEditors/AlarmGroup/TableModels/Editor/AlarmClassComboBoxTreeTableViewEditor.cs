/*
 * Fills an icon combo box cell editor with alarm classes and finds the entry that matches a cell's
 * current alarm class by name. SetAlarmClasses rebuilds both the combo items and a parallel list
 * of their texts, and GetIndexToSelect searches that list, so the two stay index-aligned.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Editor
{
    internal sealed class AlarmClassComboBoxTreeTableViewEditor : IconComboBoxTreeTableViewEditor
    {
        List<string> _lstComboItems = null;

        internal AlarmClassComboBoxTreeTableViewEditor(List<IconComboBoxItem> comboBoxItems) :
            base(comboBoxItems)
        {
        }

        internal void SetAlarmClasses(IAlarmClassObject[] alarmClasses)
        {
            // Both lists are rebuilt together on every call, so an index in _lstComboItems equals
            // the index of the same entry in _cb.Items.
            _lstComboItems = new List<string>();
            _cb.Items.Clear();

            if (alarmClasses != null)
            {
                for (int i = 0; i < alarmClasses.Length; i++)
                {
                    IconComboBoxItem cbe = new IconComboBoxItem(
                        alarmClasses[i].MetaObject.Name,
                        AlarmTreeTableModel.DetermineIcon(alarmClasses[i]),
                        alarmClasses[i]);

                    _lstComboItems.Add(cbe.Text);
                    _cb.Items.Add(cbe);
                }
            }
        }

        /// <summary>
        /// Returns -1 for null, for values that are not IAlarmClassAdapter, or if SetAlarmClasses
        /// has not run. Otherwise it returns the first exact, case-sensitive name match; for
        /// example, Name "Warning" against the list ["Error", "Warning"] gives 1.
        /// </summary>
        public override int GetIndexToSelect(object value)
        {
            int iIndexToSelect = -1;
            if (value != null && value is IAlarmClassAdapter && _lstComboItems != null)
            {
                int iIndex = 0;
                bool bFound = false;
                string stComp = ((IAlarmClassAdapter)value).Name;
                while (iIndex < _lstComboItems.Count && !bFound)
                {
                    if (stComp.Equals(_lstComboItems[iIndex]))
                    {
                        bFound = true;
                        iIndexToSelect = iIndex;
                    }
                    else
                    {
                        ++iIndex;
                    }
                }
            }
            return iIndexToSelect;
        }

    }
}
