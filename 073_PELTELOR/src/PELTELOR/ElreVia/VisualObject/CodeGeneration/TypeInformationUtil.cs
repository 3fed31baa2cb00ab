// What the code generation asks of a type: whether a type name is an elementary (scalar) IEC type, and
// whether a type node is numeric (ANY_NUM: the integers and reals, which the ANY_NUM cast takes). The class
// was missing from the source and is written from its callers.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
    internal static class TypeInformationUtil
    {
        private static readonly HashSet<string> s_scalarTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BOOL", "BIT", "BYTE", "WORD", "DWORD", "LWORD",
            "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT",
            "REAL", "LREAL",
            "TIME", "LTIME", "DATE", "TOD", "TIME_OF_DAY", "DT", "DATE_AND_TIME",
            "STRING", "WSTRING",
        };

        /// <summary>
        /// An elementary type: names are compared case-insensitively, a string length
        /// ("STRING(80)", "WSTRING[20]") is no part of the name; structures, arrays, pointers
        /// and other user types are not scalar.
        /// </summary>
        public static bool IsScalarDataType(string stTypeName)
        {
            if (string.IsNullOrEmpty(stTypeName))
                return false;
            string stName = stTypeName.Trim();
            int iLength = stName.IndexOfAny(new char[] { '(', '[' });
            if (iLength > 0)
            {
                string stBase = stName.Substring(0, iLength).Trim();
                return stBase.Equals("STRING", StringComparison.OrdinalIgnoreCase) || stBase.Equals("WSTRING", StringComparison.OrdinalIgnoreCase);
            }
            return s_scalarTypes.Contains(stName);
        }

        /// <summary>A node of an integer or real type.</summary>
        public static bool IsNumericNodeType(IBasicTypeNode node)
        {
            if (node == null || node.Type == null)
                return false;
            switch (node.Type.Class)
            {
                case TypeClass.SInt:
                case TypeClass.Int:
                case TypeClass.DInt:
                case TypeClass.LInt:
                case TypeClass.USInt:
                case TypeClass.UInt:
                case TypeClass.UDInt:
                case TypeClass.ULInt:
                case TypeClass.Real:
                case TypeClass.LReal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
