// Part of the stand-in for the platform: the window start's message service, on message boxes (a multiple choice
// on a dialog of radio buttons).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Engine
{
    internal class WindowMessageService : IMessageService4
    {
        static WindowMessageService()
        {
            Application.AddMessageFilter(new MessageBoxCharFilter());
        }

        /// <summary>The window a message shows over: the dialog in front (the modal form shown last), else the main
        /// window once it shows; a message box owned by the main window would stay behind a dialog in front of it.</summary>
        private static IWin32Window Owner
        {
            get
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !f.IsDisposed);
                Form frame = SystemInstances.FrameForm;
                return dialog ?? (frame != null && frame.Visible ? frame : null);
            }
        }

        /// <summary>Mono's message box takes a typed I or i for its third button, which a box of one or two buttons
        /// lacks (a NullReferenceException that ends the program): that key is dropped there.</summary>
        private class MessageBoxCharFilter : IMessageFilter
        {
            private const int WM_CHAR = 0x102;

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_CHAR || char.ToUpperInvariant((char)(int)(long)m.WParam) != 'I')
                    return false;
                Control control = Control.FromChildHandle(m.HWnd);
                Form form = control == null ? null : control.FindForm();
                return form != null && form.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm"
                    && form.Controls.OfType<Button>().Count() < 3;
            }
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
            return Result(MessageBox.Show(Owner, stMessage, Application.ProductName, buttons, MessageBoxIcon.Question), defaultResult);
        }

        private static PromptResult Result(DialogResult result, PromptResult defaultResult)
        {
            switch (result)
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

        /// <summary>Lists the items with a check box each, none ticked at first, above the choice's buttons; the
        /// selection is the items ticked when a button is clicked.</summary>
        public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
        {
            DialogResult[] answers = choice == PromptChoice.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel }
                : choice == PromptChoice.YesNo || choice == PromptChoice.YesNoAll ? new[] { DialogResult.Yes, DialogResult.No }
                : choice == PromptChoice.YesNoCancel ? new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }
                : choice == PromptChoice.RetryCancel ? new[] { DialogResult.Retry, DialogResult.Cancel }
                : choice == PromptChoice.AbortRetryIgnore ? new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }
                : new[] { DialogResult.OK };
            using (Form form = new Form { Text = Application.ProductName, FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = answers.Contains(DialogResult.Cancel),
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent,
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(10) };
                Label label = new Label { Text = stMessage, AutoSize = true, MaximumSize = new Size(500, 0), Margin = new Padding(3, 3, 3, 10) };
                label.MinimumSize = new Size(0, label.GetPreferredSize(new Size(500, 0)).Height);
                CheckedListBox list = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };
                list.Items.AddRange(items);
                int nWidth = items.Select(i => TextRenderer.MeasureText(Convert.ToString(i), list.Font).Width).DefaultIfEmpty(0).Max() + 40;
                list.Size = new Size(Math.Min(500, Math.Max(label.GetPreferredSize(new Size(500, 0)).Width, nWidth)), list.ItemHeight * Math.Min(10, Math.Max(3, items.Length)) + 6);
                FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(3, 10, 3, 3) };
                foreach (DialogResult answer in answers)
                {
                    Button button = new Button { Text = answer.ToString(), DialogResult = answer };
                    buttons.Controls.Add(button);
                    if (Result(answer, defaultResult) == defaultResult)
                        form.AcceptButton = button;
                    if (answer == DialogResult.Cancel)
                        form.CancelButton = button;
                }
                panel.Controls.AddRange(new Control[] { label, list, buttons });
                form.Controls.Add(panel);
                PromptResult result = Result(form.ShowDialog(Owner), defaultResult);
                selection = items.Select((item, i) => list.GetItemChecked(i)).ToArray();
                return result;
            }
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey)
        {
            return Prompt(stMessage, choice, defaultResult);
        }

        public void ResetStoredResult(string stStoredResultKey)
        {
        }

        public void Error(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            Error(stMessage);
        }

        public void Warning(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            Warning(stMessage);
        }

        public void Information(string stMessage, string stMessageKey, params object[] messageArguments)
        {
            Information(stMessage);
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey, params object[] messageArguments)
        {
            return Prompt(stMessage, choice, defaultResult);
        }

        public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection, string stMessageKey, params object[] messageArguments)
        {
            return Prompt(stMessage, items, choice, defaultResult, out selection);
        }

        public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stStoreResultText, string stStoredResultKey, string stMessageKey, params object[] messageArguments)
        {
            return Prompt(stMessage, choice, defaultResult);
        }

        /// <summary>Asks for one of the options (a radio button each, the initial one checked); the index of the
        /// chosen option, -1 where a cancellable question is cancelled.</summary>
        public int MultipleChoicePrompt(string stMessage, string[] options, int nInitialSelection, bool bCancellable, string stMessageKey, params object[] messageArguments)
        {
            using (Form form = new Form { Text = Application.ProductName, FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = bCancellable,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent,
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(10) };
                Label label = new Label { Text = stMessage, AutoSize = true, MaximumSize = new Size(500, 0), Margin = new Padding(3, 3, 3, 10) };
                // Mono's label gives the height of one line as its preferred size, so the dialog would not grow with the wrapped lines.
                label.MinimumSize = new Size(0, label.GetPreferredSize(new Size(500, 0)).Height);
                panel.Controls.Add(label);
                RadioButton[] choices = options.Select((stOption, i) => new RadioButton { Text = stOption, AutoSize = true, Checked = i == nInitialSelection }).ToArray();
                panel.Controls.AddRange(choices);
                FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(3, 10, 3, 3) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(ok);
                form.AcceptButton = ok;
                if (bCancellable)
                {
                    Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                    buttons.Controls.Add(cancel);
                    form.CancelButton = cancel;
                }
                panel.Controls.Add(buttons);
                form.Controls.Add(panel);
                if (form.ShowDialog(Owner) != DialogResult.OK)
                    return -1;
                return Array.FindIndex(choices, choice => choice.Checked);
            }
        }
    }
}
