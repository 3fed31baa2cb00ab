using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	internal static class StylesNamedObjectsHelper
	{
		private const string NamedObjectPrefix = "g__VisuStyle__NamedObject__";

		/// <summary>
		/// Name of the global variable list containing the named objects.
		/// </summary>
		internal const string GVLName = "Visu__NamedStyles";

		internal static string GetNamedObjectIdentifier(string stName, bool bQualified)
		{
#if DEBUG
			Debug.Assert(!string.IsNullOrEmpty(stName), "!string.IsNullOrEmpty(stName)");
#endif
			StringBuilder sb = new StringBuilder(stName.Length);
			if (bQualified)
			{
				sb.Append("Visu__NamedStyles.");
			}
			sb.Append(NamedObjectPrefix);
			sb.Append(EscapeIdent(stName));
			return sb.ToString();
		}

		internal static IExpression GetNamedObjectIdentifierExpr(string name, bool qualified, LanguageModelHelper lmHelp)
		{
#if DEBUG
			Debug.Assert(!string.IsNullOrEmpty(name), "!string.IsNullOrEmpty(name)");
			Debug.Assert(lmHelp != null, "lmHelp != null");
#endif
			string varName = EscapeIdent(NamedObjectPrefix + name);
			if (qualified)
			{
				return lmHelp.Builder.CreateCompoAccessExpression(null, lmHelp.CreateVarExpr(GVLName), lmHelp.CreateVarExpr(varName));
			}
			return lmHelp.CreateVarExpr(varName);
		}

		/// <summary>Create a valid identifier for the given string.</summary>
		private static string EscapeIdent(string st)
		{
#if DEBUG
			Debug.Assert(st != null, "st != null");
#endif
			StringBuilder sb = new StringBuilder(st.Length);
			foreach (char c in st)
			{
				if (IsCharAllowedInIdentifiers(c))
				{
					sb.Append(c);
				}
				else
				{
					sb.Append(GetEscapedChar(c));
				}
			}
			return sb.ToString();
		}

		private static bool IsCharAllowedInIdentifiers(char c)
		{
			return c >= '0' && c <= '9' || c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c == '_';
		}

		private static string GetEscapedChar(char c)
		{
			return "ESC" + (int)c;
		}
	}
}
