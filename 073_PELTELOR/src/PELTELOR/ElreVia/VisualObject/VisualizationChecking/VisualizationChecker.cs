/*
 * Checks the expressions configured in a visualization and reports each one, with its errors, to a
 * caller-supplied reporter. Initialize stores the visualization, compile context and reporter,
 * builds the placeholder replacer, and finds the scope signature the typifier needs. Check builds
 * a CheckingContext that collects assignments, input snippets and frame parameters from every
 * element, sub-element and hotkey into CheckingResult objects. ProcessResult then takes each
 * collected expression in turn: it parses it, swaps interface placeholders for typed dummy values,
 * typifies it, runs the ExprementChecker rules, and reports it. One ExprementPlaceholderReplacer
 * is shared by all elements, and its INDEX entry is switched on only while a table element is
 * processed.
 */
namespace PELTELOR.ElreVia.VisualObject.VisualizationChecking
{
    using System;
    using PELTELOR.ElreVia.Utilities;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.VisualElem;
    using Debug = System.Diagnostics.Debug;
    using StringBuilder = System.Text.StringBuilder;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using PELTELOR.ElreVia.Core.Messages;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.VisualObject.CodeGeneration;
    using PELTELOR.ElreVia.VisuGenerated;
    using PELTELOR.ElreVia.Core.Components;
	
    /// <summary>
    /// Checks the expressions of a visualization.
    /// </summary>
    [TypeGuid("{B384ACD6-759E-4b0c-84C4-A754C27EAD6E}")]
    public class VisualizationChecker : IVisualizationChecker
    {
        /// <summary>
        /// Replaces the visualization's placeholders with "1"
        /// </summary>
        private class ExprementPlaceholderReplacer : ExprementSTGeneratorBase
        {
            /// <summary>
            /// Dictionary key that ActivateTablePlaceholder overrides; the dictionary ignores case,
            /// so a variable written "index" in an expression also matches it.
            /// </summary>
            private const string TABLE_INDEX_PLACEHOLDER = "INDEX";

            /// <summary>
            /// Meta object of the checked visualization; every message built by AddMessage is
            /// attributed to its object Guid and project handle.
            /// </summary>
            private IMetaObject _moMessageDest;

            /// <summary>
            /// Set by visit when at least one placeholder was written into the result;
            /// ReplacePlaceholders clears it before each run.
            /// </summary>
            private bool _bReplacementDone;

            /// <summary>
            /// Filled only while the constructor runs, with the interface service's error messages
            /// and the ambiguous-name errors; Initialize forwards them to the reporter once.
            /// </summary>
            private List<IMessage> _Interfacemessages = new List<IMessage>();

            /// <summary>
            /// Messages that are occurred during checking the placeholders
            /// </summary>
            /// <value>Never null</value>
            public ICollection<IMessage> InterfaceMessages
            {
                get
                {
                    return _Interfacemessages;
                }
            }

            // dictionary contains key-value pairs that have all the replacements
            // KEY: the name of the placeholder that has to be replaced
            // VALUE: info how to replace this placeholder
            private Dictionary<string, IReplacementInfo> _dictParam2Replacements = new Dictionary<string, IReplacementInfo>(StringComparer.OrdinalIgnoreCase);

            // supplies information about all placeholder occurrences
            private List<long> _lstReplacements = new List<long>();

            // stores all placeholders that are overwritten while checking e.g. tables
            private List<KeyValuePair<string, IReplacementInfo>> _lstOverriddenPlaceholders =
                new List<KeyValuePair<string, IReplacementInfo>>();

            /// <summary>
            /// Registers every interface variable of the visualization as a placeholder whose
            /// replacement is a CAST of 1 to the variable's type. Error messages from the interface
            /// service are collected first, then the variables are added in the order the service
            /// returns them.
            /// </summary>
            public ExprementPlaceholderReplacer([NotNull] IVisualObject vo)
            {
                Debug.Assert(vo != null, "vo != null");
                Debug.Assert(vo.MetaObject != null, "vo.MetaObject != null");

                _moMessageDest = vo.MetaObject;

                VisualInterfaceService itfService = new VisualInterfaceService();
                itfService.Initialize(vo);
                BuildMessages(itfService.GetErrorMessages());
                IVisualInterfaceVariable[] vars = itfService.GetVariables(GetVariablesRequest.All);

                Debug.Assert(vars != null, "vars != null");
                foreach (IVisualInterfaceVariable itfVar in vars)
                {
                    // The lookup ignores case, so two variables such as "Speed" and "speed"
                    // collide: the first stays registered and the second produces an ambiguity
                    // error at source position 0.
                    if (_dictParam2Replacements.ContainsKey(itfVar.Name))
                    {
                        AddMessage(string.Format(Strings.VisuCheck_AmbigousInterfaceVars, itfVar.Name),
                            Severity.Error, 0);
                    }
                    else
                    {
                        _dictParam2Replacements.Add(itfVar.Name, new VisualizationInterfaceVarReplacementInfo(itfVar));
                    }
                }
            }

            /// <summary>
            /// Runs one expression through the visitor. Result text, positions and the done flag
            /// are reset first, so after the call they describe only this expression; callers must
            /// read Result and ReplacePositions before the next call.
            /// </summary>
            public void ReplacePlaceholders([NotNull] IExprement expr)
            {
                Debug.Assert(expr != null, "expr != null");

                // cleanup previous results
                _sbResult.Remove(0, _sbResult.Length);
                _lstReplacements.Clear();
                _bReplacementDone = false;

                expr.AcceptVisitor(this);
            }

            /// <summary>
            /// Activates the placeholder replacement of <code>INDEX</code> in tables
            /// </summary>
            public void ActivateTablePlaceholder()
            {
                IReplacementInfo replacement;
                // A real interface variable named INDEX is parked in the override list so that
                // DeactivateTablePlaceholder can put it back once the table has been processed.
                bool bContained = _dictParam2Replacements.TryGetValue(TABLE_INDEX_PLACEHOLDER, out replacement);
                if (bContained)
                {
                    _lstOverriddenPlaceholders.Add(new KeyValuePair<string, IReplacementInfo>(TABLE_INDEX_PLACEHOLDER, replacement));
                }

                // While the table is being processed, INDEX is always replaced by the literal "1",
                // whatever interface variable had that name.
                _dictParam2Replacements[TABLE_INDEX_PLACEHOLDER] = new TableIndexReplacementInfo();
            }

            /// <summary>
            /// Deactivates the placeholder replacement of <code>INDEX</code> in tables
            /// </summary>
            public void DeactivateTablePlaceholder()
            {
                // Removing the key first means that, when no variable was parked, INDEX is simply
                // no longer a placeholder after the table.
                _dictParam2Replacements.Remove(TABLE_INDEX_PLACEHOLDER);
                // Find returns a default pair with a null Key when nothing was parked; that null
                // Key is the test for whether there is an original entry to restore.
                KeyValuePair<string, IReplacementInfo> savedPlaceholder = _lstOverriddenPlaceholders.Find(IsTableIndexEntry);
                if ( savedPlaceholder.Key != null )
                {
                    _dictParam2Replacements[TABLE_INDEX_PLACEHOLDER] = savedPlaceholder.Value;
                    // Every parked INDEX entry is dropped, so a later Activate/Deactivate pair
                    // starts from a clean list.
                    _lstOverriddenPlaceholders.RemoveAll(IsTableIndexEntry);
                }
            }

            private bool IsTableIndexEntry(KeyValuePair<string, IReplacementInfo> entry)
            {
                return entry.Key == TABLE_INDEX_PLACEHOLDER;
            }

            /// <summary>
            /// Source positions of the replaced variables, in visit order. This is the replacer's
            /// own list, which the next ReplacePlaceholders call clears.
            /// </summary>
            public ICollection<long> ReplacePositions
            {
                get
                {
                    return _lstReplacements;
                }
            }
            
            /// <summary>
            /// True after a run in which at least one variable matched a placeholder;
            /// VisualizationChecker then re-parses Result instead of using the original tree.
            /// </summary>
            public bool ReplacementDone
            {
                get { return _bReplacementDone; }
            }

            #region Specific replacements
            /// <summary>
            /// This interface encapsulates the information how to replace a found placeholder
            /// </summary>
            private interface IReplacementInfo
            {
                /// <summary>
                /// Calculates or gets the String to replace the placeholder with
                /// </summary>
                /// <returns></returns>
                string GetReplacement();
            }

            /// <summary>
            /// replacement of <code>INDEX</code>
            /// </summary>
            private class TableIndexReplacementInfo : IReplacementInfo
            {
                #region IReplacementInfo Members
                ///<inheritdoc/>
                public string GetReplacement()
                {
                    // A table index is replaced by a plain integer literal, so expressions such as
                    // arr[INDEX] keep a constant index.
                    return "1";
                }
                #endregion
            }

            /// <summary>
            /// Replacement of standard placeholders
            /// </summary>
            private class VisualizationInterfaceVarReplacementInfo : IReplacementInfo
            {
                private IVisualInterfaceVariable _itfVar;

                public VisualizationInterfaceVarReplacementInfo([NotNull] IVisualInterfaceVariable itfVar)
                {
                    Debug.Assert(itfVar != null, "itfVar != null");

                    _itfVar = itfVar;
                }

                #region IReplacementInfo Members

                /// <summary>
                /// For an interface variable whose Type is INT, this returns "__CAST(1, INT)", a
                /// dummy value of the right type that the typifier can check.
                /// </summary>
                public string GetReplacement()
                {
                    // return a CAST expression
                    return string.Format("__CAST(1, {0})", _itfVar.Type);
                }
                #endregion
            }
            #endregion

            #region Handling of IVisualInterfaceErrorMessage

