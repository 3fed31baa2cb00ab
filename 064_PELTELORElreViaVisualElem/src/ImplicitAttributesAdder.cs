/*
 * Returns the extra attributes implied by a given attribute, looked up in a static table of
 * per-attribute Hashtables. Animation implies ExpressionAllowed True, and TextIdNode and
 * TooltipIdNode imply IgnoreOffline.
 */
using System;

using System.Collections;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Add fixed set of attributes
	/// </summary>
	internal class ImplicitAttributesAdder : IImplicitAttributesAdder
	{
		static Hashtable s_htToAdd;

		static ImplicitAttributesAdder()
		{
			s_htToAdd = new Hashtable();
			Hashtable htAnimation = new Hashtable();
			htAnimation[Attributes.ExpressionAllowed] = AttributeValues.Boolean.True;
			s_htToAdd[Attributes.Animation] = htAnimation;
			
			// Text and tooltip ids share a table of their own.
			Hashtable htTextId = new Hashtable();
			htTextId[Attributes.IgnoreOffline] = string.Empty;
			s_htToAdd[Attributes.TextIdNode] = htTextId;
			// Both keys hold the same Hashtable instance.
			s_htToAdd[Attributes.TooltipIdNode] = htTextId;
		}

		public ImplicitAttributesAdder()
		{
		}

		#region IImplicitAttributesAdder Members

		public Hashtable GetImplicitAttributes( string stAttr, string stValue )
		{
			// An unknown attribute gets a new empty table. A known attribute returns the stored
			// table instance itself, not a copy.
			Hashtable htRes= (Hashtable)s_htToAdd[ stAttr ];
			if( htRes == null)
				return new Hashtable();
			return htRes;
		}

		#endregion
	}
}
