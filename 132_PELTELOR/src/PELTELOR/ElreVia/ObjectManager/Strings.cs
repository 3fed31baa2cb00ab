/*
 * Empty type that serves as the key for string resource lookups.
 */
using System.Xml.XPath;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class Strings
	{

	}
}