            /// <summary>
            /// Turns each interface error into a visualization message that keeps its severity and
            /// source position.
            /// </summary>
            private void BuildMessages(IVisualInterfaceErrorMessage[] messages)
            {
                Debug.Assert(messages != null, "messages != null");

                foreach ( IVisualInterfaceErrorMessage msg in messages )
                {
                    AddMessage(msg.Message, msg.Severity, msg.SourcePosition);
                }
            }

            private void AddMessage(string stText, Severity sev, long sourcePos)
            {
                // Messages are created with length 0; only the source position locates them.
                _Interfacemessages.Add(new VisualMessage(_moMessageDest.ObjectGuid, _moMessageDest.ProjectHandle, stText, sev, 0, sourcePos));
            }

            #endregion

            /// <summary>
            /// A variable name is replaced only when LeftMost is true and the name is a registered
            /// placeholder. Any other variable goes to the base generator unchanged.
            /// </summary>
            public override void visit(IVariableExpression variable)
            {
                IReplacementInfo replacementInfo;
                if ( LeftMost &&
                     _dictParam2Replacements.TryGetValue(variable.Name, out replacementInfo) )
                {
                    _bReplacementDone = true;
                    Debug.Assert(variable.Position != null, "variable.Position != null");
                    // The position is recorded so the reporter can map the replaced text back to
                    // the places in the original expression.
                    _lstReplacements.Add(variable.Position.PositionCombination);
                    // The replacement text goes into the result in place of the variable name, and
                    // the early return keeps the base generator from writing the name as well.
                    _sbResult.AppendFormat(replacementInfo.GetReplacement());
                    return;
                }

                base.visit(variable);
            }
        }

        /// <summary>
        /// Encapsulates a complete check to one visualization.<br/>
        /// Performs the actual checking.
        /// </summary>
        private class CheckingContext
        {
            /// <summary>
            /// Collector that turns a type node tree into init and update assignments; each
            /// CollectAssignments call reports frame parameters through _visuNodeProcessor.
            /// </summary>
            private ITypeNodeCollector3 _collector;

            /// <summary>
            /// Bit set of forbidden constructs, handed to each ExprementChecker through ChecksToDo.
            /// </summary>
            private VisualizationChecks _checksTodo;

            /// <summary>
            /// Singleton instance of a class that supplies information about VisuElements
            /// </summary>
            private VisuNodeProcessorDelegate _visuNodeProcessor;
            /// <summary>
            /// Owning checker; read here for the visualization, the compile context and
            /// ElementNotInstalledError.
            /// </summary>
            private VisualizationChecker _checker;

            /// <summary>
            /// Initializes the checking
            /// </summary>
            public CheckingContext(VisualizationChecker checker, VisualizationChecks checksToDo)
            {
                Debug.Assert(checker != null, "checker != null");
                Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
                _checker = checker;
                _checksTodo = checksToDo;
                // The collector and the other collaborators below are created by Guid through the
                // component manager, so their concrete types come from registered components.
                _collector = (ITypeNodeCollector3)ComponentManager.Singleton.CreateInstance(Guids.TypeNodeCollectorChecksOnly);

                var createArgsBuilder = ComponentManager.Singleton.CreateInstance(Guids.VisualizationFactoryCreateArgumentsBuilder) as IVisualisationFactoryCreateArgumentsBuilder2;
                if (createArgsBuilder == null)
                    throw new System.InvalidOperationException("Implementation of IVisualisationFactoryCreateArgumentsBuilder2 necessary");

                var visObjClassSearchAlgorithm = (IVisualObjectSearchAlgorithms2)ComponentManager.Singleton.CreateInstance(Guids.VisualObjectSearchAlgorithms);

                var visuFactory = (IVisualisationFactory)ComponentManager.Singleton.CreateInstance(Guids.VisualizationFactory);
                Guid gdTargetIdent = _checker._comconForCheck.ApplicationGuid;
                // When the LT_V35_1 flag is set and the visualization belongs to a project other
                // than the primary one, the target ident passed to the create arguments is cleared
                // to Guid.Empty; otherwise it equals the application Guid.
                if (CompilerVersions.LT_V35_1 && _checker._visuToCheck.MetaObject.ProjectHandle != SystemInstances.Engine.Projects.PrimaryProject.Handle)
                {
                    gdTargetIdent = Guid.Empty;
                }
                // These create arguments, built from the visualization's project handle and object
                // Guid, are shared by the dynamic array processor, the node processor and the
                // collector, so all of them work on the same visualization instance.
                var createArgs = createArgsBuilder.CreateInstance(checker._visuToCheck.MetaObject.ProjectHandle,
                    checker._visuToCheck.MetaObject.ObjectGuid, _checker._comconForCheck.ApplicationGuid, gdTargetIdent);
                var visIEC = visuFactory.CreateVisualization(createArgs);
                // Parameter determination runs only when the created visualization supports
                // IVisualisationIECParameterAccess3.
                if (visIEC is IVisualisationIECParameterAccess3)
                    ((IVisualisationIECParameterAccess3)visIEC).DetermineVisualizationParameters();

                var DynamicProc = (IDynamicArrayProcessorDelegate)
                    ComponentManager.Singleton.CreateInstance(new Guid("{E8C08507-531D-4659-96E6-BB46C8E8AD81}"));
                // The dynamic array processor is initialized before it is passed to the collector.
                DynamicProc.Initialize(createArgs);

                // This node processor is the one the collector calls back during
                // CollectAssignments; CheckingContext keeps it so it can Reset it and read the
                // frame parameters and messages it gathered.
                _visuNodeProcessor = new VisuNodeProcessorDelegate();
                _visuNodeProcessor.Initialize(visuFactory, createArgs);
                _collector.Initialize(createArgs, visObjClassSearchAlgorithm, visIEC, DynamicProc, _visuNodeProcessor, new ComplexElementCallProcessorDelegate());
            }

            public VisualizationChecks ChecksToDo
            {
                get
                {
                    return _checksTodo;
                }
            }

            /// <summary>
            /// Collects all expressions contained in a visualization element
            /// </summary>
            public CheckingResult CollectExpressions(IVisualElem elem, ITypeNodeTree tntElem, int iElemIndex)
            {
                Debug.Assert(elem != null, "elem != null");
                Debug.Assert(tntElem != null, "tntElem != null");

                // Each call returns a fresh result. It holds the element's own assignments first,
                // then its input configuration, then those of its sub-elements, and ProcessResult
                // handles them in that order.
                CheckingResult result = new CheckingResult();
                ElementReference elemRef = new ElementReference(elem);

                AddSimpleExpressions(elemRef, elem, tntElem, iElemIndex, result);
                AddInputExpressions(elemRef, elem, tntElem, iElemIndex, result);
                AddSubElementExpressions(elem, iElemIndex, result);

                return result;
            }

            /// <summary>
            /// Only hotkeys whose action is an IExecuteStandardAction contribute. Their wrapped
            /// IInputAction4 yields one expression per ST snippet, keyed by the hotkey Id. A
            /// wrapped action of any other type adds an ignored-action warning, and any other kind
            /// of hotkey gives an empty result.
            /// </summary>
            public CheckingResult CollectHotkeyExpressions([NotNull] IHotkeyInput hkInput)
            {
                Debug.Assert(hkInput != null, "hkInput != null");
                CheckingResult result = new CheckingResult();

                IExecuteStandardAction execStdAction = hkInput.InputAction as IExecuteStandardAction;
                if ( execStdAction != null )
                {
                    IInputAction4 inputAction = execStdAction.InputAction as IInputAction4;
                    if (inputAction != null)
                    {
                        foreach (IInputCodeSnippet snippet in inputAction.STSnippets)
                        {
                            result.AddHotkeyInputExprement(snippet, hkInput.Id);
                        }
                    }
                    else
                    {
                        result.AddIgnoredInputActionMessage(execStdAction.InputAction);
                    }
                }

                return result;
            }

            /// <summary>
            /// Collects the element's direct assignments, then the frame parameter assignments and
            /// messages that the node processor gathered during that same collection.
            /// </summary>
            private void AddSimpleExpressions(IVisualizationElementReference elemRef, IVisualElem elemToCheck, 
                                              ITypeNodeTree tntElem, int iElemIndex,
                                              CheckingResult result)
            {
                Debug.Assert(elemRef != null, "elemRef != null");
                Debug.Assert(elemToCheck != null, "elemToCheck != null");
                Debug.Assert(tntElem != null, "tntElem != null");
                Debug.Assert(result != null, "result != null");

                // The processor's lists are cleared first, so the frame parameters read below come
                // only from this element's tree.
                _visuNodeProcessor.Reset();

                IAssignment[] expressions;
                IUpdateAssignment[] updateExpressions;
                // Init and update assignments share one reference to this element; update
                // assignments go through the same AddAssignment path because IUpdateAssignment is
                // used as IAssignment here.
                _collector.CollectAssignments(tntElem, iElemIndex, out expressions, out updateExpressions);
                foreach (IAssignment assign in expressions)
                    result.AddAssignment(assign, elemRef);
                foreach (IAssignment assign in updateExpressions)
                    result.AddAssignment(assign, elemRef);

                foreach (FrameParameterAssignmentInfo assign in _visuNodeProcessor.FrameParamAssigns)
                {
                    // The element index is stored with each frame parameter assignment so it can
                    // be located in the element list later.
                    result.AddFrameParamAssignment(assign, elemRef, iElemIndex);
                }

                foreach( IMessage msg in _visuNodeProcessor.Messages )
                    result.AddMessage(msg);
            }

