/*
 * Represents a multiplexer node in a box tree that records a variable id plus the merger box and
 * the input index within it that this node feeds. SetInputTree either sets both together or clears
 * both together. Visiting dispatches to VisitMux of an IBoxTreeVisitor2, and Flags returns a new
 * default object on each read.
 */
namespace PELTELOR.ElreVia.NWLObject
{
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;

	[TypeGuidAttribute("{B8388F1E-AD41-4a8e-B259-44C35321E2E5}")]
	[StorageVersion("3.4.1.0")]
	internal class BoxTreeMux : AbstractNWLItem, IBoxTreeMux
	{
		#region IBoxTreeMux Members

		[DefaultSerialization("VarId")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.1.0")]
		int _varId = 0;
		public int VarId
		{
			get { return _varId; }
			set { _varId = value; }
		}
		[DefaultSerialization("InputIndex")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.1.0")]
		int _iInputIndex = 0;

		[DefaultSerialization("Merger")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.4.1.0")]
		IBoxTreeBox _ibtbMerger = null;
		public IBoxTreeBox Merger
		{
			get { return _ibtbMerger; }
		}
		public int InputIndex
		{
			get { return _iInputIndex; }
		}

		#endregion

		#region IBoxTree Members

		/// <summary>
		/// The visitor passed in must also implement IBoxTreeVisitor2.
		/// </summary>
		public void Visit(IBoxTreeVisitor ibtv)
		{
			(ibtv as IBoxTreeVisitor2).VisitMux(this);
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

		public void SetInputTree(int iIndex, IBoxTree ibtTree)
		{
			// A null tree or an index of -1 clears the link, leaving Merger null and InputIndex
			// -1. Otherwise the tree must be an IBoxTreeBox, and it is stored together with the
			// index.
			if (ibtTree == null || iIndex == -1)
			{
				_ibtbMerger = null;
				_iInputIndex = -1;
			}
			else 
			{
				if (!(ibtTree is IBoxTreeBox))
					throw new ArgumentException("ibtTree");
				_ibtbMerger = ibtTree as IBoxTreeBox;
				_iInputIndex = iIndex;
			}
		}
	}
}
