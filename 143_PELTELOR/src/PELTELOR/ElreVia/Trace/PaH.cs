/*
 * Static helpers that turn IEC literal text into a double for the trace code. ParseIECToDouble
 * hands the text to the language model's IEC converter, then casts the returned value according to
 * its type class. ParseDuration adds a time prefix when the text has none, parses it through
 * ParseIECToDouble and scales the result. Both return false with d set to 0 when the text cannot
 * be used.
 */
using System;
using ST = System.ComponentModel;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Trace
{
	static class PaH
	{
		public static bool ParseIECToDouble(string stValue, out double d)
		{
			IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

		    object val = null;
		    TypeClass tpc = TypeClass.None;
		    // A FormatException means the text is no literal, while an OverflowException gets a
		    // second try below. Other exceptions are not caught and reach the caller.
		    try
		    {
                converter.GetLiteralValue(stValue, ref val, ref tpc);
		    }
            catch (FormatException) 
            {
                val = null;
            }
            catch (OverflowException) 
            {
                try
                {
                    // The retry prefixes "LREAL#" so the text is read as an LREAL literal; a
                    // FormatException or OverflowException here also ends with false.
                    converter.GetReal("LREAL#" + stValue, ref val, ref tpc);
                }
                catch (FormatException) 
                {
                    val = null;
                }
                catch (OverflowException) 
                {
                    val = null;
                }
            }
            if (val == null)
            {
                d = 0;
                return false;
            }
            bool bOk = true;
            switch (tpc)
            {
                // Each case unboxes to the exact CLR type the type class implies before widening
                // to double, since unboxing a boxed value to any other type throws
                // InvalidCastException.
                case TypeClass.LReal:
                    d = (double)val;
                    break;
                case TypeClass.Real:
                    d = (float)val;
                    break;
                case TypeClass.Bool:
                    d = (bool)val ? 1 : 0;
                    break;
                // Date and DateAndTime values, like TimeOfDay below, become their DateTime tick
                // count, so d holds ticks.
                case TypeClass.Date:
                case TypeClass.DateAndTime:
                    d = ((DateTime)val).Ticks;
                    break;
                case TypeClass.Time:
                case TypeClass.LTime:
                    d = (long)val;
                    break;
                case TypeClass.Byte:
                    d = (byte)val;
                    break;
                case TypeClass.DInt:
                    d = (int)val;
                    break;
                case TypeClass.DWord:
                    d = (uint)val;
                    break;
                case TypeClass.Int:
                    d = (short)val;
                    break;
                case TypeClass.LInt:
                    d = (long)val;
                    break;
                case TypeClass.LWord:
                    d = (ulong)val;
                    break;
                case TypeClass.SInt:
                    d = (sbyte)val;
                    break;
                case TypeClass.UDInt:
                    d = (uint)val;
                    break;
                case TypeClass.UInt:
                    d = (ushort)val;
                    break;
                case TypeClass.ULInt:
                    d = (ulong)val;
                    break;
                case TypeClass.USInt:
                    d = (byte)val;
                    break;
                case TypeClass.Word:
                    d = (ushort)val;
                    break;
                case TypeClass.TimeOfDay:
                    d = ((DateTime)val).Ticks;
                    break;
                // With no type class, the value's TypeDescriptor converter is tried; a
                // NotSupportedException from it gives false with d = 0.
                case TypeClass.None:
                    {
                        //try any convert
                        ST.TypeConverter tc = ST.TypeDescriptor.GetConverter(val);
                        if (tc != null)
                        {
                            try
                            {
                                d = (double)tc.ConvertTo(val, typeof(double));
                            }
                            catch (NotSupportedException)
                            {
                                d = 0;
                                bOk = false;
                            }
                        }
                        else if (val is double)
                            d = (double)val;
                        else
                        {
                            d = 0;
                            bOk = false;
                        }
                    }
                    break;
                // Any type class not listed above yields false with d = 0.
                default:
                    d = 0;
                    bOk = false;
                    break;
		    }

            return bOk;
		}


		public static bool ParseDuration( string st_, bool bMicroSeconds, out double d )
		{
			// A bare 0, even with surrounding spaces, is accepted without a prefix and without
			// calling the converter.
			if ( st_.Trim() == "0" )
			{
				d=0;
				return true;
			}
			string st=st_;
			// Text that already contains '#' is passed on unchanged; otherwise "10ms" becomes
			// "t#10ms", or "ltime#10ms" when bMicroSeconds is set.
			int nPos=st.IndexOf( '#' );
			if ( nPos == -1 )
			{
				string stPrefix =  bMicroSeconds ? "ltime#" : "t#";
				st=stPrefix+st_;
			}

			// The factor follows bMicroSeconds, not the prefix actually present in the text: 1000
			// when false, 0.001 when true. A failed parse leaves d at 0, so it stays 0 after
			// scaling.
			double dRet = bMicroSeconds ? 0.001 : 1000;
			bool bTest=ParseIECToDouble(st, out d );
			d=d*dRet;
			return bTest;
		}	
	}
}
