using System;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// Data entry holding a string's bytes in the code stream. It never counts as an instruction,
	/// and label, relocation and breakpoint hooks do nothing.
	/// </summary>
	public class StringConstantEntry : CompiledCodeEntry
	{
		private byte[] _byConstant;
		private string _st;
		
		/// <summary>
		/// Constructor for StringConstantEntry.
		/// </summary>
		public StringConstantEntry(string st, Encoding encoding)
		{
			_st = st;
			
			// determine the number of bytes
			byte[] byTemp = encoding.GetBytes(st);
			// Terminator bytes are added before padding to even. For example, "ab" with
			// Encoding.Default is 2+1=3, padded to 4. With any other encoding a two-byte string
			// becomes 2+2=4.
			int nSize = byTemp.Length;
			
			// it must have at least one terminating '\0'
			if (encoding == Encoding.Default)
            	nSize += 1;
			else
				nSize += 2;
			
			// we must have an even number of bytes
			if (nSize%2 != 0)
				nSize += 2-(nSize%2);
			
			// The new array is zero-filled, so copying only the encoded bytes leaves the
			// terminator and padding as zeros.
			_byConstant = new byte[nSize];
			byTemp.CopyTo(_byConstant, 0);
		}

		/// <summary>
		/// Bytes are stored as given, with no terminator or padding added. CodeSize is their exact
		/// length.
		/// </summary>
		public StringConstantEntry(string st, byte[] bytes)
		{
			_st = st;
			_byConstant = bytes;
		}
		
		public override uint CodeSize
		{
			get {return (uint)_byConstant.Length;}
		}

		public override void WriteCode(BinaryWriter bw)
		{
			bw.Write(_byConstant);
		}
		
		public override bool Disassemble(uint uiInstructionAddress, StringBuilder sb, CodeTI codeGen)
		{
			sb.AppendLine(";Begin constant:");
			sb.AppendLine(";"+_st);
			string strLine;
			uint uiAddress = uiInstructionAddress;
			string strConstant = string.Empty;
			int nLen = 0;
			// Listing prints four bytes per line and advances the address by 4 each line. A final
			// partial line is printed after the loop.
			for (int i=0; i<_byConstant.Length; i++)
			{
				strConstant += string.Format("{0:X2}", _byConstant[i]);
				nLen++;
				if (nLen == 4)
				{
					strLine = string.Format("{0:X8}\t{1}\r\n", uiAddress, strConstant);
					sb.Append(strLine);
					strConstant = string.Empty;
					uiAddress += 4;
					nLen = 0;
				}
			}
			if (strConstant.Length > 0)
			{
				strLine = string.Format("{0:X8}\t{1}\r\n", uiAddress, strConstant);
				sb.Append(strLine);
			}
			
			sb.Append(";End constant");
			
			return true;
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
			get {return 0;}
			set {}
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
			// do nothing for strings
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
		
		public override string ErrorMessage
		{
			get {return null;}
		}
		
		public void SetRelocation(int iArea)
		{
		}
	}
}
