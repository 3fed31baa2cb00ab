/*
 * Form that hosts a RouterPage and implements IGatewayConfigEditor by returning itself as the
 * editor control and holding the gateway parameters set through Params.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig {
    [AssociatedOnlineHelpTopicAttribute("elrevia.chm::/connect_to_local_gateway.htm")]
    public partial class RouterForm : System.Windows.Forms.Form, IGatewayConfigEditor {
        /// <summary>
        /// Only stored and returned through Params.
        /// </summary>
        IGatewayParams _gatewayParameters;

        public RouterForm() {
            InitializeComponent();
        }

        #region IGatewayConfigEditor Members

        public Control Control {
            get { return this; }
        }

        public IGatewayParams Params {
            get {
                return _gatewayParameters;
            }
            set {
                _gatewayParameters = value;
            }
        }

        #endregion
    }
}
