using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Visits a copy of a segment and removes every element whose cell is not selected and that holds
	/// no selected element, so that only the selection remains.
	/// </summary>
	internal class SFCRemoveUnselected : ISFCElementVisitor
	{
		private SFCGfxAdapter _adapter;
		private bool _bSelected;

		public SFCRemoveUnselected(SFCGfxAdapter adapter)
		{
			_adapter = adapter;
		}

		private bool IsSelected(ISFCElement element)
		{
			GfxCell cell = _adapter.GetCell(element.Id);
			return cell != null && cell.Selected;
		}

		/// <summary>
		/// Visits each element of the container; removes those that are not selected and hold
		/// nothing selected. Tells whether anything remained selected.
		/// </summary>
		private bool Filter(ISFCContainer container)
		{
			bool bAny = false;
			for (int i = container.Count - 1; i >= 0; i--)
			{
				ISFCElement element = container.Get(i);
				_bSelected = false;
				element.Accept(this);
				if (_bSelected)
					bAny = true;
				else
					container.Remove(i);
			}
			return bAny;
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			bool bSelf = IsSelected(sfcbranch);
			bool bAny = false;
			for (int i = 0; i < sfcbranch.SegmentCount; i++)
			{
				if (Filter(sfcbranch.GetSegment(i)))
					bAny = true;
			}
			_bSelected = bSelf || bAny;
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			_bSelected = IsSelected(sfctrans);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			_bSelected = Filter(sfcsegment);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			bool bSelf = IsSelected(sfcstep);
			bool bAny = false;
			for (int i = sfcstep.ActionCount - 1; i >= 0; i--)
			{
				ISFCActionAssociation aa = sfcstep.GetActionAssociation(i);
				if (bSelf || IsSelected(aa))
					bAny = true;
				else
					sfcstep.RemoveActionAssociation(i);
			}
			_bSelected = bSelf || bAny;
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			_bSelected = IsSelected(sfcaa);
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			_bSelected = IsSelected(sfcjump);
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			bool bSelf = IsSelected(sfcmacro);
			bool bAny = Filter(sfcmacro.GetSegment());
			_bSelected = bSelf || bAny;
		}

		#endregion
	}
}
