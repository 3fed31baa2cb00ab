/*
 * Tells whether an attribute has a default value and what that value is. It checks a string key
 * against a static table, or CommonAttributes flags against a mask. Both cover Editable,
 * EditableChilds, Visible and VisibleChilds.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElem
{
	internal abstract class DefaultValueAttributes
	{
		static Hashtable s_htAttrs;
		static CommonAttributes s_caDefaultAttrs;
		static DefaultValueAttributes()
		{
			s_htAttrs = new Hashtable();
			s_htAttrs[Attributes.Editable] = AttributeValues.Boolean.True;
			s_htAttrs[Attributes.EditableChilds] = AttributeValues.Boolean.True;
			s_htAttrs[Attributes.Visible] = AttributeValues.Boolean.True;
			s_htAttrs[Attributes.VisibleChilds] = AttributeValues.Boolean.True;

			s_caDefaultAttrs = 
				CommonAttributes.Editable|CommonAttributes.EditableChilds|
				CommonAttributes.Visible|CommonAttributes.VisibleChilds;
		}

		public static bool IsDefaultValue( CommonAttributes ca )
		{
			// Any overlap counts, so a combination that holds one default flag is treated as
			// default.
			return (s_caDefaultAttrs & ca) != 0;
		}

		public static bool IsDefaultValue( string stAttr )
		{
			return s_htAttrs.Contains( stAttr );
		}

		public static string DefaultValue( string stAttr )
		{
			// A key missing from the table also yields True, so this method returns True for every
			// input.
			if( s_htAttrs.Contains(stAttr) )
				return (string)s_htAttrs[stAttr];
			else
				return AttributeValues.Boolean.True;
		}
	}
}
