// Part of the stand-in for the platform: the formatting of floating-point numbers with a chosen digit
// position or freely, and the traits of the number type and of the output (base and exponent symbols).
using System;
using System.Globalization;

namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>The traits of a floating-point type: its value as a double.</summary>
    public interface IFPTraits<T>
    {
        double ToDouble(T value);
    }

    public class FPTraitsDouble : IFPTraits<double>
    {
        public static readonly FPTraitsDouble Inst = new FPTraitsDouble();

        public double ToDouble(double value)
        {
            return value;
        }
    }

    public class FPTraitsFloat : IFPTraits<float>
    {
        public static readonly FPTraitsFloat Inst = new FPTraitsFloat();

        public double ToDouble(float value)
        {
            return value;
        }
    }

    /// <summary>How a number is written: the base, which exponents are shown, the exponent symbols.</summary>
    public interface IFormatTraits
    {
        int OutputBase { get; }

        /// <summary>The exponent written for a number of the decimal exponent (0: none).</summary>
        int GetOutputExponent(int iExp);

        string NegativeExponentSymbol { get; }

        string PositiveExponentSymbol { get; }
    }

    public static class FloatFormat
    {
        /// <summary>The number rounded to the digit at 10^iAbsDigitPos (e.g. -2: hundredths).</summary>
        public static string FixedAbs<T>(IFPTraits<T> traits, IFormatTraits format, T value, int iAbsDigitPos)
        {
            double d = traits.ToDouble(value);
            int iExp = d == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(d)));
            int iOutExp = format.GetOutputExponent(iExp);
            double dMantissa = d / Math.Pow(10, iOutExp);
            int iDecimals = Math.Max(0, Math.Min(15, iOutExp - iAbsDigitPos));
            return Write(format, dMantissa.ToString("F" + iDecimals, CultureInfo.InvariantCulture), iOutExp);
        }

        /// <summary>The number with as many digits as it needs.</summary>
        public static string Free<T>(IFPTraits<T> traits, IFormatTraits format, T value)
        {
            double d = traits.ToDouble(value);
            int iExp = d == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(d)));
            int iOutExp = format.GetOutputExponent(iExp);
            return Write(format, (d / Math.Pow(10, iOutExp)).ToString("R", CultureInfo.InvariantCulture), iOutExp);
        }

        private static string Write(IFormatTraits format, string stMantissa, int iOutExp)
        {
            if (iOutExp == 0)
                return stMantissa;
            return stMantissa + (iOutExp < 0 ? format.NegativeExponentSymbol : format.PositiveExponentSymbol) + Math.Abs(iOutExp).ToString(CultureInfo.InvariantCulture);
        }
    }
}
