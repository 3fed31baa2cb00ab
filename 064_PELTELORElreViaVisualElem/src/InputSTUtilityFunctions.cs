/*
 * Runs three ST dialog helpers (CheckedAppend, CheckedBack and CheckedChangeSign) in the host
 * against online variable references instead of on the controller. IsInputSTFunction recognizes
 * such a call from its printed text. CheckFunctionCall and the public DoFunctionCall walk a flat
 * array of input variables and move a shared ref position past 5, 3 or 4 slots per call, so the
 * array must be laid out in the same order in which the calls are walked. The private
 * DoFunctionCall reads the slot values, applies the matching string edit and writes the results
 * back only to local visualization variables. GetStringLiteralValue renders a literal expression
 * as text.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisuGenerated;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem
{
	internal abstract class InputSTUtilityFunctions
	{
		/// <summary>
		/// Password mode adds one mask character per append call, not one per appended character,
		/// so appending "ab" adds a single "*".
		/// </summary>
		private static readonly String PASSWORD_CHAR = "*";
        private static readonly String MINUS_CHAR = "-";

        /// <summary>
        /// Matches on the exact printed text, so the arguments must be named stOutputValue,
        /// stVariableValue and bInit. Back is compared as a whole because it takes no further
        /// arguments. Append and ChangeSign are matched by prefix, which leaves room for their
        /// extra arguments.
        /// </summary>
        public static bool IsInputSTFunction(ICallExpression callExpression)
        {
            String stCall = callExpression.ToString();
            return stCall.Equals("VisuDlg_CheckedBack(stOutputValue, stVariableValue, bInit)")
                || stCall.StartsWith("VisuDlg_CheckedAppend(stOutputValue, stVariableValue, bInit")
                || stCall.StartsWith("VisuDlg_CheckedChangeSign(stOutputValue, stVariableValue, bInit");
        }

        /// <summary>
        /// Returns false if any of the nCount slots starting at iStartIndex has no online
        /// reference. Every slot is scanned with no early exit. iStartIndex is taken by ref but
        /// never changed here. A range that runs past the array end throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static bool CheckParameters(IInputVariable[] variables, int nCount, ref int iStartIndex)
        {
            bool bReturning = true;
            for (int i = 0; i < nCount; i++)
            {
                if (variables[iStartIndex + i].OnlineVarRef == null)
                {
                    bReturning = false;
                }
            }
            return bReturning;
        }

        /// <summary>
        /// Advances iPos by the callee's slot count even when the check fails, so later calls stay
        /// aligned. An unknown callee leaves iPos unchanged and returns false. Example: starting at
        /// 0, Append then Back checks slots 0–4, then 5–7, and ends at 8.
        /// </summary>
        public static bool CheckFunctionCall(ICallExpression callExpression, IInputVariable[] variables, ref int iPos)
        {
            bool bReturning = false;
            if (callExpression.Callee.ToString().Equals("VisuDlg_CheckedAppend"))
            {
                if (CheckParameters(variables, 5, ref iPos)) bReturning = true;
                iPos += 5;
            }
            else if (callExpression.Callee.ToString().Equals("VisuDlg_CheckedBack"))
            {
                if (CheckParameters(variables, 3, ref iPos)) bReturning = true;
                iPos += 3;
            }
            else if (callExpression.Callee.ToString().Equals("VisuDlg_CheckedChangeSign"))
            {
                if (CheckParameters(variables, 4, ref iPos)) bReturning = true;
                iPos += 4;
            }
            return bReturning;
        }

        /// <summary>
        /// Slot layout from iPos: output text, variable text and init flag, then the password flag
        /// (iParameters &gt; 3) and the text to append (iParameters &gt; 4). The password flag
        /// counts as set when it is a true boolean or its value prints as "1".
        /// </summary>
        private static void DoFunctionCall(IIntegratedVisuInputActionExecuteArguments arguments, string stFunctionCall, IInputVariable[] variables, int iPos, int iParameters)
        {
            IOnlineVarRef pIovrSource = variables[iPos].OnlineVarRef;
            IOnlineVarRef pIovrDestination = variables[iPos + 1].OnlineVarRef;
            IOnlineVarRef pIovrBool = variables[iPos + 2].OnlineVarRef;
            // This is an unboxing cast: the init slot must hold a bool, otherwise it throws
            // InvalidCastException, or NullReferenceException when the value is null.
            bool pbBool = (bool)pIovrBool.Value;
            bool pbPassword = false;
            if (iParameters > 3)
            {
                object obPassword = variables[iPos + 3].OnlineVarRef.Value;
                pbPassword = obPassword is bool ? (bool)obPassword : obPassword.ToString().Equals("1");
            }
            String pstToAppend = String.Empty;
            if (iParameters > 4)
            {
                pstToAppend = (String)variables[iPos + 4].OnlineVarRef.Value;
            }
            // The source slot feeds stOutputValue (the displayed text) and the destination slot
            // feeds stVariableValue (the entered value) of the helpers below.
            String pstSource = (String)pIovrSource.Value;
            String pstDestination = (String)pIovrDestination.Value;

            // An unknown name runs no edit, but the unchanged values are still written back below.
            if (stFunctionCall.Equals("VisuDlg_CheckedAppend"))
            {
                VisuDlg_CheckedAppend(ref pstSource, ref pstDestination, ref pbBool, pbPassword, pstToAppend);
            }
            else if (stFunctionCall.Equals("VisuDlg_CheckedBack"))
            {
                VisuDlg_CheckedBack(ref pstSource, ref pstDestination, ref pbBool);
            }
            else if (stFunctionCall.Equals("VisuDlg_CheckedChangeSign"))
            {
                VisuDlg_CheckedChangeSign(ref pstSource, ref pstDestination, ref pbBool, pbPassword);
            }

            // Only references backed by a local visualization variable are written. For any other
            // kind of reference, this method stores the edited strings nowhere.
            if (pIovrSource is ILocalVisualizationVarRef)
            {
                ((ILocalVisualizationVarRef)pIovrSource).Variable.WriteValueAsString(pstSource, arguments.GeneratedVisualizationInstance.GlobalContext);
            }
            if (pIovrDestination is ILocalVisualizationVarRef)
            {
                ((ILocalVisualizationVarRef)pIovrDestination).Variable.WriteValueAsString(pstDestination, arguments.GeneratedVisualizationInstance.GlobalContext);
            }
            if (pIovrBool is ILocalVisualizationVarRef)
            {
                ((ILocalVisualizationVarRef)pIovrBool).Variable.WriteValue(pbBool, arguments.GeneratedVisualizationInstance.GlobalContext);
            }
        }

        /// <summary>
        /// Uses the same slot counts as CheckFunctionCall and the private overload's layout, so all
        /// three must change together. The edit runs only when every slot is bound, but iPos
        /// advances either way.
        /// </summary>
        public static void DoFunctionCall(IIntegratedVisuInputActionExecuteArguments arguments, ICallExpression callExpression, IInputVariable[] variables, ref int iPos)
        {
            if (callExpression.Callee.ToString().Equals("VisuDlg_CheckedAppend"))
            {
                if (CheckParameters(variables, 5, ref iPos)) DoFunctionCall(arguments, callExpression.Callee.ToString(), variables, iPos, 5);
                iPos += 5;
            }
            else if (callExpression.Callee.ToString().Equals("VisuDlg_CheckedBack"))
            {
                if (CheckParameters(variables, 3, ref iPos)) DoFunctionCall(arguments, callExpression.Callee.ToString(), variables, iPos, 3);
                iPos += 3;
            }
            else if (callExpression.Callee.ToString().Equals("VisuDlg_CheckedChangeSign"))
            {
                if (CheckParameters(variables, 4, ref iPos)) DoFunctionCall(arguments, callExpression.Callee.ToString(), variables, iPos, 4);
                iPos += 4;
            }
        }

        /// <summary>
        /// Evaluates the expression as a literal against the global signatures and formats it as
        /// text. Kinds not listed in the switch return an empty string. Strings come back quoted,
        /// for example abc becomes 'abc'.
        /// </summary>
        public static String GetStringLiteralValue(IExpression expr)
        {
            var lModel = SystemInstances.LanguageModelMgr.GlobalSignatures(false);
            ILiteralValue pValue = expr.Literal(lModel);
            object obValue = null;
            switch (pValue.KindOf)
            {
                case KindOfLiteral.cBOOL:
                    obValue = pValue.Bool;
                    break;
                case KindOfLiteral.cDOUBLE:
                    obValue = pValue.Float;
                    break;
                case KindOfLiteral.cINTEGER:
                    obValue = pValue.SignedLong;
                    break;
                case KindOfLiteral.cSTRING:
                    // Only a string that is exactly one quote or one dollar sign is escaped, so '
                    // becomes '$''. Longer strings are wrapped unchanged, so it's becomes 'it's'.
                    if (pValue.String == "'" || pValue.String == "$")
                    {
                        obValue = String.Format("'${0}'", pValue.String);
                    }
                    else
                    {
                        obValue = String.Format("'{0}'", pValue.String);
                    }
                    break;
                case KindOfLiteral.cUNSIGNED:
                    obValue = pValue.UnsignedLong;
                    break;
            }
            if (obValue != null)
            {
                return obValue.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// While the init flag is set, the next edit starts from empty output and value texts and
        /// clears the flag, so later edits build on the accumulated text.
        /// </summary>
        private static void DialogCheckInit(ref String stOutputValue, ref String stVariableValue, ref bool bInit)
        {
            if (bInit)
            {
                stOutputValue = String.Empty;
                stVariableValue = String.Empty;
                bInit = false;
            }
        }

        /// <summary>
        /// The value always grows by stToAppend. In plain mode the display then mirrors the value:
        /// value "12" plus "3" gives "123" for both. In password mode the display only gains one
        /// mask character: "**" becomes "***". Always returns true.
        /// </summary>
        public static bool VisuDlg_CheckedAppend(ref String stOutputValue, ref String stVariableValue, ref bool bInit, bool bPassword, String stToAppend)
        {
            DialogCheckInit(ref stOutputValue, ref stVariableValue, ref bInit);

            stVariableValue += stToAppend;
            if (bPassword)
            {
                stOutputValue += PASSWORD_CHAR;
            }
            else
            {
                stOutputValue = stVariableValue;
            }
            return true;
        }

        /// <summary>
        /// Drops the last character of the value and of the display independently. An empty string
        /// stays empty, and nothing else is checked. Always returns true.
        /// </summary>
        public static bool VisuDlg_CheckedBack(ref String stOutputValue, ref String stVariableValue, ref bool bInit)
        {
            DialogCheckInit(ref stOutputValue, ref stVariableValue, ref bInit);

            if (stVariableValue.Length > 0)
            {
                stVariableValue = stVariableValue.Remove(stVariableValue.Length - 1);
            }
            if (stOutputValue.Length > 0)
            {
                stOutputValue = stOutputValue.Remove(stOutputValue.Length - 1);
            }
            return true;
        }

        /// <summary>
        /// Toggles a leading minus on the value: "5" becomes "-5" and "-5" becomes "5". An empty
        /// value is left unchanged. In password mode a mask character is removed from the front or
        /// appended instead of copying the value. Always returns true.
        /// </summary>
        public static bool VisuDlg_CheckedChangeSign(ref String stOutputValue, ref String stVariableValue, ref bool bInit, bool bPassword)
        {
            DialogCheckInit(ref stOutputValue, ref stVariableValue, ref bInit);

            if (stVariableValue.Length > 0)
            {
                if (stVariableValue[0] == '-')
                {
                    stVariableValue = stVariableValue.Remove(0, 1);
                    if (bPassword)
                    {
                        stOutputValue = stOutputValue.Remove(0, 1);
                    }
                }
                else
                {
                    stVariableValue = MINUS_CHAR + stVariableValue;
                    if (bPassword)
                    {
                        stOutputValue += PASSWORD_CHAR;
                    }
                }
            }
            // In plain mode the display is set from the value, even when the value was empty.
            if (!bPassword)
            {
                stOutputValue = stVariableValue;
            }
            return true;
        }
    }
}
