/*
 * Builds box trees for a PLCopen XML FBD body by acting as the visitor that each graphical object
 * calls back into. Every CreateImplementationPart overload removes its object's local id from the
 * shared pending list, then either reports or skips the element, or creates an operand, an
 * assignment or a box tree. Construction runs backwards from a sink such as an out-variable, jump
 * or return: each builder registers its tree in the shared results dictionary first, then follows
 * its input connection to the referenced object and builds that recursively. When the referenced
 * object already has a tree because one output feeds several inputs, ConnectToExistingBoxTree
 * either adds an extra assignment output or splits the flow with demux boxes that share a variable
 * id. The pending list, results, networks and queued intermediates belong to the caller and are
 * changed in place. Finish must run after a network's trees are built so that later connections
 * can find the network of each created id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using static PELTELOR.ElreVia.Core.SystemInstances;

using PELTELOR.ElreVia.PLCopenXML.Properties;

using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.PLCopenXML.Ladder;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// One instance serves the objects of one network pass: _created gathers every id it registers,
    /// and Finish stamps them all with the network it receives.
    /// </summary>
    internal class FBDImplementationPartFactory : IImplementationPartFactory<FBDImplementationPart>
    {
        /// <summary>
        /// The FBD body being imported; its indexer resolves a local id to its graphical object and
        /// is used both to follow connections and to test what kind of object a destination is.
        /// </summary>
        private FBD _fbd;
        /// <summary>
        /// Ids not yet turned into parts, shared with the caller; every overload except the two
        /// power-rail ones removes its own id on entry.
        /// </summary>
        private IList<ulong> _pending;

        /// <summary>
        /// Maps a local id to the tree built for it; filled by CreateBoxTreeAndRegister before
        /// inputs are resolved, and consulted to detect that an object already has a tree and so
        /// feeds more than one input.
        /// </summary>
        private IDictionary<ulong, IBoxTree> _results;
        /// <summary>
        /// Maps a local id to the network its tree was placed in; written by Finish and read when a
        /// connection reaches a tree built earlier or when demux boxes must be inserted into the
        /// source's network.
        /// </summary>
        private IDictionary<ulong, INetwork> _networks;
        private INetwork _currentNetwork;
        /// <summary>
        /// Id whose registered tree is appended to the source's network whenever
        /// ConnectToExistingBoxTree inserts demux boxes.
        /// </summary>
        private ulong _nTerminalLocalId;

        private IPLCopenXMLImportReporter _reporter;

        
        /// <summary>
        /// Ids of intermediate objects still waiting to be generated on their own; an input that
        /// matches one of them is routed through it, and the id is then taken out of this list.
        /// </summary>
        private LList<ulong> _queuedIntermediates;

      


        /// <summary>
        /// Every id registered by this factory, in creation order, with a repeat if an id is
        /// registered twice; Finish walks it.
        /// </summary>
        private LList<ulong> _created = new LList<ulong>();

        /// <summary>
        /// Every reference argument is required; nTerminalLocalId is a value and is taken as is.
        /// The collections are stored by reference, so changes made here are seen by the caller.
        /// </summary>
        internal FBDImplementationPartFactory(FBD fbd,
            IList<ulong> pending,
            IDictionary<ulong, IBoxTree> results,
            IDictionary<ulong, INetwork> networks,
            INetwork currentNetwork,
            ulong nTerminalLocalId,
            LList<ulong> queuedIntermediates,
            IPLCopenXMLImportReporter reporter)
        {
            if (fbd == null)
                throw new ArgumentNullException("fbd");
            if (pending == null)
                throw new ArgumentNullException("pending");
            if (results == null)
                throw new ArgumentNullException("results");
            if (networks == null)
                throw new ArgumentNullException("networks");
            if (currentNetwork == null)
                throw new ArgumentNullException("currentNetwork");
            if (queuedIntermediates == null)
                throw new ArgumentNullException("intermediates");
            if (reporter == null)
                throw new ArgumentNullException("reporter");

            _fbd = fbd;
            _pending = pending;
            _results = results;
            _networks = networks;
            _currentNetwork = currentNetwork;
            _nTerminalLocalId = nTerminalLocalId;

            _queuedIntermediates = queuedIntermediates;

            _reporter = reporter;
        }
        

        /// <summary>
        /// Passes all add-data elements of the object to each reader in
        /// PLCopenXMLImportService.AddDataReaders so each can attach its own information to the
        /// created item; does nothing when the object has no add-data or it holds no elements.
        /// </summary>
        private void ReadAddData(AddData addData, INWLItem item, IPLCopenXMLImportReporter reporter)
        {
            if (addData == null)
                return;
            IData[] dataElements = addData.GetAll();
            if (dataElements == null || dataElements.Length == 0)
                return;

            foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
            {
                reader.ReadAddDataObjectFBDBody(dataElements, item, reporter);
            }
        }

        /// <summary>
        /// Creates a component from its class id, casts it to IBoxTree and records it under
        /// nLocalId. Registration happens before any input is resolved, which lets
        /// ConnectToExistingBoxTree look up the destination under construction in _results. A
        /// second call for the same id replaces the dictionary entry but adds the id to _created
        /// again.
        /// </summary>
        private IBoxTree CreateBoxTreeAndRegister(ulong nLocalId, Guid typeGuid)
        {
            IBoxTree tree = (IBoxTree)ComponentManager.Singleton.CreateInstance(typeGuid);
            _results[nLocalId] = tree;
            _created.Add(nLocalId);
            return tree;
        }

        #region IImplementationPartFactory<FBDImplementationPart> Members

        public FBDImplementationPart CreateImplementationPart(Comment comment)
        {
            // comments should have been processed outside of the network generation
            System.Diagnostics.Debug.Fail("Comments should have been processed outside of the network generation.");
            // Debug.Fail only acts in debug builds; in release the comment is just dropped from
            // the pending list and yields no part.
            _pending.Remove(comment.LocalId);
            return null;
        }

        public FBDImplementationPart CreateImplementationPart(Error error)
        {
            // Error elements yield no part; a warning is reported and the id leaves the pending
            // list.
            _reporter.ReportWarning(Resources.ImportWarning_FBD_ErrorIgnored);
            _pending.Remove(error.LocalId);
            return null;
        }

        public FBDImplementationPart CreateImplementationPart(Connector connector)
        {
            // will be produced when connector is referenced
            _pending.Remove(connector.LocalId);
            // When an input connection refers directly to this object,
            // GetOrCreateBoxTreeForConnectionPointIn gets null back and substitutes an operand
            // with an empty expression.
            return null;
        }

        public FBDImplementationPart CreateImplementationPart(Continuation continuation)
        {
            // will be produced when connector is referenced
            _pending.Remove(continuation.LocalId);
            // Handled the same way as a connector: no part, and a direct reference to it becomes
            // an empty operand.
            return null;
        }

        public FBDImplementationPart CreateImplementationPart(ActionBlock actionBlock)
        {
            // Action blocks are reported as ignored and produce no part.
            _reporter.ReportWarning(Resources.ImportWarning_FBD_ActionBlockIgnored);
            _pending.Remove(actionBlock.LocalId);
            return null;
        }

        /// <summary>
        /// Vendor elements are built like blocks but with no call type, no instance name and no
        /// parameter type strings; the alternative text becomes the box type, so CreateBoxTreeBox
        /// reports a missing call type and infers one from that text.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(VendorElement vendorElement)
        {
            _pending.Remove(vendorElement.LocalId);
            return CreateBoxTreeBox(vendorElement.LocalId, null, vendorElement.AlternativeText, null, vendorElement.InputVariables, vendorElement.InOutVariables, vendorElement.OutputVariables, null, null, vendorElement.AddData);
        }

        /// <summary>
        /// Blocks pass their call type string, type and instance names and the space-separated FBD
        /// parameter type lists on to CreateBoxTreeBox.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Block block)
        {
            _pending.Remove(block.LocalId);
            return CreateBoxTreeBox(block.LocalId, block.FBDCallType, block.TypeName, block.InstanceName, block.InputVariables, block.InOutVariables, block.OutputVariables, block.FBDInputParamTypes, block.FBDOutputParamTypes, block.AddData);
        }

        /// <summary>
        /// An in-variable becomes a leaf operand holding its expression, with negation, edge and
        /// storage flags applied to the operand tree; it has no inputs to resolve.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(InVariable inVariable)
        {
            _pending.Remove(inVariable.LocalId);
            IBoxTreeOperand b = (IBoxTreeOperand)CreateBoxTreeAndRegister(inVariable.LocalId, GUID_BOXTREEOPERAND);
			if (b.Operand != null)
			{
				b.Operand.OperandExpr = inVariable.Expression;
			}
			
            GOBHelper.SetFlags(b.Flags, inVariable.Negated, inVariable.Edge, inVariable.Storage);
            ReadAddData(inVariable.AddData, b, _reporter);
            return new FBDImplementationPart(b, null);
        }

        /// <summary>
        /// Out-variables become assignments whose output operand is the variable expression and
        /// whose right-hand side is built from the connected input.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(OutVariable outVariable)
        {
            _pending.Remove(outVariable.LocalId);
            return CreateBoxTreeAssign(outVariable.LocalId, outVariable.Expression, outVariable.Negated, outVariable.Edge, outVariable.Storage, outVariable.ConnectionPointIn, false, false, outVariable.AddData);
        }


        public FBDImplementationPart CreateImplementationPart(InOutVariable inOutVariable)
        {
            // InOut variable elements produce no part; the id is removed and a warning reported.
            _pending.Remove(inOutVariable.LocalId);

            // do not support InOut-Assignments yet
            _reporter.ReportWarning(Resources.ImportWarning_FBD_InOutVariableIgnored);
            return null;
        }

        public FBDImplementationPart CreateImplementationPart(Label label)
        {
            // labels should have been processed outside of the network generation
            System.Diagnostics.Debug.Fail("Labels should have been processed outside of the network generation.");
            // As with comments, Debug.Fail only acts in debug builds, and the label yields no
            // part.
            _pending.Remove(label.LocalId);
            return null;
        }

        /// <summary>
        /// A jump is an assignment whose output operand carries the label text and the Jump flag;
        /// edge and storage are forced to none, and only negation is kept.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Jump jump)
        {
            _pending.Remove(jump.LocalId);
            return CreateBoxTreeAssign(jump.LocalId, jump.Label, jump.Negated, EdgeModifier.None, StorageModifier.None, jump.ConnectionPointIn, true, false, jump.AddData);
        }

        /// <summary>
        /// A return is an assignment with no target expression and the Return flag set; only
        /// negation is carried over.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Return ret)
        {
            _pending.Remove(ret.LocalId);
            return CreateBoxTreeAssign(ret.LocalId, null, ret.Negated, EdgeModifier.None, StorageModifier.None, ret.ConnectionPointIn, false, true, ret.AddData);
        }

        /// <summary>
        /// A coil is an assignment with its negation and storage modifier; edge is forced to none
        /// and no expression is passed for the output operand.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Coil coil)
        {
            _pending.Remove(coil.LocalId);
            // Coil can occur in both FBD and Ladder
            return CreateBoxTreeAssign(coil.LocalId, null, coil.Negated, EdgeModifier.None, coil.Storage, coil.ConnectionPointIn, false, false, coil.AddData);
        }

        /// <summary>
        /// A contact becomes a leaf operand whose expression is the formal parameter of the first
        /// connection on its input, not a tree built from the referenced object. It expects that
        /// input to hold connections with at least one entry.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Contact contact)
        {
            _pending.Remove(contact.LocalId);
            // Contact can occur in both FBD and Ladder
            IBoxTreeOperand ret = (IBoxTreeOperand)CreateBoxTreeAndRegister(contact.LocalId, GUID_BOXTREEOPERAND);
            if (ret.Operand != null)
                ret.Operand.OperandExpr = contact.ConnectionPointIn.ConnectionsOrExpression.GetInputConnections()[0].FormalParameter;
            GOBHelper.SetFlags(ret.Flags, contact.Negated, contact.Edge, contact.Storage);
            ReadAddData(contact.AddData, ret, _reporter);
            return new FBDImplementationPart(ret, null);
        }

        /// <summary>
        /// Power rails yield no part and, unlike the other overloads, leave their id in the pending
        /// list.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(LeftPowerRail leftPowerRail)
        {
            return null;
        }

        public FBDImplementationPart CreateImplementationPart(RightPowerRail rightPowerRail)
        {
            return null;
        }

        /// <summary>
        /// Builds a box for a block or vendor element in order: call type, names, inputs and
        /// in/outs, then outputs. The box is registered before its inputs are resolved so that
        /// input resolution can find it under nLocalId. The returned part carries the network
        /// reported by the last input that reported one, which tells the caller this box joins an
        /// existing network.
        /// </summary>
        private FBDImplementationPart CreateBoxTreeBox(ulong nLocalId, string stCallType, string stTypeName, string stInstanceName, IList<BoxInputVariable> inputVariables, IList<BoxInOutVariable> inOutVariables, IList<BoxOutputVariable> outputVariables, string stInputParameterTypes, string stOutputParameterTypes, AddData addData)
        {
            IBoxTreeBox ret = (IBoxTreeBox)CreateBoxTreeAndRegister(nLocalId, GUID_BOXTREEBOX);
            INetwork connectedToExistingNetwork = null;

            // call type
            if (stCallType != null)
            {
                // Maps the PLCopen call type string to an operator. For "operator", the type name
                // is scanned and its first token decides: an operator token gives that operator,
                // anything else gives Undefined. Unknown strings are reported as errors and also
                // give Undefined.
                switch (stCallType)
                {
                    case "program":
                        ret.CallType = Operator.Program;
                        break;
                    case "functionblock":
                        ret.CallType = Operator.FunctionBlockInstance;
                        break;
                    case "function":
                        ret.CallType = Operator.Function;
                        break;
                    case "action":
                        ret.CallType = Operator.Action;
                        break;
                    case "method":
                        ret.CallType = Operator.Method;
                        break;
                    case "super":
                        ret.CallType = Operator.Super;
                        break;
                    case "operator":
                        IScanner opScanner = LanguageModelMgr.CreateScanner(stTypeName, false, false, false, false);
                        IToken t;
                        if (opScanner.GetNext(out t) == TokenType.OperatorToken)
                            ret.CallType = opScanner.GetOperator(t);
                        else
                            ret.CallType = Operator.Undefined;
                        break;
                    default:
                        _reporter.ReportError(String.Format(Resources.ImportError_CallTypeMalformed, stCallType));
                        ret.CallType = Operator.Undefined;
                        break;
                }
            }
            else
            {
                // Without a call type, a warning is reported and the kind is inferred from the
                // type name.
                _reporter.ReportWarning(Resources.ImportWarning_CallTypeMissing);
                // first try if it is an operator
                if (stTypeName != null)
                {
                    IScanner opScanner = LanguageModelMgr.CreateScanner(stTypeName, false, false, false, false);
                    IToken t;
                    // A type name that matches as an identifier is a function block call when an
                    // instance name exists and a function call otherwise; if the first token is an
                    // operator token instead, that operator is used.
                    if (opScanner.Match(TokenType.ID, false, out t) > 0)
                    {
                        if (stInstanceName != null)
                            ret.CallType = Operator.FunctionBlockInstance;
                        else
                            ret.CallType = Operator.Function;
                    }
                    else if (t.Type == TokenType.OperatorToken)
                        ret.CallType = opScanner.GetOperator(t);
                    else
                        ret.CallType = Operator.Undefined;
                }
                else
                {
                    // No call type and no type name leave the call type undefined.
                    ret.CallType = Operator.Undefined;
                }
            }

            // type name
            if (stTypeName != null)
                ret.BoxType = stTypeName;

            // instance name
            if (ret.Instance != null)
                ret.Instance.OperandExpr = null;
            // The instance expression was cleared just above, so a box without an instance name
            // ends with a null instance expression.
            if (stInstanceName != null && ret.Instance != null)
                ret.Instance.OperandExpr = stInstanceName;


            // FBD input/output parameter types
            string[] inputTypes = null;
            // Parameter types arrive as one space-separated string and are matched to parameters
            // by position: "BOOL INT" gives input 0 type BOOL and input 1 type INT, and any later
            // input gets an empty type.
            if (stInputParameterTypes != null)
                inputTypes = stInputParameterTypes.Split(new char[] { ' ' });
            string[] outputTypes = null;
            if (stOutputParameterTypes != null)
                outputTypes = stOutputParameterTypes.Split(new char[] { ' ' });

            // input variables
            if (inputVariables != null && ret.InputParams != null)
            {
                // A first input named en, in any letter case, switches on the box's enable input,
                // but only for boxes that implement IBoxTreeBox5; the en input is still appended
                // as a normal parameter below.
                if (inputVariables.Count > 0 && inputVariables[0].FormalParameter != null
                    && inputVariables[0].FormalParameter.ToLowerInvariant() == "en"
                    && ret is IBoxTreeBox5)
                    (ret as IBoxTreeBox5).En = true;

                for (int i = 0; i < inputVariables.Count; i++)
                {
                    string stFormalParameter = inputVariables[i].FormalParameter;
                    string stType = string.Empty;
                    if (inputTypes != null && inputTypes.Length > i)
                        stType = inputTypes[i];
                    // An input without a formal parameter gets an empty name and also loses its
                    // positional type.
                    if (stFormalParameter == null)
                    {
                        stFormalParameter = string.Empty;
                        stType = string.Empty;
                    }
                    // Parameters are appended in loop order, so parameter index i lines up with
                    // the input index used for flags below.
                    ret.InputParams.AppendParam(stFormalParameter, stType);

                    // retrieve the existing (or no existing) BoxTree from input
                    string stInputFormalParameter;
                    bool bInputConnectedToExistingBoxTree;
                    // Resolving the input may recurse into building the whole upstream tree, or
                    // may join a tree built earlier. When joining produced a demux,
                    // ConnectToExistingBoxTree has already appended it to this box, which is why
                    // only trees not connected to an existing one are appended below.
                    FBDImplementationPart inputPart = GetOrCreateBoxTreeForConnectionPointIn(nLocalId, inputVariables[i].ConnectionPointIn, out stInputFormalParameter, out bInputConnectedToExistingBoxTree);
                    if (inputPart != null)
                    {
                        // Each input that reports a network overwrites the previous one, so the
                        // value kept comes from the last such input across inputs and in/outs.
                        if (inputPart.ConnectedToExistingNetwork != null)
                        {
                            // take the "main" network, otherwise we risk to generate a new network for every connection point...
                            connectedToExistingNetwork = inputPart.ConnectedToExistingNetwork;
                        }
                        if (!bInputConnectedToExistingBoxTree && inputPart.BoxTree != null)
                        {
                            ret.AppendInputItem(inputPart.BoxTree);

                            // When the box supports per-input flags and the body allows them, the
                            // input's negation, edge and storage go into a new flags object at
                            // input index i; otherwise they are written onto the connected tree's
                            // own flags.
                            if (ret is IBoxTreeBox6 && _fbd.SupportsBoxInputFlags)
                            {
                                // for CFC the input negation is part of the input, not of 
                                // the connected item
                                IFlags2 flags = (IFlags2)ComponentManager.Singleton.CreateInstance(GUID_FLAGS);
                                GOBHelper.SetFlags(flags, inputVariables[i].Negated, inputVariables[i].Edge, inputVariables[i].Storage);
                                (ret as IBoxTreeBox6).SetInputFlag(i, flags);
                            }
                            else
                            {
                                GOBHelper.SetFlags(inputPart.BoxTree.Flags, inputVariables[i].Negated, inputVariables[i].Edge, inputVariables[i].Storage);
                            }
                        }
                        else
                        {
                            // For an input joined through a demux, flags can only be placed on the
                            // box input, so they are set there when the box supports it; other
                            // existing connections get no flags.
                            if (bInputConnectedToExistingBoxTree
                                && inputPart.BoxTree is IBoxTreeDemux 
                                && ret is IBoxTreeBox6)
                            {
                                // set negation/edge/storage modifiers on box-tree-box input
                                IFlags2 flags = (IFlags2)ComponentManager.Singleton.CreateInstance(GUID_FLAGS);
                                GOBHelper.SetFlags(flags, inputVariables[i].Negated, inputVariables[i].Edge, inputVariables[i].Storage);
                                (ret as IBoxTreeBox6).SetInputFlag(i, flags);
                            }
                        }
                    }
                }
            }

            // inOut variables : they are all treated as inputs since the information
            // in the output (including negation and edge) is not explicited anymore
            if (inOutVariables != null && ret.InputParams != null)
            {
                // In/out parameters are appended after all inputs with an empty type, so their
                // parameter indexes continue after the last input.
                for (int i = 0; i < inOutVariables.Count; i++)
                {
                    string stFormalParameter = inOutVariables[i].FormalParameter;
                    if (stFormalParameter == null)
                        stFormalParameter = string.Empty;
                    ret.InputParams.AppendParam(stFormalParameter, string.Empty);


                    // retrieve the existing (or no existing) BoxTree from input
                    string stInputFormalParameter;
                    bool bInputConnectedToExistingBoxTree;
                    FBDImplementationPart inputPart = GetOrCreateBoxTreeForConnectionPointIn(nLocalId, inOutVariables[i].ConnectionPointIn, out stInputFormalParameter, out bInputConnectedToExistingBoxTree);
                    if (inputPart != null)
                    {
                        if (inputPart.ConnectedToExistingNetwork != null)
                        {
                            // take the "main" network, otherwise we risk to generate a new network for every connection point...
                            connectedToExistingNetwork = inputPart.ConnectedToExistingNetwork;
                        }

                        if (!bInputConnectedToExistingBoxTree && inputPart.BoxTree != null)
                        {
                            ret.AppendInputItem(inputPart.BoxTree);
                            GOBHelper.SetFlags(inputPart.BoxTree.Flags, inOutVariables[i].Negated, inOutVariables[i].Edge, inOutVariables[i].Storage);
                        }
                    }
                }
            }

            // output variables
            if (outputVariables != null && ret.OutputParams != null)
            {
                // Mirrors the en check: a first output named eno, in any letter case, turns on the
                // enable output for IBoxTreeBox5 boxes.
                if (outputVariables.Count > 0 && outputVariables[0].FormalParameter != null
                    && outputVariables[0].FormalParameter.ToLowerInvariant() == "eno"
                    && ret is IBoxTreeBox5)
                    (ret as IBoxTreeBox5).Eno = true;

                for (int i = 0; i < outputVariables.Count; i++)
                {
                    BoxOutputVariable boxOutputVariable = outputVariables[i];

                    string stFormalParameter = boxOutputVariable.FormalParameter;
                    string stType = string.Empty;
                    // Output types are matched by position exactly like input types.
                    if (outputTypes != null && outputTypes.Length > i)
                        stType = outputTypes[i];
                    if (stFormalParameter == null)
                    {
                        stFormalParameter = string.Empty;
                        stType = string.Empty;
                    }
                    ret.OutputParams.AppendParam(stFormalParameter, stType);


                    // Output items are only created when the box has an output list; parameter
                    // names are appended even without it.
                    if (ret.Outputs != null)
                    {
                        // Each output slot becomes one of three things. An output with its own
                        // expression gets an explicit operand carrying that expression and its
                        // flags.
                        if (boxOutputVariable.ConnectionPointOut != null && boxOutputVariable.ConnectionPointOut.Expression != null)
                        {
                            // create explicit output
                            IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
                            operand.OperandExpr = boxOutputVariable.ConnectionPointOut.Expression;
                            GOBHelper.SetFlags(operand.Flags, boxOutputVariable.Negated, boxOutputVariable.Edge, boxOutputVariable.Storage);
                            ret.Outputs.AppendOutputItem(operand);
                        }
                        else
                        {
                            // When another object consumes this output by formal parameter, a null
                            // slot is added: the value flows on through the tree itself, and
                            // ConnectToExistingBoxTree later looks for the first null slot to
                            // learn which formal output is implicit. The output's modifiers then
                            // go onto the box's own flags.
                            if (ExistsOutputConnection(nLocalId, boxOutputVariable.FormalParameter, out GraphicalObjectBase destinationObject, out int nDestinationInputIndex))
                            {
                                // implicit output
                                ret.Outputs.AppendOutputItem(null);
                                GOBHelper.SetFlags(ret.Flags, boxOutputVariable.Negated, boxOutputVariable.Edge, boxOutputVariable.Storage);
                            }
                            else
                            {
                                // transferred variable: encode as assignment to empty operand
                                IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
                                // An output that no object reads and that has no expression is
                                // kept as an operand with an empty expression, carrying the
                                // output's flags.
                                operand.OperandExpr = string.Empty;
                                GOBHelper.SetFlags(operand.Flags, boxOutputVariable.Negated, boxOutputVariable.Edge, boxOutputVariable.Storage);
                                ret.Outputs.AppendOutputItem(operand);
                            }

                        }
                    }
                }
            }

            // optional add data
            ReadAddData(addData, ret, _reporter);

            return new FBDImplementationPart(ret, connectedToExistingNetwork);
        }

        /// <summary>
        /// Builds the assignment used for out-variables, jumps, returns and coils: one output
        /// operand for the target, then a right-hand side resolved from the single input
        /// connection. bJump and bReturn only set the matching operand flags; the returned part
        /// passes on the network reported by the input, if any.
        /// </summary>
        private FBDImplementationPart CreateBoxTreeAssign(ulong nLocalId, string stExpression, bool bNegated, EdgeModifier edge, StorageModifier storage, ConnectionPointIn connectionPointIn, bool bJump, bool bReturn, AddData addData)
        {
            IBoxTreeAssign assign = (IBoxTreeAssign)CreateBoxTreeAndRegister(nLocalId, GUID_BOXTREEASSIGN);

            // create explicit output
            if (assign.Outputs != null)
            {
                IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
                // A null expression, as passed for coils and returns, leaves the new operand's
                // expression untouched; Jump and Return are only set when the operand has a flags
                // object.
                if (stExpression != null)
                    operand.OperandExpr = stExpression;
                GOBHelper.SetFlags(operand.Flags, bNegated, edge, storage);
                if (operand.Flags != null)
                {
                    operand.Flags.Jump = bJump;
                    operand.Flags.Return = bReturn;
                }
                assign.Outputs.AppendOutputItem(operand);
            }

            // retrieve the existing (or create a new) BoxTree inputs
            string stInputFormalParameter;
            bool bInputConnectedToExistingBoxTree;
            FBDImplementationPart input = GetOrCreateBoxTreeForConnectionPointIn(nLocalId, connectionPointIn, out stInputFormalParameter, out bInputConnectedToExistingBoxTree);
            // A tree reached through an existing connection is not used as the right-hand side
            // here; ConnectToExistingBoxTree has already set RValue to a demux when it inserted
            // one, and in other cases RValue stays empty at this point.
            if (!bInputConnectedToExistingBoxTree && input != null && input.BoxTree != null)
                assign.RValue = input.BoxTree;
            // Any assignment still without a right-hand side gets an operand whose expression is
            // three question marks, so RValue is set on return.
            if (assign.RValue == null)
            {
                // unconnected input: use a placeholder operand
                IBoxTreeOperand placeholder = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEOPERAND);
                placeholder.Operand.OperandExpr = "???";
                assign.RValue = placeholder;
            }



            // optional add data
            ReadAddData(addData, assign, _reporter);

            return new FBDImplementationPart(assign, input != null ? input.ConnectedToExistingNetwork : null);
        }

        /// <summary>
        /// Resolves one input connection point into a part, using only its first connection. An
        /// expression input becomes an operand holding the expression text. A target that already
        /// has a tree is joined through ConnectToExistingBoxTree and reported through
        /// bConnectedToExistingBoxTree along with the target's network; otherwise the target is
        /// built recursively, and targets that yield no tree become an empty operand. Returns null
        /// when there is no connection point or connection, or the body has no object for the id.
        /// </summary>
        private FBDImplementationPart GetOrCreateBoxTreeForConnectionPointIn(ulong nLocalId, ConnectionPointIn connectionPointIn, out string stFormalParameter, out bool bConnectedToExistingBoxTree)
        {
            stFormalParameter = null;
            bConnectedToExistingBoxTree = false;

            if (connectionPointIn != null && connectionPointIn.ConnectionsOrExpression != null)
            {
                if (connectionPointIn.ConnectionsOrExpression is Connections)
                {
                    // use first connection for input formal parameter
                    IList<Connection> connections = ((Connections)connectionPointIn.ConnectionsOrExpression).GetInputConnections();
                    if (connections != null && connections.Count > 0)
                    {
                        Connection connection = connections[0];

                        // An intermediate queued on the same source and formal parameter as this
                        // connection stands between them; when one matches, this input is routed
                        // through it, and taking it out of the queue stops it from being generated
                        // again as a separate output. The removal happens right before leaving the
                        // loop, so enumeration does not go on over the changed list.
                        GraphicalObjectBase intermediateObject = null;

                        // check if there is a merger
                        foreach (ulong intermediateId in _queuedIntermediates)
                        {
                            GraphicalObjectBase gobIntermediate = _fbd[intermediateId];
                            IEnumerable<Connection> intermediateConnections = gobIntermediate.GetInputConnections();
                            if (intermediateConnections != null)
                            {
                                // Only the first input connection of each intermediate is
                                // compared.
                                Connection intermediateConnection = intermediateConnections.First<Connection>();
                                if (connection.RefLocalId == intermediateConnection.RefLocalId
                                    && connection.FormalParameter == intermediateConnection.FormalParameter)
                                {
                                    intermediateObject = _fbd[intermediateId];

                                    // remove intermediate from queue to avoid output object to be generated
                                    _queuedIntermediates.Remove(intermediateId);
                                    break;
                                }
                            }
                        }

                        IBoxTree box;
                        ulong nReferencedLocalId;
                        // Example: a connection to object 7 with formal parameter OUT looks up
                        // _results[7]; if intermediate 12 is queued with its first input also on 7
                        // and OUT, _results[12] is looked up instead with an empty formal
                        // parameter.
                        if (intermediateObject == null)
                        {
                            stFormalParameter = connection.FormalParameter;
                            _results.TryGetValue(connection.RefLocalId, out box);
                            nReferencedLocalId = connection.RefLocalId;
                        }
                        else
                        {
                            // here we handle input connections to intermediates (which usually indicate EdgeModifiers)!
                            // Intermediate objects can only have one input connection anyway!
                            // So, we don't have to care about the formal parameter
                            stFormalParameter = string.Empty;
                            _results.TryGetValue(intermediateObject.LocalId, out box);
                            nReferencedLocalId = intermediateObject.LocalId;
                        }
                        // A tree already exists for the target, so the target feeds another input
                        // too. _results[nLocalId] must already hold the destination, which the
                        // builders ensure by registering before resolving inputs, and _networks
                        // must hold the target's id from an earlier Finish call.
                        if (box != null)
                        {
                            IBoxTree connectedBox = this.ConnectToExistingBoxTree(
                                new KeyValuePair<ulong, IBoxTree>(nReferencedLocalId, box),
                                new KeyValuePair<ulong, IBoxTree>(nLocalId, _results[nLocalId]), 
                                stFormalParameter);
                            if (connectedBox != null)
                            {
                                bConnectedToExistingBoxTree = true;
                                // The part reports the target's network so the caller can place
                                // the new tree in that network.
                                return new FBDImplementationPart(connectedBox, _networks[nReferencedLocalId]);
                            }
                        }

                        GraphicalObjectBase source = _fbd[nReferencedLocalId];
                        if (source == null)
                        {
                            return null;
                        }

                        // Double dispatch: the object calls back into the matching overload of
                        // this factory, which removes it from pending, registers its tree and
                        // resolves its own inputs in turn, so the upstream tree is built depth
                        // first.
                        FBDImplementationPart ret = source.CreateImplementationPart<FBDImplementationPart>(this);
                        // Elements that yield no part, such as connectors, errors or steps, return
                        // null; the input then gets an empty operand so the consumer still has a
                        // child.
                        if (ret == null || ret.BoxTree == null)
                        {
                            // create an empty operand
                            IBoxTreeOperand operand = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEOPERAND);

                            if (operand.Operand != null)
                                operand.Operand.OperandExpr = string.Empty;
                            ret = new FBDImplementationPart(operand, null);
                        }


                        return ret;
                    }
                }
                else if (connectionPointIn.ConnectionsOrExpression is Expression)
                {
                    // An inline expression on the connection point becomes a standalone operand
                    // that joins no network.
                    IBoxTreeOperand operand = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEOPERAND);
                    if (operand.Operand != null)
                        operand.Operand.OperandExpr = ((Expression)connectionPointIn.ConnectionsOrExpression).ExpressionText;
                    return new FBDImplementationPart(operand, null);
                }
                else
                {
                    // Debug.Fail only acts in debug builds; the method then returns null as for an
                    // empty connection point.
                    System.Diagnostics.Debug.Fail("Unknown ConnectionsOrExpression type.");
                }
            }

            return null;
        }

        /// <summary>
        /// Joins a tree that already has a consumer to a second destination. When the source is a
        /// box whose first implicit (null) output has the requested formal parameter, or is an
        /// operand, the first consumer of that output is looked up. An assignment consumer paired
        /// with an out-variable, jump or return destination gains one more output and the source
        /// tree is returned. Other consumers get demux boxes with one shared variable id, and the
        /// destination's demux is returned; in any remaining case the source tree is returned.
        /// </summary>
        private IBoxTree ConnectToExistingBoxTree(KeyValuePair<ulong, IBoxTree> source, KeyValuePair<ulong, IBoxTree> destinationUnderConstruction, string stFormalParameter)
        {
            System.Diagnostics.Debug.Assert(source.Value != null);
            System.Diagnostics.Debug.Assert(destinationUnderConstruction.Value != null);

            // final destination is still needed to check validity of this operation
            GraphicalObjectBase destination = _fbd[destinationUnderConstruction.Key];
            // The destination's graphical object decides below whether it can become an extra
            // output of an existing assignment.
            System.Diagnostics.Debug.Assert(destination != null);

            // [sourceValue, demuxOutputIndex]
            KeyValuePair<IBoxTree, int>? demuxTarget = null;


            // for BoxTreeBox the FBD output parameter has to match
            // just check operands ...
            if (source.Value is IBoxTreeBox || source.Value is IBoxTreeOperand)
            {
                bool bOutputFormalParameterMatches;
                if (source.Value is IBoxTreeBox)
                {
                    // The first null slot in the box outputs marks the implicit output created by
                    // CreateBoxTreeBox, and its name is read from OutputParams at the same index.
                    // Example: outputs [operand, null] with names Q and ENO give formal output
                    // ENO; with no null slot the name is null.
                    int indexFreeOutput = -1;
                    IOperand[] outputs = (source.Value as IBoxTreeBox).Outputs != null ? (source.Value as IBoxTreeBox).Outputs.List : null;
                    if (outputs != null)
                    {
                        for (int i = 0; i < outputs.Length; i++)
                        {
                            if (outputs[i] == null)
                            {
                                indexFreeOutput = i;
                                break;
                            }
                        }
                    }

                    string formalOutput = (source.Value as IBoxTreeBox).OutputParams != null && (source.Value as IBoxTreeBox).OutputParams.Names != null
                        && indexFreeOutput >= 0 && indexFreeOutput < (source.Value as IBoxTreeBox).OutputParams.Names.Length ? (source.Value as IBoxTreeBox).OutputParams.Names[indexFreeOutput] : null;
                    // With no implicit output, a null formal parameter still matches, since both
                    // sides are then null.
                    bOutputFormalParameterMatches = stFormalParameter == formalOutput;
                }
                else
                {
                    // Operands carry a single value, so any formal parameter is accepted.
                    bOutputFormalParameterMatches = true;
                }

                // we found a good candidate
                // now verify if it is still connected to a final destination
                if (bOutputFormalParameterMatches)
                {
                    GraphicalObjectBase targetOfTargetFound;
                    int nIndexOfTargetIndex;

                    // ExistsOutputConnection gives the first object in body order that reads this
                    // output with this formal parameter, plus the position of that connection
                    // among its inputs; that object's tree is expected in _results.
                    if (this.ExistsOutputConnection(source.Key, stFormalParameter, out targetOfTargetFound, out nIndexOfTargetIndex))
                    {
                        IBoxTree targetOfTarget;
                        _results.TryGetValue(targetOfTargetFound.LocalId, out targetOfTarget);
                        System.Diagnostics.Debug.Assert(targetOfTarget != null);

                        // if target is IBoxTreeAssigns
                        if (targetOfTarget is IBoxTreeAssign)
                        {
                            // Out-variables, jumps and returns fed by the same value are merged
                            // into the existing assignment as one more output operand, built per
                            // kind as in CreateBoxTreeAssign; demuxTarget stays null, so the
                            // source tree itself is returned.
                            if (destination is OutVariable || destination is Jump || destination is Return)
                            {
                                // create a new output on ret.Outputs
                                IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(GUID_OPERAND);
                                if (destination is OutVariable)
                                {
                                    operand.OperandExpr = (destination as OutVariable).Expression;
                                    operand.Flags.Jump = false;
                                    operand.Flags.Return = false;
                                    GOBHelper.SetFlags(operand.Flags, (destination as OutVariable).Negated, (destination as OutVariable).Edge, (destination as OutVariable).Storage);
                                }
                                else if (destination is Jump)
                                {
                                    operand.OperandExpr = (destination as Jump).Label;
                                    operand.Flags.Jump = true;
                                    operand.Flags.Return = false;
                                    GOBHelper.SetFlags(operand.Flags, (destination as Jump).Negated, EdgeModifier.None, StorageModifier.None);
                                }
                                else if (destination is Return)
                                {
                                    operand.Flags.Jump = false;
                                    operand.Flags.Return = true;
                                    GOBHelper.SetFlags(operand.Flags, (destination as Return).Negated, EdgeModifier.None, StorageModifier.None);
                                }

                                if ((targetOfTarget as IBoxTreeAssign).Outputs != null)
                                {
                                    (targetOfTarget as IBoxTreeAssign).Outputs.AppendOutputItem(operand);
                                }
                            }
                            else
                            {
                                // Other destinations, and consumers that are not assignments, are
                                // split with demux boxes; the pair records the consumer tree and
                                // the input index to rewire.
                                demuxTarget = new KeyValuePair<IBoxTree, int>(targetOfTarget, nIndexOfTargetIndex);
                            }
                        }
                        else
                        {
                            demuxTarget = new KeyValuePair<IBoxTree, int>(targetOfTarget, nIndexOfTargetIndex);
                        }
                    }
                    else
                    {
                        // A matching formal parameter without any consumer is not expected; in
                        // release builds control falls through and the source tree is returned.
                        System.Diagnostics.Debug.Fail("Connection expected.");
                    }
                }
            }

            // if we didn't find an already connected BoxTreeBox as input, insert a new Demux box                 
            if (demuxTarget != null)
            {
                // The demux boxes are placed in the network of the source, taken from _networks as
                // written by Finish.
                INetwork currentNetwork = _networks[source.Key];
                System.Diagnostics.Debug.Assert(currentNetwork != null);

                // check if there is already a Demux box
                IBoxTreeDemux demuxSource = null;
                // A demux already fed by this source is reused, so a third or later consumer only
                // adds a new destination demux with the same variable id.
                for (int i = 0; i < currentNetwork.NetworkItemCount; i++)
                {
                    IBoxTree boxTree = currentNetwork.GetTree(i);
                    if (boxTree is IBoxTreeDemux && (boxTree as IBoxTreeDemux).Input == source.Value)
                    {
                        demuxSource = (IBoxTreeDemux)boxTree;
                        break;
                    }
                }

                // First split: a source demux takes the source tree and is inserted at the front
                // of the network, and a second demux with the same id replaces the consumer's
                // input, either an assignment's RValue or the box input at the recorded index. The
                // id is the hash of a new Guid made non-negative and only pairs the demux boxes
                // with each other.
                if (demuxSource == null)
                {
                    // generate an id (doesn't need to be connected to variable ids)
                    int nVarId = Math.Abs(Guid.NewGuid().GetHashCode());

                    demuxSource = (IBoxTreeDemux)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEDEMUX);
                    demuxSource.SetInputTree(0, source.Value);
                    demuxSource.VarId = nVarId;
                    currentNetwork.InsertTree(0, demuxSource);

                    IBoxTreeDemux demuxTargetOTarget = (IBoxTreeDemux)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEDEMUX);
                    demuxTargetOTarget.VarId = nVarId;

                    // update input of BoxTree its targets
                    if (demuxTarget.Value.Key is IBoxTreeAssign)
                    {
                        (demuxTarget.Value.Key as IBoxTreeAssign).RValue = demuxTargetOTarget;
                    }
                    else if (demuxTarget.Value.Key is IBoxTreeBox)
                    {
                        // replace input of box, or fallback: remove from old index and insert at new index
                        IBoxTreeBox6 box6 = demuxTarget.Value.Key as IBoxTreeBox6;
                        // Boxes that implement IBoxTreeBox6 swap the input in place; others remove
                        // it and insert the demux at the same index.
                        if (box6 != null)
                            box6.ReplaceInput(demuxTarget.Value.Value, demuxTargetOTarget);
                        else
                        {
                            (demuxTarget.Value.Key as IBoxTreeBox).RemoveInputItem(demuxTarget.Value.Value);
                            (demuxTarget.Value.Key as IBoxTreeBox).InsertInputItem(demuxTarget.Value.Value, demuxTargetOTarget);
                        }
                    }
                }


                // create new Demux box in place of destination (detach registered destination box)
                IBoxTreeDemux demuxDestination = (IBoxTreeDemux)ComponentManager.Singleton.CreateInstance(GUID_BOXTREEDEMUX);
                // Each destination gets its own demux with the same id, set as an assignment's
                // RValue or appended as the next input of a box. The tree registered under
                // _nTerminalLocalId is then appended to the source's network, and the demux is
                // returned, which the caller marks as connected to an existing tree.
                demuxDestination.VarId = demuxSource.VarId;

                if (destinationUnderConstruction.Value is IBoxTreeAssign)
                {
                    (destinationUnderConstruction.Value as IBoxTreeAssign).RValue = demuxDestination;
                }
                else if (destinationUnderConstruction.Value is IBoxTreeBox)
                {
                    (destinationUnderConstruction.Value as IBoxTreeBox).AppendInputItem(demuxDestination);
                }


                // append result as a completely new network 
                // (which automatically will make a entirely new box as it is in another box then the source)
                currentNetwork.AppendTree(_results[_nTerminalLocalId]);

                // return Demux result
                return demuxDestination;
            }

            // No split was made, so the destination simply reuses the source tree.
            return source.Value;
        }

        /// <summary>
        /// Scans every object of the body in GetAllObjects order and returns the first one with an
        /// input connection on nLocalId and exactly stFormalParameter, compared with ==, so null
        /// matches only null. The index counts that object's input connections from zero; when
        /// nothing matches, the outputs are null and -1.
        /// </summary>
        private bool ExistsOutputConnection(ulong nLocalId, string stFormalParameter, out GraphicalObjectBase destinationObject, out int nDestinationInputIndex)
        {
            foreach (GraphicalObjectBase gob in _fbd.GetAllObjects())
            {
                IEnumerable<Connection> inputConnections = gob.GetInputConnections();
                if (inputConnections != null)
                {
                    int i = 0;
                    foreach (Connection c in inputConnections)
                    {
                        if (c.RefLocalId == nLocalId && c.FormalParameter == stFormalParameter)
                        {
                            destinationObject = gob;
                            nDestinationInputIndex = i;
                            return true;
                        }
                        ++i;
                    }
                }
            }
            destinationObject = null;
            nDestinationInputIndex = -1;
            return false;
        }



        /// <summary>
        /// Records network as the network of every id registered since this factory was created. It
        /// has to run after the network's trees are built and before a later pass connects to any
        /// of them, since GetOrCreateBoxTreeForConnectionPointIn and ConnectToExistingBoxTree read
        /// these entries.
        /// </summary>
        internal void Finish(INetwork network)
        {
            // update only created objects to detect leftovers
            foreach (ulong nLocalId in _created)
            {
                _networks[nLocalId] = network;
            }
        }
        #endregion

        #region ISFCImplementationPartFactory Members

        /// <summary>
        /// SFC elements have no place in an FBD body: each of these overloads reports a warning,
        /// removes the id and yields no part, so a connection to one becomes an empty operand.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Step step)
        {
            // steps are ignored in FBD
            _reporter.ReportWarning(Resources.ImportWarning_FBD_StepIgnored);
            _pending.Remove(step.LocalId);
            return null;
        }

        /// <summary>
        /// Macro steps are dropped the same way as steps.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(MacroStep macroStep)
        {
            // steps are ignored in FBD
            _reporter.ReportWarning(Resources.ImportWarning_FBD_MacroStepIgnored);
            _pending.Remove(macroStep.LocalId);
            return null;
        }

        /// <summary>
        /// Jump steps are dropped the same way as steps.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(JumpStep jumpStep)
        {
            // steps are ignored in FBD
            _reporter.ReportWarning(Resources.ImportWarning_FBD_JumpStepIgnored);
            _pending.Remove(jumpStep.LocalId);
            return null;
        }

        /// <summary>
        /// Transitions are dropped with a warning and leave no tree behind.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Transition transition)
        {
            // transitions are ignored in FBD
            _reporter.ReportWarning(Resources.ImportWarning_FBD_TransitionIgnored);
            _pending.Remove(transition.LocalId);
            return null;
        }

        /// <summary>
        /// Divergences are dropped with a warning; the id still leaves the pending list.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Divergence divergence)
        {
            // divergences are ignored in FBD
            _reporter.ReportWarning(Resources.ImportWarning_FBD_DivergenceIgnored);
            _pending.Remove(divergence.LocalId);
            return null;
        }

        /// <summary>
        /// Convergences are dropped with a warning; the id still leaves the pending list.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Convergence convergence)
        {
            // convergences are ignored in FBD
            _reporter.ReportWarning(Resources.ImportWarning_FBD_ConvergenceIgnored);
            _pending.Remove(convergence.LocalId);
            return null;
        }

        /// <summary>
        /// Actions are dropped with a warning and produce no part.
        /// </summary>
        public FBDImplementationPart CreateImplementationPart(Action action)
        {
            // actions are ignored in FBD
            _reporter.ReportWarning(Resources.ImportWarning_FBD_ActionIgnored);
            _pending.Remove(action.LocalId);
            return null;
        }


        #endregion

        /// <summary>
        /// Component class ids handed to ComponentManager.CreateInstance for box, operand,
        /// assignment and demux trees, plain operands and flag objects.
        /// </summary>
        private static readonly Guid GUID_BOXTREEBOX = new Guid("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}");
        private static readonly Guid GUID_BOXTREEOPERAND = new Guid("{9DE7F100-1B87-424c-A62E-45B0CFC85ED2}");
        private static readonly Guid GUID_BOXTREEASSIGN = new Guid("{9873C309-1F09-4ebf-9078-42D8057EF11B}");
        private static readonly Guid GUID_BOXTREEDEMUX = new Guid("{B1D55618-017C-4bC5-990A-55C2F27D9D3A}");
        private static readonly Guid GUID_OPERAND = new Guid("{C9B2F165-48A2-4a45-8326-3952D8A3D708}");
        private static readonly Guid GUID_FLAGS = new Guid("{668066F2-6069-46b3-8962-8DB8D13D7DB2}");
    }
}
