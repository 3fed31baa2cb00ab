/*
 * Holds the graphical objects of one FBD body, keyed by local ID, and converts between them and
 * network box trees in both directions. For import, one constructor parses the FBD element's
 * children; Build then splits the objects into networks by the network number encoded in each
 * local ID, turns terminal objects into box trees, and regroups each network's subnetworks. For
 * export, the other constructor runs ExportVisitor over every subnetwork tree, creating blocks,
 * variables, jumps and returns whose connection points refer to one another by local ID. _table,
 * _objects, _map and the next-ID candidate are shared by all these steps. CreateConnectionsMap
 * must fill _map before AppendNetwork reads it; Build calls it in that order.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.PLCopenXML.Ladder;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	#region FBD - toplevel class for representing an FBD implementation

	/// <summary>
	/// Serves as the graphical-language container that objects query back through the local-ID
	/// indexer, for example when GetNextTerminal asks each object whether it is a terminal in this
	/// FBD.
	/// </summary>
	internal class FBD : IGraphicalLanguage
	{
	    #region Constants

	    /// <summary>
	    /// AddData key under which the implementation-attributes document is stored. The export
	    /// constructor writes it on a vendor element, and IsFBDAttributes and ReadAttributes look
	    /// for it on import.
	    /// </summary>
	    public static readonly string _3S_PLCOPENXML_FBD_IMPLEMENTATION_ATTRIBUTES = "http://www.3s-software.com/plcopenxml/fbd/implementationattributes";

        #endregion

        #region Constructors

        /// <summary>
        /// Maps each child element by its tag name to one graphical object class. An unknown tag is
        /// reported and skipped. If a local ID repeats, the first object keeps it and each later
        /// one is reported and dropped.
        /// </summary>
        internal FBD(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            if (reporter == null)
                throw new ArgumentNullException("reporter");

            // Only element nodes count; whitespace, text and XML comment nodes between them are
            // ignored.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    GraphicalObjectBase gob = null;

                    switch (node.Name)
                    {
                        case "comment":
                            gob = new Comment((XmlElement)node, reporter, false);
                            break;
                        case "error":
                            gob = new Error((XmlElement)node, reporter, false);
                            break;
                        case "connector":
                            gob = new Connector((XmlElement)node, reporter, false);
                            break;
                        case "continuation":
                            gob = new Continuation((XmlElement)node, reporter, false);
                            break;
                        case "actionBlock":
                            gob = new ActionBlock((XmlElement)node, reporter, false);
                            break;
                        case "vendorElement":
                            gob = new VendorElement((XmlElement)node, reporter, false);
                            break;
                        case "block":
                            gob = new Block((XmlElement)node, reporter, false);
                            break;
                        case "inVariable":
                            gob = new InVariable((XmlElement)node, reporter, false);
                            break;
                        case "outVariable":
                            gob = new OutVariable((XmlElement)node, reporter, false);
                            break;
                        case "inOutVariable":
                            gob = new InOutVariable((XmlElement)node, reporter, false);
                            break;
                        case "label":
                            gob = new Label((XmlElement)node, reporter, false);
                            break;
                        case "jump":
                            gob = new Jump((XmlElement)node, reporter, false);
                            break;
                        case "return":
                            gob = new Return((XmlElement)node, reporter, false);
                            break;
                        // For an unknown tag, gob stays null, so nothing is stored and parsing
                        // goes on with the next sibling.
                        default:
                            reporter.ReportError(string.Format(Properties.Resources.ImportError_UnknownFBDElement, node.Name));
                            break;
                    }

                    if (gob != null)
                    {
                        // _objects and _table are updated together, so Dump writes objects in
                        // document order while lookups go through _table.
                        if (!_table.ContainsKey(gob.LocalId))
                        {
                            _objects.Add(gob);
                            _table[gob.LocalId] = gob;
                        }
                        else
                        {
                            reporter.ReportError(string.Format(Properties.Resources.ImportError_LocalIdNotUnique, gob.LocalId));
                        }
                    }
                }
            }
        }

        #endregion

        #region Constructor for export

        #region Constants
        /// <summary>
        /// A combined local ID packs a network number and an element ID as NETWORK_START * network
        /// + element. For network 3 and element 7 that gives 30000000007; GetNetworkNumber returns
        /// 3 and GetLocalId returns 7. The split only recovers the parts while the element ID stays
        /// below NETWORK_START.
        /// </summary>
        private static class Position
        {
            public static readonly ulong NETWORK_START = 10000000000;
            public static ulong GetCombinedId(int nNetworkNumber, ulong ulElementId)
            {
                return NETWORK_START * (ulong)nNetworkNumber + ulElementId;
            }
            public static int GetNetworkNumber(ulong ulCombinedId)
            {
                return (int)(ulCombinedId / NETWORK_START);
            }
            public static ulong GetLocalId(ulong ulCombined)
            {
                return ulCombined % NETWORK_START;
            }
            /// <summary>
            /// Splits a combined ID into its parts; for 20000000015 this gives network 2 and local
            /// ID 15.
            /// </summary>
            public static void SplitNetworkNumberAndLocalId(ulong ulCombinedId, out int nNetworkNumber, out ulong ulLocalId)
            {
                nNetworkNumber = GetNetworkNumber(ulCombinedId);
                ulLocalId = GetLocalId(ulCombinedId);
            }
        }
        #endregion

        #region Removing of unnecassary parameter names
        /// <summary>
        /// This makes some clean up to the BoxTree: the name of the first output parameter
        /// of function and method calls is cleared, and sizeof boxes lose their parameters
        /// apart from EN/ENO.
        /// </summary>
        private class RemoveUnnecessaryParameterNamesVisitor : IBoxTreeVisitor2
        {
            /// <summary>
            /// Only the demux input is walked. A demux without input is a branch reference and has
            /// no boxes below it to clean.
            /// </summary>
            public void VisitDemux(IBoxTreeDemux ibtdm)
            {
                if (ibtdm.Input != null)
                {
                    ibtdm.Input.Visit(this);
                }
            }

            public void VisitMux(IBoxTreeMux ibtm)
            {
            }

            public void VisitOperand(IBoxTreeOperand ibto)
            {
            }

            /// <summary>
            /// EN and ENO are read before anything is removed, because they decide whether index 0
            /// of the parameter lists survives the sizeof clean-up.
            /// </summary>
            public void VisitBox(IBoxTreeBox ibtb)
            {
                bool isEnEno = FBD.GetEnByPropertyOrParam(ibtb);
                bool isEno = FBD.GetEnoByPropertyOrParam(ibtb);

                // STS1006578
                // With IEC 1131 boxes the calltype (here we use the BoxType) is not set.
                // So we have to check whether we have a valid type in the parameters.
                // The same holds for "sizeof"-Operator-calls.
                if (ibtb.BoxType != null)
                {
                    // For function and method calls, the name at index 0 is replaced by an empty
                    // name and type, so the output count and positions stay the same. For example,
                    // output names ["F", "X"] become ["", "X"].
                    if (ibtb.CallType == Operator.Function || ibtb.CallType == Operator.MethodCall)
                    {
                        if (ibtb.OutputParams != null && ibtb.OutputParams.Names != null && ibtb.OutputParams.Names.Length > 0)
                        {
                            ibtb.OutputParams.RemoveParam(0);
                            ibtb.OutputParams.InsertParam(0, string.Empty, string.Empty);
                        }
                    }
                    else
                    {
                        // For any other call type, the box type text is scanned, and a positive
                        // match against the sizeof token selects the sizeof clean-up.
                        IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(ibtb.BoxType, false, false, false, false);
                        IToken dummytok;
                        if (scanner.Match(TokenType.sizeof_t, false, out dummytok) > 0)
                        {
                            // Remove Param, since for boxes only the value of sizeof should be shown
                            if (ibtb.InputParams != null)
                            {
                                // Removes every input after the optional EN slot. With EN, ["EN",
                                // "x"] becomes ["EN"]; without EN, ["x"] becomes empty.
                                while (ibtb.InputParams.Names.Length > (isEnEno ? 1 : 0))
                                {
                                    ibtb.InputParams.RemoveParam((isEnEno ? 1 : 0));
                                }
                            }

                            if (ibtb.OutputParams != null)
                            {
                                // Keeps only ENO if present, then appends one unnamed output for
                                // the sizeof value. For example, ["ENO", "Out"] becomes ["ENO",
                                // ""], and ["Out"] becomes [""].
                                while (ibtb.OutputParams.Names.Length > (isEno ? 1 : 0))
                                {
                                    ibtb.OutputParams.RemoveParam((isEno ? 1 : 0));
                                }
                                ibtb.OutputParams.AppendParam(string.Empty, string.Empty);
                            }
                        }
                    }
                }

                // Inputs are cleaned after the box itself, recursively through nested boxes; null
                // input entries are skipped.
                if (ibtb.InputItemList != null)
                {
                    foreach (IBoxTree ibt in ibtb.InputItemList)
                    {
                        if (ibt != null)
                        {
                            ibt.Visit(this);
                        }
                    }
                }
            }

            /// <summary>
            /// Only the right-hand side can hold boxes; the assignment targets are operands and
            /// need no change.
            /// </summary>
            public void VisitAssign(IBoxTreeAssign ibta)
            {
                if (ibta.RValue != null)
                    ibta.RValue.Visit(this);
            }
        }
        #endregion

        #region ExportVisitor implementation

        /// <summary>
        /// Turns box trees into graphical objects in post-order, so each source object exists, with
        /// its local ID, before a sink builds a connection to it. The visitor instance is shared by
        /// all subnetworks of all networks, so its maps persist across them during one export.
        /// </summary>
        private class ExportVisitor : IBoxTreeVisitor2
        {
            #region Data
            /// <summary>
            /// Target container. Its GetNextLocalId and AddObject assign and store the IDs of the
            /// objects created here.
            /// </summary>
            private FBD _fbd;
            private IPLCopenXMLExportReporter _reporter;
            /// <summary>
            /// Box-tree node to the object created for it. CreateConnectionPointIn uses it to find
            /// the source of an input.
            /// </summary>
            private LDictionary<IBoxTree, GraphicalObjectBase> _map = new LDictionary<IBoxTree, GraphicalObjectBase>();
            /// <summary>
            /// Top-level demuxes that have an input, keyed by VarId, so that a later branch
            /// reference with the same VarId can be traced back to that input.
            /// </summary>
            private LDictionary<int, IBoxTreeDemux> _topLevelDemuxes = new LDictionary<int, IBoxTreeDemux>();
            /// <summary>
            /// One NOT block per negated assignment. The value is the block's local ID, so further
            /// outputs of the same assignment reuse it.
            /// </summary>
            private LDictionary<IBoxTreeAssign, ulong> _negatedAssignments = new LDictionary<IBoxTreeAssign, ulong>();
            #endregion

            #region Constructor
            internal ExportVisitor(FBD fbd, IPLCopenXMLExportReporter reporter)
            {
                if (fbd == null)
                    throw new ArgumentNullException("fbd");

                _fbd = fbd;
                _reporter = reporter;
            }
            #endregion

            #region IBoxTreeVisitor2 Members

            /// <summary>
            /// The demux is registered only after its input has been exported. Branch references
            /// that are visited later find it by VarId, while references visited earlier resolve to
            /// an unconnected point.
            /// </summary>
            public void VisitDemux(IBoxTreeDemux ibtdm)
            {
                if (ibtdm.Input != null)
                {
                    ibtdm.Input.Visit(this);
                    _topLevelDemuxes[ibtdm.VarId] = ibtdm;
                }
            }

            public void VisitMux(IBoxTreeMux ibtm)
            {

            }

            /// <summary>
            /// Each operand becomes one InVariable with a fresh local ID, placed at position zero,
            /// that carries the operand expression and its flags.
            /// </summary>
            public void VisitOperand(IBoxTreeOperand ibto)
            {
                ulong nLocalId = _fbd.GetNextLocalId();

                ConnectionPointOut o = new ConnectionPointOut(null, null, null, null, null, false);
                string stExpression = ibto.Operand != null ? ibto.Operand.OperandExpr : null;

                bool bNegated;
                EdgeModifier emEdge;
                StorageModifier smStorage;

                // Splits the operand flag set into negation, edge and storage modifiers; the same
                // helper is used for every flag conversion in this visitor.
                GOBHelper.GetFlags(ibto.Flags, out bNegated, out emEdge, out smStorage);

                AddData addData = GetAddData(ibto, null, "inVariable");

                InVariable i = new InVariable(null, addData, null, nLocalId, 0M, 0M, null, 0, o, stExpression, bNegated, emEdge, smStorage);

                AddObject(ibto, i);
            }

            /// <summary>
            /// Builds, once per assignment, a NOT block whose input In0 is fed by the assignment's
            /// right-hand side. Every call returns a new connection point to that block's output
            /// Out1. On repeated calls only the cached local ID is used, and the right-hand side is
            /// not resolved again.
            /// </summary>
            private ConnectionPointIn GetOrCreateImplicitNegationBox(IBoxTreeAssign ibta)
            {
                ulong nNegcopyLocalId;
                ConnectionPointIn cpiNegcopy = null;
                if (!_negatedAssignments.TryGetValue(ibta, out nNegcopyLocalId))
                {
                    nNegcopyLocalId = _fbd.GetNextLocalId();

                    cpiNegcopy = CreateConnectionPointIn(ibta.RValue);

                    LList<BoxInputVariable> abivInputVariables = new LList<BoxInputVariable>();
                    // The returned connection names "Out1", so this output name must stay equal to
                    // the one used below.
                    BoxInputVariable bivInput0 = new BoxInputVariable(null, "In0", false, EdgeModifier.None, StorageModifier.None, false, cpiNegcopy);
                    abivInputVariables.Add(bivInput0);

                    LList<BoxOutputVariable> abovOutputVariables = new LList<BoxOutputVariable>();
                    BoxOutputVariable bovOutput1 = new BoxOutputVariable(null, "Out1", false, EdgeModifier.None, StorageModifier.None, false, null);
                    abovOutputVariables.Add(bovOutput1);

                    // IL/ST Language settings
                    LDictionary<string, XmlDocument> ldAttributes = new LDictionary<string, XmlDocument>();

                    // STS1005701: should be an operator-type
                    XmlDocument xcallType = new XmlDocument();
                    // Marks the NOT block as an operator call and sets its inline-negation entry
                    // to true in its AddData.
                    xcallType.AppendChild(xcallType.CreateElement("CallType"));
                    xcallType.DocumentElement.InnerXml = "operator";
                    ldAttributes["http://www.3s-software.com/plcopenxml/fbdcalltype"] = xcallType;

                    XmlDocument xNegcopy = new XmlDocument();
                    xNegcopy.AppendChild(xNegcopy.CreateElement("InlineNegation"));
                    xNegcopy.DocumentElement.InnerXml = "true";
                    ldAttributes["http://www.3s-software.com/plcopenxml/fbdinlinemodifier"] = xNegcopy;


                    AddData adNegcopy = new AddData(ldAttributes);

                    Block block = new Block(null, adNegcopy, null, nNegcopyLocalId, 0M, 0M, null, 0, abivInputVariables, null, abovOutputVariables, "NOT", null);
                    _fbd.AddObject(block);

                    _negatedAssignments.Add(ibta, nNegcopyLocalId);
                }

                Connection c = new Connection(null, null, null, nNegcopyLocalId, "Out1");
                Connections cs = new Connections(new LList<Connection>(new Connection[] { c }));
                return new ConnectionPointIn(null, cs, null, null);
            }

            /// <summary>
            /// Inputs are exported first, so their objects are already in _map when the connection
            /// points below are built, and their local IDs are taken before this box's ID.
            /// </summary>
            public void VisitBox(IBoxTreeBox ibtb)
            {
                // First gain insight in the input parameters
                if (ibtb.InputItemList != null)
                {
                    foreach (IBoxTree item in ibtb.InputItemList)
                    {
                        item.Visit(this);
                    }
                }

                ulong nLocalId = _fbd.GetNextLocalId();

                string stTypeName = ibtb.BoxType;
                string stInstance = (ibtb.Instance != null) ? ibtb.Instance.OperandExpr : null;

                string stInputTypes = string.Empty;
                string stOutputTypes = string.Empty;

                // IL/ST Language settings
                LDictionary<string, XmlDocument> ldAttributes = new LDictionary<string, XmlDocument>();

                #region Source Language
                XmlDocument xCallType = new XmlDocument();
                xCallType.AppendChild(xCallType.CreateElement("CallType"));

                string stCallType;
                bool bHasResult;

                // Maps the call type to the name stored in the call-type AddData and decides
                // whether the box has an implicit result. For example, Function gives "function"
                // with a result, so a function box without an output list still gets an "Out1"
                // below. Unlisted operators fall back to "operator" with a result.
                switch (ibtb.CallType)
                {
                    case Operator.Builtin:
                        stCallType = "functionblock";
                        bHasResult = false;
                        break;
                    case Operator.Function:
                        stCallType = "function";
                        bHasResult = true;
                        break;
                    case Operator.FbCall2:
                        stCallType = "action";
                        bHasResult = false;
                        break;
                    case Operator.MethodCall:
                        stCallType = "method";
                        bHasResult = true;
                        break;
                    case Operator.SuperCall:
                        stCallType = "super";
                        bHasResult = true;
                        break;
                    case Operator.ProgramCall:
                        stCallType = "program";
                        bHasResult = false;
                        break;
                    default:
                        stCallType = "operator";
                        bHasResult = true;
                        break;
                }

                xCallType.DocumentElement.InnerXml = stCallType;
                ldAttributes["http://www.3s-software.com/plcopenxml/fbdcalltype"] = xCallType;

                #endregion

                // Per-input flags come from IBoxTreeBox6 when the box supports it; otherwise each
                // input subtree's own flags are used.
                IBoxTreeBox6 iBox6 = ibtb as IBoxTreeBox6;

                #region Input Params and OperandFlags
                LList<BoxInputVariable> inputList = new LList<BoxInputVariable>();

                if (ibtb.InputItemList != null)
                {
                    for (int n = 0; n < ibtb.InputItemList.Length; n++)
                    {
                        string stFormalParameter = null;

                        // Names and types are read only for indexes inside the name list. Types
                        // are gathered space-separated: "INT" and "BOOL" give "INT BOOL ", which
                        // is trimmed later.
                        if (ibtb.InputParams != null && ibtb.InputParams.Names != null && n < ibtb.InputParams.Names.Length)
                        {
                            stFormalParameter = ibtb.InputParams.Names[n];

                            stInputTypes += ibtb.InputParams.Types[n] + " ";
                        }

                        // Unnamed inputs get 1-based positional names: index 0 becomes "In1", and
                        // index 2 becomes "In3".
                        if (string.IsNullOrEmpty(stFormalParameter))
                        {
                            stFormalParameter = "In" + (n + 1);
                        }

                        bool bNegated;
                        EdgeModifier emEdge;
                        StorageModifier smStorage;

                        if (iBox6 != null)
                        {
                            // InputFlags is indexed in step with InputItemList.
                            GOBHelper.GetFlags(iBox6.InputFlags[n], out bNegated, out emEdge, out smStorage);
                        }
                        else
                        {
                            GOBHelper.GetFlags(ibtb.InputItemList[n].Flags, out bNegated, out emEdge, out smStorage);
                        }

                        // Resolves the already exported input subtree into a connection to its
                        // object, or into an unconnected point when no object is found.
                        ConnectionPointIn cpi = CreateConnectionPointIn(ibtb.InputItemList[n]);

                        BoxInputVariable biv = new BoxInputVariable(null, stFormalParameter, bNegated, emEdge, smStorage, false, cpi);

                        inputList.Add(biv);
                    }
                }
                #endregion

                #region Output Parameters and Flags

                LList<BoxOutputVariable> outputList = new LList<BoxOutputVariable>();
                // Each explicit output becomes a named output variable. A null entry stands for
                // the box's own value: it takes the box flags, gets no expression, and is the
                // output that CreateConnectionPointIn wires downstream.
                if (ibtb.Outputs != null && ibtb.Outputs.List != null && ibtb.Outputs.List.Length > 0)
                {
                    for (int n = 0; n < ibtb.Outputs.List.Length; n++)
                    {
                        string stFormalParameter = null;

                        if (ibtb.OutputParams != null && ibtb.OutputParams.Names != null && n < ibtb.OutputParams.Names.Length)
                        {
                            stFormalParameter = ibtb.OutputParams.Names[n];

                            stOutputTypes += ibtb.OutputParams.Types[n] + " ";
                        }

                        if (string.IsNullOrEmpty(stFormalParameter))
                        {
                            stFormalParameter = "Out" + (n + 1);
                        }

                        bool bNegated;
                        EdgeModifier emEdge;
                        StorageModifier smStorage;

                        // Take the black-flags from the global flags, if there is
                        // no local info on outputs. This would happen especially for operators.
                        // Such as "ton.q(2);" => "q" is a output, that can have black-flags at all.
                        GOBHelper.GetFlags(ibtb.Outputs.List[n] != null ? ibtb.Outputs.List[n].Flags : ibtb.Flags, out bNegated, out emEdge, out smStorage);


                        string stOperandExpr = null;

                        if (ibtb.Outputs.List[n] != null)
                        {
                            stOperandExpr = ibtb.Outputs.List[n].OperandExpr;
                        }

                        // STS1005378: a negated output parameter => outputs
                        // negated signal without expression!
                        ConnectionPointOut cpo = new ConnectionPointOut(null, stOperandExpr, null, null, null, false);

                        BoxOutputVariable bov = new BoxOutputVariable(null, stFormalParameter, bNegated, emEdge, smStorage, false, cpo);

                        outputList.Add(bov);
                    }
                }

                // Take the output from the box itself - there are not output in the outputarray given.
                // This is especially true for function calls. => add "Out1"
                else if (bHasResult)
                {
                    bool bNegated;
                    EdgeModifier emEdge;
                    StorageModifier smStorage;

                    bNegated = false;
                    emEdge = EdgeModifier.None;
                    smStorage = StorageModifier.None;
                    // take black-flags, only if it is a "Boperator", not a function or such box.
                    if (stCallType == "operator" && ibtb.Outputs != null && ibtb.Outputs.List != null && ibtb.Outputs.List.Length == 0)
                    {
                        GOBHelper.GetFlags(ibtb.Flags, out bNegated, out emEdge, out smStorage);
                    }

                    BoxOutputVariable bov = new BoxOutputVariable(null, "Out1", bNegated, emEdge, smStorage, false, null);

                    outputList.Add(bov);

                }
                #endregion

                #region Type Information
                // Both type lists are stored even when empty, as the trimmed space-separated text
                // gathered above.
                XmlDocument xInput = new XmlDocument();
                xInput.AppendChild(xInput.CreateElement("InputParamTypes"));
                xInput.DocumentElement.InnerXml = stInputTypes.Trim();
                ldAttributes["http://www.3s-software.com/plcopenxml/inputparamtypes"] = xInput;

                XmlDocument xOutput = new XmlDocument();
                xOutput.AppendChild(xOutput.CreateElement("OutputParamTypes"));
                xOutput.DocumentElement.InnerXml = stOutputTypes.Trim();
                ldAttributes["http://www.3s-software.com/plcopenxml/outputparamtypes"] = xOutput;
                #endregion

                // Merges the call-type and type-list entries with whatever the registered AddData
                // providers add for a "block" element.
                AddData addData = GetAddData(ibtb, ldAttributes, "block");

                Block b = new Block(null, addData, null, nLocalId, 0M, 0M, null, 0, inputList, null, outputList, stTypeName, stInstance);

                AddObject(ibtb, b);
            }

            /// <summary>
            /// The right-hand side is exported once, and one connection point is built for it.
            /// Every output of the assignment (variable, jump or return) is connected to that same
            /// source, and for a negated assignment this is the single shared NOT block.
            /// </summary>
            public void VisitAssign(IBoxTreeAssign ibta)
            {
                ConnectionPointIn cpiReloadLocalVar = null;
                if (ibta.RValue != null)
                {
                    ibta.RValue.Visit(this);

                    cpiReloadLocalVar = CreateConnectionPointIn(ibta);
                }

                if (ibta.Outputs != null && ibta.Outputs.List != null)
                {
                    foreach (IOperand item in ibta.Outputs.List)
                    {

                        ulong nLocalId = _fbd.GetNextLocalId();

                        string stOperandExpr = item.OperandExpr;

                        bool bNegated;
                        EdgeModifier emEdge;
                        StorageModifier smStorage;

                        GOBHelper.GetFlags(item.Flags, out bNegated, out emEdge, out smStorage);

                        GraphicalObjectBase gob = null;

                        // The Jump flag is checked before the Return flag, so an output carrying
                        // both becomes a jump; the operand expression serves as the jump target.
                        if (item.Flags.Jump)
                        {
                            LDictionary<string, XmlDocument> ldAttributes = null;

                            // Jumps and returns carry their negation as an AddData entry, while
                            // OutVariable takes it as a constructor flag.
                            if (bNegated)
                            {
                                ldAttributes = new LDictionary<string, XmlDocument>();
                                XmlDocument xNegation = new XmlDocument();
                                xNegation.AppendChild(xNegation.CreateElement("negated"));
                                xNegation.DocumentElement.InnerXml = "true";
                                ldAttributes["http://www.3s-software.com/plcopenxml/jump_negation"] = xNegation;
                            }

                            AddData addData = GetAddData(ibta, ldAttributes, "jump");
                            gob = new Jump(null, addData, null, nLocalId, 0M, 0M, null, 0, cpiReloadLocalVar, stOperandExpr);
                        }
                        else if (item.Flags.Return)
                        {
                            LDictionary<string, XmlDocument> ldAttributes = null;
                            if (bNegated)
                            {
                                ldAttributes = new LDictionary<string, XmlDocument>();
                                XmlDocument xNegation = new XmlDocument();
                                xNegation.AppendChild(xNegation.CreateElement("negated"));
                                xNegation.DocumentElement.InnerXml = "true";
                                ldAttributes["http://www.3s-software.com/plcopenxml/return_negation"] = xNegation;
                            }

                            AddData addData = GetAddData(ibta, ldAttributes, "return");
                            gob = new Return(null, addData, null, nLocalId, 0M, 0M, null, 0, cpiReloadLocalVar);
                        }
                        else
                        {
                            AddData addData = GetAddData(ibta, null, "outVariable");
                            gob = new OutVariable(null, addData, null, nLocalId, 0M, 0M, null, 0, cpiReloadLocalVar, stOperandExpr, bNegated, emEdge, smStorage);
                        }

                        // Each output is mapped under the same assignment node, so _map keeps only
                        // the last output's object for it.
                        AddObject(ibta, gob);
                    }
                }
            }
            #endregion

            /// <summary>
            /// Starts from the given entries, or from an empty set, and asks every registered
            /// provider for extra data for this element kind and item. Entries with null content
            /// are skipped. The project handle and object GUID come from _fbd._implObj, which only
            /// the export constructor sets.
            /// </summary>
            private AddData GetAddData(INWLItem item, LDictionary<string, XmlDocument> addData, string stElement)
            {
                AddData ad;
                if (addData == null)
                {
                    ad = new AddData(new LDictionary<string, XmlDocument>());
                }
                else
                {
                    ad = new AddData(addData);
                }

                foreach (IPLCopenXMLAddDataProvider provider in PLCopenXMLExportService.AddDataProviders)
                {
                    IData[] addDatas = provider.GetAddDataObjectFBDBody(stElement, _fbd._implObj.OwnerObject.MetaObject.ProjectHandle, _fbd._implObj.OwnerObject.MetaObject.ObjectGuid, item, _reporter);
                    if (addDatas != null)
                    {
                        foreach (IData d in addDatas)
                        {
                            if (d.Content != null)
                            {
                                ad.AddNewData(d.Name, d.HandleUnknown, d.Content);
                            }
                        }
                    }
                }

                return ad;
            }

            /// <summary>
            /// Registers the object both for connection lookup by tree node and in the FBD's own ID
            /// table.
            /// </summary>
            private void AddObject(IBoxTree boxTree, GraphicalObjectBase gob)
            {
                _map[boxTree] = gob;
                _fbd.AddObject(gob);
            }

            /// <summary>
            /// Resolves a box-tree node to a connection point referring to the local ID of the
            /// object that produces its value. If no source is found, an unconnected point without
            /// connections is returned rather than null.
            /// </summary>
            private ConnectionPointIn CreateConnectionPointIn(IBoxTree boxTree)
            {
                if (boxTree == null)
                {
                    return new ConnectionPointIn(null, null, null, null);
                }

                if (boxTree is IBoxTreeBox)
                {
                    GraphicalObjectBase objSource;
                    _map.TryGetValue(boxTree, out objSource);
                    if (objSource == null)
                    {
                        return new ConnectionPointIn(null, null, null, null);
                    }

                    IBoxTreeBox ibtb = (IBoxTreeBox)boxTree;

                    Block b = objSource as Block;
                    // Connects to the output variable at the position of the first null entry in
                    // the box's output list. For example, with the list [q, null], it connects to
                    // the second output's formal name. If no entry is null, the code falls through
                    // to an unconnected point.
                    if (b != null && ibtb.Outputs != null && ibtb.Outputs.List != null && ibtb.Outputs.List.Length > 0)
                    {
                        for (int i = 0; i < ibtb.Outputs.List.Length; i++)
                        {
                            if (ibtb.Outputs.List[i] == null)
                            {
                                Connection c = new Connection(null, null, null, b.LocalId, b.OutputVariables[i].FormalParameter);
                                Connections cs = new Connections(new LList<Connection>(new Connection[] { c }));
                                return new ConnectionPointIn(null, cs, null, null);
                            }
                        }
                    }
                    else if (b.OutputVariables != null && b.OutputVariables.Count == 1)
                    {
                        Connection c = new Connection(null, null, null, b.LocalId, b.OutputVariables[0].FormalParameter);
                        Connections cs = new Connections(new LList<Connection>(new Connection[] { c }));
                        return new ConnectionPointIn(null, cs, null, null);

                    }
                }
                else if (boxTree is IBoxTreeOperand)
                {
                    GraphicalObjectBase objSource;
                    _map.TryGetValue(boxTree, out objSource);
                    if (objSource == null)
                    {
                        return new ConnectionPointIn(null, null, null, null);
                    }

                    // An InVariable has a single output, so the connection needs no formal
                    // parameter name.
                    Connection c = new Connection(null, null, null, objSource.LocalId, null);
                    Connections cs = new Connections(new LList<Connection>(new Connection[] { c }));
                    return new ConnectionPointIn(null, cs, null, null);
                }
                else if (boxTree is IBoxTreeDemux)
                {
                    IBoxTreeDemux ibtdm = (IBoxTreeDemux)boxTree;

                    IBoxTreeDemux demux;

                    // A branch reference is resolved through the top-level demux with the same
                    // VarId, to whatever feeds that demux's input.
                    _topLevelDemuxes.TryGetValue(ibtdm.VarId, out demux);

                    if (demux == null)
                    {
                        return new ConnectionPointIn(null, null, null, null);
                    }

                    return CreateConnectionPointIn(demux.Input);
                }
                else if (boxTree is IBoxTreeAssign)
                {
                    IBoxTreeAssign ibta = boxTree as IBoxTreeAssign;

                    // STS1006681: implicitly negated assignments get a NOT block
                    IFlags2 flags2 = ibta.Flags as IFlags2;
                    // A negated assignment is fed through the shared NOT block. Otherwise the
                    // lookup recurses into the right-hand side, so chained assignments reach the
                    // original source.
                    if (flags2 != null && flags2.Negation2)
                    {
                        return GetOrCreateImplicitNegationBox(ibta);
                    }
                    else
                    {
                        return CreateConnectionPointIn(((IBoxTreeAssign)boxTree).RValue);
                    }
                }

                return new ConnectionPointIn(null, null, null, null);
            }
        }
        #endregion

        #region SubnetworkSorter
        /// <summary>
        /// Rebuilds a network with the same properties but with its subnetworks reordered. The
        /// first subnetwork that is no branch destination comes first, and each branch source is
        /// followed depth-first by its destinations. With no branch at all, the original order is
        /// kept.
        /// </summary>
        private class SubnetworkSorter
        {
            private INetwork _inw;
            private IDictionary<int, BranchInformation> _branchInformations;
            private int[] _sortIndices;
            private int iWalker;

            public SubnetworkSorter(INetwork inw)
            {
                _inw = inw;
            }

            public INetwork GetSortedNetwork()
            {
                // create a copy for clean-up our subnetworks.
                ICloneable cloneable = _inw as ICloneable;
                System.Diagnostics.Debug.Assert(cloneable != null);

                // A clone keeps the network's own properties; its subnetworks are then removed and
                // appended again in the new order.
                INetwork networkClone = cloneable.Clone() as INetwork;

                // remove the clone's subnetworks - will be filled later.
                while (networkClone.NetworkItemCount > 0)
                {
                    networkClone.RemoveNetworkItem(0);
                }

                int iNetworkItemCount = _inw.NetworkItemCount;
                _sortIndices = new int[iNetworkItemCount];

                BranchExplorer branchEx = new BranchExplorer(_inw);

                _branchInformations = branchEx.Branches;
                if (_branchInformations == null)
                {
                    return networkClone;
                }

                // first find the main branch!
                iWalker = 0;

                // Example: subnetwork 0 refers to VarId 1, and subnetwork 1 is the demux that
                // feeds VarId 1. Subnetwork 1 is the initial one, its branch has destination 0,
                // and the order becomes [1, 0].
                BranchInformation bi = GetBranchBySource(branchEx.InitialSubnetwork);

                if (bi != null)
                {
                    _sortIndices[iWalker++] = branchEx.InitialSubnetwork;
                    ProcessBranch(bi);
                }
                else
                {
                    // When the initial subnetwork is not a branch source, the identity order is
                    // used.
                    for (int n = 0; n < iNetworkItemCount; n++)
                    {
                        _sortIndices[n] = n;
                    }
                }

                // sort
                for (int n = 0; n < iNetworkItemCount; n++)
                {
                    int idx = _sortIndices[n];
                    IBoxTree ibt = _inw.GetTree(idx);
                    networkClone.AppendTree(ibt);
                }

                return networkClone;
            }

            /// <summary>
            /// Appends each destination in the order it was recorded. A destination that is itself
            /// a branch source is followed at once by its own destinations before the next sibling.
            /// </summary>
            private void ProcessBranch(BranchInformation branchInformation)
            {
                int iSource = branchInformation.Source;
                foreach (int n in branchInformation.Destinations)
                {
                    _sortIndices[iWalker++] = n;

                    // find branch with this destination as a source:
                    BranchInformation bi = GetBranchBySource(n);
                    if (bi != null)
                    {
                        ProcessBranch(bi);
                    }
                }
            }

            /// <summary>
            /// Linear search through all branches; returns the first branch whose source is the
            /// given subnetwork index, or null. Passing -1 never matches, because sources are real
            /// indexes.
            /// </summary>
            private BranchInformation GetBranchBySource(int iSourceSubnetwork)
            {
                BranchInformation biTarget = null;
                foreach (BranchInformation br in _branchInformations.Values)
                {
                    if (br.Source == iSourceSubnetwork)
                    {
                        biTarget = br;
                        break;
                    }
                }

                return biTarget;
            }
        }
        #endregion

        #region BranchExplorer
        /// <summary>
        /// Maps branches between subnetworks in two passes. First, every top-level demux with an
        /// input registers a branch keyed by its VarId, with its subnetwork index as source.
        /// Second, every demux without input found in a subnetwork, at top level or nested in box
        /// inputs and assignment right-hand sides, adds that subnetwork as a destination of the
        /// branch with the same VarId.
        /// </summary>
        private class BranchExplorer : IBoxTreeVisitor2
        {
            private LDictionary<int, BranchInformation> _BranchInformations;
            private int _iSubNetwork;
            private int _iInitialSubnetwork = -1;
            private LList<int> _llFloatingSubnetworks;
            private bool _bFloatingSubnetwork;

            public BranchExplorer(INetwork inw)
            {
                _BranchInformations = new LDictionary<int, BranchInformation>();

                for (int n = 0; n < inw.NetworkItemCount; n++)
                {
                    IBoxTreeDemux ibtd = inw.GetTree(n) as IBoxTreeDemux;
                    if (ibtd != null && ibtd.Input != null)
                    {
                        BranchInformation bi = new BranchInformation();
                        bi.Source = n;
                        _BranchInformations[ibtd.VarId] = bi;
                    }
                }

                _iSubNetwork = 0;

                while (_iSubNetwork < inw.NetworkItemCount)
                {
                    IBoxTree ibt = inw.GetTree(_iSubNetwork);
                    if (ibt != null)
                    {
                        // The flag is cleared by any demux met in this subnetwork, whether at top
                        // level or nested, so only subnetworks without any demux are listed as
                        // floating.
                        _bFloatingSubnetwork = true;
                        IBoxTreeDemux ibtd = ibt as IBoxTreeDemux;
                        if (ibtd != null)
                        {
                            _bFloatingSubnetwork = false;
                            if (ibtd.Input != null)
                            {
                                // A top-level source demux is walked through its input, because
                                // its own subnetwork may also refer to other branches.
                                ibtd.Input.Visit(this);
                            }
                            else
                            {
                                BranchInformation biTarget;
                                if (_BranchInformations.TryGetValue(ibtd.VarId, out biTarget))
                                {
                                    biTarget.AddDestination(_iSubNetwork);
                                }
                            }
                        }
                        else
                        {
                            ibt.Visit(this);
                        }
                    }

                    if (_bFloatingSubnetwork)
                    {
                        if (_llFloatingSubnetworks == null)
                        {
                            _llFloatingSubnetworks = new LList<int>();
                        }
                        _llFloatingSubnetworks.Add(_iSubNetwork);
                    }

                    _iSubNetwork++;
                }

                // find only real network
                if (_BranchInformations != null)
                {
                    // The initial subnetwork is the lowest index that is no branch destination. It
                    // stays -1 when every subnetwork is one, or when there are none.
                    for (int n = 0; n < inw.NetworkItemCount; n++)
                    {
                        int iSource = GetInputBranch(n);
                        if (iSource == -1)
                        {
                            _iInitialSubnetwork = n;
                            break;
                        }
                    }
                }
            }

            #region IBoxTreeVisitor2 Members

            /// <summary>
            /// A nested demux must be a reference without input; one with an input aborts the
            /// exploration with an exception. References to an unknown VarId are ignored.
            /// </summary>
            public void VisitDemux(IBoxTreeDemux ibtdm)
            {
                if (ibtdm.Input != null)
                {
                    throw new Exception("Non-toplevel demux may not have source");
                }

                _bFloatingSubnetwork = false;
                BranchInformation biTarget;
                if (_BranchInformations.TryGetValue(ibtdm.VarId, out biTarget))
                {
                    biTarget.AddDestination(_iSubNetwork);
                }
            }

            public void VisitMux(IBoxTreeMux ibtm)
            {
            }

            public void VisitOperand(IBoxTreeOperand ibto)
            {
            }

            /// <summary>
            /// Recurses through every input so that demuxes nested deep in box chains are found.
            /// </summary>
            public void VisitBox(IBoxTreeBox ibtb)
            {
                foreach (IBoxTree ibt in ibtb.InputItemList)
                {
                    ibt.Visit(this);
                }
            }

            public void VisitAssign(IBoxTreeAssign ibta)
            {
                ibta.RValue.Visit(this);
            }

            #endregion

            /// <summary>
            /// Never null, because the constructor always creates the dictionary, possibly empty.
            /// </summary>
            public IDictionary<int, BranchInformation> Branches
            {
                get
                {
                    return _BranchInformations;
                }
            }

            public int InitialSubnetwork
            {
                get
                {
                    return _iInitialSubnetwork;
                }
            }

            public IEnumerable<int> FloatingSubnetworks
            {
                get
                {
                    return _llFloatingSubnetworks;
                }
            }

            /// <summary>
            /// Returns the VarId of the first branch listing the subnetwork as a destination, or -1
            /// when none does.
            /// </summary>
            private int GetInputBranch(int nSubnetwork)
            {
                int nResult;
                if (_BranchInformations != null)
                {
                    foreach (KeyValuePair<int, BranchInformation> kvp in _BranchInformations)
                    {
                        foreach (int nDestination in kvp.Value.Destinations)
                        {
                            if (nDestination == nSubnetwork)
                            {
                                nResult = kvp.Key;
                                return nResult;
                            }
                        }
                    }
                }

                return -1;
            }
        }
        #endregion

        #region BranchInformation
        /// <summary>
        /// One branch: the index of the subnetwork whose top-level demux feeds it and the indexes
        /// of the subnetworks that refer to it, in the order they were found.
        /// </summary>
        private class BranchInformation
        {
            private LList<int> _llDestinations = new LList<int>();
            private int _nSource;

            public int Source
            {
                get
                {
                    return _nSource;
                }
                set
                {
                    _nSource = value;
                }
            }

            public IEnumerable<int> Destinations
            {
                get
                {
                    return _llDestinations;
                }
            }

            /// <summary>
            /// A subnetwork that refers to the same branch twice makes this throw
            /// ArgumentException, which the explorer does not catch.
            /// </summary>
            public void AddDestination(int nNetwork)
            {
                if (_llDestinations.Contains(nNetwork))
                {
                    throw new ArgumentException("Network is already in the destinations list");
                }
                _llDestinations.Add(nNetwork);
            }

            /// <summary>
            /// Same as AddDestination but allows repeated indexes.
            /// </summary>
            public void AddDestinationNoCheck(int nNetwork)
            {
                _llDestinations.Add(nNetwork);
            }
        }
        #endregion


        /// <summary>
        /// Export path. One attributes vendor element is written first, followed, for each network
        /// in order, by its comment, label, title and subnetwork objects. Because
        /// _nNextLocalIdCandidate starts at NETWORK_START, the vendor element gets 10000000000, and
        /// network 1's first object then moves on to 10000000001.
        /// </summary>
        internal FBD(INWLImplementationObject implObj, IPLCopenXMLExportReporter reporter)
        {
            if (implObj == null)
                throw new ArgumentNullException("implObj");

            _implObj = implObj;

            ExportVisitor ev = new ExportVisitor(this, reporter);

            int nNetworkNumber = 1;

            if (implObj.NetworkList != null)
            {
                LDictionary<string, XmlDocument> ad = new LDictionary<string, XmlDocument>();
                FBDImplementationAttributes fia = new FBDImplementationAttributes();
                // Declares that input flags are stored per box input; on import, ReadAttributes
                // reads this entry into SupportsBoxInputFlags.
                fia.AddFBDAttribute("BoxInputFlagsSupported", "true");
                ad[_3S_PLCOPENXML_FBD_IMPLEMENTATION_ATTRIBUTES] = fia.Document;

                AddData addDataExtra = GetAddData(_3S_PLCOPENXML_FBD_IMPLEMENTATION_ATTRIBUTES, ad, "vendorElement", implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
                VendorElement ve = new VendorElement(null, addDataExtra, "FBD Implementation Attributes", GetNextLocalId(), 0M, 0M, null, 0, null, null, null);
                AddObject(ve);

                foreach (INetwork network in implObj.NetworkList)
                {
                    // Each network restarts the ID candidate at its own block, for example
                    // 20000000000 for network 2. Commented-out networks still use up a number, so
                    // on import the gaps can be padded with empty networks.
                    _nNextLocalIdCandidate = Position.GetCombinedId(nNetworkNumber++, 0); ;
                    if (!network.OutCommented)
                    {
                        if (!string.IsNullOrEmpty(network.Comment))
                        {
                            AddData addData = GetAddData(network.Comment, null, "comment", implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
                            Comment comment = new Comment(null, addData, null, GetNextLocalId(), 0M, 0M, null, network.Comment);
                            AddObject(comment);
                        }

                        if (!string.IsNullOrEmpty(network.Label))
                        {
                            AddData addData = GetAddData(network.Label, null, "label", implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
                            Label label = new Label(null, addData, null, GetNextLocalId(), 0M, 0M, null, 0, network.Label);
                            AddObject(label);
                        }

                        // The title is stored as a vendor element whose element-type entry is
                        // "networktitle", the marker IsNetworkTitle checks on import.
                        if (!string.IsNullOrEmpty(network.Title))
                        {
                            LDictionary<string, XmlDocument> addData = new LDictionary<string, XmlDocument>();
                            XmlDocument elementType = new XmlDocument();
                            elementType.AppendChild(elementType.CreateElement("ElementType"));
                            elementType.DocumentElement.InnerXml = "networktitle";
                            addData["http://www.3s-software.com/plcopenxml/fbdelementtype"] = elementType;

                            AddData data = GetAddData(network.Title, addData, "vendorElement", implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
                            VendorElement netTitle = new VendorElement(null, data, network.Title, GetNextLocalId(), 0M, 0M, null, 0, null, null, null);
                            AddObject(netTitle);
                        }

                        // Subnetworks are visited in order with the one shared visitor, so branch
                        // references see the demuxes registered by earlier subnetworks.
                        for (int n = 0; n < network.NetworkItemCount; n++)
                        {
                            network.GetTree(n).Visit(ev);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the reverse connection map from each source local ID to the IDs of all objects
        /// reading from it. For example, if block 5 feeds OutVariable 7 and block 9, then _map[5] =
        /// [7, 9]. Each call appends to the existing lists.
        /// </summary>
        internal void CreateConnectionsMap()
        {
            foreach (GraphicalObjectBase gob in _objects)
            {
                IEnumerable<Connection> connections = gob.GetInputConnections();
                if (connections != null)
                {
                    foreach (Connection c in connections)
                    {
                        ulong nRefLocalId = c.RefLocalId;
                        string stParameter = c.FormalParameter;

                        LList<ulong> sinks = null;

                        if (!_map.TryGetValue(nRefLocalId, out sinks))
                        {
                            sinks = new LList<ulong>();
                        }

                        sinks.Add(gob.LocalId);

                        _map[nRefLocalId] = sinks;
                    }
                }
            }
        }

        /// <summary>
        /// Import path. It turns the parsed objects into networks on implObj, then reorders and
        /// cleans every network of implObj.
        /// </summary>
        internal void Build(INWLImplementationObject implObj, IPLCopenXMLImportReporter reporter)
        {
            if (implObj == null)
                throw new ArgumentNullException("implObj");

            if (reporter == null)
                throw new ArgumentNullException("reporter");

            implObj.DefaultViewMode = "Fbd";

            LList<ulong> pending = new LList<ulong>();
            pending.AddRange(_table.Keys);

            LDictionary<ulong, IBoxTree> results = new LDictionary<ulong, IBoxTree>();
            LDictionary<ulong, INetwork> networks = new LDictionary<ulong, INetwork>();

            LList<string> comments = new LList<string>();
            LList<string> labels = new LList<string>();
            LList<string> titles = new LList<string>();
            LList<ulong> intermediates = new LList<ulong>();

            bool bOk = true;

            // The network-grouping path is used only if every ID encodes a network number of at
            // least 1. A single ID such as 5 below NETWORK_START selects the ungrouped path for
            // all objects.
            foreach (ulong ul in pending)
            {
                if (ul < Position.NETWORK_START)
                {
                    bOk = false;
                    break;
                }
            }

            // Must run before the grouping. It may remove the attributes element from pending, so
            // that element never becomes a terminal.
            ReadAttributes(pending, reporter);

            CreateConnectionsMap();

            if (bOk && pending.Count > 0)
            {
                // Sorting makes each network's IDs contiguous. For example, [10000000004,
                // 30000000000, 10000000001] forms group 1 with two IDs, then group 3, so
                // AppendNetwork is called with nStart 1 and then 3.
                pending.Sort();

                LList<ulong> network = new LList<ulong>();

                int nStart = Position.GetNetworkNumber(pending[0]);

                network.Add(pending[0]);

                for (int n = 1; n < pending.Count; n++)
                {
                    int nCurrent = Position.GetNetworkNumber(pending[n]);
                    if (nCurrent > nStart)
                    {
                        AppendNetwork(implObj, reporter, nStart, network, results, networks, comments, labels, titles, intermediates);

                        nStart = nCurrent;
                        network.Clear();
                    }

                    network.Add(pending[n]);
                }

                AppendNetwork(implObj, reporter, nStart, network, results, networks, comments, labels, titles, intermediates);
            }
            else
            {
                // Without network numbers, terminals are taken in pending order. Texts are queued
                // for the next network built, and networks are appended directly with no padding.
                // The loop stops as soon as no terminal remains.
                while (pending.Count > 0)
                {
                    GraphicalObjectBase gob = GetNextTerminal(pending);

                    if (gob == null)
                    {
                        break;
                    }

                    if (gob is Comment)
                    {
                        comments.Add(((Comment)gob).Content);
                    }
                    else if (gob is Label)
                    {
                        labels.Add(((Label)gob).Name);
                    }
                    else if (gob is VendorElement && IsNetworkTitle((VendorElement)gob))
                    {
                        titles.Add(((VendorElement)gob).AlternativeText);
                    }
                    else
                    {
                        INetwork network = CreateNetwork(gob, pending, results, networks, comments, labels, titles, intermediates, reporter);
                        if (network != null)
                        {
                            implObj.AppendNetwork(network);
                        }
                    }
                }
            }

            // STS1006768: Re-group Subnetworks.
            if (implObj.NetworkList != null)
            {
                // Each network is replaced at the same index by its sorted copy, after the
                // parameter-name clean-up has run on that copy.
                for (int nNet = 0; nNet < implObj.NetworkList.Length; nNet++)
                {
                    INetwork network = implObj.NetworkList[nNet];

                    SubnetworkSorter ss = new SubnetworkSorter(network);

                    INetwork newnw = ss.GetSortedNetwork();

                    // remove unnecessary parameter names, visitor:
                    RemoveUnnecessaryParameterNamesVisitor rupnv = new RemoveUnnecessaryParameterNamesVisitor();
                    for (int n = 0; n < newnw.NetworkItemCount; n++)
                    {
                        IBoxTree ibt = newnw.GetTree(n);
                        if (ibt != null)
                        {
                            ibt.Visit(rupnv);
                        }
                    }

                    // modify all items:
                    implObj.RemoveNetwork(nNet);
                    implObj.InsertNetwork(nNet, newnw);
                }
            }
        }

        /// <summary>
        /// Only the first pending ID is examined. If it is the attributes vendor element, it is
        /// removed from pending and its "attribute" children are read. Only BoxInputFlagsSupported
        /// is used, and other names are ignored.
        /// </summary>
        private void ReadAttributes(LList<ulong> pending, IPLCopenXMLImportReporter reporter)
        {
            if (pending != null && pending.Count > 0)
            {
                GraphicalObjectBase gob = _table[pending[0]];
                if (gob is VendorElement && IsFBDAttributes((VendorElement)gob))
                {
                    VendorElement ve = (VendorElement)gob;
                    pending.RemoveAt(0);
                    XmlDocument xFbdAttributes = ve.AddData[_3S_PLCOPENXML_FBD_IMPLEMENTATION_ATTRIBUTES];
                    if (xFbdAttributes["fbdattributes"] != null)
                    {
                        foreach (XmlNode node in xFbdAttributes["fbdattributes"].ChildNodes)
                        {
                            if (node.NodeType == XmlNodeType.Element && node.Name == "attribute")
                            {
                                XmlElement xeAttribute = (XmlElement)node;
                                if (xeAttribute.HasAttribute("name") && xeAttribute.HasAttribute("value"))
                                {
                                    string stAttributeName = xeAttribute.GetAttribute("name");
                                    string stAttributeValue = xeAttribute.GetAttribute("value");
                                    if (stAttributeName == "BoxInputFlagsSupported")
                                    {
                                        try
                                        {
                                            // XmlConvert.ToBoolean accepts "true", "false", "1"
                                            // and "0"; anything else throws, is reported, and
                                            // leaves the previous value in place.
                                            _bSupportBoxFlags = XmlConvert.ToBoolean(stAttributeValue);
                                        }
                                        catch
                                        {
                                            reporter.ReportError(Properties.Resources.ImportError_BoxInputFlagsSupported_Malformed);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls CreateNetwork() and appends that one to the implobj if there is
        /// something more to do. Skipped calls will be created later if they are needed.
        /// </summary>
        private void AppendNetwork(INWLImplementationObject implObj, IPLCopenXMLImportReporter reporter, int nStart, LList<ulong> pending, LDictionary<ulong, IBoxTree> results, LDictionary<ulong, INetwork> networks, LList<string> queuedComments, LList<string> queuedLabels, LList<string> queuedTitles, LList<ulong> queuedIntermediates)
        {
            // Memorize used queued intermediates, since they could be used as
            // a first terminal for a new network as well as from other calls to CreateOrUpdateNetwork().
            // We wouldn't want to use them twice.
            GraphicalObjectBase gob = null;
            // Texts of the whole group are queued before any network is built, so they attach to
            // the first network this group produces.
            foreach (ulong ul in pending)
            {
                gob = _table[ul];
                if (gob is Comment)
                {
                    queuedComments.Add(((Comment)gob).Content);
                }
                else if (gob is Label)
                {
                    queuedLabels.Add(((Label)gob).Name);
                }
                else if (gob is VendorElement && IsNetworkTitle((VendorElement)gob))
                {
                    queuedTitles.Add(((VendorElement)gob).AlternativeText);
                }
            }

            bool bNetworkCreated = false;
            // The loop ends only through the break below, once no terminal and no postponed object
            // is left.
            while (true)
            {
                gob = GetNextTerminal(pending);

                if (gob is Label || gob is Comment)
                {
                    // There are comments and labels after one another as terminals -> the comment
                    // must be before the label. Therfore the label is not a real terminal and has
                    // to be skipped.
                    continue;
                }
                else if (gob is VendorElement)
                {
                    VendorElement ve = (VendorElement)gob;

                    if (IsNetworkTitle(ve))
                    {
                        continue;
                    }
                }

                // Detect if a network is one with a variable or return or jump.
                // Mantis 3525: if the source of this terminal also feeds a block,
                // postpone the terminal and retry with the next candidate.
                if (gob is OutVariable || gob is Return || gob is Jump)
                {
                    // Only the first input connection is checked against _map. For example,
                    // OutVariable 7 fed by block 5, with _map[5] = [7, 9] and 9 a Block, is
                    // postponed so that it is built after that block chain.
                    bool bUseMe = true;
                    IEnumerable<Connection> inputConnections = gob.GetInputConnections();
                    Connection c = (inputConnections != null) ? System.Linq.Enumerable.FirstOrDefault(inputConnections) : null;
                    if (null != c)
                    {
                        ulong ulInputBlockId = c.RefLocalId;
                        LList<ulong> sinks = null;
                        if (_map.TryGetValue(ulInputBlockId, out sinks))
                        {
                            foreach (ulong idco in sinks)
                            {
                                if (idco != gob.LocalId)
                                {
                                    GraphicalObjectBase GobCandidate = _table[idco];
                                    if(GobCandidate is Block)
                                    {
                                        bUseMe = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (!bUseMe)
                    {
                        // ignore for now, postpone.
                        queuedIntermediates.Add(gob.LocalId);
                        continue;
                    }

                }

                if (gob == null)
                {
                    int nQueuedIntermeiates = queuedIntermediates.Count;
                    // Is there something left belonging together, that is not connected to something else?
                    // Solve one nevertheless, so that the rest of the schema could be created.
                    // (STS1005628)
                    if (nQueuedIntermeiates > 0)
                    {
                        // Postponed terminals are resumed last-in first-out, one per pass, and
                        // then the terminal search restarts.
                        ulong ul = queuedIntermediates[nQueuedIntermeiates - 1];
                        queuedIntermediates.Remove(ul);
                        gob = this[ul];
                        CreateOrUpdateNetwork(implObj, nStart, gob, pending, results, networks, queuedComments, queuedLabels, queuedTitles, queuedIntermediates, reporter);
                        continue;
                    }

                    // If a network was created (so basically: the loopig took place!), then do not append another network
                    if (bNetworkCreated)
                    {
                        CreateNetwork(gob, pending, results, networks, queuedComments, queuedLabels, queuedTitles, queuedIntermediates, reporter);
                    }
                    else
                    {
                        CreateOrUpdateNetwork(implObj, nStart, gob, pending, results, networks, queuedComments, queuedLabels, queuedTitles, queuedIntermediates, reporter);
                    }
                    break;
                }
                else if (CreateOrUpdateNetwork(implObj, nStart, gob, pending, results, networks, queuedComments, queuedLabels, queuedTitles, queuedIntermediates, reporter))
                {
                    // Network was created -> it should not be created once again.
                    bNetworkCreated = true;
                }
            }
        }

        /// <summary>
        /// Builds a network from the terminal and, if that succeeds, pads implObj with empty
        /// networks so that it lands at 1-based position nStart. For example, with one network
        /// present and nStart 3, one empty network is added, and the new one becomes the third.
        /// Returns whether a network was appended.
        /// </summary>
        private bool CreateOrUpdateNetwork(INWLImplementationObject implObj, int nStart, GraphicalObjectBase gob, IList<ulong> pending, IDictionary<ulong, IBoxTree> results, IDictionary<ulong, INetwork> networks, LList<string> queuedComments, IList<string> queuedLabels, LList<string> queuedTitles, LList<ulong> queuedIntermediates, IPLCopenXMLImportReporter reporter)
        {
            // .. Create network
            INetwork network = CreateNetwork(gob, pending, results, networks, queuedComments, queuedLabels, queuedTitles, queuedIntermediates, reporter);

            // Create network and fill spaces, until the mandatory network has been attached
            if (network != null)
            {
                // .. but look out for empty entries
                while (implObj.NetworkList.Length + 1 < nStart)
                {
                    INetwork emptyNetwork = (INetwork)ComponentManager.Singleton.CreateInstance(GUID_NETWORK);
                    implObj.AppendNetwork(emptyNetwork);
                }

                // OK, the network is atually created and the positions could be filled in.
                implObj.AppendNetwork(network);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same merging as the visitor's GetAddData, but for texts (comments, labels, titles,
        /// attribute key) and with the project handle and GUID passed in explicitly.
        /// </summary>
        private AddData GetAddData(string stItem, LDictionary<string, XmlDocument> addData, string stElement, int nProjectHandle, Guid objGuid, IPLCopenXMLExportReporter reporter)
        {
            AddData ad;
            if (addData == null)
            {
                ad = new AddData(new LDictionary<string, XmlDocument>());
            }
            else
            {
                ad = new AddData(addData);
            }

            foreach (IPLCopenXMLAddDataProvider provider in PLCopenXMLExportService.AddDataProviders)
            {
                IData[] addDatas = provider.GetAddDataObjectFBDBody(stElement, nProjectHandle, objGuid, stItem, reporter);
                if (addDatas != null)
                {
                    foreach (IData d in addDatas)
                    {
                        if (d.Content != null)
                        {
                            ad.AddNewData(d.Name, d.HandleUnknown, d.Content);
                        }
                    }
                }
            }

            return ad;
        }

        /// <summary>
        /// True only for a vendor element whose element-type entry has the text "networktitle", the
        /// marker the export constructor writes.
        /// </summary>
        private static bool IsNetworkTitle(VendorElement gob)
        {
            if (gob == null)
            {
                return false;
            }

            if (gob.AddData == null)
            {
                return false;
            }

            XmlDocument xElementType = gob.AddData["http://www.3s-software.com/plcopenxml/fbdelementtype"];

            string stValue = (xElementType != null) ? xElementType.DocumentElement.InnerText : null;

            return (stValue == "networktitle");
        }

        /// <summary>
        /// Recognised by the root element name "fbdattributes" of the document under the attributes
        /// key; ReadAttributes then walks that same element's children.
        /// </summary>
        private static bool IsFBDAttributes(VendorElement gob)
        {
            if (gob == null)
            {
                return false;
            }

            if (gob.AddData == null)
            {
                return false;
            }

            XmlDocument xElementType = gob.AddData[_3S_PLCOPENXML_FBD_IMPLEMENTATION_ATTRIBUTES];

            string stValue = (xElementType != null) ? xElementType.DocumentElement.Name : null;

            return (stValue == "fbdattributes");
        }

        /// <summary>
        /// A set En property on IBoxTreeBox5 takes precedence. Otherwise EN counts only when the
        /// first input name is exactly "EN": ["EN", "IN"] gives true, while ["en"] or an empty list
        /// gives false.
        /// </summary>
        internal static bool GetEnByPropertyOrParam(IBoxTreeBox ibtb)
        {
            if (ibtb is IBoxTreeBox5)
            {
                if ((ibtb as IBoxTreeBox5).En != null)
                {
                    return (ibtb as IBoxTreeBox5).En.Value;
                }
            }

            string[] inputs = ibtb.InputParams.Names;
            return inputs.Length >= 1 && inputs[0] == "EN";
        }

        /// <summary>
        /// Same rule for outputs: a set Eno property takes precedence; otherwise the first output
        /// name must be exactly "ENO".
        /// </summary>
        internal static bool GetEnoByPropertyOrParam(IBoxTreeBox ibtb)
        {
            if (ibtb is IBoxTreeBox5)
            {
                if ((ibtb as IBoxTreeBox5).Eno != null)
                {
                    return (ibtb as IBoxTreeBox5).Eno.Value;
                }
            }

            string[] outputs = ibtb.OutputParams.Names;
            return outputs.Length >= 1 && outputs[0] == "ENO";
        }

        #region Dump related methods and members
        /// <summary>
        /// Writes one FBD element with each object's own dump inside it, in _objects order.
        /// </summary>
        internal void Dump(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartElement("FBD");

            foreach (GraphicalObjectBase gob in _objects)
            {
                gob.Dump(writer);
            }

            writer.WriteEndElement();
        }
        #endregion

        #region Private/Internal methods

        /// <summary>
        /// Removes and returns the first pending object that reports itself as terminal, or null
        /// when there is none. A lone remaining InVariable is returned even when not terminal, so
        /// callers looping on pending cannot keep meeting it.
        /// </summary>
        private GraphicalObjectBase GetNextTerminal(IList<ulong> pending)
        {
            System.Diagnostics.Debug.Assert(pending != null);

            for (int n = 0; n < pending.Count; n++)
            {
                GraphicalObjectBase gob = _table[pending[n]];

                if (gob.IsTerminal(this))
                {
                    pending.RemoveAt(n);
                    return gob;
                }
                else if (pending.Count == 1 && gob is InVariable)
                {
                    // STS1006650: avoid repeated entering of this method with an invalid value in the queue but exactly one element
                    pending.RemoveAt(n);
                    return gob;
                }
            }

            return null;
        }

        /// <summary>
        /// Titles and comments are joined with Environment.NewLine. Only the first label is kept,
        /// and each further one is reported as ignored. Every list is cleared, so no text carries
        /// over to the next network.
        /// </summary>
        private void ApplyNetworkTexts(INetwork inw, IPLCopenXMLImportReporter reporter, LList<string> titles, LList<string> comments, IList<string> labels)
        {
            if (titles.Count > 0)
            {
                inw.Title = string.Join(Environment.NewLine, titles.ToArray());
                titles.Clear();
            }

            if (comments.Count > 0)
            {
                inw.Comment = string.Join(Environment.NewLine, comments.ToArray());
                comments.Clear();
            }

            if (labels.Count > 0)
            {
                inw.Label = labels[0];

                for (int n = 1; n < labels.Count; n++)
                {
                    reporter.ReportWarning(string.Format(Properties.Resources.ImportWarning_FBD_LabelIgnored, labels[n]));
                }

                labels.Clear();
            }
        }

        private INetwork CreateNetwork(GraphicalObjectBase gob, IList<ulong> pending, IDictionary<ulong, IBoxTree> results, IDictionary<ulong, INetwork> networks, LList<string> queuedComments, IList<string> queuedLabels, LList<string> queuedTitles, LList<ulong> queuedIntermediates, IPLCopenXMLImportReporter reporter)
        {
            System.Diagnostics.Debug.Assert(queuedComments != null);
            System.Diagnostics.Debug.Assert(queuedLabels != null);
            System.Diagnostics.Debug.Assert(queuedTitles != null);
            System.Diagnostics.Debug.Assert(reporter != null);

            INetwork network = (INetwork)ComponentManager.Singleton.CreateInstance(GUID_NETWORK);

            // STS1003492: there were networks, just with title and assignments, but no boxes
            if (pending.Count == 0 && gob == null)
            {
                ApplyNetworkTexts(network, reporter, queuedTitles, queuedComments, queuedLabels);
                return network;
            }

            FBDImplementationPartFactory factory = new FBDImplementationPartFactory(this, pending, results, networks, network, gob.LocalId, queuedIntermediates, reporter);
            FBDImplementationPart impl = gob.CreateImplementationPart<FBDImplementationPart>(factory);
            // Finish receives the existing network the part attached to, if any; otherwise it
            // receives the new network.
            factory.Finish((impl != null && impl.ConnectedToExistingNetwork != null) ? impl.ConnectedToExistingNetwork : network);
            // Only a tree that stands on its own becomes a new network. In every other case the
            // queued texts are reported and dropped, and null tells the caller to append nothing.
            if (impl != null && impl.BoxTree != null && impl.ConnectedToExistingNetwork == null)
            {
                network.AppendTree(impl.BoxTree);

                ApplyNetworkTexts(network, reporter, queuedTitles, queuedComments, queuedLabels);

                return network;
            }
            else
            {
                foreach (string stComment in queuedComments)
                {
                    reporter.ReportWarning(string.Format(Properties.Resources.ImportWarning_FBD_CommentIgnored, stComment));
                }

                foreach (string stLabel in queuedLabels)
                {
                    reporter.ReportWarning(string.Format(Properties.Resources.ImportWarning_FBD_LabelIgnored, stLabel));
                }

                foreach (string stTitle in queuedTitles)
                {
                    reporter.ReportWarning(string.Format(Properties.Resources.ImportWarning_FBD_TitleIgnored, stTitle));
                }

                // Discard the queued texts, so they do not end up on the next network.
                queuedComments.Clear();
                queuedLabels.Clear();
                queuedTitles.Clear();
            }

            return null;
        }

        #endregion

        #region IGraphicalLanguage Members

        /// <summary>
        /// Gets the GraphocalObjectBase referenced by the passed local ID.
        /// </summary>
        public GraphicalObjectBase this[ulong nLocalId]
        {
            // An unknown ID returns null instead of throwing.
            get
            {
                GraphicalObjectBase gob;
                _table.TryGetValue(nLocalId, out gob);
                return gob;
            }
        }

        /// <summary>
        /// Gets the enumeration of all contained GraphicalObjectBase instances.
        /// </summary>
        public IEnumerable<GraphicalObjectBase> GetAllObjects()
        {
            // Enumerates _table in dictionary order, which need not match the _objects order used
            // by Dump.
            return _table.Values;
        }

        #endregion

        #region Internal AddObject() and GetNextLocalId()

        /// <summary>
        /// Stores without a duplicate check, unlike the import constructor, so callers take the ID
        /// from GetNextLocalId first.
        /// </summary>
        private void AddObject(GraphicalObjectBase gob)
        {
            _objects.Add(gob);
            _table[gob.LocalId] = gob;
        }

        /// <summary>
        /// Returns the lowest free ID at or above the candidate without reserving it. The ID counts
        /// as taken only after AddObject stores an object under it. For example, if 20000000000 and
        /// 20000000001 are used, it returns 20000000002.
        /// </summary>
        private ulong GetNextLocalId()
        {
            while (_table.ContainsKey(_nNextLocalIdCandidate))
            {
                _nNextLocalIdCandidate++;
            }

            return _nNextLocalIdCandidate;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Source ID to sink IDs. It stays empty until CreateConnectionsMap has run.
        /// </summary>
        public LDictionary<ulong, LList<ulong>> Map
        {
            get
            {
                return _map;
            }
        }

        /// <summary>
        /// Gets a value indicating if operator inversions will be stored in a BoxInputFlags-element.
        /// When this value is false, the FBD has to transformed into a special sequence in order to
        /// provide the same effect as a BoxInputFLag.
        /// </summary>
        public bool SupportsBoxInputFlags
        {
            // Defaults to false and is set only by ReadAttributes during import.
            get
            {
                return _bSupportBoxFlags;
            }
        }


        #endregion

        #region Private data
        /// <summary>
        /// Set only by the export constructor; the visitor's GetAddData reads the owner's project
        /// handle and GUID from it.
        /// </summary>
        private INWLImplementationObject _implObj;
        private bool _bSupportBoxFlags;
        /// <summary>
        /// Objects in document or creation order; Dump and CreateConnectionsMap walk this list.
        /// </summary>
        private LList<GraphicalObjectBase> _objects = new LList<GraphicalObjectBase>();
        private LDictionary<ulong, GraphicalObjectBase> _table = new LDictionary<ulong, GraphicalObjectBase>();
        /// <summary>
        /// Starts at network 1, element 0.
        /// </summary>
        private ulong _nNextLocalIdCandidate = Position.NETWORK_START;
        private LDictionary<ulong, LList<ulong>> _map = new LDictionary<ulong, LList<ulong>>();
        /// <summary>
        /// Component GUID passed to the component manager whenever a new network instance is
        /// needed.
        /// </summary>
        private static readonly Guid GUID_NETWORK = new Guid("{D9A99D73-B633-47db-B876-A752ACB25871}");
        #endregion
    }

	#endregion
}
