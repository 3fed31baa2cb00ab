/*
 * Details pane that stacks one page per node kind (router, serial port, UDP, shared memory,
 * message and empty) and makes at most one of them visible at a time. Initialize must run once
 * before any Show call, because it adds the pages to Controls and to _views, which ShowView walks.
 * Each Show method loads its object into the page before revealing it. ShowBlockDriver dispatches
 * by runtime type and reports a null driver as an unresolved reference.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig {
    public partial class NodeDetailsPage : UserControl {
        private GatewayController _controller;

        private RouterInstancePage _routerInstancePage = new RouterInstancePage();
        private SimpleComPortPage _comPortPage = new SimpleComPortPage();
        private UdpDriverPage _udpPage = new UdpDriverPage();
        private SharedMemoryPage _shmPage = new SharedMemoryPage();
        private UserControl _emptyPage = new UserControl();
        private MessagePage _messagePage = new MessagePage();
        /// <summary>
        /// Every page that ShowView toggles; a page missing from this list would never be hidden.
        /// </summary>
        List<UserControl> _views = new List<UserControl>();

        public NodeDetailsPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Pages start hidden, so nothing shows until the first Show call.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public void Initialize(GatewayController controller) {
            this._controller = controller;
            _comPortPage.Visible = false;
            _routerInstancePage.Visible = false;
            _udpPage.Visible = false;
            _shmPage.Visible = false;
            _emptyPage.Visible = false;
            _messagePage.Visible = false;
            AddView(_comPortPage);
            AddView(_routerInstancePage);
            AddView(_udpPage);
            AddView(_shmPage);
            AddView(_emptyPage);
            AddView(_messagePage);
        }

        private void AddView(UserControl view) {
            this.Controls.Add(view);
            _views.Add(view);
        }

        /// <summary>
        /// Sets Visible to true only on the matching page and to false on all the others, so
        /// ShowView(_udpPage) hides the other five.
        /// </summary>
        private void ShowView(UserControl view) {
            foreach (UserControl view0 in _views) {
                view0.Visible = (view == view0);
            }
        }

        internal void ShowUnknownNode() {
            ShowView(_emptyPage);
        }

        internal void ShowComPort(ComPortDrv comPort) {
            _comPortPage.ComPort = comPort;
            ShowView(_comPortPage);
        }

        /// <summary>
        /// DefaultDrivers.EtherXDriver gets a fixed info message instead of the editable UDP page.
        /// </summary>
        internal void ShowUdp(UdpDrv udp) {
            if (udp != DefaultDrivers.EtherXDriver) {
                _udpPage.UdpDrv = udp;
                ShowView(_udpPage);
            } else {
                this.ShowMessage(Res.InfoDefaultEthernetConfig);
            }
        }

        internal void ShowRouterDetails(CmpRouterInstance routerInstance) {
            _routerInstancePage.Router = routerInstance;
            ShowView(_routerInstancePage);
        }

        internal void ShowShm(ShmDrv shmDrv) {
            _shmPage.ShmDrv = shmDrv;
            ShowView(_shmPage);
        }

        void ShowMessage(string message) {
            _messagePage.ShowMessage(message);
            ShowView(_messagePage);
        }

        /// <summary>
        /// A null driver fails every type test and reaches the unresolved-reference message, while
        /// a non-null driver of any other type shows the empty page.
        /// </summary>
        internal void ShowBlockDriver(ICmpBlkDrv driver) {
            if (driver is ComPortDrv) {
                this.ShowComPort((ComPortDrv)driver);
            } else if (driver is UdpDrv) {
                this.ShowUdp((UdpDrv)driver);
            } else if (driver is ShmDrv) {
                this.ShowShm((ShmDrv)driver);
            } else if (driver == null) {
                this.ShowMessage(Res.ErrorUnresolvedDriverRef);
            } else {
                this.ShowUnknownNode();
            }
        }
    }
}
