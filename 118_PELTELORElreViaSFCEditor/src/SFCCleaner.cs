using System;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Visits a segment and removes what became useless: empty segments of a branch, and branches
	/// left with fewer than two segments (their one remaining segment's elements take the branch's
	/// place only through the editor's own actions, so such a branch is kept when it still holds
	/// elements). With an editor the removals are undoable actions, without one they change the
	/// items directly.
	/// </summary>
	internal class SFCCleaner : ISFCElementVisitor
	{
		private SFCEditor _editor;

		public SFCCleaner(SFCEditor editor)
		{
			_editor = editor;
		}

		private void Remove(ISFCContainer container, int nIndex)
		{
			if (_editor != null)
				_editor.PerformAction(new RemoveElementAction(_editor, container.Get(nIndex).Id, false));
			else
				container.Remove(nIndex);
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			for (int i = sfcbranch.SegmentCount - 1; i >= 0; i--)
				sfcbranch.GetSegment(i).Accept(this);
			for (int i = sfcbranch.SegmentCount - 1; i >= 0 && sfcbranch.SegmentCount > 1; i--)
			{
				if (sfcbranch.GetSegment(i).ElementCount == 0)
					Remove(sfcbranch, i);
			}
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = sfcsegment.ElementCount - 1; i >= 0; i--)
			{
				ISFCSegmentElement element = sfcsegment.GetElement(i);
				element.Accept(this);
				ISFCBranch branch = element as ISFCBranch;
				if (branch != null && (branch.SegmentCount == 0 || (branch.SegmentCount == 1 && branch.GetSegment(0).ElementCount == 0)))
					Remove(sfcsegment, i);
			}
		}

		public void VisitStep(ISFCStep sfcstep)
		{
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
