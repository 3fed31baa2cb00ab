namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Walks a chart below an element: each element, then its attributes, then its children (the
	/// elements of a container, the segment of a macro).
	/// </summary>
	internal abstract class SFCTreeProcessor : ISFCElementVisitor
	{
		protected abstract void ProcessElement(SFCElement element);

		protected abstract void ProcessAttribute(SFCAttribute attribute);

		private void Walk(ISFCElement element)
		{
			SFCElement sfcElement = (SFCElement)element;
			ProcessElement(sfcElement);
			foreach (ISFCAttribute attribute in sfcElement.Attributes)
				ProcessAttribute((SFCAttribute)attribute);
			SFCContainer container = element as SFCContainer;
			if (container != null)
			{
				for (int i = 0; i < container.Count; i++)
					container.Get(i).Accept(this);
			}
			SFCMacro macro = element as SFCMacro;
			if (macro != null)
				macro.GetSegment().Accept(this);
		}

		public void VisitBranch(ISFCBranch sfcbranch) { Walk(sfcbranch); }

		public void VisitTransition(ISFCTransition sfctrans) { Walk(sfctrans); }

		public void VisitSegment(ISFCSegment sfcsegment) { Walk(sfcsegment); }

		public void VisitStep(ISFCStep sfcstep) { Walk(sfcstep); }

		public void VisitActionAssociation(ISFCActionAssociation sfcaa) { Walk(sfcaa); }

		public void VisitJump(ISFCJump sfcjump) { Walk(sfcjump); }

		public void VisitMacro(ISFCMacro sfcmacro) { Walk(sfcmacro); }
	}
}
