namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// Wrapper class for the string resources
	/// </summary>
	internal class Strings
	{
	}
}
