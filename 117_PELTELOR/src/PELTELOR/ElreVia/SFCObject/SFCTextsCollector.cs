/*
 * Gathers searchable text blocks from an SFC chart by walking branches, segments, steps with their
 * action associations, transitions, jumps and macros. A name attribute processed together with its
 * element records both the element id and the attribute id as position, unless its description is
 * Hidden. Any other attribute records only its own id and is included only when its description
 * has EditorVisibilityHint set. An attribute with no description is included in both paths. Empty
 * text is stored as null.
 */
using System;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
	class SFCTextsCollector : ISFCElementVisitor
	{
		/// <summary>
		/// Supplies the attribute descriptions that decide which attributes are included.
		/// </summary>
		ISFCImplementationObject _impl;

		LList<SearchableTextBlock> _searchableTextBlocks = new LList<SearchableTextBlock>();
        public SearchableTextBlock[] TextBlocks { get { return _searchableTextBlocks.ToArray(); } }

		public SFCTextsCollector(ISFCImplementationObject impl)
		{
			_impl = impl;
		}

		#region Private methods
		private void Process(ISFCElement element, ISFCAttribute attribute)
		{
			ISFCAttributeDescription description = _impl.GetAttributeDescription(attribute.AttributeId);
			// The block is skipped only when a description exists and is marked Hidden.
			if ((null == description) || (false == description.Hidden))
			{
				SearchableTextBlock block = new SearchableTextBlock();
				block.Text = attribute.Value.Value;
				if (string.IsNullOrEmpty(block.Text))
				{
					block.Text = null;
				}
                // The position is the element id followed by the attribute id, with an offset of
                // zero for each.
                block.PositionIds = new long[] { element.Id, attribute.Id };
				block.PositionOffsets = new int[] { 0, 0 };
				_searchableTextBlocks.Add(block);
			}
		}

		private void Process(ISFCAttribute attribute)
		{
			// If the description does not implement ISFCAttributeDescription2, the cast gives null
			// and the attribute is included.
			ISFCAttributeDescription2 description = _impl.GetAttributeDescription(attribute.AttributeId) as ISFCAttributeDescription2;
			if ((null == description) || (description.EditorVisibilityHint))
			{
				SearchableTextBlock block = new SearchableTextBlock();
				block.Text = attribute.Value.Value;
				if (string.IsNullOrEmpty(block.Text))
				{
					block.Text = null;
				}
                block.PositionIds = new long[] { attribute.Id };
				block.PositionOffsets = new int[] { 0 };
				_searchableTextBlocks.Add(block);
			}
		}

		/// <summary>
		/// The caller passes the attributes it has already emitted as excludes, so those are not
		/// emitted a second time.
		/// </summary>
		private void ProcessAttributes(ISFCElement element, params ISFCAttribute[] excludes)
		{
			LList<ISFCAttribute> exList = new LList<ISFCAttribute>();
			if (null != excludes)
			{
				exList.AddRange(excludes);
			}

			foreach (ISFCAttribute attr in element.Attributes)
			{
				if (exList.IndexOf(attr) < 0)
				{
					Process(attr);
				}
			}
		}
		#endregion

		#region ISFCElementVisitor
		public void VisitBranch(ISFCBranch sfcbranch)
		{
			// A non-parallel branch has no element-level name block; its name can appear only
			// through the hint check in ProcessAttributes.
			if (sfcbranch.Parallel)
			{
				Process(sfcbranch, sfcbranch.Name);
				ProcessAttributes(sfcbranch, sfcbranch.Name);
			}
			else
			{
				ProcessAttributes(sfcbranch);
			}

			for (int i = 0; i < sfcbranch.SegmentCount; i++)
			{
				sfcbranch.GetSegment(i).Accept(this);
			}
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
			Process(sfctrans, sfctrans.Name);
			ProcessAttributes(sfctrans, sfctrans.Name);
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
			Process(sfcstep, sfcstep.Name);
			ProcessAttributes(sfcstep, sfcstep.Name);

			for (int i = 0; i < sfcstep.ActionCount; i++)
			{
				sfcstep.GetActionAssociation(i).Accept(this);
			}
		}

		public void VisitActionAssociation(ISFCActionAssociation sfcaa)
		{
			// The qualifier goes through the attribute-id-only path before the name; both are then
			// excluded from the general pass.
			Process(sfcaa.Qualifier);
			Process(sfcaa, sfcaa.Name);
			ProcessAttributes(sfcaa, sfcaa.Qualifier, sfcaa.Name);
		}

		public void VisitJump(ISFCJump sfcjump)
		{
			Process(sfcjump, sfcjump.Name);
			ProcessAttributes(sfcjump, sfcjump.Name);
		}

		public void VisitMacro(ISFCMacro sfcmacro)
		{
			Process(sfcmacro, sfcmacro.Name);
			ProcessAttributes(sfcmacro, sfcmacro.Name);
			sfcmacro.GetSegment().Accept(this);
		}
		#endregion
	}
}
