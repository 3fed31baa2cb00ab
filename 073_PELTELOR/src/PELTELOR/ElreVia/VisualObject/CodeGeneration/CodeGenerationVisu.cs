/*
 * Turns one visualization object into a function block in the language model. The constructor
 * picks a normal or a dialog function block template from the usage type derived from the object,
 * and Generate either builds the method bodies or emits error code, then adds the block to the
 * language model in both cases. GenerateCode runs a fixed sequence: declarations first, then one
 * generator per method, all sharing the variable names in _variables, the complex element data and
 * one frame-count helper, with dialog-only methods added for dialog usage. The two
 * FillGroupIDAndOffsetList overloads recurse to give every element of a nested group tree a
 * position in one flat offset space.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    partial class CodeGenerationVisu
    {
        private const String LOOP_VAR = "_visu_localloop_element_index";

        private const String TEMP_POINT_VAR = "ptTemp";
        private const String TEMP_BACKGROUND_FLAGS_VAR = "dwBgFlagsTemp";
        private const String TEMP_BACKGROUND_VAR = "dwBgStructTemp";


        /// <summary>
        /// Filled from the context at the start of GenerateCode and handed to the dynamic-instance
        /// visitor, so it must be filled before that visitor is built; later it also supplies extra
        /// used variables for the element info.
        /// </summary>
        private readonly ComplexElementInitialization _complexElemInit = new ComplexElementInitialization();
        private readonly UniqueVarNameHelper _varNamesHelper = new UniqueVarNameHelper();

        private readonly CodeGenContext _context;
        private readonly ComplexInputInstances _complexInputInstances;

        /// <summary>
        /// Holds the names of variables declared in the generated block, such as the background
        /// client index, the parent visu and the frames count array, which several generators below
        /// reference.
        /// </summary>
        private readonly GeneratedVisuFbVariables _variables = new GeneratedVisuFbVariables();
        private readonly FunctionBlock _visuFb;
        private readonly VisualUsageType _usage;
        private readonly ElementInstanceNameHelper _instanceNameHelp;


        /// <summary>
        /// Both arguments are required and rejected with ArgumentNullException; the function block
        /// itself is created here, so every Generate call builds into this one instance.
        /// </summary>
        internal CodeGenerationVisu(
                    CodeGenContext context,
                    ComplexInputInstances complexInputInstances)
        {
            if (context == null)
            {
                throw  new ArgumentNullException("context");
            }

            if( complexInputInstances == null)
            {
                throw new ArgumentNullException("complexInputInstances");
            }


            _context = context;
            _complexInputInstances = complexInputInstances;
            // Built once from the flat list of all elements, so instance names stay consistent
            // across all generated methods.
            _instanceNameHelp = new ElementInstanceNameHelper(_context.LMHelp, _context.AllElementsFlat);
            

            var visuObject = _context.VisualObject; ;
            // The usage type decides both which template is used here and, in GenerateCode,
            // whether the dialog methods are generated.
            this._usage = Utilities.DeriveUsageType(visuObject.MetaObject);

            var visuTypename = Common.GetVisuTypename(visuObject.MetaObject.Name);
            // Only Normal usage gets the plain visu template with the final flag false; every
            // other usage type gets the dialog template.
            if (_usage == VisualUsageType.Normal)
            {
                _visuFb = FunctionBlockTemplates.CreateVisuFb(
                                context.LMHelp.Builder,
                                visuTypename,
                                visuObject.LanguageModelEntries.VisuFbDescription,
                                visuObject.MetaObject.ObjectGuid,
                                _context.MajorLanguageModelVersion,
                                false);
            }
            else
            {
                _visuFb = FunctionBlockTemplates.CreateVisuDialogFb(context.LMHelp.Builder,
                                visuTypename,
                                visuObject.LanguageModelEntries.VisuFbDescription,
                                visuObject.MetaObject.ObjectGuid,
                                _context.MajorLanguageModelVersion);
            }

            if( _visuFb != null)
            {
                // The hide attribute is added only when interface info exists and requests it;
                // without interface info the block stays visible.
                if (context.InterfaceInfo != null &&
                    context.InterfaceInfo.HasAttributeHide)
                {
                    _visuFb.AddAttribute(CompileAttributes.ATTRIBUTE_HIDE);
                }
            }
        }

        /// <summary>
        /// On any global error only error code is generated, but the function block is still added
        /// to the language model, so a block with that name exists either way.
        /// </summary>
        internal void Generate(GlobalErrorChecks globalErrorChecks, IEnumerable<string> usedInputVariables)
        {
            Debug.Assert(globalErrorChecks != null, "globalErrorChecks != null");
            Debug.Assert(usedInputVariables != null, "usedInputVariables != null");

            if (globalErrorChecks.NoErrors)
            {
                GenerateCode(usedInputVariables);
                GenerateComplexElementsCode();
            }
            else
            {
                GenerateErrorCode(globalErrorChecks);
            }

            // The same OmitUpToDateCheck flag that adds the checksum attribute in GenerateCode is
            // passed here.
            _visuFb.AddToLanguageModel(LMBuilder, LMHelp.LanguageModel, _context.OmitUpToDateCheck);
        }

        /// <summary>
        /// The call order matters: declarations must exist before the method generators refer to
        /// them, and the same frame-count helper is shared by GenerateInit and
        /// GenerateGetUpdateRects.
        /// </summary>
        private void GenerateCode(IEnumerable<string> usedInputVariables)
        {
            Debug.Assert(usedInputVariables != null, "usedInputVariables != null");

            _complexElemInit.Fill(_context);
            var findDynInstVisitor = new FindDynamicInstancesVisitor(_context, _complexElemInit, _instanceNameHelp);
            CreateDeclarations(findDynInstVisitor);

            AddFunctionblockAttributes();

            var framesCountHelp = new FramesMaximalElementCounterHelp(_variables.FramesCountArrayVar, _context.LMHelp);

            // A copy of the caller's names, so appending to it leaves the caller's sequence
            // untouched.
            var assignedInputVariables = new List<string>();
            assignedInputVariables.AddRange(usedInputVariables);

            bool hasUserManagementAccess = false;
            bool isAccessCheckNeeded = false;

            List<GroupIdAndName> lstGroupIdAndName; 
            // Also collects the distinct user groups referenced by hotkey access rights, which the
            // user management step consumes.
            bool HasHotkeys = CheckForHotkeysAndGroups(out lstGroupIdAndName);

            // On compilers older than this version both flags stay false, so no access rights
            // interface is added and the Paint, SetClientData and HandleInput generators get
            // false.
            if (CompilerVersions.GE_V35_2)
            {
                GenerateUserManagementAccess(out hasUserManagementAccess, out isAccessCheckNeeded, HasHotkeys, lstGroupIdAndName);
            }
            if (hasUserManagementAccess)
            {
                _visuFb.AddInterface(LMBuilder.CreateCompoAccessExpression(null,
                                        LMHelp.CreateVarExpr("VisuElems"), 
                                        LMHelp.CreateVarExpr("IVisualisationAccessRights")));
            }

            // The object version is stored as a checksum attribute only when the up-to-date check
            // is omitted.
            if (_context.OmitUpToDateCheck)
            {
                _visuFb.AddAttribute("uptodate_check_checksum", _context.VisualObject.ObjectVersion.ToString());
            }

            GenerateInit(findDynInstVisitor, assignedInputVariables, framesCountHelp);
            GenerateUpdate(findDynInstVisitor, assignedInputVariables);
            GenerateSetStaticState();
            GenerateGetSurroundingRect();
            GeneratePaint(hasUserManagementAccess);
            GenerateGetUpdateRects(framesCountHelp);
            GenerateSetClientData(hasUserManagementAccess, isAccessCheckNeeded);
            GenerateHandleInput(hasUserManagementAccess);
            GenerateGetSize();
            // Added after GenerateInit and GenerateUpdate have run, so of these generators only
            // GenerateElementInfo and later ones see the complex element variables in the list.
            assignedInputVariables.AddRange(_complexElemInit.GetUsedVariables(_context.VisualObject));
            GenerateElementInfo(assignedInputVariables);
            GenerateGetTranslator();
            // The same helper builds two accessor methods that differ only in method name and
            // array name.
            GenerateGetArbitraryArrayHelp("GetElementArray", "IElemArray");
            GenerateGetArbitraryArrayHelp("GetElementIdArray", "ElemIdArray");
            GenerateSetVisuFlagsInternal();
            GenerateGetName();
            GenerateGetNamespace();
            GenerateReinit();
            GenerateGetInitializeVersion();
            GenerateExit();
            // The six dialog methods exist only in the dialog template, so they are generated only
            // for dialog usage.
            if (Utilities.IsDialogVisualization(_usage))
            {
                GenerateDialogGetInterface();
                GenerateDialogSetInterface();
                GenerateDialogGetInterfaceSize();
                GenerateDialogGetInstance();
                GenerateDialogGetResult();
                GenerateDialogSetResult(); 
            }
        }

        /// <summary>
        /// Returns true as soon as any configured hotkey implements IHotkeyInput2, even one without
        /// access rights; groups are collected only from those hotkeys' access rights, and the out
        /// list is never null.
        /// </summary>
        private bool CheckForHotkeysAndGroups(out List<GroupIdAndName> GroupIdAndName)
        {
            bool result = false;
            GroupIdAndName = new List<GroupIdAndName>();
            ICollection<IHotkeyInput> hotkeys =  this._context.VisualObject.Hotkeys.ConfiguredHotkeys;
            foreach (IHotkeyInput param in hotkeys)
            {
                if (param is IHotkeyInput2)
                {
                    result = true;
                    IHotkeyInput2 hotkeyInput2 = param as IHotkeyInput2;
                    if (hotkeyInput2.AccessRights != null)
                    {
                        foreach (IVisuAccessRightHotkeyInfo info in hotkeyInput2.AccessRights)
                        {
                            GroupIdAndName gp = new GroupIdAndName(info.GroupId, info.GroupName);
                            // Duplicate detection relies on whatever equality GroupIdAndName
                            // defines for List.Contains; this is a linear search per entry.
                            if (!GroupIdAndName.Contains(gp))
                            {
                                GroupIdAndName.Add(gp);
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The generated SetResult stores its first input argument in _result, which the generated
        /// GetResult returns.
        /// </summary>
        private void GenerateDialogSetResult()
        {
            var setResult = _visuFb.GetMethod("SetResult");
            Debug.Assert(setResult != null, "setResult != null");
            var codeBlockSetResult = setResult.AssureImplementation(LMBuilder);
            var param = GetNthInputArgument(setResult, 0);
            Debug.Assert(param != null, "param != null");
            codeBlockSetResult.AddStatement(
                                    LMBuilder.CreateAssignmentStatement(null,
                                                                        LMHelp.CreateVarExpr("_result"),
                                                                        param));
        }
        private void GenerateDialogGetResult()
        {
            var getResult = _visuFb.GetMethod("GetResult");
            Debug.Assert(getResult != null, "getResult != null");
            var codeBlockGetResult = getResult.AssureImplementation(LMBuilder);
            // In the generated code, assigning to the method's own name sets its return value.
            codeBlockGetResult.AddStatement(
                                    LMBuilder.CreateAssignmentStatement(null,
                                                                        LMHelp.CreateVarExpr("GetResult"),
                                                                        LMHelp.CreateVarExpr("_result")));
        }

        /// <summary>
        /// The generated GetInstance returns the function block instance itself.
        /// </summary>
        private void GenerateDialogGetInstance()
        {
            var getInstance = _visuFb.GetMethod("GetInstance");
            Debug.Assert(getInstance != null, "getInstance != null");
            var codeBlockGetInstance = getInstance.AssureImplementation(LMBuilder);
            codeBlockGetInstance.AddStatement(
                                    LMBuilder.CreateAssignmentStatement(null,
                                                                        LMHelp.CreateVarExpr("GetInstance"),
                                                                        LMBuilder.CreateThisExpression(null)));

        }

        /// <summary>
        /// The size is that of the dialog structure type named after the visualization plus the
        /// dialog extension; with no interface info or no interface variables the method returns 0.
        /// </summary>
        private void GenerateDialogGetInterfaceSize()
        {
            var getInterfaceSizeMethod = _visuFb.GetMethod("GetDialogInterfaceSize");
            Debug.Assert(getInterfaceSizeMethod != null, "getInterfaceSize != null");
            var codeBlock = getInterfaceSizeMethod.AssureImplementation(LMBuilder);

            var leftSide = LMHelp.CreateVarExpr("GetDialogInterfaceSize");
            if (_context.InterfaceInfo != null &&
                _context.InterfaceInfo.Variables.Length > 0)
            {
                var dutReferenze = LMHelp.CreateVarExpr(_context.VisualObject.MetaObject.Name + Common.DIALOG_DUT_EXTENSION);
                codeBlock.AddStatement(
                    LMBuilder.CreateAssignmentStatement(null,
                        leftSide,
                        LMBuilder.CreateOperatorExpression(null, Operator.SIZEOF, dutReferenze)));
            }
            else
            {
                codeBlock.AddStatement(LMBuilder.CreateAssignmentStatement(null, leftSide, LMHelp.Value_0_Literal));
            }
        }

        /// <summary>
        /// Copies each interface variable from the caller's structure into the block's variable of
        /// the same name; for a variable x the generated body stores pInterface in _pInterface,
        /// then assigns the dereferenced member x of _pInterface to x.
        /// </summary>
        private void GenerateDialogSetInterface()
        {
            var setInterfaceMethod = _visuFb.GetMethod("SetDialogInterface");
            Debug.Assert(setInterfaceMethod != null, "setInterfaceMethod != null");
            var codeBlock = setInterfaceMethod.AssureImplementation(LMBuilder);

            // Without interface variables only the TRUE return is generated and _pInterface is
            // left unchanged.
            if (_context.InterfaceInfo != null &&
                    _context.InterfaceInfo.Variables.Length > 0)
            {
                var validSequence = LMHelp.CreateSequenceStatement();
                validSequence.AddStatement(
                            LMBuilder.CreateAssignmentStatement(null,
                                LMHelp.CreateVarExpr("_pInterface"),
                                LMHelp.CreateVarExpr("pInterface")));
                foreach (var info in _context.InterfaceInfo.Variables)
                {
                    validSequence.AddStatement(
                        LMBuilder.CreateAssignmentStatement(null,
                            LMHelp.CreateVarExpr(info.name),
                            LMHelp.CreateDerefCompo(LMHelp.CreateVarExpr("_pInterface"), info.name)));
                }
                // The copy runs only when pInterface is not 0, so a null pointer is never
                // dereferenced, yet the method still returns TRUE.
                var ifExpression = LMBuilder.CreateOperatorExpression(
                                null,
                                Operator.NOT_EQUAL,
                                LMHelp.CreateVarExpr("pInterface"),
                                LMHelp.Value_0_Literal);

                codeBlock.AddStatement(LMBuilder.CreateIfStatement(null, ifExpression,
                                            validSequence));
            }

            codeBlock.AddStatement(
                LMBuilder.CreateAssignmentStatement(null,
                    LMHelp.CreateVarExpr("SetDialogInterface"),
                    LMHelp.Value_TRUE_Literal));
        }

        /// <summary>
        /// Mirror of SetDialogInterface: the same pointer guard, but each block variable is written
        /// back into the member of the same name in the caller's structure.
        /// </summary>
        private void GenerateDialogGetInterface()
        {
            var getInterfaceMethod = _visuFb.GetMethod("GetDialogInterface");
            Debug.Assert(getInterfaceMethod != null, "getInterfaceMethod != null");
            var codeBlock = getInterfaceMethod.AssureImplementation(LMBuilder);

            if (_context.InterfaceInfo != null &&
                    _context.InterfaceInfo.Variables.Length > 0)
            {
                var validSequence = LMHelp.CreateSequenceStatement();
                validSequence.AddStatement(
                            LMBuilder.CreateAssignmentStatement(null,
                                LMHelp.CreateVarExpr("_pInterface"),
                                LMHelp.CreateVarExpr("pInterface")));
                foreach (var info in _context.InterfaceInfo.Variables)
                {
                    validSequence.AddStatement(
                        LMBuilder.CreateAssignmentStatement(null,
                            LMHelp.CreateDerefCompo(
                                LMHelp.CreateVarExpr("_pInterface"), info.name),
                            LMHelp.CreateVarExpr(info.name)));
                }

                var ifExpression = LMBuilder.CreateOperatorExpression(
                                null,
                                Operator.NOT_EQUAL,
                                LMHelp.CreateVarExpr("pInterface"),
                                LMHelp.Value_0_Literal);

                codeBlock.AddStatement(LMBuilder.CreateIfStatement(null, ifExpression,
                                            validSequence));
            }

            codeBlock.AddStatement(
                LMBuilder.CreateAssignmentStatement(null,
                    LMHelp.CreateVarExpr("GetDialogInterface"),
                    LMHelp.Value_TRUE_Literal));
        }

        /// <summary>
        /// The generated FB_Exit unregisters the background client data and then releases resources
        /// when the block has a parent visualization.
        /// </summary>
        private void GenerateExit()
        {
            var exitMethod = _visuFb.GetMethod("FB_Exit");
            Debug.Assert(exitMethod != null, "exitMethod != null");
            var block = exitMethod.AssureImplementation(LMBuilder);
            var paramExpr = GetNthInputArgument(exitMethod, 0);
            Debug.Assert(paramExpr != null, "param != null");

            var backgroundClientIndex = LMHelp.CreateVarExpr(_variables.BackgroundClientIndexVar);
            IStatement unregisterStatement = LMHelp.CreateMethodCallStatement(
                                                    LMHelp.CreateObjectExpression(
                                                        _context.Identifiers.AddtionalClientDataManagerInst),
                                                    "UnregisterClientData",
                                                    backgroundClientIndex);
            // Resetting the index to -1 after unregistering makes a later FB_Exit skip the
            // unregister, since -1 fails the guard below.
            IStatement assignInvalidIndexClientIndex = LMBuilder.CreateAssignmentStatement(
                                                    null,
                                                    DUP(backgroundClientIndex),
                                                    LMBuilder.CreateLiteralExpression(null, -1L));
            // Unregistering happens only when the first FB_Exit input is FALSE and a client index
            // is registered, meaning it is not -1.
            IExpression unregisterGuardExpr = LMBuilder.CreateOperatorExpression(
                                            null,
                                            Operator.AND,
                                            LMBuilder.CreateOperatorExpression(
                                                null,
                                                Operator.NOT,
                                                paramExpr),
                                            LMBuilder.CreateOperatorExpression(
                                                null,
                                                Operator.NOT_EQUAL,
                                                DUP(backgroundClientIndex),
                                                LMBuilder.CreateLiteralExpression(null, -1L)));

            block.AddStatement(
                LMBuilder.CreateIfStatement(
                    null,
                    unregisterGuardExpr,
                    LMHelp.CreateSequenceStatement(
                        unregisterStatement,
                        assignInvalidIndexClientIndex)));

            // The resources exit helper is called with the dereferenced instance only when the
            // parent visu variable is greater than 0.
            var condExpr = LMBuilder.CreateOperatorExpression(
                                    null,
                                    Operator.GREATER,
                                    LMHelp.CreateVarExpr(_variables.ParentVisuVar),
                                    LMHelp.Value_0_Literal);
            block.AddStatement(LMBuilder.CreateIfStatement(
                                    null,
                                    condExpr,
                                    LMHelp.CreateSequenceStatement(
                                        LMHelp.CreateFunctionCallStatement(
                                            _context.Identifiers.Visu_FctResourcesExitHelp,
                                            LMHelp.ThisDeref
                                        ))));
        }

        /// <summary>
        /// Fills the groupId to offset list.
        /// </summary>
        /// <param name="groupIDAndOffset">The group ID and offset list.</param>
        /// <param name="htElementToFlatIndex">The ht element to flat index.</param>
        /// <param name="htElementIndexAndOffset">The ht element index and offset.</param>
        /// <param name="elemList">The elem list.</param>
        private void FillGroupIDAndOffsetList(
          List<GroupIdAndOffset> groupIDAndOffset, 
          Hashtable htElementToFlatIndex, 
          Hashtable htElementIndexAndOffset, 
          IVisualElemList elemList)
        {

      // Offsets at this top level are plain positions 0 to Count-1; the first nested list begins
      // at Count. Example: top list A, B, C where B nests B1, B2: A gets 0, B gets 1, C gets 2,
      // B's group gets start 3, and B1 and B2 get 3 and 4.
      int iCurrentOffset = 0;
      int iCount = elemList.Count;

      foreach (IVisualElem _ve in elemList)
      {
        IVisualElem14 ve = _ve as IVisualElem14; 
        // Hashtable.Add throws if an element appears twice in the tree, so each element may occur
        // only once.
        htElementIndexAndOffset.Add(_ve, iCurrentOffset);
        if (ve.NestedElements != null && 
          ve.NestedElements.Length > 0)
        {
          // htElementToFlatIndex must hold every element that has nested elements; a missing key
          // yields null, and unboxing it to int throws.
          groupIDAndOffset.Add(new GroupIdAndOffset((int)htElementToFlatIndex[_ve], iCount));
          // iCount is passed by ref, so after the recursion it points past everything the nested
          // tree used, and the next group starts there.
          FillGroupIDAndOffsetList(groupIDAndOffset, htElementToFlatIndex, htElementIndexAndOffset, ve.NestedElements, ref iCount);
        }
        iCurrentOffset++;
      }

        }
        /// <summary>
        /// Fills the groupId to offset list.
        /// </summary>
        /// <param name="groupIDAndOffset">The groupd ID and offset list.</param>
        /// <param name="htElementToFlatIndex">The ht element to flat index.</param>
        /// <param name="htElementIndexAndOffset">The ht element index and offset.</param>
        /// <param name="elemList">The elem list.</param>
        /// <param name="iCurrentOffset">The i current offset.</param>
        private void FillGroupIDAndOffsetList(
                            List<GroupIdAndOffset> groupIDAndOffset,
                            Hashtable htElementToFlatIndex,
                            Hashtable htElementIndexAndOffset,
                            IVisualElem[] elemList,
                            ref int iCurrentOffset)
        {

            // All elements of one list get contiguous offsets from iStartOffset, and nested lists
            // are placed after the whole list. Example: with iCurrentOffset 3 and list B1, B2, B1
            // gets 3, B2 gets 4 and the first nested group starts at 5.
            int iCurrentIndex = 0;
            int iStartOffset = iCurrentOffset;

            //this loop doesn't increment "iCurrentIndex" or "iCurrentOffset" at this place
            iCurrentOffset = iCurrentOffset + elemList.Length;
            foreach (IVisualElem _ve in elemList)
            {
                IVisualElem14 ve = _ve as IVisualElem14; 
                htElementIndexAndOffset.Add(_ve, iCurrentIndex + iStartOffset);
                if (ve.NestedElements != null &&
                    ve.NestedElements.Length > 0)
                {
                    // The group start is the current end of used offsets; the recursive call then
                    // moves iCurrentOffset past that group's elements and their descendants, so a
                    // later sibling group begins after them.
                    groupIDAndOffset.Add(new GroupIdAndOffset((int)htElementToFlatIndex[_ve], iCurrentOffset));
                    FillGroupIDAndOffsetList(groupIDAndOffset, htElementToFlatIndex, htElementIndexAndOffset, ve.NestedElements, ref iCurrentOffset);
                }
                iCurrentIndex++;
            }

        }
    } // end class CodeGenerationVisu

} // end namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
