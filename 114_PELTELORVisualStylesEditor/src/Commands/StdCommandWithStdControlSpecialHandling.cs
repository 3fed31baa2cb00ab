using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a base class for standard commands with the standard control dependent special handling.
    /// </summary>
    /// <remarks>
    /// Some standard commands provide special handling for standard controls with a focus, too.
    /// In this case, a subclass has to override "SpecialControlMsg" to supply the standard control message to be
    /// sent to the control with the focus to perform the standard command. "EnabledOnSpecialControl" has to be
    /// overriden to check to state of the command dependent on the standard control. 
    /// </remarks>
    public abstract class StdCommandWithStdControlSpecialHandling : AutomationPlatformStdCommandEquivalent
    {
        /// <summary>
        /// Provides the standard control message sent to the focused special control. Overriden by the standard commands.
        /// </summary>
        protected abstract Msgs SpecialControlMsg { get; }

        /// <summary>
        /// Tells whether the standard command is currently enabled or not for a special standard control having
        /// the focus.
        /// </summary>
        /// <param name="special"></param>
        /// <returns></returns>
        protected abstract bool EnabledOnSpecialControl(Control special);


        /// <summary>
        /// Tells whether the standard command is currently enabled or not, and provides special handling for
        /// standard controls.
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public override bool Enabled (MainForm form)
        {
            // A focused text box or combo box takes precedence, so an edit command acts on its
            // text rather than on the style model.
            Control special = GetSpecialControlIfFocused ();

            // When a special control has focus, the base check is skipped entirely, even if no
            // style is loaded.
            if (special != null)
                return EnabledOnSpecialControl (special);

            return base.Enabled(form);
        }

        /// <summary>
        /// Executes the standard command, and provides special handling for standard controls.
        /// </summary>
        /// <param name="form"></param>
        public override void Execute (MainForm form)
        {
            // Focus is looked up again rather than reused from Enabled, so the message goes to
            // whichever control has focus when the command runs.
            Control special = GetSpecialControlIfFocused ();

            if (special != null)
                ExecuteOnSpecialControl (special);
            else
                base.Execute(form);
        }

        private void ExecuteOnSpecialControl (Control special)
        {
            Debug.Assert (special != null, "special != null");

            // The edit messages take no arguments, so wParam and lParam are both zero.
            User32.SendMessage (special.Handle, (int) SpecialControlMsg, 0, 0);
        }

        /// <summary>
        /// Checks the focus for special controls supporting the standard command. 
        /// </summary>
        /// <returns>The control having the focus (or one of its parents) when it is a special control supporting
        /// this standard command. Otherwise null.</returns>
        /// <remarks>
        /// Until now we support TextBoxBase supporting edit commands (cut, copy, paste), and the ComboBox
        /// supporting the edit commands, too.
        /// </remarks>
        private Control GetSpecialControlIfFocused()
        {
            // Zero when no window of this thread has focus; the loop below then never runs.
            IntPtr focusWnd = User32.GetFocus ();

            // FromChildHandle also resolves a native child window to its owning managed control,
            // e.g. the edit box inside a ComboBox.
            for (Control candidate = focusWnd != IntPtr.Zero ? Control.FromChildHandle (focusWnd) : null;
                candidate != null; candidate = candidate.Parent)
            {
                // The walk stops at the first match, so the innermost text box or combo box wins
                // over its containers.
                if (candidate is TextBoxBase)
                    return candidate;
                if (candidate is ComboBox)
                    return candidate;
            }
            return null;
        }
    }
}
