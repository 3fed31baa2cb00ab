using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
	class SFCSurrogateImplementationsCollector
		: ISFCElementVisitor
	{
		#region Declaration
		/// <summary>
		/// Built anew on each get, but the text is the same for every chart.
		/// </summary>
		public static string SurrogateDeclaration
		{
			get
			{
				LStringBuilder sbDecl = new LStringBuilder();
				sbDecl.Append("{implicit on}\r\nVAR\r\n");
				sbDecl.Append("{attribute 'hide'}\r\n");
				sbDecl.AppendFormat("{0}: BOOL;\r\n", DUMMY_VAR);
				sbDecl.Append("END_VAR\r\n{implicit off}\r\n");
				return sbDecl.ToString();
			}
		}

		public static readonly string DUMMY_VAR = "__srg";
		#endregion

		#region Implementation - Transitions
		LStringBuilder _sbImpl = new LStringBuilder();

		public string SurrogateImplementation
		{
			get { return _sbImpl.ToString(); }
		}
		#endregion

		#region ISFCElementVisitor
		public void VisitBranch(ISFCBranch sfcbranch)
		{
			for (int i = 0; i < sfcbranch.SegmentCount; i++)
			{
				sfcbranch.GetSegment(i).Accept(this);
			}
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			_sbImpl.AppendFormat("{0} := {1}{2};\r\n", DUMMY_VAR, Common.GetPositionPragma(sfctrans.Name.Id), sfctrans.Name.Value.Value);
		}

		public void VisitSegment(ISFCSegment sfcsegment)
		{
			for (int i = 0; i < sfcsegment.ElementCount; i++)
			{
				sfcsegment.GetElement(i).Accept(this);
			}
		}

		public void VisitStep(ISFCStep sfcstep)
		{
			for (int i = 0; i < sfcstep.ActionCount; i++)
			{
				sfcstep.GetActionAssociation(i).Accept(this);
			}
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			string sActionName = Common.GetIdentifier(sfcaa.Name);

			_sbImpl.AppendFormat("\t{0}{1} := {2};\r\n", Common.GetPositionPragma(sfcaa.Name.Id), sActionName, DUMMY_VAR);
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
