/*
 * Builds the chain of ids from the root down to the visited element by following IdParent links
 * through the implementation object. Every visit method funnels into Create, which rebuilds the
 * path from scratch, so the path reflects the last element visited.
 */
using System;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Gives the ids from the chart's root down to the visited element (the root first, the element
	/// last). Without actions, an action association stands for its step.
	/// </summary>
	internal class SFCRootPathCreator : ISFCElementVisitor
	{
		private ISFCImplementationObject _impl;
		private bool _bNoActions;
		private LList<long> _rootPath = new LList<long>();

		public SFCRootPathCreator(ISFCImplementationObject impl, bool bNoActions)
		{
			_impl = impl;
			_bNoActions = bNoActions;
		}

		public LList<long> RootPath
		{
			get { return _rootPath; }
		}

		private void Create(ISFCElement element)
		{
			_rootPath.Clear();
			// Example: action A under step 7 in segment 3, where segment 3 has no parent. With
			// bNoActions this gives [3, 7]; without it, [3, 7, A].
			if (_bNoActions && element is ISFCActionAssociation)
				element = _impl.GetElement(element.IdParent);
			// The walk stops at an element whose parent is IDVOID or when a parent lookup returns
			// null. Insert(0) keeps the root first.
			while (element != null)
			{
				_rootPath.Insert(0, element.Id);
				if (element.IdParent == element.IDVOID)
					break;
				element = _impl.GetElement(element.IdParent);
			}
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			Create(sfcbranch);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			Create(sfctrans);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			Create(sfcsegment);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			Create(sfcstep);
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			Create(sfcaa);
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			Create(sfcjump);
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			Create(sfcmacro);
		}

		#endregion
	}
}
