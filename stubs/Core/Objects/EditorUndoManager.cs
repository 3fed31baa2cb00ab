// Part of the stand-in for the platform: the editors' own undo manager (created by its TypeGuid by
// editors that keep an undo history of their own, e.g. the library manager editor of part 083). Each
// step is one action or the actions of one compound action; Undo undoes the last step, last action first.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>
    /// Keeps the undo history as two stacks of steps, each step holding one action or the actions
    /// gathered between the outermost BeginCompoundAction and its matching EndCompoundAction; a
    /// compound step with no actions is dropped. Undo pops a step, undoes its actions last first
    /// and pushes it for Redo, which replays them in order; adding any action empties the redo
    /// stack. Dirty compares the undo count with the count recorded by SetSavePoint, and Clear
    /// resets that count to zero.
    /// </summary>
    [TypeGuid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}")]
    public class EditorUndoManager : IUndoManager3
    {
        private class Step
        {
            public string Description;
            public readonly List<IUndoableAction> Actions = new List<IUndoableAction>();
        }

        private readonly Stack<Step> _undo = new Stack<Step>();
        private readonly Stack<Step> _redo = new Stack<Step>();
        private Step _compound;
        private int _nCompoundDepth;
        private int _nSavedCount;

        public event UndoEventHandler ActionPerformed;
        public event UndoEventHandler ActionUndone;
        public event UndoEventHandler ActionRedone;
        public event EventHandler AfterEndCompoundAction;

        public void AddAction(IUndoableAction action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (_compound != null)
                _compound.Actions.Add(action);
            else
            {
                Step step = new Step { Description = action.Description };
                step.Actions.Add(action);
                _undo.Push(step);
            }
            _redo.Clear();
            if (ActionPerformed != null)
                ActionPerformed(this, new UndoEventArgs(action, null));
        }

        public void DoAction(IUndoableAction action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            object result = action.Redo();
            AddAction(action);
        }

        public void BeginCompoundAction(string stDescription)
        {
            if (_nCompoundDepth++ == 0)
                _compound = new Step { Description = stDescription };
        }

        public void EndCompoundAction()
        {
            if (_nCompoundDepth == 0 || --_nCompoundDepth > 0)
                return;
            Step step = _compound;
            _compound = null;
            if (step.Actions.Count > 0)
                _undo.Push(step);
            if (AfterEndCompoundAction != null)
                AfterEndCompoundAction(this, EventArgs.Empty);
        }

        public object Undo()
        {
            if (_undo.Count == 0)
                return null;
            Step step = _undo.Pop();
            object result = null;
            InUndo = true;
            try
            {
                for (int i = step.Actions.Count - 1; i >= 0; i--)
                {
                    result = step.Actions[i].Undo();
                    if (ActionUndone != null)
                        ActionUndone(this, new UndoEventArgs(step.Actions[i], result));
                }
            }
            finally
            {
                InUndo = false;
            }
            _redo.Push(step);
            return result;
        }

        public object Redo()
        {
            if (_redo.Count == 0)
                return null;
            Step step = _redo.Pop();
            object result = null;
            InRedo = true;
            try
            {
                foreach (IUndoableAction action in step.Actions)
                {
                    result = action.Redo();
                    if (ActionRedone != null)
                        ActionRedone(this, new UndoEventArgs(action, result));
                }
            }
            finally
            {
                InRedo = false;
            }
            _undo.Push(step);
            return result;
        }

        public void RemoveLastAction()
        {
            if (_compound != null && _compound.Actions.Count > 0)
                _compound.Actions.RemoveAt(_compound.Actions.Count - 1);
            else if (_undo.Count > 0)
            {
                Step step = _undo.Peek();
                step.Actions.RemoveAt(step.Actions.Count - 1);
                if (step.Actions.Count == 0)
                    _undo.Pop();
            }
        }

        public bool CanUndo { get { return _undo.Count > 0; } }
        public bool CanRedo { get { return _redo.Count > 0; } }
        public string UndoDescription { get { return _undo.Count > 0 ? _undo.Peek().Description : string.Empty; } }
        public string RedoDescription { get { return _redo.Count > 0 ? _redo.Peek().Description : string.Empty; } }

        public void Clear()
        {
            _undo.Clear();
            _redo.Clear();
            _nSavedCount = 0;
        }

        public bool InCompoundAction { get { return _nCompoundDepth > 0; } }
        public bool InUndo { get; private set; }
        public bool InRedo { get; private set; }

        /// <summary>Whether steps were done or undone since the last Clear.</summary>
        /// <summary>Marks the current history position as saved (part 121's style editor after a save).</summary>
        public void SetSavePoint()
        {
            _nSavedCount = _undo.Count;
        }

        public bool Dirty { get { return _undo.Count != _nSavedCount; } }
    }
}
