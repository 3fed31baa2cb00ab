/*
 * Hosts a tree of block drivers grouped into serial-port, UDP and shared-memory categories beside
 * a details pane, and lets the user add or delete drivers from a right-click menu. Initialize must
 * run first: it stores the GatewayController, registers this page as the controller's DriverPage
 * and hands the controller to the details pane. DisplayDrivers then builds a fresh
 * DriverTreeTableModel and binds it to the view. Menu actions ask the controller to create or
 * delete a driver and change the tree only when the controller reports success. When the selection
 * changes, the selected node fills the details pane if it implements IDetailsProvider.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.CommonIcons;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig {
    public partial class BlockDriverPage : UserControl {

        /// <summary>
        /// Starts as an empty three-category model and is replaced on every DisplayDrivers call;
        /// the delete handlers reach the category nodes through this field, so they act on the
        /// model currently bound to the view.
        /// </summary>
        private DriverTreeTableModel _model = new DriverTreeTableModel();
        /// <summary>
        /// Null until Initialize runs; every create and delete action calls through it.
        /// </summary>
        GatewayController _controller;
        /// <summary>
        /// Set while a context menu is being shown from OnTreeViewMouseUp, so a second mouse-up
        /// cannot open another one on top of it.
        /// </summary>
        private bool _bInContextMenu;
        /// <summary>
        /// Menu bar that owns each context menu only while it is shown; the menu is added here
        /// before Show and removed again afterwards.
        /// </summary>
        private TD.SandBar.MenuBar _menuBar;

        public BlockDriverPage() {
            InitializeComponent();
            _menuBar = new TD.SandBar.MenuBar();
            _menuBar.Renderer = new TD.SandBar.WhidbeyRenderer();
            driverTreeTableView.MouseUp += OnTreeViewMouseUp;
        }

        /// <summary>
        /// Opens a menu only on a right-button release, with a node selected and no menu already
        /// open. The menu appears 2 pixels right of the cursor, so a click at (40, 10) opens it at
        /// (42, 10). The finally block detaches the menu from _menuBar and clears the flag even if
        /// Show throws.
        /// </summary>
        void OnTreeViewMouseUp(object sender, MouseEventArgs e) {
            if (sender == driverTreeTableView) {
                ITreeTableNode selectedNode = GetSelectedNode();
                if (!_bInContextMenu && e.Button == MouseButtons.Right && selectedNode != null) {
                    TD.SandBar.MenuBarItem menu = CreateContextMenu(selectedNode);
                    try {
                        _bInContextMenu = true;
                        Point location = e.Location;
                        location.X += 2;
                        _menuBar.Items.Add(menu);
                        menu.Show((Control)sender, location);
                    } finally {
                        _menuBar.Items.Remove(menu);
                        _bInContextMenu = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-item menu chosen by the node's type: a category node gets a New item for
        /// its interface type, and a driver node gets Delete. Any other node type yields an empty
        /// menu, which is still shown. Each handler captures the node, so the action applies to the
        /// node that was selected when the menu was built.
        /// </summary>
        TD.SandBar.MenuBarItem CreateContextMenu(ITreeTableNode selectedNode) {
            TD.SandBar.MenuBarItem menuBarItem = new TD.SandBar.MenuBarItem();
            if (selectedNode is DriverCategoryNode) {
                DriverCategoryNode driverNode = selectedNode as DriverCategoryNode;
                if (driverNode.UserObject == GatewayConfigInterfaceType.SERIAL_PORT) {
                    TD.SandBar.MenuButtonItem newComPort = new TD.SandBar.MenuButtonItem(Res.MenuNew, new EventHandler((e, args) => CreateComPort(driverNode)));
                    newComPort.Icon = MenuIcons.NewComPort;
                    menuBarItem.Items.Add(newComPort);
                } else if (driverNode.UserObject == GatewayConfigInterfaceType.UDP) {
                    TD.SandBar.MenuButtonItem newUdpDriver = new TD.SandBar.MenuButtonItem(Res.MenuNew, new EventHandler((e, args) => CreateUdpDriver(driverNode)));
                    newUdpDriver.Icon = MenuIcons.NewUdpDriver;
                    menuBarItem.Items.Add(newUdpDriver);
                } else if (driverNode.UserObject == GatewayConfigInterfaceType.SHARED_MEMORY) {
                    TD.SandBar.MenuButtonItem newShmDriver = new TD.SandBar.MenuButtonItem(Res.MenuNew, new EventHandler((e, args) => CreateShmDriver(driverNode)));
                    newShmDriver.Icon = MenuIcons.NewSharedMemory;
                    menuBarItem.Items.Add(newShmDriver);
                }
            } else if (selectedNode is ComPortNode) {
                TD.SandBar.MenuButtonItem deleteMenu = new TD.SandBar.MenuButtonItem(Res.MenuDelete, new EventHandler((e, args) => DeleteComPort(selectedNode as ComPortNode)));
                deleteMenu.Icon = MenuIcons.Delete;
                menuBarItem.Items.Add(deleteMenu);
            } else if (selectedNode is UdpNode) {
                UdpNode udpNode = selectedNode as UdpNode;
                TD.SandBar.MenuButtonItem deleteMenu = new TD.SandBar.MenuButtonItem(Res.MenuDelete, new EventHandler((e, args) => DeleteUdpDriver(selectedNode as UdpNode)));
                deleteMenu.Icon = MenuIcons.Delete;
                // Delete is disabled for DefaultDrivers.EtherXDriver; NodeDetailsPage also shows a
                // message instead of the UDP editor for that driver.
                deleteMenu.Enabled = udpNode.Driver != DefaultDrivers.EtherXDriver;
                menuBarItem.Items.Add(deleteMenu);
            } else if (selectedNode is ShmNode) {
                TD.SandBar.MenuButtonItem deleteMenu = new TD.SandBar.MenuButtonItem(Res.MenuDelete, new EventHandler((e, args) => DeleteShmDriver(selectedNode as ShmNode)));
                deleteMenu.Icon = MenuIcons.Delete;
                menuBarItem.Items.Add(deleteMenu);
            }
            return menuBarItem;
        }

        /// <summary>
        /// The node is removed only after the controller confirms the delete; a false result leaves
        /// the tree unchanged.
        /// </summary>
        void DeleteShmDriver(ShmNode shmNode) {
            if (_controller.DeleteShmDriver(shmNode.UserObject)) {
                _model.ShmCategoryNode.RemoveChild(shmNode);
            }
        }

        /// <summary>
        /// A null result from the controller means nothing was created, so the tree stays as it is.
        /// Otherwise the new node is appended under the clicked category, selected and scrolled
        /// into view.
        /// </summary>
        void CreateShmDriver(DriverCategoryNode driverNode) {
            ShmDrv drv = _controller.CreateShmDriver();
            if (drv != null) {
                ShmNode node = new ShmNode(drv);
                driverNode.AddChild(node);
                SelectNode(node);
            }
        }

        /// <summary>
        /// Same confirm-then-remove order as DeleteShmDriver, against the UDP category.
        /// </summary>
        void DeleteUdpDriver(UdpNode udpNode) {
            if (_controller.DeleteUdpDriver(udpNode.UserObject)) {
                _model.UdpCategoryNode.RemoveChild(udpNode);
            }
        }

        /// <summary>
        /// Same create-then-select order as CreateShmDriver, for UDP drivers.
        /// </summary>
        void CreateUdpDriver(DriverCategoryNode driverNode) {
            UdpDrv udpDrv = _controller.CreateUdpDriver();
            if (udpDrv != null) {
                UdpNode node = new UdpNode(udpDrv);
                driverNode.AddChild(node);
                SelectNode(node);
            }
        }

        /// <summary>
        /// Same confirm-then-remove order as DeleteShmDriver, against the serial-port category.
        /// </summary>
        void DeleteComPort(ComPortNode comPortNode) {
            if (_controller.DeleteComPort(comPortNode.UserObject)) {
                _model.ComPortCategoryNode.RemoveChild(comPortNode);
            }
        }

        /// <summary>
        /// Same create-then-select order as CreateShmDriver, for serial ports.
        /// </summary>
        void CreateComPort(DriverCategoryNode driverNode) {
            ComPortDrv comPort = _controller.CreateComPort();
            if (comPort != null) {
                ComPortNode node = new ComPortNode(comPort);
                driverNode.AddChild(node);
                SelectNode(node);
            }
        }

        /// <summary>
        /// Must run before the menu or DisplayDrivers is used; the assignment gives the controller
        /// a reference back to this page.
        /// </summary>
        public void Initialize(GatewayController controller) {
            _controller = controller;
            _controller.DriverPage = this;
            this.detailsPage.Initialize(controller);
        }

        private void RouterPage_Load(object sender, EventArgs e) {
        }

        /// <summary>
        /// Nodes that implement IDetailsProvider fill the details pane themselves. Anything else,
        /// including no selection (GetSelectedNode returns null), shows the empty view.
        /// </summary>
        private void driverTreeTableView_SelectionChanged(object sender, EventArgs e) {
            ITreeTableNode selectedNode = GetSelectedNode();
            IDetailsProvider detailsProvider = selectedNode as IDetailsProvider;
            if (detailsProvider != null) {
                detailsProvider.ShowDetails(this.detailsPage);
            } else {
                this.detailsPage.ShowUnknownNode();
            }
        }

        /// <summary>
        /// With MultiSelect off, at most one view node is selected; the first one is mapped back to
        /// its model node.
        /// </summary>
        ITreeTableNode GetSelectedNode() {
            var selectedNodes = this.driverTreeTableView.SelectedNodes;
            if (selectedNodes.Count > 0) {
                TreeTableViewNode node = selectedNodes[0];
                ITreeTableNode routerNode = this.driverTreeTableView.GetModelNode(node);
                return routerNode;
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the view has no node for this model node.
        /// </summary>
        void SelectNode(ITreeTableNode node) {
            TreeTableViewNode viewNode = driverTreeTableView.GetViewNode(node);
            if (viewNode != null) {
                viewNode.Selected = true;
                viewNode.EnsureVisible(0);
            }
        }
        /// <summary>
        /// Builds a new model instead of clearing the old one, because
        /// DriverTreeTableModel.DisplayDrivers only appends. It then rebinds the view and expands
        /// every category.
        /// </summary>
        internal void DisplayDrivers(List<ComPortDrv> comPorts, List<UdpDrv> udpDrivers, List<ShmDrv> shmDrivers) {
            _model = new DriverTreeTableModel();
            _model.DisplayDrivers(comPorts, udpDrivers, shmDrivers);
            driverTreeTableView.Model = _model;
            driverTreeTableView.ExpandAll();
        }
    }
}
