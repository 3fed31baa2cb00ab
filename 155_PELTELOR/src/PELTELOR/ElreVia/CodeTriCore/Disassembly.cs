/*
 * Turns one encoded 32-bit instruction into assembler text: a mnemonic followed by its operands.
 * The operand-mode string names each operand, and the code pulls that operand's bit field out of
 * m_uiInstruction. Set refills the same object for another instruction. PrintOut walks the operand
 * tokens and sends each one to a formatter. Register names go through PrintReg, whose aliases for
 * some address registers depend on the compiler version reported by the component manager. Branch
 * targets are computed from m_uiAddress, so it must be the address of the instruction.
 */
namespace PELTELOR.ElreVia.CodeTriCore
{
	using System;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Components;
	using System.Text;
	
	internal class Disassembly
	{
		/// <summary>
		/// Compiler version at which the names of address registers 3, 12 and 13 change in
		/// PrintReg.
		/// </summary>
		static System.Version s_v3430 = new System.Version(3,4,3,0);
		/// <summary>
		/// Selects how PrintRegBaseA decorates a base register: "[+A]", "[A+]", "[A/A+1]" or a
		/// plain "[A]".
		/// </summary>
		internal enum RegBaseType : byte
			{ preIncr = 0, postIncr = 1, combIncr = 2, none = 3}
		private uint m_uiInstruction;
		private uint	m_uiAddress;					//address of instruction
		private string m_stMnemonic;
		private string m_stInstructionMode;
		/// <summary>
		/// Fetched once in the constructor; the Set overloads keep it, so reused objects print
		/// aliases for the same compiler version.
		/// </summary>
		private ICompilerVersionManager		m_compman;		//get the actual target from the compiler version manager

		public bool bVersionGreaterEqualV3430
		{
			get
			{
				if(m_compman == null)
					return false;
				else return (System.Version)m_compman.CompilerVersionToUse() >= s_v3430;
			}
		}
		
		public Disassembly(string stMnemonic,
			string stInstructionMode, uint uiInstruction,uint uiAddress)
		{
			m_uiInstruction = uiInstruction;
			m_stMnemonic = stMnemonic;
			m_stInstructionMode = stInstructionMode;
			m_uiAddress = uiAddress;
			m_compman = (ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName)) as ICompilerVersionManager;
		}

		/// <summary>
		/// Resets instruction and address to 0, so any bit field or branch target printed
		/// afterwards is computed from zero.
		/// </summary>
		public void Set(string stMnemonic, string stInstructionMode)
		{
			m_uiInstruction = 0;
			m_uiAddress = 0;
			m_stMnemonic = stMnemonic;
			m_stInstructionMode = stInstructionMode;
		}

		public void Set(string stMnemonic, string stInstructionMode, uint uiInstruction)
		{
			m_uiInstruction = uiInstruction;
			m_uiAddress = 0;
			m_stMnemonic = stMnemonic;
			m_stInstructionMode = stInstructionMode;

		}

		/// <summary>
		/// Set overloads that omit the instruction or the address write 0 to that field.
		/// </summary>
		public void Set(string stMnemonic, 
			string stInstructionMode, uint uiInstruction, uint uiAddress)
		{
			m_uiInstruction = uiInstruction;
			m_uiAddress = uiAddress;
			m_stMnemonic = stMnemonic;
			m_stInstructionMode = stInstructionMode;
		}

