/*
 * Represents a node in a box tree that holds an ordered list of subtrees, an OperationMode and a
 * single input subtree. The list is changed by position through GetTree, Set, Append, Insert,
 * Remove and RemoveAll. Visiting dispatches to Visit of an IBoxTreeVisitor4, and Flags returns a
 * new default object on each read.
 */
namespace PELTELOR.ElreVia.NWLObject
{
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Utilities;

	[TypeGuidAttribute("{827B9EC2-2032-40DA-9F4E-7670CA2D55A8}")]
	[StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
	internal class BoxTreeParallel : AbstractNWLItem, IBoxTreeParallel
	{
		#region IBoxTreeParallel Members

		[DefaultSerialization("Trees")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
		LList<IBoxTree> _ibtTrees = new LList<IBoxTree>();

		public IBoxTree[] Trees
		{
			get { return _ibtTrees.ToArray(); }
		}

		[DefaultSerialization("Mode")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
		OperationMode _mode;
		public OperationMode Mode
		{
			get { return _mode; }
			set { _mode = value; }
		}
		
		[DefaultSerialization("Input")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
		IBoxTree _ibtInput;

		public IBoxTree Input
		{
			get { return _ibtInput; }
		}
		/// <summary>
		/// Index methods check only the upper bound and throw ArgumentOutOfRangeException once i
		/// reaches the count.
		/// </summary>
		public IBoxTree GetTree(int i)
		{
			if (i >= _ibtTrees.Count)
				throw new ArgumentOutOfRangeException("i");
			return _ibtTrees[i];
		}
		public void Set(int i, IBoxTree ibt)
		{
			if (i >= _ibtTrees.Count)
				throw new ArgumentOutOfRangeException("i");
			_ibtTrees[i] = ibt;
		}
		public void Append(IBoxTree ibt)
		{
			_ibtTrees.Add(ibt);
		}
		/// <summary>
		/// Because i must be less than the count, Insert cannot add at the end; for example, with 3
		/// trees an index of 3 throws, and Append must be used instead.
		/// </summary>
		public void Insert(int i, IBoxTree ibt)
		{
			if (i >= _ibtTrees.Count)
				throw new ArgumentOutOfRangeException("i");
			_ibtTrees.Insert(i, ibt);
		}
		public void Remove(int i)
		{
			if (i >= _ibtTrees.Count)
				throw new ArgumentOutOfRangeException("i");
			_ibtTrees.RemoveAt(i);
		}
		public void RemoveAll()
		{
			_ibtTrees.Clear();
		}
		
		#endregion

		#region IBoxTree Members

		/// <summary>
		/// The visitor passed in must also implement IBoxTreeVisitor4.
		/// </summary>
		public void Visit(IBoxTreeVisitor ibtv)
		{
			(ibtv as IBoxTreeVisitor4).Visit(this);
		}

		public bool IsOperand()
		{
			return false;
		}

		public IFlags Flags
		{
			get { return new Flags(); }
		}

		public void ClearID()
		{
			((IBoxTree)this).Visit(
				new NWLItemVisitor(new NWLItemIdClearer()));
		}

		/// <summary>
		/// iIndex is ignored; this only sets the single Input tree and never touches the Trees
		/// list.
		/// </summary>
		public void SetInputTree(int iIndex, IBoxTree ibtTree)
		{
			_ibtInput = ibtTree;
		}

		#endregion
	}
}
