using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Visits the contents of a macro and gives the macro cell a watch of the activity flag of each
	/// step inside (nested macros included), so the macro shows active while one of them is.
	/// </summary>
	internal class SFCMacroOnlineVarRefCollector : ISFCElementVisitor
	{
		private SFCMacroCell _cell;
		private string _stInstancePath;
		private OnlineVarRefEventHandler _ehVarRef;

		public SFCMacroOnlineVarRefCollector(SFCMacroCell cell, string stInstancePath, OnlineVarRefEventHandler ehVarRef)
		{
			_cell = cell;
			_stInstancePath = stInstancePath;
			_ehVarRef = ehVarRef;
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			for (int i = 0; i < sfcbranch.SegmentCount; i++)
				sfcbranch.GetSegment(i).Accept(this);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; i++)
				sfcsegment.GetElement(i).Accept(this);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(_stInstancePath + "." + sfcstep.VariableName + "._x");
			if (varRef == null || varRef.AddressInfo == null)
				return;
			IOnlineVarRef onlineVarRef = SystemInstances.OnlineMgr.CreateWatch(varRef);
			if (onlineVarRef != null)
			{
				_cell.AddOnlineVarRef(onlineVarRef);
				if (_ehVarRef != null)
					onlineVarRef.Changed += _ehVarRef;
			}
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
