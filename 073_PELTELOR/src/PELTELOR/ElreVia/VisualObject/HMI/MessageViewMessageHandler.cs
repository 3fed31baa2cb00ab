/*
 * Routes HMI build messages into the shared message storage under the HMI message category, and
 * clears that category when a run starts.
 */
namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Messages;

    public class MessageViewMessageHandler : IHMIMessageHandler
    {
        #region IHMIMessageHandler Members

        public void Start()
        {
            // Removes earlier messages of this category before new ones are added.
            SystemInstances.MessageStorage.ClearMessages(HMIMessageCategory.Singleton);
        }

        /// <exception cref="ArgumentNullException"></exception>
        public void HandleMessage(IMessage msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }

            SystemInstances.MessageStorage.AddMessage(HMIMessageCategory.Singleton, msg);
        }

        /// <summary>
        /// Nothing needs doing when a run ends.
        /// </summary>
        public void End()
        {
        }

        #endregion
    }
}
