/*
 * Collects, in segment order, the label of the first step or jump reached in each segment of the
 * branch it is accepted on, recursing into nested branches and macros. The shared _bParallel flag
 * drives this: the branch raises it before each segment, and a step or jump lowers it so that
 * segment stops.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Visitor for collecting branch labels in the right order
	/// </summary>
	internal class SFCBranchLabelCollector : ISFCElementVisitor
	{
		/// <summary>
		/// Stays true while the current segment has not yet produced a label, so transitions are
		/// skipped over until a step or jump appears.
		/// </summary>
		private bool _bParallel = false;
		private LList<String> _labels = new LList<string>();

		public SFCBranchLabelCollector()
		{
		}

		public IList Labels
		{
			get
			{
				return _labels;
			}
		}
		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			for (int i = 0; i < sfcbranch.SegmentCount; ++i)
			{
				_bParallel = true;
				sfcbranch.GetSegment(i).Accept(this);
			}
			_bParallel = false;
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			// is not part of labels
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; ++i)
			{
				sfcsegment.GetElement(i).Accept(this);

				if (!_bParallel)
					return;
			}
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			_labels.Add(Common.GetIdentifier(sfcstep.Name));
			_bParallel = false;
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			// action association is not part of labels
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			_labels.Add(Common.GetIdentifier(sfcjump.Name));
			_bParallel = false;
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			sfcmacro.GetSegment().Accept(this);
		}

		#endregion
	}
}
