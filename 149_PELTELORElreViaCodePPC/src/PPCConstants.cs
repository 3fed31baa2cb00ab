/*
 * Builds a function block's constant table and the text-only entries of a listing. Callers add
 * float, double or string constants through ConstantTable.InsertConstantReference and get back a
 * byte offset from the table start. Equal constants share one slot, and an LREAL may be preceded
 * by a 4-byte gap that a later REAL fills. ConstantTableEntry holds each value, its padded Size,
 * its listing line and its binary form. The table's CodeSize, WriteCode and Disassemble walk the
 * entries in insertion order. StringEntry takes no code space and only adds text, or an error
 * message, to the listing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
	#region ConstantTable
	/// <summary>
	/// A constant table of a function block
	/// </summary>
	public class ConstantTable : IRiscCompiledCodeEntry
	{
		/// <summary>
		/// This list is null until the first insertion. An entry's offset is the sum of the Sizes
		/// of the entries before it, so entries must never be reordered or removed once offsets
		/// have been handed out.
		/// </summary>
		private ArrayList m_alConstantTableEntries;

		/// <summary>
		/// 
		/// </summary>
		public uint CodeSize
		{
			get
			{
				// Gap entries count with 4 bytes, so the sum equals the offset just past the last
				// entry.
				uint codesize = 0;
				foreach(ConstantTableEntry cte in m_alConstantTableEntries)
				{
					codesize += (uint)cte.Size;
				}
				return codesize;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bw"></param>
		/// <param name="BackEnd"></param>
		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach(ConstantTableEntry cte in m_alConstantTableEntries)
			{
				// Each entry chooses its byte order from the back end's MotorolaByteOrder option.
				cte.Dump(bw, BackEnd.Options.MotorolaByteOrder, BackEnd);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsInstruction()
		{
			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{
				Debug.Assert(false, "No breakpoint position");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rl"></param>
		/// <param name="nCurrentOffset"></param>
		public void AddRelocations( IRiscRelocationList rl, int nCurrentOffset )
		{}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nCurrentOffset"></param>
		/// <param name="rcc"></param>
		public void AddBreakpointSuccessors( int nCurrentOffset, IRiscCompiledCode rcc )
		{}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nDistance"></param>
		/// <param name="stLabel"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool ResolveLabel (int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uiStartAddress"></param>
		/// <param name="sb"></param>
		/// <param name="BackEnd"></param>
		/// <returns></returns>
		public bool Disassemble (uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			// Addresses advance by each entry's Size. For example, a REAL at 00000100 puts the
			// next entry at 00000104.
			sb.Append(";Begin constant table:\r\n");
			foreach(ConstantTableEntry cte in m_alConstantTableEntries)
			{
				if(!cte.Disassemble(uiStartAddress, sb, BackEnd.Options.MotorolaByteOrder))
				{
					return false;
				}
				uiStartAddress += (uint)cte.Size;
			}
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// This scans the entries linearly while adding up their sizes. An equal entry returns its
		/// offset, so duplicates share storage. A gap met before any equal entry is taken over by a
		/// REAL. Otherwise the entry is appended, after an optional alignment gap, and its offset
		/// is returned.
		/// </summary>
		private int InsertConstantReference(ConstantTableEntry entry, bool bAlign)
		{
			if(m_alConstantTableEntries == null)
			{
				m_alConstantTableEntries = new ArrayList();
			}

			int nCurrentOffset = 0;
			foreach(ConstantTableEntry cte in m_alConstantTableEntries)
			{
				if(cte.IsEqual(entry))
				{
					return nCurrentOffset;
				}

				// A gap is exactly 4 bytes, like a REAL, so filling it in place leaves every later
				// offset unchanged.
				if(cte.m_bGap && entry.m_tc == TypeClass.REAL)
				{
					cte.m_tc = TypeClass.REAL;
					cte.m_union.m_float = entry.m_union.m_float;
					cte.m_bGap = false;
					return nCurrentOffset;
				}
				nCurrentOffset += cte.Size;
			}

			// Only with bAlign does an LREAL get an offset that is a multiple of 8. For example,
			// after one REAL the running offset is 4, so a gap is added, the LREAL lands at 8, and
			// 8 is returned.
			if(bAlign && entry.m_tc == TypeClass.LREAL)
			{
				if(nCurrentOffset % 8 != 0)
				{
					// The gap is built as REAL 0.0f, so Size is 4 and Dump writes a zero word.
					// m_bGap keeps IsEqual from matching it with a real 0.0 constant.
					ConstantTableEntry gap = new ConstantTableEntry(0.0f);
					gap.m_bGap = true;
					m_alConstantTableEntries.Add(gap);
					nCurrentOffset+=4;
				}
			}

			m_alConstantTableEntries.Add(entry);
			return nCurrentOffset;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fConstant"></param>
		/// <returns></returns>
		public int InsertConstantReference(float fConstant)
		{
			return InsertConstantReference(new ConstantTableEntry(fConstant), false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="dConstant"></param>
		/// <param name="bAlign"></param>
		/// <returns></returns>
		public int InsertConstantReference(double dConstant, bool bAlign)
		{
			return InsertConstantReference(new ConstantTableEntry(dConstant), bAlign);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="stConstant"></param>
		/// <param name="tc"></param>
		/// <returns></returns>
		public int InsertConstantReference(string stConstant, TypeClass tc)
		{
			return InsertConstantReference(new ConstantTableEntry(stConstant, tc), false);
		}

		/// <summary>
		/// 
		/// </summary>
		public bool Empty
		{
			get
			{
				// This is true both before the first insertion (list still null) and for an
				// allocated empty list.
				return m_alConstantTableEntries == null || m_alConstantTableEntries.Count < 1;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="stConstant"></param>
		/// <param name="bytes"></param>
		/// <param name="tc"></param>
		/// <returns></returns>
		internal int InsertConstantReference(string stConstant, byte[] bytes, TypeClass tc)
		{
			// The pre-encoded bytes are written verbatim by Dump, while m_string is still used for
			// equality and Size.
			return InsertConstantReference(new ConstantTableEntry(stConstant, bytes, tc), false);
		}
	}

	/// <summary>
	/// A constant table entry
	/// </summary>
	public class ConstantTableEntry
	{
		/// <summary>
		/// Indicates a gap
		/// </summary>
		public bool m_bGap;
		/// <summary>
		/// 
		/// </summary>
		public byte[] _bytes;

		/// <summary>
		/// 
		/// </summary>
		public ConstantTableEntry()
		{
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="f"></param>
		public ConstantTableEntry(float f)
		{
			m_tc = TypeClass.REAL;
			m_union.m_float = f;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="d"></param>
		public ConstantTableEntry(double d)
		{
			m_tc = TypeClass.LREAL;
			m_union.m_double = d;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="st"></param>
		/// <param name="tc"></param>
		public ConstantTableEntry(string st, TypeClass tc)
		{
			m_tc = tc;
			m_string = st;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="st"></param>
		/// <param name="bytes"></param>
		/// <param name="tc"></param>
		public ConstantTableEntry(string st, byte[] bytes, TypeClass tc)
		{
			m_tc = tc;
			m_string = st;
			_bytes = bytes;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="entryPrm"></param>
		/// <returns></returns>
		public bool IsEqual(ConstantTableEntry entryPrm)
		{
			// Gaps never match. REAL and LREAL compare through m_ulong rather than by
			// floating-point equality. Strings compare by text. Any other type class never
			// matches, so it is always appended as a new entry.
			if(m_bGap)
			{
				return false;
			}

			if(m_tc != entryPrm.m_tc)
			{
				return false;
			}

			switch(m_tc)
			{
				case TypeClass.REAL:
				case TypeClass.LREAL:
					return m_union.m_ulong == entryPrm.m_union.m_ulong;
				case TypeClass.STRING:
				case TypeClass.WSTRING:
					return m_string == entryPrm.m_string;
				default:
					return false;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int Size
		{
			get
			{
				// Strings count one terminator character and are rounded up to 4 bytes. "abc"
				// takes 4 bytes and "abcd" takes 8. The WSTRING "ab" takes (2+1)*2=6, rounded up
				// to 8. Unknown type classes take 0 bytes.
				switch(m_tc)
				{
					case TypeClass.REAL:
						return 4;
					case TypeClass.LREAL:
						return 8;
					case TypeClass.STRING:
					{
						int i = m_string.Length+1;
						if(i % 4 != 0)
						{
							i += 4 - i % 4;
						}
						return i;
					}
					case TypeClass.WSTRING:
					{
						int i = (m_string.Length+1)*2;
						if(i % 4 != 0)
						{
							i += 4 - i % 4;
						}
						return i;
					}
				}

				return 0;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uiStartAddress"></param>
		/// <param name="sb"></param>
		/// <param name="bMotorola"></param>
		/// <returns></returns>
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, bool bMotorola)
		{
			// A REAL line shows address, raw bits and value. With bMotorola the bits are swapped
			// for display, matching what Dump writes. Unknown type classes add nothing but still
			// return true.
			switch(m_tc)
			{
				case TypeClass.REAL:
					uint uiValue = m_union.m_uint0;
					if(bMotorola)
					{
						BitHelper.Swap(ref uiValue);
					}
					sb.AppendFormat("{0:X8}    {1:X8}:   {2}\r\n", uiStartAddress, uiValue, m_union.m_float.ToString());
					break;
				case TypeClass.LREAL:
					ulong ulValue = m_union.m_ulong;
					if(bMotorola)
					{
						BitHelper.Swap(ref ulValue);
					}
					sb.AppendFormat("{0:X8}    {1:X16}:   {2}\r\n", uiStartAddress, ulValue, m_union.m_double.ToString());
					break;
				case TypeClass.STRING:
					sb.AppendFormat("{0:X8}    '{1}'\r\n", uiStartAddress, m_string);
					break;
				case TypeClass.WSTRING:
					sb.AppendFormat("{0:X8}    \"{1}\"\r\n", uiStartAddress, m_string);
					break;
			}

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bw"></param>
		/// <param name="bMotorola"></param>
		/// <param name="BackEnd"></param>
		public void Dump(BinaryWriter bw, bool bMotorola, IRiscBackEnd BackEnd)
		{
			switch(m_tc)
			{
				case TypeClass.REAL:
					if(bMotorola)
					{
						bw.Write(BitHelper.Swap(m_union.m_uint0));
					}
					else
					{
						bw.Write(m_union.m_uint0);
					}
					break;
				case TypeClass.LREAL:
					if(bMotorola)
					{
						bw.Write(BitHelper.Swap(m_union.m_ulong));
					}
					else
					{
						bw.Write(m_union.m_ulong);
					}
					break;
				case TypeClass.STRING:
				case TypeClass.WSTRING:
					// Pre-encoded bytes are written as they are, with no added terminator or
					// padding.
					if(this._bytes != null)
					{
						bw.Write(this._bytes);
						break;
					}
					// STRING uses Encoding.Default. WSTRING uses UTF-16 in little-endian order, or
					// big-endian when MotorolaByteOrder is set.
					Encoding enc = null;
					if(m_tc == TypeClass.STRING)
					{
						enc = Encoding.Default;
					}
					else
					{
						enc = Encoding.Unicode;
						if(BackEnd.Options.MotorolaByteOrder)
						{
							enc = Encoding.BigEndianUnicode;
						}
					}

					byte[] enkbytes = enc.GetBytes(m_string);
					bw.Write(enkbytes);
					int nZeroBytes = 0;

					if(this._bytes == null)				//die 0 sind in _bytes enthalten
					{
						nZeroBytes = 1;
						if(m_tc == TypeClass.WSTRING)
						{
							nZeroBytes += 1;
						}
					}

					// The zeros hold the terminator and pad the output to a multiple of 4. For
					// example, ASCII "abcd" is 4 bytes plus 1 terminator, giving 5, so 3 more
					// zeros bring it to 8.
					if((enkbytes.Length + nZeroBytes) % 4 != 0)
					{
						nZeroBytes += 4 - (enkbytes.Length + nZeroBytes)%4;
					}

					for(int i = 0; i < nZeroBytes; i++)
					{
						bw.Write((byte)0);
					}
					break;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public TypeClass m_tc = TypeClass.UNKNOWN;
		/// <summary>
		/// 
		/// </summary>
		public Int64Union m_union = new Int64Union();
		/// <summary>
		/// 
		/// </summary>
		public string m_string = String.Empty;
	}
	#endregion

	#region StringEntry
	/// <summary>
	/// This entry occupies no code space and writes no bytes. It only appends its text to the
	/// listing as given, with no line break added. ErrorMessage returns the text only for the Error
	/// type.
	/// </summary>
	internal class StringEntry : IRiscCompiledCodeEntry
	{
		StringEntryType m_type;
		string m_stText = String.Empty;

		public StringEntry(StringEntryType type, string st)
		{
			m_type = type;
			m_stText = st;
		}
		public uint CodeSize
		{
			get
			{
				return 0;
			}
		}

		public void WriteCode (BinaryWriter bw, IRiscBackEnd BackEnd)
		{
		}

		public bool IsInstruction()
		{
			return false;
		}

		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{
				// A string entry has no code position, so assigning a breakpoint trips the
				// assertion.
				Debug.Assert(false);
			}
		}

		public bool ResolveLabel (int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		public void AddRelocations (IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors (int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public bool Disassemble (uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			sb.Append(m_stText);

			return true;
		}

		public string ErrorMessage
		{
			get
			{
				if(m_type == StringEntryType.Error)
				{
					return m_stText;
				}
				return null;
			}
		}
	}
	#endregion
}
