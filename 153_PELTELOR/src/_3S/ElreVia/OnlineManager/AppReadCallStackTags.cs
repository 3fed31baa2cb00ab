/*
 * Numeric tags, held as uint, of the call stack read service.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	internal enum AppReadCallStackTags : uint
	{
		ReadCallStackApplication = 129,
		Application = 17,
		Reply = 130,
		CallStackPosition = 20,
		InstancePosition = 22,
	}

	#endregion
}
