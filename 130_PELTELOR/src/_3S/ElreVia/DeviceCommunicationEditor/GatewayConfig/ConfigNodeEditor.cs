/*
 * Provides the in-place cell editors for the gateway configuration tree table. BeginEdit reads the
 * row's ConfigNodeData from the interface column and picks a WinForms control by its ConfigEditor
 * kind. It fills that control from the row's stored setting and from the default settings found
 * through Helper. AcceptEdit turns the finished control back into a new ConfigNodeData. BeginEdit
 * and AcceptEdit share the static in-edit flag, and the fill methods do nothing unless
 * Helper.GatewayConfigForm has been set beforehand.
 */
using System;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    /// <summary>
    /// implementation of TVL editor ITreeTableViewEditor
    /// </summary>
    public class ConfigNodeEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// One shared instance serves every view; the class has no instance fields, so all per-edit
        /// state lives in the controls it creates and in the static flag.
        /// </summary>
        public static readonly ConfigNodeEditor Singleton = new ConfigNodeEditor();

        /// <summary>
        /// Static, so it is shared by every view using this editor; BeginEdit raises it and
        /// AcceptEdit clears it, and the public property can also overwrite it from outside.
        /// </summary>
        private static bool _bIsInEdit = false;
        public static bool IsInEditOperation { get { return _bIsInEdit; } set { _bIsInEdit = value; } }

        #region IPropertyPageTreeTableViewEditor Members

        /// <summary>
        /// when editing was successful the update is perfomed
        /// </summary>
        public object AcceptEdit(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, System.Windows.Forms.Control control)
        {
            _bIsInEdit = false;
            // The row data is always read from the interface column, whatever column is edited,
            // because that object carries the editor kind, config type, ID and current setting.
            ConfigNodeData data = node.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;

            //update from dialog
            System.Windows.Forms.CheckBox box = control as System.Windows.Forms.CheckBox;
            // Copies every field of the old data except the last, which becomes the new setting. A
            // CheckBox gives bool.ToString, "True" or "False", which bool.TryParse in FillCheckBox
            // reads back; other controls give their Text, e.g. "42" from a NumericUpDown or the
            // chosen or typed combo text.
            return new ConfigNodeData(data.InterfaceType, data.ConfigType, data.ConfigEditor, 
                                        data.NetworkIcon, data.ConfigString, data.ID,
                                        box != null ? box.Checked.ToString() : control.Text);
        }

        /// <summary>
        /// BeginEdit according to the config node editor type
        /// </summary>
        /// <param name="node">node for editing</param>
        /// <param name="nColumnIndex">column index</param>
        /// <param name="cImmediate">immediate edit char</param>
        /// <param name="bEditComplete">? no information about this parameter</param>
        /// <returns></returns>
        public System.Windows.Forms.Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            // Raised before the null check, so it stays set even when no control is returned
            // below.
            _bIsInEdit = true;
            ConfigNodeData data = node.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
            // Without ConfigNodeData in the interface column, or for an editor kind not handled
            // here, the method falls through and returns null.
            if (data != null)
            {
                switch (data.ConfigEditor)
                {
                    case GatewayConfigNodeEditorType.EditorCheckbox:
                        System.Windows.Forms.CheckBox box = new System.Windows.Forms.CheckBox();
                        // The checkbox is placed over the setting column rather than nColumnIndex.
                        FillCheckBox(box, node);
                        return box; //return to use a CheckBox

                    case GatewayConfigNodeEditorType.EditorNumericalUpDown:
                        System.Windows.Forms.NumericUpDown upDown = new System.Windows.Forms.NumericUpDown();
                        FillNumericalUpDownValues(upDown, node, nColumnIndex);
                        return upDown; //return to use a NumericalUpDown

                    case GatewayConfigNodeEditorType.EditorEnum:
                        System.Windows.Forms.ComboBox comboBox = new System.Windows.Forms.ComboBox();
                        // The Enum and DropDown kinds are filled the same way; only their final
                        // combo style differs.
                        FillEnumValues(comboBox, node, nColumnIndex);
                        return comboBox;

                    case GatewayConfigNodeEditorType.EditorDropDown:
                        System.Windows.Forms.ComboBox dropDownBox = new System.Windows.Forms.ComboBox();
                        FillEnumValues(dropDownBox, node, nColumnIndex);
                        // Applied after the fill because FillEnumValues forces DropDownList;
                        // DropDown lets the user type a value that is not in the list.
                        dropDownBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
                        return dropDownBox;

                    case GatewayConfigNodeEditorType.EditorIpAddress:
                        //use system IP control
                        IPAddressControl ipCtrl = new IPAddressControl();
                        // Styling is copied from the view, which must therefore be a Control for
                        // these casts to succeed.
                        ipCtrl.BackColor = ((System.Windows.Forms.Control)node.View).BackColor;
                        ipCtrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                        ipCtrl.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.EditControl);
                        ipCtrl.Font = ((System.Windows.Forms.Control)node.View).Font;
                        ipCtrl.ForeColor = ((System.Windows.Forms.Control)node.View).ForeColor;
                        // Starts from the stored setting text; Tag keeps the row data with the
                        // control.
                        ipCtrl.Text = data.Setting;
                        ipCtrl.Tag = data;
                        return ipCtrl;

                    case GatewayConfigNodeEditorType.EditorPlainText:
                        System.Windows.Forms.TextBox tb = new System.Windows.Forms.TextBox();
                        tb.BackColor = ((System.Windows.Forms.Control)node.View).BackColor;
                        tb.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                        tb.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.EditControl);
                        tb.Font = ((System.Windows.Forms.Control)node.View).Font;
                        tb.ForeColor = ((System.Windows.Forms.Control)node.View).ForeColor;
                        tb.Text = data.Setting;
                        tb.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
                        tb.Tag = data;
                        // Selecting all text means the first keystroke replaces the whole current
                        // value.
                        tb.SelectAll();
                        return tb; //return to use a TextBox

                    default:
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Returning false keeps a single click from starting an edit.
        /// </summary>
        public bool OneClickEdit(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex)
        {
            //double click is needed
            return false;
        }
        #endregion

        #region private FillMethods

        /// <summary>
        /// Sets the checked state from one of two sources chosen by the row's config type, and
        /// leaves it unchecked for any other type.
        /// </summary>
        private void FillCheckBox(System.Windows.Forms.CheckBox box, TreeTableViewNode node)
        {
            if (box != null && node != null && Helper.GatewayConfigForm != null)
            {
                ConfigNodeData data = node.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
                // Bounds come from the setting column, so the box sits there even when another
                // column was clicked.
                box.Bounds = node.GetBounds(Helper.COLUMN_SETTING, CellBoundsPortion.EditControl);

                // A SettingDummy row has no stored value yet, so the default is used, and only
                // when the setting has exactly one default value. For example, ["true"] checks the
                // box, while ["yes"] leaves it unchecked because parsing fails.
                if (data.ConfigType == ConfigNodeType.SettingDummy)
                {
                    IGatewayConfigInterface itf = null;
                    if (Helper.GatewayConfigForm.Interfaces.TryGetValue(data.InterfaceType, out itf))
                    {
                        GatewayDefaultConfigSetting gwDefaultSetting = Helper.FindConfigBySettingName(itf.InterfaceType, data.ID);
                        if (gwDefaultSetting != null && gwDefaultSetting.DefaultValues != null &&
                            gwDefaultSetting.DefaultValues.Count == 1)
                        {
                            bool bChecked = false;
                            if (bool.TryParse(gwDefaultSetting.DefaultValues[0], out bChecked))
                                box.Checked = bChecked;
                            else
                                box.Checked = false;
                        }
                    }
                }
                else
                {
                    // A Setting row uses its stored value. bool.TryParse accepts "True" or "false"
                    // in any case, and anything else leaves the box unchecked.
                    if (data.ConfigType == ConfigNodeType.Setting)
                    {
                        bool bChecked = false;
                        if (bool.TryParse(data.Setting, out bChecked))
                            box.Checked = bChecked;
                        else
                            box.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Configures a NumericUpDown from up to three default values and the stored setting, and
        /// reports any failure through the message service.
        /// </summary>
        private void FillNumericalUpDownValues(System.Windows.Forms.NumericUpDown upDown, TreeTableViewNode node, int nColumnIndex)
        {
            if (node != null && upDown != null && Helper.GatewayConfigForm != null)
            {
                upDown.BackColor = ((System.Windows.Forms.Control)node.View).BackColor;
                upDown.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                upDown.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.EditControl);
                upDown.Font = ((System.Windows.Forms.Control)node.View).Font;
                upDown.ForeColor = ((System.Windows.Forms.Control)node.View).ForeColor;

                ConfigNodeData data = node.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
                if (data == null)
                    return;

                IGatewayConfigInterface itf = null;
                if (Helper.GatewayConfigForm.Interfaces.TryGetValue(data.InterfaceType, out itf))
                {
                    GatewayDefaultConfigSetting gwDefaultSetting = 
                        Helper.FindConfigBySettingName(itf.InterfaceType, data.ID);
                    if (gwDefaultSetting != null)
                    {
                        // The limits are widened to the full int range first, so values fit unless
                        // the defaults narrow them.
                        upDown.Minimum = new decimal(int.MinValue);
                        upDown.Maximum = new decimal(int.MaxValue);
                        // When the setting does not allow custom user values, the text part of the
                        // control is read-only.
                        upDown.ReadOnly = !gwDefaultSetting.AllowCustomUserValues;

                        int value = 0;

                        try
                        {
                            //take defaults
                            if (gwDefaultSetting.DefaultValues != null && gwDefaultSetting.DefaultValues.Count == 3)
                            {
                                if (int.TryParse(gwDefaultSetting.DefaultValues[0], out value))
                                    upDown.Minimum = value;

                                if (int.TryParse(gwDefaultSetting.DefaultValues[1], out value))
                                    upDown.Maximum = value;

                                if (int.TryParse(gwDefaultSetting.DefaultValues[2], out value) && 
                                    data.ConfigType == ConfigNodeType.SettingDummy)
                                    upDown.Value = value;
                            }

                            //overwrite values by configuration
                            if (int.TryParse(data.Setting, out value) && data.ConfigType == ConfigNodeType.Setting)
                                upDown.Value = value;
                        }
                        catch (Exception ex)
                        {
                            // After an error the control is still returned, keeping whatever
                            // properties were set before the exception.
                            SystemInstances.Engine.MessageService.Error(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the combo with candidate names or values chosen by the row's config type, then
        /// picks the initial selection.
        /// </summary>
        private void FillEnumValues(System.Windows.Forms.ComboBox comboBox, TreeTableViewNode node, int nColumnIndex)
        {
            if (node != null && comboBox != null && Helper.GatewayConfigForm != null)
            {
                // The combo is forced to a pick-only list, and it uses the Item bounds portion
                // instead of EditControl.
                comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                comboBox.BackColor = ((System.Windows.Forms.Control)node.View).BackColor;
                comboBox.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Item);
                comboBox.Font = ((System.Windows.Forms.Control)node.View).Font;
                comboBox.ForeColor = ((System.Windows.Forms.Control)node.View).ForeColor;

                ConfigNodeData data = node.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
                if (data == null)
                    return;

                // On a MainNetDummy row, block-driver interfaces are offered as main-net
                // candidates.
                if (data.ConfigType == ConfigNodeType.MainNetDummy)
                {
                    foreach (IGatewayConfigInterface itf in Helper.GatewayConfigForm.Interfaces.Values)
                    {
                        // The flag is reset for each interface and is set only when the interface
                        // is itself a TcpDrv and some online router's main net already uses a
                        // TcpDrv driver. Only that interface is then left out; other ICmpBlkDrv
                        // interfaces are always added.
                        bool bTcpDrvFound = false;
                        if (typeof(TcpDrv).IsAssignableFrom(itf.GetType()))
                        {
                            foreach (CmpRouterInstance router in Helper.GatewayController.OnlineRouterInstances)
                            {
                                if (router.MainNet != null && router.MainNet.Driver != null &&
                                    typeof(TcpDrv).IsAssignableFrom(router.MainNet.Driver.GetType()))
                                {
                                    bTcpDrvFound = true;
                                    break;
                                }
                            }
                        }

                        //allow all types of Lwb interfaces (but not TcpDrv, it is the subnet...)
                        if (itf is ICmpBlkDrv)
                        {
                            if(!bTcpDrvFound)
                                comboBox.Items.Add(itf.HumanReadableName);
                        }
                    }
                }
                else if (data.ConfigType == ConfigNodeType.SubNetDummy)
                {
                    // On a SubNetDummy row, every block-driver interface except TcpDrv types is
                    // offered.
                    foreach (IGatewayConfigInterface itf in Helper.GatewayConfigForm.Interfaces.Values)
                    {
                        if (itf is ICmpBlkDrv && !typeof(TcpDrv).IsAssignableFrom(itf.GetType()))
                            comboBox.Items.Add(itf.HumanReadableName);
                    }
                }
                else if (data.ConfigType == ConfigNodeType.SettingDummy)
                {
                    // On a SettingDummy row, the settings of the parent row's interface are
                    // offered, minus those that already appear as sibling rows. A sibling matches
                    // when its ID equals the setting's HumanReadableName.
                    if (node.Parent != null)
                    {
                        ConfigNodeData parentData = node.Parent.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;
                        if (parentData != null)
                        {
                            IGatewayConfigInterface itf = null;
                            if (Helper.GatewayConfigForm.Interfaces.TryGetValue(
                                parentData.InterfaceType, out itf))
                            {
                                foreach (GatewayDefaultConfigSetting setting in itf.InterfaceSettingsAvailable)
                                {
                                    bool bExists = false;
                                    foreach (TreeTableViewNode childNode in node.Parent.Nodes)
                                    {
                                        ConfigNodeData childData =
                                            childNode.CellValues[Helper.COLUMN_INTERFACE] as ConfigNodeData;

                                        if (childData.ID == setting.HumanReadableName)
                                        {
                                            bExists = true;
                                            break;
                                        }
                                    }

                                    if (!bExists)
                                        comboBox.Items.Add(setting.HumanReadableName);
                                }
                            }
                        }
                    }

                    // A placeholder entry keeps the list from being empty; the selection step at
                    // the end then picks it.
                    if (comboBox.Items != null && comboBox.Items.Count == 0)
                    {
                        comboBox.Items.Add(Strings.Error_NothingToAdd);
                    }
                }

                // On a Setting row, every default value is listed and the one equal to the stored
                // setting is selected. For example, defaults ["9600","19200"] with a stored
                // "38400" give three entries, with "38400" appended and selected.
                if (data.ConfigType == ConfigNodeType.Setting)
                {
                    IGatewayConfigInterface itf = null;
                    if (Helper.GatewayConfigForm.Interfaces.TryGetValue(data.InterfaceType, out itf))
                    {
                        GatewayDefaultConfigSetting gwDefaultSetting = Helper.FindConfigBySettingName(itf.InterfaceType, data.ID);
                        string stSelectedConfigString = string.Empty;
                        if (gwDefaultSetting != null)
                        {
                            for (int i = 0; i < gwDefaultSetting.DefaultValues.Count; i++)
                            {
                                comboBox.Items.Add(gwDefaultSetting.DefaultValues[i]);

                                // The comparison is ordinal string equality, so it is
                                // case-sensitive.
                                if (gwDefaultSetting.DefaultValues[i] == data.Setting)
                                    stSelectedConfigString = gwDefaultSetting.DefaultValues[i];
                            }

                            if (stSelectedConfigString != string.Empty)
                            {
                                comboBox.SelectedItem = stSelectedConfigString;
                            }
                            else
                            {
                                // If the stored value is empty and matches no default, nothing is
                                // selected.
                                if (data.Setting != string.Empty)
                                {
                                    comboBox.Items.Add(data.Setting);
                                    comboBox.SelectedItem = data.Setting;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Every other config type starts on the first entry, e.g. the first interface
                    // name or the placeholder.
                    if (comboBox.Items.Count > 0)
                        comboBox.SelectedItem = comboBox.Items[0];
                }
            }
        }
        #endregion
    }
}
