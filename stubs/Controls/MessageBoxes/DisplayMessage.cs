// Part of the stand-in for the platform: message boxes shown before the engine's message service exists; after that the service shows them.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.MessageBoxes
{
    public static class DisplayMessage
    {
        public static void Error(string stMessage)
        {
            PELTELOR.ElreVia.Core.IMessageService service = EngineMessageService();
            if (service != null)
                service.Error(stMessage);
            else
                MessageBox.Show(stMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Information(string stMessage)
        {
            PELTELOR.ElreVia.Core.IMessageService service = EngineMessageService();
            if (service != null)
                service.Information(stMessage);
            else
                MessageBox.Show(stMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Once the engine exists, its message service shows the messages (message boxes, unless
        /// the start or a test set another).</summary>
        private static PELTELOR.ElreVia.Core.IMessageService EngineMessageService()
        {
            PELTELOR.ElreVia.Core.Components.ComponentManager manager = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton;
            if (manager == null || !manager.InstanceFactory.IsSystemInstanceAvailable("PELTELOR.ElreVia.Core.IEngine"))
                return null;
            return PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService;
        }
    }
}
