using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using TD.SandBar;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    // The tree nodes of the block driver page and the router page (written here: no part held them;
    // their members are what BlockDriverPage, DriverTreeTableModel and RouterPage use).

    /// <summary>
    /// A node of the gateway configuration trees: one cell with an icon and a label, children in a
    /// list. A node added to a parent takes the parent's model, so the view hears of the change.
    /// </summary>
    internal abstract class GatewayConfigNode : ITreeTableNode
    {
        private readonly List<ITreeTableNode> _children = new List<ITreeTableNode>();
        private ITreeTableNode _parent;
        private TreeTableModel _model;

        protected GatewayConfigNode(TreeTableModel model, ITreeTableNode parent)
        {
            _model = model;
            _parent = parent;
        }

        protected abstract string Label { get; }

        protected abstract Image Image { get; }

        public ITreeTableNode Parent
        {
            get { return (_parent == null && _model != null) ? _model.Sentinel : _parent; }
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        public object GetValue(int nColumnIndex)
        {
            return new IconLabelTreeTableViewCellData(Image, Label);
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public void SetValue(int nColumnIndex, object value)
        {
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ITreeTableNode node = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = node;
            if (_model != null)
                _model.RaiseStructureChanged(new TreeTableModelEventArgs(this, -1, null));
        }

        internal void AddChild(GatewayConfigNode node)
        {
            InsertChild(_children.Count, node);
        }

        internal void InsertChild(int nIndex, GatewayConfigNode node)
        {
            node._parent = this;
            node._model = _model;
            _children.Insert(nIndex, node);
            if (_model != null)
                _model.RaiseInserted(new TreeTableModelEventArgs(this, nIndex, node));
        }

        internal void RemoveChild(GatewayConfigNode node)
        {
            int nIndex = _children.IndexOf(node);
            if (nIndex < 0)
                return;
            _children.RemoveAt(nIndex);
            if (_model != null)
                _model.RaiseRemoved(new TreeTableModelEventArgs(this, nIndex, node));
        }

        /// <summary>Tells the view that the label or icon changed.</summary>
        protected void RaiseChanged()
        {
            ITreeTableNode parent = Parent;
            if (_model != null && parent != null)
                _model.RaiseChanged(new TreeTableModelEventArgs(parent, parent.GetIndex(this), this));
        }
    }

    /// <summary>The root node of one kind of block driver (serial port, UDP, shared memory).</summary>
    internal class DriverCategoryNode : GatewayConfigNode
    {
        private readonly GatewayConfigInterfaceType _type;

        internal DriverCategoryNode(GatewayConfigInterfaceType type, TreeTableModel model, ITreeTableNode parent)
            : base(model, parent)
        {
            _type = type;
        }

        internal GatewayConfigInterfaceType UserObject
        {
            get { return _type; }
        }

        protected override string Label
        {
            get { return _type.ToString(); }
        }

        protected override Image Image
        {
            get { return Icons.Folder; }
        }
    }

    /// <summary>A block driver under its category; the details page shows its settings.</summary>
    internal abstract class BlockDriverNode<T> : GatewayConfigNode, IDetailsProvider, IBlockDriverNode where T : class, ICmpBlkDrv
    {
        private readonly T _driver;

        protected BlockDriverNode(T driver)
            : base(null, null)
        {
            _driver = driver;
            _driver.PropertyChanged += (sender, e) => RaiseChanged();
        }

        internal T UserObject
        {
            get { return _driver; }
        }

        public string Name
        {
            get { return _driver.Name; }
        }

        public ICmpBlkDrv Driver
        {
            get { return _driver; }
        }

        protected override string Label
        {
            get { return _driver.Name; }
        }

        protected override Image Image
        {
            get { return Icons.GetDriverIcon(_driver); }
        }

        public void ShowDetails(NodeDetailsPage view)
        {
            view.ShowBlockDriver(_driver);
        }
    }

    internal class ComPortNode : BlockDriverNode<ComPortDrv>
    {
        internal ComPortNode(ComPortDrv comPort) : base(comPort) { }
    }

    internal class UdpNode : BlockDriverNode<UdpDrv>
    {
        internal UdpNode(UdpDrv udpDrv) : base(udpDrv) { }
    }

    internal class ShmNode : BlockDriverNode<ShmDrv>
    {
        internal ShmNode(ShmDrv shmDrv) : base(shmDrv) { }
    }

    /// <summary>A router instance: its main net first, then the container of its subnets.</summary>
    internal class RouterNode : GatewayConfigNode, IDetailsProvider, IRouterPageContextMenuProvider
    {
        private readonly CmpRouterInstance _router;
        private readonly ContainerNode _subnetNode;

        internal RouterNode(CmpRouterInstance router, TreeTableModel model, ITreeTableNode parent)
            : base(model, parent)
        {
            _router = router;
            _router.PropertyChanged += (sender, e) => RaiseChanged();
            _subnetNode = new ContainerNode();
            AddChild(_subnetNode);
        }

        internal CmpRouterInstance UserObject
        {
            get { return _router; }
        }

        /// <summary>The node of the main net, null where the router has none.</summary>
        internal SubnetNode MainNetNode { get; set; }

        /// <summary>The container of the router's subnets.</summary>
        internal ContainerNode SubnetNode
        {
            get { return _subnetNode; }
        }

        protected override string Label
        {
            get { return _router.Name; }
        }

        protected override Image Image
        {
            get { return Icons.Router; }
        }

        public void ShowDetails(NodeDetailsPage view)
        {
            view.ShowRouterDetails(_router);
        }

        public MenuBarItem CreateContextMenu(RouterPage menuContext)
        {
            return menuContext.CreateContextMenu(this);
        }
    }

    /// <summary>The "Subnets" folder of a router.</summary>
    internal class ContainerNode : GatewayConfigNode, IRouterPageContextMenuProvider
    {
        internal ContainerNode() : base(null, null) { }

        protected override string Label
        {
            get { return "Subnets"; }
        }

        protected override Image Image
        {
            get { return Icons.Folder; }
        }

        public MenuBarItem CreateContextMenu(RouterPage menuContext)
        {
            return menuContext.CreateContextMenu(this);
        }
    }

    /// <summary>A reference of a router to a block driver (its main net or a subnet).</summary>
    internal class SubnetNode : GatewayConfigNode, IDetailsProvider, IRouterPageContextMenuProvider
    {
        private IBlockDriverReference _driverRef;

        internal SubnetNode(IBlockDriverReference driverRef)
            : base(null, null)
        {
            DriverRef = driverRef;
        }

        internal IBlockDriverReference DriverRef
        {
            get { return _driverRef; }
            set
            {
                if (_driverRef != null)
                    _driverRef.PropertyChanged -= OnDriverRefChanged;
                _driverRef = value;
                if (_driverRef != null)
                    _driverRef.PropertyChanged += OnDriverRefChanged;
                RaiseChanged();
            }
        }

        private void OnDriverRefChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseChanged();
        }

        protected override string Label
        {
            get { return _driverRef.Name; }
        }

        protected override Image Image
        {
            get { return _driverRef.Driver != null ? Icons.GetDriverIcon(_driverRef.Driver) : Icons.Error; }
        }

        public void ShowDetails(NodeDetailsPage view)
        {
            view.ShowBlockDriver(_driverRef.Driver);
        }

        public MenuBarItem CreateContextMenu(RouterPage menuContext)
        {
            return menuContext.CreateContextMenu(this);
        }
    }

    /// <summary>A page that offers context menus for its tree's nodes.</summary>
    public interface IMenuContext { }
}
