// Part of the stand-in for the platform: the undo manager of a project and the actions it undoes
// and redoes (compound actions group several into one step).
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IUndoableAction
    {
        string Description { get; }

        /// <summary>Undoes the action; returns what the action concerns (e.g. an object GUID).</summary>
        object Undo();

        object Redo();

        /// <summary>True if the given later action was merged into this one.</summary>
        bool Merge(IUndoableAction action);
    }

    public interface IUndoableAction2 : IUndoableAction
    {
        bool CheckUndo();

        bool CheckRedo();
    }

    public interface IMemoryOptimizableUndoableAction : IUndoableAction, IDisposable
    {
        bool IsMemoryOptimized { get; }

        void OptimizeMemoryOneStep();
    }

    public class UndoEventArgs : EventArgs
    {
        private readonly IUndoableAction _action;
        private readonly object _result;

        public UndoEventArgs(IUndoableAction action, object result)
        {
            _action = action;
            _result = result;
        }

        public IUndoableAction Action
        {
            get { return _action; }
        }

        /// <summary>What Undo or Redo of the action returned.</summary>
        public object Result
        {
            get { return _result; }
        }
    }

    public delegate void UndoEventHandler(object sender, UndoEventArgs e);

    public interface IUndoManager
    {
        /// <summary>Adds an action that has already been done.</summary>
        void AddAction(IUndoableAction action);

        /// <summary>Does the action (its Redo) and adds it.</summary>
        void DoAction(IUndoableAction action);

        void BeginCompoundAction(string stDescription);

        void EndCompoundAction();

        /// <summary>Undoes the last step; the result of its last undone action (e.g. the guid of an object to select), or null.</summary>
        object Undo();

        /// <summary>Redoes the last undone step; the result of its last redone action, or null.</summary>
        object Redo();

        bool CanUndo { get; }

        bool CanRedo { get; }

        string UndoDescription { get; }

        string RedoDescription { get; }

        void Clear();

        bool InCompoundAction { get; }

        bool InUndo { get; }

        bool InRedo { get; }

        /// <summary>True if actions were done, undone or redone since the last save.</summary>
        bool Dirty { get; }

        event UndoEventHandler ActionPerformed;

        event UndoEventHandler ActionUndone;

        event UndoEventHandler ActionRedone;

        event EventHandler AfterEndCompoundAction;
    }

    public interface IUndoManager2 : IUndoManager
    {
    }

    public interface IUndoManager3 : IUndoManager2
    {
        /// <summary>Drops the last action without undoing it.</summary>
        void RemoveLastAction();
    }

    public interface IUndoManager4 : IUndoManager3
    {
        /// <summary>After a compound action ends (the editors update once for all its actions).</summary>
        event EventHandler AfterEndCompoundAction2;
    }
}
