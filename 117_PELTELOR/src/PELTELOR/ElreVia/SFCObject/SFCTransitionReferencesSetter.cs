/*
 * Two visitors walk every segment, branch, step and macro of a chart. The setter links each
 * transition to the transition with the same Id in another object's item map, and the remover
 * clears that link again. Both cast each visited transition to SFCTransition, so a different
 * implementation makes the cast throw.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// SFCElementVisitor to set references of transition objects (used for copying)
	/// </summary>
	internal class SFCTransitionReferencesSetter : ISFCElementVisitor
	{
		/// <summary>
		/// Items of the other object, keyed by Id; each transition of this chart is matched by its
		/// own Id.
		/// </summary>
		private LDictionary<long, ISFCItem> _idToItemOfOtherObject;

		public SFCTransitionReferencesSetter(LDictionary<long, ISFCItem> idToItemOfOtherObject)
		{
			_idToItemOfOtherObject = idToItemOfOtherObject;
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			for (int i = 0; i < sfcbranch.SegmentCount; ++i)
				sfcbranch.GetSegment(i).Accept(this);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			// set transition reference
			ISFCItem item = null;
			// A missing Id leaves item null, and an item that is not a transition also gives null.
			// The assertion checks this only in debug builds; otherwise the spare transition is
			// simply set to null.
			_idToItemOfOtherObject.TryGetValue(sfctrans.Id, out item);
			ISFCTransition trans = item as ISFCTransition;
			Debug.Assert(trans != null);
            ((SFCTransition)((Object)sfctrans)).SetSpareTransition(trans);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; ++i)
				sfcsegment.GetElement(i).Accept(this);

		}

		/// <summary>
		/// Action associations are visited but do nothing, since only transitions hold references.
		/// </summary>
		public void VisitStep(ISFCStep sfcstep)
		{
			for (int i = 0; i < sfcstep.ActionCount; ++i)
				sfcstep.GetActionAssociation(i).Accept(this);
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
		}

		public void VisitJump(ISFCJump sfcjump)
		{
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			sfcmacro.GetSegment().Accept(this);
		}

		#endregion
	}

	/// <summary>
	/// SFCElementVisitor to remove references of transition objects
	/// </summary>
	internal class SFCTransitionReferencesRemover : ISFCElementVisitor
	{
		public SFCTransitionReferencesRemover()
		{
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			for (int i = 0; i < sfcbranch.SegmentCount; ++i)
				sfcbranch.GetSegment(i).Accept(this);
		}

		/// <summary>
		/// Clears the spare transition link on every transition reached.
		/// </summary>
		public void VisitTransition(ISFCTransition sfctrans)
		{
            ((SFCTransition)((Object)sfctrans)).SetSpareTransition(null);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; ++i)
				sfcsegment.GetElement(i).Accept(this);

		}

		public void VisitStep(ISFCStep sfcstep)
		{
			for (int i = 0; i < sfcstep.ActionCount; ++i)
				sfcstep.GetActionAssociation(i).Accept(this);
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
		}

		public void VisitJump(ISFCJump sfcjump)
		{
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			sfcmacro.GetSegment().Accept(this);
		}

		#endregion
	}
}
