using System;

namespace PELTELOR.ElreVia.XmlArchive
{
	/// <summary>
	/// Type used to look up the localized resource strings of this plug-in
	/// </summary>
	internal class Strings
	{
	}
}
