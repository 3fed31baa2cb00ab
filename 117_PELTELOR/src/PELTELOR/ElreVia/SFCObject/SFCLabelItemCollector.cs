/*
 * Collects input-assistant entries for the labels of an SFC chart. The visitor descends through
 * branches, segments and macro segments. It adds one SimpleInputAssistantItem for each step and
 * each parallel branch, using the element's trimmed name and its class icon. Transitions, action
 * associations and jumps add nothing.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;



namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// A leaf entry with no children, type, comment or documentation; both its names return the
	/// label.
	/// </summary>
	internal class SimpleInputAssistantItem : IInputAssistantItem
	{
		public SimpleInputAssistantItem(string stLabel, Icon icon)
		{
			// Only the label is required; a null icon is accepted.
			if (null == stLabel)
				throw new ArgumentNullException("stLabel");

			_stLabel = stLabel;
			_icon = icon;
		}

		public bool Selectable { get { return true; } }

		public string HtmlDocumentation
		{
			get { return null; }
		}

		#region IInputAssistantItem Members

		public IInputAssistantItem[] GetItems()
		{
			return null;
		}

		public string Name { get { return _stLabel; } }

		public string QualifiedName { get { return _stLabel; } }

		public string Type { get { return null; } }

		public Icon Icon { get { return _icon; } }

		public string Comment { get { return null; } }

		/// <summary>A label has no members to reach by an access path.</summary>
		public void AddIntelliSenseItems(string stAccessPath, System.Collections.Generic.Dictionary<string, IInputAssistantItem> items)
		{
		}

		#endregion

		private string _stLabel;
		private Icon _icon;
	}

	

	class SFCLabelItemCollector
		: ISFCElementVisitor
	{
		private LList<IInputAssistantItem> _iaItems = new LList<IInputAssistantItem>();
        /// <summary>
        /// Returns a new array on each get, so later visits do not change an array already handed
        /// out.
        /// </summary>
        public IInputAssistantItem[] Items { get { return _iaItems.ToArray(); } }

		private SFCElementFactory factory = new SFCElementFactory();

		public SFCLabelItemCollector() {}

		private void Process(ISFCElement element)
		{
			// The name is trimmed, so " S1 " becomes "S1"; the icon comes from an
			// SFCElementFactory held by this collector.
			_iaItems.Add(new SimpleInputAssistantItem(element.Name.Value.Value.Trim(), factory.GetElementClassIcon(element) ));
		}

		public void VisitBranch(ISFCBranch sfcbranch)
		{
			// Only a parallel branch adds its own label, but every branch's segments are still
			// visited.
			if (sfcbranch.Parallel)
				Process(sfcbranch);

			for (int i = 0; i < sfcbranch.SegmentCount; i++)
			{
				sfcbranch.GetSegment(i).Accept(this);
			}
		}

		public void VisitTransition(ISFCTransition sfctrans)
		{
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
			Process(sfcstep);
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
	}
}
