/*
 * Shows and edits what the selected network node offers. UpdateControlStates refills the read-only
 * detail box from the node's property table and enables buttons by node kind, online state and
 * gateway scan state. The filter and sorting combo boxes map to enum values. Their handlers write
 * the choice into the device's communication settings and save the editor, then rebuild the model
 * through FilterNetworkModel and reorder it through SortNetworkModel. CommSettingsFilterPassed is
 * the test the scan callbacks apply to each reported target, against the identification held in
 * _deviceIdentToMatch. The handlers do nothing while the static s_bInUpdate flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region Partial DeviceCommunicationEditor Class

	public partial class CommunicationPage
	{
		/// <summary>
		/// Bold variant of the page font. UpdateControlStates creates it on first use and reuses it
		/// on later refreshes.
		/// </summary>
		private Font _fontBold;

		#region Controlling

        /// <summary>
        /// Gateways tracked for updates. DeleteSelectedDevice removes a gateway from this list
        /// together with its model entry.
        /// </summary>
        private GatewayUpdateItemList _gatewayUpdateItemList = new GatewayUpdateItemList();

		/// <summary>
		/// Returns the model node behind the first selected row, or null when nothing is selected.
		/// Setting it scrolls to the view row of the given model node and selects it. A null value,
		/// or a node without a view row, leaves the selection unchanged.
		/// </summary>
		internal NetworkNode SelectedNetworkNode
		{
			get
			{
				if (_networkPathTreeTableView.SelectedNodes.Count > 0)
				{
					NetworkNode node = (NetworkNode)_networkPathTreeTableView.GetModelNode(_networkPathTreeTableView.SelectedNodes[0]);
					return node;
				}

				return null;
			}
			set
			{
				if (value != null)
				{
					TreeTableViewNode node = _networkPathTreeTableView.GetViewNode(value);
					if (node != null)
					{
						node.EnsureVisible(0);
						node.Selected = true;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the detail text and the enabled states from the current selection; selection
		/// changes, edit cancels and scan completions all end here. It returns at once while
		/// s_bInUpdate is set, so Reload calls it again after clearing the flag.
		/// </summary>
		private void UpdateControlStates()
		{
			if (s_bInUpdate)
				return;

			// Text is appended by setting SelectionFont and then SelectedText, which inserts at
			// the caret. After Clear the caret sits at the end, so each pair of assignments adds
			// one bold heading and one plain value, in call order.
			_networkPathRichTextBox.Clear();

			NetworkNode node = SelectedNetworkNode;

			// The scan button starts disabled. It is enabled further down only when the node is a
			// gateway, or lies under one, whose scan is not running. The add-device state set here
			// is also overwritten in those branches.
			_scanNetworkButton.Enabled = false;
			_addDeviceButton.Enabled = (node != null);

            // The active path cannot change while the online device is connected. AfterDeviceLogin
            // and AfterDeviceLogout keep this button in step between refreshes.
            if (_onldev != null && _onldev.IsConnected)
            {
				_setActivePathButton.Enabled = false;
            }
            else
            {
                _setActivePathButton.Enabled = _setActivePathButton.Enabled = (node is DeviceNetworkNode);
            }

			if (node != null)
			{
				// The rich text box keeps the selection font itself (Mono copies none), so the bold
				// font lives as long as the page.
				Font fontBold = _fontBold ?? (_fontBold = new Font (this.Font, FontStyle.Bold));
				{
					string stValue = "N/A";
					// Each handled key is removed after it is printed. The final loop therefore
					// lists only what the fixed order did not show: node name first, then, for
					// device nodes, address, target ID and target type.
					SortedDictionary<string, string> propertyTable = new SortedDictionary<string, string>();
					node.FillPropertyTable(propertyTable);

					if (propertyTable.ContainsKey(Strings.PropertyNodeName))
					{
						_networkPathRichTextBox.SelectionFont = fontBold;
						_networkPathRichTextBox.SelectedText = Strings.PropertyNodeName + ":\n";
						_networkPathRichTextBox.SelectionFont = this.Font;

						propertyTable.TryGetValue(Strings.PropertyNodeName, out stValue);
						_networkPathRichTextBox.SelectedText = stValue + "\n\n";

						propertyTable.Remove(Strings.PropertyNodeName);
					}

					if (node is DeviceNetworkNode)
					{
						if (propertyTable.ContainsKey(Strings.PropertyAddress))
						{
							stValue = "N/A";
							_networkPathRichTextBox.SelectionFont = fontBold;
							_networkPathRichTextBox.SelectedText = Strings.PropertyAddress + ":\n";
							_networkPathRichTextBox.SelectionFont = this.Font;

							propertyTable.TryGetValue(Strings.PropertyAddress, out stValue);
							_networkPathRichTextBox.SelectedText = stValue + "\n\n";

							propertyTable.Remove(Strings.PropertyAddress);
						}

						try
						{
							if (propertyTable.ContainsKey(Strings.PropertyTargetId))
							{
								stValue = "N/A";
								if (propertyTable.TryGetValue(Strings.PropertyTargetId, out stValue))
								{
									// Only IDs written as 16# plus eight hex digits are
									// reformatted; for example 16#1234ABCD becomes 1234 ABCD. Any
									// other form stays in the table and the final loop prints it
									// unchanged.
									if (stValue.Length == 11 && stValue.StartsWith("16#")) // new format
									{
										stValue = stValue.Substring(3);
										stValue = stValue.Insert(4, " ");
										_networkPathRichTextBox.SelectionFont = fontBold;
										_networkPathRichTextBox.SelectedText = Strings.PropertyTargetId + ":\n";
										_networkPathRichTextBox.SelectionFont = this.Font;

										_networkPathRichTextBox.SelectedText = stValue + "\n\n";

										propertyTable.Remove(Strings.PropertyTargetId);
									}
								}
							}
						}
						catch
						{
						}

						// Type values in 16# form are shown in decimal; for example 16#1A becomes
						// 26. If the hex text does not parse, the entry stays in the table for the
						// final loop. The empty catch blocks mean a failure here only skips the
						// reformatting.
						try
						{
							if (propertyTable.ContainsKey(Strings.PropertyTargetType))
							{
								stValue = "N/A";
								if (propertyTable.TryGetValue(Strings.PropertyTargetType, out stValue))
								{
									if (stValue.Length > 3 && stValue.StartsWith("16#")) // new format
									{
										stValue = stValue.Substring(3);

										long lValue = 0;
										if (long.TryParse(stValue, NumberStyles.HexNumber, null, out lValue))
										{
											_networkPathRichTextBox.SelectionFont = fontBold;
											_networkPathRichTextBox.SelectedText = Strings.PropertyTargetType + ":\n";
											_networkPathRichTextBox.SelectionFont = this.Font;

											_networkPathRichTextBox.SelectedText = lValue.ToString() + "\n\n";

											propertyTable.Remove(Strings.PropertyTargetType);
										}
									}
								}
							}
						}
						catch
						{
						}


					}

					// Prints the remaining properties in the key order of the sorted dictionary.
					foreach (KeyValuePair<string, string> pair in propertyTable)
					{
						_networkPathRichTextBox.SelectionFont = fontBold;
						_networkPathRichTextBox.SelectedText = pair.Key + ":\n";
						_networkPathRichTextBox.SelectionFont = this.Font;

						_networkPathRichTextBox.SelectedText = pair.Value + "\n\n";
					}
				}

				// Filter, sorting, add and scan controls follow the gateway's scan state, so none
				// of them can start another operation while a scan runs. The path combo box shows
				// the path of the selected node.
				if (node is GatewayNetworkNode)
				{
					GatewayNetworkNode gwnd = node as GatewayNetworkNode;
					bool bEnabled = (!gwnd.NetworkScanInProgress);

					_cbFilterType.Enabled = bEnabled;
					_cbSortingOrder.Enabled = bEnabled;
					_addDeviceButton.Enabled = bEnabled;
					_addGatewayButton.Enabled = bEnabled;
					_scanNetworkButton.Enabled = bEnabled;

					_networkPathComboBox.Text = _networkModel.GetNetworkPath(node);
				}
				else if (node.Parent != null)
				{
					// For device nodes, the owning gateway is found through the ancestors. In this
					// branch the add-gateway button keeps its previous state. Top-level nodes that
					// are not gateways have no parent and skip this block.
					GatewayNetworkNode gatewayNode = NetworkModelHelper.GetGatewayNode(node);
					if (gatewayNode != null)
					{
						_cbFilterType.Enabled = (!gatewayNode.NetworkScanInProgress);
						_cbSortingOrder.Enabled = _cbFilterType.Enabled;
						_addDeviceButton.Enabled = _cbFilterType.Enabled;
                        _scanNetworkButton.Enabled = _cbFilterType.Enabled;

						_networkPathComboBox.Text = _networkModel.GetNetworkPath(node);
					}
				}
			}
		}
		#endregion

        #region Filtering

        /// <summary>
        /// Maps combo index to filter: 0 is none, 1 is ID and type, 2 is type only. Any other
        /// index, including -1 when nothing is selected, means no filter. The setter has cases only
        /// for NoFilter and the ID-and-type filter; every other value selects index 0. Setting it
        /// raises SelectedIndexChanged, so callers that must not store the change set s_bInUpdate
        /// first.
        /// </summary>
        internal CommSettingFilterEnum CommSettingFilter
        {
            get
            {
                switch (_cbFilterType.SelectedIndex)
                {
                    case 0: return CommSettingFilterEnum.NoFilter;
                    case 1: return CommSettingFilterEnum.IdentTargetIdCompareAndTypeCompare;
                    case 2: return CommSettingFilterEnum.IdentTargetTypeCompare;
                    default: return CommSettingFilterEnum.NoFilter;
                }
            }
            set
            {
                switch (value)
                {
                    case CommSettingFilterEnum.NoFilter:
                        _cbFilterType.SelectedIndex = 0;
                        break;
                    case CommSettingFilterEnum.IdentTargetIdCompareAndTypeCompare:
                        _cbFilterType.SelectedIndex = 1;
                        break;
                    default:
                        _cbFilterType.SelectedIndex = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// The pending resolve request, or null when none is running. The scan and resolve
        /// completion handlers reset it.
        /// </summary>
        internal NodeResolverInfo CurrentNodeResolver
        {
            get
            {
                return _nodeResolverInfo;
            }
        }

        /// <summary>
        /// Decides whether a scanned target is accepted under the current filter. A null
        /// description always passes, and so does every target under the no-filter setting. The
        /// comparisons use _deviceIdentToMatch, which ScanNetwork and ScanForDeviceByName fill
        /// before a scan. It stays null when the device object cannot be read.
        /// </summary>
        internal bool CommSettingsFilterPassed(ITargetDescription devDesc)
        {
            if (devDesc == null)
                return true;

            if (CommSettingFilter == CommSettingFilterEnum.NoFilter)
                return true;

            if (CommSettingFilter == CommSettingFilterEnum.IdentTargetIdCompareAndTypeCompare)
            {
                long lDeviceId = 0;
                try
                {
                    // Spaces are stripped before the hex parse, so an ID text of 0012 3456 yields
                    // 0x123456, which is 1193046. Any exception here, including one from a null
                    // _deviceIdentToMatch, lets the target pass.
                    lDeviceId = Convert.ToInt64(_deviceIdentToMatch.Id.Replace(" ", ""), 16);
                    if (lDeviceId == devDesc.Ident.Id && _deviceIdentToMatch.Type == devDesc.Ident.Type)
                        return true;

                    return false;
                }
                catch
                {
                    return true;
                }
            }

            // This is the type-only filter. Any filter value not handled above rejects the target.
            if (CommSettingFilter == CommSettingFilterEnum.IdentTargetTypeCompare && _deviceIdentToMatch.Type == devDesc.Ident.Type)
                return true;

            return false;
        }

        /// <summary>
        /// Reads the stored filter. For settings with a storage location, the project-level
        /// settings are read, not the wrapper itself. Settings that do not expose
        /// ICommunicationSettings3 yield NoFilter.
        /// </summary>
        private CommSettingFilterEnum GetCommSettingFilter(ICommunicationSettings commSettings)
        {
            if (commSettings != null)
            {
                if (commSettings is ICommunicationSettingsWithStorageLocation)
                {
                    ICommunicationSettings projectSettings = ((ICommunicationSettingsWithStorageLocation)commSettings).ProjectCommunicationSettings;
                    if (projectSettings is ICommunicationSettings3)
                        return ((ICommunicationSettings3)projectSettings).CommunicationSettingFilter;
                }
                else if (commSettings is ICommunicationSettings3)
                {
                    return ((ICommunicationSettings3)commSettings).CommunicationSettingFilter;
                }
            }
            return CommSettingFilterEnum.NoFilter;
        }

        /// <summary>
        /// Writes the filter only when the given settings expose ICommunicationSettings3; otherwise
        /// nothing happens. When a storage location exists, callers pass the project-level
        /// settings, matching GetCommSettingFilter.
        /// </summary>
        private void SetCommSettingFilter(ICommunicationSettings commSettings, CommSettingFilterEnum filter)
        {
            if (commSettings != null && commSettings is ICommunicationSettings3)
            {
                ((ICommunicationSettings3)commSettings).CommunicationSettingFilter = filter;
            }
        }

        /// <summary>
        /// Rebuilds the model under the combo's filter, passing the current active node along. The
        /// device's own ID and type are read fresh on each call. For filter 1 or 2 without a device
        /// object the model is not rebuilt. Afterwards each top-level node is cleaned of empty
        /// gateway placeholder devices. The first top-level node, if there is one, then becomes the
        /// selection.
        /// </summary>
        private void FilterNetworkModel()
        {
            IDeviceObject device = null;
            DeviceNetworkNode activeNode = _networkModel.ActiveDeviceNode;

            switch (_cbFilterType.SelectedIndex)
            {
                case 1:
                    device = _comEditor.GetDeviceObject(false);
                    if (device != null)
                    {
                        _networkModel.RebuildWithFilter(CommSettingFilterEnum.IdentTargetIdCompareAndTypeCompare, activeNode,
                            DeviceCommunicationHelper.GetDeviceID(device), device.DeviceIdentification.Type.ToString());
                    }
                    break;
                case 2:
                    device = _comEditor.GetDeviceObject(false);
                    if (device != null)
                    {
                        _networkModel.RebuildWithFilter(CommSettingFilterEnum.IdentTargetTypeCompare, activeNode,
                            null, device.DeviceIdentification.Type.ToString());
                    }
                    break;
                default:
                    _networkModel.RebuildWithFilter(CommSettingFilterEnum.NoFilter, activeNode, null, null);
                    break;
            }

            if (_networkModel.Sentinel.ChildCount > 0)
            {
                // Walking backwards keeps the indices of unvisited children valid while
                // CheckForOrphanedDummies removes nodes.
                for (int i = _networkModel.Sentinel.ChildCount - 1; i > -1; i--)
                {
                    CheckForOrphanedDummies(_networkModel.Sentinel.GetChild(i) as NetworkNode);
                }
                SelectedNetworkNode = _networkModel.Sentinel.GetChild(0) as NetworkNode;
            }
        }

        /// <summary>
        /// Removes, children first, every device node that has no children and whose description
        /// type name equals STRING_GATEWAY_IDENTIFIER. The parent itself is removed last if it has
        /// become such a node.
        /// </summary>
        private void CheckForOrphanedDummies(NetworkNode parent)
        {
            for (int i = parent.ChildCount - 1; i > -1; i--)
            {
                DeviceNetworkNode child = parent.GetChild(i) as DeviceNetworkNode;
                if (child.ChildCount > 0)
                {
                    CheckForOrphanedDummies(child);
                }
                else if (child.ChildCount == 0 && child.DeviceDescription != null
                    && child.DeviceDescription.TypeName == STRING_GATEWAY_IDENTIFIER)
                {
                    _networkModel.RemoveDevice(child);
                }
            }

            if (parent is DeviceNetworkNode && parent.ChildCount == 0
                && ((DeviceNetworkNode)parent).DeviceDescription != null
                && ((DeviceNetworkNode)parent).DeviceDescription.TypeName == STRING_GATEWAY_IDENTIFIER)
            {
                _networkModel.RemoveDevice((DeviceNetworkNode)parent);
            }
        }

        /// <summary>
        /// Stores the new filter in the device's communication settings and saves the editor, then
        /// refilters and resorts the model. It is ignored while s_bInUpdate is set, so programmatic
        /// changes neither write nor save. The flag is held only around the write, so the selection
        /// refresh caused by the rebuild is not suppressed.
        /// </summary>
        private void _cbFilterType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!s_bInUpdate)
            {
                IDeviceObject device = _comEditor.GetDeviceObject(true);
                try
                {
                    s_bInUpdate = true;
                    if (device != null)
                    {
                        if (device.CommunicationSettings is ICommunicationSettingsWithStorageLocation)
                            SetCommSettingFilter(((ICommunicationSettingsWithStorageLocation)device.CommunicationSettings).ProjectCommunicationSettings, CommSettingFilter);
                        else if (device.CommunicationSettings is ICommunicationSettings3)
                            SetCommSettingFilter(device.CommunicationSettings, CommSettingFilter);
                    }
                }
                finally
                {
                    s_bInUpdate = false;
                    // The save runs even when the write threw, provided the frame has an editor.
                    if (_comEditor.DeviceEditorFrame != null && ((IEditorView)_comEditor.DeviceEditorFrame).Editor != null)
                    {
                        ((IEditorView)_comEditor.DeviceEditorFrame).Editor.Save(true);
                    }
                }

                FilterNetworkModel();
                SortNetworkModel();
            }
        }
        #endregion

        #region Sorting

        /// <summary>
        /// Maps sorting the same way: 0 is none, 1 is by name, 2 is by system address, and unknown
        /// indices mean no sorting. The setter selects index 1 only for NameSort and index 0 for
        /// everything else.
        /// </summary>
        internal CommSettingSortingEnum CommSettingSorting
        {
            get
            {
                switch (_cbSortingOrder.SelectedIndex)
                {
                    case 0: return CommSettingSortingEnum.NoSort;
                    case 1: return CommSettingSortingEnum.NameSort;
                    case 2: return CommSettingSortingEnum.SystemAddressSort;
                    default: return CommSettingSortingEnum.NoSort;
                }
            }
            set
            {
                switch (value)
                {
                    case CommSettingSortingEnum.NoSort:
                        _cbSortingOrder.SelectedIndex = 0;
                        break;
                    case CommSettingSortingEnum.NameSort:
                        _cbSortingOrder.SelectedIndex = 1;
                        break;
                    default:
                        _cbSortingOrder.SelectedIndex = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Mirrors GetCommSettingFilter for the sorting value and defaults to NoSort.
        /// </summary>
        private CommSettingSortingEnum GetCommSettingSorting(ICommunicationSettings commSettings)
        {
            if (commSettings != null)
            {
                if (commSettings is ICommunicationSettingsWithStorageLocation)
                {
                    ICommunicationSettings projectSettings = ((ICommunicationSettingsWithStorageLocation)commSettings).ProjectCommunicationSettings;
                    if (projectSettings is ICommunicationSettings3)
                        return ((ICommunicationSettings3)projectSettings).CommunicationSettingSorting;
                }
                else if (commSettings is ICommunicationSettings3)
                {
                    return ((ICommunicationSettings3)commSettings).CommunicationSettingSorting;
                }
            }
            return CommSettingSortingEnum.NoSort;
        }

        private void SetCommSettingSorting(ICommunicationSettings commSettings, CommSettingSortingEnum sorting)
        {
            if (commSettings != null && commSettings is ICommunicationSettings3)
            {
                ((ICommunicationSettings3)commSettings).CommunicationSettingSorting = sorting;
            }
        }

        /// <summary>
        /// Sorts the subtree below each top-level node. Index 1 sorts by node name; every other
        /// index, including 0 for no sorting, uses SystemAddressComparer. The scan callbacks call
        /// this after each device they add, so the order holds while results arrive.
        /// </summary>
        internal void SortNetworkModel()
        {
            IComparer comparer = null;
            switch (_cbSortingOrder.SelectedIndex)
            {
                case 1:
                    comparer = new NodeNameComparer();
                    break;
                default:
                    comparer = new SystemAddressComparer();
                    break;
            }

            for (int i = 0; i < _networkModel.Sentinel.ChildCount; i++)
            {
                ITreeTableNode node = _networkModel.Sentinel.GetChild(i);
                _networkModel.Sort(node, true, comparer);
            }
        }

        /// <summary>
        /// Stores the choice and saves, like the filter handler, then only resorts; the model is
        /// not rebuilt.
        /// </summary>
        private void _cbSortingOrder_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!s_bInUpdate)
            {
                IDeviceObject device = _comEditor.GetDeviceObject(true);
                try
                {
                    s_bInUpdate = true;
                    if (device != null)
                    {
                        if (device.CommunicationSettings is ICommunicationSettingsWithStorageLocation)
                            SetCommSettingSorting(((ICommunicationSettingsWithStorageLocation)device.CommunicationSettings).ProjectCommunicationSettings, CommSettingSorting);
                        else if (device.CommunicationSettings is ICommunicationSettings3)
                            SetCommSettingSorting(device.CommunicationSettings, CommSettingSorting);
                    }
                }
                finally
                {
                    s_bInUpdate = false;
                    if (_comEditor.DeviceEditorFrame != null && ((IEditorView)_comEditor.DeviceEditorFrame).Editor != null)
                    {
                        ((IEditorView)_comEditor.DeviceEditorFrame).Editor.Save(true);
                    }
                }

                SortNetworkModel();
            }
        }
        #endregion
    }
	#endregion
}
