/*
 * Gathers element ids by visiting a subtree: the first element visited is the start element, and
 * its own id is always recorded. With bRecursive the whole subtree is walked. Without it, only the
 * start element and its direct children are recorded. Action associations under a step are reached
 * only with bActions. The started flag is never reset, so each instance serves one visit.
 */
using System;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Collects the ids of the visited element and (with bRecursive) of everything inside it; action
	/// associations only with bActions.
	/// </summary>
	internal class SFCIdCollector : ISFCElementVisitor
	{
		private bool _bRecursive;
		private bool _bActions;
		private bool _bStarted;
		private LList<long> _ids = new LList<long>();

		public SFCIdCollector(bool bRecursive, bool bActions)
		{
			_bRecursive = bRecursive;
			_bActions = bActions;
		}

		public LList<long> Ids
		{
			get { return _ids; }
		}

		/// <summary>
		/// Whether the children of the element are visited too.
		/// </summary>
		private bool Add(ISFCElement element)
		{
			_ids.Add(element.Id);
			// The start element always descends once. Example: a non-recursive visit of a segment
			// holding step S and transition T gives [segment, S, T]. S's actions are not visited,
			// because Add(S) returns false.
			bool bDescend = _bRecursive || !_bStarted;
			_bStarted = true;
			return bDescend;
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			if (Add(sfcbranch))
			{
				for (int i = 0; i < sfcbranch.SegmentCount; i++)
					sfcbranch.GetSegment(i).Accept(this);
			}
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			Add(sfctrans);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			if (Add(sfcsegment))
			{
				for (int i = 0; i < sfcsegment.ElementCount; i++)
					sfcsegment.GetElement(i).Accept(this);
			}
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			if (Add(sfcstep) && _bActions)
			{
				for (int i = 0; i < sfcstep.ActionCount; i++)
					sfcstep.GetActionAssociation(i).Accept(this);
			}
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			// An action association visited as the start element is still recorded without
			// bActions.
			if (_bActions || !_bStarted)
				Add(sfcaa);
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			Add(sfcjump);
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			if (Add(sfcmacro))
				sfcmacro.GetSegment().Accept(this);
		}

		#endregion
	}
}
