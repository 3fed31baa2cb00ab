using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>The messages of the package designer's checks, shown in the message view under the
    /// designer's category.</summary>
    internal static class Messages
    {
        private static readonly List<PackageDesignerMessage> s_messages = new List<PackageDesignerMessage>();

        internal static void AddMessage(Severity severity, string stMessage)
        {
            s_messages.Add(new PackageDesignerMessage(severity, stMessage));
        }

        internal static void Clear()
        {
            s_messages.Clear();
        }

        internal static int ErrorMessagesCount
        {
            get { return s_messages.FindAll(m => m.Severity == Severity.Error).Count; }
        }

        /// <summary>Puts the collected messages into the message storage, in place of the earlier ones.</summary>
        internal static void ShowMessages()
        {
            IMessageStorage storage = SystemInstances.MessageStorage;
            if (storage == null)
                return;
            storage.ClearMessages(PackageDesignerMessageCategory.Singleton);
            foreach (PackageDesignerMessage message in s_messages)
                storage.AddMessage(PackageDesignerMessageCategory.Singleton, message);
        }
    }
}
