namespace _3S.ElreVia.ApplicationObject
{
	/// <summary>
	/// Wrapper class for the string resources
	/// </summary>
	internal class Strings
	{
	}
}
