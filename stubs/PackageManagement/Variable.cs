// Part of the stand-in for the platform: the package engine's environment variable of an external call (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	[Serializable]
	public class Variable
	{
		public Variable()
		{
		}

		public Variable(string stName, string stValue)
		{
			VariableName = stName;
			Value = stValue;
		}

		public string VariableName { get; set; }
		public string Value { get; set; }
	}
}
