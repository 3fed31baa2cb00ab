// Part of the stand-in for the platform: the property view ({458169A4-...}) that the SFC and CAM editors open
// for their property models. Part 046 holds the real one; it needs the visualization parts 064 and 073 and is
// not built yet, so this plain list of the focused editor's properties stands until it joins.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PropertyView
{
    [TypeGuid("{458169A4-3ABD-4340-AB70-8B75496D76AA}")]
    public class PropertyViewFactory : IViewFactory
    {
        public string Name { get { return "Properties"; } }

        public string Description { get { return "The properties of the focused editor's selection."; } }

        public Icon SmallIcon { get { return null; } }

        public Icon LargeIcon { get { return null; } }

        public IView Create()
        {
            return new PropertyViewStandIn();
        }
    }

    public class PropertyViewStandIn : UserControl, IView, IPropertyViewEx2
    {
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details };

        public PropertyViewStandIn()
        {
            _list.Columns.Add("Property", 150);
            _list.Columns.Add("Value", 200);
            Controls.Add(_list);
        }

        public event PropertyViewModelEventHandler ChangedViewProperties;

        /// <summary>Lists the properties of the focused model provider's root nodes.</summary>
        public void UpdateModel()
        {
            _list.Items.Clear();
            Control[] focused = UIHelper.GetFocusedControls();
            IPropertyViewModelProvider provider = focused == null ? null : Array.Find(focused, c => c is IPropertyViewModelProvider) as IPropertyViewModelProvider;
            if (provider != null && provider.PropertyRootNodes != null)
                foreach (IPropertyViewNode node in provider.PropertyRootNodes)
                    AddNode(node);
        }

        private void AddNode(IPropertyViewNode node)
        {
            if (node.Item != null)
                _list.Items.Add(new ListViewItem(new[] { node.Item.Name ?? string.Empty, Convert.ToString(node.Item.DataObject) }));
            PropertyViewNodeItemFactory.Node standIn = node as PropertyViewNodeItemFactory.Node;
            if (standIn != null)
                foreach (IPropertyViewNode child in standIn.Children)
                    AddNode(child);
        }

        public Control Control { get { return this; } }

        public Control[] Panes { get { return new Control[] { this }; } }

        public Icon SmallIcon { get { return null; } }

        public Icon LargeIcon { get { return null; } }

        public string Caption { get { return "Properties"; } }

        public string Description { get { return Caption; } }

        public DockingPosition DefaultDockingPosition { get { return DockingPosition.Right; } }

        public DockingPosition PossibleDockingPositions { get { return DockingPosition.Right; } }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }
    }
}
