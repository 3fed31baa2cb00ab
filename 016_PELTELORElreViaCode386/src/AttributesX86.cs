using System;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code386
{
	/// <summary>
	/// The code generator's attributes of an expression, kept by the code adapter (or on the
	/// expression itself): the condition its value was left in, the register holding it, the
	/// access mode that replaces the compiler's, and how a following jump uses it.
	/// </summary>
	public class AttributesX86 : ICodeGeneratorAttributes
	{
		private Condition m_cond = Condition.VOID;
		private Register m_reg = Register.EAX;
		private AccessModeFlags m_amfOverwrite;
		private bool m_bOptimizeJump;
		private bool m_bJumpIfFalse;
		private string m_stLabel;

		public Condition Cond
		{
			get { return m_cond; }
			set { m_cond = value; }
		}

		public Register Reg
		{
			get { return m_reg; }
			set { m_reg = value; }
		}

		public AccessModeFlags OverwriteAM
		{
			get { return m_amfOverwrite; }
			set { m_amfOverwrite = value; }
		}

		public bool OptimizeJump
		{
			get { return m_bOptimizeJump; }
			set { m_bOptimizeJump = value; }
		}

		public bool JumpIfFalse
		{
			get { return m_bJumpIfFalse; }
			set { m_bJumpIfFalse = value; }
		}

		public string Label
		{
			get { return m_stLabel; }
			set { m_stLabel = value; }
		}
	}
}
