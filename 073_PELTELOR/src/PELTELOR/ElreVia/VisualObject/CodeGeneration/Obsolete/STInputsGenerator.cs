/*
 * Produces the Structured Text inputs function block of a visualization as language-model XML
 * text. GenerateLanguageModel first collects the variables to declare. It then walks the flat
 * element list, and for each element with configured input a nested per-element generator adds
 * code to the named methods of a shared InputsFbUtil, registers complex-input instances and
 * inserts once-per-visu code. After that it optionally adds hotkey code, attaches per-method
 * variables, removes the language model stored for each element and writes the XML. The
 * complex-input instance list lives for the whole generator and is exposed afterwards, and the
 * variable table is kept once generation ends.
 */
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition;
using PELTELOR.ElreVia.VisualObject.Hotkeys.Obsolete;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    public class STInputsGenerator
    {
        #region Initialization

        private CodeGenContext _cgContext;
        /// <summary>
        /// Built from the context's identifier generator; it gathers complex-input instances of all
        /// elements, and its declarations are appended to the function block.
        /// </summary>
        private ComplexInputInstanceList _complexInputInstances;
        /// <summary>
        /// One implementation lookup shared by every element of a run; GenerateCodeForComplexInput
        /// looks implementations up by their name here.
        /// </summary>
        private ComplexInputsCache _complexInputsCache = new ComplexInputsCache_Textual();
        private bool _bOptimization = true;
        // for LogicalAnalysis and Statistical report
        private ColumnInputActions m_ColumnInputActions = null;
        
		public STInputsGenerator(CodeGenContext cgCon)
		{
			if(cgCon == null) 
			{ 
				throw new System.ArgumentNullException("cgCon"); 
			}
			_cgContext = cgCon;
            _complexInputInstances = new ComplexInputInstanceList(_cgContext.IdentifierGenerator);
        }

        /// <summary>
        /// A non-null value switches the input-configuration lookup to the overload without
        /// description trees, enables sub-element processing when variables are collected, and
        /// records every generated action code.
        /// </summary>
        internal void SetColumnInputActions(ColumnInputActions theColumnInputActions)
        {
            m_ColumnInputActions = theColumnInputActions;
        }

        // Optimization is disabled, if the code should used in an object online change
        internal void SetOptimization(bool bOptimization)
        {
            _bOptimization = bOptimization;
        }

        // id is there, should be changed to interface when needed
        private VariableDeclarationTable_Textual _variablesToDeclare;
        /// <summary>
        /// Stays null until GenerateLanguageModel reaches its finally block.
        /// </summary>
        internal VariableDeclarationTable_Textual GetVariablesToDeclare()
        {
            return _variablesToDeclare;
        }

        #endregion

        /// <summary>
        /// Order matters: variables are collected before any action code because actions ask the
        /// table for per-method variables; once-per-visu code is added to Initialize only after all
        /// elements and hotkeys have filled the table; variables are attached to methods only after
        /// all code exists.
        /// </summary>
        public string GenerateLanguageModel(System.Collections.Generic.List<string> lUsedVariables)
        {
			FlatVisualElementList			allElemsFlat			= _cgContext.AllElementsFlat;

            InputsFbUtil inputsFb = new InputsFbUtil();
            // Stays empty when the context has no interface info, so nothing counts as already
            // declared.
            VarInfo[] alreadyDeclaredVars = new VarInfo[0];
            if (_cgContext.InterfaceInfo != null)
            {
                inputsFb.AdditionalDeclarations = _cgContext.InterfaceInfo.InterfaceForInterfaceRedirection;
                alreadyDeclaredVars = _cgContext.InterfaceInfo.Variables;
            }

            VariableDeclarationTable_Textual varDecls = CollectVariablesToDeclare(alreadyDeclaredVars);

            InputsMethodContent initMethod = inputsFb["Initialize"];

            // Added first as shared code, so the base Initialize call comes before every other
            // line of Initialize.
            initMethod.AddMethodCode(-1, string.Format("SUPER^.Initialize({0});", InputsFbUtil.ParentVisuParameterVariable));

            InputActionsCodeOncePerVisuTable_Textual singletonCodeTable = new InputActionsCodeOncePerVisuTable_Textual();
            System.Collections.Generic.List<string> names = null;
            if (_bOptimization) // obsolete data is not needed for online change optimization, also: hotkeys use arrays themselves...
            {
                ElementInstanceNameHelper_Textual arrayNameCreator = new ElementInstanceNameHelper_Textual(allElemsFlat);
                names = new System.Collections.Generic.List<string>();
                // Original names are recorded only in this branch, in flat-list order, so that the
                // same index can restore them later.
                if (CompilerVersions.GE_V32_0_4)
                {
                    for (int i = 0; i < allElemsFlat.Count; i++)
                    {
                        IVisualElem elem = allElemsFlat[i].Element;
                        string oldName = elem.InstanceName;
                        names.Add(oldName);
                        string newName = arrayNameCreator.GetArrayInstanceName(oldName);
                        elem.InstanceName = newName;
                    }
                }
            }
            // Each entry's ElementIndexAll is set to its position in the flat list, while code is
            // keyed by the entry's own index-or-id.
            for (int i = 0; i < allElemsFlat.Count; i++)
            {
                IVisualElem elem = allElemsFlat[i].Element;

                allElemsFlat[i].ElementIndexAll = i;
                
                GenerateInputForElement(elem, allElemsFlat[i].ElementIndexOrID, inputsFb, lUsedVariables, varDecls, _complexInputsCache, singletonCodeTable);
            }
            // Runs after the element loop with the same method table and once-per-visu table, and
            // only when hotkeys are configured and the version check passes.
            if (CompilerVersions.GE_V33_1_0 && _cgContext.VisualObject.Hotkeys.ConfiguredHotkeys.Count > 0)
            {
                var hkCG = new STHotkeysCodeGeneration(_cgContext.VisualObject.Hotkeys, _cgContext.VisualObject.MetaObject, inputsFb, singletonCodeTable, alreadyDeclaredVars, lUsedVariables, (int)_cgContext.MajorLanguageModelVersion, _cgContext.Identifiers);
                hkCG.GenerateCode();
            }
            // Same condition as the renaming above, which guarantees that names holds one entry
            // per element when the names are restored.
            if (_bOptimization && CompilerVersions.GE_V32_0_4)
            {
                for (int i = 0; i < allElemsFlat.Count; i++)
                {
                    IVisualElem elem = allElemsFlat[i].Element;
                    elem.InstanceName = names[i];
                }
            }

            // Appended after elements and hotkeys so that every action they processed is covered.
            initMethod.AddMethodCode(-1, singletonCodeTable.GetSingletonCode());

            foreach (InputsMethodContent mthCont in inputsFb.AllUsedMethods)
            {
                InputHandlingMethodVariables mthVars = varDecls[mthCont.Method];
                // A method whose declaration was already set keeps it.
                if (!mthCont.IsAlreadyDeclared())
                {
                    mthCont.Declare(mthVars);
                }
            }
            inputsFb.AdditionalDeclarations += _complexInputInstances.Declarations;
            if (CompilerVersions.GE_V33_2_0)
            {
                // The VAR_INPUT block from the variable table is added only when this version
                // check passes.
                inputsFb.AdditionalDeclarations += varDecls.AdditionalDeclarations;
            }

            // delete old language model
            foreach (FlatVisualElementEntry flatElemEntry in allElemsFlat)
            {
                // Only elements that have stored generated data lose anything; the others are
                // skipped.
                RemoveObsoleteLanguageModel(_cgContext.VisualObject.LanguageModelEntries, flatElemEntry.Element, _cgContext.VisualObject.MetaObject.ProjectHandle);
            }

            using (System.IO.StringWriter swSt = new System.IO.StringWriter())
            {
                using (System.Xml.XmlTextWriter xmlSt = new System.Xml.XmlTextWriter(swSt))
                {
                    // Arbeitsreihenfolge wichtig, om die implizite Ressource Benutzung zu ermitteln
                    try
                    {
                        // If this throws, the finally block still stores the variable table before
                        // the exception propagates.
                        inputsFb.CreateLanguageModel(xmlSt, _cgContext.VisualObject, varDecls);
                    }
                    finally
                    {
                        _variablesToDeclare = varDecls;
                        swSt.Close();
                        xmlSt.Close();
                    }
                    return swSt.ToString();
                }

            }
        }

        public ComplexInputInstanceList CreatedComplexInputInstances
        {
            get
            {
                return _complexInputInstances;
            }
        }

        private void RemoveObsoleteLanguageModel(GeneratedLanguageModelEntriesData visuGuids, IVisualElem elem, int nProjectHandle)
        {
            // Entries are found by element identification; a missing entry means there is nothing
            // to remove.
            GeneratedElementLanguageModelEntriesData elemData = visuGuids.GetElementDataIfExisting(elem.Identification);
            if (elemData != null)
            {
                var descTree = elemData.InputDescription;
                System.Diagnostics.Debug.Assert(descTree != null);
                LanguageModelUtilities.RemoveLanguageModelOfFbDesc(descTree, nProjectHandle);
            }
        }

        private VariableDeclarationTable_Textual CollectVariablesToDeclare(VarInfo[] alreadyDeclaredVars)
        {
            var varDecls = new VariableDeclarationTable_Textual(alreadyDeclaredVars);
            // Sub-elements are processed only when column input actions are recorded.
            varDecls.SetProcessSubElements(m_ColumnInputActions != null);
            varDecls.Collect(_cgContext.AllElementsFlat.FlatElements, _cgContext);
            return varDecls;
        }

        /// <summary>
        /// Elements without configured input get at most a GetElementInfo branch; all others are
        /// handed to a new per-element generator.
        /// </summary>
        private void GenerateInputForElement(
            IVisualElem                    elem           , 
            VisualElemIndexOrID            elemIndexOrID  , 
            InputsFbUtil                   inputsFb       , 
            System.Collections.Generic.List<string> lUsedVariables, 
            InputHandlingVariableDeclarationTable_Base varDecls, 
            ComplexInputsCache             complexInputsCache, 
            InputActionsCodeOncePerVisuTable_Textual singletonCodeTable)
        {
            IInputConfiguration inputconfig = null;
            if (m_ColumnInputActions == null)
            {
                inputconfig = PELTELOR.ElreVia.VisualObject.Utilities.GetInputConfiguration(elem, _cgContext.DescriptionTrees);
            }
            else
            {
                inputconfig = PELTELOR.ElreVia.VisualObject.Utilities.GetInputConfiguration(elem);
            }
            // Example: element index 4 with standard input handling but no configured input gets
            // branch 4 in GetElementInfo, returning 1.
            if (!LanguageModelUtilities.HasConfiguredInputByInputConfiguration(inputconfig))
            {
                if (inputconfig.StandardInputhandling)
                {
                    inputsFb["GetElementInfo"].AddMethodCode(elemIndexOrID._iElemIndex, "GetElementInfo := 1; RETURN;");
                }
                return;
            }

            STElementInputsGenerator cigElem = new STElementInputsGenerator(inputsFb, _complexInputInstances, elem, inputconfig, elemIndexOrID, varDecls, Common.GetVisuInputFbName(_cgContext.VisualObject.MetaObject.Name), complexInputsCache, singletonCodeTable);
            cigElem.SetColumnInputActions(m_ColumnInputActions);
            cigElem.GenerateCode(lUsedVariables, _cgContext);
        }

		#region Internal Classes

        /// <summary>
        /// Generates the code of one element; it holds references to the shared method table,
        /// instance list, cache and once-per-visu table, so everything it adds lands in the common
        /// function block.
        /// </summary>
        private class STElementInputsGenerator
        {
            public STElementInputsGenerator(
                InputsFbUtil                   inputs         , 
                ComplexInputInstanceList       instList       ,
                IVisualElem                    elem           , 
                IInputConfiguration            inputconfig    ,
                VisualElemIndexOrID            elemIndexOrID  , 
                InputHandlingVariableDeclarationTable_Base varDecls, 
                string                         stInputFbName  , 
                ComplexInputsCache             complexInputsCache, 
                InputActionsCodeOncePerVisuTable_Textual singletonCode)
            {
                System.Diagnostics.Debug.Assert(inputs != null);
                
                System.Diagnostics.Debug.Assert(varDecls != null);
                // The index is used as a CASE label; -1 would instead route code to the shared
                // list.
                System.Diagnostics.Debug.Assert(elemIndexOrID._iElemIndex >= 0);
                
                System.Diagnostics.Debug.Assert(stInputFbName != null && stInputFbName.Length > 0);
                System.Diagnostics.Debug.Assert(complexInputsCache != null);
                System.Diagnostics.Debug.Assert(singletonCode != null);
                _stInputFbName = stInputFbName;
                _elemIndexOrID = elemIndexOrID;
                _varDeclarations = varDecls;
                _inputsTable    = inputs;
                this._elem       = elem;
                this._inputconfig = inputconfig;
                this._complInstList = instList;
                this._complexInputsCache = complexInputsCache;
                _singletonCode = singletonCode;
                // Base position marked as configured input; it is cloned per event and per action,
                // so numbering one action never changes another.
                _sourcePosBase = VisualSourcePosition.GetCompilePositionForElement(elemIndexOrID);
                _sourcePosBase.ConfiguredInput = true;
            }

            // for LogicalAnalysis and Statistical report
            private ColumnInputActions m_ColumnInputActions = null;
            internal void SetColumnInputActions(ColumnInputActions theColumnInputActions)
            {
                m_ColumnInputActions = theColumnInputActions;
            }

            #region for generateCode

            /// <summary>
            /// The event counter grows only for events that have actions. Example: events A (2
            /// actions), B (none) and C (1 action) get numbers 0 and 1 for A and C.
            /// </summary>
            internal void GenerateCode(System.Collections.Generic.List<string> lUsedVariables, CodeGenContext cgContext)
            {
                var lEvents = _inputconfig.InputEvents;

                System.Diagnostics.Debug.Assert(lUsedVariables != null);
                System.Diagnostics.Debug.Assert(cgContext != null);
                
                int iEvent = 0;
                foreach (IInputEvent ev in lEvents)
                {
                    if (GenerateCodeForInputEvent(ev, iEvent, lUsedVariables, cgContext))
                    {
                        iEvent++;
                    }
                }

                var complexInput = _inputconfig.ComplexInputs;
                foreach (IComplexInput inp in complexInput)
                {
                    GenerateCodeForComplexInput(inp);
                }
            }

            private bool GenerateCodeForInputEvent(IInputEvent ev, int iEvent, System.Collections.Generic.List<string> lUsedVariables, CodeGenContext cgContext)
            {
                System.Diagnostics.Debug.Assert(_sourcePosBase != null);
                System.Diagnostics.Debug.Assert(cgContext != null);
                IInputAction[] arrActions = ev.Actions;

                // The only case that returns false, which keeps the event from using up an event
                // number.
                if (arrActions.Length == 0) { return false; }

                InputsMethodContent mthCont = _inputsTable[ev.MethodName];
                System.Diagnostics.Debug.Assert(mthCont != null);


                VisualSourcePosition sourcePosNew = (VisualSourcePosition)_sourcePosBase.Clone();
                sourcePosNew.ConfiguredInputEventNr = iEvent;
                int iAction = 0;
                VisualSourcePosition sourcePos;
                foreach (IInputAction act in arrActions)
                {
                    sourcePos = (VisualSourcePosition)sourcePosNew.Clone();
                    sourcePos.ConfiguredInputActionNr = iAction;
                    if (PELTELOR.ElreVia.Utilities.ReflectionHelper.CheckImplementsInterface(act, typeof(IInputActionHasDeclaration).FullName) &&
                        !PELTELOR.ElreVia.Utilities.ReflectionHelper.CheckImplementsInterface(act, typeof(IInputActionHasDeclaration2).FullName))
                    {
                        // #issue 30 Input action GetDeclaration no longer supported
                        var tmpStr = string.Format("{0}{{error '{1}' show_compile}}", sourcePos.PositionPragma, PELTELOR.ElreVia.VisualObject.Strings.Error_InputActionNoLongerSupportedDueToInterfaces);
                        _inputsTable[ev.MethodName].AddMethodCode(-1, tmpStr);
                        continue;
                    }

                    // Once-per-visu code is handled before code generation; actions then receive
                    // their per-method variables and element variables.
                    _singletonCode.InsertCodeIfNeeded(act);
                    InputHandlingMethodVariables mthVars = _varDeclarations[ev.MethodName];
                    System.Diagnostics.Debug.Assert(mthVars != null);
                    IVariableToDeclare[]         varDecls = mthVars.GetVariablesToDeclare(act);
                    IVariableToDeclare[]         varDeclsElem = _varDeclarations.GetVariablesToDeclare(act);
                    PELTELOR.ElreVia.VisualObject.ActionTable.InputActionCodeGenerationData_Textual actionData = new PELTELOR.ElreVia.VisualObject.ActionTable.InputActionCodeGenerationData_Textual(cgContext.VisualObject.MetaObject.ProjectHandle, cgContext.VisualObject.MetaObject.ObjectGuid, sourcePos.Position, 
                        _elem, varDecls, varDeclsElem, (int)cgContext.MajorLanguageModelVersion);

                    string strCode = act.GenerateSTCode(actionData);

					// Null or empty code adds nothing, but the action still uses an action number.
					if (strCode != null && strCode.Length > 0)
					{
                        if (CompilerVersions.GE_V33_1_0)
                        {
                            strCode = sourcePos.PositionPragma + strCode;
                        }
						_inputsTable[ev.MethodName].AddMethodCode(_elemIndexOrID._iElemIndex, strCode);

                        VariableExpressionCollector varCollector = new VariableExpressionCollector(strCode, false);
                        varCollector.Collect();
						lUsedVariables.AddRange(varCollector.CollectedExpressions);

                        if (this.m_ColumnInputActions != null)
                        {
                            this.m_ColumnInputActions.AddColumnInputAction(new ColumnInputAction(ev.MethodName, strCode, this._elem, varCollector.CollectedExpressions));
                        }
					}

                    iAction++;
                }
                return true;
            }

            private void GenerateCodeForComplexInput(IComplexInput inp)
            {
                // The instance is registered before the implementation lookup, so it is listed
                // even when the implementation is missing.
                string instName = _complInstList.AddInstance(_elem, _stInputFbName, inp);

                string initMethod = "Initialize";
                InputsMethodContent initMthCont = _inputsTable[initMethod];
                ComplexInputFbWrapper implementation = _complexInputsCache.GetByFbName(inp.ImplementationName);
                if (implementation == null)
                {
                    // instantiation not possible. Insert error message
                    var name = inp.Name;
                    // The localized name is used in the error message when the input offers one.
                    var iComplInput3 = inp as IComplexInput3;
                    if (iComplInput3 != null)
                    {
                        name = iComplInput3.LocalizedName;
                    }
                    var message = string.Format(PELTELOR.ElreVia.VisualObject.Strings.Error_ComplexInputNotInstalled_Pattern, name);
                    var code = string.Format("{{error '{0}' show_compile}}", message);
                    initMthCont.AddMethodCode(-1, code);

                    return;
                }
                if (implementation.HasMethod(initMethod))
                {
                    // Example: instance "inst1" gives "inst1.Initialize(0);" when the
                    // implementation has an owning-element parameter, and "inst1.Initialize();"
                    // otherwise.
                    initMthCont.AddMethodCode(-1, string.Format("{0}.{1}({2});", instName, initMethod, 
                        implementation.HasOwningElementInitializeParameter() ? "0" : ""));
                }
                InputMethodCallForwarder_Textual forwarder = new InputMethodCallForwarder_Textual(implementation);
                string[] methods = implementation.NeededEventMethods;
                // Each needed event method gets a forwarding call in this element's CASE branch.
                foreach (string method in methods)
                {
                    string call = forwarder.ForwardCall(instName, method);
                    initMthCont = _inputsTable[method];
                    // WARNING: compiler BUG in ElreVia 2.3.9.39 also reproducible with ElreViaSP64.ElreViaSP10 and 23: STRING can't be casted to CHAR (even if the string contains only one char)
                    initMthCont.AddMethodCode(_elemIndexOrID._iElemIndex, call);
                }
            }

			#endregion
			
			#region Private Data

			private InputsFbUtil         _inputsTable;
			private IVisualElem          _elem;
			private ComplexInputInstanceList _complInstList;
            private InputHandlingVariableDeclarationTable_Base _varDeclarations;
            private string               _stInputFbName;
            private ComplexInputsCache   _complexInputsCache;
            private VisualSourcePosition _sourcePosBase;
            private IInputConfiguration  _inputconfig;
            private InputActionsCodeOncePerVisuTable_Textual _singletonCode;
            private VisualElemIndexOrID  _elemIndexOrID;
			#endregion
            
		}
		#endregion

    }
}
