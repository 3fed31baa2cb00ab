/*
 * Decides whether a conversion between two type classes must call a runtime helper instead of
 * being done inline, and if so reports the helper's name and a type class to pass along with it.
 * Any conversion from or to string or wstring takes a helper. Among the other types, a helper is
 * used for the 64-bit group, or when bFPU returns false for the floating type involved. Some
 * real-to-string helper names also depend on version flags held by the class.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.CodeCortexM3;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.CodeCortexM3
{
	public partial class CodeCortexM3 : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, IRiscBackEndDirectCall, ICodeRelocater2, ICodeRelocater, IRiscBackEndExceptionInfo
	{
		/// <summary>
		/// Returns true with stFunctionName and tcWithType filled in when a helper is needed, and
		/// false when the caller converts inline. tcWithType stays TcNotAValue for helpers whose
		/// name already fixes both types, such as string_to_real32.
		/// </summary>
		public bool NeedsExternalFunctionCall(IConversionExpression conv,
                                     ref string stFunctionName, ref TypeClass tcWithType)
		{
			TypeClass tcFrom = conv.From;
			TypeClass tcTo = conv.To;
			// Identical types return here and leave both ref arguments as the caller passed them.
			// Every later false return comes after the reset below.
			if (tcFrom == tcTo)
				return false;

			// Because of this reset, a false return from a float path below still hands back an
			// empty name and TcNotAValue.
			stFunctionName = String.Empty;
			tcWithType = TypeClass.TcNotAValue;

			switch (tcFrom)
			{
				case TypeClass.TcString:
					switch(tcTo)
					{
						case TypeClass.TcReal32:
							stFunctionName = CGConstants.string_to_real32;
							return true;

						case TypeClass.TcReal64:
							stFunctionName = CGConstants.string_to_real64;
							return true;

						case TypeClass.TcWstring:
							stFunctionName = CGConstants.string_to_wstring;
							return true;

						// These four type classes form the 64-bit group used by the any64 helpers.
						// Each nested switch repeats the same list, so a new 64-bit type class
						// must be added to all of them.
						case TypeClass.TcTime:
						case TypeClass.TcLTime:
						case TypeClass.TcUlint:
						case TypeClass.TcUint64:
							tcWithType = tcTo;
							stFunctionName = CGConstants.string_to_any64;
							return true;
							
						// For any other target T, string_to_any32 is chosen with tcWithType = T.
						default:
							tcWithType = tcTo;
							stFunctionName = CGConstants.string_to_any32;
							return true;
					}

				// Mirrors the string branch with wstring helpers; wstring to string has its own
				// fixed helper.
				case TypeClass.TcWstring:
					switch(tcTo)
					{
						case TypeClass.TcReal32:
							stFunctionName = CGConstants.wstring_to_real32;
							return true;

						case TypeClass.TcReal64:
							stFunctionName = CGConstants.wstring_to_real64;
							return true;

						case TypeClass.TcString:
							stFunctionName = CGConstants.wstring_to_string;
							return true;

						case TypeClass.TcTime:
						case TypeClass.TcLTime:
						case TypeClass.TcUlint:
						case TypeClass.TcUint64:
							tcWithType = tcTo;
							stFunctionName = CGConstants.wstring_to_any64;
							return true;
							
						default:
							tcWithType = tcTo;
							stFunctionName = CGConstants.wstring_to_any32;
							return true;
					}

				// From here the source is neither string nor wstring. A string or wstring target
				// still always takes a helper, with tcWithType set to the source type.
				default:
					switch(tcTo)
					{
						case TypeClass.TcString:
							switch(tcFrom)
							{
								case TypeClass.TcReal32:
									tcWithType = tcFrom;
									// The new real32 helper is chosen when either version flag is
									// set; otherwise the older real32_to_string name is used.
									if (bVersionGreaterEqualV35000 || (bVersionGreaterEqualV34570 && !bVersionGreaterEqualV35000))
										stFunctionName = CGConstants.new_real32_to_string;
									else
										stFunctionName = CGConstants.real32_to_string;
									return true;

								case TypeClass.TcReal64:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.real64_to_string;
									return true;

								case TypeClass.TcTime:
								case TypeClass.TcLTime:
								case TypeClass.TcUlint:
								case TypeClass.TcUint64:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any64_to_string;
									return true;
										
								default:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any32_to_string;
									return true;
							}

						case TypeClass.TcWstring:
							switch(tcFrom)
							{
								case TypeClass.TcReal32:
									tcWithType = tcFrom;
									// Wstring output is tied to a separate flag, so the real32 to
									// string and real32 to wstring helpers can differ in which
									// version they pick.
									if (bVersionGreaterEqualV35400)
									    stFunctionName = CGConstants.new_real32_to_wstring;
									else
										stFunctionName = CGConstants.real32_to_wstring;
									return true;

								case TypeClass.TcReal64:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.real64_to_wstring;
									return true;

								case TypeClass.TcTime:
								case TypeClass.TcLTime:
								case TypeClass.TcUlint:
								case TypeClass.TcUint64:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any64_to_wstring;
									return true;
										
								default:
									tcWithType = tcFrom;
									stFunctionName = CGConstants.any32_to_wstring;
									return true;
							}

						default:
							switch(tcFrom)
							{
								case TypeClass.TcReal64:
									switch(tcTo)
									{
										case TypeClass.TcTime:
										case TypeClass.TcLTime:
										case TypeClass.TcUlint:
										case TypeClass.TcUint64:
											// A TcUint64 target is passed as TcTime, while TcTime,
											// TcLTime and TcUlint pass through unchanged. This
											// path has no bFPU check, so it always takes a helper.
											if (tcTo == TypeClass.TcUint64)
												tcWithType = TypeClass.TcTime;
											else
												tcWithType = tcTo;
											stFunctionName = CGConstants.real64_to_any64;
											return true;

										// Narrowing to real32 calls a helper only when
										// bFPU(TcReal64) is false. When it is true the method
										// returns false and the conversion stays inline.
										case TypeClass.TcReal32:
											if (!bFPU(TypeClass.TcReal64))
											{
												stFunctionName = CGConstants.real64_to_real32;
												return true;
											}
											else
												return false;

										default:
											// For any other non-string target T, real64_to_any32
											// is chosen with tcWithType = T, again only when
											// bFPU(TcReal64) is false.
											if (!bFPU(TypeClass.TcReal64))
											{
												tcWithType = tcTo;
												stFunctionName = CGConstants.real64_to_any32;
												return true;
											}
											else
												return false;
							
									}

								case TypeClass.TcReal32:
									switch(tcTo)
									{
										case TypeClass.TcTime:
										case TypeClass.TcLTime:
										case TypeClass.TcUlint:
										case TypeClass.TcUint64:
											if (tcTo == TypeClass.TcUint64)
												tcWithType = TypeClass.TcTime;
											else
												tcWithType = tcTo;
											stFunctionName = CGConstants.real32_to_any64;
											return true;

										// Widening from real32 to real64 tests bFPU for TcReal64,
										// not TcReal32, so it follows the same check as the real64
										// branch.
										case TypeClass.TcReal64:
											if (!bFPU(TypeClass.TcReal64))
											{
												stFunctionName = CGConstants.real32_to_real64;
												return true;
											}
											else
												return false;

										default:
											// Real32 to any other non-string target tests
											// bFPU(TcReal32), which is a different check from the
											// one used for widening.
											if (!bFPU(TypeClass.TcReal32))
											{
												tcWithType = tcTo;
												stFunctionName = CGConstants.real32_to_any32;
												return true;
											}
											else	
												return false;
							
									}

								default:
									switch(tcTo)
									{
										case TypeClass.TcReal64:
											switch(tcFrom)
											{
												case TypeClass.TcTime:
												case TypeClass.TcLTime:
												case TypeClass.TcUlint:
												case TypeClass.TcUint64:
													// Sources in the 64-bit group always use
													// any64_to_real64. As on the real to 64-bit path,
													// TcUint64 is reported as TcTime.
													if (tcFrom == TypeClass.TcUint64)
														tcWithType = TypeClass.TcTime;
													else
														tcWithType = tcFrom;
													stFunctionName = CGConstants.any64_to_real64;
													return true;

												default:
													// Any other source reaches any32_to_real64 only when
													// bFPU(TcReal64) is false, and carries the source
													// type in tcWithType.
													if (!bFPU(TypeClass.TcReal64))
													{
														tcWithType = tcFrom;
														stFunctionName = CGConstants.any32_to_real64;
														return true;
													}
													else
														return false;
							
											}

										case TypeClass.TcReal32:
											switch(tcFrom)
											{
												case TypeClass.TcTime:
												case TypeClass.TcLTime:
												case TypeClass.TcUlint:
												case TypeClass.TcUint64:
													if (tcFrom == TypeClass.TcUint64)
														tcWithType = TypeClass.TcTime;
													else
														tcWithType = tcFrom;
													stFunctionName = CGConstants.any64_to_real32;
													return true;

												default:
													// Same rule for real32 targets, but it tests
													// bFPU(TcReal32).
													if (!bFPU(TypeClass.TcReal32))
													{
														tcWithType = tcFrom;
														stFunctionName = CGConstants.any32_to_real32;
														return true;
													}
													else
														return false;
							
											}

										default:
											switch(tcFrom)
											{
												case TypeClass.TcTime:
												case TypeClass.TcLTime:
												case TypeClass.TcUlint:
												case TypeClass.TcUint64:
													// A non-float target from a 64-bit source needs no
													// helper: CodeConvert narrows to a 32-bit target inline
													// and keeps a 64-bit target as it is.
													return false;
							
											}
											// All remaining pairs of non-string, non-float types
											// return false, so integer-to-integer conversions
											// never get a helper name here.
											return false;
									}
							}
					}
			}
		}
	}

}
