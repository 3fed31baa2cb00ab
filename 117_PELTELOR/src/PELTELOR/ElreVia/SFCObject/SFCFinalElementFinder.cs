/*
 * Finds the last element of whatever it is accepted on. A step, transition, branch or jump is its
 * own result. A segment yields the result found in its final child, and an empty segment yields
 * null.
 */
namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Visitor for getting last element of a containing Segment/Branch
	/// </summary>
	internal class SFCFinalElementFinder : ISFCElementVisitor
	{
		private ISFCElement _element;

		public SFCFinalElementFinder()
		{
		}

		private void Process(ISFCElement element)
		{
			_element = element;
		}

		public ISFCElement LastElement
		{
			get
			{
				return _element;
			}
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			Process(sfcbranch);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			Process(sfctrans);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			SFCFinalElementFinder visitor = new SFCFinalElementFinder();
			if (sfcsegment.Count > 0)
				sfcsegment.GetElement(sfcsegment.Count - 1).Accept(visitor);
			_element = visitor.LastElement;
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			Process(sfcstep);
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			Process(sfcjump);
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			// Cleared first so that an empty macro body can be detected; in that case the macro
			// itself becomes the result.
			_element = null;
			sfcmacro.GetSegment().Accept(this);
			if (_element == null)
				Process(sfcmacro);
		}

		#endregion
	}
}
