/*
 * Parses the IEC elementary type names once into static compiled-type fields and maps TypeClass
 * values onto them. The fields are filled in declaration order when the class is first used, each
 * one through ParseType, which asks the language model manager's parser for a type declaration. A
 * parse failure in any field therefore surfaces as a TypeInitializationException on first use.
 * GetScalarTypeByTypeClass returns the field for a class or null, and IsScalarType is just that
 * null check.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated
{
    /// <summary>
    /// Provides access to common data types defined in the IEC-Standard.
    /// </summary>
    public static class TypeUtilities
    {
        /// <summary>
        /// Every field here is parsed during type initialization, so touching any one of them runs
        /// all the parses.
        /// </summary>
        public static readonly ICompiledType BoolType = ParseType("BOOL");

        public static readonly ICompiledType StringType = ParseType("STRING");

        public static readonly ICompiledType WStringType = ParseType("WSTRING");


        public static readonly ICompiledType ByteType = ParseType("BYTE");

        public static readonly ICompiledType USintType = ParseType("USINT");


        public static readonly ICompiledType WordType = ParseType("WORD");

        public static readonly ICompiledType UIntType = ParseType("UINT");


        public static readonly ICompiledType DWordType = ParseType("DWORD");

        public static readonly ICompiledType UDIntType = ParseType("UDINT");


        public static readonly ICompiledType LWordType = ParseType("LWORD");

        public static readonly ICompiledType ULIntType = ParseType("ULINT");


        public static readonly ICompiledType SintType = ParseType("SINT");

        public static readonly ICompiledType IntType = ParseType("INT");

        public static readonly ICompiledType DIntType = ParseType("DINT");

        public static readonly ICompiledType LIntType = ParseType("LINT");


        public static readonly ICompiledType RealType = ParseType("REAL");

        public static readonly ICompiledType LRealType = ParseType("LREAL");


        public static readonly ICompiledType TimeType = ParseType("TIME");

        public static readonly ICompiledType DateType = ParseType("DATE");

        public static readonly ICompiledType LTimeType = ParseType("LTIME");

        public static readonly ICompiledType TimeOfDayType = ParseType("TOD");

        /// <summary>
        /// return the corresponding datatype
        /// </summary>
        public static ICompiledType GetScalarTypeByTypeClass(TypeClass tc)
        {
            // Unlike LocalVisualizationVariable, aliases keep their own type here: TypeClass.Byte
            // gives ByteType, not USintType. DT has no case and falls through to null.
            switch (tc)
            {
                case TypeClass.Bool:
                    return BoolType;
                case TypeClass.STRING:
                    return StringType;
                case TypeClass.WSTRING:
                    return WStringType;

                case TypeClass.Byte:
                    return ByteType;
                case TypeClass.USint:
                    return USintType;

                case TypeClass.Word:
                    return WordType;
                case TypeClass.UInt:
                    return UIntType;

                case TypeClass.DWord:
                    return DWordType;
                case TypeClass.UDInt:
                    return UDIntType;

                case TypeClass.LWord:
                    return LWordType;
                case TypeClass.ULInt:
                    return ULIntType;

                case TypeClass.SInt:
                    return SintType;
                case TypeClass.Int:
                    return IntType;
                case TypeClass.DInt:
                    return DIntType;
                case TypeClass.LInt:
                    return LIntType;

                case TypeClass.Real:
                    return RealType;
                case TypeClass.LReal:
                    return LRealType;
                case TypeClass.Time:
                    return TimeType;
                case TypeClass.Date:
                    return DateType;
                case TypeClass.LTime:
                    return LTimeType;
                case TypeClass.TOD:
                    return TimeOfDayType;

                default:
                    return null;
            }
        }

        /// <summary>
        /// return true if it's one of our basic types
        /// </summary>
        public static bool IsScalarType(TypeClass tc)
        {
            // True exactly when the switch has a case. For example, Bool gives true and DT gives
            // false.
            return null != GetScalarTypeByTypeClass(tc);
        }

        public static ICompiledType ParseType(string stType)
        {
            // Null is rejected up front; any other text is left to the parser to accept or reject.
            if (stType == null)
                throw new ArgumentNullException("stType");

            // A new parser is created for each call and nothing is cached here, so each field
            // above costs one parse.
            var parser = PluginAccess.LanguageModelManagerAccess.CreateParser2(stType);
            return parser.ParseTypeDeclaration();
        }

    }
}
