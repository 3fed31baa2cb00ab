/*
 * Decides whether a string can be a hotkey canonical name: null throws, empty or
 * underscore-bounded names fail, a lone digit passes, and otherwise the name plus "_A" must scan
 * as one identifier token followed by the end token.
 */
namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{
	using System;
	using PELTELOR.ElreVia.Core.LanguageModel;

	internal static class HotkeyUtils
	{
		public static bool IsValidHotkeyCanonicalName(string stName)
		{
			if (stName == null)
				throw new ArgumentNullException("stName");

			if (string.Empty == stName)
				return false;

			if (stName.StartsWith("_") || stName.EndsWith("_"))
				return false;

			if (1 == stName.Length && char.IsDigit(stName[0]))
				return true;

			stName += "_A";

			IScanner scanner = ElreVia.Core.SystemInstances.LanguageModelMgr.CreateScanner(stName, true, true, true, true);
			IToken token;
			if (TokenType.Identifier == scanner.GetNext(out token) &&
				TokenType.End == scanner.GetNext(out token))
			{
				return true;
			}

			return false;
		}
	}
}
