/*
 * Decides whether an expression text is a literal constant rather than a variable path, and
 * returns its value and type class. Cheap textual checks select candidates, then the IEC converter
 * parses the literal, and any exception from it counts as not constant.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using System;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;

namespace PELTELOR.ElreVia.VisuGenerated.Online
{
	internal sealed class ConstantChecker
	{
		private ConstantChecker()
		{
		}

		internal static bool IsConstant(string stInstancePath, out object value)
		{
			TypeClass tc = TypeClass.BOOL;
			return IsConstant(stInstancePath, out value, out tc);
		}

		internal static bool IsConstant(string stInstancePath, out object value, out TypeClass typeClass)
		{
			value = null;
			typeClass = TypeClass.BOOL;
			bool bIsConstant = false;

			// Examples: TRUE matches case-insensitively, 'abc' starts with a quote, INT#5 has a #
			// after the first character, and 42 passes the integer check.
			if (IsPossibleIntegerConstant(stInstancePath) ||
				IsPossibleStringConstant(stInstancePath) ||
				IsPossibleTypedConstant(stInstancePath) ||
				IsPossibleFloatingPointConstant(stInstancePath) ||
				IsPossibleBooleanConstant(stInstancePath))
			{
				try
				{
					_converterFromIEC.GetLiteralValue(stInstancePath, ref value, ref typeClass);
					bIsConstant = (null != value);
					// For an enumeration value the type class is replaced by the class of the
					// value's resolved type when one is found.
					if (bIsConstant && typeClass == TypeClass.ENUM)
					{
						OnlineConstant onlineConstant = new OnlineConstant(value, true);
						if (null != onlineConstant.Type)
						{
							Core.LanguageModel.IType enumType = onlineConstant.Type;
							typeClass = enumType.Class;
						}
					}
				}
				catch
				{
					bIsConstant = false;
				}
			}
			return bIsConstant;
		}

		private static bool IsPossibleBooleanConstant(string stInstancePath)
		{
			return stInstancePath.ToLowerInvariant().Equals("true") || stInstancePath.ToLowerInvariant().Equals("false");
		}

		private static bool IsPossibleIntegerConstant(string stInstancePath)
		{
			long lDummy = 0;
			return Utilities.TryParseLong(stInstancePath, out lDummy);
		}

		private static bool IsPossibleFloatingPointConstant(string stInstancePath)
		{
			double dDummy = 0;
			return Utilities.TryParseDouble(stInstancePath, out dDummy);
		}

		private static bool IsPossibleStringConstant(string stInstancePath)
		{
			return stInstancePath.StartsWith("'") || stInstancePath.StartsWith("\"");
		}

		private static bool IsPossibleTypedConstant(string stInstancePath)
		{
			return stInstancePath.IndexOf("#") > 0;
		}

		/// <summary>
		/// Fetched once when the type is initialized and shared by every call.
		/// </summary>
		private static IConverterFromIEC _converterFromIEC = LanguageModelManagerAccess.ConverterFromIEC;
	}
}
