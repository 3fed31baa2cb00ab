using System;


namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// String resources.
	/// </summary>
	/// <since>2.2.0.0</since>
	internal class Strings
	{

	}
}
