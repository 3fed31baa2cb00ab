namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// The part's messages (Strings.resx), read through the engine's resource manager by CodeTI.I18N.
	/// </summary>
	internal class Strings
	{
	}
}
