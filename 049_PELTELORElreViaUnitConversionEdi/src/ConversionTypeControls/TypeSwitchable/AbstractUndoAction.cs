/*
 * Base for undo actions tied to a TypeSwitchableControl. The constructor rejects a null control
 * and keeps it for subclasses. Undo and Redo pass straight to the subclass's DoUndo and DoRedo and
 * return their results. Merge returns false, so this action never combines with another one.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable
{
    public abstract class AbstractUndoAction : IUndoableAction
    {
        private TypeSwitchableControl _control;
        protected abstract object DoUndo();
        protected abstract object DoRedo();
        protected AbstractUndoAction(TypeSwitchableControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("editor");
            }
            _control = control;
        }
        public virtual string Description
        {
            get
            {
                // Subclasses override this to give a real label.
                return "NoDescription";
            }
        }
        public virtual object Undo()
        {
            object result = this.DoUndo();
            return result;
        }
        public virtual object Redo()
        {
            object result = this.DoRedo();
            return result;
        }
        public virtual bool Merge(IUndoableAction action)
        {
            return false;
        }
        protected TypeSwitchableControl Control
        {
            get { return _control; }
        }
    }
}
