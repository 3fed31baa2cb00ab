/*
 * Builds the generated input-handling function block for a visualization from the flattened
 * element list, the configured hotkeys and an optional interface description. Generate creates the
 * block from a template, collects variable declarations per method and sets up Initialize. It then
 * gives each element either a plain GetElementInfo answer or, through the nested per-element
 * generator, per-event action code and calls forwarded to complex input instances. Element
 * instance names are swapped for array-style names while element and hotkey code is generated,
 * then restored. The run shares state across steps: _usedVars gathers variable names from
 * generated action code, and _bHasAccessRights is set while Initialize is built and later handed
 * to hotkey generation. Declarations are added only after all code exists, so every method touched
 * is known.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using IHotkeyInput2 = PELTELOR.ElreVia.VisualObject.IHotkeyInput2;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Holds the state of one generation run. SetColumnInputActions and
    /// SetOptimizeElemInstanceVarNames are read inside Generate, so they take effect only when
    /// called before it.
    /// </summary>
    internal class CodeGenerationInputs
    {
        #region Constants

        /// <summary>
        /// Name of the block variable that is declared and assigned in Initialize only when a
        /// hotkey carries access rights. It is typed as a pointer to the visualization block, whose
        /// name is the object name plus Common.VISU_FB_EXTENSION.
        /// </summary>
        private const string parentVisuVariable = "_pParentVisu";
        /// <summary>
        /// Used both to fetch the block's own Initialize method and as the method name in calls to
        /// the base class and to complex input instances.
        /// </summary>
        private const string InitMethod = "Initialize";
        #endregion


        #region Fields

        private readonly CodeGenContext _context;
        private readonly ComplexInputInstances _complexInputInstances;

        /// <summary>
        /// Filled with variable names found in each action's generated ST text. Duplicates are
        /// kept, and the list itself is passed to hotkey generation.
        /// </summary>
        private readonly List<string> _usedVars = new List<string>();
        /// <summary>
        /// When non-null, Generate runs in table-column mode: input configurations are read without
        /// description trees, sub-elements are included in variable collection, and each generated
        /// action is also recorded here.
        /// </summary>
        private CodeGenerationTableDefinition.ColumnInputActions _columnInputActions = null;

        /// <summary>
        /// When true, element instance names are replaced during generation and restored
        /// afterwards.
        /// </summary>
        private bool _optimizeElemInstanceVarNames = true;

        // Variables to pass a TcRight to visualizations
        private bool _bHasAccessRights = false;

        /// <summary>
        /// Maps a complex input's implementation name to its wrapper; a null lookup result is
        /// reported as not installed.
        /// </summary>
        private readonly ComplexInputsCache _complexInputsCache = new ComplexInputsCache();
        #endregion


        #region Construction

        /// <summary>
        /// Throws ArgumentNullException on a null context. The complex input instance registry is
        /// bound to the same context.
        /// </summary>
        internal CodeGenerationInputs(CodeGenContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
            _complexInputInstances = new ComplexInputInstances(_context);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Returns the live list rather than a copy, so it reflects names added by later
        /// generation.
        /// </summary>
        internal IEnumerable<string> UsedVariables { get { return _usedVars; } }

        internal void SetColumnInputActions(CodeGenerationTableDefinition.ColumnInputActions columnInputActions)
        {
            _columnInputActions = columnInputActions;
        }

        internal void SetOptimizeElemInstanceVarNames(bool value)
        {
            _optimizeElemInstanceVarNames = value;
        }

        internal FunctionBlock Generate()
        {
            // The position in this flat list becomes each element's ElementIndexAll.
            var allElements = _context.AllElementsFlat;

            // the GetElementInfo functionBlock
            FunctionBlock inputsFb = FunctionBlockTemplates.CreateVisuInputsFb(_context.LMHelp.Builder, Common.GetVisuInputFbName(_context.VisualObject.MetaObject.Name), _context.VisualObject.LanguageModelEntries.VisuInputsPou, _context.VisualObject.MetaObject.ObjectGuid, _context.MajorLanguageModelVersion);

            // The hide attribute is added only when interface info exists and requests it.
            if (inputsFb != null && _context.InterfaceInfo != null && _context.InterfaceInfo.HasAttributeHide)
            {
                inputsFb.AddAttribute(PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_HIDE);
            }

            // The wrapper caches method wrappers, so each method is fetched once and later counted
            // as used.
            InputHandlingFB inputsFbWrapper = new InputHandlingFB(inputsFb);

            // InputActionsCodeOncePerVisuTable needed for linkage of one shot actions (e.g. local action linkage for VC buttons) within InputHandling
            InputActionsCodeOncePerVisuTable singletonCodeTable = new InputActionsCodeOncePerVisuTable(_context.LMHelp.Builder);


            // Create a variable declaration table for the input object method
            IEnumerable<VarInfo> itfVars = DeclareInterfaceVariables(inputsFb);
            // The table receives the interface variables just declared on the block as its
            // already-declared set.
            InputHandlingVariableDeclarationTable variables = CollectVariablesToDeclare(itfVars);

            // Initialize is built before elements and hotkeys: it places the base-class call first
            // and computes _bHasAccessRights, which GenerateHotkeysCode needs.
            InputHandlingFBMethod initMethod = InitializeBaseClass(inputsFbWrapper);

            // Renaming happens before element and hotkey generation so their code sees the new
            // names. The backup is null when optimization is off.
            List<string> backupNamesOfInstanceVariables = RenameInstanceNamesIfNecessary(allElements);

            // Loop through all elements
            for (int i = 0; i < allElements.Count; i++)
            {
                // For example, the third element in the flat list gets ElementIndexAll 2.
                allElements[i].ElementIndexAll = i;
                GenerateInputForElement(allElements[i].Element, allElements[i].ElementIndexOrID, inputsFbWrapper, variables, singletonCodeTable);
            }

            // Runs after all elements, so the _usedVars it receives already holds the element
            // action variables.
            GenerateHotkeysCode(inputsFbWrapper, singletonCodeTable, itfVars);

            // Restores the original names by index, using the backup taken before generation.
            RevertInstanceNameRenaming(allElements, backupNamesOfInstanceVariables);

            // One-shot code collected from element and hotkey actions is appended to Initialize
            // after the base call and the optional parent assignment.
            initMethod.AddCodeForAllElements(singletonCodeTable.GetResult());

            // Method variables are declared only now, because only now does UsedMethods contain
            // every method touched by elements and hotkeys.
            DeclareMethodVariables(inputsFbWrapper, variables);

            // Complex input instances registered while elements were processed are declared as
            // block variables.
            inputsFb.DeclareVariables(_complexInputInstances.Declarations);



            inputsFb.DeclareVariables(variables.FBVariablesForActions);


            //VarDecl_EditType_Default
            AddVariableForEditTypeDefault(inputsFbWrapper, variables, inputsFb);

            //VarDecl_UnitConvExtVarData, VarDecl_UnitConvExtData
            AddVariablesForUnitConversion(inputsFb);

            // Finishes the block: sets its base, fills the used methods and removes the methods
            // that were never requested.
            return inputsFbWrapper.GetCode(_context.VisualObject.MetaObject.ProjectHandle, _context.LMHelp, variables);
        }


        /// <summary>
        /// Declares a DWORD tempFlag only when CompilerVersions.GE_V35_4 is true; otherwise it adds
        /// nothing.
        /// </summary>
        private void AddVariableForEditTypeDefault(InputHandlingFB inputsFbWrapper, InputHandlingVariableDeclarationTable variables, FunctionBlock inputsFb)
        {
            if (CompilerVersions.GE_V35_4)
            {
                inputsFb.DeclareVariable(VarInfo.Create("tempFlag", "DWORD"));
            }
        }

        /// <summary>
        /// Declares the two unit-conversion helper variables only when CompilerVersions.GE_V35_4 is
        /// true.
        /// </summary>
        private void AddVariablesForUnitConversion(FunctionBlock inputsFb)
        {
            if (CompilerVersions.GE_V35_4)
            {
                inputsFb.DeclareVariable(VarInfo.Create("extVarData", "VisuElems.PointerVarExtension"));
                inputsFb.DeclareVariable(VarInfo.Create("Conversion", "VisuElems.ExtensionData"));
            }
        }

        /// <summary>
        /// Resets the flag first, then stops at the first hotkey that implements IHotkeyInput2 and
        /// has a non-empty AccessRights collection. Hotkeys of other types never set the flag. If
        /// the flag is set, the parent pointer variable is declared, typed from the object name.
        /// </summary>
        private void CheckForHotkeysWithAccessRights(InputHandlingFB inputsFbWrapper)
        {
            _bHasAccessRights = false;

            var configuredHotkeys = _context.VisualObject.Hotkeys.ConfiguredHotkeys;
            foreach (var configuredHotkey in configuredHotkeys)
            {
                if (configuredHotkey is IHotkeyInput2)
                {
                    var hotkey = configuredHotkey as IHotkeyInput2;

                    if ((hotkey.AccessRights != null) && (hotkey.AccessRights.Count > 0))
                    {
                        _bHasAccessRights = true;
                        break;
                    }
                }
            }

            if (_bHasAccessRights)
            {
                var decl = string.Format("POINTER TO {0}", (_context.VisualObject.MetaObject.Name + Common.VISU_FB_EXTENSION));
                inputsFbWrapper.FunctionBlock.DeclareVariable(VarInfo.Create(parentVisuVariable, decl));
            }
        }

        /// <summary>
        /// For each method requested through the wrapper, looks up its declarations by method name
        /// and declares them unless the method reports that they were already declared.
        /// </summary>
        private static void DeclareMethodVariables(InputHandlingFB inputsFbWrapper, InputHandlingVariableDeclarationTable variables)
        {
            foreach (InputHandlingFBMethod method in inputsFbWrapper.UsedMethods)
            {
                InputHandlingMethodVariables methodDeclarations = variables[method.Method.Name];
                if (!method.AlreadyDeclared)
                {
                    method.DeclareVariables(methodDeclarations);
                }
            }
        }

        /// <summary>
        /// Hotkey generation is skipped entirely when no hotkey is configured. Otherwise it shares
        /// the wrapper, the one-shot table, the interface variables, _usedVars and the
        /// access-rights flag.
        /// </summary>
        private void GenerateHotkeysCode(InputHandlingFB inputsFbWrapper, InputActionsCodeOncePerVisuTable singletonCodeTable, IEnumerable<VarInfo> itfVars)
        {
            Debug.Assert(inputsFbWrapper != null, "inputsFbWrapper != null");
            Debug.Assert(singletonCodeTable != null, "singletonCodeTable != null");
            Debug.Assert(itfVars != null, "itfVars != null");

            // Consider only if ANY Hotkeys are configured
            if (_context.VisualObject.Hotkeys.ConfiguredHotkeys.Count > 0)
            {
                Hotkeys.HotkeysCodeGeneration hk = new Hotkeys.HotkeysCodeGeneration(_context.VisualObject.Hotkeys, _context.VisualObject.MetaObject, inputsFbWrapper, singletonCodeTable, itfVars, _usedVars, _context, _bHasAccessRights);
                hk.GenerateCode();
            }
        }

        /// <summary>
        /// A null backup means no renaming took place. Otherwise the backup's count must equal the
        /// element count, because names are restored position by position.
        /// </summary>
        private static void RevertInstanceNameRenaming(FlatVisualElementList elements, List<string> instanceNamesBackup)
        {
            if (instanceNamesBackup != null)
            {
                Debug.Assert(instanceNamesBackup.Count == elements.Count, "instanceNamesBackup.Count == elements.Count");
                for (int i = 0; i < elements.Count; i++)
                {
                    elements[i].Element.InstanceName = instanceNamesBackup[i];
                }
            }
        }

        /// <summary>
        /// Returns an empty array when there is no interface info, so callers can enumerate the
        /// result without a null check.
        /// </summary>
        private IEnumerable<VarInfo> DeclareInterfaceVariables(FunctionBlock inputsFb)
        {
            Debug.Assert(inputsFb != null, "inputsFb != null");

            IEnumerable<VarInfo> itfVars = new VarInfo[0];
            if (_context.InterfaceInfo != null)
            {
                itfVars = _context.InterfaceInfo.VariablesForInterfaceRedirection;
                inputsFb.DeclareVariables(itfVars);
            }
            return itfVars;
        }

        /// <summary>
        /// Returns null when optimization is off. Otherwise it saves each old name in element
        /// order, then replaces it with the name-helper mapping. The helper is built over all
        /// elements before any name changes.
        /// </summary>
        private List<string> RenameInstanceNamesIfNecessary(FlatVisualElementList elements)
        {
            Debug.Assert(elements != null, "elements != null");
            List<string> backupNamesOfInstanceVariables = null;
            if (_optimizeElemInstanceVarNames)
            {
                backupNamesOfInstanceVariables = new List<string>();
                ElementInstanceNameHelper instanceMap = new ElementInstanceNameHelper(_context.LMHelp, elements);
                for (int i = 0; i < elements.Count; i++)
                {
                    var element = elements[i].Element;
                    backupNamesOfInstanceVariables.Add(element.InstanceName);
                    element.InstanceName = instanceMap.GetArrayInstanceName(element.InstanceName);
                }
            }

            return backupNamesOfInstanceVariables;
        }


        /// <summary>
        /// Builds the start of Initialize: a call to Initialize on the base class, passing the
        /// template's parent-visu parameter. Then it checks hotkeys for access rights and, if any
        /// are found, assigns that parameter to the parent pointer variable.
        /// </summary>
        private InputHandlingFBMethod InitializeBaseClass(InputHandlingFB inputsFbWrapper)
        {
            Debug.Assert(inputsFbWrapper != null, "inputsFbWrapper != null");

            InputHandlingFBMethod method = inputsFbWrapper.GetMethod(InitMethod);

            IExpression pParent = _context.LMHelp.Builder.CreateVariableExpression(null, FunctionBlockTemplates.InputHandlingTemplate.ParentVisuParamVar);
            method.AddCodeForAllElements(_context.LMHelp.CreateMethodCallStatement(_context.LMHelp.CreateSuperDeref(), InitMethod, pParent));

            CheckForHotkeysWithAccessRights(inputsFbWrapper);

            if (_bHasAccessRights)
            {
                IExpression pParentThis = _context.LMHelp.CreateVarExpr(parentVisuVariable);
                IStatement ass = _context.LMHelp.Builder.CreateAssignmentStatement(null, pParentThis, pParent);

                method.AddCodeForAllElements(ass);
            }
            return method;
        }

        private void GenerateInputForElement(IVisualElem elem, VisualElemIndexOrID iElementIndexOrID, InputHandlingFB inputsFb, InputHandlingVariableDeclarationTable_Base variables, InputActionsCodeOncePerVisuTable singletonCodeTable)
        {
            IInputConfiguration inputCfg = null;
            // In column mode the configuration is read without description trees; otherwise the
            // context's description trees are passed in.
            if (_columnInputActions == null)
            {
                inputCfg = Utilities.GetInputConfiguration(elem, _context.DescriptionTrees);
            }
            else
            {
                inputCfg = Utilities.GetInputConfiguration(elem);
            }

            // if there is no special configuration and no configured complex input, we only need to setup the element info
            if (!LanguageModelUtilities.HasConfiguredInputByInputConfiguration(inputCfg) && inputCfg.StandardInputhandling)
            {
                var getElementInfoMethod = inputsFb.GetMethod("GetElementInfo");
                var getElementInfoVariable = _context.LMHelp.Builder.CreateVariableExpression(null, "GetElementInfo");
                var getElementInfoValue = _context.LMHelp.Value_1_Literal;
                var assignment = _context.LMHelp.Builder.CreateAssignmentStatement(null, getElementInfoVariable, getElementInfoValue);
                var retStatement = _context.LMHelp.Builder.CreateReturnStatement(null, null);
                getElementInfoMethod.AddElementCode(iElementIndexOrID._iElemIndex, _context.LMHelp.Builder, _context.LMHelp.CreateSequenceStatement(assignment, retStatement));
            }
            else // this element has at least configured actions or complex inputs
            {
                // Any configured action or complex input sends the element through the per-element
                // generator instead.
                var perElementGenerator = new CodeGenerationInputsPerElement(this, inputsFb, elem, inputCfg, iElementIndexOrID, variables, singletonCodeTable);
                perElementGenerator.GenerateCode();
            }
        }

        private InputHandlingVariableDeclarationTable CollectVariablesToDeclare(IEnumerable<VarInfo> alreadyDeclaredVars)
        {
            InputHandlingVariableDeclarationTable variables = new InputHandlingVariableDeclarationTable(alreadyDeclaredVars);

            // Sub-elements are processed only in column mode.
            variables.SetProcessSubElements(_columnInputActions != null);

            // Collect variables declarations based on configured events/actions
            variables.Collect(_context.AllElementsFlat.FlatElements, _context);
            return variables;
        }

        /// <summary>
        /// Exposes the registry filled by GenerateCodeForComplexInput, which is declared on the
        /// block during Generate.
        /// </summary>
        public ComplexInputInstances CreatedComplexInputInstances { get { return _complexInputInstances; } }
        #endregion

        /// <summary>
        /// Generates code for one element's configured events and complex inputs. It writes into
        /// the parent's private _usedVars, column actions and complex input registry.
        /// </summary>
        private class CodeGenerationInputsPerElement
        {
            private readonly InputHandlingFB _inputsFb;
            private readonly IVisualElem _elem;
            private readonly InputHandlingVariableDeclarationTable_Base _declarations;
            private readonly VisualSourcePosition _sourcePosBase;
            private readonly IInputConfiguration _inputConfig;
            private readonly InputActionsCodeOncePerVisuTable _singletonCode;
            private readonly VisualElemIndexOrID _iElementIndexOrID;
            private readonly CodeGenerationInputs _parent;


            public CodeGenerationInputsPerElement(CodeGenerationInputs parent, InputHandlingFB inputsFb, IVisualElem elem, IInputConfiguration inputConfig, VisualElemIndexOrID iElementIndexOrID, InputHandlingVariableDeclarationTable_Base declarations, InputActionsCodeOncePerVisuTable singletonCode)
            {
                Debug.Assert(parent != null, "parent != null");
                Debug.Assert(inputsFb != null, "inputsFb != null");
                Debug.Assert(elem != null, "elem != null");
                Debug.Assert(inputConfig != null, "inputConfig != null");
                Debug.Assert(iElementIndexOrID != null, "iElementIndexOrID != null");
                Debug.Assert(iElementIndexOrID._iElemIndex >= 0, "iElemNr >= 0");
                Debug.Assert(iElementIndexOrID._iElemIndexOrID >= 0, "iElementIndexOrID >= 0");
                Debug.Assert(declarations != null, "declarations != null");
                Debug.Assert(singletonCode != null, "singletonCode != null");

                _parent = parent;
                _inputsFb = inputsFb;
                _elem = elem;
                _inputConfig = inputConfig;
                _iElementIndexOrID = iElementIndexOrID;
                _declarations = declarations;
                _singletonCode = singletonCode;

                // Base source position for the element, marked as a configured input. It is cloned
                // per event and per action so that numbering one does not change the others.
                _sourcePosBase = VisualSourcePosition.GetCompilePositionForElement(iElementIndexOrID);
                _sourcePosBase.ConfiguredInput = true;
            }


            /// <summary>
            /// Events are numbered by counting only those that contain actions. For example, events
            /// with 0, 2 and 1 actions get no number, 0 and 1. Complex inputs are handled after all
            /// events.
            /// </summary>
            internal void GenerateCode()
            {
                var inputEvents = _inputConfig.InputEvents;

                int inputEventIndex = 0;
                foreach (IInputEvent inputEvent in _inputConfig.InputEvents)
                {
                    if (GenerateCodeForInputEvent(inputEvent, inputEventIndex))
                    {
                        inputEventIndex++;
                    }
                }

                foreach (IComplexInput complexInput in _inputConfig.ComplexInputs)
                {
                    GenerateCodeForComplexInput(complexInput);
                }
            }




            /// <summary>
            /// Returns false only for an event without actions, so that event does not use up a
            /// number.
            /// </summary>
            private bool GenerateCodeForInputEvent(IInputEvent inputEvent, int nr)
            {
                Debug.Assert(inputEvent != null, "inputEvent != null");

                if (inputEvent.Actions.Length == 0)
                {
                    return false;
                }

                // Get the Element method of the function block (function block method with event name for this element)
                InputHandlingFBMethod method = _inputsFb.GetMethod(inputEvent.MethodName);
                Debug.Assert(method != null, "method != null");

                VisualSourcePosition sourcePosEvent = (VisualSourcePosition)_sourcePosBase.Clone();
                sourcePosEvent.ConfiguredInputEventNr = nr;

                // The action number advances only after non-empty code is added. Unsupported or
                // empty actions leave the number for the next action.
                int overallActionIndex = 0;
                foreach (IInputAction action in inputEvent.Actions)
                {
                    var sourcePosAction = (VisualSourcePosition)sourcePosEvent.Clone();
                    sourcePosAction.ConfiguredInputActionNr = overallActionIndex;

                    // Actions that implement IInputActionHasDeclaration but not
                    // IInputActionHasDeclaration2 produce an error message statement in the method
                    // instead of code.
                    if (action is IInputActionHasDeclaration && !(action is IInputActionHasDeclaration2))
                    {
                        // own Declaration no longer supported due to interfaces
                        method.AddCodeForAllElements(LMHelp.CreateMessageStatement(Strings.Error_InputActionNoLongerSupportedDueToInterfaces, Severity.Error, sourcePosAction, true));
                    }
                    else
                    {
                        // Insert one-time code for this action at the beginning of the 'InitInputMethod' ( of the Input Source Class FB), if 'action' implements 'IInputActionSingletonCodeProvider' )
                        _singletonCode.InsertCodeIfNeeded(action);

                        InputHandlingMethodVariables mthVars = _declarations[inputEvent.MethodName];
                        Debug.Assert(mthVars != null, "mthVars != null");

                        // Collects both the method-level and the block-level variables this action
                        // needs, which are passed into its code generation data.
                        var mthVarsToGenerate = mthVars.GetVariablesToDeclare(action);
                        var visuVarsToGenerate = _declarations.GetVariablesToDeclare(action);

                        // Generate code for 'action'
                        string stCode = action.GenerateSTCode(new InputActionCodeGenerationData(this.Context.VisualObject.MetaObject.ProjectHandle, this.Context.VisualObject.MetaObject.ObjectGuid, sourcePosAction.Position, _elem, mthVarsToGenerate, visuVarsToGenerate, (int)Context.MajorLanguageModelVersion));
                        if (!string.IsNullOrEmpty(stCode))
                        {
                            stCode = sourcePosAction.PositionPragma + stCode;
                            IStatement stmt = LMHelp.Builder.ParseSTSnippet(stCode, true);

                            method.AddElementCode(_iElementIndexOrID._iElemIndex, LMHelp.Builder, stmt);

                            VariableExpressionCollector varsInCode = new VariableExpressionCollector(stCode, false);
                            varsInCode.Collect();
                            _parent._usedVars.AddRange(varsInCode.CollectedExpressions);

                            if (_parent._columnInputActions != null)
                            {
                                // In column mode, the event method name, the final ST text, the
                                // element and the found variables are recorded as a column action.
                                _parent._columnInputActions.AddColumnInputAction(new CodeGenerationTableDefinition.ColumnInputAction(inputEvent.MethodName, stCode, _elem, varsInCode.CollectedExpressions));
                            }

                            overallActionIndex++;
                        }
                    }
                }

                return true;
            }


            /// <summary>
            /// Builds a statement that forwards one of the block's event methods to the matching
            /// method of a complex input instance. Null helpers or wrappers are rejected.
            /// </summary>
            internal class InputMethodCallForwarder
            {
                private ComplexInputFbWrapper _wrapper;
                private LanguageModelHelper _lmHelp;
                public InputMethodCallForwarder(LanguageModelHelper lmHelp, ComplexInputFbWrapper wrapper)
                {
                    if (lmHelp == null)
                    {
                        throw new ArgumentNullException("lmHelp");
                    }

                    if (wrapper == null)
                    {
                        throw new ArgumentNullException("wrapper");
                    }

                    _lmHelp = lmHelp;
                    _wrapper = wrapper;
                }

                /// <summary>
                /// For each IN or IN_OUT parameter of the external method, in order, it takes the
                /// first variable of the caller's template method that matches. A variable matches
                /// by case-insensitive name, or if it is the owning-element variable and the
                /// parameter carries the OwningElement attribute. Parameters with no match add no
                /// argument, so a method with IN a, OUT b and IN_OUT c, where only a matches, gets
                /// one argument. The instance expression is duplicated for each call.
                /// </summary>
                public IStatement ForwardCall(IExpression instanceTemplate, string methodCaller)
                {
                    Debug.Assert(instanceTemplate != null, "instanceTemplate != null");
                    Debug.Assert(methodCaller != null, "methodCaller != null");

                    var externalInputMethod = _wrapper.GetMethodInfoToCallInEventMethod(methodCaller);
                    Debug.Assert(externalInputMethod != null);

                    List<IExpression> calleeVariables = new List<IExpression>();

                    foreach (var input in GetCalleeInputs(externalInputMethod))
                    {
                        foreach (var varInfo in FunctionBlockTemplates.InputHandlingTemplate.GetMethod(methodCaller).Variables)
                        {
                            if (
                                // this statement is for standard varable names the complex input interface
                                input.Name.Equals(varInfo.name, StringComparison.OrdinalIgnoreCase)
                                ||
                                // or this statement is for the attribute approach used since VC40
                                (varInfo.name.Equals(FunctionBlockTemplates.InputHandlingTemplate.OwningElemVar, StringComparison.OrdinalIgnoreCase) && input.HasAttribute("OwningElement"))
                                )
                            {
                                calleeVariables.Add(_lmHelp.Builder.CreateVariableExpression(null, varInfo.name));
                                break;
                            }
                        }
                    }

                    IStatement invoke = _lmHelp.CreateMethodCallStatement(
                        _lmHelp.Duplicate(instanceTemplate),
                        externalInputMethod.MethodName,
                        calleeVariables);

                    return invoke;
                }

                /// <summary>
                /// Yields only IN and IN_OUT parameters, in declaration order.
                /// </summary>
                private static IEnumerable<IVisualElementInputVariable> GetCalleeInputs(
                    IVisualElementInputMethod mth)
                {
                    foreach (IVisualElementInputVariable varr in mth.Variables)
                    {
                        if (varr.VariableType == Operator.IN_PARAM ||
                            varr.VariableType == Operator.IN_OUT_PARAM)
                        {
                            yield return varr;
                        }
                    }
                }
            }

            /// <summary>
            /// The instance is registered before the implementation lookup, so it is declared even
            /// when the implementation is missing. In that case only an error is added to
            /// Initialize and nothing is forwarded.
            /// </summary>
            private void GenerateCodeForComplexInput(IComplexInput complexInput)
            {
                var complexInputInstance = _parent._complexInputInstances.AddInstance(_elem, _inputsFb.FunctionBlock.Name, complexInput);
                InputHandlingFBMethod initMethod = _inputsFb.GetMethod(InitMethod);

                ComplexInputFbWrapper wrapper = _parent._complexInputsCache.GetByFbName(complexInput.ImplementationName);
                if (wrapper == null)
                {
                    AddComplexInputNotInstalledError(complexInput, initMethod);
                    return;
                }

                ForwardInitializeCall(complexInputInstance, initMethod, wrapper);

                ForwardEventMethods(complexInputInstance, wrapper);
            }

            /// <summary>
            /// Adds a forwarding call to this element's section of each event method the wrapper
            /// needs.
            /// </summary>
            private void ForwardEventMethods(IExpression instance, ComplexInputFbWrapper inputWrapper)
            {
                var forwarder = new InputMethodCallForwarder(LMHelp, inputWrapper);
                foreach (string methodName in inputWrapper.NeededEventMethods)
                {
                    var elementMethod = _inputsFb.GetMethod(methodName);
                    Debug.Assert(elementMethod != null, "method != null");
                    elementMethod.AddElementCode(_iElementIndexOrID._iElemIndex, LMHelp.Builder, forwarder.ForwardCall(instance, methodName));
                }
            }

            /// <summary>
            /// Forwards Initialize only when the implementation has one. It passes the literal 0
            /// when that method takes an owning-element parameter; otherwise initValue stays null.
            /// </summary>
            private void ForwardInitializeCall(IExpression instance, InputHandlingFBMethod initMethod, ComplexInputFbWrapper inputWrapper)
            {
                if (inputWrapper.HasMethod(InitMethod))
                {
                    IExpression initValue = null;
                    if (inputWrapper.HasOwningElementInitializeParameter())
                    {
                        initValue = LMHelp.Builder.CreateLiteralExpression(null, 0L);
                    }
                    initMethod.AddCodeForAllElements(this.LMHelp.CreateMethodCallStatement(LMHelp.Duplicate(instance), InitMethod, initValue));
                }
            }


            /// <summary>
            /// Uses the localized name when the input implements IComplexInput3. The error is added
            /// to Initialize as code that applies to all elements.
            /// </summary>
            private void AddComplexInputNotInstalledError(IComplexInput complexInput, InputHandlingFBMethod initMethod)
            {
                Debug.Assert(complexInput != null, "complexInput != null");
                Debug.Assert(initMethod != null, "initMethod != null");

                string complexInputName = complexInput.Name;
                IComplexInput3 complexInput3 = complexInput as IComplexInput3;
                if (complexInput3!=null)
                {
                    complexInputName = complexInput3.LocalizedName;   
                }
                string errorMsg = string.Format(Strings.Error_ComplexInputNotInstalled_Pattern, complexInputName);
                initMethod.AddCodeForAllElements(LMHelp.CreateMessageStatement(errorMsg, Severity.Error, true));
            }


            private LanguageModelHelper LMHelp { get { return _parent._context.LMHelp; } }


            private CodeGenContext Context { get { return _parent._context; } }

        }

    }
}
