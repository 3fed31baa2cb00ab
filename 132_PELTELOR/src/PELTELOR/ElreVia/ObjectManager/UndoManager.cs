using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// The undo manager of a project. Each step on the undo and redo stacks is one action, or the
	/// actions of one compound action (undone last first). The project hears of every step, and the
	/// project is dirty while the position differs from the one of the last save.
	/// </summary>
	internal class UndoManager : IUndoManager3
	{
		private class Step
		{
			public string Description;
			// Whether the step before was an empty one, and whether its own action was taken back (RemoveLastAction in
			// no compound nested in it: a caller's compound around a refused action stays a step that Undo takes back as nothing).
			public bool EmptyBefore;
			public bool TakenBack;
			public readonly LList<IUndoableAction> Actions = new LList<IUndoableAction>();
		}

		private readonly Project _project;
		private readonly LList<Step> _undoStack = new LList<Step>();
		private readonly LList<Step> _redoStack = new LList<Step>();
		private Step _compound;
		private int _nCompoundDepth;
		private bool _bInUndo;
		private bool _bInRedo;
		// The last step was a compound action without actions: the next Undo takes back nothing.
		private bool _bEmptyCompoundLast;
		// Position (number of done steps) at the last save; -1 if that state can't be reached again.
		private int _nSavePoint;

		public UndoManager(Project project)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			_project = project;
			IObjectManager objectMgr = SystemInstances.ObjectMgr;
			if (objectMgr != null)
				objectMgr.ProjectSaved += OnProjectSaved;
		}

		private void OnProjectSaved(object sender, ProjectSavedEventArgs e)
		{
			if (e.ProjectHandle != _project.Handle)
				return;
			_nSavePoint = _undoStack.Count;
			_project.HandleUndoMgrActionPerformed(null);
		}

		public event UndoEventHandler ActionPerformed;
		public event UndoEventHandler ActionUndone;
		public event UndoEventHandler ActionRedone;
		public event EventHandler AfterEndCompoundAction;

		public void AddAction(IUndoableAction action)
		{
			if (action == null)
				throw new ArgumentNullException("action");
			if (_bInUndo || _bInRedo)
				return;
			_bEmptyCompoundLast = false;
			if (_compound != null)
			{
				_compound.Actions.Add(action);
			}
			else
			{
				Step last = _undoStack.Count > 0 ? _undoStack[_undoStack.Count - 1] : null;
				bool bMerged = last != null && last.Actions.Count == 1 && _redoStack.Count == 0
					&& _nSavePoint != _undoStack.Count && last.Actions[0].Merge(action);
				if (!bMerged)
				{
					Step step = new Step();
					step.Description = action.Description;
					step.Actions.Add(action);
					PushDone(step);
				}
			}
			UndoEventArgs e = new UndoEventArgs(action, null);
			_project.HandleUndoMgrActionPerformed(e);
			if (ActionPerformed != null)
				ActionPerformed(this, e);
		}

		public void DoAction(IUndoableAction action)
		{
			if (action == null)
				throw new ArgumentNullException("action");
			action.Redo();
			AddAction(action);
		}

		private void PushDone(Step step)
		{
			if (_nSavePoint > _undoStack.Count)
				_nSavePoint = -1;
			_undoStack.Add(step);
			DisposeSteps(_redoStack);
			_redoStack.Clear();
		}

		public void BeginCompoundAction(string stDescription)
		{
			if (_nCompoundDepth++ == 0)
			{
				_project.HandleUndoMgrBeforeBeginCompoundAction(EventArgs.Empty);
				_compound = new Step();
				_compound.Description = stDescription;
				_compound.EmptyBefore = _bEmptyCompoundLast;
			}
		}

		public void EndCompoundAction()
		{
			if (_nCompoundDepth == 0)
				return;
			if (--_nCompoundDepth > 0)
				return;
			Step step = _compound;
			_compound = null;
			if (step.Actions.Count > 0)
			{
				if (string.IsNullOrEmpty(step.Description))
					step.Description = step.Actions[0].Description;
				PushDone(step);
			}
			int nDone = _undoStack.Count;
			_project.HandleUndoMgrAfterEndCompoundAction(EventArgs.Empty);
			_project.HandleUndoMgrAfterEndCompoundAction2(EventArgs.Empty);
			if (AfterEndCompoundAction != null)
				AfterEndCompoundAction(this, EventArgs.Empty);
			// What the listeners of the end add (the structure's changes, AfterEndCompoundAction) belongs to this step.
			for (; nDone > 0 && _undoStack.Count > nDone && _undoStack[nDone - 1] == step; _undoStack.RemoveAt(nDone))
				step.Actions.AddRange(_undoStack[nDone].Actions);
			// Empty is only a step that the listeners of its end added nothing to (their own empty compound actions belong to it);
			// one whose own action was taken back (a refused add), or that a listener of Undo or Redo ran, leaves the steps as they were.
			if (!_bInUndo && !_bInRedo)
				_bEmptyCompoundLast = step.Actions.Count == 0 && _undoStack.Count == nDone && (!step.TakenBack || step.EmptyBefore);
		}

		public void RemoveLastAction()
		{
			if (_compound != null)
			{
				if (_compound.Actions.Count > 0)
				{
					_compound.Actions.RemoveAt(_compound.Actions.Count - 1);
					_compound.TakenBack = _nCompoundDepth == 1;
				}
			}
			else if (_undoStack.Count > 0)
			{
				_undoStack.RemoveAt(_undoStack.Count - 1);
			}
		}

		public object Undo()
		{
			object lastResult = null;
			if (_bEmptyCompoundLast && _compound == null)
			{
				_bEmptyCompoundLast = false;
				return lastResult;
			}
			if (!CanUndo)
				return lastResult;
			Step step = _undoStack[_undoStack.Count - 1];
			_undoStack.RemoveAt(_undoStack.Count - 1);
			_bInUndo = true;
			// The project and the listeners hear of the step's actions once all of them are undone, not of a half-undone step.
			List<UndoEventArgs> undone = new List<UndoEventArgs>();
			try
			{
				for (int i = step.Actions.Count - 1; i >= 0; i--)
				{
					IUndoableAction action = step.Actions[i];
					UndoEventArgs before = new UndoEventArgs(action, null);
					_project.HandleUndoMgrBeforeActionUndo(before);
					object result = action.Undo();
					lastResult = result;
					UndoEventArgs e = new UndoEventArgs(action, result);
					undone.Add(e);
				}
				foreach (UndoEventArgs e in undone)
				{
					_project.HandleUndoMgrActionUndone(e);
					if (ActionUndone != null)
						ActionUndone(this, e);
				}
			}
			finally
			{
				_bInUndo = false;
			}
			_redoStack.Add(step);
			return lastResult;
		}

		/// <summary>Undoes the last step for good (a transaction rolled back): it is not offered for Redo.</summary>
		internal void Rollback()
		{
			int nRedo = _redoStack.Count;
			Undo();
			if (_redoStack.Count > nRedo)
				_redoStack.RemoveAt(nRedo);
		}

		public object Redo()
		{
			object lastResult = null;
			if (!CanRedo)
				return lastResult;
			_bEmptyCompoundLast = false;
			Step step = _redoStack[_redoStack.Count - 1];
			_redoStack.RemoveAt(_redoStack.Count - 1);
			_bInRedo = true;
			List<UndoEventArgs> redone = new List<UndoEventArgs>();
			try
			{
				foreach (IUndoableAction action in step.Actions)
				{
					_project.HandleUndoMgrBeforeActionRedo(new UndoEventArgs(action, null));
					object result = action.Redo();
					lastResult = result;
					UndoEventArgs e = new UndoEventArgs(action, result);
					redone.Add(e);
				}
				foreach (UndoEventArgs e in redone)
				{
					_project.HandleUndoMgrActionRedone(e);
					if (ActionRedone != null)
						ActionRedone(this, e);
				}
			}
			finally
			{
				_bInRedo = false;
			}
			_undoStack.Add(step);
			return lastResult;
		}

		public bool CanUndo
		{
			get { return _compound == null && !_bInUndo && !_bInRedo && _undoStack.Count > 0; }
		}

		public bool CanRedo
		{
			get { return _compound == null && !_bInUndo && !_bInRedo && _redoStack.Count > 0; }
		}

		public string UndoDescription
		{
			get { return _undoStack.Count > 0 ? _undoStack[_undoStack.Count - 1].Description : null; }
		}

		public string RedoDescription
		{
			get { return _redoStack.Count > 0 ? _redoStack[_redoStack.Count - 1].Description : null; }
		}

		/// <summary>
		/// Drops every step. The project stays dirty if it was (the saved state can't be reached by
		/// undo any more).
		/// </summary>
		public void Clear()
		{
			bool bDirty = Dirty;
			DisposeSteps(_undoStack);
			DisposeSteps(_redoStack);
			_undoStack.Clear();
			_redoStack.Clear();
			_compound = null;
			_nCompoundDepth = 0;
			_bEmptyCompoundLast = false;
			_nSavePoint = bDirty ? -1 : 0;
		}

		private static void DisposeSteps(IEnumerable<Step> steps)
		{
			foreach (Step step in steps)
				foreach (IUndoableAction action in step.Actions)
				{
					IDisposable disposable = action as IDisposable;
					if (disposable != null)
					{
						try { disposable.Dispose(); } catch { }
					}
				}
		}

		/// <summary>
		/// Lets the oldest undo step that still holds full objects give up one of them.
		/// </summary>
		internal void OptimizeMemoryOneStep()
		{
			foreach (Step step in _undoStack)
				foreach (IUndoableAction action in step.Actions)
				{
					IMemoryOptimizableUndoableAction optimizable = action as IMemoryOptimizableUndoableAction;
					if (optimizable != null && !optimizable.IsMemoryOptimized)
					{
						optimizable.OptimizeMemoryOneStep();
						return;
					}
				}
		}

		public bool InCompoundAction
		{
			get { return _compound != null; }
		}

		public bool InUndo
		{
			get { return _bInUndo; }
		}

		public bool InRedo
		{
			get { return _bInRedo; }
		}

		public bool Dirty
		{
			get { return _nSavePoint != _undoStack.Count; }
		}
	}
}
