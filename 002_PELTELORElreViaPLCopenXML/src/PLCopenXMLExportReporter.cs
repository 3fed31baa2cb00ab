/*
 * Collects export errors and warnings, each tagged with its project handle and object Guid, in the
 * message storage under one export category.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLExportReporter : IPLCopenXMLExportReporter
    {
        private static readonly IMessageCategory MESSAGE_CATEGORY =
            new PLCopenXMLExportMessageCategory();

        /// <summary>
        /// Clearing in the constructor makes each export run show only its own messages.
        /// </summary>
        public PLCopenXMLExportReporter()
        {
            SystemInstances.MessageStorage.ClearMessages(MESSAGE_CATEGORY);
        }

        public void ReportError(int nProjectHandle, Guid objectGuid, string stMessage)
        {
            var m = new PLCopenXMLExportMessage(nProjectHandle, objectGuid, stMessage, Severity.Error);
            SystemInstances.MessageStorage.AddMessage(MESSAGE_CATEGORY, m);
        }

        public void ReportWarning(int nProjectHandle, Guid objectGuid, string stMessage)
        {
            var m = new PLCopenXMLExportMessage(nProjectHandle, objectGuid, stMessage, Severity.Warning);
            SystemInstances.MessageStorage.AddMessage(MESSAGE_CATEGORY, m);
        }
    }
}
