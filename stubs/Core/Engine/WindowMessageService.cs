// Part of the stand-in for the platform: the window start's message service, on message boxes.
using System;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Engine
{
    internal class WindowMessageService : IMessageService
    {
        private static IWin32Window Owner
        {
            get { return SystemInstances.FrameForm; }
        }

        public void Error(string stMessage)
        {
            MessageBox.Show(Owner, stMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void Warning(string stMessage)
        {
            MessageBox.Show(Owner, stMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void Information(string stMessage)
        {
            MessageBox.Show(Owner, stMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult)
        {
            MessageBoxButtons buttons;
            switch (choice)
            {
                case PromptChoice.OKCancel: buttons = MessageBoxButtons.OKCancel; break;
                case PromptChoice.YesNo: buttons = MessageBoxButtons.YesNo; break;
                case PromptChoice.YesNoCancel: buttons = MessageBoxButtons.YesNoCancel; break;
                case PromptChoice.RetryCancel: buttons = MessageBoxButtons.RetryCancel; break;
                case PromptChoice.AbortRetryIgnore: buttons = MessageBoxButtons.AbortRetryIgnore; break;
                default: buttons = MessageBoxButtons.OK; break;
            }
            switch (MessageBox.Show(Owner, stMessage, Application.ProductName, buttons, MessageBoxIcon.Question))
            {
                case DialogResult.OK: return PromptResult.OK;
                case DialogResult.Cancel: return PromptResult.Cancel;
                case DialogResult.Yes: return PromptResult.Yes;
                case DialogResult.No: return PromptResult.No;
                case DialogResult.Retry: return PromptResult.Retry;
                case DialogResult.Abort: return PromptResult.Abort;
                case DialogResult.Ignore: return PromptResult.Ignore;
                default: return defaultResult;
            }
        }

        /// <summary>Lists the items in the message; none is selected.</summary>
        public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
        {
            selection = new bool[items.Length];
            return Prompt(stMessage + Environment.NewLine + string.Join(Environment.NewLine, items.Select(i => "  " + i)), choice, defaultResult);
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey)
        {
            return Prompt(stMessage, choice, defaultResult);
        }

        public void ResetStoredResult(string stStoredResultKey)
        {
        }
    }
}
