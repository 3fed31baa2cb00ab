namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// How a statement leaves the statements behind it unreached, in rising order: a loop ends an
	/// EXIT or CONTINUE, only the POU's end ends a RETURN or a jump.
	/// </summary>
	public enum BreakType
	{
		None,
		ExitContinue,
		Return
	}
}
