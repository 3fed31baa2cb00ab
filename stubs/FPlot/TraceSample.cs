// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for one recorded value of a signal at a time stamp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>One recorded value of a signal at a time stamp (ms or µs, as its buffer says).</summary>
    public struct TraceSample
    {
        public TraceSample(ulong ulTimeStamp, double dValue)
        {
            TimeStamp = ulTimeStamp;
            Value = dValue;
        }

        /// <summary>A sample of a recorded value: a bool counts 1 or 0, other values as numbers.</summary>
        public TraceSample(ulong ulTimeStamp, object value) : this(ulTimeStamp, ToDouble(value))
        {
        }

        public ulong TimeStamp;
        public double Value;

        /// <summary>The value of a text: TRUE/FALSE as bool, else a number; null where it is neither.</summary>
        public static object ParseValue(string stValue, Type type)
        {
            string st = (stValue ?? "").Trim();
            try
            {
                if (type == typeof(bool))
                {
                    if (string.Equals(st, "TRUE", StringComparison.OrdinalIgnoreCase) || st == "1")
                        return true;
                    if (string.Equals(st, "FALSE", StringComparison.OrdinalIgnoreCase) || st == "0")
                        return false;
                    return null;
                }
                return Convert.ChangeType(double.Parse(st, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                    type ?? typeof(double), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (FormatException) { return null; }
            catch (OverflowException) { return null; }
            catch (InvalidCastException) { return null; }
        }

        /// <summary>A sample of a value written as text (TRUE/FALSE or a number), null where the text is neither.</summary>
        public static TraceSample? CreateTraceBufferItem(ulong ulTimeStamp, string stValue)
        {
            object o = ParseValue(stValue, typeof(bool)) ?? ParseValue(stValue, typeof(double));
            if (o == null)
                return null;
            return new TraceSample(ulTimeStamp, o);
        }

        public static double ToDouble(object value)
        {
            if (value is bool)
                return (bool)value ? 1.0 : 0.0;
            return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
