using System;
using System.Globalization;
using System.ComponentModel;
using System.Diagnostics;

namespace PELTELOR.ElreVia._PlotLib
{
    /// <summary>
    /// Converts recorded values of any type to float for plotting, and back to the configured type.
    /// </summary>
    public class PlotLibTypeConverter
    {
        /// <summary>
        /// Type of the values to convert.
        /// </summary>
        protected Type m_type;
        /// <summary>
        /// Type of the last value being converted to number.
        /// If the newly converted-value has a different type, 
        /// we'll create a new type converter object for it.
        /// </summary>
        protected Type m_lastType;
        /// <summary>
        /// Type converter.
        /// </summary>
        protected TypeConverter m_tc;
        /// <summary>
        /// Is the type of value unsigned?
        /// </summary>
        protected bool m_bUnsigned;
        /// <summary>
        /// Culture info.
        /// </summary>
        protected CultureInfo m_culture = new System.Globalization.CultureInfo("en-US");
        public PlotLibTypeConverter()
        {
            // Without a given type, values are treated as float.
            m_type = typeof(float);
            m_lastType = m_type;
            m_tc = TypeDescriptor.GetConverter(m_type);
        }
        public PlotLibTypeConverter(Type type)
        {
            if (type == null)
                throw new ArgumentNullException();

            m_type = type;
            m_lastType = m_type;
            m_tc = TypeDescriptor.GetConverter(m_type);
        }

        /// <summary>
        /// Nothing in this class sets the flag, so it stays false unless a derived class sets it.
        /// </summary>
        public bool Unsigned
        {
            get { return m_bUnsigned; }
        }


        /// <summary>
        /// Convert a value of the specified type to a floating-point number.
        /// </summary>
        /// <param name="n">Numeric value to convert.</param>
        /// <returns>Floating-point number.</returns>
        public virtual float ConvertToNumber(Object n)
        {
            try
            {
                // special handling of boolean
                if (n.GetType().Equals(typeof(System.Boolean)))
                {
                    // Booleans plot as 1 or 0.
                    return ((bool)n) ? 1 : 0f;
                }

                // The converter is cached per value type and rebuilt only when the type changes.
                if (!n.GetType().Equals(m_lastType))
                {
                    // create a new type converter
                    m_lastType = n.GetType();
                    m_tc = TypeDescriptor.GetConverter(m_lastType);
                    if (!m_tc.CanConvertTo(typeof(float)))
                    {	// unsupported conversion, give last type another chance
                        m_lastType = m_type;
                        m_tc = TypeDescriptor.GetConverter(m_lastType);
                        return 0f;
                    }
                }
                // Any failure, including a null value, yields 0 rather than an exception.
                return (float)m_tc.ConvertTo(n, typeof(float));
            }
            catch
            {
                // conversion failed, e.g. because a bool/char was converted to ulong
                return 0f;
            }
        }
        public virtual Object ConvertBackToObject(Object n)
        {
            try
            {
                TypeConverter tc = TypeDescriptor.GetConverter(n);
                // Converts to the type given at construction. On failure, debug builds assert and
                // the input is returned unchanged.
                return tc.ConvertTo(n, m_type);
            }
            catch (Exception e)
            {
                Debug.Assert(false, "Convert Error", e.Message);
                return n;
            }
        }

        public virtual string ConvertFromFloatToString(float n)
        {
            // Fixed en-US format, so 1.5f always gives "1.5" whatever the user's culture.
            return n.ToString(m_culture.NumberFormat);
        }

        public virtual string ConvertFromUlongToString(ulong n)
        {
            // The base version always asserts and returns an empty string.
            Debug.Assert(false, "Convert Error");
            return string.Empty;
        }
    }
}
