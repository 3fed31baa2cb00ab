/*
 * Builds language-model statements for generated visualization code through two nested helpers of
 * the code generator. SetVisuFlagsInternalHelper emits a forwarding call to every frame element
 * and a repaint branch that writes a flag through a pointer taken from the client's additional
 * element data. ElementInfoHelper declares its temporary variables in the target method when
 * constructed. GetResult then assembles a CASE on the requested-info field of the method's first
 * input argument, whose default branch handles data server configuration and visibility requests.
 * Expressions used more than once go through DUP before each further use, and with DEBUG defined
 * here the Debug.Assert checks are compiled in.
 */
#define DEBUG

#region [ Using clauses ]

using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

#endregion

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Core class for the visualization code generation.
    /// </summary>
    internal partial class CodeGenerationVisu
    {
        private partial class SetVisuFlagsInternalHelper
        {
            /// <summary>
            /// Walks the flat element list in its stored order and emits one SetVisuFlagsInternal
            /// call per frame element; with no frames the returned sequence is empty.
            /// </summary>
            private IStatement GenerateForwardToFramesCode()
            {

                ISequenceStatement framesCode = _codeGen.LMHelp.CreateSequenceStatement();
                foreach (FlatVisualElementEntry fe in this._codeGen._context.AllElementsFlat)
                {
                    // Only frames receive the forwarded flags; all other elements produce no
                    // statement.
                    if (!fe.Element.IsFrame)
                        continue;

                    //statement: <instance>.SetVisuFlagsInternal(param1, param2)
                    IExpression instance = this._codeGen._instanceNameHelp.GetArrayInstanceNameExpr(fe.Element.InstanceName);
                    // The array instance expression is required to build the call, so a missing
                    // instance name is caught here in debug builds.
                    Debug.Assert(instance != null, "instance != null");
                    // Param1 and Param2 go through DUP on every access, so each generated call is
                    // given its arguments through DUP rather than sharing the stored parameter
                    // expressions directly.
                    framesCode.AddStatement(_codeGen.LMHelp.CreateMethodCallStatement(
                        instance,
                        "SetVisuFlagsInternal",
                        new[] { Param1, Param2 }));
                }

                return framesCode;
            }

            /// <summary>
            /// Builds the nested IF chain from the inside out: the flag assignment, then the
            /// pointer NULL guard, then the background-index guard, and finally the outermost
            /// full-repaint test, which is returned. Each call declares BoolPointer in _method.
            /// </summary>
            private IStatement GenerateRepaintHandling()
            {
                this._method.DeclareVariable(VarInfo.Create(BoolPointer, "POINTER TO BOOL"));
                IExpression bPointer = this._codeGen.LMHelp.CreateVarExpr(BoolPointer);
                IExpression bgClientIndex = this._codeGen.LMHelp.CreateVarExpr(this._codeGen._variables.BackgroundClientIndexVar);
            
                //statement: pBool := <client data>.AdditionalElementsData.pAdditionalData^[<background client index>]
                IExpression accessExpr1 = this._codeGen.LMHelp.CreateDerefCompo(this._codeGen.LMHelp.CreateVarExpr(this._codeGen._variables.ClientDataVar), "AdditionalElementsData");
                // Reads the pAdditionalData member of the AdditionalElementsData component reached
                // through the client data variable.
                IExpression accessExpr2 = this._codeGen.LMBuilder.CreateCompoAccessExpression(null, accessExpr1, this._codeGen.LMHelp.CreateVarExpr("pAdditionalData"));
                // The member is dereferenced and then indexed by the background client index,
                // which yields the pointer value stored for that client.
                IExpression accessExpr3 = this._codeGen.LMBuilder.CreateIndexAccessExpression(null, this._codeGen.LMBuilder.CreateDeRefAccessExpression(null, accessExpr2), bgClientIndex);
                IStatement bPointerInitCode = this._codeGen.LMBuilder.CreateAssignmentStatement(null, bPointer, accessExpr3);

                //statement: pBool^ := (dwParam2 = 0, TRUE, FALSE)
                IExpression bpTrueCondition = this._codeGen.LMBuilder.CreateOperatorExpression(null, Operator.Equality, Param2, this._codeGen.LMHelp.Value_0_Literal);
                List<IExpression> opExprList = new List<IExpression>();
                opExprList.Add(bpTrueCondition);
                opExprList.Add(this._codeGen.LMHelp.Value_TRUE_Literal);
                opExprList.Add(this._codeGen.LMHelp.Value_FALSE_Literal);
                IExpression bpTrueExpr = this._codeGen.LMBuilder.CreateOperatorExpression(null, Operator.Conditional, opExprList);
                // bPointer is already used in bPointerInitCode, so it goes through DUP before
                // serving as the dereferenced assignment target.
                IStatement bpAssign = this._codeGen.LMBuilder.CreateAssignmentStatement(null, this._codeGen.LMBuilder.CreateDeRefAccessExpression(null, this._codeGen.DUP(bPointer)), bpTrueExpr);

                //statement: IF pBool <> NULL THEN ... END_IF;
                IExpression bpNotNull = this._codeGen.LMBuilder.CreateOperatorExpression(null, Operator.Inequality, this._codeGen.DUP(bPointer), this._codeGen.LMHelp.CreateObjectExpression(this._codeGen._context.Identifiers.Null));
                // The flag is written only when the loaded pointer is not NULL.
                IStatement ifStmt = this._codeGen.LMBuilder.CreateIfStatement(null, bpNotNull, this._codeGen.LMHelp.CreateSequenceStatement(bpAssign));
                // The pointer must be loaded before the NULL test reads it, so the initialization
                // comes first in the sequence.
                ISequenceStatement2 initAndSetCode = this._codeGen.LMHelp.CreateSequenceStatement(bPointerInitCode, ifStmt);

                //statement: IF <background client index> <> -1 THEN ... END_IF;
                IExpression bgClientValid = this._codeGen.LMBuilder.CreateOperatorExpression(null, Operator.Inequality, this._codeGen.DUP(bgClientIndex), this._codeGen.LMBuilder.CreateLiteralExpression(null, -1L));
                // An index of -1 skips both loading the pointer and writing the flag.
                IStatement bgClientIf = this._codeGen.LMBuilder.CreateIfStatement(null, bgClientValid, initAndSetCode);

                //statement: IF dwParam1 = Visu_Vf_SetFullRepaint THEN ... END_IF;
                IExpression fullRepExpr = this._codeGen.LMBuilder.CreateOperatorExpression(null, Operator.Equality, Param1, this._codeGen.LMHelp.CreateObjectExpression(this._codeGen._context.Identifiers.Visu_Vf_SetFullRepaint));
                // The whole block runs only when dwParam1 equals Visu_Vf_SetFullRepaint; any other
                // flag value leaves the background flag unchanged.
                return this._codeGen.LMBuilder.CreateIfStatement(null, fullRepExpr, this._codeGen.LMHelp.CreateSequenceStatement(bgClientIf));
            }

            private IExpression Param1
            {
                // Goes through DUP on each access, so every generated expression that needs the
                // first parameter receives it through DUP.
                get { return this._codeGen.DUP(this._param1); }
            }
            private IExpression Param2
            {
                get { return this._codeGen.DUP(this._param2); }
            }
        }

        private partial class ElementInfoHelper
        {
            /// <summary>
            /// These are the names of variables the constructor declares in the generated method;
            /// the generated statements refer to them by these strings.
            /// </summary>
            private const string POINTER_TO_STRING = "pst";
            private const string ITEM_STRING = "tempString";
            private const string BOOL_VAR = "bVar";
            private const string TEMP_STRUCT = "pTempStruct";

            private readonly CodeGenerationVisu _codeGen;
            private readonly Method _method;
            /// <summary>
            /// Expression strings scanned for data server variables when the default branch is
            /// generated.
            /// </summary>
            private readonly IEnumerable<string> _updateExpressions;

            private readonly ILibraryElementInfoIdentifiers _elemInfoIdents;
            /// <summary>
            /// Expression for the method's first input argument; its fields iRequestedInfo,
            /// dwParam1 and dwParam2 drive all generated branches.
            /// </summary>
            private readonly IExpression _paramExpr;

            /// <summary>
            /// Construction has side effects on the method: it declares the string pointer, string
            /// buffer and BOOL temporaries, plus the input dialog struct pointer on GE_V35_4 only.
            /// It also resolves the first input argument.
            /// </summary>
            public ElementInfoHelper(
                CodeGenerationVisu codeGen,
                Method method,
                IEnumerable<string> updateExpressions)
            {
                Debug.Assert(codeGen != null, "codeGen != null");
                Debug.Assert(method != null, "method != null");
                Debug.Assert(updateExpressions != null, "updateExpressions != null");

                this._codeGen = codeGen;
                this._method = method;
                this._updateExpressions = updateExpressions;

                //store often used values
                this._elemInfoIdents = this._codeGen._context.Identifiers.ElementInfoIdentifiers;

                //internal variables
                this._method.DeclareVariable(VarInfo.Create(POINTER_TO_STRING, "POINTER TO STRING(255)"));
                this._method.DeclareVariable(VarInfo.Create(ITEM_STRING, "STRING(255)"));
                this._method.DeclareVariable(VarInfo.Create(BOOL_VAR, "BOOL"));
                if (CompilerVersions.GE_V35_4)
                    this._method.DeclareVariable(VarInfo.Create(TEMP_STRUCT, "POINTER TO VisuElems.Visu_StructInputDialog"));

                //first parameter
                this._paramExpr = codeGen.GetNthInputArgument(this._method, 0);
                // Every generated branch dereferences this parameter, so a method without inputs
                // is rejected here in debug builds.
                Debug.Assert(this._paramExpr != null, "_paramExpr != null");
            }

            /// <summary>
            /// Produces ElementInfo := ResultServiceUnknown followed by CASE Param^.iRequestedInfo.
            /// The max sub-element count and frame path cases are always present; the three further
            /// cases are added only on GE_V35_4 and only when their builder returns a case.
            /// </summary>
            internal IStatement GetResult()
            {
                ISequenceStatement result = this.LMHelp.CreateSequenceStatement();
                // This assignment precedes the CASE, so ElementInfo already holds
                // ResultServiceUnknown when the CASE runs; any branch may then overwrite it.
                result.AddStatement(this.LMBuilder.CreateAssignmentStatement(null, this.ReturnValue, this.LMHelp.CreateObjectExpression(this._elemInfoIdents.ResultServiceUnknown)));

                List<ICase> cases = new List<ICase>();
                cases.Add(this.GetMaxSubElementCount());
                cases.Add(this.GetSetFramePath());
                if (CompilerVersions.GE_V35_4)
                {
                    ICase explorervar = this.GetNestedEditElement();
                    // A null result means no case applies to this visualization, and no label is
                    // emitted for it.
                    if (explorervar != null)
                        cases.Add(explorervar);

                    ICase dialog = this.SetDialogFlags();
                    if (dialog != null)
                        cases.Add(dialog);

                    ICase dialogIface = this.SetDialogInterfaceValues();
                    if (dialogIface != null)
                        cases.Add(dialogIface);
                }

                //default
                ISequenceStatement2 def = this.GetVisibilityAndDataserverHandling();

                //handle case
                IExpression paramRequInfo = this.LMHelp.CreateDerefCompo(this.Param, "iRequestedInfo");
                // The default sequence runs for every iRequestedInfo value without its own label,
                // which is why it tests iRequestedInfo again inside.
                result.AddStatement(this.LMBuilder.CreateCaseStatement(null, paramRequInfo, cases, def));

                return result;
            }

            /// <summary>
            /// Label taken from a named constant identifier.
            /// </summary>
            private ICase CreateCase(string labelConst, ISequenceStatement2 code)
            {
                Debug.Assert(labelConst != null, "labelConst != null");
                Debug.Assert(code != null, "code != null");

                return this.CreateCase(this.LMHelp.CreateObjectExpression(labelConst), code);
            }

            /// <summary>
            /// Label taken from an integer literal, as in the dwParam1 sub-cases 0, 1 and 2.
            /// </summary>
            private ICase CreateCase(int caseValue, ISequenceStatement2 code)
            {
                Debug.Assert(code != null, "code != null");

                return this.CreateCase(this.LMBuilder.CreateLiteralExpression(null, caseValue), code);
            }

            /// <summary>
            /// Wraps the label expression in a one-element label list, so each case built here
            /// matches exactly one value.
            /// </summary>
            private ICase CreateCase(IExpression labelExpr, ISequenceStatement2 code)
            {
                Debug.Assert(labelExpr != null, "labelExpr != null");
                Debug.Assert(code != null, "code != null");

                List<IExpression> caseLabels = new List<IExpression>();
                caseLabels.Add(labelExpr);
                ICaseLabelStatement label = this.LMBuilder.CreateCaseLabelStatement(null, caseLabels);
                return this.LMBuilder.CreateCase(label, code);
            }

            /// <summary>
            /// Generic wrapper over the generator's DUP that keeps the static expression type of
            /// its argument.
            /// </summary>
            private T DUP<T>(T expr)
                where T : IExprement
            {
                return this._codeGen.DUP(expr);
            }

            /// <summary>
            /// Get the default case statement handling data server configuration and visibility requests.
            /// </summary>
            private ISequenceStatement2 GetVisibilityAndDataserverHandling()
            {
                //code for data server configuration requests
                IExpression dsiExpr = this.LMBuilder.CreateCompoAccessExpression(null,
                    this.LMHelp.CreateVarExpr(Common.GVL_DATASERVERINTERN),
                    this.LMHelp.CreateVarExpr("g_Dataserver"));
                IExpression isDefinedExpr = this.LMBuilder.CreatePragmaOperatorExpression(null, Operator.And, this.LMBuilder.CreateDefinedExpression(null, this.LMBuilder.CreateVariableReference(null, dsiExpr)), this.LMBuilder.CreateHasAttributeExpression(null, this.LMBuilder.CreateVariableReference(null, DUP(dsiExpr)), "DataServerInstance"));
                // dwParam1 selects the data configuration action and, later, the read or write
                // mode.
                IExpression isDefinedExprParam = this.LMHelp.CreateDerefCompo(this.Param, "dwParam1");

                //case dwParam1 of 0: BeginDataConfiguration(TRUE), 1: BeginDataConfiguration(FALSE), 2: EndDataConfiguration()
                List<ICase> definedCases = new List<ICase>();
                IStatement stmtForDefinedBegin = this.LMHelp.CreateMethodCallStatement(this.DUP(dsiExpr), "BeginDataConfiguration", this.LMHelp.Value_TRUE_Literal);
                // Value 0 calls BeginDataConfiguration(TRUE) and value 1 calls
                // BeginDataConfiguration(FALSE).
                definedCases.Add(this.CreateCase(0, this.LMHelp.CreateSequenceStatement(stmtForDefinedBegin)));
                IStatement stmtForDefinedBeginFalse = this.LMHelp.CreateMethodCallStatement(this.DUP(dsiExpr), "BeginDataConfiguration", this.LMHelp.Value_FALSE_Literal);
                definedCases.Add(this.CreateCase(1, this.LMHelp.CreateSequenceStatement(stmtForDefinedBeginFalse)));
                IStatement stmtForDefinedEnd = this.LMHelp.CreateMethodCallStatement(this.DUP(dsiExpr), "EndDataConfiguration");
                // Value 2 calls EndDataConfiguration; any other dwParam1 value matches no label.
                definedCases.Add(this.CreateCase(2, this.LMHelp.CreateSequenceStatement(stmtForDefinedEnd)));

                // The null default means the generated CASE has no ELSE branch.
                IStatement definedSwitchCases = this.LMBuilder.CreateCaseStatement(null, isDefinedExprParam, definedCases, null);
                IExpression isDataServerExpr = this.LMBuilder.CreateOperatorExpression(null, Operator.Equality, this.LMHelp.CreateDerefCompo(this.Param, "iRequestedInfo"), this.LMHelp.CreateObjectExpression(this._elemInfoIdents.DataServerConfiguration));
                IStatement isDataServerConfigRequest = this.LMBuilder.CreateIfStatement(null, isDataServerExpr, this.LMHelp.CreateSequenceStatement(definedSwitchCases));
                IStatement dataServerIf = this.LMBuilder.CreatePragmaIfStatement(null, isDefinedExpr, this.LMHelp.CreateSequenceStatement(isDataServerConfigRequest), null);


                //code for default case
                ISequenceStatement2 dataServerUpdating = this.LMHelp.CreateSequenceStatement();
                IExpression dataVarRead = this.LMBuilder.CreateOperatorExpression(null, Operator.Equality, this.DUP(isDefinedExprParam), this.LMHelp.Value_1_Literal);
                IExpression dataVarWrite = this.LMBuilder.CreateOperatorExpression(null, Operator.Equality, this.DUP(isDefinedExprParam), this.LMBuilder.CreateLiteralExpression(null, 3));
                // bVar becomes TRUE when dwParam1 is 1 or 3. For example, dwParam1 = 3 gives TRUE
                // and dwParam1 = 2 gives FALSE.
                IExpression dataVarSwitch = this.LMBuilder.CreateOperatorExpression(null, Operator.Or, dataVarRead, dataVarWrite);
                List<IExpression> dataVarBooleanChange = new List<IExpression>();
                dataVarBooleanChange.Add(dataVarSwitch);
                dataVarBooleanChange.Add(this.LMHelp.Value_TRUE_Literal);
                dataVarBooleanChange.Add(this.LMHelp.Value_FALSE_Literal);
                IExpression readWriteExpr = this.LMHelp.CreateVarExpr(BOOL_VAR);
                dataServerUpdating.AddStatement(this.LMBuilder.CreateAssignmentStatement(null, readWriteExpr, this.LMBuilder.CreateOperatorExpression(null, Operator.Conditional, dataVarBooleanChange)));

                VariableExpressionCollector collector = new VariableExpressionCollector(this._updateExpressions);
                // Collect must run before CollectedExpressions is read.
                collector.Collect();

                IExpression instanceVar = this.LMHelp.CreateVarExpr(ITEM_STRING);
                IExpression dataServerFrameManagerExpr = this.LMBuilder.CreateCompoAccessExpression(null,
                    this.LMHelp.CreateVarExpr(Common.GVL_DATASERVERINTERN),
                    this.LMHelp.CreateVarExpr("g_DataServerFrameManager"));

                foreach (string dataserverVarExpr in collector.CollectedExpressions)
                {
                    // Spaces are stripped so that, for example, "a . b" becomes "a.b" before the
                    // interface lookup and before the text is emitted as a literal.
                    string curVarExpr = dataserverVarExpr.Replace(" ", "");

                    // Interface variables receive path replacement, while every other expression
                    // is registered by its literal text in the else branch.
                    if (Utilities.IsInterfaceVar(this._codeGen._context.InterfaceInfo, curVarExpr, out bool isInputVar))
                    {
                        // Input interface variables get no data server activation at all.
                        if (isInputVar)
                        {
                            //variable is input, do not register data configuration
                            continue;
                        }

                        // The name is copied into tempString first because GetReplacedPath is
                        // passed the address of that variable together with dwParam2.
                        dataServerUpdating.AddStatement(this.LMBuilder.CreateAssignmentStatement(null, this.DUP(instanceVar), this.LMBuilder.CreateLiteralExpression(null, curVarExpr)));
                        dataServerUpdating.AddStatement(this.LMHelp.CreateFunctionCallStatement(
                            this._codeGen._context.Identifiers.Visu_FctActivateDataServerVar,
                            new IExpression[]
                            {
                                this.LMHelp.CreateMethodCallExpression(this.DUP(dataServerFrameManagerExpr), "GetReplacedPath", new IExpression[]
                                {
                                    this.LMBuilder.CreateOperatorExpression(null, Operator.AddressOf, this.DUP(instanceVar)),
                                    this.LMHelp.CreateDerefCompo(this.Param, "dwParam2"),
                                }),
                                this.DUP(readWriteExpr),
                            }));
                    }
                    else
                    {
                        //other variable: pass the address of the expression string
                        dataServerUpdating.AddStatement(this.LMHelp.CreateFunctionCallStatement(
                            this._codeGen._context.Identifiers.Visu_FctActivateDataServerVar,
                            new IExpression[]
                            {
                                this.LMBuilder.CreateOperatorExpression(null, Operator.AddressOf, this.LMBuilder.CreateLiteralExpression(null, curVarExpr)),
                                this.DUP(readWriteExpr),
                            }));
                    }

                }

                //pragma code
                IStatement dataServerUpdateingIf = this.LMBuilder.CreatePragmaIfStatement(null, this.DUP(isDefinedExpr), dataServerUpdating, null);
                // Forwards the request together with the address of IElemArray and the element
                // count taken from VisualElemList at generation time.
                IStatement forwardingToCover = this.LMHelp.CreateFunctionCallStatement(
                    this._codeGen._context.Identifiers.Visu_FctForwardElementInfoCall,
                    new IExpression[]
                    {
                        this.Param,
                        this.LMBuilder.CreateOperatorExpression(null, Operator.AddressOf, this.LMHelp.CreateVarExpr("IElemArray")),
                        this.LMBuilder.CreateLiteralExpression(null, this._codeGen._context.VisualElemList.Count),
                    });
                // Data server activation is placed before the forwarding call within the
                // visibility branch.
                ISequenceStatement2 forwardingAndPragmaIf = this.LMHelp.CreateSequenceStatement(
                    dataServerUpdateingIf, forwardingToCover);
                // Both the activation block and the forwarding call run only when iRequestedInfo
                // equals VisuVisibility.
                IExpression isVisibilityExpr = this.LMBuilder.CreateOperatorExpression(null, Operator.Equality, this.LMHelp.CreateDerefCompo(this.Param, "iRequestedInfo"), this.LMHelp.CreateObjectExpression(this._elemInfoIdents.VisuVisibility));
                IStatement visibilityIf = this.LMBuilder.CreateIfStatement(null, isVisibilityExpr, forwardingAndPragmaIf);
                return this.LMHelp.CreateSequenceStatement(dataServerIf,
                    visibilityIf);
            }

            private IExpression Param
            {
                // Goes through DUP on each access, like Param1 and Param2 above.
                get { return this._codeGen.DUP(this._paramExpr); }
            }

            private IExpression ReturnValue
            {
                // Names the variable ElementInfo, which GetResult assigns as the generated
                // method's result.
                get { return this.LMHelp.CreateVarExpr("ElementInfo"); }
            }

            private IExpression PointerToString
            {
                // Refers to the POINTER TO STRING(255) variable declared in the constructor.
                get { return this.LMHelp.CreateVarExpr(POINTER_TO_STRING); }
            }

        }
    }
}
