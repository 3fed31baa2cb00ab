using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// One frame of CodeTI's attribute stack, pushed around each nested generation: whether the
	/// expression is a statement of its own (TopLevel), the FPU register that carries a REAL result
	/// up, and for a condition whether it jumps to Label itself (OptimizeJump, JumpIfFalse); it
	/// clears Label once it did.
	/// </summary>
	internal class Attributes
	{
		public bool TopLevel;
		public FPURegister FPURegister;
		public bool OptimizeJump;
		public string Label;
		public bool JumpIfFalse;
	}

	/// <summary>
	/// What CodeTI keeps on an expression through the code adapter: the access mode that replaces
	/// the compiler's and the jump label set for a conditional statement.
	/// </summary>
	public class ExpressionAttribures : ICodeGeneratorAttributes
	{
		public AccessModeFlags OverwriteAM;
		public string Label;
	}
}
