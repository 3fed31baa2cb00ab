namespace PELTELOR.ElreVia.Code166
{
	/// <summary>
	/// The C compiler whose calling convention the code follows, from the target setting
	/// codegenerator\compiler ("Keil", "Tasking VX", "BSO" or "GNU").
	/// </summary>
	public enum Compiler
	{
		Keil,
		TaskingVX,
		BSO,
		GNU
	}
}
