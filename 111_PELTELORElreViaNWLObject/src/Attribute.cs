/*
 * Holds one name and value pair, both set only by the constructor and read-only afterwards.
 */
using System;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.NWLObject
{
	public class Attribute : IAttribute
	{
		public Attribute(string stName, string stValue)
		{
			Name = stName;
			Value = stValue;
		}

		public string Name { get; private set; }
		public string Value { get; private set; }
	}
}
