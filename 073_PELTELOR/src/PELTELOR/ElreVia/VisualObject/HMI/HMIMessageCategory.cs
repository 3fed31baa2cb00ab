/*
 * Message category for HMI messages, exposing a localized text and the small HMI visualization
 * icon; one shared instance is offered through Singleton.
 */
using PELTELOR.ElreVia.Core.Messages;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    [TypeGuid("{46C8886E-21E4-4bc2-84A6-F195B0E0E3F8}")]
    public class HMIMessageCategory : IMessageCategory
    {
        public readonly static IMessageCategory Singleton = new HMIMessageCategory();

        #region IMessageCategory Members

        public string Text
        {
            get { return Strings.HMIMessageCategoryText; }
        }

        public Icon Icon
        {
            get
            {
                // The icon is requested from the resource manager on every access, passing this
                // class's type together with the resource name.
                return SystemInstances.Engine.ResourceManager.
                    GetIcon(this.GetType(),
                    "PELTELOR.ElreVia.VisualObject.Resources.HMIVisualizationSmall.ico");
            }
        }

        #endregion
    }
}
