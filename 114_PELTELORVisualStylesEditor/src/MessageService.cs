/*
 * Implements the engine's message service with modal Windows Forms message boxes. Information,
 * Warning and Error each show a single OK button and differ only in the icon. The three-argument
 * Prompt turns the engine's PromptChoice into message-box buttons and the default PromptResult
 * into a default button position, then maps the DialogResult back to a PromptResult. Boxes from
 * these methods are owned by the window ParentControl picks and titled with Caption, and both are
 * re-read on every call. Program registers an instance with the engine before the engine is
 * initialized.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.VisualStylesEditor
{
    /// <summary>
    /// A specific implementation of message service for the VSS.
    /// </summary>
    class MessageService : IMessageService
    {
        #region IMessageService Members

        /// <see cref="IMessageService.Information"/>.
        /// <exception cref="ArgumentNullException">Specified message is null.</exception>
        public void Information(string stMessage)
        {
            // A null message is rejected before any box is shown; Warning, Error and the
            // three-argument Prompt open with the same check.
            if (stMessage == null)
            {
                throw new ArgumentNullException("stMessage");
            }
            MessageBox.Show(ParentControl, stMessage, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information,
                            MessageBoxDefaultButton.Button1);
        }

        /// <see cref="IMessageService.Warning"/>.
        /// <exception cref="ArgumentNullException">Specified message is null.</exception>
        public void Warning(string stMessage)
        {
            if (stMessage == null)
            {
                throw new ArgumentNullException("stMessage");
            }
            MessageBox.Show(ParentControl, stMessage, Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1);
        }

        /// <see cref="IMessageService.Error"/>.
        /// <exception cref="ArgumentNullException">Specified message is null.</exception>
        public void Error(string stMessage)
        {
            if (stMessage == null)
            {
                throw new ArgumentNullException("stMessage");
            }
            MessageBox.Show(ParentControl, stMessage, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1);
        }

        /// <see cref="IMessageService.Prompt(string,object[],PromptChoice,PromptResult,out bool[])"/>.
        public PromptResult Prompt(string stMessage, object[] items,
                                   PromptChoice choice, PromptResult defaultResult, out bool[] selection)
        {
            MessageBox.Show("Not supported prompt operation: " + stMessage);
            selection = new bool[items.Length];
            return PromptResult.Cancel;
        }

        /// <see cref="IMessageService.Prompt(string,PromptChoice,PromptResult)"/>.
        /// <exception cref="ArgumentNullException">Specified message is null.</exception>
        /// <exception cref="InvalidEnumArgumentException">Specified choice and/or default value is invalid.</exception>
        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult)
        {
            if (stMessage == null)
            {
                throw new ArgumentNullException("stMessage");
            }

            MessageBoxButtons buttons;
            // Only the six defined choices are accepted; any other value, such as a cast integer,
            // throws before a box is shown.
            switch (choice)
            {
                case PromptChoice.AbortRetryIgnore:
                    buttons = MessageBoxButtons.AbortRetryIgnore;
                    break;

                case PromptChoice.Ok:
                    buttons = MessageBoxButtons.OK;
                    break;

                case PromptChoice.OkCancel:
                    buttons = MessageBoxButtons.OKCancel;
                    break;

                case PromptChoice.RetryCancel:
                    buttons = MessageBoxButtons.RetryCancel;
                    break;

                case PromptChoice.YesNo:
                    buttons = MessageBoxButtons.YesNo;
                    break;

                case PromptChoice.YesNoCancel:
                    buttons = MessageBoxButtons.YesNoCancel;
                    break;

                default:
                    throw new InvalidEnumArgumentException();
            }

            MessageBoxDefaultButton defaultButton;
            // The default button is a position from 1 to 3, so each result becomes the place its
            // button takes for the chosen choice: Abort, OK and Yes lead their rows, No is second
            // and Ignore third.
            switch (defaultResult)
            {
                case PromptResult.Abort:
                    defaultButton = MessageBoxDefaultButton.Button1;
                    break;

                case PromptResult.Cancel:
                    // Cancel is second in OKCancel and RetryCancel but third in YesNoCancel, e.g.
                    // YesNoCancel with default Cancel gives Button3.
                    if (choice == PromptChoice.OkCancel || choice == PromptChoice.RetryCancel)
                    {
                        defaultButton = MessageBoxDefaultButton.Button2;
                    }
                    else
                    {
                        defaultButton = MessageBoxDefaultButton.Button3;
                    }
                    break;

                case PromptResult.Ignore:
                    defaultButton = MessageBoxDefaultButton.Button3;
                    break;

                case PromptResult.No:
                    defaultButton = MessageBoxDefaultButton.Button2;
                    break;

                case PromptResult.OK:
                    defaultButton = MessageBoxDefaultButton.Button1;
                    break;

                case PromptResult.Retry:
                    // Retry is the middle button of AbortRetryIgnore and the first of RetryCancel.
                    if (choice == PromptChoice.AbortRetryIgnore)
                    {
                        defaultButton = MessageBoxDefaultButton.Button2;
                    }
                    else
                    {
                        defaultButton = MessageBoxDefaultButton.Button1;
                    }
                    break;

                case PromptResult.Yes:
                    defaultButton = MessageBoxDefaultButton.Button1;
                    break;

                default:
                    throw new InvalidEnumArgumentException();
            }

            DialogResult dr = MessageBox.Show(ParentControl, stMessage, Caption, buttons, MessageBoxIcon.Question, defaultButton);
            // Results outside the seven mapped ones, such as None, are reported as Cancel, so
            // callers only ever receive a defined PromptResult.
            switch (dr)
            {
                case DialogResult.Abort:
                    return PromptResult.Abort;

                case DialogResult.Cancel:
                    return PromptResult.Cancel;

                case DialogResult.Ignore:
                    return PromptResult.Ignore;

                case DialogResult.No:
                    return PromptResult.No;

                case DialogResult.OK:
                    return PromptResult.OK;

                case DialogResult.Retry:
                    return PromptResult.Retry;

                case DialogResult.Yes:
                    return PromptResult.Yes;

                default:
                    return PromptResult.Cancel;
            }
        }

        #endregion

        private IWin32Window ParentControl
        {
            get
            {
                // An engine implementing IEngine3 can supply its own owner window through the
                // Frame/MessageServiceParentControl customization. The value is used only if it is
                // present and really is an IWin32Window; otherwise the lookup falls through.
                if (SystemInstances.Engine is IEngine3 engine3 && engine3.OEMCustomization.HasValue("Frame", "MessageServiceParentControl")
                    && engine3.OEMCustomization.GetValue("Frame", "MessageServiceParentControl") is IWin32Window parentControl)
                {
                    return parentControl;
                }

                // Falls back to the application's active form, and to the engine's frame form when
                // the application has no active form, e.g. while it is in the background.
                return Form.ActiveForm != null ? Form.ActiveForm : SystemInstances.FrameForm;
            }
        }

        private string Caption
        {
            get
            {
                // Every box is titled with the main form's application name.
                return MainForm.AppName;
            }
        }
    }
}
