/*
 * Temporarily replaces the engine's message service with a pass-through wrapper that remembers the
 * text of the last error reported, so a caller can run an operation and then read which error, if
 * any, it produced. InstallMessageService chooses the wrapper class for the newest message-service
 * interface the current service implements. The wrapper's constructor installs it on the engine,
 * and Dispose puts the original back. Every error, warning, information and prompt call goes on
 * unchanged to the original, so what the user sees stays the same while errors are recorded.
 * Engines without IEngine2 get an object that installs nothing and whose ErrorMessage always reads
 * null.
 */
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    #region internal classes

    internal static class MessageServiceHandler
    {
        /// <summary>
        /// The IEngine2 test matters because every wrapper's constructor and Dispose cast the
        /// engine to IEngine2 to call SetMessageService. Callers dispose the result when finished
        /// so the original service is restored.
        /// </summary>
        internal static IErrorCatchingMessageService InstallMessageService()
        {
            if (PELTELOR.ElreVia.Core.SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine2)
            {
                // The service current at this moment is the one Dispose later reinstalls.
                var origSvc = PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService;
                return CreateService(origSvc);
            }
            else
            {
                return new PseudoMessageService();
            }
        }

        private static IErrorCatchingMessageService CreateService(PELTELOR.ElreVia.Core.IMessageService originalService)
        {
            // The tests run from the newest interface down. Each wrapper's generic constraint
            // requires the higher interface to also be the lower one; for example, an
            // IMessageService5 is also an IMessageService4. Testing IMessageService2 first would
            // therefore match a version-5 service and wrap it in a class that does not expose the
            // later members.
            if (originalService is PELTELOR.ElreVia.Core.IMessageService5)
            {
                return new MessageService5Impl<PELTELOR.ElreVia.Core.IMessageService5>(originalService as PELTELOR.ElreVia.Core.IMessageService5);
            }
            else if (originalService is PELTELOR.ElreVia.Core.IMessageService4)
            {
                return new MessageService4Impl<PELTELOR.ElreVia.Core.IMessageService4>(originalService as PELTELOR.ElreVia.Core.IMessageService4);
            }
            else if (originalService is PELTELOR.ElreVia.Core.IMessageService3)
            {
                return new MessageService3Impl<PELTELOR.ElreVia.Core.IMessageService3>(originalService as PELTELOR.ElreVia.Core.IMessageService3);
            }
            else if (originalService is PELTELOR.ElreVia.Core.IMessageService2)
            {
                return new MessageService2Impl<PELTELOR.ElreVia.Core.IMessageService2>(originalService as PELTELOR.ElreVia.Core.IMessageService2);
            }
            else
            {
                // Fallback for a service that implements only the base interface.
                return new MessageServiceImpl<PELTELOR.ElreVia.Core.IMessageService>(originalService);
            }
        }
    }

    /// <summary>
    /// Base wrapper. T is the exact interface version, so derived classes can forward newer members
    /// to OriginalService without casting.
    /// </summary>
    internal class MessageServiceImpl<T> : IErrorCatchingMessageService, PELTELOR.ElreVia.Core.IMessageService where T : PELTELOR.ElreVia.Core.IMessageService
    {
        /// <summary>
        /// OriginalService is assigned before SetMessageService(this), so any message the engine
        /// sends to the wrapper right after it is registered already has a target. Creating an
        /// instance therefore replaces the engine's service as a side effect.
        /// </summary>
        internal MessageServiceImpl(T originalService)
        {
            OriginalService = originalService;
            ((PELTELOR.ElreVia.Core.IEngine2)PELTELOR.ElreVia.Core.SystemInstances.Engine).SetMessageService(this);
        }

        protected readonly T OriginalService;

        public void Error(string stMessage)
        {
            // Only the most recent error is kept. Each error overload, here and in the derived
            // classes, overwrites ErrorMessage before forwarding, so a second error replaces the
            // first.
            this.ErrorMessage = stMessage;
            OriginalService.Error(stMessage);
        }

        /// <summary>
        /// Warnings and information messages are forwarded without being recorded.
        /// </summary>
        public void Warning(string stMessage)
        {
            OriginalService.Warning(stMessage);
        }

        public void Information(string stMessage)
        {
            OriginalService.Information(stMessage);
        }

        public PELTELOR.ElreVia.Core.PromptResult Prompt(string stMessage, PELTELOR.ElreVia.Core.PromptChoice choice, PELTELOR.ElreVia.Core.PromptResult defaultResult)
        {
            return OriginalService.Prompt(stMessage, choice, defaultResult);
        }

        public PELTELOR.ElreVia.Core.PromptResult Prompt(string stMessage, object[] items, PELTELOR.ElreVia.Core.PromptChoice choice, PELTELOR.ElreVia.Core.PromptResult defaultResult, out bool[] selection)
        {
            return OriginalService.Prompt(stMessage, items, choice, defaultResult, out selection);
        }

        /// <summary>
        /// Null until the first error passes through this wrapper; only the wrapper classes can set
        /// it.
        /// </summary>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Puts the service captured at construction back on the engine. ErrorMessage is not
        /// cleared, so its text can still be read after disposal.
        /// </summary>
        public void Dispose()
        {
            ((PELTELOR.ElreVia.Core.IEngine2)PELTELOR.ElreVia.Core.SystemInstances.Engine).SetMessageService(OriginalService);
        }
    }

    /// <summary>
    /// Adds forwarding for the stored-result prompt members. Nothing is recorded here because none
    /// of these members report an error.
    /// </summary>
    internal class MessageService2Impl<T> : MessageServiceImpl<T>, PELTELOR.ElreVia.Core.IMessageService2 where T : PELTELOR.ElreVia.Core.IMessageService2
    {
        protected internal MessageService2Impl(T originalservice)
            : base(originalservice)
        { }

        public PELTELOR.ElreVia.Core.PromptResult Prompt(string stMessage, PELTELOR.ElreVia.Core.PromptChoice choice, PELTELOR.ElreVia.Core.PromptResult defaultResult, string stStoreResultText, string stStoredResultKey)
        {
            return OriginalService.Prompt(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey);
        }

        public void ResetStoredResult(string stStoredResultKey)
        {
            OriginalService.ResetStoredResult(stStoredResultKey);
        }
    }

    internal class MessageService3Impl<T> : MessageService2Impl<T>, PELTELOR.ElreVia.Core.IMessageService3 where T : PELTELOR.ElreVia.Core.IMessageService3
    {
        protected internal MessageService3Impl(T originalservice)
            : base(originalservice)
        { }

        public void Error(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            // The keyed overload records only the plain message text, not the key or the
            // arguments.
            this.ErrorMessage = stMessage;
            OriginalService.Error(stMessage, stMessageKey, messageArguments);
        }

        public void Warning(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            OriginalService.Warning(stMessage, stMessageKey, messageArguments);
        }

        public void Information(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            OriginalService.Information(stMessage, stMessageKey, messageArguments);
        }

        public PELTELOR.ElreVia.Core.PromptResult Prompt(string stMessage, PELTELOR.ElreVia.Core.PromptChoice choice, PELTELOR.ElreVia.Core.PromptResult defaultResult, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.Prompt(stMessage, choice, defaultResult, stMessageKey, messageArguments);
        }

        public PELTELOR.ElreVia.Core.PromptResult Prompt(string stMessage, object[] items, PELTELOR.ElreVia.Core.PromptChoice choice, PELTELOR.ElreVia.Core.PromptResult defaultResult, out bool[] selection, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.Prompt(stMessage, items, choice, defaultResult, out selection, stMessageKey, messageArguments);
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.Prompt(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, stMessageKey, messageArguments);
        }
    }

    internal class MessageService4Impl<T> : MessageService3Impl<T>, PELTELOR.ElreVia.Core.IMessageService4 where T : PELTELOR.ElreVia.Core.IMessageService4
    {
        protected internal MessageService4Impl(T originalservice)
            : base(originalservice)
        { }

        /// <summary>
        /// The selected index from the original is returned unchanged; the wrapper does not
        /// interpret it.
        /// </summary>
        public int MultipleChoicePrompt(string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.MultipleChoicePrompt(stMessage, options, nInitialSelection, bCancellable, stMessageKey, messageArguments);
        }
    }

    internal class MessageService5Impl<T> : MessageService4Impl<T>, PELTELOR.ElreVia.Core.IMessageService5 where T : PELTELOR.ElreVia.Core.IMessageService5
    {
        protected internal MessageService5Impl(T originalservice)
            : base(originalservice)
        { }

        /// <summary>
        /// Reads and writes go straight to the original service. Setting Silent on the wrapper
        /// changes the original's state, and that change stays after Dispose.
        /// </summary>
        public bool Silent
        {
            get { return OriginalService.Silent; }
            set { OriginalService.Silent = value; }
        }

        public void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            // Both ErrorWithDetails overloads record the message just as Error does. The details
            // handler and its arguments are passed on untouched.
            this.ErrorMessage = stMessage;
            OriginalService.ErrorWithDetails(stMessage, detailsClickHandler, detailsClickArgs);
        }

        public void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            OriginalService.WarningWithDetails(stMessage, detailsClickHandler, detailsClickArgs);
        }

        public void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            OriginalService.InformationWithDetails(stMessage, detailsClickHandler, detailsClickArgs);
        }

        public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            return OriginalService.PromptWithDetails(stMessage, choice, defaultResult, detailsClickHandler, detailsClickArgs);
        }

        public PromptResult PromptWithDetails(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            return OriginalService.PromptWithDetails(stMessage, items, choice, defaultResult, out selection, detailsClickHandler, detailsClickArgs);
        }

        public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs)
        {
            return OriginalService.PromptWithDetails(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, detailsClickHandler, detailsClickArgs);
        }

        public void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            this.ErrorMessage = stMessage;
            OriginalService.ErrorWithDetails(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }

        public void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            OriginalService.WarningWithDetails(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }

        public void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            OriginalService.InformationWithDetails(stMessage, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }

        public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.PromptWithDetails(stMessage, choice, defaultResult, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }

        public PromptResult PromptWithDetails(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.PromptWithDetails(stMessage, items, choice, defaultResult, out selection, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }

        public PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.PromptWithDetails(stMessage, choice, defaultResult, stStoreResultText, stStoredResultKey, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }

        public int MultipleChoicePromptWithDetails(string stMessage, string[] options, int nInitialSelection, bool bCancellable, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments)
        {
            return OriginalService.MultipleChoicePromptWithDetails(stMessage, options, nInitialSelection, bCancellable, detailsClickHandler, detailsClickArgs, stMessageKey, messageArguments);
        }

    }

    /// <summary>
    /// Returned when the engine cannot swap message services. Nothing is installed, Dispose has
    /// nothing to undo, and ErrorMessage always reads null.
    /// </summary>
    internal class PseudoMessageService : IErrorCatchingMessageService
    {
        #region IErrorCatchingMessageService Members

        public void Dispose()
        {
        }

        public string ErrorMessage
        {
            get { return null; }
        }

        #endregion
    }

    #endregion
}