            /// <summary>
            /// Gets the description tree of an element with a name prefix
            /// </summary>
            private ITypeNodeTree GetPrefixedDescriptionTree(IVisualElem elem, string stPrefix,
                out IEnumerable<string> warnings)
            {
                Debug.Assert(elem != null, "elem != null");

                // Elements without IVisualElem11 get their normal, unprefixed tree and a single
                // warning, so their members are checked under their plain names.
                IVisualElem11 visuElem = elem as IVisualElem11;
                if (visuElem == null)
                {
                    warnings = new string[] { "Internal warning: Interface IVisualElem11 not implemented, some configurations are not converted" };
                    return elem.DescriptionTree;
                }

                List<string> warningsList = new List<string>();
                warnings = warningsList;

                // The prefixed tree comes from a non-public instance method found by reflection
                // and invoked for the runtime target with the given prefix.
                ITypeNodeTree tntElem
                    = (ITypeNodeTree)visuElem.GetType().GetMethod("GetDescriptionTreeWithPrefixHelp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(visuElem, new object[] { VisualTargetType.RuntimeTarget, stPrefix }); // part 064 has it only as a private helper

                if (tntElem == null)
                    return null;

                // Each top-level node gets its CRC id updated with the same prefix; nodes lacking
                // ITypeNode3 keep their old id and add one warning each.
                foreach (ITypeNode node in tntElem.TypeNodes)
                {
                    ITypeNode3 tn3 = node as ITypeNode3;
                    if (tn3 != null)
                        tn3.UpdateCRCIdNumberWithPrefix(stPrefix);
                    else
                        warningsList.Add(
                            "Internal warning: Interface ITypeNode3 not implemented, some configurations are not converted");
                }

                return tntElem;
            }

            /// <summary>
            /// Adds all checking expressions of subelements to the result
            /// </summary>
            private void AddSubElementExpressions(IVisualElem elem, int iElemIndex, CheckingResult result)
            {
                Debug.Assert(elem != null, "elem != null");
                Debug.Assert(result != null, "result != null");

                // Only elements that implement IVisualElem8 have sub-elements; for all others this
                // method adds nothing.
                IVisualElem8 visuElem8 = elem as IVisualElem8;
                if (visuElem8 != null)
                {
                    foreach (IVisualElem subElem in visuElem8.GetSubElements())
                    {
                        // The reference keeps the parent element plus the sub-element's instance
                        // name, so reports can point at the sub-element inside its parent.
                        SubElementReference elemRef = new SubElementReference(elem, subElem.InstanceName);

                        IEnumerable<string> warningsNew;
                        // The prefix is the instance name followed by a dot, e.g. "btn1." for a
                        // sub-element named btn1, so its members are collected as btn1.Member.
                        ITypeNodeTree sub_tnf
                            = GetPrefixedDescriptionTree(subElem, subElem.InstanceName + ".", out warningsNew);

                        foreach (string stWarning in warningsNew)
                        {
                            // Warnings carry Guid.Empty and handle -1; ProcessResult later
                            // reassigns such messages to the checked visualization.
                            result.AddMessage(new VisualMessage(Guid.Empty, -1, stWarning, Severity.Warning));
                        }

                        if (sub_tnf == null)
                        {
                            // No prefixed tree means the sub-element's type could not be resolved.
                            // The error is placed using the parent's Id, and the unprefixed pass
                            // and input check are skipped for this sub-element.
                            _checker.ElementNotInstalledError(subElem.ElementName, visuElem8.Id);
                            continue;
                        }

                        _visuNodeProcessor.Reset();

                        IAssignment[] assignArr;
                        IUpdateAssignment[] updateAssignArr;
                        
                        _collector.CollectAssignments(sub_tnf, iElemIndex, out assignArr, out updateAssignArr);
                        // Only assignments whose Id belongs to one of this sub-element's members
                        // are kept; the collector's output can contain assignments of other nodes.
                        AddSubElementAssignmentIfContained(subElem, result, elemRef, assignArr, updateAssignArr);
                        
                        // also check non-prefixed type nodes (e.g. value of sub visu with binding)
                        sub_tnf = subElem.DescriptionTree;
                        Debug.Assert(sub_tnf != null, "tnt != null");

                        // Second pass over the unprefixed tree, with its own Reset, so bindings
                        // that were not renamed by the prefix are checked too; the same member-Id
                        // filter applies.
                        _visuNodeProcessor.Reset();
                        _collector.CollectAssignments(sub_tnf, iElemIndex, out assignArr, out updateAssignArr);
                        AddSubElementAssignmentIfContained(subElem, result, elemRef, assignArr, updateAssignArr);

                        // Input configuration is read from the unprefixed tree, with the
                        // sub-element reference so events and actions are attributed to it.
                        AddInputExpressions(elemRef, subElem, sub_tnf, iElemIndex, result);
                    }
                }
            }

            /// <summary>
            /// Filters both arrays by member Id. An assignment whose Id matches no member of
            /// elemSub is dropped silently, without a message.
            /// </summary>
            private void AddSubElementAssignmentIfContained(IVisualElem elemSub, CheckingResult result, IVisualizationElementReference elemRef, 
                                                            IAssignment[] initAssigns, IUpdateAssignment[] updateAssigns)
            {
                Debug.Assert(elemSub != null, "elemSub != null");
                Debug.Assert(result != null, "result != null");
                Debug.Assert(elemRef != null, "elemRef != null");
                Debug.Assert(initAssigns != null, "initAssigns != null");
                Debug.Assert(updateAssigns != null, "updateAssigns != null");

                
                foreach (IAssignment assign in initAssigns)
                {
                    if (ContainsVisualElemMember(elemSub, assign.Id))
                        result.AddAssignment(assign, elemRef);
                }
                foreach (IAssignment updateAssign in updateAssigns)
                {
                    if (ContainsVisualElemMember(elemSub, updateAssign.Id))
                        result.AddAssignment(updateAssign, elemRef);
                }
            }
            /// <summary>
            /// Determines whether a VisuElem contains a member with a specified id
            /// </summary>
            private bool ContainsVisualElemMember(IVisualElem elem, long lID)
            {
                // Linear scan over the member list. The direct cast requires elem to implement
                // IVisualElem5 and throws InvalidCastException otherwise.
                foreach (IVisualElemMember member in ((IVisualElem5)elem).MemberList)
                {
                    if (member.Id == lID)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Adds all checking expressions of input configurations to the result
            /// </summary>
            private void AddInputExpressions(IVisualizationElementReference elemRef, IVisualElem elemToCheck, 
                                         ITypeNodeTree tntElem, int iElemIndex,
                                         CheckingResult result)
            {
                Debug.Assert(elemRef != null, "elemRef != null");
                Debug.Assert(elemToCheck != null, "elemToCheck != null");
                Debug.Assert(tntElem != null, "tntElem != null");
                Debug.Assert(result != null, "result != null");

                IInputConfiguration inputConfig;
                // Elements with IVisualElem4 derive their input configuration from the given tree,
                // which matters for sub-elements checked against their unprefixed tree; others use
                // their stored configuration.
                IVisualElem4 valueElem = elemToCheck as IVisualElem4;
                if (valueElem != null)
                    inputConfig = valueElem.GetInputConfiguration(tntElem);
                else
                    inputConfig = elemToCheck.InputConfiguration;

                Debug.Assert(inputConfig != null, "inputConfig != null");

                IAssignment[] initAssigns;
                IUpdateAssignment[] updateAssigns;

                //* ComplexInputs
                foreach (IComplexInput cmpInput in inputConfig.ComplexInputs)
                {
                    // Each complex input is collected on its own, with a Reset, and its init and
                    // update assignments are tagged with the complex input's name.
                    _visuNodeProcessor.Reset();
                    _collector.CollectAssignments(cmpInput.DescriptionTree, iElemIndex, out initAssigns, out updateAssigns);
                    result.AddComplexInputInfo(cmpInput.Name, elemRef, initAssigns, updateAssigns);
                }

                /* InputActions */
                for (int iEvent = 0; iEvent < inputConfig.InputEvents.Length; iEvent++)
                {
                    // The event and action indexes are passed along with every snippet, so a
                    // reported expression can be traced to, e.g., the second action of the first
                    // event.
                    IInputEvent inputEvent = inputConfig.InputEvents[iEvent];
                    for (int iAction = 0; iAction < inputEvent.Actions.Length; iAction++)
                    {
                        IInputAction4 inputAction = inputEvent.Actions[iAction] as IInputAction4;
                        if (inputAction != null)
                        {
                            foreach (IInputCodeSnippet snippet in inputAction.STSnippets)
                            {
                                result.AddInputActionExprement(snippet, elemRef, iElemIndex, iEvent, iAction);
                            }
                        }
                        else
                        {
                            // Actions without IInputAction4 expose no ST snippets; they produce an
                            // ignored-action warning instead of being checked.
                            result.AddIgnoredInputActionMessage(inputEvent.Actions[iAction]);
                        }
                    }

                }
            }

            /// <summary>
            /// Encapsulates one (sub)element with an additional name prefix
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
            private class SubElementReference : ElementReference, IVisualizationSubElementReference
            {
                /// <summary>
                /// Instance name of the sub-element within its parent, as given to the constructor;
                /// the constructor asserts it is not null.
                /// </summary>
                private string _stSubElemInstName;
                public SubElementReference([NotNull] IVisualElem elem, string stSubElemInstName)
                    : base(elem)
                {
                    Debug.Assert(stSubElemInstName != null, "stSubElemInstName != null");
                    _stSubElemInstName = stSubElemInstName;
                }
                #region IVisualizationSubElementReference Members

                /// <summary>See <see cref="IVisualizationSubElementReference.SubElementInstanceName"/>.</summary>
                public string SubElementInstanceName
                {
                    get { return _stSubElemInstName; }
                }

                #endregion
            }
        }

        /// <summary>
        /// The class that contains data for expecting a check to do.<br/>
        /// This class is used internally by <see cref="VisualizationChecker"/>.
        /// </summary>
        private class CheckingResult
        {
            /// <summary>
            /// Warnings and errors found while collecting; most carry Guid.Empty and -1 and are
            /// rewritten to the visualization by ProcessResult.
            /// </summary>
            private List<IMessage> _lstMessagesForVisu = new List<IMessage>();
            /// <summary>
            /// Every expression to check, in the order it was added; ProcessResult walks this list
            /// before it sends any message.
            /// </summary>
            private List<IExprementInfo> _lstAllExprements = new List<IExprementInfo>();

            public void AddMessage([NotNull] IMessage msg)
            {
                Debug.Assert(msg != null, "msg != null");

                _lstMessagesForVisu.Add(msg);
            }

            public IEnumerable<IMessage> MessagesForVisu
            {
                get { return _lstMessagesForVisu; }
            }

            public IEnumerable<IExprementInfo> AllExprements
            {
                get { return _lstAllExprements; }
            }

            #region Functionality delegated by VisualizationChecker

            /// <summary>
            /// Init assignments come before update assignments; both are tagged with the same
            /// complex input name and element reference.
            /// </summary>
            public void AddComplexInputInfo(string stComplexInputName,
                IVisualizationElementReference elem, IAssignment[] initAssigns, IUpdateAssignment[] updateAssigns)
            {
                Debug.Assert(stComplexInputName != null, "stComplexInputName != null");
                Debug.Assert(initAssigns != null, "initAssigns != null");
                Debug.Assert(updateAssigns != null, "updateAssigns != null");

                foreach (IAssignment initAss in initAssigns)
                {
                    AddComplexInputAssignment(stComplexInputName, elem, initAss);
                }
                foreach (IAssignment udateAss in updateAssigns)
                {
                    AddComplexInputAssignment(stComplexInputName, elem, udateAss);
                }
            }

            private void AddComplexInputAssignment(string stComplexInputName,
                IVisualizationElementReference elem, IAssignment assign)
            {
                // Goes through the shared checks in AddAssignmentHelp, so only valid IAssignment2
                // values that allow expressions are added.
                AddAssignmentHelp(assign, elem,
                    delegate(IAssignment2 assign2) { 
                        return new ComplexInputExpressionInfo(assign2, elem, stComplexInputName); } );
            }

            public void AddFrameParamAssignment([NotNull] FrameParameterAssignmentInfo assign, 
                IVisualizationElementReference elem, int iElemIndex)
            {
                // Frame parameter assignments skip the IAssignment2 checks; the node processor
                // already dropped empty values.
                _lstAllExprements.Add(
                    new FrameExpressionInfo(assign, elem, iElemIndex)
                    );
            }

            /// <summary>
            /// Returns null, after adding a warning, when the assignment lacks IAssignment2 or has
            /// a null Value. Callers treat null as "skip this assignment".
            /// </summary>
            private IAssignment2 GeneralAssignmentCheck(IAssignment assign)
            {
                Debug.Assert(assign != null, "assign != null");
                IAssignment2 assign2 = assign as IAssignment2;
                if (assign2 == null)
                {
                    _lstMessagesForVisu.Add(new VisualMessage(Guid.Empty, -1, 
                        string.Format("Internal error: IAssignment2 not implemented, value '{0}' is ígnored",
                            assign.Value),
                        Severity.Warning));
                    return null;
                }
                if (assign2.Value == null)
                {
                    _lstMessagesForVisu.Add(new VisualMessage(Guid.Empty, -1,
                        "Internal error: Unexpected expression value <null>",
                        Severity.Warning, 0, assign2.SourcePosition));
                    return null;
                }
                return assign2;
            }

            delegate IExprementInfo CreateExpressionInfoDelegate(IAssignment2 assign);
            /// <summary>
            /// Common gate for assignments: the creator delegate runs only after
            /// GeneralAssignmentCheck passes and only when the assignment allows expressions, so
            /// plain constant settings never reach the expression check.
            /// </summary>
            private void AddAssignmentHelp([NotNull] IAssignment assign, 
                IVisualizationElementReference elem, CreateExpressionInfoDelegate infoCreator)
            {
                Debug.Assert(assign != null, "assign != null");
                Debug.Assert(elem != null, "elem != null");

                IAssignment2 assign2 = GeneralAssignmentCheck(assign);
                if ( assign2 == null )
                    return;

                Debug.Assert(assign2.Value != null, "assign2.Value != null");

                if (assign2.ExpressionAllowed) // add complex assignments, e.g. colors
                {
                    IExprementInfo info = infoCreator(assign2);
                    Debug.Assert(info != null, "info != null");
                    _lstAllExprements.Add(info);
                }
            }

            /// <summary>
            /// Values that are IVariableWithConversion get a conversion-aware info built from the
            /// original Value and Id; every other value becomes a normal element expression. Both
            /// kinds pass the same gate.
            /// </summary>
            public void AddAssignment([NotNull] IAssignment assign, 
                IVisualizationElementReference elem)
            {
                if (assign.Value is IVariableWithConversion)
                {
                    AddAssignmentHelp(assign, elem, 
                        delegate(IAssignment2 assign2)
                        {
                            return new VariableWithConversionExprementInfo(
                                (IVariableWithConversion)assign.Value, assign.Id, elem, assign2);
                        });
                }
                else
                {
                    AddAssignmentHelp(assign, elem, 
                        delegate(IAssignment2 assign2)
                        {
                            Debug.Assert(assign2 != null, "assign2 != null");
                            return new NormalElemExpressionInfo(assign2, elem);
                        });
                }

            }

            /// <summary>
            /// The warning names the action by its localized name when IInputAction2 is available,
            /// otherwise by its runtime type name.
            /// </summary>
            internal void AddIgnoredInputActionMessage(IInputAction action)
            {
                string stActionName;
                IInputAction2 action2 = action as IInputAction2;
                if (action2 != null)
                    stActionName = action2.LocalizedName;
                else
                    stActionName = action.GetType().Name;
                AddMessage( new VisualMessage(Guid.Empty, -1, string.Format(
                    Strings.VisuCheck_IgnoredInputAction, stActionName), Severity.Warning));
            }
            /// <summary>
            /// Snippets are added without the IAssignment2 gate; each keeps element, event and
            /// action indexes for locating it later.
            /// </summary>
            internal void AddInputActionExprement(IInputCodeSnippet snippet, IVisualizationElementReference elem, 
                int iElemIndex, int iEventNr, int iActionIndex)
            {
                Debug.Assert(elem != null, "elem != null");
                Debug.Assert(snippet != null, "snippet != null");

                _lstAllExprements.Add(
                    new InputActionExprementInfo(snippet, elem, iElemIndex, iEventNr, iActionIndex)
                );
            }

            /// <summary>
            /// Hotkey snippets carry no element reference, only the hotkey Id.
            /// </summary>
            internal void AddHotkeyInputExprement(IInputCodeSnippet snippet, long lHotkeyId)
            {
                Debug.Assert(snippet != null, "snippet != null");

                _lstAllExprements.Add(
                    new HotkeyInputActionExprementInfo(snippet, lHotkeyId)
                    );
            }
            #endregion
        }

        /// <summary>
        /// Set by Initialize; Check and every helper below depend on it, so Initialize must run
        /// first.
        /// </summary>
        private IVisualObject _visuToCheck;
        private ICompileContext _comconForCheck;
        /// <summary>
        /// Scope signature passed to every typifier; -1 when the visualization is in the primary
        /// project or no library signature was found.
        /// </summary>
        private int _typifierScopeSignatureId;

        private IVisualizationCheckerResultReporter _reporter;
        /// <summary>
        /// Optional richer reporter; null when the reporter passed to Initialize lacks this
        /// interface, in which case ElementFound is not reported.
        /// </summary>
        private IVisualizationCheckerResultReporter2 _reporter2;
        /// <summary>
        /// Optional; when present, every type node of each element is reported before its
        /// expressions are checked.
        /// </summary>
        private IVisualizationCheckerResultReporterForTypeNodes _optTypeNodeReporter;

        /// <summary>
        /// Placeholder replacer: is a member for performance/ code readability/ debug reasons
        /// </summary>
        private ExprementPlaceholderReplacer _replacer;

        /// <see cref="IVisualizationChecker.Initialize"/>
        public void Initialize(IVisualObject visuToCheck, ICompileContext comconForCheck, 
            IVisualizationCheckerResultReporter reporter)
        {
            // The checks below run before any field is assigned, so a rejected call leaves an
            // earlier initialization in place.
            if (visuToCheck == null)
            {
                throw new ArgumentNullException("visuToCheck");
            }
            if (visuToCheck.MetaObject == null)
            {
                throw new ArgumentNullException("visuToCheck.MetaObject");
            }
            if (comconForCheck == null)
            {
                throw new ArgumentNullException("comconForCheck");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            // The primary project is needed here and later by CheckingContext and ScopeHelper to
            // compare project handles.
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
            {
                throw new InvalidOperationException("Primary project is necessary for visualization checks");
            }

            _visuToCheck = visuToCheck;
            _comconForCheck = comconForCheck;
            _reporter = reporter;
            // The same reporter object is cast to its optional extensions once, so later calls
            // just test for null.
            _reporter2 = reporter as IVisualizationCheckerResultReporter2;
            _optTypeNodeReporter = reporter as IVisualizationCheckerResultReporterForTypeNodes;

            // The replacer is built once per Initialize and reused for every element and hotkey;
            // its interface messages are reported right away, before any check runs.
            _replacer = new ExprementPlaceholderReplacer(_visuToCheck);
            foreach (IMessage msg in _replacer.InterfaceMessages)
            {
                _reporter.MessageNotification(msg);
            }

            // Found once, because the scope depends only on the compile context and the
            // visualization.
            ScopeHelper scopeHelper = new ScopeHelper(_comconForCheck, visuToCheck);
            _typifierScopeSignatureId = scopeHelper.GetScopeSignatureId();
        }

        /// <see cref="IVisualizationChecker.Check"/>
        public void Check(VisualizationChecks checksToDo)
        {
            // A new context per call creates fresh collector components with the given checks;
            // elements are checked before hotkeys.
            CheckingContext ctx = new CheckingContext(this, checksToDo);
            CheckElements(ctx);
            CheckHotkeys(ctx);
        }

        private void CheckHotkeys(CheckingContext ctx)
        {
            Debug.Assert(ctx != null, "ctx != null");

            // Hotkeys are checked only for visualizations with IVisualObject4 and a hotkey
            // configuration; otherwise nothing happens.
            IVisualObject4 visu4 = _visuToCheck as IVisualObject4;
            IHotkeysConfiguration hkCfg = visu4 != null ? visu4.Hotkeys : null;
            if (hkCfg != null)
            {
                foreach ( IHotkeyInput hkInput in hkCfg.ConfiguredHotkeys )
                {
                    CheckingResult result = ctx.CollectHotkeyExpressions(hkInput);
                    ProcessResult(ctx, result);
                }
            }
        }

        private void CheckElements(CheckingContext ctx)
        {
            // check all exprements
            FlatVisualElementList lstFlat = new FlatVisualElementList(_visuToCheck.VisualElemList);
            // The flat list also covers nested elements; each entry's index or id is passed on for
            // positions and error messages.
            foreach (FlatVisualElementEntry entry in lstFlat)
            {
                CheckElement(entry.Element, entry.ElementIndexOrID._iElemIndexOrID, ctx);
            }
        }

        /// <summary>
        /// Reports a checked expression. A placeholder info, which carries the replaced tree and
        /// positions, is used only when something was actually replaced; otherwise a plain info is
        /// sent.
        /// </summary>
        private void CallTypeNodeExprementFound(IExprement expr, IExprement exprReplaced, 
            bool bCompiledCorrectly, ICollection<long> replacePositions, IVisualizationExprementContext ctx)
        {
            Debug.Assert(expr != null, "expr != null");
            Debug.Assert(ctx != null, "ctx != null");
            
            ExprementInfo info;
            // All four conditions must hold: positions present and non-empty, and a replaced tree
            // that is a different object from the original.
            if (replacePositions != null &&
                replacePositions.Count > 0 &&
                exprReplaced != null &&
                !ReferenceEquals(expr, exprReplaced))
            {
                info = new PlaceholderExpressionInfo(expr, bCompiledCorrectly, exprReplaced, null, replacePositions);
            }
            else
            {
                info = new ExprementInfo(expr, bCompiledCorrectly, null);
            }

            _reporter.ExprementFound(info, ctx);
        }

        /// <summary>
        /// Calls <see cref="IVisualizationCheckerResultReporter.ExprementFound"/>, but with
        /// an ExprementInfo containing an additional message
        /// </summary>
        /// <param name="expr">The erroneous expression as in the visualization</param>
        /// <param name="stMsg"></param>
        /// <param name="exprInfo"></param>
        private void CallTypeNodeExprementError(IExprement expr, string stMsg, IExprementInfo exprInfo)
        {
            Debug.Assert(expr != null, "expr != null");
            Debug.Assert(stMsg != null, "stMsg != null");
            Debug.Assert(exprInfo != null, "exprInfo != null");

            // The message is placed at the position and length of the collected expression and
            // attributed to the checked visualization.
            IMessage msg = new VisualMessage(_visuToCheck.MetaObject.ObjectGuid, _visuToCheck.MetaObject.ProjectHandle,
                stMsg, Severity.Error, exprInfo.PositionLength, exprInfo.Position);

            // The original, unreplaced expression is reported as not compiled correctly, together
            // with the message.
            ExprementInfo info = new ExprementInfo(expr, false, msg);
            _reporter.ExprementFound(info, exprInfo.ExprementContext);
        }

        /// <summary>
        /// Wraps text into an error or warning for the checked visualization at the given position
        /// and length.
        /// </summary>
        private void CallMessageNotification(string stText, long lSourcePos, short sPosLength, Severity sev)
        {
            Debug.Assert(stText != null, "stText != null");

            VisualMessage msg = new VisualMessage(_visuToCheck.MetaObject.ObjectGuid,
                _visuToCheck.MetaObject.ProjectHandle, stText, sev, sPosLength, lSourcePos);
            CallMessageNotification(msg);
        }

        private void CallMessageNotification(IMessage msg)
        {
            Debug.Assert(msg != null, "msg != null");
            _reporter.MessageNotification(msg);
        }

        /// <summary>
        /// Tables are recognized by the exact, case-sensitive element name "Table".
        /// </summary>
        private bool IsTableElement(IVisualElem elem)
        {
            Debug.Assert(elem != null, "elem != null");
            return (elem.ElementName == "Table");
        }

        /// <summary>
        /// Elements without a description tree are reported as not installed. For the rest, the
        /// order is: report the element, report its type nodes, collect expressions, then process
        /// them.
        /// </summary>
        private void CheckElement(IVisualElem elem, int iIndexOrID, CheckingContext ctx)
        {
            Debug.Assert(elem != null, "elem != null");
            Debug.Assert(ctx != null, "ctx != null");

            ITypeNodeTree tnt = elem.DescriptionTree;
            
            if (tnt != null)
            {
                ElementReference elemRef = new ElementReference(elem);
                // ElementFound is reported only when the reporter implements the second interface.
                if (_reporter2 != null)
                {
                    _reporter2.ElementFound(elemRef);
                }

                if (_optTypeNodeReporter != null)
                {
                    // The type node walk runs before any expression is processed and may be
                    // stopped early by the reporter.
                    TypeNodeReportingVisitor visitor = new TypeNodeReportingVisitor(elemRef, tnt, _optTypeNodeReporter);
                    visitor.Visit();
                }

                // Collection does not use the replacer, so the table override needs to be in place
                // only around ProcessResult.
                CheckingResult result = ctx.CollectExpressions(elem, tnt, iIndexOrID);

                // table needs special replacement of 'INDEX'
                if (IsTableElement(elem))
                {
                    // INDEX is active only while this table's results are processed; Deactivate
                    // afterwards restores any interface variable of that name, so other elements
                    // see the normal mapping.
                    _replacer.ActivateTablePlaceholder();
                }
                
                ProcessResult(ctx, result);

                if (IsTableElement(elem))
                {
                    _replacer.DeactivateTablePlaceholder();
                }
            }
            else
            {
                // The element's index or id is turned into a source position for the error.
                ElementNotInstalledError(elem.ElementName, iIndexOrID);
            }
        }

        /// <summary>
        /// Expressions are processed first, then the collected messages; the messages never affect
        /// the expression checks.
        /// </summary>
        private void ProcessResult(CheckingContext ctx, CheckingResult result)
        {
            Debug.Assert(result != null, "result != null");

            // check all exprements
            IEnumerable<IExprementInfo> exprs = result.AllExprements;
            foreach (IExprementInfo info in exprs)
            {
                ProcessExprement(info, ctx);
            }

            foreach ( IMessage msg in result.MessagesForVisu )
            {
                IMessage pendMessage = msg;
                // Messages without an owner (empty Guid or negative handle, as created by the
                // collecting code) are rebuilt for the visualization with the same text, severity,
                // length and position.
                if ( msg.ObjectGuid == Guid.Empty ||
                    msg.ProjectHandle < 0 )
                {
                    pendMessage = new VisualMessage(_visuToCheck.MetaObject.ObjectGuid,
                        _visuToCheck.MetaObject.ProjectHandle,
                        msg.Text, msg.Severity, msg.Length, msg.Position);
                }

                CallMessageNotification(pendMessage);
            }
        }

        /// <summary>
        /// Calls <see cref="IVisualizationCheckerResultReporter.MessageNotification"/>
        /// with a message telling that an visu element is not installed
        /// </summary>
        /// <param name="stElemType">type name of the element</param>
        /// <param name="iIndexOrID">IDOrIndexPosition or Id to determine source position</param>
        private void ElementNotInstalledError(string stElemType, int iIndexOrID)
        {
            string stErrMsg = string.Format(PELTELOR.ElreVia.VisualObject.Strings.VisuElemNotInstalled_Pattern, stElemType);
            // The int is wrapped in a VisualElemIndexOrID so the position helper can compute the
            // element's source position.
            VisualElemIndexOrID indexOrID = new VisualElemIndexOrID();
            indexOrID._iElemIndexOrID = iIndexOrID;

            CallMessageNotification(stErrMsg, GetElementPosition(indexOrID), 0, Severity.Error);
        }

        private long GetElementPosition(VisualElemIndexOrID elemIndexOrID)
        {
            VisualSourcePosition pos = VisualSourcePosition.GetCompilePositionForElement(elemIndexOrID);
            // The init-method flag is set on the computed position before its value is read.
            pos.VisuInitMethod = true;
            return pos.Position;
        }

        /// <summary>
        /// Parses the collected text. A null parse is reported as a syntax error, and expressions
        /// that are literals are skipped without any report. Everything else is typified, with
        /// placeholders replaced, and reported.
        /// </summary>
        private void ProcessExprement(IExprementInfo exprInfo, CheckingContext ctx)
        {
            Debug.Assert(exprInfo != null, "exprInfo != null");
            IExprement expr = ParseExprement(exprInfo.Exprement, exprInfo.IsStatement);
            if (expr != null)
            {
                IExpression exprNoLitExpr = expr as IExpression;

                // A statement is not an IExpression, so it always goes on to the typecheck; only
                // expressions can be skipped as literals.
                if (exprNoLitExpr == null || !exprNoLitExpr.IsLiteral)
                {
                    bool bCorrectlyCompiled;
                    bool bPlaceholdersReplaced;
                    ICollection<long> replacedPositions;
                    IExprement exprReplaced = TypeCheckExprementAndReplacePlaceholders(expr, exprInfo.IsStatement,
                        out bPlaceholdersReplaced, out bCorrectlyCompiled, out replacedPositions);

                    if (bPlaceholdersReplaced)
                    {
                        // The rule checker walks the tree returned by the typecheck, using the
                        // checks chosen for this Check call.
                        ExprementChecker exprchk = new ExprementChecker(ctx.ChecksToDo, _comconForCheck);
                        exprReplaced.AcceptVisitor(exprchk);
                        
                        bool bErrors = false;
                        foreach (string stErr in exprchk.ErrorMessages)
                        {
                            // Each rule violation is reported as its own error on the original
                            // expression, at the collected position.
                            CallTypeNodeExprementError(expr, stErr, exprInfo);
                            bErrors = true;
                        }
                        // The expression is reported as found only when no rule was violated.
                        if (!bErrors)
                        {
                            CallTypeNodeExprementFound(expr, exprReplaced, 
                                !bCorrectlyCompiled, replacedPositions, exprInfo.ExprementContext);
                        }
                    }
                    else
                    {
                        // Otherwise the expression is reported as an error with the type-error
                        // text built from the collected source.
                        CallTypeNodeExprementError(expr,
                            string.Format(Strings.VisuCheck_TypeErrorInExprement, exprInfo.Exprement),
                            exprInfo);
                    }
                }
            }
            else
            {
                // A syntax error is reported only as a message; no expression info goes to the
                // reporter.
                CallMessageNotification(
                    string.Format(Strings.VisuCheck_SyntaxErrorInExprement, exprInfo.Exprement),
                    exprInfo.Position, exprInfo.PositionLength, Severity.Error
                    );
            }
        }

        /// <summary>
        /// The placeholder-replaced tree is typified with a fresh typifier, and the compile flag is
        /// cleared by any Error or FatalError message. When a replacement happened, the original
        /// tree is typified as well and the replaced tree is returned; otherwise the original is
        /// returned.
        /// </summary>
        private IExprement TypeCheckExprementAndReplacePlaceholders(IExprement expr, bool bIsStatement,
            out bool bCorrectlyCompiled, out bool bPlaceholdersReplaced,
            out ICollection<long> replacedPositions)
        {
            Debug.Assert(expr != null, "expr != null");
            bPlaceholdersReplaced = false; 
            
            IExprement exprReplaced = ReplacePlaceholders(expr, bIsStatement, out replacedPositions);
            Debug.Assert(exprReplaced != null, "exprReplaced != null");
            // ReplacePlaceholders returns the same object when nothing was replaced and a freshly
            // parsed tree otherwise, so a reference check is enough to tell them apart.
            if (!ReferenceEquals(exprReplaced, expr))
            {
                bPlaceholdersReplaced = true;
            }

            // A new typifier is created for each expression checked.
            IExpressionTypifier2 typifier = GetTypifier();
            Debug.Assert(typifier != null, "typifier != null");
            IEnumerable<IMessage> msgs;
            Typifiy(typifier, exprReplaced, bIsStatement, out msgs);
            
            // Without IExpressionTypifier3 no messages come back, so this flag stays true.
            bCorrectlyCompiled = true;
            foreach (IMessage msg in msgs)
            {
                if (msg.Severity == Severity.Error || msg.Severity == Severity.FatalError)
                {
                    bCorrectlyCompiled = false;
                }
            }

            if (bPlaceholdersReplaced)
            {
                // do not remember messages the second time
                Typifiy(typifier, expr, bIsStatement, out msgs);
                // The second typification uses the same typifier on the unreplaced tree, and its
                // messages replace those already evaluated.
                return exprReplaced;
            }
           
            return expr;
        }
        
        #region Often needed requests
        /// <summary>
        /// Passes statements and expressions to the matching typifier method. With
        /// IExpressionTypifier3 the messages are returned; with the older interface the result is
        /// an empty array.
        /// </summary>
        private void Typifiy(IExpressionTypifier2 typifier, IExprement expr, bool bIsStatement, out IEnumerable<IMessage> msgs)
        {
            Debug.Assert(typifier != null, "typifier != null");
            Debug.Assert(expr != null, "expr != null");

            IExpressionTypifier3 typifier3 = typifier as IExpressionTypifier3;
            if (typifier3 != null)
            {
                if (bIsStatement)
                {
                    Debug.Assert(expr is IStatement, "expr is IStatement");
                    typifier3.TypifyStatement((IStatement)expr, out msgs);
                }
                else
                {
                    Debug.Assert(expr is IExpression, "expr is IExpression,");
                    typifier3.TypifyExpression((IExpression)expr, out msgs);
                }
            }
            else
            {
                msgs = new IMessage[0];
                if (bIsStatement)
                {
                    Debug.Assert(expr is IStatement, "expr is IStatement");
                    typifier.TypifyStatement((IStatement)expr);
                }
                else
                {
                    Debug.Assert(expr is IExpression, "expr is IExpression,");
                    typifier.TypifyExpression((IExpression)expr);
                }
            }
        }

        /// <summary>
        /// The replacer writes new source text; when any placeholder matched, that text is parsed
        /// again in the same mode so the typifier gets a real tree.
        /// </summary>
        private IExprement ReplacePlaceholders(IExprement expr, bool bIsStatement, out ICollection<long> replacedPositions)
        {
            Debug.Assert(expr != null, "expr != null");

            _replacer.ReplacePlaceholders(expr);
            // The positions collection is the replacer's live list and is cleared by the next
            // ReplacePlaceholders call.
            replacedPositions = _replacer.ReplacePositions;
            if (_replacer.ReplacementDone)
            {
                return ParseExprement(_replacer.Result, bIsStatement);
            }

            return expr;
        }

        /// <summary>
        /// Throws when the language model manager or the typifier lacks the required interfaces,
        /// rather than continuing without a typecheck.
        /// </summary>
        private IExpressionTypifier2 GetTypifier()
        {
            var mgr = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
            if (mgr == null)
                throw new InvalidOperationException("Implementation of ILanguageModelManager9 necessary");
                
            IExpressionTypifier2 typifier = mgr.CreateTypifier
                                            (_comconForCheck.ApplicationGuid, _typifierScopeSignatureId, false, true)
                as IExpressionTypifier2;
            if (typifier == null)
                throw new InvalidOperationException("Implementation of IExpressionTypifier2 necessary");
            return typifier;
        }
        
        private IExprement ParseExprement(string stExpr, bool bIsStatment)
        {
            Debug.Assert(stExpr != null, "stExpr != null");
            // A new scanner and parser are built for each call. The callers treat a null result as
            // a syntax error.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpr, false, false,
                                                                              false, false);

            // If necessary, another implementation of IParser2 might also be used of course
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            if (parser == null)
                throw new InvalidOperationException("IParser2 necessary");

            // The same text parses differently for input snippets, which are statements, and for
            // property values, which are expressions.
            if (bIsStatment)
                return parser.ParseStatement();
            else
                return parser.ParseExpression();
        }
        #endregion
     
        /// <summary>
        /// Seeks each variable expression and checks whether replacement is possible
        /// </summary>
        private class ExprementChecker : IExprVisitor
        {
            /// <summary>
            /// Bit set of forbidden constructs; each Forbidden property below tests one bit.
            /// </summary>
            private VisualizationChecks _checks;
            private ICompileContext _comcon;
            /// <summary>
            /// Each violation adds one formatted message; the list only grows for the lifetime of
            /// the checker.
            /// </summary>
            private List<string> _lstErrors = new List<string>();

            public ExprementChecker(VisualizationChecks checks, ICompileContext comcon)
            {

                // The compile context is required because library-global checks look up signatures
                // in it.
                if (comcon == null)
                {
                    throw new ArgumentNullException("comcon");
                }
                _checks = checks;
                _comcon = comcon;
            }

            public IEnumerable<string> ErrorMessages
            {
                get { return _lstErrors; }
            }

            #region IExprVisitor Members

            /// <summary>
            /// Structural nodes only pass the walk on to their children; the rule nodes are calls,
            /// THIS, SUPER, dereferences, direct addresses, variables and index accesses.
            /// </summary>
            public void visit(IWhileStatement whilst)
            {
                whilst.Condition.AcceptVisitor(this);
                whilst.Controlled.AcceptVisitor(this);
            }

            public void visit(IRepeatStatement repeat)
            {
                repeat.Condition.AcceptVisitor(this);
                repeat.Controlled.AcceptVisitor(this);
            }

            public void visit(IForStatement forloop)
            {
                forloop.Counter.AcceptVisitor(this);
                forloop.UpperBound.AcceptVisitor(this);
                if (forloop.By != null)
                {
                    forloop.By.AcceptVisitor(this);
                }
                forloop.Controlled.AcceptVisitor(this);
            }

            public void visit(IExitStatement exit)
            {
            }

            public void visit(IContinueStatement cont)
            {
            }

            public void visit(ISequenceStatement seq)
            {
                foreach (var st in seq.Statements)
                {
                    st.AcceptVisitor(this);
                }
            }

            public void visit(IAssignmentExpression assign)
            {
                assign.LValue.AcceptVisitor(this);
                assign.RValue.AcceptVisitor(this);
            }

            public void visit(IIfStatement ifst)
            {
                ifst.Condition.AcceptVisitor(this);
                ifst.IfThen.AcceptVisitor(this);
                if (ifst.ElseIf != null)
                {
                    foreach (IElseIf elseif in ifst.ElseIf)
                    {
                        elseif.Condition.AcceptVisitor(this);
                        elseif.Controlled.AcceptVisitor(this);
                    }
                }
                if (ifst.IfElse != null)
                {
                    ifst.IfElse.AcceptVisitor(this);
                }
            }

            public void visit(IReturnStatement returnst)
            {
                if (returnst.Condition != null)
                {
                    returnst.Condition.AcceptVisitor(this);
                }
            }

            public void visit(IJumpStatement gotost)
            {
                if (gotost.Condition != null)
                {
                    gotost.Condition.AcceptVisitor(this);
                }
            }

            public void visit(ILabelStatement label)
            {
            }

            public void visit(ICommentStatement comment)
            {
            }

            public void visit(IPragmaStatement pragma)
            {
            }

            public void visit(IExpressionStatement expstat)
            {
                expstat.Expr.AcceptVisitor(this);
            }

            /// <summary>
            /// The error is added before the callee and arguments are visited, so a forbidden call
            /// inside an argument adds its own message after the outer one.
            /// </summary>
            public void visit(ICallExpression call)
            {
                if ( CallsForbidden )
                {
                    _lstErrors.Add(string.Format(Strings.ExprCheck_CallsNotAlllowed, call));
                }
                call.Callee.AcceptVisitor(this);
                if (call.Condition != null)
                {
                    call.Condition.AcceptVisitor(this);
                }
                foreach (IAssignmentExpression arg in call.InputAssigns)
                {
                    arg.AcceptVisitor(this);
                }
                foreach (IAssignmentExpression arg in call.OutputAssigns)
                {
                    arg.AcceptVisitor(this);
                }
            }

            public void visit(IOperatorExpression op)
            {
                foreach (IExpression operand in op.Operands)
                {
                    operand.AcceptVisitor(this);
                }
            }

            public void visit(IConversionExpression conv)
            {
                conv.Exp.AcceptVisitor(this);
            }

            /// <summary>
            /// THIS and SUPER count as pointers, so they are rejected whenever pointers are
            /// forbidden.
            /// </summary>
            public void visit(IThisExpression thisexp)
            {
                if ( PointerForbidden )
                {
                    _lstErrors.Add(string.Format(Strings.ExprCheck_PointersNotAllowed, "THIS"));
                }
                
            }

            public void visit(IBaseExpression baseexp)
            {
                if ( PointerForbidden )
                {
                    _lstErrors.Add(string.Format(Strings.ExprCheck_PointersNotAllowed, "SUPER"));
                }
            }

            public void visit(ILiteralExpression literal)
            {
            }

            /// <summary>
            /// The message is formatted with the address expression itself.
            /// </summary>
            public void visit(IAddressExpression address)
            {
                if (DirectAddressesForbidden)
                {
                    _lstErrors.Add(string.Format(Strings.ExprCheck_DirectAddressesNotAllowed, address));
                }
            }

            /// <summary>
            /// A variable without a type after typification gets a type error, and its other checks
            /// are skipped.
            /// </summary>
            public void visit(IVariableExpression variable)
            {
                if (variable.Type == null)
                {
                    _lstErrors.Add(string.Format(Strings.VisuCheck_TypeErrorInExprement, variable));
                    return;
                }

                // References are rejected by the variable's type class, not by its name.
                if (variable.Type.Class == TypeClass.REFERENCE && ReferencesForbidden)
                {
                    _lstErrors.Add(string.Format(Strings.ExprCheck_ReferencesNotAllowed, variable));
                }

                // The library check needs a valid variable id and signature id (neither -1) and
                // looks the signature up in the compile context.
                if (LibraryGlobalsForbidden && variable.VariableId != -1 && variable.SignatureId != -1)
                {
                    ISignature sign = _comcon.GetSignatureById(variable.SignatureId);
                    Debug.Assert(sign != null, string.Format("Internal error: No signature found for expression '{0}'", variable));
                    // Only signatures with a non-empty library path are looked at; project-local
                    // variables are never flagged here.
                    if (!string.IsNullOrEmpty(sign.LibraryPath))
                    {
                        IVariable var = sign[variable.Name];
                        Debug.Assert(var != null, string.Format("Internal error: No variable found in signature for expression '{0}'", variable));
                        // A variable flagged LIBRARY is rejected unless it carries the
                        // preventlibraryusagecheck attribute. The message names it as the
                        // signature's name plus the variable name, e.g. "Lib.Var", together with
                        // the library path.
                        if (var.HasFlag(VarFlag.LIBRARY) && 
                            !var.HasAttribute("preventlibraryusagecheck"))
                        {
                            string fqn = sign.OrgName + "." + variable.Name;
                            _lstErrors.Add(string.Format(Strings.VisuCheck_LibraryGlobalsNotSupported,
                                fqn, sign.LibraryPath));
                        }
                    }
                }

                
            }

            /// <summary>
            /// At most one non-constant index message per access: for a[i, j] only one error is
            /// added, though every index is still visited.
            /// </summary>
            public void visit(IIndexAccessExpression indexaccess)
            {
                bool bErrorMsgDone = false;
                foreach (IExpression access in indexaccess.Accesses)
                {
                    if (!(access is ILiteralExpression) && VariableIndicesForbidden && !bErrorMsgDone)
                    {
                        bErrorMsgDone = true;
                        _lstErrors.Add(string.Format(Strings.ExprCheck_NonConstantArrayAccessNotAllowed,
                           indexaccess));
                    }
                    access.AcceptVisitor(this);
                }
                indexaccess.Var.AcceptVisitor(this);
            }

            /// <summary>
            /// The right side is visited before the left, so errors in a member path are listed
            /// right to left.
            /// </summary>
            public void visit(ICompoAccessExpression compo)
            {
                compo.Right.AcceptVisitor(this);
                compo.Left.AcceptVisitor(this);
            }

            /// <summary>
            /// Dereferencing is rejected when pointers are forbidden; the base is still visited for
            /// other violations.
            /// </summary>
            public void visit(IDeRefAccessExpression deref)
            {
                if ( PointerForbidden )
                {
                        _lstErrors.Add(string.Format(Strings.ExprCheck_PointersNotAllowed,
                           deref));
                }

                deref.Base.AcceptVisitor(this);
                
            }

            public void visit(IGlobalScopeExpression globexp)
            {
                globexp.Base.AcceptVisitor(this);
            }

            public void visit(IEmptyStatement empty)
            {
            }

            public void visit(ICaseRangeExpression caserange)
            {
                caserange.Low.AcceptVisitor(this);
                caserange.High.AcceptVisitor(this);
            }

            public void visit(ICaseLabelStatement caselabel)
            {
                foreach (IExpression cas in caselabel.cases)
                {
                    cas.AcceptVisitor(this);
                }
            }

            public void visit(ICaseStatement casest)
            {
                casest.Switch.AcceptVisitor(this);
                foreach (ICase cas in casest.Cases)
                {
                    cas.Label.AcceptVisitor(this);
                    cas.Controlled.AcceptVisitor(this);
                }
                if (casest.Else != null)
                {
                    casest.Else.AcceptVisitor(this);
                }
            }

            public void visit(IBreakPointStatement bpstate)
            {
            }

            public void visit(IDefineReference defref)
            {
            }

            public void visit(IVariableReference varref)
            {
            }

            public void visit(ITypeReference typeref)
            {
            }

            public void visit(IPouReference pouref)
            {
            }

            public void visit(IDefinedExpression defexp)
            {
            }

            public void visit(IPragmaOperatorExpression popexp)
            {
            }

            public void visit(IPragmaIfStatement pifst)
            {
            }

            public void visit(IDefineStatement defstate)
            {
            }

            public void visit(IHasTypeExpression hastype)
            {
            }

            public void visit(IHasAttributeExpression hasattribute)
            {
            }

            public void visit(IHasValueExpression hasvalue)
            {
            }

            public void visit(IPragmaAssertion assertion)
            {
            }

            #endregion

            /// <summary>
            /// Each property tests one flag of the bit set; e.g. checks with CallForbidden and
            /// PointerForbidden turn on only CallsForbidden and PointerForbidden.
            /// </summary>
            private bool CallsForbidden
            {
                get
                {
                    return (_checks & VisualizationChecks.CallForbidden) != 0;
                }
            }

            private bool PointerForbidden
            {
                get
                {
                    return (_checks & VisualizationChecks.PointerForbidden) != 0;
                }
            }

            private bool ReferencesForbidden
            {
                get
                {
                    return (_checks & VisualizationChecks.ReferencesForbidden) != 0;
                }
            }

            private bool VariableIndicesForbidden
            {
                get
                {
                    return (_checks & VisualizationChecks.VariableIndexForbidden) != 0;
                }
            }

            private bool LibraryGlobalsForbidden
            {
                get
                {
                    return (_checks & VisualizationChecks.LibraryGlobalAccessForbidden) != 0;
                }
            }

            private bool DirectAddressesForbidden
            {
                get
                {
                    return (_checks & VisualizationChecks.DirectAddressesForbidden) != 0;
                }
            }
        }

        /// <summary>
        /// Class that collects the frame parameter assignments while the visualization nodes are processed
        /// </summary>
        private class VisuNodeProcessorDelegate : IVisualizationNodeProcessorDelegate
        {
            /// <summary>
            /// Gathers the frame parameter assignments reported while the collector runs. Reset
            /// clears this list and the messages.
            /// </summary>
            private List<FrameParameterAssignmentInfo> _lstAssignments = new List<FrameParameterAssignmentInfo>();
            /// <summary>
            /// Warnings for frame parameter assignments without IFrameParameterAssignment3; they
            /// are read alongside the assignments after each collection.
            /// </summary>
            private List<IMessage> _lstMessages = new List<IMessage>();

            /// <summary>
            /// Must be called before each CollectAssignments run; otherwise assignments from
            /// earlier trees would be reported again.
            /// </summary>
            public void Reset()
            {
                _lstAssignments.Clear();
                _lstMessages.Clear();
            }

            public ICollection<FrameParameterAssignmentInfo> FrameParamAssigns
            {
                get
                {
                    return _lstAssignments;
                }
            }

            public IEnumerable<IMessage> Messages
            {
                get
                {
                    return _lstMessages;
                }
            }

            #region IVisuNodeProcessorDelegate implementation
            public void Initialize(IVisualisationFactory visualisationFactory, IVisualisationFactoryCreateArguments createArguments)
            {
            }

            /// <summary>
            /// Array elements built during collection are plain placeholders; only the array length
            /// matters for the check.
            /// </summary>
            public object CreateArray(int iChildCount)
            {
                return new object[iChildCount];
            }

            /// <summary>
            /// Returns a new empty object per element; visualization name and project are not
            /// needed.
            /// </summary>
            public object CreateArrayElement(object array, int iIndex, int iProjectHandle, Guid gdVisualObject, string stVisualizationName)
            {
                return new object();
            }

            /// <summary>
            /// Collects the frame parameter values as they are reported, keeping each value with
            /// its type node id and CRC id.
            /// </summary>
            public void ProcessVisualizationParameters(IVisualisationIEC referencingVisualisation, object referencedVisualisation, IVisualisationParameters2 visualisationParameters)
            {
                Debug.Assert(visualisationParameters != null, "visualisationParameters != null");
                Debug.Assert(visualisationParameters.Assignments != null, "visualisationParameters.Assignments != null");

                foreach (IFrameParameterAssignment assign in visualisationParameters.Assignments)
                {
                    // Instance path assignments are skipped; only value assignments are checked as
                    // expressions.
                    if (assign is IInstancePathFrameParameterAssignment)
                        continue;

                    // Null or empty values have nothing to check.
                    if (string.IsNullOrEmpty(assign.Value))
                        continue;

                    // Assignments without IFrameParameterAssignment3 lack the type node id and CRC
                    // id, so they are reported as warnings instead.
                    IFrameParameterAssignment3 assign3 = assign as IFrameParameterAssignment3;
                    if (assign3 != null)
                    {
                        _lstAssignments.Add(
                            new FrameParameterAssignmentInfo(assign3.Value, assign3.TypeNodeId, assign3.TypeNodeCRCId)
                            );
                    }
                    else
                    {
                        _lstMessages.Add(
                            new VisualMessage(Guid.Empty, -1,
                            "Internal warning: IFrameParameterAssignment3 not implemented, parameters might be assigned incorrectly",
                            Severity.Warning)
                            );
                    }

                }
            }

            /// <summary>
            /// The array must be one created by CreateArray, since it is cast to object[].
            /// </summary>
            public void StoreArrayElement(object array, int iIndex, object arrayElement)
            {
                ((object[])array)[iIndex] = arrayElement;
            }
            #endregion
        }

        /// <summary>
        /// Class that supplies information about an element to the <see cref="ITypeNodeCollector"/>
        /// </summary>
        /// <remarks>
        /// <para>
        /// Many elements are processed by the <see cref="ITypeNodeCollector"/> automatically. This means that there
        /// comes back only a <see cref="IExpression"/> that is ready for a typecheck.
        /// </para>
        /// <para>
        /// Elements, that do not comply with this conventions, e.g. the element for setting complex visuControls,
        /// must be processed separately. A proposal for this is implemented here.
        /// </para>
        /// </remarks>
        private class ComplexElementCallProcessorDelegate : IComplexElementCallProcessorDelegate
        {
            #region IComplexElementCallProcessorDelegate implementation
        
            /// <summary>
            /// Every instance is accepted and obj is left unchanged.
            /// </summary>
            public bool IsValidInstance(ref object obj)
            {
                return true; //we do not care about the validity of obj
            }
            #endregion
        }

        /// <summary>
        /// Determines in what preconditions the checks can be done
        /// </summary>
        private class ScopeHelper
        {
            private ICompileContext _comcon;
            private IMetaObject _moContext;
            /// <summary>
            /// Id of the project that owns the visualization, compared with signature library paths
            /// to find a matching scope.
            /// </summary>
            private string _stLibraryId;

            public ScopeHelper([NotNull] ICompileContext comcon, [NotNull] IObject objContext)
            {
                Debug.Assert(comcon != null, "comcon != null");
                Debug.Assert(objContext != null, "objContext != null");
                Debug.Assert(objContext.MetaObject != null, "objContext.MetaObject != null");
                _comcon = comcon;
                _moContext = objContext.MetaObject;

                IProject pro = SystemInstances.Engine.Projects.GetProjectByHandle(_moContext.ProjectHandle);
                Debug.Assert(pro != null, "pro != null");
                _stLibraryId = pro.Id;
            }

            /// <summary>
            /// Returns -1 for the primary project. Otherwise it tries the signature with the
            /// visualization's object Guid, then one named "&lt;projectId&gt;.&lt;visu type
            /// name&gt;", then the first signature in AllSignatures from the same library. If none
            /// matches, -1.
            /// </summary>
            public int GetScopeSignatureId()
            {
                Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");

                // this is the simple cases
                if ( _moContext.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle )
                {
                    return -1;
                }

                // try some other ways of getting it...
                ISignature signature = _comcon.GetSignature(_moContext.ObjectGuid);
                // Each candidate must come from a library whose path equals the project's Id,
                // ignoring case.
                if (IsValidScopeSignature(signature))
                {
                    return signature.Id;
                }

                signature = _comcon.GetSignature(string.Format("{0}.{1}", _stLibraryId, PELTELOR.ElreVia.VisualObject.Common.GetVisuTypename(_moContext.Name)));
                if (IsValidScopeSignature(signature))
                {
                    return signature.Id;
                }

                // Fallback: the first matching signature in enumeration order wins, even if it
                // does not belong to this visualization.
                foreach (ISignature sign in _comcon.AllSignatures)
                {
                    if (IsValidScopeSignature(sign))
                    {
                        return sign.Id;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Rejects null signatures and those with an empty library path.
            /// </summary>
            private bool IsValidScopeSignature(ISignature sign)
            {
                if (sign == null)
                {
                    return false;
                }

                // visu signatures are always library signatures
                if (sign.LibraryPath == string.Empty)
                {
                    return false;
                }

                // any signature with the same name can be the correct one
                return sign.LibraryPath.Equals(_stLibraryId, StringComparison.OrdinalIgnoreCase);
            }
        }
        
       
        /// <summary>
        /// Class that reports all nodes of a type tree
        /// </summary>
        /// <remarks>
        /// For performance reasons, this strategy should be replaced by an easier internal "foreach" approach
        /// but at first, we have to ensure that this resultes in no serious performance problems
        /// </remarks>
        private class TypeNodeReportingVisitor : ITypeNodeVisitor
        {
            /// <summary>
            /// Reference passed with every reported node so the reporter knows which element the
            /// node belongs to.
            /// </summary>
            private IVisualizationElementReference _elemRef;
            private ITypeNodeTree _tree;
            private IVisualizationCheckerResultReporterForTypeNodes _reporter;

            // ending the work when reporter return false
            private bool _cancelled;
            internal TypeNodeReportingVisitor([NotNull] IVisualizationElementReference elemRef, [NotNull] ITypeNodeTree tree, 
                [NotNull] IVisualizationCheckerResultReporterForTypeNodes reporter)
            {
                Debug.Assert(elemRef != null, "elemRef != null");
                Debug.Assert(tree != null, "tree != null");
                Debug.Assert(reporter != null, "reporter != null"); 

                _elemRef = elemRef;
                _tree = tree;
                _reporter = reporter;
            }

            /// <summary>
            /// Walks each top-level node depth first; a false return from the reporter ends the
            /// walk for the whole tree.
            /// </summary>
            internal void Visit()
            {
                foreach (ITypeNode node in _tree.TypeNodes)
                {
                    HelpVisit(node);
                }
            }

            /// <summary>
            /// Pre-order: the node is reported before its children, and children are visited only
            /// when the reporter returns true.
            /// </summary>
            private void HelpVisit(ITypeNode node)
            {
                if (!_cancelled)
                {
                    if (_reporter.TypeNodeFound(_elemRef, node))
                    {
                        // Children come from the node's non-generic enumeration; the cast requires
                        // every node to be enumerable.
                        foreach (ITypeNode childNode in (System.Collections.IEnumerable)node)
                        {
                            HelpVisit(childNode);
                            if (_cancelled) break;
                        }
                    }
                    else
                    {
                        // A false answer stops the walk everywhere, not only for this node's
                        // children.
                        _cancelled = true;
                    }
                }
            }
            #region ITypeNodeVisitor Members

            /// <summary>
            /// The typed visit methods all share the recursive walk, so every node kind is handled
            /// the same way.
            /// </summary>
            public void visit(IStructuredTypeNode node)
            {
                HelpVisit(node);
            }

            public void visit(IArrayTypeNode node)
            {
                HelpVisit(node);
            }

            public void visit(IPointerTypeNode node)
            {
                HelpVisit(node);
            }

            public void visit(IBasicTypeNode node)
            {
                HelpVisit(node);
            }

            public void visit(IDynamicArrayNode node)
            {
                HelpVisit(node);
            }

            public void visit(IVisualizationNode node)
            {
                HelpVisit(node);
            }

            #endregion
        }
    }
}
