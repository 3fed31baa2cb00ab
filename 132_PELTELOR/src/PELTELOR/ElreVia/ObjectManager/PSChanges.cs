/*
 * Records single changes of the project structure. Each of the five change classes hands the
 * affected node to AbstractPSChange and reports its kind through Action. Each also keeps the data
 * of that kind fixed after construction: the pasted object of an add, the removed object, the
 * editor of a modification, the old and new parent and index of a move, and the old and new name
 * of a rename. PSChangePlusEventIndex pairs a change with the index of the event that caused it.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// A change of the project structure together with the index of the event that caused it;
	/// pending changes are consolidated in event order.
	/// </summary>
	internal class PSChangePlusEventIndex
	{
		/// <summary>
		/// Both values are stored as given, without checks, and the private setters keep them fixed
		/// afterwards.
		/// </summary>
		internal PSChangePlusEventIndex(IPSChange change, int nEventIndex)
		{
			Change = change;
			EventIndex = nEventIndex;
		}

		internal IPSChange Change { get; private set; }
		internal int EventIndex { get; private set; }
	}

	internal class PSAdd : AbstractPSChange, IPSAdd
	{
		private IPastedObject _pastedObject;

		internal PSAdd(IPSNode affectedNode, IPastedObject pastedObject) : base(affectedNode)
		{
			_pastedObject = pastedObject;
		}

		public override PSChangeAction Action { get { return PSChangeAction.Add; } }
		public IPastedObject PastedObject { get { return _pastedObject; } }
	}

	internal class PSRemove : AbstractPSChange, IPSRemove
	{
		private IObject _removedObject;

		internal PSRemove(IPSNode affectedNode, IObject removedObject) : base(affectedNode)
		{
			_removedObject = removedObject;
		}

		public override PSChangeAction Action { get { return PSChangeAction.Remove; } }
		public IObject RemovedObject { get { return _removedObject; } }
	}

	internal class PSModify : AbstractPSChange, IPSModify
	{
		private object _editor;

		/// <summary>
		/// The editor is held as a plain object, so this class relies on no particular editor type.
		/// </summary>
		internal PSModify(IPSNode affectedNode, object editor) : base(affectedNode)
		{
			_editor = editor;
		}

		public override PSChangeAction Action { get { return PSChangeAction.Modify; } }
		public object Editor { get { return _editor; } }
	}

	internal class PSMove : AbstractPSChange, IPSMove
	{
		/// <summary>
		/// The indices are stored as given, with no range check against either parent.
		/// </summary>
		internal PSMove(IPSNode affectedNode, IPSNode oldParentNode, int nOldIndex, IPSNode newParentNode, int nNewIndex) : base(affectedNode)
		{
			OldParentNode = oldParentNode;
			OldIndex = nOldIndex;
			NewParentNode = newParentNode;
			NewIndex = nNewIndex;
		}

		public override PSChangeAction Action { get { return PSChangeAction.Move; } }
		public IPSNode OldParentNode { get; private set; }
		public int OldIndex { get; private set; }
		public IPSNode NewParentNode { get; private set; }
		public int NewIndex { get; private set; }
	}

	internal class PSRename : AbstractPSChange, IPSRename
	{
		internal PSRename(IPSNode affectedNode, string stOldName, string stNewName) : base(affectedNode)
		{
			OldName = stOldName;
			NewName = stNewName;
		}

		public override PSChangeAction Action { get { return PSChangeAction.Rename; } }
		public string OldName { get; private set; }
		public string NewName { get; private set; }
	}
}
