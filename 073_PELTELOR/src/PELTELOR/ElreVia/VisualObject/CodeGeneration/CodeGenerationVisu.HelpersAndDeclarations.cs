namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Text;
   using PELTELOR.ElreVia.Core;
   using PELTELOR.ElreVia.Core.LanguageModel;
   using PELTELOR.ElreVia.Core.Messages;
   using PELTELOR.ElreVia.VisualElem;
   using Common = PELTELOR.ElreVia.VisualObject.Common;

   /// <summary>Implements code generation for a single visualization.</summary>
   internal partial class CodeGenerationVisu
   {
      /// <summary>Class to remember the group id and element position.</summary>
      public class UserGroupandElement
      {
         /// <summary>The group id.</summary>
         public int GroupId;
         /// <summary>The element number.</summary>
         public int ElementNo;

         /// <summary>
         /// Initializes a new instance of the <see cref="UserGroupandElement"/> class.
         /// </summary>
         /// <param name="iGroup">The group id.</param>
         /// <param name="iElement">The element number.</param>
         public UserGroupandElement(int iGroup, int iElement)
         {
            // Stores both values exactly as given, with no range or uniqueness check, so negative
            // or repeated group ids are kept.
            this.GroupId = iGroup;
            this.ElementNo = iElement;
         }
      }

      /// <summary>Helper for sorting the group id.</summary>
      private class GroupComparer : IComparer<UserGroupandElement>
      {
         /// <summary>
         /// Compares the group id.
         /// </summary>
         /// <param name="x">The x.</param>
         /// <param name="y">The y.</param>
         /// <returns>Compare of group id values.</returns>
         public int Compare(UserGroupandElement x, UserGroupandElement y)
         {
            // Orders ascending by GroupId alone, so entries with equal ids compare as 0 and keep
            // no defined order under an unstable sort such as List.Sort; ElementNo plays no part.
            return x.GroupId.CompareTo(y.GroupId);
         }
      }

      /// <summary>Class to store the group id and group name.</summary>
      public class GroupIdAndName
      {
         /// <summary>The group id.</summary>
         public int GroupId;
         /// <summary>The name for this group.</summary>
         public string GroupName;

         /// <summary>
         /// Initializes a new instance of the <see cref="GroupIdAndName"/> class.
         /// </summary>
         /// <param name="iGroup">The group id.</param>
         /// <param name="stGroupName">Name of the group.</param>
         public GroupIdAndName(int iGroup, string stGroupName)
         {
            // Plain pairing of id and name with no validation; a null name is stored unchanged.
            this.GroupId = iGroup;
            this.GroupName = stGroupName;
         }
      }

      /// <summary>Class to store a group id and the child frame array offset.</summary>
      public class GroupIdAndOffset
      {
         /// <summary>The group id.</summary>
         public int _iGroupId;
         /// <summary>The offset.</summary>
         public int _iOffset;

         /// <summary>
         /// Initializes a new instance of the <see cref="GroupIdAndOffset"/> class.
         /// </summary>
         /// <param name="iGroupID">The group id.</param>
         /// <param name="iOffset">The offset.</param>
         public GroupIdAndOffset(int iGroupID, int iOffset)
         {
            // Holds the offset as given; nothing here ties it to a real array bound.
            this._iGroupId = iGroupID;
            this._iOffset = iOffset;
         }
      }

      /// <summary>Gets the visual language model builder.</summary>
      private ILanguageModelBuilder3 LMBuilder
      {
         get
         {
            // Read through the context on every access rather than cached, so it always reflects
            // the context's current helper.
            return this._context.LMHelp.Builder;
         }
      }

      /// <summary>Gets the language model helper.</summary>
      private LanguageModelHelper LMHelp
      {
         get
         {
            // The same helper object whose Builder the LMBuilder property returns, so both
            // properties stay consistent.
            return this._context.LMHelp;
         }
      }

      /// <summary>Helper for generating the error code for the visualization.</summary>
      private class ErrorHelper
      {
         /// <summary>Code gen reference.</summary>
         private CodeGenerationVisu _codeGen;
         /// <summary>List of statements to generate errors.</summary>
         private List<IStatement> _errors = new List<IStatement>();

         /// <summary>Initializes a new instance of the <see cref="ErrorHelper"/> class.</summary>
         /// <param name="codegen">The code gen instance.</param>
         internal ErrorHelper(CodeGenerationVisu codegen)
         {
            Debug.Assert(codegen != null, "codegen != null");
            this._codeGen = codegen;
            // The stateless checks run inside the constructor, so _errors already holds their
            // statements before any other member is called.
            this.CheckStatelessErrors();
         }

         /// <summary>Checks all error which do not need any state or inital search for instances.</summary>
         private void CheckStatelessErrors()
         {
            // This order fixes the order of messages in the final sequence: unicode check, visu
            // manager check, interface errors, then complex element errors.
            this.AddUnicodeErrorCheck();
            this.CheckVisuManagerIfNecessary();
            this.CheckInterfaceErrorsIfNeeded();
            this.CheckComplexElemInitializationsErrors();
         }

         /// <summary>Creates error messages for complex element initializations if neccessary.</summary>
         private void CheckComplexElemInitializationsErrors()
         {
            // The complex element helper decides whether errors exist; only then is its combined
            // error statement added, as a single entry.
            if (this._codeGen._complexElemInit.HasErrors)
            {
               this._errors.Add(this._codeGen._complexElemInit.ErrorStatements(this._codeGen.LMHelp));
            }
         }

         /// <summary>Creates error messages for interface errors.</summary>
         private void CheckInterfaceErrorsIfNeeded()
         {
            // With no interface info or no variable array there is nothing to check, and no
            // interface messages are produced.
            if (this._codeGen._context.InterfaceInfo != null && this._codeGen._context.InterfaceInfo.Variables != null)
            {
               VarInfo[] variables = this._codeGen._context.InterfaceInfo.Variables;
               foreach (VarInfo info in variables)
               {
                  // <ParameterStringOf>
                  if (info.GetAttributeValue("ParameterStringOf") != null)
                  {
                     // Collects every problem for this variable, so one variable can yield several
                     // separate messages.
                     List<string> stuff = new List<string>();
                     // The attribute is accepted only on VAR_INPUT variables.
                     if (info.vartype != Operator.VAR_INPUT)
                     {
                        stuff.Add(string.Format(Strings.ParameterStringOfOnlyOnInputs_Error_Pattern, "ParameterStringOf"));
                     }

                     // The type text is trimmed and upper-cased before the prefix test, so "
                     // string(80)" passes while "WSTRING" fails, since it does not start with
                     // STRING.
                     if (!info.type.Trim().ToUpperInvariant().StartsWith("STRING"))
                     {
                        stuff.Add(string.Format(Strings.ParameterStringOfOnlyOnStrings_Error_Pattern, "ParameterStringOf"));
                     }

                     string sourceVar = info.GetAttributeValue("ParameterStringOf");
                     // An attribute that is present but empty is reported as a missing source.
                     if (string.IsNullOrEmpty(sourceVar))
                     {
                        stuff.Add(string.Format(Strings.ParameterStringOfMissingSource_Error_Pattern, "ParameterStringOf"));
                     }

                     // Check that the corresponding source exists.
                     if (stuff.Count == 0)
                     {
                        Debug.Assert(!string.IsNullOrEmpty(sourceVar));
                        bool found = false;
                        for (int i = 0; i < variables.Length; ++i)
                        {
                           VarInfo another = variables[i];

                           // Source needs to be a different variable
                           if (string.Compare(another.name, info.name, StringComparison.OrdinalIgnoreCase) != 0)
                           {
                              // Names are matched ordinally and ignoring case; the first match
                              // ends the search.
                              if (string.Compare(another.name, sourceVar, StringComparison.OrdinalIgnoreCase) == 0)
                              {
                                 found = true;
                                 break;
                              }
                           }
                        }

                        if (!found)
                        {
                           stuff.Add(string.Format(Strings.ParameterStringOfMissingSourceVar_Error_Pattern, sourceVar, "ParameterStringOf"));
                        }
                     }

                     if (stuff.Count > 0)
                     {
                        foreach (string part in stuff)
                        {
                           // Each problem becomes its own error statement tied to the variable's
                           // source position, so the message points at the declaration.
                           this._errors.Add(this._codeGen._context.LMHelp.CreateMessageStatement(part, Severity.Error, info.sourceposition, true));
                        }
                     }
                  }
               }
            }
         }

         /// <summary>Checks if the visual manager is correctly initialized, if the visualization is a child of another.</summary>
         private void CheckVisuManagerIfNecessary()
         {
            // The check only applies when the visualization has a parent object, which a non-empty
            // parent GUID indicates.
            if (this._codeGen._context.VisualObject.MetaObject.ParentObjectGuid != Guid.Empty)
            {
               IStatement trueStatement = this._codeGen.LMHelp.CreateMessageStatement(Strings.VisualManagerMissing, Severity.Error, true);
               IExpression condition = this._codeGen.LMBuilder.CreateDefinedExpression(null, this._codeGen.LMBuilder.CreateVariableReference(null, this._codeGen.LMHelp.CreateVarExpr("g_LinMemManInit")));
               condition = this._codeGen.LMBuilder.CreatePragmaOperatorExpression(null, Operator.LOGICALNOT, condition, null);
               IStatement ifStatement = this._codeGen.LMBuilder.CreatePragmaIfStatement(null, condition, this._codeGen.LMHelp.CreateSequenceStatement(trueStatement), null);
               this._errors.Add(ifStatement);
            }
         }

         /// <summary>Add error checks for unicode strings and not activated visu manager.</summary>
         private void AddUnicodeErrorCheck()
         {
            IStatement trueStatement = this._codeGen.LMHelp.CreateMessageStatement(Strings.InconsistentUnicodeSettings, Severity.Error, true);
            // Starts from defined(VISU_USEWSTRING) and negates it when unicode strings are
            // enabled, so the error fires exactly when the option and the define disagree: with
            // the option on and the define missing, NOT defined is true and the error fires; with
            // both on, it stays silent.
            IExpression condition = this._codeGen.LMHelp.CreateCompilerDefineDefined("VISU_USEWSTRING");
            if (VisualOptionsWatcher.Singleton.UseUnicodeStrings)
            {
               condition = this._codeGen.LMBuilder.CreatePragmaOperatorExpression(null, Operator.LOGICALNOT, condition, null);
            }

            IStatement ifStatement = this._codeGen.LMBuilder.CreatePragmaIfStatement(null, condition, this._codeGen.LMHelp.CreateSequenceStatement(trueStatement), null);
            // Added on every run, whatever the option's value, because one of the two branches
            // always applies.
            this._errors.Add(ifStatement);
         }

         /// <summary>Generates error messages for duplicate instance names.</summary>
         internal void CheckForDuplicateInstanceNames()
         {
            // Not part of the stateless checks; a caller has to invoke this after instance names
            // are known, and before GetErrorMessages, for duplicate name errors to appear.
            if (this._codeGen._instanceNameHelp.HasErrors)
            {
               foreach (IStatement statement in this._codeGen._instanceNameHelp.ErrorMessages)
               {
                  this._errors.Add(statement);
               }
            }
         }

         /// <summary>Gets the error messages.</summary>
         /// <returns>The list of messages.</returns>
         internal ISequenceStatement2 GetErrorMessages()
         {
            // Wraps all collected statements, in the order they were added, into one sequence;
            // with no entries the sequence is empty.
            return this._codeGen.LMBuilder.CreateSequenceStatement(null, this._errors);
         }
      }

      /// <summary>Helper for creation of visu flag attribute commands.</summary>
      private partial class SetVisuFlagsInternalHelper
      {
         /// <summary>Name of the pointer parameter.</summary>
         private const string BoolPointer = "pBool";

         /// <summary>Code generation visu.</summary>
         private readonly CodeGenerationVisu _codeGen;
         /// <summary>Method command.</summary>
         private readonly Method _method;

         /// <summary>Parameter containing the visu flag.</summary>
         private readonly IExpression _param1;
         /// <summary>Target visu flag variable to set.</summary>
         private readonly IExpression _param2;

         /// <summary>Initializes a new instance of the <see cref="SetVisuFlagsInternalHelper"/> class.</summary>
         /// <param name="codeGen">The code gen.</param>
         /// <param name="method">The method.</param>
         public SetVisuFlagsInternalHelper(CodeGenerationVisu codeGen, Method method)
         {
            Debug.Assert(codeGen != null, "codeGen != null");
            Debug.Assert(method != null, "method != null");

            this._codeGen = codeGen;
            this._method = method;
            // The first input argument is the flag value and the second is the target flag
            // variable; both are asserted present, so the method must have at least two input
            // arguments.
            this._param1 = this._codeGen.GetNthInputArgument(method, 0);
            Debug.Assert(this._param1 != null, "_param1 != null");

            this._param2 = this._codeGen.GetNthInputArgument(method, 1);
            Debug.Assert(this._param2 != null, "_param2 != null");
         }

         /// <summary>Gets the overall result.</summary>
         /// <returns>Overall result.</returns>
         internal IStatement GetResult()
         {
            ISequenceStatement result = this._codeGen._context.LMHelp.CreateSequenceStatement();
            // Repaint handling comes before forwarding to frames in the generated sequence.
            result.AddStatement(this.GenerateRepaintHandling());
            result.AddStatement(this.GenerateForwardToFramesCode());

            return result;
         }
      }

      /// <summary>Generates programm command to initialize form input files.</summary>
      /// <returns>statement sequency.</returns>
      private IStatement GenerateInputFbInitializationCode()
      {
         var result = this.LMHelp.CreateSequenceStatement();
         // GenInp refers to the input function block instance declared in
         // AddCodegenInternalVariables under that fixed name.
         var gen = this.LMHelp.CreateVarExpr("GenInp");
         // Initialize is called with THIS before any assignment, so the input block is set up
         // before its members are written.
         var initCall = this.LMHelp.CreateMethodCallStatement(gen, "Initialize", this.LMBuilder.CreateThisExpression(null));
         result.AddStatement(initCall);

         if (this._context.InterfaceInfo != null && this._context.InterfaceInfo.Variables != null)
         {
            foreach (VarInfo info in this._context.InterfaceInfo.Variables)
            {
               // Only redirected variables are copied; for each one the generated line assigns the
               // visualization's variable of that name to the member of GenInp with the same name.
               if (this._context.InterfaceInfo.IsRedirectedVariable(info))
               {
                  IStatement initStmt = this.LMHelp.CreateAssignStatementVar2Compo("GenInp", info.name, info.name, Operator.VAR_ACCESS);
                  result.AddStatement(initStmt);
               }
            }
         }

         return result;
      }

      /// <summary>
      /// For every element that has a complex initialization instance, copies each redirected
      /// interface variable into that instance. With 3 such elements and 2 redirected variables, 6
      /// assignments are produced. The result is an empty sequence when there is no interface info
      /// or no element has an instance.
      /// </summary>
      private IStatement GenerateComplexElementInitializationCode(DynamicInstancesList_Base dynamicInstances)
      {
         Debug.Assert(dynamicInstances != null, "dynamicInstances != null");
         var result = this.LMHelp.CreateSequenceStatement();

         // generate local variable redirections
         if (this._context.InterfaceInfo != null && this._context.InterfaceInfo.Variables != null)
         {
            foreach (FlatVisualElementEntry entry in this._context.AllElementsFlat)
            {
               string initInstance = dynamicInstances.GetComplexInitInstance(entry.Element);
               // Elements without a complex initialization instance return null or empty and are
               // skipped.
               if (!string.IsNullOrEmpty(initInstance))
               {
                  foreach (VarInfo info in this._context.InterfaceInfo.Variables)
                  {
                     if (this._context.InterfaceInfo.IsRedirectedVariable(info))
                     {
                        // The instance name serves as the target object, and the member and source
                        // variable share the interface variable's name.
                        IStatement initStmt = this.LMHelp.CreateAssignStatementVar2Compo(initInstance, info.name, info.name, Operator.VAR_ACCESS);
                        result.AddStatement(initStmt);
                     }
                  }
               }
            }
         }

         return result;
      }

      /// <summary>Generates the initialization code for the visualization.</summary>
      /// <param name="dynamicInstances">Dynamic visu instance information.</param>
      /// <param name="elem">The element.</param>
      /// <param name="elemInstance">The element instance.</param>
      /// <param name="descriptionTree">The description tree.</param>
      /// <returns>The statement with the generated code.</returns>
      private IStatement GenerateAdditionalInitCode(FindDynamicInstancesVisitor dynamicInstances, IVisualElem elem, string elemInstance, ITypeNodeTree descriptionTree)
      {
         Debug.Assert(dynamicInstances != null, "dynamicInstances != null");
         Debug.Assert(elem != null, "elem != null");
         Debug.Assert(elemInstance != null, "elemInstance != null");
         Debug.Assert(descriptionTree != null, "descriptionTree != null");

         // The input type node generator is always used; the complex element generator is added
         // only when dynamic instances include complex init instances.
         List<IAdditionalGeneration> gens = new List<IAdditionalGeneration>(2);
         gens.Add(new InputTypeNodeInitialisationGenerator());
         if (dynamicInstances.UsedDynamicInstances.HasComplexInitInstances())
         {
            gens.Add(new ComplexElementInitializationGenerator());
         }

         AdditionalCodeGeneratorVisitor additionalGenVis = new AdditionalCodeGeneratorVisitor(this._context, elem, elemInstance, gens, dynamicInstances.UsedDynamicInstances);
         // The visitor walks the element's description tree and collects text fragments from the
         // active generators.
         descriptionTree.Accept(additionalGenVis);
         StringBuilder stmtText = new StringBuilder();
         foreach (string str in additionalGenVis.GeneratedExpressions)
         {
            // Fragments are joined with no separator, so each generator's text must already be
            // complete Structured Text statements.
            stmtText.Append(str);
         }

         if (stmtText.Length > 0)
         {
            // The joined text is parsed as an ST snippet into a statement; when nothing was
            // generated an empty statement is returned instead of parsing empty text.
            return this.LMBuilder.ParseSTSnippet(stmtText.ToString(), true);
         }

         return this.LMBuilder.CreateEmptyStatement(null);
      }

      /// <summary>
      /// Generates code that allocates background client data once: IF idx = -1 THEN idx :=
      /// RegisterClientData(1); IF idx = -1 THEN log a warning. Because the index variable is
      /// declared with initial value -1, the first run registers, and later runs skip the call once
      /// a valid index is stored.
      /// </summary>
      private IStatement GenerateAllocateClientDataCode()
      {
         // Depends on AddCodegenInternalVariables having set the index variable's name beforehand.
         Debug.Assert(this._variables.BackgroundClientIndexVar != null, "_variables.BackgroundClientIndexVar != null");

         // The visualization's name is built into the logged text, so the warning names the
         // visualization that failed.
         string errorPattern = string.Format("Visu <{0}> was not able to allocate data for the handling of the background", this._context.VisualObject.MetaObject.Name);
         // Logging variant used when LOG_WARNING is defined as a plain constant.
         IStatement msg113 = LMHelp.CreateFunctionCallStatement(
            "LogAdd",
            LMHelp.CreateVarExpr("LOG_STD_LOGGER"),
            this.LMBuilder.CreateLiteralExpression(null, string.Empty),
            LMHelp.CreateVarExpr("LOG_WARNING"),
            LMHelp.Value_0_Literal,
            LMHelp.Value_0_Literal,
            this.LMBuilder.CreateLiteralExpression(null, errorPattern));

         // Variant for when LOG_WARNING exists only as LogClass.LOG_WARNING; the value is
         // converted from UDINT to DINT before it is passed as the class argument.
         IExpression exp = this.LMBuilder.CreateConversionExpression(
            null,
            TypeClass.TYPE_UDINT,
            TypeClass.TYPE_DINT,
            this.LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("LogClass"), LMHelp.CreateVarExpr("LOG_WARNING")));

         IStatement msg114 = LMHelp.CreateFunctionCallStatement(
            "LogAdd",
            LMHelp.CreateVarExpr("LOG_STD_LOGGER"),
            this.LMBuilder.CreateLiteralExpression(null, string.Empty),
            exp,
            LMHelp.Value_0_Literal,
            LMHelp.Value_0_Literal,
            this.LMBuilder.CreateLiteralExpression(null, errorPattern));

         // if include pragma ELSE ... ENDIF
         IExpression logConstexpr = this.LMBuilder.CreateDefinedExpression(
            null,
            this.LMBuilder.CreateVariableReference(
               null,
               LMHelp.CreateVarExpr("LOG_WARNING")));

         // if include pragma ELSE ... ENDIF
         IExpression logStructExpr = this.LMBuilder.CreateDefinedExpression(
            null,
            this.LMBuilder.CreateVariableReference(
               null,
               this.LMBuilder.CreateCompoAccessExpression(
                  null,
                  LMHelp.CreateVarExpr("LogClass"),
                  LMHelp.CreateVarExpr("LOG_WARNING"))));

         IStatement warnStatemt = this.LMBuilder.CreatePragmaIfStatement(
            null,
            logStructExpr,
            LMHelp.CreateSequenceStatement(msg114),
            null);

         IStatement log2Constlogger = this.LMBuilder.CreatePragmaIfStatement(
            null,
            logConstexpr,
            LMHelp.CreateSequenceStatement(msg113),
            LMHelp.CreateSequenceStatement(warnStatemt));

         IExpression logExistsExpr = this.LMBuilder.CreateDefinedExpression(
            null,
            this.LMBuilder.CreatePouReference(
               null,
               LMHelp.CreateVarExpr("LogAdd")));

         // The whole logging block is also guarded by defined(LogAdd), so no call is compiled when
         // that POU does not exist.
         IStatement ifLogExists = this.LMBuilder.CreatePragmaIfStatement(
            null,
            logExistsExpr,
            LMHelp.CreateSequenceStatement(log2Constlogger),
            null);

         IExpression callMethod = LMHelp.CreateMethodCallExpression(
            LMHelp.CreateObjectExpression(this._context.Identifiers.AddtionalClientDataManagerInst),
            "RegisterClientData",
            LMHelp.Value_1_Literal);

         // Stores the index returned by RegisterClientData(1); a result of -1 means the allocation
         // failed, and the warning follows.
         IStatement ifDataMissing = this.LMBuilder.CreateAssignmentStatement(
            null,
            LMHelp.CreateVarExpr(this._variables.BackgroundClientIndexVar),
            callMethod);

         IExpression checkResExpr = this.LMBuilder.CreateOperatorExpression(
               null,
               Operator.EQUAL,
               LMHelp.CreateVarExpr(this._variables.BackgroundClientIndexVar),
               this.LMBuilder.CreateLiteralExpression(null, -1L));

         IStatement ifCheckRes = this.LMBuilder.CreateIfStatement(
               null,
               checkResExpr,
               LMHelp.CreateSequenceStatement(ifLogExists),
               null);

         // The outer test compares against -1 in the same form as the inner one; it is passed
         // through DUP rather than reusing the checkResExpr object in a second place in the tree.
         IExpression retExpr = this.DUP<IExpression>(checkResExpr);

         // The outer IF has no ELSE part: once the index is not -1, none of this code runs.
         return this.LMBuilder.CreateIfStatement(
            null,
            retExpr,
            LMHelp.CreateSequenceStatement(ifDataMissing, ifCheckRes));
      }

      /// <summary>Adds the function block attributes.</summary>
      private void AddFunctionblockAttributes()
      {
         // determining interface state, tell the visu that it has interface info
         this._visuFb.AddAttribute("visuattr_hasinterfacechecksum");

         // add interface info to to low level FB
         // no interface: not valid in new version
         if (this._context.InterfaceInfo != null)
         {
            // The interface checksum attribute is added only with interface info; without it the
            // block is marked empty instead, while the checksum marker attribute above is always
            // added.
            this._visuFb.AddAttribute(Attributes.GeneratedVisuAttributes.GetInterfaceChecksumAttribute(this._context.InterfaceInfo.Checksum));
         }
         else
         {
            this._visuFb.AddAttribute("visuattr_emptyinterface");
         }

         // add profile compatibility to to low level FB
         if (this._context.VisualObject.ProfileCompatibilityId >= 0)
         {
            // Profile compatibility is recorded only for ids of 0 or more; a negative id adds
            // neither attribute.
            this._visuFb.AddAttribute("visuattr_hasprofilecompatibility");
            this._visuFb.AddAttribute(Attributes.GeneratedVisuAttributes.GetProfileCompatibilityAttribute(this._context.VisualObject.ProfileCompatibilityId));
         }
      }

      /// <summary>Generates all variables for the function block.</summary>
      /// <param name="dynamicInstances">Dynamic instance information.</param>
      private void CreateDeclarations(FindDynamicInstancesVisitor dynamicInstances)
      {
         Debug.Assert(dynamicInstances != null, "dynamicInstances != null");

         // Order matters: dynamic instances are collected before their declarations are read
         // below, since the visitor registers them during collection.
         this.AddDialogSpecialVariablesIfNecessary();
         this.DeclareElemInstanceArrays();
         this.CollectDynamicInstancesAndGroupedElements(dynamicInstances);

         // add array variable for the elements
         this._visuFb.DeclareVariable(
            VarInfo.Create(
               "IElemArray",
               string.Format("ARRAY[0..{0}] OF {1}", this._context.VisualElemList.Count - 1, this._context.Identifiers.Interfaces.IVisualElement)));

         // add further variables for dynamic instances, these are registered in the dynamic instances object
         foreach (VarInfo info in dynamicInstances.UsedDynamicInstances.GetDeclarations())
         {
            this._visuFb.DeclareVariable(info);
         }

         // Dialog status is worked out from the usage, and decides whether the dialog interface
         // variable is declared.
         this.AddCodegenInternalVariables(Utilities.IsDialogVisualization(this._usage));
         if (this._context.InterfaceInfo != null)
         {
            foreach (VarInfo info in this._context.InterfaceInfo.VariablesForInterfaceDeclaration)
            {
               this._visuFb.DeclareVariable(info);
               // Interface variable names are invalidated in the name helper after they are
               // declared, so they are marked as taken in that helper.
               this._varNamesHelper.InvalidateVarName(info.name);
            }

            foreach (IStatement statement in this._context.InterfaceInfo.MessageStatements(this._context.LMHelp))
            {
               // Interface messages are attached as declaration messages rather than being added
               // as code statements.
               this._visuFb.AddDeclarationMessage(statement);
            }
         }
      }

      /// <summary>Inits all CodeGen-internal variables.</summary>
      private void AddCodegenInternalVariables(bool isDialog)
      {
         // Names are made unique with the identifier generator seeded by the visualization name;
         // each chosen name is kept in _variables so later generators refer to the same variable.
         var namer = new UniqueSignatureVariables(this._context.IdentifierGenerator, this._context.VisualObject.MetaObject.Name);
         this._variables.ClientDataVar = namer.GetUniqueVarname("_pCurrentClientData");
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.ClientDataVar, "POINTER TO " + this._context.Identifiers.VisuStructClientData));

         this._variables.BackgroundClientIndexVar = namer.GetUniqueVarname("_iBackgroundVarClientIndex");
         // Initial value -1 marks "no background client data yet", the state that
         // GenerateAllocateClientDataCode tests for.
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.BackgroundClientIndexVar, "DINT", "-1"));

         this._variables.LastFoundVersionVar = namer.GetUniqueVarname("_uiLastFoundVersion");
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.LastFoundVersionVar, "UDINT"));

         this._variables.InitializationVar = namer.GetUniqueVarname("_bToInitialize");
         // Starts as TRUE, so the block begins in the to-be-initialized state.
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.InitializationVar, "BOOL", "TRUE"));

         this._variables.ParentVisuVar = namer.GetUniqueVarname("_visParent");
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.ParentVisuVar, this._context.Identifiers.Interfaces.IVisualization));

         // Declared under the fixed name GenInp, not through the namer, because
         // GenerateInputFbInitializationCode refers to it by that literal name.
         this._visuFb.DeclareVariable(VarInfo.Create("GenInp", Common.GetVisuInputFbName(this._context.VisualObject.MetaObject.Name)));

         this._variables.NamespaceVar = namer.GetUniqueVarname("_stNamespace");
         var p = VarInfo.Create(this._variables.NamespaceVar, "STRING");
         // The init_namespace attribute is set on the namespace string variable.
         p.AddAttribute("init_namespace");
         this._visuFb.DeclareVariable(p);

         // Only the name is reserved here; this method declares no variable for it.
         this._variables.FramesCountArrayVar = namer.GetUniqueVarname("_maxFrameChildren");

         this._variables.InterfaceVar_IVisualElement = namer.GetUniqueVarname("_itfVisualElem");
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.InterfaceVar_IVisualElement, this._context.Identifiers.Interfaces.IVisualElement));

         this._variables.InterfaceVar_IVisualization = namer.GetUniqueVarname("_itfVisualization");
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.InterfaceVar_IVisualization, this._context.Identifiers.Interfaces.IVisualization));

         if (isDialog)
         {
            // Declared only for dialog visualizations; otherwise this name in _variables is not
            // set here.
            this._variables.InterfaceVar_IVisualizationDialog = namer.GetUniqueVarname("_itfVisualizationDialog");
            this._visuFb.DeclareVariable(VarInfo.Create(this._variables.InterfaceVar_IVisualizationDialog, this._context.Identifiers.Interfaces.IVisualizationDialog));
         }

         this._variables.VisuFlagsInternal = namer.GetUniqueVarname("_uiVisuFlagsInternal");
         this._visuFb.DeclareVariable(VarInfo.Create(this._variables.VisuFlagsInternal, "UDINT"));

         if (CompilerVersions.GE_V35_3)
         {
            // Declared only when CompilerVersions.GE_V35_3 is set; otherwise no frame index
            // variable or name is set here.
            this._variables.FrameVisuIndex = namer.GetUniqueVarname("_iFrameVisuIndex");
            this._visuFb.DeclareVariable(VarInfo.Create(this._variables.FrameVisuIndex, "INT"));
         }
      }

      /// <summary>Registers dynamic instances and counts frames and put grouped elements into a list.</summary>
      /// <param name="dynamicInstances">The visitor for dynamic instances.</param>
      private void CollectDynamicInstancesAndGroupedElements(FindDynamicInstancesVisitor dynamicInstances)
      {
         Debug.Assert(dynamicInstances != null, "dynamicInstances != null");
         foreach (FlatVisualElementEntry entry in this._context.AllElementsFlat)
         {
            // The visitor needs the current element and its type node tree set before Accept, so
            // that instances found are attributed to this element.
            dynamicInstances.CurrentElement = entry.Element;
            // Each element's description tree is looked up by its identification and asserted
            // present.
            ITypeNodeTree elemDesc = this._context.DescriptionTrees.GetTypeNodeTree(entry.Element.Identification);
            Debug.Assert(elemDesc != null, "elemDesc != null");
            dynamicInstances.SetTypeNodeTree(elemDesc);
            elemDesc.Accept(dynamicInstances);

            // if element is nested: create tuple with complex element + non-zero children
            IVisualElem5 complex;
            IVisualElem[] nested;
            // Nested elements are registered with their complex parent and nested children for
            // later declaration and initialization.
            if (Utilities.IsNestedElement(entry.Element, out complex, out nested))
            {
               dynamicInstances.UsedDynamicInstances.AddNestedElement(complex, nested);
            }
         }
      }

      /// <summary>Generates the variables for the FBs of all elements.</summary>
      private void DeclareElemInstanceArrays()
      {
         this._instanceNameHelp.AddDeclarations(this._visuFb);
      }

      /// <summary>Adds special dialog variables if possible.</summary>
      private void AddDialogSpecialVariablesIfNecessary()
      {
         if (Utilities.IsDialogVisualization(this._usage))
         {
            // The interface pointer is declared only for dialogs that have at least one interface
            // variable; _result is declared for every dialog.
            if (this._context.InterfaceInfo != null && this._context.InterfaceInfo.Variables != null && this._context.InterfaceInfo.Variables.Length > 0)
            {
               // Pointer type name is the visualization name plus the dialog type extension.
               this._visuFb.DeclareVariable(VarInfo.Create("_pInterface", "POINTER TO " + this._context.VisualObject.MetaObject.Name + Common.DIALOG_DUT_EXTENSION));
            }

            this._visuFb.DeclareVariable(VarInfo.Create("_result", this._context.Identifiers.Visu_DialogResult));
         }
      }

      /// <summary>Generates the code of checks for error conditions.</summary>
      /// <param name="globalErrorChecks">The global error checks.</param>
      private void GenerateErrorCode(GlobalErrorChecks globalErrorChecks)
      {
         Debug.Assert(globalErrorChecks != null, "globalErrorChecks != null");
         Method init = this._visuFb.GetMethod("Initialize");
         // Makes sure Initialize has an implementation before statements are appended to it.
         init.AssureImplementation(this.LMBuilder);

         // Global error checks go at the end of the existing Initialize body.
         init.Implementation.AddStatement(globalErrorChecks.ErrorStatements(this.LMHelp));
      }

      /// <summary>Generates the code for complex elements like WL.RadarChart.</summary>
      private void GenerateComplexElementsCode()
      {
         // Delegates all complex element code output to the complex element helper, giving it the
         // shared context.
         this._complexElemInit.PutCode(this._context);
      }
   }
}
