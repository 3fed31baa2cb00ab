using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// static class for checking if maximum and minimum values of variables are correct
    /// </summary>
    static class MinMaxChecker
    {
        /// <summary>
        /// checks maximum and minimum of a variable if they do not exeed the limits of its type
        /// </summary>
        /// <param name="Max">maximum</param>
        /// <param name="Min">minimum</param>
        /// <param name="tc">type of variable</param>
        /// <param name="stError">error description</param>
        /// <returns>result of check</returns>
        public static bool IsMinMaxInLimits(string Max, string Min, TypeClass tc, ref string stError)
        {
            // Max must not be below Min, and Min not above Max; the second call also makes Min
            // parse. With short-circuiting, a failure in the first call keeps that call's message.
            return IsValueInLimits(Max, Min, null, tc, out stError)
                && IsValueInLimits(Min, null, Max, tc, out stError);
        }

        /// <summary>
        /// Checks if stVal is within the bounds by trying to 
        /// parse it for the given type.
        /// </summary>
        /// <param name="stVal">The reicpe variable to check as a string</param>
        /// <param name="stMin">The minimum required value for stVal</param>
        /// <param name="stMax">The maximum required value for stVal</param>
        /// <param name="tc">The typeclass to deny or accept the value</param>
        /// <param name="stError">outputs found mismatch</param>
        /// <returns>True if the added variable type matches
        /// the reicpevariables type.</returns>
        public static bool IsValueInLimits(string stVal, string stMin, string stMax, TypeClass tc, out string stError)
        {
            Debug.Assert(stVal != null);

            stError = String.Empty;
            try
            {
                ILanguageModelManager lmm = SystemInstances.LanguageModelMgr;
                IConverterFromIEC converter = lmm.GetConverterFromIEC();

                TypeClass tcMin = TypeClass.None;
                object min = null;
                // A literal that does not parse leaves its object null; the checks below turn that
                // into a parse error.
                if (stMin != null) converter.GetLiteralValue(stMin, ref min, ref tcMin);

                TypeClass tcMax = TypeClass.None;
                object max = null;
                if (stMax != null) converter.GetLiteralValue(stMax, ref max, ref tcMax);

                TypeClass tcVal = TypeClass.None;
                object val = null;
                converter.GetLiteralValue(stVal, ref val, ref tcVal);

                if (val == null)
                {
                    stError = String.Format(Strings.CouldNotParse_Error, stVal);
                    return false;
                }
                if (max == null && stMax != null)
                {
                    stError = String.Format(Strings.CouldNotParse_Error, stMax);
                    return false;
                }
                if (min == null && stMin != null)
                {
                    stError = String.Format(Strings.CouldNotParse_Error, stMin);
                    return false;
                }
                // Each given limit must parse to the same type class as the value.
                if ((min != null && tcMin != tcVal)
                    || (max != null && tcMax != tcVal))
                {
                    stError = Strings.LimitsNotTheSameType_Error;
                    return false;
                }

                // The branch follows the declared class tc, not the parsed tcVal. A value out of
                // range returns false with stError empty; only parse, type and overflow problems
                // set a message.
                if (IsSignedIntegral(tc))
                {
                    if (min != null && long.Parse(val.ToString()) < long.Parse(min.ToString())) return false;
                    if (max != null && long.Parse(val.ToString()) > long.Parse(max.ToString())) return false;
                    return true;
                }
                else if (IsUnsignedIntegral(tc))
                {
                    // ulong.Parse of a negative literal throws OverflowException, so this returns
                    // false with the exception message.
                    if (min != null && ulong.Parse(val.ToString()) < ulong.Parse(min.ToString())) return false;
                    if (max != null && ulong.Parse(val.ToString()) > ulong.Parse(max.ToString())) return false;
                    return true;
                }
                else if (IsReal(tc))
                {
                    if (min != null && double.Parse(val.ToString()) < double.Parse(min.ToString())) return false;
                    if (max != null && double.Parse(val.ToString()) > double.Parse(max.ToString())) return false;
                    return true;
                }
                else if (IsTime(tc))
                {
                    // Date-like literals can parse to DateTime; durations parse to a non-DateTime
                    // value and are compared as ulong.
                    if (typeof(DateTime).IsAssignableFrom(val.GetType()))
                    {
                        if (min != null && DateTime.Parse(val.ToString()) < DateTime.Parse(min.ToString())) return false;
                        if (max != null && DateTime.Parse(val.ToString()) > DateTime.Parse(max.ToString())) return false;
                    }
                    else
                    {
                        if (min != null && ulong.Parse(val.ToString()) < ulong.Parse(min.ToString())) return false;
                        if (max != null && ulong.Parse(val.ToString()) > ulong.Parse(max.ToString())) return false;
                    }
                    return true;
                }
                else
                {
                    // Any other class, such as strings or booleans, cannot be range-checked.
                    stError = Strings.NoNumeric_Error;
                    return false;
                }
            }
            catch (OverflowException e)
            {
                stError = e.Message;
                return false;
            }
            catch (FormatException e)
            {
                stError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// This method converts a ulong to an object valueval
        /// to the given typeclass tc
        /// </summary>
        /// <param name="bNegative">True to indicate that the  value represented by ulVal 
        /// should be negative (allowed only if tc is a signed integral)</param>
        /// <param name="ulVal">The value to convert</param>
        /// <param name="tc">The typeclass to force on the value ulVal</param>
        /// <returns>The new value that is of the specified type class.
        /// If the given typeclass is unset an exception will be thrown</returns>
        /// <exception cref="OverflowException">This exception will be thrown if the value
        /// cannot be used with the given typeclass</exception>
        public static object GetIntegralVal(bool bNegative, ulong ulVal, TypeClass tc)
        {
            if (IsSignedIntegral(tc))
            {
                if (bNegative)
                    Debug.Assert(ulVal <= 0x8000000000000000);
                else
                    Debug.Assert(ulVal <= long.MaxValue);

                // The magnitude of long.MinValue is 9223372036854775808, one more than
                // long.MaxValue, so negating it after a cast to long would overflow.
                if (bNegative && ulVal == 0x8000000000000000)
                    return long.MinValue;
                else if (bNegative)
                    return checked(-(long)ulVal); //Overflowexception
                else
                    return checked((long)ulVal); //Overflowexception
            }
            else if (IsUnsignedIntegral(tc))
            {
                Debug.Assert(!bNegative);
                // bNegative is only asserted here; when asserts are not compiled in, it is ignored
                // and the magnitude is returned.
                return (ulong)ulVal;
            }
            else
            {
                Debug.Fail("Invalid type class");
                // Real, time and all other non-integral classes end here.
                throw new Exception("Invalid type class");
            }
        }

        /// <summary>
        /// This method checks of a typeclass is a signed integer
        /// </summary>
        /// <param name="tc">The typeclass to check</param>
        /// <returns>True if the typeclass tc is a signed integral type class</returns>
        /// <seealso cref="TypeClass"/>
        public static bool IsSignedIntegral(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Int:
                case TypeClass.LInt:
                case TypeClass.SInt:
                case TypeClass.DInt:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// This method checks if tc is an unsigned integer
        /// </summary>
        /// <param name="tc">The typeclass to check</param>
        /// <returns>True if the given typeclass tc describes anything that
        /// can be called unsigned integral type</returns>
        /// <seealso cref="TypeClass"/>
        public static bool IsUnsignedIntegral(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Byte:
                case TypeClass.Word:
                case TypeClass.DWord:
                case TypeClass.LWord:
                case TypeClass.USInt:
                case TypeClass.UInt:
                case TypeClass.UDInt:
                case TypeClass.ULInt:
                // AnyInt is grouped with the unsigned classes, so its values and limits are
                // compared as ulong.
                case TypeClass.AnyInt:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// This method checks if tc is a floating type
        /// </summary>
        /// <param name="tc">The typeclass to check</param>
        /// <returns>True if the given typeclass tc describes anything that
        /// can be called a floating type</returns>
        /// <seealso cref="TypeClass"/>
        public static bool IsReal(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Real:
                case TypeClass.LReal:
                case TypeClass.AnyReal:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// This method checks if tc is a TIME type
        /// </summary>
        /// <param name="tc">The typeclass to check</param>
        /// <returns>True if the given typeclass tc describes anything that
        /// can be called a TIME type</returns>
        /// <seealso cref="TypeClass"/>
        public static bool IsTime(TypeClass tc)
        {
            switch (tc)
            {
                case TypeClass.Time:
                case TypeClass.Date:
                case TypeClass.DateAndTime:
                case TypeClass.TimeOfDay:
                case TypeClass.LTime:
                    return true;

                default:
                    return false;
            }
        }
    }
}
