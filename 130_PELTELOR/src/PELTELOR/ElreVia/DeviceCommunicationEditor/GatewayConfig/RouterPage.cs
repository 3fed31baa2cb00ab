/*
 * A user control that shows router instances as a tree beside a details pane and edits them
 * through a GatewayController. ShowRouter rebuilds the tree model from a CmpRouter and its
 * instances. Each router node holds an optional main-net SubnetNode at child index 0 and a subnet
 * container whose children are SubnetNodes. A right-click builds a context menu for the selected
 * node. Each menu action calls the controller first and changes the tree only when the controller
 * reports success or returns a non-null object, then selects the affected node so the details pane
 * follows. Initialize must run before any menu action, because every action uses _controller.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using TD.SandBar;
using sd = System.Drawing;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{

    public class RouterPage : UserControl, IMenuContext
    {
        GatewayController _controller;
        /// <summary>
        /// Starts as an empty model, but ShowRouter replaces it with a new instance. Later
        /// CreateRouter and DeleteRouter act on whichever model ShowRouter last assigned to the
        /// view.
        /// </summary>
        DefaultTreeTableModel _model = new DefaultTreeTableModel();
        MenuBar _menuBar;
        bool _bIsInitialized;
        /// <summary>
        /// Guards against opening a second context menu while one is already being shown from this
        /// page.
        /// </summary>
        bool _bInContextMenu;
        
        public bool IsInitialized
        {
            get { return _bIsInitialized; }
        }

        public RouterPage()
        {
            InitializeComponent();

            //create context menu:
            _menuBar = new MenuBar();
            _menuBar.Renderer = new WhidbeyRenderer();
            routerTreeTableView.MouseUp += new MouseEventHandler(OnTreeViewMouseUp);
        }

        /// <summary>
        /// Reacts only to right-button releases on the router tree. The menu is built from the
        /// current selection, which is null when nothing is selected.
        /// </summary>
        void OnTreeViewMouseUp(object sender, MouseEventArgs e)
        {
            if (sender == (object)routerTreeTableView)
            {
                ITreeTableNode selectedNode = GetSelectedNode();

                if (!_bInContextMenu && e.Button == MouseButtons.Right)
                {
                    MenuBarItem menu = CreateContextMenu(selectedNode);

                    try
                    {
                        _bInContextMenu = true;

                        // The menu opens two pixels right of the click; a click at (100, 50) shows
                        // it at (102, 50).
                        sd.Point point = e.Location;
                        point.X += 2;
                        point.Y -= 0;

                        // The menu is attached to _menuBar only while it is shown. The finally
                        // block detaches it and clears the guard flag even if Show throws, so a
                        // later right-click can open a menu again.
                        _menuBar.Items.Add(menu);
                        menu.Show((Control)sender, point);
                    }
                    finally
                    {
                        _menuBar.Items.Remove(menu);
                        _bInContextMenu = false;
                    }
                }
            }
        }

        /// <summary>
        /// Callers pass an ITreeTableNode, so overload resolution reaches this method rather than
        /// the typed overloads below. A node that implements IRouterPageContextMenuProvider builds
        /// its own menu and receives this page. Any other node, including null, gets a menu that
        /// only offers a new router.
        /// </summary>
        internal MenuBarItem CreateContextMenu(ITreeTableNode selectedNode)
        {
            if (selectedNode is IRouterPageContextMenuProvider)
            {
                IRouterPageContextMenuProvider menuProvider = (IRouterPageContextMenuProvider)selectedNode;
                return menuProvider.CreateContextMenu(this);
            }

            MenuBarItem menu = new MenuBarItem();
            menu.Items.Add(new MenuButtonItem(Res.MenuNewRouter, (System.EventHandler)delegate(object e, System.EventArgs g)
                 {
                     CreateRouter();
                 }) { Icon = MenuIcons.NewRouter });

            return menu;
        }

        /// <summary>
        /// Menu for a router node: new router, delete this router, or set its main net.
        /// </summary>
        internal MenuBarItem CreateContextMenu(RouterNode routerNode)
        {
            MenuBarItem menu = new MenuBarItem();
            MenuButtonItem menuButtonNew = new MenuButtonItem(Res.MenuNewRouter, (System.EventHandler)delegate(object e, System.EventArgs g)
                {
                    CreateRouter();
                }) { Icon = MenuIcons.NewRouter };

            MenuButtonItem menuButtonDelete = new MenuButtonItem(Res.MenuDelete, (System.EventHandler)delegate(object e, System.EventArgs g)
                                                                               {
                                                                                   DeleteRouter(routerNode);
                                                                               }) { Icon = MenuIcons.Delete };

            MenuButtonItem menuButtonSetMainnet = new MenuButtonItem(Res.MenuSetMainNet , (System.EventHandler)delegate(object e, System.EventArgs g)
                {
                    ChangeMainnet(routerNode);
                });

            menu.Items.Add(menuButtonNew);
            menu.Items.Add(menuButtonDelete);
            menu.Items.Add(menuButtonSetMainnet);

            return menu;
        }

        /// <summary>
        /// A SubnetNode whose parent is the router itself is the main-net node, so it offers set
        /// and remove main net. Any other SubnetNode sits under the router's subnet container, and
        /// Remove takes it out of that container.
        /// </summary>
        internal MenuBarItem CreateContextMenu(SubnetNode subnetNode)
        {
            MenuBarItem menu = new MenuBarItem();

            if (subnetNode.Parent is RouterNode)
            {
                RouterNode routerNode = subnetNode.Parent as RouterNode;

                MenuButtonItem menuButtonSetMainnet = new MenuButtonItem(Res.MenuSetMainNet, (System.EventHandler)delegate(object e, System.EventArgs g)
                {
                    ChangeMainnet(routerNode);
                });

                MenuButtonItem menuButtonDelete = new MenuButtonItem(Res.MenuRemove, (System.EventHandler)delegate(object e, System.EventArgs g)
                                                                              {
                                                                                  RemoveMainnet(routerNode);
                                                                              }) { Icon = MenuIcons.Remove };


                menu.Items.Add(menuButtonSetMainnet);
                menu.Items.Add(menuButtonDelete);
            }
            else
            {
                MenuButtonItem menuButtonDelete = new MenuButtonItem(Res.MenuRemove , (System.EventHandler)delegate(object e, System.EventArgs g)
                                                                                   {
                                                                                       RemoveSubnet(subnetNode);
                                                                                   }) { Icon = MenuIcons.Remove };
                menu.Items.Add(menuButtonDelete);
            }
            return menu;
        }

        /// <summary>
        /// Menu for the subnet container. Add assigns a new subnet driver to the router that owns
        /// the container.
        /// </summary>
        internal MenuBarItem CreateContextMenu(ContainerNode subnetNode)
        {
            MenuBarItem menu = new MenuBarItem();
            RouterNode routerNode = subnetNode.Parent as RouterNode;

            MenuButtonItem menuButtonAdd = new MenuButtonItem(Res.MenuAdd, (System.EventHandler)delegate(object e, System.EventArgs g)
                                                                               {
                                                                                   AddSubnet(routerNode);
                                                                               }) { Icon = MenuIcons.Add };
            menu.Items.Add(menuButtonAdd);

            return menu;
        }
        
        void RemoveSubnet(SubnetNode subnetNode)
        {
            // A regular subnet's parent is the subnet container, and the container's parent is the
            // router, so two Parent steps are needed. If no router is found, the call does
            // nothing.
            RouterNode routerNode = subnetNode.Parent.Parent as RouterNode;
            if (routerNode != null)
            {
                routerNode.SubnetNode.RemoveChild(subnetNode);
                _controller.RemoveSubnet(routerNode.UserObject, subnetNode.DriverRef);
            }
        }

        void AddSubnet(RouterNode routerNode)
        {
            // The controller chooses and assigns the driver. A null result leaves the tree
            // unchanged.
            IBlockDriverReference newSubnetObject = _controller.AssignSubnetDriver(routerNode.UserObject);
            if (newSubnetObject != null)
            {
                SubnetNode newSubnetNode = new SubnetNode(newSubnetObject);

                routerNode.SubnetNode.AddChild(newSubnetNode);

                SelectNode(newSubnetNode);
            }
        }

        /// <summary>
        /// Selects a model node in the view and scrolls it into view. If the node is already
        /// selected, the selection does not change, so the details are refreshed directly. A node
        /// with no view node is ignored.
        /// </summary>
        void SelectNode(ITreeTableNode node)
        {
            TreeTableViewNode treeTableViewNode = routerTreeTableView.GetViewNode(node);
            if (treeTableViewNode != null)
            {
                if (!treeTableViewNode.Selected)
                {
                    treeTableViewNode.Selected = true;
                }
                else
                {
                    DisplayNodeDetails(node);
                }

                treeTableViewNode.EnsureVisible(0);
            }
        }

        /// <summary>
        /// If the controller returns null, nothing changes. Otherwise a missing main-net node is
        /// created and inserted at index 0, ahead of the subnet container, matching the layout
        /// ShowRouter builds. An existing main-net node keeps its place and only gets the new
        /// driver reference.
        /// </summary>
        void ChangeMainnet(RouterNode routerNode)
        {
            IBlockDriverReference newMainNetObject = _controller.ChangeMainNetDriver(routerNode.UserObject);

            if (newMainNetObject != null)
            {
                if (routerNode.MainNetNode == null)
                {
                    routerNode.MainNetNode = new SubnetNode(newMainNetObject);
                    routerNode.InsertChild(0,routerNode.MainNetNode);
                }
                else
                {
                    routerNode.MainNetNode.DriverRef = newMainNetObject;
                }

                SelectNode(routerNode.MainNetNode);
            }
        }

        /// <summary>
        /// Removes the main net from the controller and then from the tree. MainNetNode is cleared
        /// so that a later ChangeMainnet creates and inserts a fresh node. Afterwards the router is
        /// selected, because the removed node can no longer be.
        /// </summary>
        void RemoveMainnet(RouterNode routerNode)
        {
            if (routerNode.MainNetNode != null)
            {
                _controller.RemoveMainNetDriverRef(routerNode.UserObject);
                routerNode.RemoveChild(routerNode.MainNetNode);
                routerNode.MainNetNode = null;

                SelectNode(routerNode);
            }
        }

        void DeleteRouter(RouterNode routerNode)
        {
            if (routerNode != null)
            {
                CmpRouterInstance routerInstance = routerNode.UserObject;
                // The root node is removed only if the controller confirms the deletion, so a
                // refused delete leaves the tree untouched.
                if (_controller.DeleteRouterInstance(routerInstance))
                {
                    _model.RemoveRootNode(routerNode);
                }
            }
        }

        void CreateRouter()
        {
            CmpRouterInstance routerInstance = _controller.CreateRouterInstance();
            if (routerInstance != null)
            {
                // New routers become root nodes under the current model's sentinel, like the nodes
                // ShowRouter creates.
                RouterNode routerNode = new RouterNode(routerInstance, _model, _model.Sentinel);
                _model.AddRootNode(routerNode);
                SelectNode(routerNode);
            }
        }

        /// <summary>
        /// Stores the controller and gives it a back-reference to this page. It also passes the
        /// controller to the details page, then sets the flag that IsInitialized reports.
        /// </summary>
        public void Initialize(GatewayController controller)
        {
            _controller = controller;
            _controller.RouterPage = this;

            detailsPage.Initialize(controller);
            _bIsInitialized = true;
        }
        
        void RouterPage_Load(object sender, System.EventArgs e)
        {
        }
        
        void routerTreeTableView_SelectionChanged(object sender, System.EventArgs e)
        {
            ITreeTableNode node = GetSelectedNode();
            DisplayNodeDetails(node);
        }

        /// <summary>
        /// Nodes that implement IDetailsProvider fill the details page themselves. Any other node,
        /// and null, makes the page show its unknown-node view.
        /// </summary>
        void DisplayNodeDetails(ITreeTableNode node)
        {
            if (node is IDetailsProvider)
            {
                IDetailsProvider detailsProvider = (IDetailsProvider)node;
                detailsProvider.ShowDetails(detailsPage);
            }
            else
            {
                detailsPage.ShowUnknownNode();
            }
        }

        /// <summary>
        /// Returns the model node behind the first selected view node, or null if nothing is
        /// selected. MultiSelect is off on this view, so there is at most one.
        /// </summary>
        ITreeTableNode GetSelectedNode()
        {
            var selectedNodes = routerTreeTableView.SelectedNodes;
            if (selectedNodes.Count > 0)
            {
                TreeTableViewNode viewNode = selectedNodes[0];
                ITreeTableNode node = routerTreeTableView.GetModelNode(viewNode);
                return node;
            }
            return null;
        }

        /// <summary>
        /// Binds the CmpRouter to the form controls and error provider, then builds a fresh
        /// single-column model. For each instance, the main net is inserted at index 0 when
        /// present, the router is added as a root, and each subnet interface becomes a child of the
        /// router's subnet container. Assigning the model to the view last and expanding it shows
        /// the whole tree open.
        /// </summary>
        internal void ShowRouter(CmpRouter cmpRouter, List<CmpRouterInstance> routers)
        {
            this.cmpRouterBindingSource.DataSource = cmpRouter;
            this.errorProvider.DataSource = this.cmpRouterBindingSource;

            _model = new DefaultTreeTableModel();
            _model.AddColumn("Router", HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString,
                             IconTextBoxTreeTableViewEditor.TextBox, false);

            foreach (CmpRouterInstance routerInstance in routers)
            {
                RouterNode routerNode = new RouterNode(routerInstance, _model, _model.Sentinel);

                if(routerInstance.MainNet != null)
                {
                    routerNode.MainNetNode = new SubnetNode(routerInstance.MainNet);
                    routerNode.InsertChild(0, routerNode.MainNetNode);
                }
                _model.AddRootNode(routerNode);

                foreach (IBlockDriverReference subnet in routerInstance.SubnetInterfaces)
                {
                    routerNode.SubnetNode.AddChild(new SubnetNode(subnet));
                }
            }

            // The text is also set here, although maxRoutersTextBox is bound to MaxRouters through
            // the binding source.
            maxRoutersTextBox.Text = cmpRouter.MaxRouters;

            routerTreeTableView.Model = _model;
            routerTreeTableView.ExpandAll();
        }

        #region Designer

        System.ComponentModel.IContainer components;
        TreeTableView routerTreeTableView;
        System.Windows.Forms.CheckBox enableParallelRoutingCheckBox;
        System.Windows.Forms.TextBox maxRoutersTextBox;
        System.Windows.Forms.Label label1;
        /// <summary>
        /// Receives the details of the selected node through DisplayNodeDetails.
        /// </summary>
        NodeDetailsPage detailsPage;
        System.Windows.Forms.BindingSource cmpRouterBindingSource;
        System.Windows.Forms.ErrorProvider errorProvider;

        /// <summary>
        /// Disposing components also disposes the binding source and error provider, which were
        /// created with that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls and connects SelectionChanged to
        /// routerTreeTableView_SelectionChanged. The check box is bound to EnableParallelRouting
        /// and the text box to MaxRouters through cmpRouterBindingSource. The text box writes back
        /// on every property change, and the binding source holds only the CmpRouter type until
        /// ShowRouter assigns an instance.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RouterPage));
            this.routerTreeTableView = new TreeTableView();
            this.enableParallelRoutingCheckBox = new System.Windows.Forms.CheckBox();
            this.cmpRouterBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.maxRoutersTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.detailsPage = new NodeDetailsPage();
            ((System.ComponentModel.ISupportInitialize)(this.cmpRouterBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // routerTreeTableView
            // 
            resources.ApplyResources(this.routerTreeTableView, "routerTreeTableView");
            this.routerTreeTableView.BackColor = sd.SystemColors.Window;
            this.routerTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.routerTreeTableView.DoNotShrinkColumnsAutomatically = false;
            this.routerTreeTableView.GridLines = false;
            this.routerTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.routerTreeTableView.HideSelection = true;
            this.routerTreeTableView.ImmediateEdit = false;
            this.routerTreeTableView.Indent = 20;
            this.routerTreeTableView.KeepColumnWidthsAdjusted = true;
            this.routerTreeTableView.Model = null;
            this.routerTreeTableView.MultiSelect = false;
            this.routerTreeTableView.Name = "routerTreeTableView";
            this.routerTreeTableView.OpenEditOnDblClk = false;
            this.routerTreeTableView.ReadOnly = false;
            this.routerTreeTableView.Scrollable = true;
            this.routerTreeTableView.ShowLines = true;
            this.routerTreeTableView.ShowPlusMinus = true;
            this.routerTreeTableView.ShowRootLines = true;
            this.routerTreeTableView.SelectionChanged += new System.EventHandler(this.routerTreeTableView_SelectionChanged);
            // 
            // enableParallelRoutingCheckBox
            // 
            resources.ApplyResources(this.enableParallelRoutingCheckBox, "enableParallelRoutingCheckBox");
            this.enableParallelRoutingCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("CheckState", this.cmpRouterBindingSource, "EnableParallelRouting", true));
            this.enableParallelRoutingCheckBox.Name = "enableParallelRoutingCheckBox";
            this.enableParallelRoutingCheckBox.UseVisualStyleBackColor = true;
            // 
            // cmpRouterBindingSource
            // 
            this.cmpRouterBindingSource.DataSource = typeof(CmpRouter);
            // 
            // maxRoutersTextBox
            // 
            this.maxRoutersTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.cmpRouterBindingSource, "MaxRouters", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.maxRoutersTextBox, "maxRoutersTextBox");
            this.maxRoutersTextBox.Name = "maxRoutersTextBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // detailsPage
            // 
            resources.ApplyResources(this.detailsPage, "detailsPage");
            this.detailsPage.Name = "detailsPage";
            // 
            // RouterPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.detailsPage);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.maxRoutersTextBox);
            this.Controls.Add(this.enableParallelRoutingCheckBox);
            this.Controls.Add(this.routerTreeTableView);
            this.Name = "RouterPage";
            this.Load += new System.EventHandler(this.RouterPage_Load);
            ((System.ComponentModel.ISupportInitialize)(this.cmpRouterBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
