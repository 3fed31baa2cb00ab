/*
 * Static helpers for the language model manager: building a parser over an expression text and
 * fetching the converters between values and IEC text.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisuGenerated.PluginAccess
{
	internal sealed class LanguageModelManagerAccess
	{
		internal static IParser2 CreateParser2(string stExpression)
		{
			return CreateParser2(stExpression, false);
		}

		internal static IParser2 CreateParser2(string stExpression, bool bAllowMultipleUnderlines)
		{
			IScanner newScanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpression, false, false, false, false);
			newScanner.AllowMultipleUnderlines = bAllowMultipleUnderlines;
			// The as cast yields null when the created parser does not implement IParser2.
			return SystemInstances.LanguageModelMgr.CreateParser(newScanner) as IParser2;
		}

		internal static IConverterToIEC ConverterToIEC
		{
			get
			{
				// Requested from the manager on each access, with display mode ST.
				return SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.DISPLAY_ST);
			}
		}

		// constructor
		private LanguageModelManagerAccess()
		{

		}

		internal static IConverterFromIEC ConverterFromIEC
		{
			get
			{
				return SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			}
		}
	}
}
