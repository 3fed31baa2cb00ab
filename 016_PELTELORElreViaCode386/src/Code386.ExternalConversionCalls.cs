/*
 * Decides, for one type conversion, whether the generated x86 code must call a runtime helper
 * routine, and if so which one, by nested switches on the source and target type classes. String
 * and wide-string sources are handled first, then string and wide-string targets, then real
 * sources, and last integer-like sources converting to real or to TimeOfDay. Besides that, the
 * class keeps a stack of Attributes records, which the AdapterGenerate wrappers push and pop
 * around Adapter.Generate to read back the XMM register that holds a result. It also delegates
 * disassembly of a compiled code stream and declares static version constants.
 */
using System;
using System.Collections;
using System.IO;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Code386
{
	#region Register mangement
	public partial class Code386 : ICodegenerator4
	{
        /// <summary>
        /// Starts as true. In the code here it is read only in the LReal/Real conversion branches,
        /// where a helper call is chosen only when both this flag and SSE2 are off.
        /// </summary>
        private bool       m_bFPU = true;
        private int        m_nBPLength = 5;
        /// <summary>
        /// Holds Attributes records whose nesting follows the Push/Pop pairs in the AdapterGenerate
        /// wrappers.
        /// </summary>
        private Stack      m_AttributStack = new Stack();

        #region class Attributes
        /// <summary>
        /// Per-generation record of whether the expression stands as a statement and which XMM
        /// register holds its result. Each constructor sets at most one field, so the other keeps
        /// its default of false or null.
        /// </summary>
        private class Attributes
		{
			private bool		m_bIsStatement;
            private XMMRegister m_XMMRegister;
			public Attributes() { }
			public Attributes(bool bIsStatement) { m_bIsStatement = bIsStatement; }
			public Attributes(XMMRegister reg) { m_XMMRegister = reg; }

			public bool IsStatement{	get{return m_bIsStatement;}
										set{m_bIsStatement = value;}
			}
			public XMMRegister XMMRegister{	get{return m_XMMRegister;}
											set{m_XMMRegister = value;}
			}
		}
        #endregion
		#endregion

		#region ICodeGenerator
		/// <summary>
		/// Returns false when inline code suffices. On true, stFunctionName names the helper and
		/// tcWithType is either None, when the helper needs no type argument, or the type to pass
		/// along with it.
		/// </summary>
		public bool NeedsExternalFunctionCall(IConversionExpression conv, ref string stFunctionName, 
            ref TypeClass tcWithType)
		{
			TypeClass from = conv.From;
			TypeClass to = conv.To;

            // This early return leaves the ref arguments exactly as the caller passed them.
            // Example: Real to LReal, when both are FPU reals, exits here.
            if (from == to || m_cpu.IsRealWithFPU(from) && m_cpu.IsRealWithFPU(to))
                return false;   // No conversion needed

            // Reset here so that every later false return yields an empty name and None.
            stFunctionName = String.Empty;
            tcWithType = TypeClass.None;

			switch(from)
			{
				case TypeClass.String:
					switch(to)
					{
						// The real targets have dedicated helpers and need no type argument.
						case TypeClass.Real: stFunctionName = CGConstants.string_to_real32;  return true;
						case TypeClass.LReal: stFunctionName = CGConstants.string_to_real64;  return true;
						case TypeClass.WString: stFunctionName = CGConstants.string_to_wstring; return true;
						// The 64-bit targets share the any64 helper and pass their type, so String
						// to LInt gives string_to_any64 with tcWithType LInt.
						case TypeClass.LWord: 
						case TypeClass.LInt: 
						case TypeClass.ULInt: 
						case TypeClass.LTime: tcWithType = to;stFunctionName = CGConstants.string_to_any64; return true;
						// Catches every other target, e.g. String to DInt gives string_to_any32
						// with tcWithType DInt.
						default: tcWithType = to; stFunctionName = CGConstants.string_to_any32; return true;
					}
				case TypeClass.WString:
					switch(to)
					{
						case TypeClass.Real: stFunctionName = CGConstants.wstring_to_real32;  return true;
						case TypeClass.LReal: stFunctionName = CGConstants.wstring_to_real64;  return true;
						case TypeClass.String: stFunctionName = CGConstants.wstring_to_string; return true;
						case TypeClass.LWord: 
						case TypeClass.LInt: 
						case TypeClass.ULInt: 
						case TypeClass.LTime: tcWithType = to; stFunctionName = CGConstants.wstring_to_any64; return true;
						default: tcWithType = to; stFunctionName = CGConstants.wstring_to_any32; return true;
					}
				// The source is not a string type here, so string targets are checked next.
				default:
					switch(to)
					{
						case TypeClass.String:
							switch(from)
							{
								case TypeClass.Real: 
		                            // Without the V3200 flag, a Real source takes the LReal path,
		                            // which still sets tcWithType to Real (from) but names
		                            // real64_to_string.
		                            if (bVersionGreaterEqualV3200)
		                            {
		                                tcWithType = from;
		                                // Picks the new_ helper when either the V35000 or the
		                                // V34570 flag is set.
		                                if (bVersionGreaterEqualV35000 || (bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000))
		                                    stFunctionName = CGConstants.new_real32_to_string;
		                                else
		                                    stFunctionName = CGConstants.real32_to_string;
		                                return true; 
		                            }
		                            else
		                                goto case TypeClass.LReal;

								case TypeClass.LReal: 
		                            tcWithType = from;
		                            stFunctionName = CGConstants.real64_to_string;
		                            return true;
								case TypeClass.LWord: 
								case TypeClass.LInt: 
								case TypeClass.ULInt: 
								case TypeClass.LTime: tcWithType = from;stFunctionName = CGConstants.any64_to_string; return true;
								default: tcWithType = from; stFunctionName = CGConstants.any32_to_string; return true;
							}
						case TypeClass.WString:
							switch(from)
							{
								case TypeClass.Real: 
		                            if (bVersionGreaterEqualV3200)
		                            {
		                                tcWithType = from;
		                                if (bVersionGreaterEqualV35000 || (bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000))
		                                    stFunctionName = CGConstants.new_real32_to_wstring;
		                                else
		                                    stFunctionName = CGConstants.real32_to_wstring;
		                                return true; 
		                            }
		                            else
		                                goto case TypeClass.LReal;

								case TypeClass.LReal: 
		                            tcWithType = from; 
		                            stFunctionName = CGConstants.real64_to_wstring;
		                            return true;
								case TypeClass.LWord: 
								case TypeClass.LInt: 
								case TypeClass.ULInt: 
								case TypeClass.LTime: tcWithType = from; stFunctionName = CGConstants.any64_to_wstring; return true;
								default: tcWithType = from; stFunctionName = CGConstants.any32_to_wstring; return true;
							}
						// The target is not a string type either, so real sources are handled
						// next.
						default:
							switch(from)
							{
								case TypeClass.LReal:
									switch(to)
									{
										// LReal to Real needs a helper only when neither the FPU
										// nor SSE2 is in use; otherwise the conversion stays
										// inline and false is returned.
										case TypeClass.Real: if(!m_bFPU && !bSSE2)
				                            {
				                                stFunctionName = CGConstants.real64_to_real32; 
				                                return true;
				                            }
				                            else
				                                return false;

										case TypeClass.LWord: 
										case TypeClass.LInt: 
										case TypeClass.ULInt: 
				                        // LTime is reported to the helper as LWord, and the other
				                        // 64-bit targets as themselves. Example: LReal to LTime
				                        // gives real64_to_any64 with tcWithType LWord.
				                        case TypeClass.LTime: if (to == TypeClass.LTime)
																tcWithType = TypeClass.LWord; 
															  else
																tcWithType = to;
															  stFunctionName = CGConstants.real64_to_any64;
															  return true;
										// Any other target, such as LReal to DInt, uses
										// real64_to_any32 with the target as tcWithType.
										default: tcWithType = to;
				                            stFunctionName = CGConstants.real64_to_any32;
				                            return true;
									}
								case TypeClass.Real:
									switch(to)
									{
										// Mirror of the LReal to Real case: a helper only when
										// neither the FPU nor SSE2 is in use.
										case TypeClass.LReal: if(!m_bFPU && !bSSE2)
				                            {
				                                stFunctionName = CGConstants.real32_to_real64; 
				                                return true;
				                            }
				                            else
				                                return false;

										case TypeClass.LWord: 
										case TypeClass.LInt: 
										case TypeClass.ULInt: 
				                        case TypeClass.LTime: if (to == TypeClass.LTime)
																tcWithType = TypeClass.LWord; 
															  else
																tcWithType = to;
															  stFunctionName = CGConstants.real32_to_any64;
															  return true;
										default: tcWithType = to;
				                            stFunctionName = CGConstants.real32_to_any32;
				                            return true;
									}
								// The source is neither a string nor a real, so helpers exist only
								// for real and TimeOfDay targets.
								default:
									switch(to)
									{
										case TypeClass.LReal:
											switch(from)
											{
												case TypeClass.LWord: 
												case TypeClass.LInt: 
												case TypeClass.ULInt: 
						                        case TypeClass.LTime: if (from == TypeClass.LTime)
																		tcWithType = TypeClass.LWord; 
																	  else
																		tcWithType = from;
																	  stFunctionName = CGConstants.any64_to_real64;
																	  return true;
												// With SSE2, signed 32-bit-class sources convert
												// inline, and only unsigned ones call
												// any32_to_real64. Without SSE2, the helper is used
												// only while the V34400 flag is false.
												default: if(m_bSSE2)
													{
						                                if (Adapter.IsSigned(from))
						                                    return false;
														tcWithType = from;
														stFunctionName = CGConstants.any32_to_real64;
														return true;
													}
													else
													{
						                                if (!bVersionGreaterEqualV34400)
						                                {
															tcWithType = from;
															stFunctionName = CGConstants.any32_to_real64;
						                                    return true;
														}
														else
						                                    return false;
													}
											}
										case TypeClass.Real:
											switch(from)
											{
												case TypeClass.LWord: 
												case TypeClass.LInt: 
												case TypeClass.ULInt: 
						                        case TypeClass.LTime: if (from == TypeClass.LTime)
																		tcWithType = TypeClass.LWord; 
																	  else
																		tcWithType = from;
																	  stFunctionName = CGConstants.any64_to_real32;
																	  return true;
												// Same rule as for LReal: with SSE2 only unsigned
												// sources call the helper, and without SSE2 only
												// while the V34400 flag is false.
												default: if(m_bSSE2)
						                            {
						                                if (Adapter.IsSigned(from))
						                                    return false;
						                                tcWithType = from;
						                                stFunctionName = CGConstants.any32_to_real32;
						                                return true;
						                            }
						                            else
						                            {
						                                if (!bVersionGreaterEqualV34400)
						                                {
						                                    tcWithType = from;
						                                    stFunctionName = CGConstants.any32_to_real32;
						                                    return true;
						                                }
						                                else
						                                    return false;
						                            }
											}
										// Only 64-bit sources need int64_to_any32 to reach
										// TimeOfDay, with tcWithType TimeOfDay. Every other source
										// converts to TimeOfDay without a helper.
										case TypeClass.TimeOfDay:
											switch(from)
											{
												case TypeClass.LWord:
												case TypeClass.LInt:
												case TypeClass.ULInt:
												case TypeClass.LTime: tcWithType = to; stFunctionName = CGConstants.int64_to_any32; return true;
												default: return false;
											}
										// Any remaining target needs no helper.
										default: return false;
									}
							}
					}
			}
		}

		#region Special Properties
		/// <summary>
		/// A new empty array is returned on each read, so no helper is forced into the link.
		/// </summary>
		public string[] FunctionsToLinkAlways
		{
            get {return new string[0];}
		}

		/// <summary>
		/// Does nothing on either the first or a later call.
		/// </summary>
		public void Initialize(bool firstCall)
		{}

        public bool SupportSetNextStatement { get { return true;} }

        public int RegisterSize { get { return 4; } }
        #endregion

		#region Disassembler
		/// <summary>
		/// Takes the code stream from the compiled code and returns whatever the buffer
		/// disassembler reports. The breakpoint list, the POU and the writer are passed through
		/// unchanged.
		/// </summary>
		public bool DisassembleCode(ICompiledCode2 code, IBreakpointList2 bplist, ICompiledPOU5 cpou, TextWriter textwriter)
		{
			Stream stream = code.GetCode();
            return Codex86_32Disassembler.DisassembleCodeBuffer(stream, bplist, cpou, textwriter);
		}
		#endregion
		#endregion

		#region SSE functions
        /// <summary>
        /// With SSE2, generation runs inside its own Attributes record so that the result register
        /// can be read before the pop discards the record. Without SSE2 the result is null. The
        /// caller passes the result to FreeLeftOverRegister.
        /// </summary>
        private XMMRegister AdapterGenerate(IExprement expr)
        {
            XMMRegister reg = null;
            if (m_bSSE2)
            {
                PushAttributes();
                Adapter.Generate(expr);
                reg = TopOfStack.XMMRegister;
                PopAttributes();
            }
            else
                Adapter.Generate(expr);
            return reg;
        }

        /// <summary>
        /// Unlike the one-argument form, this pushes a record even without SSE2. The returned
        /// register is whatever the generator left in the record, which may be null.
        /// </summary>
        private XMMRegister AdapterGenerate(IExprement expr, bool bIsStatement)
        {
            XMMRegister reg = null;
            PushAttributes(bIsStatement);
            Adapter.Generate(expr);
            reg = TopOfStack.XMMRegister;
            PopAttributes();
            return reg;
        }

        /// <summary>
        /// A null register is ignored, so results from the non-SSE2 path can be passed
        /// unconditionally. A non-null register is expected only when SSE2 is on, which the
        /// assertion checks.
        /// </summary>
        private void FreeLeftOverRegister(XMMRegister reg)
        {
            if (reg != null)
            {
                DebugAssert(bSSE2, "Invalid SSE usage");
                m_SSE2Unit.FreeRegister(reg);
            }
        }
		#endregion

        #region Version handling
        /// <summary>
        /// Fixed thresholds built from four components. The first group is private, and the later
        /// group is public, so it can be read outside this class.
        /// </summary>
        private static Version  s_v3200     = new Version(3, 2, 0, 0);
        private static Version  s_v3202     = new Version(3, 2, 0, 2);
        private static Version  s_v3211     = new Version(3, 2, 1, 1);
        private static Version  s_v33020    = new Version(3, 3, 0, 20);
        private static Version  s_v33220    = new Version(3, 3, 2, 20);
        private static Version  s_v33270    = new Version(3, 3, 2, 70);
        private static Version  s_v34000    = new Version(3, 4, 0, 0);
        private static Version  s_v34100    = new Version(3, 4, 1, 0);
        private static Version  s_v34200    = new Version(3, 4, 2, 0);
        private static Version  s_v34300    = new Version(3, 4, 3, 0);
        private static Version  s_v34400    = new Version(3, 4, 4, 0);
        private static Version  s_v34420    = new Version(3, 4, 4, 20);
        private static Version  s_v34500    = new Version(3, 4, 5, 0);
        private static Version  s_v34570    = new Version(3, 4, 5, 70);
        private static Version  s_v35000    = new Version(3, 5, 0, 0);

        public static Version   s_v35100    = new Version(3, 5, 1, 0);
        public static Version   s_v35200    = new Version(3, 5, 2, 0);
        public static Version   s_v35300    = new Version(3, 5, 3, 0);
        public static Version   s_v35340    = new Version(3, 5, 3, 40);

        #endregion
	}
}
