using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// Provides instruction list language snippet for generation
	/// </summary>
	public class ILLanguageSnippetProvider
	{
        /// <summary>
        /// Receives the generated structured text; on a hover stop it is cleared and holds only the
        /// accumulator preview.
        /// </summary>
        private LStringBuilder _sbSnippet;
        private INetworkWithIL _inwil;
        private NWLImplicitVariablesGenerator _implVarGen;
        private INWLImplementationObject _implObj;
        private string _stActionName;
        private bool _bPositionPragmas;
        private bool _bImplicitVars;
        /// <summary>
        /// Holds the outer expression while a bracketed IL sub-expression such as "AND(" is open;
        /// popped again on a line with prefix ")".
        /// </summary>
        private LStack<ILStackEntry> _stack = new LStack<ILStackEntry>();
        private LList<string> _warnings = new LList<string>();
        /// <summary>
        /// -1 never equals a line index, so by default the whole network is generated and no hover
        /// preview is returned.
        /// </summary>
        private int _iLineNum = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sb">The string builder to save the snippet</param>
        /// <param name="inwil">INetworkWithIL interface</param>
        /// <param name="implObj">Non-graphic implementation object</param>
        /// <param name="bPositionPragmas">Positon pragmas should be generated</param>
        /// <param name="bImplicitVars">Implicit variables generation enabled</param>
        public ILLanguageSnippetProvider(LStringBuilder sb, INetworkWithIL inwil, 
                            INWLImplementationObject implObj, bool bPositionPragmas, bool bImplicitVars)
		{
			_sbSnippet = sb;
			_inwil = inwil;
            _implObj = implObj;
            
            //Either object or Transition
            if (_implObj != null && _implObj.OwnerObject != null)
            {
                // Only actions give implicit variable names an action prefix; for a transition, or
                // when there is no owner, the name stays null and the prefix is empty.
                if (typeof(IActionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
                    _stActionName = _implObj.OwnerObject.MetaObject.Name;
                else
                    _stActionName = null;
            }

            _bPositionPragmas = bPositionPragmas;
            _bImplicitVars = bImplicitVars;
		}

        /// <summary>
        /// Line at which the generation stops and only the hover preview is returned
        /// </summary>
        public int StopLine
        {
            get { return _iLineNum; }
            set { _iLineNum = value; }
        }
		
		/// <summary>
		/// Generate snippet for code generation
		/// </summary>
        public void GenerateSnippet()
		{
			// stSTCode is the current accumulator expression. stContinuousAssignment holds the
			// last assignment text. When both are the same string, the accumulator was stored, so
			// JMP, RET, CAL and the network end give no "no effect" warning.
			string stSTCode = null;
			string stCalledFunction = null;
			string stContinuousAssignment = null;
			string stInfixOperator = null;
            string stHoverSnippet = null;
            bool bCallBracket = false;
			bool bEntryAssignment = false;
			bool bReuseAccu = false;
            bool bSuppressAssignment = false;

			string stLastCallPragma = null;

            // _implVarGen exists only when implicit variables are enabled, and every use of it is
            // guarded by _bImplicitVars first.
            if (_bImplicitVars)
                _implVarGen = new NWLImplicitVariablesGenerator(_inwil, _implObj);

			// Used only to test whether an operator scans as an identifier.
			IScanner tokenizer = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);

            for (int i = 0; i < _inwil.ILLineCount; i++)
			{
				IILStatement ilLine = _inwil.GetILLine(i);
				string stOper = string.Empty;
				string stZielRef = string.Empty;
                string stPreOpPragma = GetPositionPragma(ilLine);
                string stOpdPragma = GetPositionPragma(ilLine.Operand);
					
				if (ilLine.Operator != null)
					stOper = ilLine.Operator.ToUpperInvariant().Trim();
				if (ilLine.Operand != null && ilLine.Operand.OperandExpr != null)
					stZielRef = ilLine.Operand.OperandExpr.Trim();
				
				//Verify if need bracket for expression
				if (Common.BracketsRequired(stZielRef))
					stZielRef = "(" + stZielRef + ")";

                // bEntryAssignment is still set from an earlier STN. In these compiler version
                // ranges, a following ST wraps that chained assignment in NOT once more, and a
                // following STN uses it without adding NOT.
                if (bEntryAssignment && stContinuousAssignment != null
                    && ((Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_1_40 && Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_3_2_0)
                    || Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_0_0))
                    bReuseAccu = true;
                else
                    bReuseAccu = false;

				//Continuously remember the assignment until overwritten, so we can complain later if something is assigned after the assignment
                if (!string.IsNullOrEmpty(stOper) || !Common.IsEmptyStatement(ilLine))
                {
                    // LD and LDN start a new accumulator, so the previous one is written out as a
                    // statement of its own first.
                    if ((stOper == "LD") || (stOper == "LDN"))
                    {
                        bool bEmptyBeforeWarningNeeded = false;
                        // Looks ahead to the next line that is not empty. Empty lines left by the
                        // editor's insert feature are skipped, and only a directly following LD or
                        // LDN makes this load useless.
                        int iLinesRemaining = 1;

                        //if there is no more line behind this one it is not a problem, that this
                        //doesnt produce a warning
                        while (i + iLinesRemaining < _inwil.ILLineCount)
                        {
                            //there is a bug in 3.4.2.x compiler. if a LD is in the last line 
                            //the IL editor removes the line in the IL editor, so we dont have to check it.
                            //That check just createse in error in the output line in 3.4.2.x
                            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_2_0 &&
                                _inwil.ILLineCount <= i + iLinesRemaining)
                                break;

                            // The index is read first and then incremented, so the scan resumes
                            // after this line on the next pass.
                            IILStatement nextLine = _inwil.GetILLine(i + iLinesRemaining++);
                            string stNextOper = "";

                            //the IL editor inserts empty lines when the insert feature is used
                            //skip them for the check
                            if (nextLine.Operator != null)
                                stNextOper = nextLine.Operator.ToUpperInvariant().Trim();

                            if (string.IsNullOrEmpty(stNextOper) && Common.IsEmptyStatement(nextLine))
                                continue;

                            // For example, "LD a", an empty line, then "LD b" gives a warning for
                            // "LD a". This load is then dropped instead of becoming the
                            // accumulator.
                            bEmptyBeforeWarningNeeded = (stNextOper == "LD") || (stNextOper == "LDN");
                            break;
                        }
                        
                        //even though is is an error in the ElreVia compiler it doesnt respect the parameters
                        //and for example does an LD in network 1 and the corresponding ST in the next network
                        //so we also can generate now something like that without error
                        if (bEmptyBeforeWarningNeeded && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_20)
                            _sbSnippet.Append(stOpdPragma + "{ warning '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnStatementEmptyNoEffect") + "'}\r\n");
                        else
                        {
                            // An unclosed call must be reported before a new statement starts.
                            CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                            if (!String.IsNullOrEmpty(stSTCode) && !bSuppressAssignment)
                            {
                                // Writes out the previous accumulator or assignment, for example
                                // "x := a;", unless a conditional jump or return left the constant
                                // FALSE or TRUE there.
                                _sbSnippet.Append(stSTCode);
                                _sbSnippet.Append(";\r\n");
                            }

                            // A fresh load is no assignment, so an accumulator left unused after
                            // it triggers the "no effect" warning.
                            stContinuousAssignment = null;
                            stSTCode = stOpdPragma + stZielRef;
                            if (stOper == "LDN")
                                stSTCode = "NOT(" + stSTCode + ")";
                            stHoverSnippet = stSTCode;
                        }
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "ST")
                    {
                        // ST needs a loaded accumulator. Without one an error is emitted and "0"
                        // is assigned.
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);
                        if (bReuseAccu)
                            stSTCode = "NOT(" + stSTCode + ")";
                        // Both variables get the same string on purpose; their equality marks that
                        // the accumulator was stored.
                        stContinuousAssignment =
                        stSTCode = stOpdPragma + stZielRef + " := " + stSTCode;
                        bEntryAssignment = false;
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "STN")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);
                        if (bReuseAccu)				//Reload from LD or LDN, so previous function overwritten
                            stSTCode =
                            stContinuousAssignment = stOpdPragma + stZielRef + " := " + stSTCode;
                        else
                            stSTCode =
                            stContinuousAssignment = stOpdPragma + stZielRef + " := NOT(" + stSTCode + ")";
                        // Tells the next line that an STN assignment is chained in stSTCode; only
                        // ST resets it.
                        bEntryAssignment = true;
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "S")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);
                        // S= and R= are the set and reset assignments of the target language; they
                        // also count as stored accumulators.
                        stContinuousAssignment =
                        stSTCode = stOpdPragma + stZielRef + " S= " + stSTCode;
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "R")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);
                        stContinuousAssignment =
                        stSTCode = stOpdPragma + stZielRef + " R= " + stSTCode;
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "JMP" || stOper == "RET")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        // An unconditional jump or return ignores the accumulator. An unstored
                        // value is optionally saved to the implicit variable for this line before
                        // the warning.
                        if (stSTCode != stContinuousAssignment)
                        {
                            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0 &&
                                _bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ilLine.Id, 0))
                            {
                                _sbSnippet.Append(_implVarGen.Vars.GetName(_stActionName, ilLine.Id, 0) + " := " + stSTCode + ";\r\n");
                            }

                            _sbSnippet.Append(GetPositionPragma(_inwil) + "{ warning '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLILWarnNoEffect") + "'}\r\n");
                        }

                        // A pending assignment must come before the jump or RETURN, or it would
                        // never run.
                        if (stContinuousAssignment != null)
                        {
                            _sbSnippet.Append(stContinuousAssignment);
                            _sbSnippet.Append(";\r\n");
                        }
                        stContinuousAssignment = null;
                        stSTCode = null;

                        if (stOper == "RET")
                        {
                            //the RETURN statement depends on hte pragmas befor and after the original
                            //user position, so actively put the postfix pragma
                            _sbSnippet.Append(GetPositionPragma(ilLine) + "RETURN;\r\n");
                        }
                        else if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0 && string.IsNullOrEmpty(stZielRef))
                        {
                            _sbSnippet.Append(stOpdPragma + "{ error '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrJumpTargetNotSpecified") + "'}\r\n");
                        }
                        else
                        {
                            _sbSnippet.Append(GetPositionPragma(ilLine) + "JMP " + stOpdPragma + stZielRef + ";\r\n");
                        }
                        // After a jump or return there is nothing left to preview.
                        stHoverSnippet = null;
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "JMPC")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);

                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0 && string.IsNullOrEmpty(stZielRef))
                        {
                            _sbSnippet.Append(stOpdPragma + "{ error '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrJumpTargetNotSpecified") + "'}\r\n");
                        }
                        else
                        {
                            _sbSnippet.Append(GetPositionPragma(ilLine) + "JMP(" + stSTCode + ") " + stOpdPragma + stZielRef + ";\r\n");
                        }
                        stContinuousAssignment = null;
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0)
                        {
                            //the IL compiler works different regarding this operation as well. it doesnt clear the accu_for_hover,
                            //so successing syntax HoverPreview sis different as well
                            stHoverSnippet = stSTCode = "FALSE";
                            // Keeps the next LD from writing the constant FALSE or TRUE out as a
                            // statement.
                            bSuppressAssignment = true;
                        }
                        else
                        {
                            stSTCode = null;
                            stHoverSnippet = null;
                            bSuppressAssignment = false;
                        }
                    }
                    else if (stOper == "JMPCN")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);

                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0 && string.IsNullOrEmpty(stZielRef))
                            _sbSnippet.Append(stOpdPragma + "{ error '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrJumpTargetNotSpecified") + "'}\r\n");
                        else
                            _sbSnippet.Append(GetPositionPragma(ilLine) + "JMP(NOT(" + stSTCode + ")) " + stOpdPragma + stZielRef + ";\r\n");
                        stContinuousAssignment = null;
                        // The negated form: execution continues only if the condition was TRUE.
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0)
                        {
                            //the IL compiler works different regarding this operation as well. it doesnt clear the accu_for_hover,
                            //so successing syntax HoverPreview sis different as well
                            stHoverSnippet = stSTCode = "TRUE";
                            bSuppressAssignment = true;
                        }
                        else
                        {
                            stSTCode = null;
                            stHoverSnippet = null;
                            bSuppressAssignment = false;
                        }
                    }
                    else if (stOper == "RETC")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);
                        // RETC becomes "RETURN(cond);" and RETCN becomes "RETURN(NOT(cond));".
                        _sbSnippet.Append(GetPositionPragma(ilLine) + "RETURN(" + stSTCode + ");\r\n");
                        stContinuousAssignment = null;
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0)
                        {
                            //the IL compiler works different regarding this operation as well. it doesnt clear the accu_for_hover,
                            //so successing syntax HoverPreview sis different as well
                            stHoverSnippet = stSTCode = "FALSE";
                            bSuppressAssignment = true;
                        }
                        else
                        {
                            stSTCode = null;
                            stHoverSnippet = null;
                            bSuppressAssignment = false;
                        }
                    }
                    else if (stOper == "RETCN")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        stSTCode = CheckPreConditionPresent(_sbSnippet, stSTCode, ilLine);
                        _sbSnippet.Append(GetPositionPragma(ilLine) + "RETURN(NOT(" + stSTCode + "));\r\n");
                        stContinuousAssignment = null;
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0)
                        {
                            //the IL compiler works different regarding this operation as well. it doesnt clear the accu_for_hover,
                            //so successing syntax HoverPreview sis different as well
                            stHoverSnippet = stSTCode = "TRUE";
                            bSuppressAssignment = true;
                        }
                        else
                        {
                            stSTCode = null;
                            stHoverSnippet = null;
                            bSuppressAssignment = false;
                        }
                    }
                    else if (stOper == "CAL" || stOper == "CALC" || stOper == "CALCN")
                    {
                        CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
                        // Remembered so that CheckCallCorrect can put a missing-bracket error at
                        // this call if it is never closed.
                        stLastCallPragma = GetPositionPragma(ilLine);

                        if (stOper == "CALC")
                        {
                            // A CALC or CALCN without a loaded accumulator calls with the
                            // condition TRUE.
                            if (stSTCode == null)
                                stSTCode = "TRUE";
                            // For example "CALC(a, fb(" is built here. Parameters are appended
                            // later, and the closing adds "));".
                            stCalledFunction =
                                stLastCallPragma + "CALC(" + stSTCode + ", " + stOpdPragma + stZielRef + "(";
                        }
                        else if (stOper == "CALCN")
                        {
                            if (stSTCode == null)
                                stSTCode = "TRUE";
                            stCalledFunction =
                                stLastCallPragma + "CALC(NOT(" + stSTCode + "), " + stOpdPragma + stZielRef + "(";
                        }
                        else
                        {
                            //the Compiler makes this bug when a method call is at invalid position we dont reproduce here, as it didnt appear to us as a bug but as a non-nice feature
                            //for example:
                            //LD TRUE
                            //CAL LDN TRUE		<- we leave the LD TRUE   and skip the warning message, ElreVia removes the LD TRUE here

                            if (stSTCode != stContinuousAssignment)
                            {
                                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
                                {
                                    if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ilLine.Id, 0))
                                    {
                                        _sbSnippet.Append(_implVarGen.Vars.GetName(_stActionName, ilLine.Id, 0) + " := " + stSTCode + ";\r\n");
                                    }
                                }
                                _sbSnippet.Append("{ warning '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLILWarnNoEffect") + "'}\r\n");
                            }

                            if (stContinuousAssignment != null)
                            {
                                _sbSnippet.Append(stContinuousAssignment);
                                _sbSnippet.Append(";\r\n");
                                stContinuousAssignment = null;
                                stSTCode = null;
                            }
                            stCalledFunction = stOpdPragma + stZielRef + "(";
                        }

                        // A call without an open parameter list is closed at once. CALC and CALCN
                        // need one more ")" to close "CALC(".
                        if (ilLine.PostFix == ")" || ilLine.PostFix == "()" || ilLine.PostFix == "" || ilLine.PostFix == null)
                        {
                            if (stOper == "CALC" || stOper == "CALCN")
                                _sbSnippet.Append(stCalledFunction + "));\r\n");
                            else
                                _sbSnippet.Append(stCalledFunction + ");\r\n");
                            stCalledFunction = null;
                            stLastCallPragma = null;
                            stContinuousAssignment = null;
                            stSTCode = null;
                        }
                        else
                        {
                            // The parameter list stays open. The first parameter then gets no
                            // leading comma.
                            bCallBracket = true;
                        }
                        stHoverSnippet = null;
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "AND_THEN" || stOper == "OR_ELSE")
                    {
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0)
                        {
                            _sbSnippet.Append(stPreOpPragma + "{ error '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLShortCircuitingOperatorNotSupported") + "'}\r\n");
                            bool bNegation = false;
                            stInfixOperator = GetInFixOperator(stOper, ref bNegation);
                            stSTCode = stPreOpPragma + "(" + stSTCode + " " + stInfixOperator + " " + stOpdPragma + stZielRef + ")";
                            stHoverSnippet = stSTCode;
                        }
                    }
                    //FIX BUG 4677: suppress ERROR due to wrong usage of parametes in IL, warning would be better since ElreVia compiler only generate one
                    //wheather 'calledFunction' or 'stSTCode' is set. Since the parameter is nowhere related to any operator, we just don't
                    //evaluate its operator
                    else if (ilLine.PreFix == ":=" || ilLine.PreFix == "=>")
                    {
                        // A parameter line is only valid inside an open call. The operator column
                        // holds the parameter name, which was uppercased above.
                        if (stCalledFunction == null)
                        {
                            _sbSnippet.Append(GetPositionPragma(ilLine) + "{ error '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLILErrParamsOnlyInCall") + "'}\r\n");
                        }
                        else
                        {
                            // For example, "IN:=x" as the first parameter, and ",PT:=t" for each
                            // later one.
                            if (bCallBracket)
                                stCalledFunction += stOper + ilLine.PreFix + stOpdPragma + stZielRef;
                            else
                                stCalledFunction += "," + stOper + ilLine.PreFix + stOpdPragma + stZielRef;
                            bCallBracket = false;
                        }
                        stHoverSnippet = null;
                        bSuppressAssignment = false;
                    }
                    else if (ilLine.PreFix == ")")
                    {
                        // A ")" with no open bracket is ignored.
                        if (_stack.Count > 0)
                        {
                            //FIX BUG 7547
                            string stLastAccu = stSTCode;
                            ILStackEntry entry = _stack.Pop();
                            stSTCode = entry.CurrentLine;
                            stInfixOperator = entry.LastInFixOperator;
                            stContinuousAssignment = entry.LastAssign;
                            bool bNegation = entry.Negation;
                            // Combines the saved outer expression with the inner one. For example,
                            // an outer "a" with AND and an inner "b" gives "(a) AND (b)", and
                            // ANDN( gives "(a) AND (NOT(b))".
                            string st = bNegation ? "NOT(" + stLastAccu + ")" : stLastAccu;
                            // Without an infix operator the saved text is a call such as "MAX(a)".
                            // Its last ")" is cut off, and the inner value is added as "MAX(a,
                            // b)".
                            if (stInfixOperator != null)
                                stSTCode = "(" + stSTCode + ") " + stInfixOperator + " (" + st + ")";
                            else
                                stSTCode = stSTCode.Substring(0, stSTCode.Length - 1) + ", " + st + ")";
                        }
                        bSuppressAssignment = false;
                    }
                    else if (stOper == "")
                    {
                        // An operand line with "(" pushes the current accumulator, wrapped as
                        // "(acc)", and starts a new sub-expression with this operand.
                        if (ilLine.PreFix == "(")
                        {
                            if (stInfixOperator == null)
                                stSTCode = stOper + "(" + stSTCode + ")";
                            ILStackEntry entry = new ILStackEntry(stSTCode, stInfixOperator, stContinuousAssignment, false);
                            _stack.Push(entry);
                            stInfixOperator = null;
                            stSTCode = stZielRef;
                            stContinuousAssignment = null;

                        }
                        else if (stSTCode != null)
                        {
                            // Continues the current expression. Without an infix operator,
                            // stSTCode is expected to end with the ")" of a call, which is
                            // replaced by ", operand)".
                            if (stInfixOperator != null)
                                stSTCode = stSTCode + " " + stInfixOperator + " " + stZielRef;
                            else
                                stSTCode = stSTCode.Substring(0, stSTCode.Length - 1) + ", " + stZielRef + ")";
                        }
                        else
                            stSTCode = stZielRef;
                        bSuppressAssignment = false;
                    }
                    else if (stOper.Length != 0)
                    {   // Operator gesetzt
                        // An operator with "(", such as "AND(" or "MAX(", keeps the left side and
                        // its negation on the stack until the matching ")".
                        if (ilLine.PreFix == "(")
                        {
                            bool bNegation = false;
                            stInfixOperator = GetInFixOperator(stOper, ref bNegation);
                            // Non-infix operators are stored in call form, for example "MAX(acc)",
                            // so the closing ")" can append the inner value as a further argument.
                            if (stInfixOperator == null)
                                stSTCode = stOper + "(" + stSTCode + ")";
                            ILStackEntry entry = new ILStackEntry(stSTCode, stInfixOperator, stContinuousAssignment, bNegation);
                            _stack.Push(entry);
                            stInfixOperator = null;
                            // An empty operand leaves no accumulator, so a later ST or jump inside
                            // the bracket reports that the accumulator must be loaded.
                            stSTCode = string.IsNullOrEmpty(stZielRef) ? string.Empty : stOpdPragma + stZielRef;
                            stContinuousAssignment = null;
                            //FIX BUG 6976: indirect address without ltrigf("something") leads to null schannter value and ltrigf("somethingelse") in Structured Text
                            if (string.IsNullOrEmpty(stSTCode))
                                stSTCode = null;
                        }
						else
						{
						    bool bNegation;
							bNegation = false;
							// An operator without an operand becomes a one-argument call, for
							// example "ABS(acc)".
							if (string.IsNullOrEmpty(stZielRef))
							{
								stSTCode = stPreOpPragma + stOper + "(" + stSTCode + ")";
							}
							else
							{
								// ANDN, ORN and XORN map to AND, OR and XOR with the operand
								// wrapped in NOT.
								stInfixOperator = GetInFixOperator(stOper, ref bNegation);
								if (stInfixOperator == null)
									stSTCode = GetPositionPragma(ilLine) + stOper + "(" + stSTCode + ", " + stOpdPragma + stZielRef + ")";
								else
								{
									// After an assignment, the left side is an assignment text, so
									// it gets brackets, for example "(x := a) AND b".
									if (stContinuousAssignment != null)
									{
										if (bNegation) // ...N ?
											stSTCode = "(" + stSTCode + ") " + stInfixOperator + " NOT(" + stOpdPragma + stZielRef + ")";
										else
											stSTCode = "(" + stSTCode + ") " + stInfixOperator + " " + stOpdPragma + stZielRef;
									}
									else
									{
										if (bNegation)
											stSTCode = stPreOpPragma + "(" + stSTCode + " " + stInfixOperator + " NOT(" + stOpdPragma + stZielRef + "))";
										else
											stSTCode = stPreOpPragma + "(" + stSTCode + " " + stInfixOperator + " " + stOpdPragma + stZielRef + ")";
									}
								}
							}
							// If the operator scans as an identifier rather than a keyword, the
							// result counts as an assignment, so it gives no "no effect" warning
							// later.
							tokenizer.Initialize(stOper);
							IToken tok;
							if (tokenizer.GetNext(out tok) == TokenType.Ident)
								stContinuousAssignment = stSTCode;
						    //FIX BUG: store all assignemnt in hover so nested rung shows the whole
						    stHoverSnippet = stSTCode;
                        }
                        bSuppressAssignment = false;
                    }
                    // Ende der Klammerung ")" wird nach Verarbeitung des Statements gewertet, denn z.B. "xyz)" ist die Zuweisung
                    if (ilLine.PostFix == ")")
					{
						// A ")" suffix closes a call after this line's own parameter has been
						// added. Without an open call it is an error.
						if (stCalledFunction == null)
						{
							_sbSnippet.Append(GetPositionPragma(ilLine.Operand) + "{ error '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLILErrClosingBracketOnlyAfterCall") + "'}\r\n");
						}
						else
						{
							int iStart = 0;

							//FIX BUG: we shoudl compare the call command starting after the possible position pragmas. therefor
							//skip those first
                            if (stCalledFunction.StartsWith("{p"))
                            {
                                iStart = stCalledFunction.IndexOf("}");
                                if (iStart <= 0)
                                    throw new System.ApplicationException("IL: Position pragma exception");
                                else
                                    iStart++;
                            }

							// Call texts starting with CAL( or CALC( need one more ")" to close.
							if (stCalledFunction.Substring(iStart).Trim().StartsWith("CAL(") ||
                                stCalledFunction.Substring(iStart).Trim().StartsWith("CALC(")) // ElreVia Bug: "CAL(" ohne Parameter wird als "CAL" kompiliert (kein STCode)
							{
								_sbSnippet.Append(stCalledFunction + "));\r\n");
							}
							else
							{
								_sbSnippet.Append(stCalledFunction + ");\r\n");
							}
							stCalledFunction = null;
							stLastCallPragma = null;
							stContinuousAssignment = null;
							stSTCode = null;
                            stHoverSnippet = null;
						}
						bSuppressAssignment = false;
                    }

                    // Empty lines never reach this check. A stop line that is empty therefore
                    // gives the full snippet and no preview.
                    if (i == _iLineNum)
                    {
                        // All output so far is dropped; the caller gets only the accumulator
                        // expression of the stop line.
                        _sbSnippet.Remove(0, _sbSnippet.Length);
                        _sbSnippet.Append(stHoverSnippet);
                        return; // only hover preview
                    }
				}
			} //for

            //check final solution
            if (stSTCode != null)
            {
                // A too deeply nested final expression gives only this error and returns. No final
                // assignment and no warnings are written.
                int iLevel = NetworkHelper.GetMaxNestedLevel(stSTCode);
                if (iLevel > Network.MaximalNestingLevel)
                {
                    _sbSnippet.Append(GetPositionPragma(_inwil) + "{ error '" + string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrTooComplexExpression"), iLevel, Network.MaximalNestingLevel) + "'}\r\n");
                    return;
                }
            }

            // A call still open at the end of the network gets the missing-bracket error here.
            CheckCallCorrect(_sbSnippet, stCalledFunction, ref stLastCallPragma);
            
            //since in a transition the last line is automatically an assignment, we dont need the implicit
            //variable here. it has the same effect as a jump or return command
            if (_implObj != null && _implObj.OwnerObject != null &&
                typeof(ITransitionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
            {
                // In a transition the final accumulator is written as a bare expression, so it
                // needs no implicit variable and no "no effect" warning.
                _sbSnippet.Append(stSTCode);
                _sbSnippet.Append(";\r\n");  
            }
            else
            {
                //ProblemIL: EPR-Manager verarbeitet quasi nur einzelne Anweisungen, nicht aber gesamten Baustein
                //daher erkennt er ein Statement wie das Folgende nicht (einzeln für alle IL Anweisungen geprüft):
                //LD TRUE
                //ADD 10
                //BUG 5985: compiler bug in 3.3.0.20,3.3.1.10 also:
                //JMP L1
                //L1:
                if (stSTCode != stContinuousAssignment)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
                    {
                        if (_bImplicitVars && _bImplicitVars && _implVarGen.Vars.Contains(_stActionName, _inwil.Id, 0))
                        {
                            _sbSnippet.Append(_implVarGen.Vars.GetName(_stActionName, _inwil.Id, 0) + " := " + stSTCode + ";\r\n");
                        }
                    }

                    _sbSnippet.Append(GetPositionPragma(_inwil) + "{ warning '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLILWarnNoEffect") + "'}\r\n");
                }

                // The last assignment is written only here, after any warning.
                if (stContinuousAssignment != null)
                {
                    _sbSnippet.Append(stContinuousAssignment);
                    _sbSnippet.Append(";\r\n");
                }
            }

            foreach (string stWarning in _warnings)
                _sbSnippet.Append(stWarning + ";\r\n");
		}

		/// <summary>
		/// Check, that there is an accumulator
		/// </summary>
		/// <param name="stringBuilder">String builder</param>
		/// <param name="stCurrent">Current string</param>
		/// <param name="iiline">IILStatement</param>
		/// <returns>String</returns>
		private string CheckPreConditionPresent(LStringBuilder stringBuilder, string stCurrent, IILStatement iiline)
		{
			// Returns "0" after the error so callers can still build a complete statement.
			if (stCurrent == null)
			{
				stringBuilder.Append(GetPositionPragma(iiline) + "{ error '" + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLILErrAccuMustBeLoaded") + "'}\r\n");
				return "0";
			}
			else
				return stCurrent;
		}

		/// <summary>
		/// Check, if all parentheses of function call are closed by '()' or for '..N' types by 'N)'
		/// For ElreVia >= V3.5.3.80
		/// </summary>
		/// <param name="stringBuilder"></param>
		/// <param name="stCall"></param>
		/// <param name="stLastCallPragma"></param>
		/// <returns></returns>
        private bool CheckCallCorrect( LStringBuilder stringBuilder, string stCall, ref string stLastCallPragma )
		{
            if ( Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_80)
            {
                if ( stCall != null && stLastCallPragma != null )
                {
                    _sbSnippet.Append( stLastCallPragma + "{ error '" + SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ), "NWLILErrClosingBraceMissing" ) + "'}\r\n" );
                    stLastCallPragma = null;

                    return false;
                }
            }

			return true;
		}

		/// <summary>
		/// Returns all infix operator assignemnt in a boolean and the structured text operator as the return string
		/// </summary>
		/// <param name="stOperator">the operator</param>
		/// <param name="bNegation">returns true, if an infix operator assignment has been found that contains a '!' in the ElreVia real IL language</param>
		/// <returns>structured text operator or null, if no appropriate infix assignment has been found</returns>
		private string GetInFixOperator(string stOperator, ref bool bNegation)
		{
			// A null result means the operator is written as a call, OP(acc, operand).
			bNegation = false;
            if (stOperator == "AND" || stOperator == "OR" || stOperator == "AND_THEN" || stOperator == "OR_ELSE" || stOperator == "XOR" || stOperator == "MOD")
				return stOperator;
			else if (stOperator == "ANDN")
			{
				bNegation = true;
				return "AND";
			}
			else if (stOperator == "ORN")
			{
				bNegation = true;
				return "OR";
			}
			else if (stOperator == "XORN")
			{
				bNegation = true;
				return "XOR";
			}
			else if (stOperator == "ADD")
				return "+";
			else if (stOperator == "SUB")
				return "-";
			else if (stOperator == "MUL")
				return "*";
			else if (stOperator == "DIV")
				return "/";
			else if (stOperator == "EQ")
				return "=";
			else if (stOperator == "NE")
				return "<>";
			else if (stOperator == "LT")
				return "<";
			else if (stOperator == "LE")
				return "<=";
			else if (stOperator == "GT")
				return ">";
			else if (stOperator == "GE")
				return ">=";
			return null;
		}

        /// <summary>
        /// Returns the position pragma of an item line
        /// </summary>
        /// <param name="item">INWLItem line where the position pragma should be read from</param>
        /// <returns>Position pragma, if positon pragmas are turned on, empty string if item is null or if they are off</returns>
        private string GetPositionPragma(INWLItem item)
        {
            // Gives text like "{p 42}" for Id 42. The closing-bracket handling in GenerateSnippet
            // relies on the "{p" prefix.
            if (item == null || !_bPositionPragmas)
                return string.Empty;
            else
                return "{p " + item.Id + "}";
        }
	}
	
}
