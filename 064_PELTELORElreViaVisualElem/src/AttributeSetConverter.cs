/*
 * Converts an attribute name and its value through two static tables filled once by the static
 * constructor. A name or value with no entry is returned unchanged. The one mapping renames
 * Animation to Assigndestination and sets its value to Update.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElem
{
	internal class AttributeSetConverter : IAttributeConverter
	{
		static Hashtable s_htAttrMappings;
		static Hashtable s_htValueMappings;

		static AttributeSetConverter()
		{
			s_htAttrMappings = new Hashtable();
			s_htValueMappings = new Hashtable();
			s_htAttrMappings[Attributes.Animation] = Attributes.Assigndestination;
			s_htValueMappings[Attributes.Animation] = AttributeValues.AssignDestination.Update;
		}

		public string GetConvertedAttribute( string stAttr )
		{
			if( stAttr == null )
				throw new ArgumentNullException("stAttr");

			string stResult = (string)s_htAttrMappings[ stAttr ];
			if( stResult == null )
				return stAttr;
			else
				return stResult;
		}

		public string GetConvertedValue( string stAttr, string stValue )
		{
			if( stAttr == null )
				throw new ArgumentNullException("stAttr");
			if( stValue == null )
				throw new ArgumentNullException("stValue");

			// The value table is keyed by the attribute name, not by the value, so every value of
			// Animation becomes Update whatever it was.
			string stResult = (string)s_htValueMappings[ stAttr ];
			if( stResult == null )
				return stValue;
			else
				return stResult;
		}
	}
}
