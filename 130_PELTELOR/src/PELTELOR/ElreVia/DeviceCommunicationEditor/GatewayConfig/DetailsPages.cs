using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    // The details pages of a serial port driver and of a router instance on NodeDetailsPage (written
    // here: no part held them). Their form layouts are missing, so each shows the object's settings
    // in a property grid, which writes the changes into the object.

    internal class SimpleComPortPage : UserControl
    {
        private readonly PropertyGrid _grid = new PropertyGrid();

        public SimpleComPortPage()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.ToolbarVisible = false;
            Controls.Add(_grid);
        }

        internal ComPortDrv ComPort
        {
            get { return _grid.SelectedObject as ComPortDrv; }
            set { _grid.SelectedObject = value; }
        }
    }

    internal class RouterInstancePage : UserControl
    {
        private readonly PropertyGrid _grid = new PropertyGrid();

        public RouterInstancePage()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.ToolbarVisible = false;
            Controls.Add(_grid);
        }

        internal CmpRouterInstance Router
        {
            get { return _grid.SelectedObject as CmpRouterInstance; }
            set { _grid.SelectedObject = value; }
        }
    }
}
