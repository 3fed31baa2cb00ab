/*
 * Has no members; the categories pass typeof(Strings) with each GetString key.
 */
namespace PELTELOR.ElreVia.DeviceCategories
{	
	internal class Strings
	{		
	}
}
