using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Editor
{
	/// <summary>
	/// Implements the ITreeTableViewEditor interface for editing a cell containing a alarm ID
	/// </summary>
	internal sealed class HigherPrioAlarmComboBoxTreeTableViewEditor : ITreeTableViewEditor
	{
        private AlarmTreeTableModel _tableModel = null;

        private TabularComboBox _cb = new TabularComboBox();

        private Font _monospaceFont = new Font(System.Drawing.FontFamily.GenericMonospace, 8, FontStyle.Regular);

        /// <summary>
        /// Creates an intance of HigherPrioAlarmComboBoxTreeTableViewEditor class
        /// </summary>
        internal HigherPrioAlarmComboBoxTreeTableViewEditor(AlarmTreeTableModel tableModel)
        {
            _tableModel = tableModel;
            _cb.DropDownStyle = ComboBoxStyle.DropDownList;
            _cb.DropDown += new EventHandler(_cb_DropDown);
        }

        void _cb_DropDown(object sender, EventArgs e)
        {
            TabularComboBox combobox = (TabularComboBox)sender;
            // The drop-down must fit the icon area, the widest ID and the widest details text.
            // Each outer margin is 20, and the 4 covers the two 2-pixel gaps. For example, IDs up
            // to 60 and details up to 100 give 20 + 60 + 4 + 100 + 20 = 204.
            combobox.DropDownWidth = 20 + combobox.GetMaxWithID(combobox.Font) + 4 + combobox.GetMaxWithDetails(combobox.Font) + 20; // 4 sollte je 2 pro Zeilen entsprechen
        }

        /// <summary>
        /// Returns true when stID is stReferenceID itself, or when following the higher-priority
        /// chain from stID reaches stReferenceID. Choosing such an alarm for stReferenceID would
        /// close a cycle. An empty stID returns false. Example: with A-&gt;B and B-&gt;C,
        /// HasReferenceTo(refs, "A", "C") is true, so A is not offered for C.
        /// </summary>
        private bool HasReferenceTo(Dictionary<string,string> references, string stID, string stReferenceID)
        {
            ///This alarm can not be used as higher priority alarm if the candidates chain reproduce a circle.
            if (string.IsNullOrEmpty(stID))
            {
                return false;
            }

            if (stID.Equals(stReferenceID)) //Not allow self configurate
                return true;

            string stHigherPrioID = null;
            // Each step follows one entry: an alarm's ID maps to the ID it names as higher
            // priority. The walk ends at an alarm that has no entry.
            while (references.TryGetValue(stID, out stHigherPrioID))
            {
                if (stHigherPrioID.Equals(stReferenceID))
                    return true;
                else
                    stID = stHigherPrioID;
            }
            return false;
        }

        /// <summary>
		/// Indicates that editing should start in this cell using the control at the given TreeTableViewNode. 
		/// The value of cImmediate specifies whether editing starts due to a user interaction that should immediately become part of 
		/// the returned control (e.g. due to pressing a character key while the cell is focused, 
		/// provided that cImmediate contains the pressed character in this particular case) 
		/// or whether editing started due to a double-click, or by manually starting editing using the F2 key 
		/// (in both last mentioned cases cImmediate is '\0').
		/// <para>If bEditComplete is set to true in the end of BeginEdit, the editing is considered completed immediately 
		/// and thus, does not occur. Instead, AcceptEdit is called directly after BeginEdit.</para>
		/// </summary>
		/// <param name="node">The TreeTableViewNode containing the value which should be edited</param>
		/// <param name="nColumnIndex">Specifies the column which should be edited</param>
		/// <param name="cImmediate">The character which was pressed to start editing immediately</param>
		/// <param name="bEditComplete">Specifies whether the editing is considered completed in BeginEdit (no character was pressed or the character is invalid for using in edit control)</param>
		/// <returns></returns>
		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (null != node)
			{
                //Current Selected value
                string stValue = node.CellValues[nColumnIndex] as string;
                //The current nodes ID
                string stCurrentAlarmID = node.CellValues[0] as string;

                int nIndexOfCurrentSelection = -1;
                int nIndexCounter = 0;
                
                AlarmTreeTableNode[] nodes = _tableModel.Nodes;
                _cb.Items.Clear();

                _cb.Font = _monospaceFont;
                // _cb font must be monospace in order to work tabular features

                if (null != nodes)
                {
                    //referenced by Key to Value key is the one who uses the value as higher prio 
                    Dictionary<string, string> references = new Dictionary<string, string>();
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        IAlarm alarm = nodes[i].Alarm;
                        if (alarm != null && !string.IsNullOrEmpty(alarm.HigherPrioAlarm))
                        {
                            // Only alarms that already name a higher-priority alarm get an entry.
                            // Each ID may occur only once, since Dictionary.Add throws on a
                            // duplicate key.
                            references.Add(alarm.ID, alarm.HigherPrioAlarm);
                        }
                    }

                    // Index 0 is an empty entry so the user can clear the higher-priority alarm.
                    // Alarm items therefore start at index 1, which is why nIndexCounter is
                    // incremented before it is used as a selection index.
                    _cb.Items.Add(new IconComboBoxItem(string.Empty, null, null));
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        // The edited row itself is never offered.
                        if (!node.Equals(nodes[i]))
                        {
                            IAlarm alarm = nodes[i].Alarm;
                            // Rows without an alarm are skipped, and so are alarms whose chain
                            // leads back to the current alarm.
                            if (alarm != null && !HasReferenceTo(references, alarm.ID, stCurrentAlarmID))
                            {
                                Icon icon = AlarmTreeTableModel.DetermineIcon(alarm.ObservationType);
                                IconComboBoxItem item = new IconComboBoxItem(alarm.ID, icon, alarm);
                                nIndexCounter ++;
                                _cb.Items.Add(item);

                                if (!string.IsNullOrEmpty(stValue) && stValue.Equals(alarm.ID))
                                    nIndexOfCurrentSelection = nIndexCounter;
                            }
                        }
                    }
                }
                TreeTableView view = node.View;
                if (view != null)
                {
                    _cb.BackColor = view.BackColor;
                    _cb.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.VisibleValue);
                    _cb.Font = view.Font;
                    _cb.ForeColor = view.ForeColor;

                    _cb.IntegralHeight = true;
                    // Items.Clear resets the selection, so an empty stored ID, or one not among
                    // the offered alarms, leaves nothing selected.
                    if (-1 < nIndexOfCurrentSelection)  //Select the one as current value
                        _cb.SelectedIndex = nIndexOfCurrentSelection;
                }
			}
			return _cb;
		}

		/// <summary>
		/// Indicates that the editing ist finished and the value changed in the control created in BeginEdit should be read now and returned.
		/// </summary>
		/// <param name="node">The TreeTableViewNode containing the value which has been edited</param>
		/// <param name="control">The control that was returned from BeginEdit before and created used to edit the value</param>
		/// <returns></returns>
		public object AcceptEdit(TreeTableViewNode node, Control control)
		{
			object value = null;
			if (control is ComboBox)
			{
				ComboBox cb = (ComboBox)control;
				// The result is the IAlarm held in Tag, not its ID string. The empty first item
				// has a null Tag, so choosing it yields null.
				if (cb.SelectedItem is IconComboBoxItem)
				{
					IconComboBoxItem item = (IconComboBoxItem)cb.SelectedItem;
                    value = item.Tag;
				}
				else
				{
                    value = null;
				}
			}
			return value;
		}

		/// <summary>
		/// Indicates whether the editor can edit the cell in reaction on a single click or requires a double-click
		/// </summary>
		/// <param name="node">The TreeTableViewNode containing the value which should be edited</param>
		/// <param name="nColumnIndex">Specifies the column which should be edited</param>
		/// <returns></returns>
		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			// Editing always needs a double-click.
			return false;
		}
    }
}
