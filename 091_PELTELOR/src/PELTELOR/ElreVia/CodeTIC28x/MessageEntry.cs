using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// Zero-size entry that only adds text to the listing and writes no code.
	/// </summary>
	public class MessageEntry : CompiledCodeEntry
	{
		private string _stMessage = string.Empty;
		private bool _bComment;
		
		/// <summary>
		/// Constructor for MessageEntry.
		/// </summary>
		public MessageEntry(string stMessage, bool bComment)
		{
			_stMessage = stMessage;
			_bComment = bComment;
		}
		
		public override uint CodeSize
		{
			get {return 0;}
		}

		public override void WriteCode(BinaryWriter bw)
		{
			// do nothing
		}
		
		public override bool Disassemble(uint uiInstructionAddress, StringBuilder sb, CodeTI codeGen)
		{
			// Comments get a ';' prefix. No line break is appended in either case.
			if (_bComment == true)
				sb.Append(";"+_stMessage);
			else
				sb.Append(_stMessage);

			return true;
		}

		public override bool ResolveLabel(int nDistance, string stLabel, CodeTI codeTI)
		{
			// cannot happen
			return false;
		}
		
		// called at the end of the PASS 1, reports to code generator the
		// locations (in code) of relocations/labels
		public override void AddRelocation(RelocationList rl, int nCurrentOffset)
		{
			// do nothing for messages
		}
		
		public override void AddBreakpointSuccessors(int nCurrentOffset)
		{
			// Do nothing
		}
		
		public override IBreakpoint Breakpoint
		{
			get{return null;}
			set{}
		}
		
		public override bool IsInstruction()
		{
			return false;
		}
		
		public override bool IsFPUInstruction()
		{
			return false;
		}
		
		public override sbyte DelaySlots
		{
			get{return 0;}
			set{}
		}
		
		public override string ErrorMessage
		{
			get
			{
				// A non-comment message is reported as the entry's error message. Comments report
				// null.
				if (! _bComment)
					return _stMessage;
				else
					return null;
			}
		}
	}
}
