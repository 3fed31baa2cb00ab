/*
 * Tree model for the driver page, with three fixed root categories (serial port, UDP and shared
 * memory), each holding one child node per driver. The constructor creates the single Driver
 * column and the three roots, and DisplayDrivers fills them. BlockDriverPage later reads the
 * category properties to add and remove nodes.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig {
    /// <summary>
    /// The roots are created once per model instance and never reassigned, so the three category
    /// properties stay valid for the model's lifetime.
    /// </summary>
    class DriverTreeTableModel : DefaultTreeTableModel {

        private DriverCategoryNode _comPortCategoryNode;
        internal DriverCategoryNode ComPortCategoryNode {
            get { return _comPortCategoryNode; }
        }
        private DriverCategoryNode _udpCategoryNode;
        internal DriverCategoryNode UdpCategoryNode {
            get { return _udpCategoryNode; }
        }
        private DriverCategoryNode _shmCategoryNode;
        internal DriverCategoryNode ShmCategoryNode {
            get { return _shmCategoryNode; }
        }

        internal DriverTreeTableModel() {
            AddColumn("Driver", HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, false);

            _comPortCategoryNode = new DriverCategoryNode(GatewayConfigInterfaceType.SERIAL_PORT, this, null);
            _udpCategoryNode = new DriverCategoryNode(GatewayConfigInterfaceType.UDP, this, null);
            _shmCategoryNode = new DriverCategoryNode(GatewayConfigInterfaceType.SHARED_MEMORY, this, null);
            AddRootNode(_comPortCategoryNode);
            AddRootNode(_udpCategoryNode);
            AddRootNode(_shmCategoryNode);
        }

        /// <summary>
        /// Appends without clearing, so calling it twice on one model duplicates every node. An
        /// empty list leaves its category without children, and a null list throws in foreach.
        /// </summary>
        internal void DisplayDrivers(List<ComPortDrv> comPorts, List<UdpDrv> udpDrivers, List<ShmDrv> shmDrivers) {
            foreach (ComPortDrv comPort in comPorts) {
                _comPortCategoryNode.AddChild(new ComPortNode(comPort));
            }
            foreach (UdpDrv udpDrv in udpDrivers) {
                _udpCategoryNode.AddChild(new UdpNode(udpDrv));
            }
            foreach (ShmDrv shmDrv in shmDrivers) {
                _shmCategoryNode.AddChild(new ShmNode(shmDrv));
            }
        }
    }
}
