// Part of the stand-in for the platform: Help > About. It shows the About box that the OEM
// customization gives (key "AboutDialog" of the null section) over the main window; without one it
// names the product in a message.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Commands
{
    /// <summary>
    /// Help command that takes no batch arguments and is hidden from context menus: it shows the
    /// OEM customization's "AboutDialog" form modally over the main frame and disposes it
    /// afterwards, or else shows the product name as a message.
    /// </summary>
    [TypeGuid("{A7322206-15EA-4E87-A15D-FF7B814D6A28}")]
    public class AboutCommand : IStandardCommand
    {
        public Guid Category
        {
            get { return HelpCommandCategory.Guid; }
        }

        public string Name
        {
            get { return "About..."; }
        }

        public string Description
        {
            get { return "Shows information about the program"; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public bool Enabled
        {
            get { return true; }
        }

        public string[] BatchCommand
        {
            get { return null; }
        }

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            IOEMCustomization oem = ((IEngine3)SystemInstances.Engine).OEMCustomization;
            Form dialog = oem.HasValue(null, "AboutDialog") ? oem.GetValue(null, "AboutDialog") as Form : null;
            if (dialog == null)
            {
                SystemInstances.Engine.MessageService.Information(oem.ProductName);
                return;
            }
            using (dialog)
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ShowDialog(SystemInstances.FrameForm);
            }
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }
    }
}
