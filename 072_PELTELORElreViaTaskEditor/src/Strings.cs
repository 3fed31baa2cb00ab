namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Holds the texts of the task editor; they are read through the engine's resource manager
	/// by this type (Strings.resx).
	/// </summary>
	internal class Strings
	{
	}
}
