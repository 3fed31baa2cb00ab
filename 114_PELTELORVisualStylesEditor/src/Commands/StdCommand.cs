using System;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a base implementation for doing standard commands of our platform.
    /// </summary>
    public abstract class StdCommand
    {
        /// <summary>
        /// Tells whether the standard command is currently enabled or not. Overriden to modify the default
        /// behaviour.
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public virtual bool Enabled (MainForm form)
        {
            // Only null is rejected; a form with no style loaded is answered below instead of
            // throwing.
            if (form == null)
                throw new ArgumentNullException ("form");

            // With no style loaded there is nothing to ask, so the command reports disabled.
            if (form.StyleControlAndModel == null)
                return false;

            return form.StyleControlAndModel.CanExecuteStandardCommand (CommandTypeGuid);
        }

        /// <summary>
        /// Executes the standard command. Overriden to modify the default behavious.
        /// </summary>
        /// <param name="form"></param>
        public virtual void Execute (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form");
            // Only debug builds check this; in a release build a missing style makes the next line
            // throw NullReferenceException.
            Debug.Assert (form.StyleControlAndModel != null, "form.StyleControlAndModel != null");

            form.StyleControlAndModel.ExecuteStandardCommand (CommandTypeGuid);
        }

        /// <summary>
        /// Provides the GUID associated to this standard command. Overriden by the standard commands.
        /// </summary>
        protected virtual Guid CommandTypeGuid
        {
            // Subclasses that keep this default are identified by the TypeGuid attribute on their
            // concrete class.
            get
            {
                // implementation overridable to get all information from the custom attribute.
                return TypeGuidAttribute.FromObject (this).Guid;
            }
        }
    }
}
