/*
 * Maps IEC base type classes to integer recipe type codes and back, keeps compiled scalar type
 * objects parsed from their type names, and supplies default initial values per type class. Codes
 * 0 to 19 and 21 pair one-to-one with type classes; 20 is the fallback code and maps back to no
 * type. The cached types are built by the language model's parser when the class is first used.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.RecipeManObject
{
	static public class TypeUtilities
	{
		/// <summary>
		/// Returns the type code for recipes of a given type class.
		/// If there is no code for the type class, the function returns 20.
		/// </summary>
		/// <param name="tc">A type class.</param>
		/// <returns>The code.</returns>
		internal static int GetRecipesTypeCode( TypeClass tc )
		{
			switch( ( TypeClass )tc )
			{
				case TypeClass.BOOL: return 0;
				case TypeClass.INT: return 1;
				case TypeClass.BYTE: return 2;
				case TypeClass.WORD: return 3;
				case TypeClass.DINT: return 4;
				case TypeClass.DWORD: return 5;
				case TypeClass.REAL: return 6;
				case TypeClass.TIME: return 7;
				case TypeClass.STRING: return 8;
				case TypeClass.SINT: return 9;
				case TypeClass.USINT: return 10;
				case TypeClass.UINT: return 11;
				case TypeClass.UDINT: return 12;
				case TypeClass.DATE: return 13;
				case TypeClass.TOD: return 14;
				case TypeClass.DT: return 15;
				case TypeClass.LREAL: return 16;
				case TypeClass.LINT: return 17;
				case TypeClass.ULINT: return 18;
				case TypeClass.LWORD: return 19;
				case TypeClass.BIT: return 21;
				// Every unlisted class, such as WSTRING or LTIME, shares code 20, so it cannot be
				// told apart when decoded.
				default: return 20;
			}
		}


		/// <summary>
		/// These fields are parsed in textual order on first use of the class, so the language
		/// model manager must be available then; an exception from ParseType surfaces as a
		/// TypeInitializationException.
		/// </summary>
		static readonly public ICompiledType BoolType = ParseType( "BOOL" );
		static readonly public ICompiledType StringType = ParseType( "STRING" );
		static readonly public ICompiledType WStringType = ParseType( "WSTRING" );
		static readonly public ICompiledType ByteType = ParseType( "BYTE" );
		static readonly public ICompiledType USintType = ParseType( "USINT" );
		static readonly public ICompiledType WordType = ParseType( "WORD" );
		static readonly public ICompiledType UIntType = ParseType( "UINT" );
		static readonly public ICompiledType DWordType = ParseType( "DWORD" );
		static readonly public ICompiledType UDIntType = ParseType( "UDINT" );
		static readonly public ICompiledType LWordType = ParseType( "LWORD" );
		static readonly public ICompiledType ULIntType = ParseType( "ULINT" );
		static readonly public ICompiledType SintType = ParseType( "SINT" );
		static readonly public ICompiledType IntType = ParseType( "INT" );
		static readonly public ICompiledType DIntType = ParseType( "DINT" );
		static readonly public ICompiledType LIntType = ParseType( "LINT" );
		static readonly public ICompiledType RealType = ParseType( "REAL" );
		static readonly public ICompiledType LRealType = ParseType( "LREAL" );
		static readonly public ICompiledType TimeType = ParseType( "TIME" );
		static readonly public ICompiledType DateType = ParseType( "DATE" );
		static readonly public ICompiledType LTimeType = ParseType( "LTIME" );
		static readonly public ICompiledType TimeOfDayType = ParseType( "TOD" );
		static readonly public ICompiledType BitType = ParseType( "BIT" );
		static readonly public ICompiledType DateAndTimeType = ParseType( "DT" );


		/// <summary>
		/// Returns the type for recipes of a given type code, or null if there is no type for the type code.
		/// </summary>
		/// <param name="iTypeCode">A type code.</param>
		/// <returns>The type.</returns>
		internal static IType GetTypeFromRecipesTypeCode( Int32 iTypeCode )
		{
			// Inverse of GetRecipesTypeCode: GetRecipesTypeCode(TypeClass.DINT) gives 4, and 4
			// returns DIntType here. Code 20 and any unknown code return null.
			switch( iTypeCode )
			{
				case 0: return BoolType;
				case 1: return IntType;
				case 2: return ByteType;
				case 3: return WordType;
				case 4: return DIntType;
				case 5: return DWordType;
				case 6: return RealType;
				case 7: return TimeType;
				case 8: return StringType;
				case 9: return SintType;
				case 10: return USintType;
				case 11: return UIntType;
				case 12: return UDIntType;
				case 13: return DateType;
				case 14: return TimeOfDayType;
				case 15: return DateAndTimeType;
				case 16: return LRealType;
				case 17: return LIntType;
				case 18: return ULIntType;
				case 19: return LWordType;
				case 21: return BitType;
				default: return null;
			}
		}

		/// <summary>
		/// Returns the default init value for base types.
		/// </summary>
		/// <param name="tc">Base type.</param>
		/// <returns>Value of the default init for types.</returns>
		internal static object GetDefaultInitValue( TypeClass tc )
		{
			switch( tc )
			{
				case TypeClass.BIT:
				case TypeClass.BOOL:
					// Values are boxed: bool false, double 0 for both real types, an empty string
					// for both string types.
					return false;
				case TypeClass.LREAL:
				case TypeClass.REAL:
					return ( double )0;
				case TypeClass.STRING:
				case TypeClass.WSTRING:
					return string.Empty;
				default:
					// All other classes, including TIME, DATE and the 64-bit integers, receive a
					// boxed Int32 zero.
					return 0;
			}
		}
		#region Parse type declaration
		/// <summary>
		/// Covers WSTRING and LTIME too, which have no recipe code; non-scalar classes return null.
		/// </summary>
		static public ICompiledType GetScalarTypeByTypeClass( TypeClass tc )
		{
			switch( tc )
			{
				case TypeClass.BOOL: return BoolType;
				case TypeClass.BIT: return BitType;
				case TypeClass.STRING: return StringType;
				case TypeClass.WSTRING: return WStringType;
				case TypeClass.BYTE: return ByteType;
				case TypeClass.USINT: return USintType;
				case TypeClass.WORD: return WordType;
				case TypeClass.UINT: return UIntType;
				case TypeClass.DWORD: return DWordType;
				case TypeClass.UDINT: return UDIntType;
				case TypeClass.LWORD: return LWordType;
				case TypeClass.ULINT: return ULIntType;
				case TypeClass.SINT: return SintType;
				case TypeClass.INT: return IntType;
				case TypeClass.DINT: return DIntType;
				case TypeClass.LINT: return LIntType;
				case TypeClass.REAL: return RealType;
				case TypeClass.LREAL: return LRealType;
				case TypeClass.TIME: return TimeType;
				case TypeClass.DATE: return DateType;
				case TypeClass.LTIME: return LTimeType;
				case TypeClass.TOD: return TimeOfDayType;
				case TypeClass.DT: return DateAndTimeType;
				default: return null;
			}
		}

		static public ICompiledType ParseType( string stType )
		{
			if( stType == null ) throw new ArgumentNullException( "stType" );
			// Scanner flags are all false here, unlike the identifier check in Common; the parser
			// then reads stType as a type declaration.
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( stType, false, false, false, false );
			IParser2 parser = ( IParser2 )SystemInstances.LanguageModelMgr.CreateParser( scanner );
			return parser.ParseTypeDeclaration();
		}
		#endregion
	}

}
