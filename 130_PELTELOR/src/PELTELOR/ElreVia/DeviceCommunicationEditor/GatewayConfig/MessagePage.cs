/*
 * User control showing one text message beside a picture box; NodeDetailsPage shows it in place of
 * an editor page for notices.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig {
    public partial class MessagePage : UserControl {
        public MessagePage() {
            InitializeComponent();
        }

        internal void ShowMessage(string message) {
            this.messageLabel.Text = message;
        }
    }
}
