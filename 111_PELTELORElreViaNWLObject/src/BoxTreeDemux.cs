/*
 * Represents a demultiplexer node in a box tree with one input subtree and a variable id. On
 * duplication the id is copied and the input cloned. Visiting dispatches to VisitDemux of an
 * IBoxTreeVisitor2, and Flags returns a new default object on each read.
 */
namespace PELTELOR.ElreVia.NWLObject
{
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;

	[TypeGuidAttribute("{B1D55618-017C-4bC5-990A-55C2F27D9D3A}")]
	[StorageVersion("3.4.1.0")]
	internal class BoxTreeDemux : AbstractNWLItem, IBoxTreeDemux
	{
		#region IBoxTreeDemux Members

		[DefaultSerialization("VarId")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.1.0")]
		int _varId = 0;
		public int VarId
		{
			get { return _varId; }
			set { _varId = value; }
		}

		[DefaultSerialization("Input")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.4.1.0")]
		IBoxTree _ibtInput = null;
		public IBoxTree Input
		{
			get { return _ibtInput; }
		}

		#endregion

		#region IBoxTree Members

		/// <summary>
		/// The visitor passed in must also implement IBoxTreeVisitor2, since dispatch goes to
		/// VisitDemux.
		/// </summary>
		public void Visit(IBoxTreeVisitor ibtv)
		{
			(ibtv as IBoxTreeVisitor2).VisitDemux(this);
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

		#endregion

		/// <summary>
		/// Demux has a single input, so iIndex is ignored and the tree is simply stored.
		/// </summary>
		public void SetInputTree(int iIndex, IBoxTree ibtTree)
		{
			_ibtInput = ibtTree;
		}

	}
}
