/*
 * ValueItem.cs
 *
 * Helper class to handle parameters that restricted to a
 * specific set of values. This class can handle a value list that
 * contains single values or a mix of single value and value ranges.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// Helper class for handling values with restrictions to a set of values
    /// </summary>
    public class ValueItem
    {
        /// <summary>
        /// Value or beginning of the range
        /// </summary>
        private object value1;
        /// <summary>
        /// End of value range - null if value1 is a single value
        /// </summary>
        private object value2;

        /// <summary>
        /// An empty Name, which FromSimpleDatatype gives every unnamed entry, makes ToString show
        /// the value text instead.
        /// </summary>
        private string name;

        // The default value (of the variable). ATTENTION: This might be out of the defined ValueItem range!!!
        private object defaultValue;

        public object Value1 { get { return value1; } }
        public object Value2 { get { return value2; } }

        /// <summary>
        /// Descripbtion of this value or range of values
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// A range is a Value1 with a non-null Value2. Boolean entries are always single UInt64
        /// values 1 and 0.
        /// </summary>
        public bool IsSingleValue { get { return Value1 != null && Value2 == null; } }
        UIVariableRefT variableRef;
        public UIVariableRefT VariableRef
        {
            get { return variableRef; }
            set { variableRef = value; }
        }
        /// <summary>
        /// value1, value2 and defaultValue must be boxed as the same type (Int64, UInt64 or float).
        /// TestValue unboxes with casts to the type of Value1, and a mismatched box throws
        /// InvalidCastException.
        /// </summary>
        public ValueItem(object value1, object value2, string name, object defaultValue)
        {
            this.value1 = value1;
            this.value2 = value2;
            Name = name;
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// Checks if the stringvalue is in the range of this valueitem
        /// </summary>
        /// <param name="stringValue">The value to be checked</param>
        /// <returns></returns>
        public bool TestValue(string stringValue, VariableInstance variableInst)
        {
            // Parse errors and type mismatches both land in the catch below, so this overload
            // reports them as false instead of throwing.
            try
            {
                object value = ValueConverter.getObjectFromString(stringValue, this.VariableRef, variableInst);
                return TestValue(value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if the value is in the range of this valueitem
        /// </summary>
        /// <param name="value">The value to be checked</param>
        /// <returns></returns>
        public bool TestValue(object value)
        {
            // A null value never matches, so a variable without a default gets no mark in
            // ToString.
            if (value == null)
                return false;

            // Every branch unboxes value as the type of Value1. A value boxed as another type
            // throws InvalidCastException here rather than returning false.
            if (IsSingleValue)
            {
                if (Value1 is Int64)
                    return ((Int64)value) == ((Int64)Value1);
                if (Value1 is UInt64)
                    return ((UInt64)value) == ((UInt64)Value1);
                if (Value1 is float)
                    return ((float)value) == ((float)Value1);
                throw new Exception("Unexpected datatype: " + Value1.GetType().ToString());
            }
            else
            {
                // Both bounds are inclusive: for a range 0..10, 0 and 10 pass and 11 fails.
                if (Value1 is Int64)
                    return ((Int64)value) >= ((Int64)Value1) && !(((Int64)value) > ((Int64)Value2));
                if (Value1 is UInt64)
                    return ((UInt64)value) >= ((UInt64)Value1) && !(((UInt64)value) > ((UInt64)Value2));
                if (Value1 is float)
                    return ((float)value) >= ((float)Value1) && ((float)value) <= ((float)Value2);
                throw new Exception("Unexpected datatype: " + Value1.GetType().ToString());
            }
        }

        /// <summary>
        /// A single value gives its converted Value1. A range joins both converted ends with "..",
        /// e.g. "0..255". No variable instance is passed to the converter.
        /// </summary>
        public string ValueString
        {
            get
            {
                string value = "";
                if (IsSingleValue)
                {
                    value = ValueConverter.getStringFromObject(this.Value1, this.variableRef, null);
                }
                else
                {
                    value = ValueConverter.getStringFromObject(this.Value1, this.variableRef, null);
                    value = value + "..";
                    value = value + ValueConverter.getStringFromObject(this.Value2, this.variableRef, null);
                }
                return value;
            }
        }

        /// <summary>
        /// Examples: without a name, "5" or "0..255"; a named single value shows only the name,
        /// e.g. "Off"; a named range shows "0..255: Level".
        /// </summary>
        public override string ToString()
        {
            string value = "";
            if (this.Name == "")
            {
                value = this.ValueString;
            }
            else if (this.IsSingleValue)
            {
                value = Name;
            }
            else
            {
                value = this.ValueString + ": " + Name;
            }

            // Only single values get the mark. A range that contains the default stays unmarked.
            if (this.IsSingleValue)
            {
                // Mark this item if it is flagged with 'Default value'
                if (this.TestValue(defaultValue))
                {
                    value += " (Default)";
                }
            }
            return value;
        }

        // https://io-link.com/share/Downloads/IODD/v1.1.x/docs/IODD%20Standard%20V1.1.x.pdf - D.2.5.4
        /// <summary>
        /// Converts a SimpleDatatype of the IODD into a valuelist that can be used in the parameter control
        /// </summary>
        /// <param name="simpleDatatype"></param>
        /// <returns></returns>
        public static List<ValueItem> FromSimpleDatatype(IODDTools ioddTools, SimpleDatatypeT simpleDatatype, object defaultValue)
        {
            // Entries keep the order of the datatype's items, and a default not found among them
            // is appended last. Datatypes other than IntegerT, UIntegerT, Float32T and BooleanT
            // get no entries from the branches below.
            List<ValueItem> lst = new List<ValueItem>();
            if (simpleDatatype is IntegerT)
            {
                IntegerT it = simpleDatatype as IntegerT;
                foreach (object obj in it.Items)
                {
                    if (obj is IntegerValueT)
                    {
                        IntegerValueT single = obj as IntegerValueT;
                        string name = "";
                        if (single.Name != null)
                        {
                            name = ioddTools.GetTextActualLang(single.Name.TextId);
                        }
                        lst.Add(new ValueItem(single.Value, null, name, defaultValue));
                    }
                    if (obj is IntegerValueRangeT)
                    {
                        IntegerValueRangeT single = obj as IntegerValueRangeT;
                        string name = "";
                        if (single.Name != null)
                        {
                            name = ioddTools.GetTextActualLang(single.Name.TextId);
                        }
                        lst.Add(new ValueItem(single.LowerValue, single.UpperValue, name, defaultValue));
                    }
                }
                // Used only when the datatype lists neither values nor ranges.
                if (lst.Count == 0)
                {
                    // if no value is defined use lower and upper boundary of BitLength
                    Int64 lower = (Int64)(-Math.Pow(2, it.BitLength -1));
                    // For BitLength 8 the upper bound is 2^7 - 1 = 127.
                    Int64 upper = (Int64)Math.Pow(2, it.BitLength -1) - 1;
                    lst.Add(new ValueItem(lower, upper, "", defaultValue));
                }

            }
            else if (simpleDatatype is UIntegerT)
            {
                UIntegerT it = simpleDatatype as UIntegerT;
                foreach (object obj in it.Items)
                {
                    if (obj is UIntegerValueT)
                    {
                        UIntegerValueT single = obj as UIntegerValueT;
                        string name = "";
                        if (single.Name != null)
                        {
                            name = ioddTools.GetTextActualLang(single.Name.TextId);
                        }
                        lst.Add(new ValueItem(single.Value, null, name, defaultValue));
                    }
                    if (obj is UIntegerValueRangeT)
                    {
                        UIntegerValueRangeT single = obj as UIntegerValueRangeT;
                        string name = "";
                        if (single.Name != null)
                        {
                            name = ioddTools.GetTextActualLang(single.Name.TextId);
                        }
                        lst.Add(new ValueItem(single.LowerValue, single.UpperValue, name, defaultValue));
                    }
                }
                if (lst.Count == 0)
                {
                    // if no value is defined use lower and upper boundary of BitLength
                    UInt64 lower = 0;
                    // For BitLength 8 this gives the range 0..255.
                    UInt64 upper = (UInt64)Math.Pow(2, it.BitLength) - 1;
                    lst.Add(new ValueItem(lower, upper, "", defaultValue));
                }

            }
            else if (simpleDatatype is Float32T)
            {
                Float32T it = simpleDatatype as Float32T;
                foreach (object obj in it.Items)
                {
                    if (obj is Float32ValueT)
                    {
                        Float32ValueT single = obj as Float32ValueT;
                        string name = "";
                        if (single.Name != null)
                        {
                            name = ioddTools.GetTextActualLang(single.Name.TextId);
                        }
                        // The cast makes these entries box as float, the type TestValue expects
                        // for Float32T.
                        lst.Add(new ValueItem((float)single.Value, null, name, defaultValue));
                    }
                    if (obj is Float32ValueRangeT)
                    {
                        Float32ValueRangeT single = obj as Float32ValueRangeT;
                        string name = "";
                        if (single.Name != null)
                        {
                            name = ioddTools.GetTextActualLang(single.Name.TextId);
                        }
                        lst.Add(new ValueItem((float)single.LowerValue, (float)single.UpperValue, name, defaultValue));
                    }
                }
                if (lst.Count == 0)
                {
                    // https://io-link.com/share/Downloads/IODD/v1.1.x/docs/IODD%20Standard%20V1.1.x.pdf - Spec: D.2.5.2  float32──32-bit single precision floating-point number according to IEC 60559
                    // BitLength is a Uint32, by default min/max is not defined. Seems, that -Infinity & +Infinity is not supported. For better handling use float.MinValue & float.MaxValue, instead of -PositiveInfinity & PositiveInfinity.
                    // ATTENTION: Potentially, this may cause issues with validation of floating values.
                    float lower = float.MinValue;
                    float upper = float.MaxValue;
                    lst.Add(new ValueItem(lower, upper, "", defaultValue));
                }
            }
            else if (simpleDatatype is BooleanT)
            {
                BooleanT it = simpleDatatype as BooleanT;
                string nameValue1 = "true";
                string nameValue2 = "false";
                // Keep "true" and "false" unless the datatype names a value. A later named entry
                // for the same value replaces an earlier one.
                foreach (BooleanValueT val in it.SingleValue)
                {
                    if (val.Name != null && val.Value)
                    {
                        nameValue1 = ioddTools.GetTextActualLang(val.Name.TextId);
                    }
                    if (val.Name != null && !val.Value)
                    {
                        nameValue2 = ioddTools.GetTextActualLang(val.Name.TextId);
                    }
                }
                // Booleans are stored as UInt64 1 and 0, in this order. A boolean default must be
                // boxed as UInt64 to match.
                lst.Add(new ValueItem(1UL, null, nameValue1, defaultValue));
                lst.Add(new ValueItem(0UL, null, nameValue2, defaultValue));
            }

            // Check if the defaultValue of this variable is part of the List. If not, add to the end of list.
            if(defaultValue != null)
            {
                // ATTENTION: Don`t add defaultValue for StringT & OctetString & TimeT & TimeSpanT  type. Otherwise, defaultValue will always be displayed as combobox for all ValueItems.
                if(simpleDatatype is NumberT || simpleDatatype is BooleanT)
                {
                    // Only single values count as a match. A default that merely lies inside a
                    // range is still appended as its own single entry, and only then can ToString
                    // mark it as default.
                    ValueItem v = lst.Find(item => item.IsSingleValue && item.TestValue(defaultValue));
                    if(v == null)
                    {   // Value not found in ValueList -> add defaultValue as single value.
                        lst.Add(new ValueItem(defaultValue, null, "", defaultValue));
                    }
                }
            }

            return lst;
        }
    }
}
