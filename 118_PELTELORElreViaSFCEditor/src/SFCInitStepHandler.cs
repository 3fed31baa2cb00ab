using System;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Visits a chart for its init step: Contains tells whether a step is the init step, SetFirst
	/// makes the first visited step the init step, Reset clears the init flag of every step. The
	/// changes run as undoable editor actions.
	/// </summary>
	internal class SFCInitStepHandler : ISFCElementVisitor
	{
		private SFCEditor _editor;
		private ISFCImplementationObject _impl;
		private SFCInitStepMode _mode;
		private bool _bContainsInit;
		private bool _bDone;

		public SFCInitStepHandler(SFCEditor editor, ISFCImplementationObject impl, SFCInitStepMode mode)
		{
			_editor = editor;
			_impl = impl;
			_mode = mode;
		}

		public bool ContainsInit
		{
			get { return _bContainsInit; }
		}

		private void SetInit(ISFCStep step, bool bInit)
		{
			ISFCAttribute attribute = step.GetAttribute(SFCEditor.GUID_ATTRIBUTE_INITSTEP);
			if (attribute != null)
				_editor.PerformAction(new ChangeAttributeAction(_editor, attribute.Id, bInit.ToString().ToUpperInvariant(), false));
			else
				step.InitStep = bInit;
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			for (int i = 0; i < sfcbranch.SegmentCount && !_bDone; i++)
				sfcbranch.GetSegment(i).Accept(this);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount && !_bDone; i++)
				sfcsegment.GetElement(i).Accept(this);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			switch (_mode)
			{
				case SFCInitStepMode.Contains:
					if (sfcstep.InitStep)
					{
						_bContainsInit = true;
						_bDone = true;
					}
					break;
				case SFCInitStepMode.SetFirst:
					if (!sfcstep.InitStep)
						SetInit(sfcstep, true);
					_bContainsInit = true;
					_bDone = true;
					break;
				case SFCInitStepMode.Reset:
					if (sfcstep.InitStep)
						SetInit(sfcstep, false);
					break;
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
