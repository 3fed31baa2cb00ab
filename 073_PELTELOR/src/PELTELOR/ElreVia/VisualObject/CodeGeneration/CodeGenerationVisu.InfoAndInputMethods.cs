/*
 * Builds the language-model bodies of methods on the generated visualization function block. Each
 * Generate method looks up a named method on _visuFb, gets its implementation sequence through
 * AssureImplementation and appends statements made with LMBuilder and LMHelp. Values baked into
 * the generated code come from _context at generation time: the object version, the names, the
 * size and the element count. HandleInput and SetClientData wrap a per-element call in a loop over
 * the element list after DeclareLoopVar has run on their method. Defining DEBUG here keeps the
 * Debug.Assert calls in this file compiled in whatever the build configuration.
 */
#define DEBUG

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Drawing;
  using System.Linq;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.Core.Messages;
  using PELTELOR.ElreVia.Core.Objects;

  #region Class Definition

  /// <summary>
  /// The Code Generation Helper.
  /// </summary>
  internal partial class CodeGenerationVisu
  {
    /// <summary>
    /// Emits a body that returns the visual object's ObjectVersion as a literal. SetClientData
    /// compares that result with the stored last-found version to detect an online change. The uint
    /// cast reduces the version to the unsigned 32-bit range before it is widened to a long
    /// literal.
    /// </summary>
    private void GenerateGetInitializeVersion()
    {
      Method initializeVersionMethod = _visuFb.GetMethod("GetInitializeVersion");
      Debug.Assert(initializeVersionMethod != null, "initializeVersionMethod != null");

      // AssureImplementation gives the sequence that every statement of this method body is
      // appended to.
      ISequenceStatement assignStmnt = initializeVersionMethod.AssureImplementation(LMBuilder);

      uint initVersion = (uint)_context.VisualObject.ObjectVersion;

      // The generated code assigns to a variable named after the method itself, and that
      // assignment is what the method returns.
      assignStmnt.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("GetInitializeVersion"), LMBuilder.CreateLiteralExpression(null, (long)initVersion)));
    }

    private void GenerateReinit()
    {
      // The FB_Reinit body only calls Initialize with the literal 0. The generated SetClientData
      // makes the same call when the initialization variable is set.
      Method reinit = _visuFb.GetMethod("FB_Reinit");
      Debug.Assert(reinit != null, "reinit != null");

      ISequenceStatement assignStmnt = reinit.AssureImplementation(LMBuilder);
      assignStmnt.AddStatement(LMHelp.CreateFunctionCallStatement("Initialize", LMHelp.Value_0_Literal));
    }

    /// <summary>
    /// Generates the code for the getNamespace method
    /// </summary>
    private void GenerateGetNamespace()
    {
      Method getNamespaceMethod = _visuFb.GetMethod("GetNamespace");
      Debug.Assert(getNamespaceMethod != null, "getNamespaceMethod != null");

      ISequenceStatement assignStmnt = getNamespaceMethod.AssureImplementation(LMBuilder);
      // The return value is address-assigned from the namespace variable, so callers get a
      // reference to that variable rather than a copy of its text.
      assignStmnt.AddStatement(LMHelp.CreateAddressAssignStatment(LMHelp.CreateVarExpr("GetNamespace"), LMHelp.CreateVarExpr(_variables.NamespaceVar), false));
    }

    /// <summary>
    /// Generates the code for the getName method
    /// </summary>
    private void GenerateGetName()
    {
      Method getName = _visuFb.GetMethod("GetName");
      Debug.Assert(getName != null, "getNameMethod != null");

      // The generated body chooses between the short name, the full name and the
      // namespace-qualified full name, depending on the first input argument and on the namespace.
      ISequenceStatement assignStmnt = getName.AssureImplementation(LMBuilder);

      //Currently limited to 80 Chars, because ElreVia Visuclient C++ Code has also this limit (plcvisu.cpp: void CPlcVisuclientDoc::SetVisuName(const char* pszVisuName))
      IExpression clientName = GetNthInputArgument(getName, 0);

      var metaObject = this._context.VisualObject.MetaObject;
      // visuName is the object's own short name; it is the result when the first input argument is
      // false.
      string visuName = metaObject.Name;

      // Outside of library projects the full name is exported
      string fullVisuName;
      // The project that owns the visual object decides the form: library projects export only the
      // short name, other projects export the path-based full name.
      if (!SystemInstances.Engine.Projects.GetProjectByHandle(_context.VisualObject.MetaObject.ProjectHandle).Library)
        fullVisuName = VisuNameUtils.GetFullVisuname(_context.VisualObject);
      else
        fullVisuName = visuName;

      // The length check runs at generation time, but the warning is added as a message statement
      // in the generated body rather than stopping generation. It fires if either name is over 80
      // characters, so a long full path warns even when the short name is short.
      if (fullVisuName.Length > 80 || visuName.Length > 80)
        assignStmnt.AddStatement(LMHelp.CreateMessageStatement(Strings.TooLongVisuPath_Warning, Severity.Warning, true));

      IExpression getNameVar = LMHelp.CreateVarExpr("GetName");
      IExpression namespaceExpr = LMHelp.CreateVarExpr(_variables.NamespaceVar);
      // Builds namespace + "." + fullVisuName. With namespace "A" and full name "B", the result is
      // "A.B".
      IExpression concatExpr = LMHelp.CreateFunctionCallExpression(_context.Identifiers.StandardConcat,
                                                                   namespaceExpr,
                                                                   LMBuilder.CreateLiteralExpression(null, "." + fullVisuName));
      // The condition is LEN(namespace) <> 0, which keeps an empty namespace from producing a
      // leading ".".
      IExpression eqExpr = LMBuilder.CreateOperatorExpression(null, Operator.NotEquals, 
                                                              LMHelp.CreateFunctionCallExpression(_context.Identifiers.StandardLen, DUP(namespaceExpr)),
                                                              LMHelp.Value_0_Literal);

      // If the namespace is non-empty, the method returns the concatenation; otherwise it returns
      // fullVisuName alone.
      var ifThenElse = LMBuilder.CreateIfStatement(null, eqExpr,
                                 LMHelp.CreateSequenceStatement(LMBuilder.CreateAssignmentStatement(null, getNameVar, concatExpr)),
                                 LMHelp.CreateSequenceStatement(LMBuilder.CreateAssignmentStatement(null, DUP(getNameVar), LMBuilder.CreateLiteralExpression(null, fullVisuName)))
                                );

      // The first input argument selects the outer branch: true runs the namespace-dependent
      // block, false returns visuName. Second uses of getNameVar go through DUP instead of reusing
      // the same expression instance.
      assignStmnt.AddStatement(LMBuilder.CreateIfStatement(null, clientName, LMHelp.CreateSequenceStatement(ifThenElse), LMHelp.CreateSequenceStatement(LMBuilder.CreateAssignmentStatement(null, DUP(getNameVar), LMBuilder.CreateLiteralExpression(null, visuName)))));
    }

    /// <summary>
    /// Generates the code for the SetInternalVisuFlags method
    /// </summary>
    private void GenerateSetVisuFlagsInternal()
    {
      Method setVisuFlagsInternalMethod = _visuFb.GetMethod("SetVisuFlagsInternal");
      Debug.Assert(setVisuFlagsInternalMethod != null, "setVisuFlagsInternalMethod != null");

      ISequenceStatement assignStmnt = setVisuFlagsInternalMethod.AssureImplementation(LMBuilder);

      // The helper builds the whole body from the method's signature; GetResult supplies the
      // single statement appended here.
      SetVisuFlagsInternalHelper curHelper = new SetVisuFlagsInternalHelper(this, setVisuFlagsInternalMethod);

      assignStmnt.AddStatement(curHelper.GetResult());
    }

    /// <summary>
    /// Generates the code for the getElementArray method
    /// </summary>
    private void GenerateGetArbitraryArrayHelp(string methodName, string arrayVar)
    {
      Debug.Assert(methodName != null, "methodName != null");
      Debug.Assert(arrayVar != null, "arrayVar != null");

      Method getArbitraryArray = _visuFb.GetMethod(methodName);
      Debug.Assert(getArbitraryArray != null, "getElementArray != null");

      ISequenceStatement assignStmnt = getArbitraryArray.AssureImplementation(LMBuilder);

      //Set the method pointer to the variable that references the pointer to the element array
      assignStmnt.AddStatement(LMHelp.CreateAddressAssignStatment(LMHelp.CreateVarExpr(methodName), LMHelp.CreateVarExpr(arrayVar), false));

      //Fill ElementCount output parameter.
      assignStmnt.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("nElementCount"), LMBuilder.CreateLiteralExpression(null, (long)this._context.VisualElemList.Count)));
    }

    /// <summary>
    ///  Generates the code for the GetTranslator method 
    /// </summary>
    private void GenerateGetTranslator()
    {
      var getTranslatorMethod = _visuFb.GetMethod("GetTranslator");
      Debug.Assert(getTranslatorMethod != null, "getTranslatorMethod != null");

      var assignStmnt = getTranslatorMethod.AssureImplementation(LMBuilder);

      // The method returns an object expression for the dynamic text translator instance named in
      // the context identifiers.
      assignStmnt.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("GetTranslator"),
                                            LMHelp.CreateObjectExpression(_context.Identifiers.DynamicTextTranslatorInstRef)));
    }

    /// <summary>
    ///  Generates the code for the ElementInfo method 
    /// </summary>
    private void GenerateElementInfo(IEnumerable<string> usedVariables)
    {
      var elementInfoMethod = _visuFb.GetMethod("ElementInfo");
      Debug.Assert(elementInfoMethod != null, "elementInfoMethod != null");

      var assignStmnt = elementInfoMethod.AssureImplementation(LMBuilder);

      // usedVariables is passed on to the helper, which builds the whole ElementInfo body.
      var curHelper = new ElementInfoHelper(this, elementInfoMethod, usedVariables);

      assignStmnt.AddStatement(curHelper.GetResult());
    }

    /// <summary>
    /// Generates the code for the GetSize method 
    /// </summary>
    private void GenerateGetSize()
    {
      var getSizeMethod = _visuFb.GetMethod("GetSize");
      Debug.Assert(getSizeMethod != null, "getSizeMethod != null");

      var assignStmnt = getSizeMethod.AssureImplementation(LMBuilder);

      // The size is calculated once at generation time. For a 640 by 480 result, the body assigns
      // GetSize.iX := 640 and GetSize.iY := 480.
      Size curVisuSize = this._context.VisualObject.CalculateSize();

      assignStmnt.AddStatement(LMHelp.CreateAssignStatementLiteral2Compo("GetSize", "iX", LMBuilder.CreateLiteralExpression(null, (long)curVisuSize.Width), Operator.Assign));
      assignStmnt.AddStatement(LMHelp.CreateAssignStatementLiteral2Compo("GetSize", "iY", LMBuilder.CreateLiteralExpression(null, (long)curVisuSize.Height), Operator.Assign));
    }

    /// <summary>
    /// Generates the code for the HandleInput method
    /// </summary>
    private void GenerateHandleInput(bool bGenerateCodeForUserManagementAccess)
    {
      var handleInputMethod = _visuFb.GetMethod("HandleInput");
      Debug.Assert(handleInputMethod != null, "handleInputMethod != null");

      var assignStmnt = handleInputMethod.AssureImplementation(LMBuilder);

      // When measurement is enabled, a start and an end call bracket the whole body, including the
      // element loop.
      if (Common.GenerateVisuMeasurementCode)
        AddMethodMeasurementCall(assignStmnt, "VisuPerformanceMeasurementStart", 40);

      // The first input argument is the input passed to the hotkey handler and to every element;
      // later uses go through DUP.
      IExpression inputParam = GetNthInputArgument(handleInputMethod, 0);
      System.Diagnostics.Debug.Assert(inputParam != null, "argument != null");

      // Hotkey handling is emitted only when hotkeys are configured. It is placed before the
      // element loop, so the hotkey handler sees the input before any element does.
      if (_context.VisualObject.Hotkeys.ConfiguredHotkeys.Count > 0)
      {
        assignStmnt.AddStatement(LMHelp.CreateMethodCallStatement(
                                  LMHelp.CreateVarExpr("GenInp"),
                                  "HandleKeyEventIf", // Execute the hotkey assigned with this key
                                  new IExpression[] { inputParam,
                                  LMHelp.CreateVarExpr(_variables.ClientDataVar) }));
      }

      IExpression retValExpr = LMHelp.CreateVarExpr("HandleInput");
      // elementAccess addresses the current element inside the loop built further down, and it is
      // used again in the access-rights variant.
      IExpression elementAccess = this.CreateElementAccessInLoop();

      IExpression calledMethod = LMHelp.CreateMethodCallExpression(elementAccess, "HandleInput", DUP(inputParam));
      IStatement assignVisuRet = LMBuilder.CreateAssignmentStatement(null, retValExpr, calledMethod);
      // If the element reports the input as handled, EXIT leaves the loop, so later elements do
      // not get this input. The measurement end call comes after the loop and still runs.
      IStatement retValCheck = LMBuilder.CreateIfStatement(null, DUP(retValExpr), LMHelp.CreateSequenceStatement(LMBuilder.CreateExitStatement(null)));

      if (Common.GenerateVisuElementMeasurementCode)
      {
        // Replaces assignVisuRet with a measured call. The newer access-rights branch below builds
        // its own assignment and does not use this replacement.
        this.ReplaceElementCallByMeasuredCall(elementAccess, 40, ref assignVisuRet);
      }

      IStatement singleCall = LMHelp.CreateSequenceStatement(assignVisuRet, retValCheck);

      if (bGenerateCodeForUserManagementAccess)
      {
        // From compiler version 3.5.3 on, the element call is delegated to a library function. It
        // receives the input, the element and HasInputAccess(-1, loop index) and decides itself
        // how access rights apply.
        if (CompilerVersions.GE_V35_3)
        {
          IExpression useAccessRights = LMHelp.CreateFunctionCallExpression("HasInputAccess",
                                                                            LMBuilder.CreateLiteralExpression(null, -1L),
                                                                            LMHelp.CreateVarExpr(LOOP_VAR));

          IExpression calledMethodWithAccess = LMHelp.CreateFunctionCallExpression("VisuElems.VisuFctHandleInputWithAccessRights", DUP(inputParam), DUP(elementAccess), useAccessRights);
          // The result goes into the same return variable, so the EXIT check behaves as in the
          // plain call.
          IStatement assignVisuRetWithRights = LMBuilder.CreateAssignmentStatement(null, retValExpr, calledMethodWithAccess);

          IStatement retValAccessCheck = LMBuilder.CreateIfStatement(null, DUP(retValExpr), LMHelp.CreateSequenceStatement(LMBuilder.CreateExitStatement(null)));

          singleCall = LMHelp.CreateSequenceStatement(assignVisuRetWithRights, retValAccessCheck);
        }
        else
        {
          // For older compilers the access check is built inline around the unchanged single call.
          IExpression isAccess = LMHelp.CreateFunctionCallExpression("VisuElems.Visu_FctIsAccessRightEvent", inputParam);
          IExpression useAccessRights = LMHelp.CreateFunctionCallExpression("HasInputAccess",
                                                                            LMBuilder.CreateLiteralExpression(null, -1L),
                                                                            LMHelp.CreateVarExpr(LOOP_VAR));

          IExpression notIsAccess = LMBuilder.CreateOperatorExpression(null, Operator.LogNot, isAccess);

          // The element is called only when the input is not an access-right event and
          // HasInputAccess is true for the current index. Otherwise that element is skipped and
          // the loop continues.
          IExpression condExpr = LMBuilder.CreateOperatorExpression(null, Operator.And, notIsAccess, useAccessRights);

          ISequenceStatement2 ifAccessRight = LMHelp.CreateSequenceStatement();
          ISequenceStatement2 curSingleCall = LMHelp.CreateSequenceStatement();
          curSingleCall.AddStatement(singleCall);

          ifAccessRight.AddStatement(LMBuilder.CreateIfStatement(null, condExpr, curSingleCall));

          singleCall = ifAccessRight;
        }
      }

      //Call the function for each child
      DeclareLoopVar(handleInputMethod);
      // The loop runs over indexes 0 to Count - 1 of the element list, with whichever single-call
      // variant was chosen above.
      assignStmnt.AddStatement(CreateRangeElementLoop(singleCall, 0, this._context.VisualElemList.Count - 1));

      if (Common.GenerateVisuMeasurementCode)
        AddMethodMeasurementCall(assignStmnt, "VisuPerformanceMeasurementEnd", 40);
    }

    private IExpression CreateOnlineChangeInitializeCounterExpression()
    {
      // Builds VisuElems.VisuElemBase.g_OnlineChangeInitializeCounter. It is called again for each
      // use, so every position gets its own expression.
      return LMBuilder.CreateCompoAccessExpression(null,
        LMBuilder.CreateCompoAccessExpression(null, LMBuilder.CreateVariableExpression(null, "VisuElems"),
          LMBuilder.CreateVariableExpression(null, "VisuElemBase")),
        LMBuilder.CreateVariableExpression(null, "g_OnlineChangeInitializeCounter"));
    }

    private void AddOnlineChangeInitializeCounterStatements(Operator op, ISequenceStatement2 workToDoOnOnlineChange)
    {
      if (CompilerVersions.GE_V35_4)
      {
        IExpression val = LMBuilder.CreateOperatorExpression(null, op, CreateOnlineChangeInitializeCounterExpression(), LMBuilder.CreateLiteralExpression(null, 1L));
        IExpressionStatement assignment = LMBuilder.CreateAssignmentStatement(null, CreateOnlineChangeInitializeCounterExpression(), val);
        var sequence = new List<IStatement>();
        sequence.Add(assignment);
        var definedExpression = LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, CreateOnlineChangeInitializeCounterExpression()));
        var ifStatement = LMBuilder.CreatePragmaIfStatement(null, definedExpression, LMBuilder.CreateSequenceStatement(null, sequence), null);
        workToDoOnOnlineChange.AddStatement(ifStatement);
      }
    }

    /// <summary>
    /// Creates the implementation of the SetClientData method for visulement
    /// </summary>
    private void GenerateSetClientData(bool bGenerateCodeForUserManagementAccess, bool bGenerateCodeForHotkeysWithAccessRights)
    {
      var setClientDataMethod = _visuFb.GetMethod("SetClientData");
      Debug.Assert(setClientDataMethod != null, "setClientDataMethod != null");

      // All statements below are appended to this sequence in order, and that order is the
      // execution order of the generated SetClientData.
      var ifInitStmt2 = setClientDataMethod.AssureImplementation(LMBuilder);
      

      var handleOnlineChangeForClient = LMHelp.CreateFunctionCallStatement(_context.Identifiers.Visu_HandleOnlineChangeForClients);
      var visuExitCall = LMHelp.CreateFunctionCallStatement("FB_Exit", LMHelp.Value_FALSE_Literal);
      var visuInitCall = LMHelp.CreateFunctionCallStatement("FB_Init", LMHelp.Value_TRUE_Literal, LMHelp.Value_FALSE_Literal);
      var initVersion = LMHelp.CreateFunctionCallExpression("GetInitializeVersion");
      var lastFoundVersion = LMHelp.CreateVarExpr(_variables.LastFoundVersionVar);
      var initCall = LMHelp.CreateFunctionCallStatement("Initialize", LMHelp.CreateVarExpr(_variables.ParentVisuVar));

      var staticStateCall = LMHelp.CreateFunctionCallStatement("SetStaticState");
      var invalidateCall = LMHelp.CreateFunctionCallStatement(_context.Identifiers.Visu_FctInvalidateAll, GetNthInputArgument(setClientDataMethod, 0));

      // An online change is detected when the stored last-found version differs from the current
      // GetInitializeVersion() result.
      IExpression isOnlineChange = LMBuilder.CreateOperatorExpression(null, Operator.NotEquals, lastFoundVersion, initVersion);

      ISequenceStatement2 onlineChangeCodeSeq = LMHelp.CreateSequenceStatement();
      // The stored version is updated first, so later calls do not repeat the re-initialization.
      onlineChangeCodeSeq.AddStatement(LMBuilder.CreateAssignmentStatement(null, DUP(lastFoundVersion), DUP(initVersion)));
      // The counter is incremented before FB_Exit, FB_Init and Initialize and decremented after
      // them, so it is raised only while that re-initialization runs.
      AddOnlineChangeInitializeCounterStatements(Operator.Increment, onlineChangeCodeSeq);
      onlineChangeCodeSeq.AddStatement(visuExitCall);
      onlineChangeCodeSeq.AddStatement(visuInitCall);
      onlineChangeCodeSeq.AddStatement(initCall);
      AddOnlineChangeInitializeCounterStatements(Operator.Decrement, onlineChangeCodeSeq);
      // After re-initialization, the static state is set, every client is invalidated through the
      // first input argument, and online-change handling for clients runs.
      onlineChangeCodeSeq.AddStatement(staticStateCall);
      onlineChangeCodeSeq.AddStatement(invalidateCall);
      onlineChangeCodeSeq.AddStatement(handleOnlineChangeForClient);

      ifInitStmt2.AddStatement(LMBuilder.CreateIfStatement(null, isOnlineChange, onlineChangeCodeSeq));

      // Separately, if the initialization variable is set, Initialize(0) and SetStaticState run;
      // this is independent of the online-change branch.
      ifInitStmt2.AddStatement(LMBuilder.CreateIfStatement(null, LMHelp.CreateVarExpr(_variables.InitializationVar),
        LMHelp.CreateSequenceStatement(
          LMHelp.CreateFunctionCallStatement("Initialize", LMHelp.Value_0_Literal),
          DUP(staticStateCall))));

      // The client data is stored before the child loop, and the user-group code below
      // dereferences this stored variable.
      ifInitStmt2.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr(_variables.ClientDataVar), GetNthInputArgument(setClientDataMethod, 0)));

      //Call the function for each child
      DeclareLoopVar(setClientDataMethod);

      // Each child element gets SetClientData with the same input arguments this method received.
      var setClientDataCall = LMHelp.CreateMethodCallStatement(CreateElementAccessInLoop(), "SetClientData", MethodInputArguments(setClientDataMethod));
      ifInitStmt2.AddStatement(CreateElementLoop(setClientDataCall));

      // The local user group is refreshed from the client's current user group id on each call, if
      // user management or hotkeys with access rights are enabled.
      if (bGenerateCodeForUserManagementAccess || bGenerateCodeForHotkeysWithAccessRights)
      {
        //Implementation if UserManagement is available:
        //_dwLocalUserGroup := GetLocalUsergroup(pClientData^.GlobalData.CurrentUserGroupId);
        IExpression localUserGroup = LMHelp.CreateVarExpr("_dwLocalUserGroup");
        IExpression clientUserGroupId = LMBuilder.CreateCompoAccessExpression(null,
                                                                               LMHelp.CreateDerefCompo(LMHelp.CreateVarExpr(_variables.ClientDataVar),
                                                                               "GlobalData"),
                                                                               LMHelp.CreateVarExpr("CurrentUserGroupId"));

        IExpression getLocalUserGroupExpr = LMHelp.CreateFunctionCallExpression("GetLocalUsergroup", clientUserGroupId);
        IStatement assignLocalUserGroup = LMBuilder.CreateAssignmentStatement(null, localUserGroup, getLocalUserGroupExpr);
        ifInitStmt2.AddStatement(assignLocalUserGroup);
      }
    }
    #endregion
  }
}
