/*
 * Exposes three add operations of the gateway configuration form (add setting, add sub net, add
 * main net) as commands. Each command reads the form through the static Helper.GatewayConfigForm.
 * It enables itself from the type and state of the form's selected node, shows itself only in
 * context menus while that form exists, and on execution calls the matching Add method on the
 * form. Name, Description and ToolTipText all resolve to one resource string, and LargeIcon reuses
 * SmallIcon. The batch paths share the "gw_config_form" prefix and take no arguments.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    [TypeGuid("{3DCFF463-8241-4096-9A2C-4447417832E9}"), AssociatedOnlineHelpTopic("elrevia.chm::/gw_config_add_setting.htm")]
    public class AddSettingCommand : IStandardCommand
    {
        #region IStandardCommand Members

        /// <summary>
        /// Returns an empty array because ExecuteBatch does not read its arguments.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        #endregion


        #region ICommand Members

        public System.Guid Category
        {
            get { return DeviceCommunicationCommandCategory.COMMUNICATION_CATEGORY; }
        }

        public string Name
        {
            get { return Strings.Command_GW_AddSetting; }
        }

        public string Description
        {
            get { return this.Name; }
        }

        public string ToolTipText
        {
            get { return this.Description; }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return Strings.IconEmpty; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// All five checks must pass: the form exists, a node is selected, that node is not
        /// read-only, the form reports an unused setting for it, and it is a Gateway or SubNet
        /// node. For example, a read-only SubNet node yields false at the second check.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (Helper.GatewayConfigForm != null && Helper.GatewayConfigForm.SelectedNode != null)
                {
                    if (!Helper.GatewayConfigForm.SelectedNode.IsReadOnly)
                    {
                        if (Helper.GatewayConfigForm.IsUnusedSettingAvailable(Helper.GatewayConfigForm.SelectedNode))
                        {
                            if (Helper.GatewayConfigForm.SelectedNode.ConfigType == ConfigNodeType.Gateway || Helper.GatewayConfigForm.SelectedNode.ConfigType == ConfigNodeType.SubNet)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false for any non-context-menu placement, and also when no gateway form is set.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return bContextMenu && Helper.GatewayConfigForm != null;
        }

        public string[] BatchCommand
        {
            get { return new string[] { "gw_config_form", "add_setting" }; }
        }

        /// <summary>
        /// Requires Helper.GatewayConfigForm to be set; the arguments array is not read.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            Helper.GatewayConfigForm.AddSetting();
        }
        /// <summary>
        /// Holds the same value as the TypeGuid attribute on this class, so a change to one must be
        /// made to both.
        /// </summary>
        internal static Guid GUID_ADD_SETTING = new Guid("{3DCFF463-8241-4096-9A2C-4447417832E9}");

        #endregion
    }

    [TypeGuid("{B65BC14D-F685-44C4-8830-C59036EA12E3}"), AssociatedOnlineHelpTopic("elrevia.chm::/gw_config_add_subnet.htm")]
    public class AddSubNetCommand : IStandardCommand
    {
        #region IStandardCommand Members

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        #endregion


        #region ICommand Members

        public System.Guid Category
        {
            get { return DeviceCommunicationCommandCategory.COMMUNICATION_CATEGORY; }
        }

        public string Name
        {
            get { return Strings.Command_GW_AddSubNet; }
        }

        public string Description
        {
            get { return this.Name; }
        }

        public string ToolTipText
        {
            get { return this.Description; }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return Strings.IconNetworkAdapterSubnet; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// Only a selected Gateway node enables this command, so sub nets can be added under a
        /// gateway but not under another sub net or a setting.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (Helper.GatewayConfigForm != null && Helper.GatewayConfigForm.SelectedNode != null)
                {
                    if (Helper.GatewayConfigForm.SelectedNode.ConfigType == ConfigNodeType.Gateway)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return bContextMenu && Helper.GatewayConfigForm != null;
        }

        public string[] BatchCommand
        {
            get { return new string[] { "gw_config_form", "add_sub_net" }; }
        }

        /// <summary>
        /// Requires Helper.GatewayConfigForm to be set; the arguments array is not read.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            Helper.GatewayConfigForm.AddSubNet();
        }
        /// <summary>
        /// Holds the same value as the TypeGuid attribute on this class, so the two must be kept
        /// equal.
        /// </summary>
        internal static Guid GUID_ADD_SUBNET = new Guid("{B65BC14D-F685-44C4-8830-C59036EA12E3}");
        #endregion
    }

    [TypeGuid("{4CE6D9EE-FA9F-4674-885F-0B095C6AD30C}"), AssociatedOnlineHelpTopic("elrevia.chm::/gw_config_add_mainnet.htm")]
    public class AddMainNetCommand : IStandardCommand
    {
        #region IStandardCommand Members

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        #endregion


        #region ICommand Members

        public System.Guid Category
        {
            get { return DeviceCommunicationCommandCategory.COMMUNICATION_CATEGORY; }
        }

        public string Name
        {
            get { return Strings.Command_GW_AddMainNet; }
        }

        public string Description
        {
            get { return this.Name; }
        }

        public string ToolTipText
        {
            get { return this.Description; }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return Strings.IconNetworkAdapter; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// Unlike the other two commands, this one is also enabled when nothing is selected. A main
        /// net can therefore be added at the top level or under a Gateway node, but not under a
        /// SubNet or a setting.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (Helper.GatewayConfigForm != null)
                {
                    if (Helper.GatewayConfigForm.SelectedNode == null || Helper.GatewayConfigForm.SelectedNode.ConfigType == ConfigNodeType.Gateway)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return bContextMenu && Helper.GatewayConfigForm != null;
        }

        public string[] BatchCommand
        {
            get { return new string[] { "gw_config_form", "add_main_net" }; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            Helper.GatewayConfigForm.AddMainNet();
        }
        /// <summary>
        /// Holds the same value as the TypeGuid attribute on this class, so the two must be kept
        /// equal.
        /// </summary>
        internal static Guid GUID_ADD_MAINNET = new Guid("{4CE6D9EE-FA9F-4674-885F-0B095C6AD30C}");

        #endregion


    }

}
