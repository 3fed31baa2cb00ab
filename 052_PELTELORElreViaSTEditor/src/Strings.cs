namespace PELTELOR.ElreVia.STEditor
{
	/// <summary>
	/// The type whose resources (Strings.resx) hold the names and descriptions of the factories.
	/// </summary>
	class Strings
	{
	}
}
