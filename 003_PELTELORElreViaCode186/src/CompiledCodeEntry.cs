/*
 * Defines the contract each code entry meets: a type, a byte length, an optional message,
 * relocations, a breakpoint slot, byte output and a disassembly, so CompiledCode can treat all
 * entries alike.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Code186
{
	public abstract class CompiledCodeEntry
	{
		abstract public CodeEntryType Type{get;}
		abstract public int Length{get;}
		abstract public string Message{get;}
		abstract public void AddRelocation(int iArea, int nOffsetInInstruction);
		abstract public RelocationList RelocList{get;}
		abstract public IBreakpoint BP{get;set;}
		abstract public void WriteCode(BinaryWriter bw);
        abstract public bool Disassemble(int nOffset, Code186Disassembler Disassembler, TextWriter tw);
	}
}
