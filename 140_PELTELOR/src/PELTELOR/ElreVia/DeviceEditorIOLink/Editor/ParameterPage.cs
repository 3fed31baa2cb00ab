/*
 * Shows an IO-Link device's IODD menus as an editable tree table and moves parameter values
 * between that table and the device. Choosing a user role in the combo box picks a menu set.
 * Picking that set's menu through a radio button stores the menu reference and calls loadMenu,
 * which builds a new tree model from it and restores the nodes that were expanded when that menu
 * was last shown. The read, write and set-default commands collect the VariableNodes from the
 * whole tree (buttons) or from the selection (context menu) and remove duplicates. Reads and
 * writes are then passed to the environment's service handler, whose callbacks store values,
 * report errors or refresh the table.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor {

    [AssociatedOnlineHelpTopic("core_IOLink_Configuration_Editor.chm::/IOLink_parameter.htm")]
    public partial class ParameterPage : UserControl, IEditorPage, IEditorPageAppearance2, IEditorPageAppearance {
        /// <summary>
        /// Replaced by a new model on every loadMenu and null until the first menu loads, so the
        /// button and refresh handlers that read model.Sentinel rely on a menu having been loaded.
        /// </summary>
        private IOLinkTreeTableModel model;
        private IODDTools ioddTools;
        private VariableInstanceList variableInstances;
        private IOLinkEditorEnvironment environment;
        private ProcessDataManager processDataManager;
        /// <summary>
        /// True while the tree is shortened to uncover the add/remove generic-parameter buttons;
        /// loadMenu also uses it to decide whether generic parameters are added to the tree.
        /// </summary>
        private bool genericButtonsVisible = false;
        /// <summary>
        /// Menu reference taken from the Tag of the checked radio button; loadMenu dereferences it
        /// each time.
        /// </summary>
        private IODD_generic.UIMenuRefSimpleT actualMenu;
        /// <summary>
        /// Menu shown by the previous loadMenu; its Name.TextId, or else its Id, is the key under
        /// which the old tree's expanded nodes are saved.
        /// </summary>
        private IODD_generic.MenuT _lastMenu;
        /// <summary>
        /// Expanded model nodes per menu key. The nodes belong to discarded models, so ExpandNodes
        /// matches them by content, not by identity.
        /// </summary>
        private Dictionary<string, System.Collections.Generic.List<IOLinkNode>> _dictExpanded = new Dictionary<string, System.Collections.Generic.List<IOLinkNode>>();
        /// <summary>
        /// Set by every MouseDown and read by the following Click, so only a left press can start a
        /// button command.
        /// </summary>
        private bool leftClicked;

        /// <summary>
        /// Fixed key by which the editor identifies this page; Control returns the page itself and
        /// Icon is null.
        /// </summary>
        public string PageIdentifier {
            get { return "IOLinkParameterPage"; }
        }

        public Control Control {
            get { return this; }
        }

        public System.Drawing.Icon Icon {
            get { return null; }
        }

        public string PageName {
            get { return PELTELOR.ElreVia.DeviceEditorIOLink.Resources.Strings.ParameterPageName; }
        }

        /// <summary>
        /// Order matters: the fields are assigned before the combo box index is set, because that
        /// assignment starts the first menu load, which needs them.
        /// </summary>
        public ParameterPage(IOLinkEditorEnvironment environment, ProcessDataManager processDataManager) {
            InitializeComponent();
            this.environment = environment;
            this.ioddTools = environment.IODDTools;
            this.variableInstances = environment.VariableInstances;
            this.processDataManager = processDataManager;

            // The logo is shown only when the IODD declares one and the image repository also
            // returns an image for it.
            if (ioddTools.IODD.ProfileBody.DeviceIdentity.VendorLogo != null) {
                System.Drawing.Image vendorLogo = environment.GetImageFromRepos("VendorLogo");
                if (vendorLogo != null) {
                    pB_VendorLogo.Image = vendorLogo;
                }
            }

            // Tagged items are column toggles and untagged items (read, write, set default) are
            // actions; the right-click handlers use this split to decide which part of the shared
            // context menu is visible.
            tsmiName.Tag = ColumnConfig.Key.NAME;
            tsmiValue.Tag = ColumnConfig.Key.VALUE;
            tsmiDefault.Tag = ColumnConfig.Key.DEFAULT;
            tsmiUnit.Tag = ColumnConfig.Key.UNIT;
            tsmiDirection.Tag = ColumnConfig.Key.DIRECTION;
            tsmiDescription.Tag = ColumnConfig.Key.DESCRIPTION;
            tsmiIndex.Tag = ColumnConfig.Key.INDEX;
            tsmiDatatype.Tag = ColumnConfig.Key.TYPE;
            tsmiBitOffset.Tag = ColumnConfig.Key.BITOFFSET;
            tsmiBitLength.Tag = ColumnConfig.Key.BITLENGTH;
            tsmiRawValue.Tag = ColumnConfig.Key.RAWVALUE;
            // Every item in contextMenu is a ToolStripMenuItem, so the foreach cast holds; only
            // the tagged items get a check mark that mirrors the stored column state.
            foreach (ToolStripMenuItem item in contextMenu.Items) {
                if (item != null && item.Tag != null) {
                    item.Checked = (bool)ColumnConfig.GetEnabledState((ColumnConfig.Key)item.Tag);
                }
            }
            this.Enabled = true;
            // The designer fills the combo box without a selection, so setting index 0 raises
            // SelectedIndexChanged and loads the observer role's menus.
            comboBoxUserRole.SelectedIndex = 0;
        }

        /// <summary>
        /// Called after each accepted cell edit so that changes in conditions, process data or the
        /// connector are carried through at once.
        /// </summary>
        private void treeTableView_AfterEditAccepted(object sender, PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventArgs e) {
            updateTreeTable();
        }

        /// <summary>
        /// Handles three separate flags. A process-data condition change rebuilds process data, and
        /// a value change asks the connector frame for the connector again. A menu-condition change
        /// needs a full reload, because ConditionIsFulfilled decides which submenus exist.
        /// Otherwise the tree keeps its nodes and only a change event is raised for each variable
        /// node so that its cells redraw.
        /// </summary>
        private void updateTreeTable() {
            if (variableInstances.PDConditionHasChanged) {
                processDataManager.UpdateProcessData();
            }
            if (variableInstances.VariableValueHasChanged && environment.ConnectorEditorFrame != null) {
                environment.ConnectorEditorFrame.GetConnector(environment.ConnectorId, true);
            }
            if (variableInstances.MenuConditionHasChanged) {
                loadMenu();
            } else {
                var nodes = new System.Collections.Generic.List<VariableNode>();
                nodes.AddRange(TraverseParameters(model.Sentinel));
                foreach (VariableNode node in nodes) {
                    model.RaiseChanged(new PELTELOR.ElreVia.Controls.Controls.TreeTableModelEventArgs(null, 0, node));
                }
            }
        }

        /// <summary>
        /// Indexes 0, 1 and 2 map to the observer, maintenance and specialist menu sets; any other
        /// index leaves the menus unchanged.
        /// </summary>
        private void comboBoxUserRole_SelectedIndexChanged(object sender, System.EventArgs e) {
            var cb = (ComboBox)sender;
            if (cb.SelectedIndex == 0) {
                enableMenuSets(ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet);
            }
            if (cb.SelectedIndex == 1) {
                enableMenuSets(ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.MaintenanceRoleMenuSet);
            }
            if (cb.SelectedIndex == 2) {
                enableMenuSets(ioddTools.IODD.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet);
            }
        }

        /// <summary>
        /// Each radio button's Tag holds its menu reference, and the button is disabled when the
        /// role's set has no such menu.
        /// </summary>
        private void enableMenuSets(IODD_generic.MenuSetT menuSet) {
            rbIdentificationMenu.Enabled = menuSet.IdentificationMenu != null;
            rbIdentificationMenu.Tag = menuSet.IdentificationMenu;
            rbParameterMenu.Enabled = menuSet.ParameterMenu != null;
            rbParameterMenu.Tag = menuSet.ParameterMenu;
            rbObservationMenu.Enabled = menuSet.ObservationMenu != null;
            rbObservationMenu.Tag = menuSet.ObservationMenu;
            rbDiagnosisMenu.Enabled = menuSet.DiagnosisMenu != null;
            rbDiagnosisMenu.Tag = menuSet.DiagnosisMenu;

            // If the checked button is still enabled, its handler is called directly: its Checked
            // state does not change, so CheckedChanged would not fire, yet its Tag may now point
            // to another role's menu.
            RadioButton radioCheck = null;
            if (rbIdentificationMenu.Enabled && rbIdentificationMenu.Checked) {
                radioCheck = rbIdentificationMenu;
            }
            if (rbParameterMenu.Enabled && rbParameterMenu.Checked) {
                radioCheck = rbParameterMenu;
            }
            if (rbObservationMenu.Enabled && rbObservationMenu.Checked) {
                radioCheck = rbObservationMenu;
            }
            if (rbDiagnosisMenu.Enabled && rbDiagnosisMenu.Checked) {
                radioCheck = rbDiagnosisMenu;
            }
            // With no enabled checked button, checking Identification raises CheckedChanged, and
            // that loads the menu.
            if (radioCheck == null) {
                rbIdentificationMenu.Checked = true;
            } else {
                rbMenu_CheckedChanged(radioCheck, null);
            }
        }

        /// <summary>
        /// Flips the stored column state and the check mark, then reloads the menu so that the new
        /// model and column widths pick up the change. Expanded nodes survive the reload through
        /// _dictExpanded.
        /// </summary>
        private void ChangeColumnState_Click(object sender, System.EventArgs e) {
            var tsmi = sender as ToolStripMenuItem;
            ColumnConfig.Key key = (ColumnConfig.Key)tsmi.Tag;
            bool enablebed = ColumnConfig.GetEnabledState(key);
            ColumnConfig.SetEnabledState(key, !enablebed);
            tsmi.Checked = !enablebed;
            loadMenu();
        }

        /// <summary>
        /// CheckedChanged also fires for the button being unchecked; only the newly checked one
        /// acts.
        /// </summary>
        private void rbMenu_CheckedChanged(object sender, System.EventArgs e) {
            RadioButton rb = (RadioButton)sender;
            if (!rb.Checked) {
                return;
            }
            
            // For generic devices the Parameter menu needs the add/remove buttons. The tree was
            // added to Controls first and so lies in front of them. It is shortened to end 5
            // pixels above btnAddGenericParam and is stretched back to that button's bottom when
            // another menu is chosen.
            if (ioddTools.IsGenericDevice) {
                if ((rb == rbParameterMenu) && !genericButtonsVisible) {
                    treeTableView.Height = (btnAddGenericParam.Top - treeTableView.Top) - 5;
                    genericButtonsVisible = true;
                } 
                if ((rb != rbParameterMenu) && genericButtonsVisible) {
                    treeTableView.Height = btnAddGenericParam.Bottom - treeTableView.Top;
                    genericButtonsVisible = false;
                }
            }
            actualMenu = (IODD_generic.UIMenuRefSimpleT)rb.Tag;
            loadMenu();
        }

        /// <summary>
        /// Records expanded model nodes depth first, children before their parent. Recursion stops
        /// at collapsed view nodes, so expanded nodes below a collapsed ancestor are not recorded.
        /// </summary>
        internal void GetExpandedNodes(List<IOLinkNode> alExpanded, PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode viewNode, PELTELOR.ElreVia.Controls.Controls.TreeTableView tree) {
            if (viewNode.Expanded) {
                IOLinkNode modelNode = (IOLinkNode)tree.GetModelNode(viewNode);
                if (modelNode != null && modelNode.HasChildren) {
                    for (int i = 0; i < modelNode.ChildCount; i++) {
                        IOLinkNode modeChildNode = modelNode.GetChild(i) as IOLinkNode;
                        if (modeChildNode != null) {
                            PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode nodeChild = tree.GetViewNode(modeChildNode);
                            if (nodeChild != null) {
                                GetExpandedNodes(alExpanded, nodeChild, tree);
                            }
                        }
                    }
                }
                if (modelNode != null) {
                    alExpanded.Add(modelNode);
                }
            }
        }

        /// <summary>
        /// Walks the whole view tree under viewNode, expanded or not, and expands every node that
        /// matches nodeToExpand.
        /// </summary>
        internal void ExpandNodes(IOLinkNode nodeToExpand, PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode viewNode, PELTELOR.ElreVia.Controls.Controls.TreeTableView tree) {
            IOLinkNode modelNode = (IOLinkNode)tree.GetModelNode(viewNode);
            // Variable nodes match when their variableInstance values are equal under ==.
            if (nodeToExpand is VariableNode && modelNode is VariableNode && (nodeToExpand as VariableNode).variableInstance == (modelNode as VariableNode).variableInstance) {
                viewNode.Expand();
            }

            MenuNode menuNodeToExpand = nodeToExpand as MenuNode;
            MenuNode menuNodeFromModel = modelNode as MenuNode;
            // Menu nodes match by their name's TextId; menus without a Name are never matched
            // here.
            if (menuNodeToExpand != null && menuNodeFromModel != null && menuNodeToExpand.menu.Name != null && menuNodeFromModel.menu.Name != null && menuNodeToExpand.menu.Name.TextId == menuNodeFromModel.menu.Name.TextId) {
                viewNode.Expand();
            }

            if (modelNode != null && modelNode.HasChildren) {
                for (int i = 0; i < modelNode.ChildCount; i++) {
                    IOLinkNode modeChildNode = modelNode.GetChild(i) as IOLinkNode;
                    if (modeChildNode != null) {
                        PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode nodeChild = tree.GetViewNode(modeChildNode);
                        if (nodeChild != null) {
                            ExpandNodes(nodeToExpand, nodeChild, tree);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// BeginUpdate is paired with EndUpdate on both exits. When the reference does not
        /// dereference, the method returns early and the old model stays on screen.
        /// </summary>
        private void loadMenu() {
            treeTableView.BeginUpdate();
            IODD_generic.MenuT menu = ioddTools.DereferenceMenu(actualMenu);
            if (menu == null) {
                treeTableView.EndUpdate();
                return;
            }

            //nodes speichern, falls menü nochmal geladen wird..
            if (_lastMenu != null && _lastMenu.Name != null) {
                var alExpanded = new System.Collections.Generic.List<IOLinkNode>();
                foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode nodeAktuell in treeTableView.Nodes) {
                    GetExpandedNodes(alExpanded, nodeAktuell, treeTableView);
                }
                _dictExpanded[_lastMenu.Name.TextId] = alExpanded;
            } else if (_lastMenu != null && _lastMenu.Id != null) {
                var alExpanded = new System.Collections.Generic.List<IOLinkNode>();
                foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode nodeAktuell in treeTableView.Nodes) {
                    GetExpandedNodes(alExpanded, nodeAktuell, treeTableView);
                }
                _dictExpanded[_lastMenu.Id] = alExpanded;
            }
            // Set only after the old expansion state has been saved under the previous menu's key,
            // so reloading the same menu (for example after a column toggle) gives back its own
            // layout.
            _lastMenu = menu;

            model = new IOLinkTreeTableModel(treeTableView);
            treeTableView.Model = model;

            // Only enabled columns are sized. Name and Description get 200 pixels, Value and
            // Default 140, and Direction, Index and Type are fitted to their content; the other
            // columns keep their width.
            if ((bool)ColumnConfig.GetEnabledState(ColumnConfig.Key.NAME)) {
                treeTableView.Columns[ColumnConfig.NAME].Width = 200;
            }
            if ((bool)ColumnConfig.GetEnabledState(ColumnConfig.Key.VALUE)) {
                treeTableView.Columns[ColumnConfig.VALUE].Width = 140;
            }
            if ((bool)ColumnConfig.GetEnabledState(ColumnConfig.Key.DEFAULT)) {
                treeTableView.Columns[ColumnConfig.DEFAULT].Width = 140;
            }
            if ((bool)ColumnConfig.GetEnabledState(ColumnConfig.Key.DIRECTION)) {
                treeTableView.AdjustColumnWidth(ColumnConfig.DIRECTION, true);
            }
            if ((bool)ColumnConfig.GetEnabledState(ColumnConfig.Key.DESCRIPTION)) {
                treeTableView.Columns[ColumnConfig.DESCRIPTION].Width = 200;
            }
            if ((bool)ColumnConfig.GetEnabledState(ColumnConfig.Key.INDEX)) {
                treeTableView.AdjustColumnWidth(ColumnConfig.INDEX, true);
            }
            if ((bool)ColumnConfig.GetEnabledState(ColumnConfig.Key.TYPE)) {
                treeTableView.AdjustColumnWidth(ColumnConfig.TYPE, true);
            }

            // Top-level items get a null parent, which the model places at its root.
            foreach (var item in menu.Items) {
                addIOLinkItem(item, model, null);
            }

            // Generic parameters are appended at the root only while the Parameter menu of a
            // generic device is shown.
            if (genericButtonsVisible) {
                foreach (GenericParameter p in environment.GenericParameters) {
                    addIOLinkItem(p, model, null);
                }
            }

            //nodes wieder erweitern..
            if (menu.Name != null && _dictExpanded.ContainsKey(menu.Name.TextId)) {
                foreach (IOLinkNode node in _dictExpanded[menu.Name.TextId]) {
                    foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode nodeAktuell in treeTableView.Nodes) {
                        ExpandNodes(node, nodeAktuell, treeTableView);
                    }
                }
            } else if (menu.Id != null && _dictExpanded.ContainsKey(menu.Id)) {
                foreach (IOLinkNode node in _dictExpanded[menu.Id]) {
                    foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode nodeAktuell in treeTableView.Nodes) {
                        ExpandNodes(node, nodeAktuell, treeTableView);
                    }
                }
            }
            treeTableView.EndUpdate();
        }

        /// <summary>
        /// A reference without a condition is always shown, and one whose condition variable has no
        /// instance is hidden. The condition's subindex defaults to 0 when none is specified.
        /// </summary>
        private bool ConditionIsFulfilled(IODD_generic.UIMenuRefT menuRef) {
            if (menuRef.Condition == null) {
                return true;
            }
            IODD_generic.ConditionT cond = menuRef.Condition;
            byte condSubindex = cond.SubindexSpecified ? cond.Subindex : (byte)0;
            VariableInstance instance = variableInstances.GetInstance(cond.VariableId, condSubindex);
            if (instance == null) {
                return false;
            }
            // Only decoded long or ulong values are compared; any other decoded type leaves the
            // result true. For example, with a condition value of 1 a variable decoding to long 1
            // shows the submenu and long 2 hides it.
            object currentValue = ValueEncoder.decodeObject(instance);
            bool condFulfilled = true;
            if (currentValue is long) {
                condFulfilled = (long)currentValue == (long)cond.Value;
            }
            if (currentValue is ulong) {
                condFulfilled = (ulong)currentValue == cond.Value;
            }
            return condFulfilled;
        }


        /// <summary>
        /// Builds the tree depth first, adding each menu node before its children. Items whose
        /// instance is missing, whose menu cannot be dereferenced or whose condition fails are
        /// skipped without a node; unknown item types are ignored.
        /// </summary>
        private void addIOLinkItem(object item, IOLinkTreeTableModel model, IOLinkNode parent) {
            if (item is IODD_generic.UIMenuRefT) {
                IODD_generic.UIMenuRefT menuRef = (IODD_generic.UIMenuRefT)item;
                if (!ConditionIsFulfilled(menuRef)) {
                    return;
                }
                IODD_generic.MenuT menu = ioddTools.DereferenceMenu(menuRef);
                if (menu == null) {
                    return;
                }
                MenuNode node = new MenuNode(menu, parent, ioddTools);
                model.AddNode(node, parent);
                foreach (var subitem in menu.Items) {
                    addIOLinkItem(subitem, model, node);
                }
            } else if (item is IODD_generic.UIVariableRefT) {
                IODD_generic.UIVariableRefT variableRef = (IODD_generic.UIVariableRefT)item;
                // Plain variable references always use subindex 0.
                VariableInstance instance = variableInstances.GetInstance(variableRef.VariableId, 0);
                if (instance == null) {
                    return;
                }
                VariableNode node = new VariableNode(variableRef, instance, parent, ioddTools, processDataManager, model);
                model.AddNode(node, parent);
            } else if (item is IODD_generic.UIRecordItemRefT) {
                IODD_generic.UIRecordItemRefT recordItemRef = (IODD_generic.UIRecordItemRefT)item;
                // A record item is turned into a variable reference carrying the same display and
                // access settings, so VariableNode can treat it like a plain variable. Optional
                // values are copied only when their Specified flag is set. The instance is looked
                // up by the item's own subindex.
                IODD_generic.UIVariableRefT variableRef = new IODD_generic.UIVariableRefT();
                if (recordItemRef.GradientSpecified) {
                    variableRef.Gradient = recordItemRef.Gradient;
                }
                if (recordItemRef.OffsetSpecified) {
                    variableRef.Offset = recordItemRef.Offset;
                }
                variableRef.UnitCode = recordItemRef.UnitCode;
                if (recordItemRef.AccessRightRestrictionSpecified) {
                    variableRef.AccessRightRestriction = recordItemRef.AccessRightRestriction;
                }
                variableRef.AccessRightRestrictionSpecified = recordItemRef.AccessRightRestrictionSpecified;
                variableRef.DisplayFormat = recordItemRef.DisplayFormat;
                variableRef.DigitsAfterComma = recordItemRef.DigitsAfterComma;
                variableRef.Button = recordItemRef.Button;
                variableRef.VariableId = recordItemRef.VariableId;
                VariableInstance instance = variableInstances.GetInstance(variableRef.VariableId, recordItemRef.Subindex);
                if (instance == null) {
                    return;
                }
                VariableNode node = new VariableNode(variableRef, instance, parent, ioddTools, processDataManager, model);
                model.AddNode(node, parent);
            } else if (item is GenericParameter) {
                // Generic parameters bring their own reference and instance and need no lookup.
                GenericParameter pa = (GenericParameter)item;
                VariableNode node = new VariableNode(pa.variableRef, pa.variableInstance, parent, ioddTools, processDataManager, model);
                model.AddNode(node, parent);
            }
        }

        /// <summary>
        /// Lazily yields every VariableNode at or below n in pre-order; menu nodes add only their
        /// descendants.
        /// </summary>
        private System.Collections.Generic.IEnumerable<VariableNode> TraverseParameters(PELTELOR.ElreVia.Controls.Controls.ITreeTableNode n) {
            if (n is VariableNode) {
                VariableNode vn = (VariableNode)n;
                yield return vn;
            }
            for (int i = 0; i < n.ChildCount; i++) {
                PELTELOR.ElreVia.Controls.Controls.ITreeTableNode child = n.GetChild(i);
                foreach (VariableNode vn in TraverseParameters(child)) {
                    yield return vn;
                }
            }
        }

        /// <summary>
        /// Acts on every variable in the current tree, not just the selection, then refreshes so
        /// that condition and process-data changes are applied.
        /// </summary>
        private void btnSetToDefault_Click(object sender, System.EventArgs e) {
            System.Collections.Generic.List<VariableNode> selectedNodes = new System.Collections.Generic.List<VariableNode>();
            selectedNodes.AddRange(TraverseParameters(model.Sentinel));
            removeDuplicates(selectedNodes);
            foreach (VariableNode node in selectedNodes) {
                node.variableInstance.setToDefault();
            }
            updateTreeTable();
        }

        private void btnRead_Click(object sender, System.EventArgs e) {
            System.Collections.Generic.List<VariableNode> selectedNodes = new System.Collections.Generic.List<VariableNode>();
            selectedNodes.AddRange(TraverseParameters(model.Sentinel));
            removeDuplicates(selectedNodes);
            // One read service per node list entry, as built by FromNodeList; the IODD's
            // BlockParameter feature value is passed to the handler with them.
            System.Collections.Generic.List<Services.IIOLinkService> services = Services.ReadParameterService.FromNodeList(selectedNodes, variableInstances, readCallback);
            environment.ServiceHandler.Work(services, ioddTools.IODD.ProfileBody.DeviceFunction.Features.BlockParameter);
        }

        private void btnWrite_Click(object sender, System.EventArgs e) {
            System.Collections.Generic.List<VariableNode> selectedNodes = new System.Collections.Generic.List<VariableNode>();
            selectedNodes.AddRange(TraverseParameters(model.Sentinel));
            removeDuplicates(selectedNodes);
            System.Collections.Generic.List<Services.IIOLinkService> services = Services.WriteParameterService.FromNodeList(selectedNodes, variableInstances, writeCallback);
            environment.ServiceHandler.Work(services, ioddTools.IODD.ProfileBody.DeviceFunction.Features.BlockParameter);
        }

        /// <summary>
        /// A successful read stores the raw bytes only when the sender is a VariableInstance and
        /// bytes came back. Any other result is handed to the error display. The tree is refreshed
        /// only when the handler reports Done, so a batch does not refresh once for every reply.
        /// </summary>
        void readCallback(Services.ParameterServiceResult result, object sender, byte[] values) {
            if (result == Services.ParameterServiceResult.ReadOk) {
                if (sender is VariableInstance && values != null) {
                    VariableInstance vi = sender as VariableInstance;
                    vi.SetRawValue(values);
                }
            } else {
                environment.ParameterError.DisplayError(sender, values);
            }
            if (environment.ServiceHandler.Done) {
                updateTreeTable();
            }
        }

        /// <summary>
        /// Only WriteError is reported; a successful write neither stores anything nor refreshes
        /// the tree.
        /// </summary>
        void writeCallback(Services.ParameterServiceResult result, object sender, byte[] values) {
            if (result == Services.ParameterServiceResult.WriteError) {
                environment.ParameterError.DisplayError(sender, values);
            }
        }

        /// <summary>
        /// Selecting a menu together with some of its own variables gathers those variables twice,
        /// so the list is deduplicated before defaults are set.
        /// </summary>
        private void setDefaultMenuItem_Click(object sender, System.EventArgs e) {
            System.Collections.Generic.List<VariableNode> selectedNodes = new System.Collections.Generic.List<VariableNode>();
            foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node in treeTableView.SelectedNodes) {
                PELTELOR.ElreVia.Controls.Controls.ITreeTableNode modelNode = treeTableView.GetModelNode(node);
                selectedNodes.AddRange(TraverseParameters(modelNode));
            }
            removeDuplicates(selectedNodes);
            foreach (VariableNode node in selectedNodes) {
                node.variableInstance.setToDefault();
            }
            updateTreeTable();
        }

        private void readMenuItem_Click(object sender, System.EventArgs e) {
            System.Collections.Generic.List<VariableNode> selectedNodes = new System.Collections.Generic.List<VariableNode>();
            foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node in treeTableView.SelectedNodes) {
                PELTELOR.ElreVia.Controls.Controls.ITreeTableNode modelNode = treeTableView.GetModelNode(node);
                selectedNodes.AddRange(TraverseParameters(modelNode));
            }
            removeDuplicates(selectedNodes);
            System.Collections.Generic.List<Services.IIOLinkService> services = Services.ReadParameterService.FromNodeList(selectedNodes, variableInstances, readCallback);
            environment.ServiceHandler.Work(services, ioddTools.IODD.ProfileBody.DeviceFunction.Features.BlockParameter);
        }

        private void writeMenuItem_Click(object sender, System.EventArgs e) {
            System.Collections.Generic.List<VariableNode> selectedNodes = new System.Collections.Generic.List<VariableNode>();
            foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node in treeTableView.SelectedNodes) {
                PELTELOR.ElreVia.Controls.Controls.ITreeTableNode modelNode = treeTableView.GetModelNode(node);
                selectedNodes.AddRange(TraverseParameters(modelNode));
            }
            removeDuplicates(selectedNodes);
            System.Collections.Generic.List<Services.IIOLinkService> services = Services.WriteParameterService.FromNodeList(selectedNodes, variableInstances, writeCallback);
            environment.ServiceHandler.Work(services, ioddTools.IODD.ProfileBody.DeviceFunction.Features.BlockParameter);

        }

        /// <summary>
        /// Orders by hash code only. Objects that are Equal must share a hash code, so sorting with
        /// this groups them next to each other.
        /// </summary>
        private static int compareByHash<T>(T o1, T o2) {
            return o1.GetHashCode().CompareTo(o2.GetHashCode());
        }

        /// <summary>
        /// Sorts the list in place, so its original order is lost, then removes one of each equal
        /// neighbouring pair. The index stays put after a removal, so runs of three or more
        /// collapse to one. For example, [a, b, a] with hash(a) &lt; hash(b) sorts to [a, a, b] and
        /// becomes [a, b]. Lists with zero or one element are left as they are.
        /// </summary>
        public static void removeDuplicates<T>(System.Collections.Generic.List<T> list) {
            list.Sort(compareByHash);
            for (int i = 0; i < list.Count - 1; ) {
                if (list[i].Equals(list[i + 1])) {
                    list.RemoveAt(i);
                } else {
                    i++;
                }
            }
        }

        /// <summary>
        /// A right-click on a column header shows only the column toggles, the tagged items.
        /// </summary>
        private void treeTableView_ColumnRClick(object sender, System.Windows.Forms.MouseEventArgs e) {
            foreach (System.Windows.Forms.ToolStripMenuItem item in contextMenu.Items) {
                item.Visible = item.Tag != null;
            }
        }

        private void treeTableView_Click(object sender, System.EventArgs e) {
            // Acts only on a left click in the Value column of a variable whose reference defines
            // a button.
            if (!leftClicked) {
                return;
            }
            if (treeTableView.FocusedNode == null) {
                return;
            }
            int column;
            treeTableView.FocusedNode.IsFocused(out column);
            if (column != ColumnConfig.VALUE) {
                return;
            }
            PELTELOR.ElreVia.Controls.Controls.ITreeTableNode modelnode = treeTableView.GetModelNode(treeTableView.FocusedNode);
            if (!(modelnode is VariableNode)) {
                return;
            }
            VariableNode node = (VariableNode)modelnode;
            if (node.variableRef.Button == null) {
                return;
            }

            // After the user confirms, the write is left to the timer and runs from its Tick
            // rather than inside this click handler; the designer sets no interval, so the timer's
            // default applies.
            DialogResult res = System.Windows.Forms.MessageBox.Show(PELTELOR.ElreVia.DeviceEditorIOLink.Resources.Strings.AffirmationOfButtonCommand, PELTELOR.ElreVia.DeviceEditorIOLink.Resources.Strings.ButtonCommand, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (res == DialogResult.OK) {
                timerButtonAction.Tag = node;
                timerButtonAction.Start();
                IODD_generic.ButtonT button = node.variableRef.Button;
                if (node.variableRef.Button.ActionStartedMessage != null) {
                    string message = ioddTools.GetTextActualLang(button.ActionStartedMessage.TextId);
                    System.Windows.Forms.MessageBox.Show(message, PELTELOR.ElreVia.DeviceEditorIOLink.Resources.Strings.ButtonCommand, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Stopping first makes the tick fire only once per confirmed click. The button's value
        /// string is converted against the variable's reference, encoded into the instance, and
        /// written with a single write service.
        /// </summary>
        private void timerButtonAction_Tick(object sender, System.EventArgs e) {
            timerButtonAction.Stop();
            VariableNode node = (VariableNode)timerButtonAction.Tag;
            IODD_generic.ButtonT button = node.variableRef.Button;
            object buttonValue = ValueConverter.getObjectFromString(button.ButtonValue, node.variableRef, node.variableInstance);
            ValueEncoder.encodeObject(buttonValue, node.variableInstance);
            bool changed = variableInstances.VariableValueHasChanged;
            Services.WriteParameterService service = new Services.WriteParameterService(node.variableInstance, writeCallback);
            environment.ServiceHandler.Work(service);
        }

        /// <summary>
        /// Every press resets the flag, so a right press never leaves a stale left-click state for
        /// the next Click. A right-click on a row shows only the untagged action items.
        /// </summary>
        private void treeTableView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            leftClicked = false;
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                leftClicked = true;
            }
            if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                foreach (System.Windows.Forms.ToolStripMenuItem item in contextMenu.Items) {
                    item.Visible = item.Tag == null;
                }
            }
        }

        /// <summary>
        /// Enables the context actions from the variables under the selection. Read is enabled if
        /// any variable is ro or rw, and write if any rw or wo variable is initialized. Set default
        /// is enabled if any variable has a default value. An empty selection disables all three.
        /// </summary>
        private void treeTableView_SelectionChanged(object sender, System.EventArgs e) {
            System.Collections.Generic.List<VariableNode> selectedNodes = new System.Collections.Generic.List<VariableNode>();
            foreach (PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node in treeTableView.SelectedNodes) {
                PELTELOR.ElreVia.Controls.Controls.ITreeTableNode modelNode = treeTableView.GetModelNode(node);
                selectedNodes.AddRange(TraverseParameters(modelNode));
            }
            removeDuplicates(selectedNodes);
            bool readPossible = false, writePossible = false, setDefaultsPossible = false;
            foreach (VariableNode node in selectedNodes) {
                switch (node.VisibleAccessRights) {
                    case IODD_generic.AccessRightsT.ro:
                        readPossible = true;
                        break;
                    case IODD_generic.AccessRightsT.rw:
                        readPossible = true;
                        if (node.variableInstance.Initialized) {
                            writePossible = true;
                        }
                        break;
                    case IODD_generic.AccessRightsT.wo:
                        if (node.variableInstance.Initialized) {
                            writePossible = true;
                        }
                        break;
                }
                if (node.variableInstance.DefaultValue != null) {
                    setDefaultsPossible = true;
                }
            }
            readMenuItem.Enabled = readPossible;
            writeMenuItem.Enabled = writePossible;
            setDefaultMenuItem.Enabled = setDefaultsPossible;
        }

        /// <summary>
        /// Only an OK result adds a parameter. It is registered both in the environment list and in
        /// variableInstances, and the connector is requested again. The menu is then reloaded so
        /// the new parameter shows. The dialog is disposed on both outcomes.
        /// </summary>
        private void btnAddGenericParam_Click(object sender, System.EventArgs e) {
            AddParameterDialog addParameter = new AddParameterDialog();
            addParameter.ShowDialog();

            if (addParameter.DialogResult == DialogResult.OK) {
                GenericParameter param = new GenericParameter(ioddTools, addParameter);
                environment.GenericParameters.Add(param);
                variableInstances.Add(param.variableInstance);

                if (environment.ConnectorEditorFrame != null) {
                    environment.ConnectorEditorFrame.GetConnector(environment.ConnectorId, true);
                }
                loadMenu();
            }
            addParameter.Dispose();
        }

        /// <summary>
        /// Removes all generic parameters, not only selected ones, from both lists before the
        /// connector and the menu are refreshed.
        /// </summary>
        private void btnRemoveGenericParam_Click(object sender, System.EventArgs e) {
            foreach (GenericParameter p in environment.GenericParameters) {
                variableInstances.Remove(p.variableInstance);
            }
            environment.GenericParameters.Clear();

            if (environment.ConnectorEditorFrame != null) {
                environment.ConnectorEditorFrame.GetConnector(environment.ConnectorId, true);
            }
            loadMenu();
        }

        /// <summary>
        /// On the first paint the tree is stretched down to the generic buttons' bottom edge,
        /// covering them. The handler then unsubscribes, so this happens once; the new delegate
        /// equals the subscribed one because its target and method are the same.
        /// </summary>
        private void ParameterPage_Paint(object sender, PaintEventArgs e) {
            treeTableView.Height = btnAddGenericParam.Bottom - treeTableView.Top;
            this.Paint -= new PaintEventHandler(ParameterPage_Paint);
        }

        #region IEditorPageAppearance2 Members

        /// <summary>
        /// The page reports that it has an online mode.
        /// </summary>
        public bool HasOnlineMode {
            get { return true; }
        }

        #endregion
    }
}