		// writes out the mnemonic and the params to sb
		public void PrintOut(StringBuilder sb)
		{
			sb.Append(m_stMnemonic + "\t");

			// An empty mode string prints only the mnemonic and its tab.
			if(m_stInstructionMode.Length > 0)
			{
				// Splits on both space and comma into at most 10 pieces; the tenth keeps the rest
				// of the string. Consecutive separators give empty pieces, which the loop skips.
				string comma = " ,";
				char[] commaChar = comma.ToCharArray();

				string[] stInstructionParameter = null;
				stInstructionParameter = m_stInstructionMode.Split(commaChar, 10);

				foreach(string stParam in stInstructionParameter)
				{
					if(stParam == "")
						continue;
					char[] charArray = stParam.ToCharArray();
					// The first character chooses the operand kind; within most kinds the exact
					// token text picks the bit field.
					switch(charArray[0])
					{
						case 'D':		//Data Registers
						case 'E':		//Data Register for 64 bit pair
						case 'A':		//Address Register
						{
							uint uiRegNum = 0;
							// The second character picks the register field. A register token
							// therefore needs at least two characters.
							switch(charArray[1])
							{
								case 'c':			//register in cccc
									uiRegNum = BitHelper.GetBits(m_uiInstruction,28,4);
									break;
								case 'a':			//aaaa
									uiRegNum = BitHelper.GetBits(m_uiInstruction,8,4);
									break;
								case 'b':			//bbbb
									uiRegNum = BitHelper.GetBits(m_uiInstruction,12,4);
									break;
								case 'd':			//dddd
									uiRegNum = BitHelper.GetBits(m_uiInstruction,24,4);
									break;
								// Fixed registers such as "D15": the two digits after the letter
								// are parsed, giving register 15.
								case '1':
									uiRegNum = (byte)(Convert.ToInt32(stParam.Substring(1,2)));
									break;
								default:
									break;
							}
							// A suffix such as the L of "DaL" follows the register; a fixed register
							// such as "D15" has none.
							bool bSuffix = charArray.Length > 2 && charArray[1] != '1';
							PrintReg(sb,charArray[0],uiRegNum,!bSuffix);
							if(bSuffix)
								sb.AppendFormat("{0}, ",stParam.Substring(2));
							break;
						}
						case 'c':
						{
							if(stParam == ("const16"))
							{
								// Unsigned 16-bit constant from bits 12..27, printed in hex.
								uint uiValue = (BitHelper.GetBits(m_uiInstruction,12,16));
								sb.AppendFormat("0x{0:X}, ",uiValue);
							}
							else if(stParam.StartsWith("const9"))
							{
								if(stParam.StartsWith("const9u"))
								{
									uint uiValue = (BitHelper.GetBits(m_uiInstruction,12,9));
									sb.AppendFormat("{0:D}, ",uiValue);
								}
								else
								{
									// A signed 9-bit constant goes through Sign_ext. For example,
									// field 0x1FF prints -1 and 0x0FF prints 255.
									uint uiValue = (BitHelper.GetBits(m_uiInstruction,12,9));
									int value; 
									value = (int)Sign_ext(uiValue,9);
									sb.AppendFormat("{0:D}, ",value);
								}
							}
							else if(stParam.StartsWith("const4"))
							{
								if(stParam.StartsWith("const4u"))
								{
									uint uiValue = (BitHelper.GetBits(m_uiInstruction,12,4));
									sb.AppendFormat("{0:D}, ",uiValue);
								}
								else
								{
									uint uiValue = BitHelper.GetBits(m_uiInstruction,12,4);
									int nValue;
									nValue = (int)Sign_ext(uiValue,4);
									sb.AppendFormat("{0:D}, ",nValue);
								}
							}
							else if(stParam == "const8u")
							{
								byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,8,8));
								sb.AppendFormat("{0:D}, ",uiValue);
							}
							break;
						}
						case 'p':
						{
							// "p1" reads bits 16..19 and "p2" reads bits 23..26. A bare "p" reads
							// five bits starting at bit 23.
							if(charArray.Length > 1)
							{
								if(charArray[1] == '1')
								{
									byte  uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,16,4));
									sb.AppendFormat("{0:D}, ",uiValue);
								}
								else if(charArray[1] == '2')
								{
									byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,23,4));
									sb.AppendFormat("{0:D}, ",uiValue);
								}
							}
							else
							{
								byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,23,5));
								sb.AppendFormat("{0:D}, ",uiValue);
							}

							break;
						}
						case 'w':
						{
							byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,16,5));
							sb.AppendFormat("{0:D}, ",uiValue);
							break;
						}
						case 'n':
						{
							byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,16,2));
							sb.AppendFormat("{0:D}, ",uiValue);
							break;
						}
						case 'a':
						{
							byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,6,2));
							sb.AppendFormat("{0:D}, ",uiValue);
							break;
						}
						case 's':
						{
							if(stParam == "s")
							{
								byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,12,4));
								sb.AppendFormat("{0:D}, ",uiValue);
							}
							else
							{
								// Any token starting with 's' other than "s" appends the whole
								// mode string, not just the token.
								sb.Append(m_stInstructionMode.ToCharArray());
								sb.Append(", ");
							}
							break;
						}
						case 'd':
						{
							if(stParam == "disp15")
							{
								int nDisp15 = Get_disp15(this.m_uiInstruction);
								// Branch targets are the instruction address plus twice the signed
								// displacement. At address 0x1000 with disp15 = -4, the target
								// prints as 0xFF8.
								sb.AppendFormat("0x{0:X} -> @ 0x{1:X}, ",nDisp15,(m_uiAddress +2*nDisp15));
							}
							else if(stParam == "disp24")
							{
								int nDisp24 = Get_disp24(m_uiInstruction);
								sb.AppendFormat("0x{0:X} -> @ 0x{1:X}, ",nDisp24,(m_uiAddress +2*nDisp24));
							}
							else if(stParam == "disp24abs")
							{
								int nDisp24 = Get_disp24(m_uiInstruction);
								// The absolute form ignores m_uiAddress and rebuilds the address
								// from the 24-bit field alone, using Get_absAddressDisp24.
								uint uiDisp24 = Get_absAddressDisp24((uint)nDisp24);
								sb.AppendFormat("0x{0:X} -> @ 0x{1:X}, ",nDisp24,uiDisp24);
							}
							else if(stParam == "disp4")
							{
								uint uiValue = (BitHelper.GetBits(m_uiInstruction,8,4));
								sb.AppendFormat("0x{0:X} -> @ 0x{1:X}, ",uiValue,m_uiAddress+(2*uiValue));
							}
							else if(stParam == "disp8")
							{
								int  nValue = Get_disp8(m_uiInstruction);
								sb.AppendFormat("0x{0:X} -> @ 0x{1:X}, ",nValue,m_uiAddress+(2*nValue));
							}
							break;
						}
						case 'o':
						{
							if(stParam == "off10")
							{
								uint uiValue = Get_offset10(m_uiInstruction);
								int nV;
								nV = (int) Sign_ext(uiValue,10);
								sb.AppendFormat("{0:D}, ",nV);
							}
							else if(stParam == "off16")
							{
								uint uiValue = Get_offset16(m_uiInstruction);
								int nV;
								nV = (int) Sign_ext(uiValue,16);
								sb.AppendFormat("{0:D}, ",nV);
							}
							else if(stParam == "off18")
							{
								uint uiValue = Get_offset18(m_uiInstruction);
								// The 18-bit offset is turned into a full address by Abs_addr
								// before printing.
								sb.AppendFormat("abs 0x{0:X}, ", Abs_addr(uiValue));
							}
							else if(stParam == "off4_a")
							{
								byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,8,4));
								sb.AppendFormat("{0:D}), ",uiValue);
							}
							else if(stParam == "off4_b")
							{
								byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,12,4));
								sb.AppendFormat("{0:D}), ",uiValue);
							}

							break;
						}
						case 'b':
						{
							if(stParam == "brn_n")
							{
								uint uiValue = Get_brn_n(m_uiInstruction);
								sb.AppendFormat("{0:D}, ",uiValue);
							}
							else if(stParam == "bpos3")
							{
								byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,8,3));
								sb.AppendFormat("{0:D}, ",uiValue);
							}
							
							// "bit" is tested independently of the chain above; the tokens cannot
							// match both.
							if(stParam == "bit")
							{
								byte uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,11,1));
								sb.AppendFormat("{0:D}, ",uiValue);
							}

							break;
						}
						case '[':
						{
							// Every bracketed form reads the b register from bits 12..15, except
							// "[Aa...", which uses bits 8..11.
							byte uiValue = 0;
							if(stParam == "[Ab]")
							{
								uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,12,4));
								PrintRegBaseA(sb,uiValue,RegBaseType.none);
							}
							if(stParam.StartsWith("[Ab+"))
							{
								uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,12,4));
								PrintRegBaseA(sb,uiValue,RegBaseType.postIncr);
							}

							else if(stParam.StartsWith("[+Ab"))
							{
								uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,12,4));
								PrintRegBaseA(sb,uiValue,RegBaseType.preIncr);
							}
							else if(stParam.StartsWith("[Ab/Ab+"))
							{
								uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,12,4));
								// charArray[7] is the character that follows "[Ab/Ab+". For
								// example, "[Ab/Ab+c]" with register 4 prints "[A4/A5+c]".
								PrintRegCombA(sb, uiValue, charArray[7]);
							}
							else if(stParam.StartsWith("[Aa"))
							{
								uiValue = (byte)(BitHelper.GetBits(m_uiInstruction,8,4));
								PrintRegBaseA(sb,uiValue,RegBaseType.combIncr);
							}
							break;
						}
						default:
						{
							// Unrecognised operand kinds echo the whole mode string.
							sb.Append(m_stInstructionMode.ToCharArray());
							sb.Append(", ");
							break;
						}
					}
				}
				//remove last comma
				if(sb.Length > 1 && sb[sb.Length-2] == ',')
					sb.Remove(sb.Length-2,1);
			}
		}

		/// <summary>
		/// Formats one register as its type letter and number, except that address registers may
		/// print an alias. When comma is true, ", " is appended.
		/// </summary>
		private void PrintReg(StringBuilder sb, char cRegType, uint uiRegNum, bool comma)
		{
			if(cRegType == 'A')
			{
				switch(uiRegNum)
				{
					case 3:	//This register depends on targetsettings, but not disassembling needed.
						if(bVersionGreaterEqualV3430)
							sb.Append("GP");
						else
							sb.AppendFormat("A{0:D}",uiRegNum);
						break;
					case 4:
						sb.Append("PP");
						break;
					case 7:
						sb.Append("IP");
						break;
					case 10:
						sb.Append("SP");
						break;
					case 11:
						sb.Append("RA");
						break;
					case 12:
						if(bVersionGreaterEqualV3430)
							sb.AppendFormat("A{0:D}",uiRegNum);
						else
							sb.Append("GP");
						break;
					case 13:
						if(bVersionGreaterEqualV3430)
							sb.AppendFormat("A{0:D}",uiRegNum);
						else
							sb.Append("GPfl");
						break;
					case 14:
						sb.Append("FP");
						break;
					default:
						sb.AppendFormat("A{0:D}",uiRegNum);
						break;
				}
			}
			else
				sb.AppendFormat("{0}{1:D}",cRegType,uiRegNum);

			if(comma)
				sb.AppendFormat(", ");

		}

		/// <summary>
		/// For example, register 10 with preIncr gives "[+SP]", and register 2 with combIncr gives
		/// "[A2/A3]".
		/// </summary>
		private void PrintRegBaseA(StringBuilder sb, uint uiRegNum, RegBaseType rbt)
		{
			sb.Append("[");
			if(rbt == RegBaseType.preIncr)
				sb.Append("+");
			PrintReg(sb,'A',uiRegNum,false);
			if(rbt == RegBaseType.postIncr)
				sb.Append("+");
			else if(rbt == RegBaseType.combIncr)
			{
				sb.Append("/");
				// The combined form prints the register pair n and n+1.
				PrintReg(sb,'A',uiRegNum+1,false);
			}
			sb.Append("]");
		}

		private void PrintRegCombA(StringBuilder sb, uint uiRegNum, char cSpec)
		{
			sb.Append("[");
			PrintReg(sb,'A',uiRegNum,false);
			sb.Append("/");
			PrintReg(sb,'A',uiRegNum+1,false);
			sb.AppendFormat("+{0}]",cSpec);
		}
		/// <summary>
		/// Assembles a 10-bit offset: bits 16..21 become bits 0..5, and bits 28..31 become bits
		/// 6..9. The caller sign-extends the result.
		/// </summary>
		private uint Get_offset10 (uint uiInstruction)
		{
			uint uiRet = 0;
			uint uiA = BitHelper.GetBits(uiInstruction,16,6);
			uint uiB = BitHelper.GetBits(uiInstruction,28,4);
			BitHelper.SetBits(ref uiRet, 0, 6, uiA);
			BitHelper.SetBits(ref uiRet, 6, 4, uiB);
			return uiRet;
		}

		/// <summary>
		/// Assembles an 18-bit offset from four scattered fields, the same way Get_offset10 does.
		/// Bits 12..15 of the instruction become bits 14..17, which Abs_addr then moves to the top
		/// of the address.
		/// </summary>
		private uint Get_offset18 (uint uiInstruction)
		{
			uint uiRet = 0;
			uint uiA = BitHelper.GetBits(uiInstruction,12,4);
			uint uiB = BitHelper.GetBits(uiInstruction,16,6);
			uint uiC = BitHelper.GetBits(uiInstruction,22,4);
			uint uiD = BitHelper.GetBits(uiInstruction,28,4);

			BitHelper.SetBits(ref uiRet, 14, 4, uiA);
			BitHelper.SetBits(ref uiRet, 0, 6, uiB);
			BitHelper.SetBits(ref uiRet, 10, 4, uiC);
			BitHelper.SetBits(ref uiRet, 6, 4, uiD);
			return uiRet;
		}

		/// <summary>
		/// Assembles a 16-bit offset: bits 16..21 go to 0..5, 28..31 go to 6..9, and 22..27 go to
		/// 10..15.
		/// </summary>
		private uint Get_offset16 (uint uiInstruction)
		{
			uint uiRet = 0;
			uint uiA = BitHelper.GetBits(uiInstruction,22,6);
			uint uiB = BitHelper.GetBits(uiInstruction,28,4);
			uint uiC = BitHelper.GetBits(uiInstruction,16,6);

			BitHelper.SetBits(ref uiRet, 0, 6, uiC);
			BitHelper.SetBits(ref uiRet, 10, 6, uiA);
			BitHelper.SetBits(ref uiRet, 6, 4, uiB);

			return uiRet;
		}

		/// <summary>
		/// Copies the bit at position nBitNrStart-1 into every higher bit. For example,
		/// Sign_ext(0x8, 4) sets bits 4..31, giving -8, while 0x7 stays 7.
		/// </summary>
		private int Sign_ext(uint uiValue, int nBitNrStart)
		{
			int nRet = (int)uiValue;
			if(BitHelper.GetBit(uiValue, nBitNrStart-1) == 1)
				BitHelper.SetBits(ref uiValue, nBitNrStart, 32 - nBitNrStart, 0xFFFFFFFF);
			
			nRet = (int)uiValue;
			return nRet;
		}

		/// <summary>
		/// Keeps bits 0..13 and clears bits 14..27. Bits 14..17 then become the top nibble 28..31.
		/// For example, 0x3C005 becomes 0xF0000005.
		/// </summary>
		private uint Abs_addr(uint uiValue)
		{
			uint uiRet = uiValue;
			BitHelper.SetBits(ref uiRet, 14, 14, 0);
			BitHelper.SetBits(ref uiRet, 28, 4, BitHelper.GetBits(uiValue,14,4));
			return uiRet;
		}

		/// <summary>
		/// Takes bits 8..15 as a signed byte; bit 15 is the sign bit that fills bits 8..31.
		/// </summary>
		private int Get_disp8(uint uiInstruction)
		{
			uint uiRet = BitHelper.GetBits(uiInstruction,8,8);
			if(BitHelper.GetBit(uiInstruction, 15) == 1)
				BitHelper.SetBits(ref uiRet, 8, 24, 0xFFFFFFFF);

			return (int)uiRet;
		}

		/// <summary>
		/// Takes bits 16..30 as a signed 15-bit value, with bit 30 as the sign bit.
		/// </summary>
		private int Get_disp15(uint uiInstruction)
		{
			uint uiRet = BitHelper.GetBits(uiInstruction,16,15);
			if(BitHelper.GetBit(uiInstruction, 30) == 1)
				BitHelper.SetBits(ref uiRet, 15, 17, 0xFFFFFFFF);

			return (int)uiRet;
		}

		/// <summary>
		/// Bits 16..31 form the low 16 bits and bits 8..15 the high 8 bits. Bit 15, the top of the
		/// 24-bit value, supplies the sign.
		/// </summary>
		private int Get_disp24(uint uiInstruction)
		{
			uint uiRet = 0;
			uint uiA = BitHelper.GetBits(uiInstruction,16,16);
			uint uiB = BitHelper.GetBits(uiInstruction, 8, 8);
			BitHelper.SetBits(ref uiRet,  0, 16, uiA);
			BitHelper.SetBits(ref uiRet, 16,  8, uiB);

			if(BitHelper.GetBit(uiInstruction, 15) == 1)
				BitHelper.SetBits(ref uiRet, 24, 8, 0xFFFFFFFF);

			return (int)uiRet;
		}

		/// <summary>
		/// The top nibble of the 24-bit value (bits 20..23) becomes address bits 28..31. The low 20
		/// bits are shifted left by one, so bit 0 stays clear. For example, 0x100010 becomes
		/// 0x10000020.
		/// </summary>
		private uint Get_absAddressDisp24(uint uiDisp24)
		{
			uint uiDisp24A = BitHelper.GetBits(uiDisp24, 20, 4);
			uint uiDisp24B = BitHelper.GetBits(uiDisp24,  0, 20);
			uint uiRet = 0;
			BitHelper.SetBits(ref uiRet, 28, 4, uiDisp24A);
			BitHelper.SetBits(ref uiRet, 1, 20, uiDisp24B);
			return uiRet;
		}

		/// <summary>
		/// Five-bit number: bits 12..15 form bits 0..3, and bit 7 becomes bit 4. The result lies in
		/// 0..31.
		/// </summary>
		private uint Get_brn_n(uint uiInstruction)
		{
			uint uiBrn_a = BitHelper.GetBits(uiInstruction,12,4);
			uint uiBrn_b = BitHelper.GetBits(uiInstruction,7,1);
			uint uiRet = 0;
			BitHelper.SetBits(ref uiRet, 0, 4, uiBrn_a);
			BitHelper.SetBits(ref uiRet, 4, 4, uiBrn_b);
			return uiRet;
		}
	}
}
