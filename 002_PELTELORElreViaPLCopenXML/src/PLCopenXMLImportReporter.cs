/*
 * Receives callbacks from the import service. Errors, warnings and per-object results go into the
 * message storage under one import category. Each added, replaced or skipped object also reports
 * progress to the callback. Name conflicts are resolved by prompting the user. A choice made for
 * all objects is kept for the rest of this reporter's life, so each import run creates its own
 * instance.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLImportReporter : IPLCopenXMLImportReporter
    {
        private static readonly IMessageCategory MESSAGE_CATEGORY =
            new PLCopenXMLImportMessageCategory();

        private IProgressCallback _callback;
        /// <summary>
        /// Set by one of the "all" choices. While it is set, ResolveConflict answers without
        /// prompting.
        /// </summary>
        private ConflictResolve? _conflictResolveForAll = null;

        internal PLCopenXMLImportReporter(IProgressCallback callback)
        {
            _callback = callback;
            SystemInstances.MessageStorage.ClearMessages(MESSAGE_CATEGORY);
        }

        public void ReportError(string stMessage)
        {
            var m = new PLCopenXMLImportMessage(stMessage, Severity.Error);
            SystemInstances.MessageStorage.AddMessage(MESSAGE_CATEGORY, m);
        }

        public void ReportWarning(string stMessage)
        {
            var m = new PLCopenXMLImportMessage(stMessage, Severity.Warning);
            SystemInstances.MessageStorage.AddMessage(MESSAGE_CATEGORY, m);
        }

        /// <summary>
        /// Without IMessageService4 no prompt is possible, and the object is copied. The prompt
        /// index follows the order of the choice list: 0 Copy, 1 Copy all, 2 Replace, 3 Replace
        /// all, 4 Skip, 5 Skip all. Any other index counts as a single Skip.
        /// </summary>
        public ConflictResolve ResolveConflict(int nProjectHandle, Guid objectGuid)
        {
            if (_conflictResolveForAll != null)
                return (ConflictResolve)_conflictResolveForAll;

            var serv = SystemInstances.Engine.MessageService as IMessageService4;
            if (serv == null)
                return ConflictResolve.Copy;

            string stError = String.Format(
                Properties.Resources.ResolveConflict_Text,
                SystemInstances.ObjectMgr.GetFullName(nProjectHandle, objectGuid));

            string[] astrChoice = { 
                                      Properties.Resources.ResolveConflict_Copy,
                                      Properties.Resources.ResolveConflict_CopyAll,
                                      Properties.Resources.ResolveConflict_Replace,
                                      Properties.Resources.ResolveConflict_ReplaceAll,
                                      Properties.Resources.ResolveConflict_Skip,
                                      Properties.Resources.ResolveConflict_SkipAll,
                                  };
            int nResult = serv.MultipleChoicePrompt(stError, astrChoice, 0, false,
                "PLCopenXMLImportReader_ResolveConflict", nProjectHandle, objectGuid);
            switch (nResult)
            {
                case 0:
                    return ConflictResolve.Copy;
                case 1:
                    _conflictResolveForAll = ConflictResolve.Copy;
                    return ConflictResolve.Copy;
                case 2:
                    return ConflictResolve.Replace;
                case 3:
                    _conflictResolveForAll = ConflictResolve.Replace;
                    return ConflictResolve.Replace;
                default:
                case 4:
                    return ConflictResolve.Skip;
                case 5:
                    _conflictResolveForAll = ConflictResolve.Skip;
                    return ConflictResolve.Skip;
            }
        }

        /// <summary>
        /// Logs an Info message with the object's full name and passes that same name to the
        /// progress callback when one exists.
        /// </summary>
        public void ReportAdded(int nProjectHandle, Guid objectGuid)
        {
            string stObject = SystemInstances.ObjectMgr.GetFullName(nProjectHandle, objectGuid);
            string stMessage = String.Format(Properties.Resources.ReportAdded, stObject);
            var m = new PLCopenXMLImportMessage(stMessage, Severity.Info);
            SystemInstances.MessageStorage.AddMessage(MESSAGE_CATEGORY, m);

            if (_callback != null)
                _callback.TaskProgress(stObject);
        }

        public void ReportReplaced(int nProjectHandle, Guid objectGuid)
        {
            string stObject = SystemInstances.ObjectMgr.GetFullName(nProjectHandle, objectGuid);
            string stMessage = String.Format(Properties.Resources.ReportReplaced, stObject);
            var m = new PLCopenXMLImportMessage(stMessage, Severity.Info);
            SystemInstances.MessageStorage.AddMessage(MESSAGE_CATEGORY, m);

            if (_callback != null)
                _callback.TaskProgress(stObject);
        }

        /// <summary>
        /// Takes a plain name rather than a handle and Guid, so no object lookup is needed before
        /// logging and reporting progress.
        /// </summary>
        public void ReportSkipped(string stObjectName)
        {
            string stMessage = String.Format(Properties.Resources.ReportSkipped, stObjectName);
            var m = new PLCopenXMLImportMessage(stMessage, Severity.Info);
            SystemInstances.MessageStorage.AddMessage(MESSAGE_CATEGORY, m);

            if (_callback != null)
                _callback.TaskProgress(stObjectName);
        }

        /// <summary>
        /// False when there is no callback, so an import without progress tracking is never aborted
        /// through this property.
        /// </summary>
        public bool Aborting
        {
            get { return _callback != null && _callback.Aborting; }
        }
    }
}
