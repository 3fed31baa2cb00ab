/*
 * Decides whether an attribute passes down the type tree. It checks a string key against a static
 * set, or CommonAttributes flags against a mask.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElem
{
	internal abstract class RecursiveAttributes
	{
		static Hashtable s_htAttrs;
		static CommonAttributes s_caRecursiveAttributes;
		static RecursiveAttributes()
		{
			s_htAttrs = new Hashtable();
			s_htAttrs[Attributes.Storable] = true;
			s_htAttrs[Attributes.Animation] = true;
			s_htAttrs[Attributes.Category] = true;
			s_htAttrs[Attributes.ExpressionAllowed] = true;
			s_htAttrs[Attributes.FlagBase] = true;

			// The string set and the flag mask name different attributes. Storable and FlagBase
			// appear only by name, and ElementType only as a flag.
			s_caRecursiveAttributes = CommonAttributes.ElementType|CommonAttributes.Animation|
				CommonAttributes.Expression|CommonAttributes.Category;
		}


		public static bool IsRecursive( string stAttr )
		{
			return s_htAttrs.Contains( stAttr );
		}
		public static bool IsRecursive( CommonAttributes ca )
		{
			// Any overlap counts, so a combination that holds one recursive flag is treated as
			// recursive.
			return (ca & s_caRecursiveAttributes) != 0;
		}
	}
}
