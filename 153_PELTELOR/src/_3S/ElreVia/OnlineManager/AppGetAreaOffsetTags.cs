/*
 * Numeric tags, held as uint, of the area offset query service.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	internal enum AppGetAreaOffsetTags : uint
	{
		GetAreaOffsetApplication = 129,
		AreaInfo = 17,
		Reply = 130,
		AreaOffset = 20,
	}

	#endregion
}
