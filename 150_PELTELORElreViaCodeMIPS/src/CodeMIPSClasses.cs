/*
 * Declares a MIPS compiled-code entry contract and enums for string-entry kinds, target operating
 * system, and combinable instruction-set flags.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeMIPS
{
	public interface IMIPSCompiledCodeEntry : IRiscCompiledCodeEntry
	{
		bool IsBranch();
		
		bool NeedsNop {set;}
	}
	
	internal enum StringEntryType : byte
	{
		Unknown = 0,
		Comment,
		Error
	}
 
	public enum RTSOperatingSystem
	{
		None,
		Linux
	}

	/// <summary>
	/// Each member is a distinct bit, so several instruction sets combine with bitwise OR.
	/// </summary>
	[FlagsAttribute]
	public enum ISA : uint
	{
		MISA_FP = 0x0001,
		MISA_I = 0x0002,
		MISA_II = 0x0004,
		MISA_32 = 0x0008,
		MISA_III = 0x0010,
		MISA_IV = 0x0020,
		MISA_V = 0x0040,
		MISA_64 = 0x0080
	}
}
