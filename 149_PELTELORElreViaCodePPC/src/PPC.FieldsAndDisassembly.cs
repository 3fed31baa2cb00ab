/*
 * Turns a buffer of 32-bit code words back into a text listing and offers a few back-end helpers.
 * DisassembleCodeBuffer reads the stream from its start one word at a time and passes each word
 * through BitHelper.Swap. If a breakpoint sits at that offset, it first prints the source
 * expression found for it. It then wraps the word in an InstructionEntry to format the line.
 * CodeExtendRegister picks sign or zero extension from the type's signedness.
 */
using System;
using System.IO;
using System.Text;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodePPC
{
	#region PPC
	/// <summary>
	/// PPC code generator
	/// </summary>
	public partial class PPC : IRiscBackEnd6, IRiscBackEndDisassembler, IRiscBackEndExceptionInfo
	{
		#region Variables

		private PPCOptions m_Options = new PPCOptions();		// Initialized because default handling is buggy and's not working for localhost projects (customer project in target system dir)
		private GlobalDataInfo m_globaldatainfo = new GlobalDataInfo();

		private static readonly int NUM_OF_GPREGISTERS = 32;
		private static readonly int NUM_OF_FPUREGISTERS = 32;

		private static readonly int PPC_VGP_STARTADDRESS	= 0x00008000;
		private static readonly int PPC_PRM_SAVEAREA		= 8;

		private static readonly byte PPC_COND_LT	= 0;
		private static readonly byte PPC_COND_GT	= 1;
		private static readonly byte PPC_COND_EQ	= 2;

		/// <summary>
		/// These are the PowerPC BO encodings: 4 branches when the tested condition bit is clear,
		/// and 12 branches when it is set.
		/// </summary>
		private static readonly byte PPC_BRANCH_IF_FALSE = 4;
		private static readonly byte PPC_BRANCH_IF_TRUE  = 12;

		private int m_nStackPtrCurrent = -1;
		#endregion

		#region Version (only for API TEST COMPLIANCE - usefull hints for future developing)

		private static System.Version s_v3212 = new System.Version(3,2,1,2);
		private static System.Version s_v33100 = new System.Version(3,3,1,0);
		private static System.Version s_v34000 = new System.Version(3,4,0,0);
		private static System.Version s_v34120 = new System.Version(3,4,1,20);
		private static System.Version s_v34300 = new System.Version(3,4,3,0);
		private static System.Version s_v34310 = new System.Version(3,4,3,10);
		private static System.Version s_v34570 = new System.Version(3,4,5,70);
		
		private static  System.Version s_v35000 = new System.Version(3, 5, 0, 0);
		private static  System.Version s_v35400 = new System.Version(3, 5, 4, 0);
		#endregion

		#region IRiscBackEnd3 Members

		public void DisassembleCodeBuffer(Stream stream, IBreakpointList bpTable, ICompiledPOU cpou, TextWriter tw)
		{
			// Rewinding makes uiAddress an offset from the first byte. The same offset is used as
			// the breakpoint code position.
			stream.Position = 0;
			uint uiInstruction;
			BinaryReader br = new BinaryReader(stream);
			uint uiAddress = 0;
			IBreakpoint bp;
			ISourcePosition pos;
			IExprement exp;

			try
			{
				// ctxt is passed by ref on every lookup, so whatever the language model assigns to
				// it carries over to the next breakpoint.
				IPreCompileContext ctxt = null;

				// The loop ends only when ReadUInt32 throws EndOfStreamException, which is caught
				// below. A trailing 1 to 3 bytes also throw and produce no line.
				while(true)
				{
					uiInstruction = br.ReadUInt32();
					uiInstruction = BitHelper.Swap(uiInstruction);

					bp = bpTable.GetByCodePosition((int)uiAddress);

					// The expression line comes before the instruction line. Nothing is printed
					// when cpou is null or no expression is found.
					if(cpou != null && bp != null)
					{
						pos = cpou.GetSourcePositionOfBreakpoint(bp);
						exp = SystemInstances.LanguageModelMgr.FindExpressionAtSourcePosition(pos,
							WhatToFind.FindExpression, ref ctxt);

						if(exp != null)
						{
							tw.WriteLine(exp.ToString());
						}
					}

					InstructionEntry ie = new InstructionEntry(uiInstruction);

					StringBuilder sb = new StringBuilder();

					// With a breakpoint set, InstructionEntry.Disassemble prints "BP" after the
					// address instead of two spaces.
					ie.Breakpoint = bp;
					if(ie.Disassemble(uiAddress, sb, this))
					{
						//Workaround for pseudo instructions that write
						//a line break itself.
						if(sb.ToString().EndsWith("\r\n"))
						{
							tw.Write("{0}", sb.ToString());
						}
						else
						{
							tw.WriteLine("{0}", sb.ToString());
						}
					}
					else
					{
						// The partly formatted text is still printed, followed by a marker line.
						tw.WriteLine("{0}", sb.ToString());
						tw.WriteLine("{0}", "INVALID INSTRUCTION!");
					}

					// Every word advances the address by 4, so the third word is listed at
					// 00000008.
					uiAddress += 4;
				}
			}
			catch(EndOfStreamException)
			{
			}
		}
		#endregion

		//-------------------IRiscBackEnd4---------------------------
		public IRegister GenerateExternalFunctionCall (ICallExpression call, ISignature signToCall, IExpression expCallTarget)
		{
			Assert(false, "Not implemented");
			return null;
		}
		public void CodeExtendRegister(TypeClass tc,  IRegister Reg)
		{
			if(Adapter.IsSigned( tc ))
				CodeSignExtend(Reg, tc);
			else
				CodeZeroExtend(Reg, tc);
		}
		//-----------------------------------------------------------

	}
	#endregion
}
