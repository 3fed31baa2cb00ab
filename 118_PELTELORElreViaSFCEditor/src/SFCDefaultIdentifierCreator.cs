using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.SFCObject;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Visits a chart and finds the first free default name of an element kind: the kind's prefix,
	/// a number and the suffix ("Step0", "Step1", ...; "Trans0_Act" inside the action Act).
	/// </summary>
	internal class SFCDefaultIdentifierCreator : ISFCElementVisitor
	{
		private DefaultIdentifierType _type;
		private string _stSuffix = String.Empty;
		private HashSet<string> _names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public SFCDefaultIdentifierCreator(DefaultIdentifierType type)
		{
			_type = type;
		}

		public string Suffix
		{
			get { return _stSuffix; }
			set { _stSuffix = value ?? String.Empty; }
		}

		private string Prefix
		{
			get
			{
				switch (_type)
				{
					case DefaultIdentifierType.Branch:
						return "Branch";
					case DefaultIdentifierType.Macro:
						return "Macro";
					case DefaultIdentifierType.Step:
						return "Step";
					default:
						return "Trans";
				}
			}
		}

		/// <summary>
		/// The first name of the kind that no visited element has.
		/// </summary>
		public string DefaultIdentifier
		{
			get { return BuildDefaultIdentifier(DefaultIdentifierNumber); }
		}

		/// <summary>
		/// The number of the first name of the kind that no visited element has.
		/// </summary>
		public int DefaultIdentifierNumber
		{
			get
			{
				for (int i = 0; ; i++)
				{
					if (!_names.Contains(BuildDefaultIdentifier(i)))
						return i;
				}
			}
		}

		public string BuildDefaultIdentifier(int nNumber)
		{
			return Prefix + nNumber.ToString() + _stSuffix;
		}

		private void Collect(ISFCElement element)
		{
			if (element.Name != null && element.Name.Value != null && element.Name.Value.Value != null)
				_names.Add(element.Name.Value.Value.ToString());
		}

		#region ISFCElementVisitor Members

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			if (_type == DefaultIdentifierType.Branch)
				Collect(sfcbranch);
			for (int i = 0; i < sfcbranch.SegmentCount; i++)
				sfcbranch.GetSegment(i).Accept(this);
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			if (_type == DefaultIdentifierType.Transition)
				Collect(sfctrans);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; i++)
				sfcsegment.GetElement(i).Accept(this);
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			if (_type == DefaultIdentifierType.Step)
				Collect(sfcstep);
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
		}

		public void VisitJump(ISFCJump sfcjump)
		{
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			if (_type == DefaultIdentifierType.Macro)
				Collect(sfcmacro);
			sfcmacro.GetSegment().Accept(this);
		}

		#endregion
	}
}
