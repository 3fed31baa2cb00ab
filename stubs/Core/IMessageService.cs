// Part of the stand-in for the platform: the message service family that shows errors, warnings,
// information and prompts (a window in the window start, the console with --noUI).
using System;

namespace PELTELOR.ElreVia.Core
{
    public enum PromptChoice
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        RetryCancel,
        AbortRetryIgnore,
        /// <summary>Yes and No, with a choice for each item (the items' selection).</summary>
        YesNoAll,
        /// <summary>An abort and an ignore choice (project compare's filtered prompts).</summary>
        Abort,
        Ignore,
        OkOnly = OK, OKOnly = OK, YES_NO_CANCEL = YesNoCancel,
        OkCancel = OKCancel, Ok = OK,
        YESNO = YesNo,
        OKCANCEL = OKCancel
    }

    public enum PromptResult
    {
        OK,
        Cancel,
        Yes,
        No,
        Retry,
        Abort,
        Ignore,
        Ok = OK,
        YES = Yes,
        NO = No
    }

    public interface IMessageService
    {
        void Error(string stMessage);
        void Warning(string stMessage);
        void Information(string stMessage);
        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult);
        PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection);
    }

    public interface IMessageService2 : IMessageService
    {
        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey);
        void ResetStoredResult(string stStoredResultKey);
    }

    public interface IMessageService3 : IMessageService2
    {
        void Error(string stMessage, string stMessageKey, params object[] messageArguments);
        void Warning(string stMessage, string stMessageKey, params object[] messageArguments);
        void Information(string stMessage, string stMessageKey, params object[] messageArguments);
        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] messageArguments);
        PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, string stMessageKey, params object[] messageArguments);
        PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, string stMessageKey, params object[] messageArguments);
    }

    public interface IMessageService4 : IMessageService3
    {
        int MultipleChoicePrompt(string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments);
    }

    public interface IMessageService5 : IMessageService4, ISilencableMessageService
    {
        void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
        void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
        void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
        PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
        PromptResult PromptWithDetails(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
        PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
        int MultipleChoicePromptWithDetails(string stMessage, string[] options, int nInitialSelection, bool bCancellable, EventHandler detailsClickHandler, EventArgs detailsClickArgs, string stMessageKey, params object[] messageArguments);
        void ErrorWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
        void WarningWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
        void InformationWithDetails(string stMessage, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
        PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
        PromptResult PromptWithDetails(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
        PromptResult PromptWithDetails(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, EventHandler detailsClickHandler, EventArgs detailsClickArgs);
    }

    /// <summary>A message service that can answer every prompt with its default.</summary>
    public interface ISilencableMessageService
    {
        bool Silent { get; set; }
    }
}
