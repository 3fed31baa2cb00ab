using System;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.LanguageModel;
using ACH;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core;
using ACH.Helpers;
using ILib = PELTELOR.ElreVia.Core.LanguageModel;

namespace ApplicationComposerAlarmGenerator
{
	/// <summary>
	/// Utility class that prepares expressions:
	/// - variables are made accessible
	/// - constants are replaced by their values
	/// </summary>
	public class AlarmExpressionPreparer : AlarmStandardVisitor
	{
		/// <summary>
		/// Project from which the device alarms are taken
		/// </summary>
		private int m_nProj;
		/// <summary>
		/// Instance of the generator that hosts the alarm configurator, may be null if device alarms
		/// </summary>
		private IModuleInstance m_Inst;
		/// <summary>
		/// Declared parameter in the top level function block that has to be called
		/// </summary>
		private IMDecl m_MDecl;
		/// <summary>
		/// The expression to be prepared
		/// </summary>
		private string m_stExpr;
		/// <summary>
		/// Construct it
		/// </summary>
		/// <param name="nProj">the project from which the device alarms are taken</param>
		/// <param name="inst">the alarm configurator instance (may be null, in this case it's function field)</param>
		/// <param name="mdecl">The function block implementation of the assessment function block</param>
		/// <param name="stExpr">The expression to be prepared</param>
		public AlarmExpressionPreparer(int nProj, IModuleInstance inst, IMDecl mdecl, string stExpr)
		{
			// Start as OK, because visits can only clear the flag and the base class never sets
			// it.
			m_bOK = true;
			m_stError = "";
			m_MDecl = mdecl;
			m_stExpr = stExpr;
			m_Inst = inst;
			m_nProj = nProj;
		}
		/// <summary>
		/// the prepared expression
		/// </summary>
		public string PreparedExpression
		{
			get { return m_stExpr; }
		}
		/// <summary>
		/// Prepare variable
		/// </summary>
		/// <param name="variable">variable expression</param>
		public override void visit(IVariableExpression variable)
		{
			ConvertExpression(variable);
		}
		/// <summary>
		/// Prepare index access
		/// </summary>
		/// <param name="indexaccess">index access</param>
		public override void visit(IIndexAccessExpression indexaccess)
		{
			ConvertExpression(indexaccess);
		}
		/// <summary>
		/// Prepare compo access
		/// </summary>
		/// <param name="compo">Compo access</param>
		public override void visit(ICompoAccessExpression compo)
		{
			ConvertExpression(compo);
		}
		/// <summary>
		/// Prepare accessors, hand over constant expressions or
		/// make globals accessible for the functionblock
		/// </summary>
		/// <param name="expr">The expression to be converted</param>
		public void ConvertExpression(IExpression expr)
		{
			// The node's source text is the key for both the lookup and the textual replacement in
			// m_stExpr.
			string stExpr = ((IExprement)expr).ToString();		// access to the text expression
			// try to parse an instance path
			IInstanceAccess instacc = ParseInstanceAccess(stExpr);
			// find the variable
			if (ACH.CH.FindVar(m_MDecl.ImplementedBy, instacc) == null)
			{ // variable or constant not found, constant?
				// Anything not found as a variable of the implementing block is tried as a
				// constant. Null means it is neither.
				string stReplacement = EvaluateConstantExpression(stExpr, m_MDecl);
				if (stReplacement == null)
				{
					m_stError = String.Format(Strings.Err_NotSupportedVariableOrConstant_1, stExpr);
					m_bOK = false;
				}
				else
				{
					// For example, if "x > MAXV" is the expression and MAXV evaluates to 10, the
					// text becomes "x > 10".
					m_stExpr = ReplaceWhole(m_stExpr, ((IExprement)expr).ToString(), stReplacement);
				}
				// Return here so that a replaced constant is never also prefixed with the instance
				// path.
				return;
			}
			// Without an instance, such as for device alarms, found variables are left as written.
			if (m_Inst != null)
			{
				string stAddress = GeneratorHelpers.GetInstFBPath(ModuleHelpers.GetModuleRepository(), m_Inst, true);
				// For example, "bAlarm" with the instance path "App.Inst" becomes
				// "App.Inst.bAlarm".
				m_stExpr = ReplaceWhole(m_stExpr, ((IExprement)expr).ToString(), stAddress + "." + ((IExprement)expr).ToString());
			}
		}
		/// <summary>
		/// Replaces only occurrences of key that stand as a whole identifier and are not
		/// already qualified by a preceding '.'
		/// </summary>
		private static string ReplaceWhole(string text, string key, string replacement)
		{
			if (key.Length == 0)
				return text;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int start = 0;
			int pos;
			while ((pos = text.IndexOf(key, start, StringComparison.Ordinal)) >= 0)
			{
				int end = pos + key.Length;
				bool bBefore = pos == 0 || !(Char.IsLetterOrDigit(text[pos - 1]) || text[pos - 1] == '_' || text[pos - 1] == '.');
				bool bAfter = end >= text.Length || !(Char.IsLetterOrDigit(text[end]) || text[end] == '_');
				sb.Append(text, start, pos - start);
				if (bBefore && bAfter)
				{
					sb.Append(replacement);
					start = end;
				}
				else
				{
					sb.Append(text[pos]);
					start = pos + 1;
				}
			}
			sb.Append(text, start, text.Length - start);
			return sb.ToString();
		}
		/// <summary>
		/// Useful helper to parse an instance path
		/// </summary>
		/// <param name="str">The string to be parsed</param>
		/// <returns>null or the instance path</returns>
		public static IInstanceAccess ParseInstanceAccess(string str)
		{	// try to parse an instance path
			IDefType deftypeinstpath = ACH.TF.GetDefTypeInstancePath();
			IParserArgs args = ACH.SF.CreateParserArgs(str);
			object parseresult;
			// Null is returned both when parsing fails and when the result is not an instance
			// access.
			if (deftypeinstpath.Parse(args, out parseresult)) return (parseresult as IInstanceAccess);
			return null;
		}
		/// <summary>
		/// Useful helper to evaluate a constant
		/// </summary>
		/// <param name="stExpr">The expression to be evaluated expression</param>
		/// <param name="mdecl">The context in which the evaluation takes place</param>
		/// <returns>null or the evaluated string</returns>
		public static string EvaluateConstantExpression(string stExpr, IMDecl mdecl)
		{
			// The context is built from the position of the implementing block, so constants are
			// resolved as seen from that object.
			IConstantEvaluator evaluator = PCU.CreateConstantEvaluator(PCU.CreateContext3(mdecl.ImplementedBy.Pos.ProjectHandle, mdecl.ImplementedBy.Pos.ProjectHandle, mdecl.ImplementedBy.Pos.ObjectGuid, PCU.CreateLibInfo()));
			ILib.ILiteralValue lv = null;
			try
			{
				lv = evaluator.Evaluate(stExpr); // Evaluate the expression
				// If the expression is no constant, the constant evaluator gets lost
			}
			catch
			{
				// Any exception from the evaluator counts as "not a constant" rather than
				// propagating.
				lv = null;
			}
			if (lv == null)
				return null; // evaluation is wrong
			// Get the discovered value
			ILib.IConverterToIEC3 converter = (ILib.IConverterToIEC3)LMM.GetConverterToIEC(true, true, ILib.DisplayMode.Decimal);
			// Numbers are formatted in decimal: floats as LREAL, signed values as DINT, unsigned
			// values as UDINT. Other literal kinds fall through to null, which the caller reports
			// as unsupported.
			switch (lv.KindOf)
			{
				case PELTELOR.ElreVia.Core.LanguageModel.KindOfLiteral.STRING:
					return lv.String;
				case KindOfLiteral.BOOL:
					return converter.GetBoolean(lv.Bool);
				case KindOfLiteral.FLOAT:
					return converter.GetReal(lv.Float, ILib.TypeClass.LReal);
				case KindOfLiteral.SIGNED:
					return converter.GetInteger(lv.SignedLong, ILib.TypeClass.DInt);
				case KindOfLiteral.UNSIGNED:
					return converter.GetInteger(lv.UnsignedLong, ILib.TypeClass.UDInt);
			}
			return null;
		}
	}
}
