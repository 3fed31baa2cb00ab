/*
 * Builds the CFC editor items of an implementation object from PLCopenXML graphical objects, one
 * overload per PLCopenXML element type, and links them through their pin connections. Each
 * supported overload takes the element's local id off the shared pending list and creates an item
 * through the component manager. It registers the item in the shared results map, sets its bounds,
 * pins and texts, and places it in the item list by execution order. It then resolves each input
 * connection. An unbuilt source is created on demand: the referenced graphical object is asked to
 * call back into this factory, so upstream items are built depth-first. Unsupported element kinds
 * either log a warning and return null, or throw for ladder elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.CFCObject;
using KindOfCall = PELTELOR.ElreVia.CFCObject.KindOfCall;

namespace PELTELOR.ElreVia.PLCopenXML
{
    #region CFCImplementationPartFactory

    /// <summary>
    /// Each PLCopenXML object calls the matching overload here through
    /// CreateImplementationPart(this). The caller supplies the pending list, results map and
    /// execution-order collections, and this class changes them in place. Those changes are how
    /// later calls, and the caller, see which local ids are done and where items sit in the
    /// execution order.
    /// </summary>
    internal class CFCImplementationPartFactory : IImplementationPartFactory<CFCImplementationPart>
    {
        #region Static Fields

        /// <summary>
        /// Component type identifiers handed to ComponentManager.Singleton.CreateInstance; each
        /// creates one kind of CFC element, pin, connection or text, and the result is cast to the
        /// matching interface.
        /// </summary>
        internal static readonly Guid GUID_CFCBOXELEMENT = new Guid("{F5BECF35-B1F3-4274-B411-81D4B63A1516}");
        internal static readonly Guid GUID_CFCCOMMENTELEMENT = new Guid("{3487D131-7FD4-48ac-9E99-9E275C3B8FF8}");
        internal static readonly Guid GUID_CFCCOMPOSERELEMENT = new Guid("{A4751422-6E5B-4ae2-A4E0-8FFF1ADC15A8}");
        internal static readonly Guid GUID_CFCINPUTELEMENT = new Guid("{D51129F5-DF27-4886-99D1-C564D2E2C1F6}");
        internal static readonly Guid GUID_CFCJUMPELEMENT = new Guid("{404FA8FC-32E0-49d9-B784-1152D85CE7B3}");
        internal static readonly Guid GUID_CFCLABELELEMENT = new Guid("{0ED44292-0B2C-49ee-B8BF-907DDCA2ABD0}");
        internal static readonly Guid GUID_CFCOUTPUTELEMENT = new Guid("{8D9E2B78-3EFE-4fe4-8160-F3A7381DDD8F}");
        internal static readonly Guid GUID_CFCRETURNELEMENT = new Guid("{B3224749-F9D1-4135-A0DB-010F406D1105}");
        internal static readonly Guid GUID_CFCSELECTORELEMENT = new Guid("{F7F87748-4E00-446f-A611-911D09BA7BCC}");
        internal static readonly Guid GUID_CFCSINKCONNECTIONMARKELEMENT = new Guid("{9E94943E-4951-4DA7-A4E2-1F1BB71A6228}");
        internal static readonly Guid GUID_CFCSOURCECONNECTIONMARKELEMENT = new Guid("{CFA51168-A508-4D4F-A62D-D65BD44A895B}");
        internal static readonly Guid GUID_CFCCONNECTION = new Guid("{5AE2E111-ECFF-4a21-B647-2D4DA63F8DB7}");
        internal static readonly Guid GUID_CFCINOUTPIN = new Guid("{1570565E-4CD5-490e-9211-F9985790D5DB}");
        internal static readonly Guid GUID_CFCINPUTPIN = new Guid("{C994F6E0-311A-4a1c-BC38-75FE34892406}");
        internal static readonly Guid GUID_CFCINPUTPINWITHSETRESET = new Guid("{5C3476A8-05C5-430e-861C-9CFA51D68CA8}");
        internal static readonly Guid GUID_CFCOUTPUTPIN = new Guid("{65582D84-CF18-4ca0-BE59-BF5A3D00B8F8}");
        internal static readonly Guid GUID_CFCPARAMETER = new Guid("{16471219-97CE-4580-8682-E60492A6D970}");
        internal static readonly Guid GUID_CFCRETURNTEXT = new Guid("{FFF1E223-4C07-403a-8F65-EE9035C0AD4D}");
        internal static readonly Guid GUID_CFCTEXT = new Guid("{72F2B13F-5349-4a8a-BBE6-2BCCF3F42179}");

        #endregion

        #region Fields

        /// <summary>
        /// Graphical objects indexed by PLCopenXML local id; used only when a connection refers to
        /// a local id that has no item in _results yet.
        /// </summary>
        private CFC _cfc;
        /// <summary>
        /// Receives every created item in its Items list; Find by item Id is also used to locate
        /// neighbours when inserting by execution order.
        /// </summary>
        private ICFCImplementationObject _implObj;

        /// <summary>
        /// Local ids not yet processed, owned by the caller; every overload except the ladder ones
        /// removes its id first, even when it then returns null.
        /// </summary>
        private IList<ulong> _pending;
        /// <summary>
        /// Local id to created item, shared with the caller; it serves as a memo so each local id
        /// is built once, even when several connections refer to it.
        /// </summary>
        private IDictionary<ulong, ICFCItem> _results;
        private IPLCopenXMLImportReporter _reporter;

        /// <summary>
        /// Local ids of items created by this factory instance, appended in creation order.
        /// </summary>
        private LList<ulong> _created = new LList<ulong>();

        private ulong _nTerminalLocalId;
        /// <summary>
        /// Item Id to execution order, for items already placed by order; InsertItem reads it to
        /// find the neighbour item and adds each new entry.
        /// </summary>
        private IDictionary<long, ulong> _idToExecutionOrder;
        /// <summary>
        /// Execution orders of placed items in ascending order, kept parallel to
        /// _idToExecutionOrder so InsertItem can find the first larger order.
        /// </summary>
        private IList<ulong> _sortedExecutionOrder;

        #endregion

        /// <summary>
        /// Every reference argument must be non-null or ArgumentNullException is thrown; the
        /// collections are kept by reference, not copied, so all changes made by the factory show
        /// in the caller's instances.
        /// </summary>
        internal CFCImplementationPartFactory(CFC cfc, ICFCImplementationObject implObj,
            IList<ulong> pending, IDictionary<ulong, ICFCItem> results,
            IDictionary<long, ulong> idToExecutionOrder, IList<ulong> sortedExecutionOrder, ulong nTerminalLocalId,
            IPLCopenXMLImportReporter reporter)
        {
            if (cfc == null)
            {
                throw new ArgumentNullException("cfc");
            }
            if (implObj == null)
            {
                throw new ArgumentNullException("implObj");
            }
            if (pending == null)
            {
                throw new ArgumentNullException("pending");
            }
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            if (idToExecutionOrder == null)
            {
                throw new ArgumentNullException("executionOrderToIds");
            }
            if (sortedExecutionOrder == null)
            {
                throw new ArgumentNullException("sortedExecutionOrder");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            _cfc = cfc;
            _implObj = implObj;
            _pending = pending;
            _results = results;
            _idToExecutionOrder = idToExecutionOrder;
            _sortedExecutionOrder = sortedExecutionOrder;
            _nTerminalLocalId = nTerminalLocalId;
            _reporter = reporter;
        }

        /// <summary>
        /// Registers the item under its local id before any pins or connections are resolved, so a
        /// connection chain that leads back to this local id finds it in _results instead of
        /// building it again. An existing entry for the same local id is overwritten.
        /// </summary>
        private ICFCItem CreateItemAndRegister(ulong nLocalId, Guid typeGuid)
        {
            ICFCItem item = (ICFCItem)ComponentManager.Singleton.CreateInstance(typeGuid);
            _results[nLocalId] = item;
            _created.Add(nLocalId);
            return item;
        }

        /// <summary>
        /// Passes the element's additional data to every registered add-data reader; it returns at
        /// once when the data is null or holds no entries, so readers never see an empty array.
        /// </summary>
        private void ReadAddData(AddData addData, ICFCItem item, IPLCopenXMLImportReporter reporter)
        {
            if (addData == null)
            {
                return;
            }

            IData[] datas = addData.GetAll();
            if (datas == null || datas.Length == 0)
            {
                return;
            }

            // All readers get the same array and item, in the order they are listed; each reader
            // decides which entries it handles.
            foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
            {
                reader.ReadAddDataObjectCFCBody(datas, item, reporter);
            }
        }

        #region Factory Methods

        #region IImplementationPartFactory<CFCImplementationPart> Members

        /// <summary>
        /// A comment becomes a comment element with no pins and one modifiable text holding the
        /// comment content, sized and placed from the XML position, width and height.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Comment comment)
        {
            _pending.Remove(comment.LocalId);

            ICFCElement comp = (ICFCElement)CreateItemAndRegister(comment.LocalId, GUID_CFCCOMMENTELEMENT);
            comp.Bounds = new Rectangle((int)comment.Position.X, (int)comment.Position.Y, (int)comment.Width, (int)comment.Height);
            comp.Inputs.Clear();
            comp.Outputs.Clear();
            comp.Texts.Clear();
            comp.Texts.Add((ICFCItem)CreateCFCText( /* modifiable: */ true, comment.Content));

            // Comments have no execution order, so they always go to the front of the item list
            // rather than through InsertItem.
            _implObj.Items.Insert(0, (ICFCItem)comp);

            ReadAddData(comment.AddData, comp, _reporter);

            return new CFCImplementationPart(comp);
        }

        /// <summary>
        /// Error elements create nothing; they are only warned about and taken off the pending
        /// list.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Error error)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_ErrorIgnored);
            _pending.Remove(error.LocalId);
            return null;
        }

        /// <summary>
        /// Returns the first element of the sequence, or default(T), which is null for reference
        /// types, when the sequence is null or empty.
        /// </summary>
        private static T GetFirst<T>(IEnumerable<T> enumerable)
        {
            if (enumerable != null)
            {
                foreach (T item in enumerable)
                {
                    return item;
                }
            }
            return default(T);
        }

        /// <summary>
        /// A connector becomes a connection item whose source pin is looked up on the element its
        /// first input connection refers to. The destination pin is set later, when some element's
        /// input resolves to this connection through GetOrCreateItemForConnection.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Connector connector)
        {
            _pending.Remove(connector.LocalId);

            String opName;
            IEnumerable<Connection> connections = connector.GetInputConnections();
            // Only the first input connection is used; any further ones are not looked at.
            Connection con = GetFirst(connections);
            if (con == null)
            {
                // The local id is already off the pending list, yet no item is registered for it
                // here.
                _reporter.ReportWarning(
                    String.Format(Properties.Resources.ImportWarning_CFC_ConnectionIgnored, connector.LocalId));
                return null;
            }

            ICFCConnection comp = (ICFCConnection)CreateItemAndRegister(connector.LocalId, GUID_CFCCONNECTION);
            comp.Bounds = new Rectangle((int)connector.Position.X, (int)connector.Position.Y, (int)connector.Width, (int)connector.Height);

            // A null input pin is passed because this connection is the consumer here; the call
            // may build the source element first and returns it, together with the connection's
            // formal parameter naming the source pin.
            CFCImplementationPart implPart = GetOrCreateItemForConnection(null, con, out opName);

            if (implPart != null)
            {
                ICFCElement compInOut = (ICFCElement)implPart.CFCItem;
                // Without a formal parameter, the element's main output is used as the source.
                if (String.IsNullOrEmpty(opName))
                {
                    // With EN/ENO the first output is ENO, so the next one is taken: a box with
                    // outputs ENO and Q uses Q (index 1); a box without EN/ENO uses output 0. An
                    // element with no output at that index leaves SourcePin unset.
                    int outIndex = (compInOut.EnEno) ? 1 : 0;
                    if(outIndex < compInOut.Outputs.Count)
                    {
                        comp.SourcePin = (ICFCPin)compInOut.Outputs[outIndex];
                    }
                }
                else
                {
                    // Texts hold input labels first, then output labels, so text i names Inputs[i]
                    // when i < Inputs.Count and Outputs[i - Inputs.Count] otherwise. Example: with
                    // 2 inputs and 1 output, a match on Texts[2] selects Outputs[0]. The loop does
                    // not stop at a match, so the last matching text wins. The type and instance
                    // texts that boxes append after the pin labels lie past the loop bound and are
                    // never compared.
                    for (int i = 0; i < compInOut.Inputs.Count + compInOut.Outputs.Count; i++)
                    {
                        if (i < compInOut.Texts.Count && ((ICFCText)compInOut.Texts[i]).Text == opName)
                        {
                            if (i < compInOut.Inputs.Count)
                            {
                                comp.SourcePin = (ICFCPin)compInOut.Inputs[i];
                            }
                            else
                            {
                                comp.SourcePin = (ICFCPin)compInOut.Outputs[i - compInOut.Inputs.Count];
                            }
                        }
                    }
                }
            }

            // Connection items have no execution order and always go to the front of the item
            // list.
            _implObj.Items.Insert(0, (ICFCItem)comp);

            ReadAddData(connector.AddData, comp, _reporter);

            return new CFCImplementationPart(comp);
        }

        public CFCImplementationPart CreateImplementationPart(Continuation continuation)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_ContinuationIgnored);
            _pending.Remove(continuation.LocalId);
            return null;
        }

        public CFCImplementationPart CreateImplementationPart(ActionBlock actionBlock)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_ActionBlockIgnored);
            _pending.Remove(actionBlock.LocalId);
            return null;
        }

        /// <summary>
        /// A vendor element becomes a composer, selector or one of the two connection-mark
        /// elements, chosen by a type name stored in its additional data. Pins and labels are then
        /// built as for a box.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(VendorElement vendorElement)
        {
            _pending.Remove(vendorElement.LocalId);

            ICFCElement comp = null;
            if (vendorElement.AddData != null)
            {
                // The type name is the inner text of the document element of one keyed
                // additional-data entry; a missing entry gives a null text, which falls into the
                // unknown-element branch.
                XmlDocument document = vendorElement.AddData["http://www.3s-software.com/plcopenxml/cfcelementtype"];
                string text = (document != null) ? document.DocumentElement.InnerText : null;
                if (text == "composer")
                {
                    comp = (ICFCElement)CreateItemAndRegister(vendorElement.LocalId, GUID_CFCCOMPOSERELEMENT);
                }
                else if (text == "selector")
                {
                    comp = (ICFCElement)CreateItemAndRegister(vendorElement.LocalId, GUID_CFCSELECTORELEMENT);
                }
                else if (text == "sinkConnectionMark")
                {
                    comp = (ICFCElement)CreateItemAndRegister(vendorElement.LocalId, GUID_CFCSINKCONNECTIONMARKELEMENT);
                }
                else if (text == "sourceConnectionMark")
                {
                    comp = (ICFCElement)CreateItemAndRegister(vendorElement.LocalId, GUID_CFCSOURCECONNECTIONMARKELEMENT);
                }
                else
                {
                    // An unrecognised type name yields a warning and no item; the local id has
                    // already been removed from the pending list.
                    _reporter.ReportWarning(
                        String.Format(Properties.Resources.ImportWarning_CFC_UnknownVendorElement, vendorElement.LocalId));
                    return null;
                }

                comp.Bounds = new Rectangle((int)vendorElement.Position.X, (int)vendorElement.Position.Y, (int)vendorElement.Width, (int)vendorElement.Height);

                // Inputs and in/out variables share one list, because both become entries of
                // comp.Inputs; the list is kept in ascending order of the connection point's
                // relative Y position.
                LList<AbstractBoxVariable> allVariables = new LList<AbstractBoxVariable>();

                if (vendorElement.InputVariables != null)
                {
                    foreach (BoxInputVariable inputVariable in vendorElement.InputVariables)
                    {
                        // Insertion sort. Each new variable goes in front of the first entry whose
                        // Y is not smaller than its own. Example: Y values 30, 10, 20 give [30],
                        // then [10, 30], then [10, 20, 30]. With equal Y, the later variable lands
                        // before the earlier one. When either position is missing, that entry is
                        // skipped and the scan continues.
                        int pos = -1;
                        foreach (AbstractBoxVariable variable in allVariables)
                        {
                            if (variable is BoxInputVariable)
                            {
                                BoxInputVariable v = variable as BoxInputVariable;
                                if (v.ConnectionPointIn.RelPosition == null || inputVariable.ConnectionPointIn.RelPosition == null)
                                {
                                    continue;
                                }
                                if (v.ConnectionPointIn.RelPosition.Y < inputVariable.ConnectionPointIn.RelPosition.Y)
                                {
                                    continue;
                                }
                                pos = allVariables.IndexOf(variable);
                                break;
                            }
                            else
                            {
                                BoxInOutVariable v = variable as BoxInOutVariable;
                                if (v.ConnectionPointIn.RelPosition == null || inputVariable.ConnectionPointIn.RelPosition == null)
                                {
                                    continue;
                                }
                                if (v.ConnectionPointIn.RelPosition.Y < inputVariable.ConnectionPointIn.RelPosition.Y)
                                {
                                    continue;
                                }
                                pos = allVariables.IndexOf(variable);
                                break;
                            }
                        }
                        if (pos >= 0)
                        {
                            allVariables.Insert(pos, inputVariable);
                        }
                        else
                        {
                            allVariables.Add(inputVariable);
                        }
                    }
                }

                if (vendorElement.InOutVariables != null)
                {
                    foreach (BoxInOutVariable inOutVariable in vendorElement.InOutVariables)
                    {
                        int pos = -1;
                        foreach (AbstractBoxVariable variable in allVariables)
                        {
                            if (variable is BoxInputVariable)
                            {
                                BoxInputVariable v = variable as BoxInputVariable;
                                if (v.ConnectionPointIn.RelPosition == null || inOutVariable.ConnectionPointIn.RelPosition == null)
                                {
                                    continue;
                                }
                                if (v.ConnectionPointIn.RelPosition.Y < inOutVariable.ConnectionPointIn.RelPosition.Y)
                                {
                                    continue;
                                }
                                pos = allVariables.IndexOf(variable);
                                break;
                            }
                            else
                            {
                                BoxInOutVariable v = variable as BoxInOutVariable;
                                if (v.ConnectionPointIn.RelPosition == null || inOutVariable.ConnectionPointIn.RelPosition == null)
                                {
                                    continue;
                                }
                                if (v.ConnectionPointIn.RelPosition.Y < inOutVariable.ConnectionPointIn.RelPosition.Y)
                                {
                                    continue;
                                }
                                pos = allVariables.IndexOf(variable);
                                break;
                            }
                        }
                        if (pos >= 0)
                        {
                            allVariables.Insert(pos, inOutVariable);
                        }
                        else
                        {
                            allVariables.Add(inOutVariable);
                        }
                    }
                }

                // Outputs are sorted on their own by the same rule, since they fill comp.Outputs
                // after all inputs.
                LList<BoxOutputVariable> allOutputVariables = new LList<BoxOutputVariable>();
                if (vendorElement.OutputVariables != null)
                {
                    foreach (BoxOutputVariable outputVariable in vendorElement.OutputVariables)
                    {
                        int pos = -1;
                        foreach (BoxOutputVariable variable in allOutputVariables)
                        {
                            if (variable.ConnectionPointOut.RelPosition == null || outputVariable.ConnectionPointOut.RelPosition == null)
                            {
                                continue;
                            }
                            if (variable.ConnectionPointOut.RelPosition.Y < outputVariable.ConnectionPointOut.RelPosition.Y)
                            {
                                continue;
                            }
                            pos = allOutputVariables.IndexOf(variable);
                            break;
                        }
                        if (pos >= 0)
                        {
                            allOutputVariables.Insert(pos, outputVariable);
                        }
                        else
                        {
                            allOutputVariables.Add(outputVariable);
                        }
                    }
                }

                // Maps an index in comp.Inputs to the XML connection point of that pin, so
                // connections can be resolved after the item has been placed.
                LDictionary<int, ConnectionPointIn> connectionPointIns = new LDictionary<int, ConnectionPointIn>();
                // The new component may come with default texts or pins; clearing them keeps Texts
                // index-aligned with Inputs followed by Outputs, as the connector lookup expects.
                comp.Texts.Clear();
                comp.Inputs.Clear();
                comp.Outputs.Clear();

                // Each input or in/out pin gets a modifiable label text holding its formal
                // parameter, added in the same order as the pin.
                foreach (AbstractBoxVariable variable in allVariables)
                {
                    if (variable is BoxInputVariable)
                    {
                        BoxInputVariable input = variable as BoxInputVariable;

                        ICFCPin pin = CreateCFCInputPin(input);
                        comp.Inputs.Add(pin);
                        comp.Texts.Add((ICFCText)CreateCFCText(true, input.FormalParameter));
                        // Store the related ConnectionPointIn.
                        connectionPointIns.Add(comp.Inputs.Count - 1, input.ConnectionPointIn);
                    }
                    else
                    {
                        BoxInOutVariable inOut = variable as BoxInOutVariable;

                        ICFCPin pin = CreateCFCInOutPin(inOut);
                        comp.Inputs.Add(pin);
                        comp.Texts.Add((ICFCText)CreateCFCText(true, inOut.FormalParameter));

                        // Store the related ConnectionPointIn.
                        connectionPointIns.Add(comp.Inputs.Count - 1, inOut.ConnectionPointIn);
                    }
                }

                foreach (BoxOutputVariable outputVariable in allOutputVariables)
                {
                    ICFCPin pin = CreateCFCOutputPin(outputVariable);
                    comp.Outputs.Add(pin);
                    comp.Texts.Add((ICFCText)CreateCFCText(true, outputVariable.FormalParameter));
                }

                // The item is placed and recorded before its inputs are resolved. Upstream items
                // built during resolution can then be placed relative to it through
                // _idToExecutionOrder and _implObj.Find.
                InsertItem(comp, vendorElement.ExecutionOrder);

                // Resolving an input may recursively create the element or connection it refers
                // to; the formal parameter handed back is not needed here.
                for (int i = 0; i < comp.Inputs.Count; i++)
                {
                    string dummy;
                    GetOrCreateItemForConnectionPointIn((ICFCPin)comp.Inputs[i], connectionPointIns[i], out dummy);
                }
            }

            // Reached when the vendor element carries no additional data at all, so no type name
            // could be read.
            if (comp == null)
            {
                _reporter.ReportWarning(
                    String.Format(Properties.Resources.ImportWarning_CFC_UnknownVendorElement, vendorElement.LocalId));
                return null;
            }

            ReadAddData(vendorElement.AddData, comp, _reporter);

            return new CFCImplementationPart(comp);
        }

        /// <summary>
        /// A block becomes a box element. Its call kind comes from the CFC call type or, when that
        /// is absent, is guessed from the type and instance names. Its pins are sorted by Y. Its
        /// texts are the pin labels followed by the type name and the instance name.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Block block)
        {
            _pending.Remove(block.LocalId);

            ICFCElement comp = (ICFCElement)CreateItemAndRegister(block.LocalId, GUID_CFCBOXELEMENT);

            // Known call-type strings map one to one onto KindOfCall values; the comparison is
            // case-sensitive.
            String type = block.CFCCallType;
            if (type != null)
            {
                switch (type)
                {
                    case "base":
                        comp.KindOfCall = KindOfCall.Base;
                        break;

                    case "function":
                        comp.KindOfCall = KindOfCall.Function;
                        break;

                    case "functionblock":
                        comp.KindOfCall = KindOfCall.FunctionBlock;
                        break;

                    case "functionblockaction":
                        comp.KindOfCall = KindOfCall.FunctionBlockAction;
                        break;

                    case "localaction":
                        comp.KindOfCall = KindOfCall.LocalAction;
                        break;

                    case "localmethod":
                        comp.KindOfCall = KindOfCall.LocalMethod;
                        break;

                    case "method":
                        comp.KindOfCall = KindOfCall.Method;
                        break;

                    case "none":
                        comp.KindOfCall = KindOfCall.none;
                        break;

                    case "operator":
                        comp.KindOfCall = KindOfCall.Operator;
                        break;

                    case "program":
                        comp.KindOfCall = KindOfCall.Program;
                        break;

                    case "programaction":
                        comp.KindOfCall = KindOfCall.ProgramAction;
                        break;

                    default:
                        // An unrecognised call type is reported as an error but does not stop the
                        // import; the box falls back to KindOfCall.none.
                        _reporter.ReportError(
                            String.Format(Properties.Resources.ImportError_KindOfCallMalformed, type)
                        );
                        comp.KindOfCall = KindOfCall.none;
                        break;
                }
            }
            else
            {
                // CFC call type not given
                _reporter.ReportWarning(Properties.Resources.ImportWarning_KindOfCallMissing);
                // Without a call type, the kind is guessed from the type name: if it scans as an
                // identifier, an instance name makes it a function block and no instance name
                // makes it a function; otherwise, or with no type name, it becomes none.
                if (block.TypeName != null)
                {
                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(block.TypeName, false, false, false, false);
                    IToken token;
                    int iMatched = scanner.Match(TokenType.Id, false, out token);
                    // A positive result means an identifier token was matched at the start of the
                    // type name.
                    if (iMatched > 0)
                    {
                        // FBD Block
                        if (block.InstanceName != null)
                        {
                            // FBD Block is a FB
                            comp.KindOfCall = KindOfCall.FunctionBlock;
                        }
                        else
                        {
                            // FBD Block is a function
                            comp.KindOfCall = KindOfCall.Function;
                        }
                    }
                    else
                    {
                        // local CFC function
                        comp.KindOfCall = KindOfCall.none;
                    }
                }
                else
                {
                    // no type name at all
                    comp.KindOfCall = KindOfCall.none;
                }
            }

            // EN/ENO is detected from the first input and first output in their XML order, before
            // the sort by Y, comparing names case-insensitively ("EN"/"ENO" match). The flag later
            // decides which output a connector without a formal parameter uses.
            if (block.InputVariables != null && block.InputVariables.Count > 0 && block.OutputVariables != null && block.OutputVariables.Count > 0 &&
                block.InputVariables[0].FormalParameter.ToLowerInvariant() == "en" && block.OutputVariables[0].FormalParameter.ToLowerInvariant() == "eno")
            {
                comp.EnEno = true;
            }

            comp.Bounds = new Rectangle((int)block.Position.X, (int)block.Position.Y, (int)block.Width, (int)block.Height);

            // Same Y-ordered insertion sort as for vendor elements, with one difference: a missing
            // position on either side stops the scan, so that variable is appended at the end
            // instead of being compared further.
            LList<AbstractBoxVariable> allVariables = new LList<AbstractBoxVariable>();

            if (block.InputVariables != null)
            {
                foreach (BoxInputVariable inputVariable in block.InputVariables)
                {
                    int pos = -1;
                    foreach (AbstractBoxVariable variable in allVariables)
                    {
                        if (variable is BoxInputVariable)
                        {
                            BoxInputVariable v = variable as BoxInputVariable;
                            if (v.ConnectionPointIn.RelPosition == null || inputVariable.ConnectionPointIn.RelPosition == null)
                            {
                                break;
                            }
                            if (v.ConnectionPointIn.RelPosition.Y < inputVariable.ConnectionPointIn.RelPosition.Y)
                            {
                                continue;
                            }
                            pos = allVariables.IndexOf(variable);
                            break;
                        }
                        else
                        {
                            BoxInOutVariable v = variable as BoxInOutVariable;
                            if (v.ConnectionPointIn.RelPosition == null || inputVariable.ConnectionPointIn.RelPosition == null)
                            {
                                break;
                            }
                            if (v.ConnectionPointIn.RelPosition.Y < inputVariable.ConnectionPointIn.RelPosition.Y)
                            {
                                continue;
                            }
                            pos = allVariables.IndexOf(variable);
                            break;
                        }
                    }
                    if (pos >= 0)
                    {
                        allVariables.Insert(pos, inputVariable);
                    }
                    else
                    {
                        allVariables.Add(inputVariable);
                    }
                }
            }

            if (block.InOutVariables != null)
            {
                foreach (BoxInOutVariable inOutVariable in block.InOutVariables)
                {
                    int pos = -1;
                    foreach (AbstractBoxVariable variable in allVariables)
                    {
                        if (variable is BoxInputVariable)
                        {
                            BoxInputVariable v = variable as BoxInputVariable;
                            if (v.ConnectionPointIn.RelPosition == null || inOutVariable.ConnectionPointIn.RelPosition == null)
                            {
                                break;
                            }
                            if (v.ConnectionPointIn.RelPosition.Y < inOutVariable.ConnectionPointIn.RelPosition.Y)
                            {
                                continue;
                            }
                            pos = allVariables.IndexOf(variable);
                            break;
                        }
                        else
                        {
                            BoxInOutVariable v = variable as BoxInOutVariable;
                            if (v.ConnectionPointIn.RelPosition == null || inOutVariable.ConnectionPointIn.RelPosition == null)
                            {
                                break;
                            }
                            if (v.ConnectionPointIn.RelPosition.Y < inOutVariable.ConnectionPointIn.RelPosition.Y)
                            {
                                continue;
                            }
                            pos = allVariables.IndexOf(variable);
                            break;
                        }
                    }
                    if (pos >= 0)
                    {
                        allVariables.Insert(pos, inOutVariable);
                    }
                    else
                    {
                        allVariables.Add(inOutVariable);
                    }
                }
            }

            // Outputs are sorted separately by the same rule, because they follow all inputs in
            // comp.Outputs and in Texts.
            LList<BoxOutputVariable> allBoxOutputVariables = new LList<BoxOutputVariable>();
            if (block.OutputVariables != null)
            {
                foreach (BoxOutputVariable outputVariable in block.OutputVariables)
                {
                    int pos = -1;
                    foreach (BoxOutputVariable variable in allBoxOutputVariables)
                    {
                        if (variable.ConnectionPointOut.RelPosition == null || outputVariable.ConnectionPointOut.RelPosition == null)
                        {
                            break;
                        }
                        if (variable.ConnectionPointOut.RelPosition.Y < outputVariable.ConnectionPointOut.RelPosition.Y)
                        {
                            continue;
                        }
                        pos = allBoxOutputVariables.IndexOf(variable);
                        break;
                    }
                    if (pos >= 0)
                    {
                        allBoxOutputVariables.Insert(pos, outputVariable);
                    }
                    else
                    {
                        allBoxOutputVariables.Add(outputVariable);
                    }
                }
            }

            LDictionary<int, ConnectionPointIn> connectionPointIns = new LDictionary<int, ConnectionPointIn>();
            comp.Texts.Clear();
            comp.Inputs.Clear();
            comp.Outputs.Clear();

            // Operator boxes show no pin names, so every pin label is an empty, non-modifiable
            // text; the pin count and text alignment stay the same.
            bool bNameless = comp.KindOfCall == KindOfCall.Operator;

            foreach (AbstractBoxVariable variable in allVariables)
            {
                if (variable is BoxInputVariable)
                {
                    BoxInputVariable input = variable as BoxInputVariable;

                    ICFCPin pin = CreateCFCInputPin(input);
                    comp.Inputs.Add(pin);
                    comp.Texts.Add((ICFCText)CreateCFCText(!bNameless, bNameless ? String.Empty : input.FormalParameter));

                    // Store the related ConnectionPointIn.
                    connectionPointIns.Add(comp.Inputs.Count - 1, input.ConnectionPointIn);
                }
                else
                {
                    BoxInOutVariable inOut = variable as BoxInOutVariable;

                    ICFCPin pin = CreateCFCInOutPin(inOut);
                    comp.Inputs.Add(pin);
                    comp.Texts.Add((ICFCText)CreateCFCText(!bNameless, bNameless ? String.Empty : inOut.FormalParameter));

                    // Store the related ConnectionPointIn.
                    connectionPointIns.Add(comp.Inputs.Count - 1, inOut.ConnectionPointIn);
                }
            }

            foreach (BoxOutputVariable outputVariable in allBoxOutputVariables)
            {
                ICFCPin pin = CreateCFCOutputPin(outputVariable);
                comp.Outputs.Add(pin);
                comp.Texts.Add((ICFCText)CreateCFCText(!bNameless, bNameless ? String.Empty : outputVariable.FormalParameter));
            }

            // Only function blocks, function block actions, methods and local methods carry an
            // instance, so only they get a filled, modifiable instance text.
            bool testValue;
            switch (comp.KindOfCall)
            {
                case KindOfCall.FunctionBlock:
                case KindOfCall.FunctionBlockAction:
                case KindOfCall.Method:
                case KindOfCall.LocalMethod:
                    testValue = true;
                    break;
                default:
                    testValue = false;
                    break;
            }

            // The final Texts layout is pin labels, type name, instance name. Example: inputs EN,
            // IN1 and outputs ENO, Q of a function block give [EN, IN1, ENO, Q, type name,
            // instance name]; a function gives an empty, non-modifiable last text.
            string paramName = (testValue) ? (block.InstanceName ?? String.Empty) : String.Empty;
            comp.Texts.Add((ICFCText)CreateCFCText(true,  (block.TypeName != null)? block.TypeName : String.Empty));
            comp.Texts.Add((ICFCText)CreateCFCText(testValue, paramName));

            // Placed before its inputs are resolved, so upstream items built below can be ordered
            // relative to it.
            InsertItem(comp, block.ExecutionOrderId);

            // Each input is resolved in pin order, which is the sorted order; this may build the
            // referenced upstream items recursively.
            for (int i = 0; i < comp.Inputs.Count; i++)
            {
                string dummy;
                GetOrCreateItemForConnectionPointIn((ICFCPin)comp.Inputs[i], connectionPointIns[i], out dummy);
            }

            ReadAddData(block.AddData, comp, _reporter);

            return new CFCImplementationPart(comp);
        }

        /// <summary>
        /// An input variable becomes an input element: one output pin, negated as in the XML, and
        /// one modifiable text holding the expression.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(InVariable inVariable)
        {
            _pending.Remove(inVariable.LocalId);

            ICFCElement comp = (ICFCElement)CreateItemAndRegister(inVariable.LocalId, GUID_CFCINPUTELEMENT);
            comp.Bounds = new Rectangle((int)inVariable.Position.X, (int)inVariable.Position.Y, (int)inVariable.Width, (int)inVariable.Height);
            comp.Inputs.Clear();
            comp.Outputs.Clear();

            // Create the output of the CFC element.
            ICFCPin pin = CreateCFCOutputPin(inVariable.Negated);
            // The variable's additional data is applied to the output pin as well as to the
            // element itself further down.
            ReadAddData(inVariable.AddData, pin, _reporter);
            comp.Outputs.Add(pin);

            comp.Texts.Clear();
            comp.Texts.Add((ICFCText)CreateCFCText( /* modifiable: */ true, inVariable.Expression));

            InsertItem(comp, inVariable.ExecutionOrderId);

            // Don't set the related connection of the CFC element's output pin.

            ReadAddData(inVariable.AddData, comp, _reporter);
            return new CFCImplementationPart(comp);
        }

        /// <summary>
        /// An output variable becomes an output element with a single input pin and the expression
        /// as its text; its source is resolved from the variable's connection point.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(OutVariable outVariable)
        {
            _pending.Remove(outVariable.LocalId);

            ICFCElement comp = (ICFCElement)CreateItemAndRegister(outVariable.LocalId, GUID_CFCOUTPUTELEMENT);
            comp.Bounds = new Rectangle((int)outVariable.Position.X, (int)outVariable.Position.Y, (int)outVariable.Width, (int)outVariable.Height);
            comp.Inputs.Clear();

            // Create the input of the CFC element.
            ICFCPin pin = CreateCFCInputPin(outVariable.Negated);
            comp.Inputs.Add(pin);
            comp.Outputs.Clear();

            comp.Texts.Clear();
            comp.Texts.Add((ICFCText)CreateCFCText( /* modifiable: */ true, outVariable.Expression));

            InsertItem(comp, outVariable.ExecutionOrderId);

            string dummy;
            // Inputs[0] is the only pin; resolving it may build the upstream element or connection
            // first.
            GetOrCreateItemForConnectionPointIn((ICFCPin)comp.Inputs[0], outVariable.ConnectionPointIn, out dummy);

            ReadAddData(outVariable.AddData, comp, _reporter);
            return new CFCImplementationPart(comp);
        }

        public CFCImplementationPart CreateImplementationPart(InOutVariable inOutVariable)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_InOutVariableIgnored);
            _pending.Remove(inOutVariable.LocalId);
            return null;
        }

        /// <summary>
        /// A label becomes a label element without pins, so there is nothing to connect; it is
        /// placed by its execution order.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Label label)
        {
            _pending.Remove(label.LocalId);

            ICFCElement comp = (ICFCElement)CreateItemAndRegister(label.LocalId, GUID_CFCLABELELEMENT);
            comp.Bounds = new Rectangle((int)label.Position.X, (int)label.Position.Y, (int)label.Width, (int)label.Height);
            comp.Inputs.Clear();
            comp.Outputs.Clear();
            comp.Texts.Clear();
            comp.Texts.Add((ICFCText)CreateCFCText( /* modifiable: */ true, label.Name));

            InsertItem(comp, label.ExecutionOrderId);

            ReadAddData(label.AddData, comp, _reporter);

            return new CFCImplementationPart(comp);
        }

        /// <summary>
        /// A jump becomes a jump element with one plain input pin and the target label name as its
        /// text; its source is resolved after placement.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Jump jump)
        {
            _pending.Remove(jump.LocalId);

            ICFCElement comp = (ICFCElement)CreateItemAndRegister(jump.LocalId, GUID_CFCJUMPELEMENT);
            comp.Bounds = new Rectangle((int)jump.Position.X, (int)jump.Position.Y, (int)jump.Width, (int)jump.Height);

            // Create the input of the CFC element.
            comp.Inputs.Clear();
            ICFCPin pin = CreateCFCInputPin( /* bNegated: */ false);
            comp.Inputs.Add(pin);
            comp.Outputs.Clear();

            comp.Texts.Clear();
            comp.Texts.Add((ICFCText)CreateCFCText( /* modifiable: */ true, jump.Label));

            InsertItem(comp, jump.ExecutionOrderId);

            string dummy;
            GetOrCreateItemForConnectionPointIn((ICFCPin)comp.Inputs[0], jump.ConnectionPointIn, out dummy);

            ReadAddData(jump.AddData, comp, _reporter);
            return new CFCImplementationPart(comp);
        }

        /// <summary>
        /// A return becomes a return element with one plain input pin and the fixed text RETURN;
        /// its source is resolved after placement.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Return ret)
        {
            _pending.Remove(ret.LocalId);

            ICFCElement comp = (ICFCElement)CreateItemAndRegister(ret.LocalId, GUID_CFCRETURNELEMENT);
            comp.Bounds = new Rectangle((int)ret.Position.X, (int)ret.Position.Y, (int)ret.Width, (int)ret.Height);

            // Create the input of the CFC element.
            comp.Inputs.Clear();
            ICFCPin pin = CreateCFCInputPin( /* bNegated: */ false);
            comp.Inputs.Add(pin);
            comp.Outputs.Clear();

            comp.Texts.Clear();
            comp.Texts.Add((ICFCText)CreateCFCText( /* modifiable: */ true, "RETURN"));

            InsertItem(comp, ret.ExecutionOrderId);

            String dummy;
            GetOrCreateItemForConnectionPointIn((ICFCPin)comp.Inputs[0], ret.ConnectionPointIn, out dummy);

            ReadAddData(ret.AddData, comp, _reporter);
            return new CFCImplementationPart(comp);
        }

        /// <summary>
        /// Ladder elements cannot occur in CFC. They throw NotSupportedException naming the runtime
        /// type without touching the pending list, and the exception also leaves any recursive
        /// connection resolution that reached them.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Coil coil)
        {
            Type coilType = coil.GetType();
            throw new NotSupportedException(String.Format(Properties.Resources.The_type_0_is_not_supported_in_CFC_, coilType));
        }

        public CFCImplementationPart CreateImplementationPart(Contact contact)
        {
            Type coilType = contact.GetType();
            throw new NotSupportedException(String.Format(Properties.Resources.The_type_0_is_not_supported_in_CFC_, coilType));
        }

        public CFCImplementationPart CreateImplementationPart(LeftPowerRail leftPowerRail)
        {
            Type coilType = leftPowerRail.GetType();
            throw new NotSupportedException(String.Format(Properties.Resources.The_type_0_is_not_supported_in_CFC_, coilType));
        }

        public CFCImplementationPart CreateImplementationPart(RightPowerRail rightPowerRail)
        {
            Type coilType = rightPowerRail.GetType();
            throw new NotSupportedException(String.Format(Properties.Resources.The_type_0_is_not_supported_in_CFC_, coilType));
        }

        /// <summary>
        /// Places an item in _implObj.Items by execution order and records the order in both lookup
        /// collections. Order 0 goes to the front and is not recorded.
        /// </summary>
        private void InsertItem(ICFCItem newItem, ulong nExecutionOrder)
        {
            if (nExecutionOrder == 0)
            {
                _implObj.Items.Insert(0, newItem);
                return;
            }

            // Finds the first recorded order strictly greater than the new one and inserts the
            // item before an item holding that order. Example: recorded [2, 5, 9] and new order 6
            // stop at 9; the item goes before the item with order 9, and the list becomes [2, 5,
            // 6, 9]. An equal order is not greater, so a second item with order 5 goes after the
            // existing one.
            for (int i = 0; i < _sortedExecutionOrder.Count; i++)
            {
                if (_sortedExecutionOrder[i] > nExecutionOrder)
                {
                    // The key whose value equals the larger order is searched for linearly; that
                    // key is an item Id, so _implObj.Find can locate the item and its list index.
                    foreach (long old in _idToExecutionOrder.Keys)
                    {
                        if (_idToExecutionOrder[old] == _sortedExecutionOrder[i])
                        {
                            ICFCItem item = _implObj.Find(old);
                            int index = _implObj.Items.IndexOf(item);

                            _implObj.Items.Insert(index, newItem);
                            // The new item's Id and order are recorded so later insertions can be
                            // positioned relative to it.
                            _idToExecutionOrder.Add(newItem.Id, nExecutionOrder);
                            _sortedExecutionOrder.Insert(i, nExecutionOrder);
                            return;
                        }
                    }
                }
            }

            // No recorded order is larger, so the item goes to the end and its order is appended,
            // which keeps the list ascending.
            _implObj.Items.Add(newItem);
            _idToExecutionOrder.Add(newItem.Id, nExecutionOrder);
            _sortedExecutionOrder.Add(nExecutionOrder);
        }

        /// <summary>
        /// Resolves the source of one input pin from its XML connection point. It returns the
        /// source's part, or null when there is no connection point, no connection, or the
        /// connection point holds something other than connections.
        /// </summary>
        private CFCImplementationPart GetOrCreateItemForConnectionPointIn(ICFCPin inputPin,
            ConnectionPointIn connectionPointIn, out string stFormalParameter)
        {
            // Stays null on every path that does not reach GetOrCreateItemForConnection.
            stFormalParameter = null;

            if (connectionPointIn != null && connectionPointIn.ConnectionsOrExpression != null)
            {
                if (connectionPointIn.ConnectionsOrExpression is Connections)
                {
                    IList<Connection> inputConnections = ((Connections)connectionPointIn.ConnectionsOrExpression).GetInputConnections();
                    if (inputConnections != null && inputConnections.Count > 0)
                    {
                        // Only the first connection is followed; more than one is reported once
                        // with a warning and the rest are ignored.
                        Connection inputConnection = inputConnections[0];
                        if (inputConnections.Count > 1)
                        {
                            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_ConnectionsIgnored);
                        }

                        return GetOrCreateItemForConnection(inputPin, inputConnection, out stFormalParameter);
                    }
                }
                else
                {
                    // Debug.Fail only acts in debug builds; in other builds the call falls through
                    // and returns null.
                    Debug.Fail("Unknown ConnectionsOrExpression type.");
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the item for the local id a connection refers to, building it first if needed.
        /// When that item is a connection item, its destination pin becomes inputPin.
        /// </summary>
        private CFCImplementationPart GetOrCreateItemForConnection(ICFCPin inputPin, Connection connection, out string stFormalParameter)
        {
            // Set before any lookup, so the caller receives the formal parameter even when null is
            // returned.
            stFormalParameter = connection.FormalParameter;

            ICFCItem item;
            // An already created item is reused and never rebuilt; this is also what ends
            // recursion when connections form a loop.
            _results.TryGetValue(connection.RefLocalId, out item);

            if (item != null)
            {
                // For a connection item, the destination is set on each lookup, so the last input
                // resolved to that connection decides its DestinationPin.
                if (item != null && item is ICFCConnection)
                {
                    ICFCConnection comp = item as ICFCConnection;
                    comp.DestinationPin = inputPin;
                }
                return new CFCImplementationPart(item);
            }

            // The local id has no item yet; if no graphical object exists for it either, the
            // reference is reported and skipped.
            GraphicalObjectBase obj = _cfc[connection.RefLocalId];
            if (obj == null)
            {
                _reporter.ReportWarning(
                    String.Format(Properties.Resources.ImportWarning_CFC_ConnectionNotExists, connection.RefLocalId));
                return null;
            }

            // The object calls back into the overload for its own type on this factory. That call
            // creates, registers and places the item and may recurse further upstream. The result
            // can be null for ignored element types.
            CFCImplementationPart implPart = obj.CreateImplementationPart(this);
            if (implPart != null && implPart.CFCItem != null && implPart.CFCItem is ICFCConnection)
            {
                ICFCConnection comp = implPart.CFCItem as ICFCConnection;
                comp.DestinationPin = inputPin;
            }
            return implPart;
        }

        /// <summary>
        /// A storage modifier selects the set/reset pin type instead of the plain input pin;
        /// negation is copied in both cases.
        /// </summary>
        private ICFCPin CreateCFCInputPin(BoxInputVariable input)
        {
            ICFCPin comp;
            // Storage modifier?
            if (input.Storage == StorageModifier.None)
            {
                // No.
                comp = (ICFCPin)ComponentManager.Singleton.CreateInstance(GUID_CFCINPUTPIN);
            }
            else
            {
                // Yes.
                comp = (ICFCPin)ComponentManager.Singleton.CreateInstance(GUID_CFCINPUTPINWITHSETRESET);
                // Storage values other than Set and Reset leave SetReset as the created component
                // has it.
                if (input.Storage == StorageModifier.Set)
                {
                    comp.SetReset = SetReset.Set;
                }
                else if (input.Storage == StorageModifier.Reset)
                {
                    comp.SetReset = SetReset.Reset;
                }
            }

            comp.Negated = input.Negated;
            return comp;
        }

        /// <summary>
        /// In/out variables get their own pin type but are added to comp.Inputs, so they take part
        /// in input connection resolution.
        /// </summary>
        private ICFCPin CreateCFCInOutPin(BoxInOutVariable inOut)
        {
            ICFCPin comp = (ICFCPin)ComponentManager.Singleton.CreateInstance(GUID_CFCINOUTPIN);
            comp.Negated = inOut.Negated;
            return comp;
        }

        /// <summary>
        /// Output pins of boxes and vendor elements copy only the negation flag.
        /// </summary>
        private ICFCPin CreateCFCOutputPin(BoxOutputVariable output)
        {
            ICFCPin comp = (ICFCPin)ComponentManager.Singleton.CreateInstance(GUID_CFCOUTPUTPIN);
            comp.Negated = output.Negated;
            return comp;
        }

        /// <summary>
        /// Used for output, jump and return elements, which have a single input pin without a
        /// storage modifier.
        /// </summary>
        private ICFCPin CreateCFCInputPin(bool bNegated)
        {
            ICFCPin comp = (ICFCPin)ComponentManager.Singleton.CreateInstance(GUID_CFCINPUTPIN);
            comp.Negated = bNegated;
            return comp;
        }

        /// <summary>
        /// Used for the single output pin of an input element.
        /// </summary>
        private ICFCPin CreateCFCOutputPin(bool bNegated)
        {
            ICFCPin comp = (ICFCPin)ComponentManager.Singleton.CreateInstance(GUID_CFCOUTPUTPIN);
            comp.Negated = bNegated;
            return comp;
        }

        /// <summary>
        /// Every label, expression and name on an element is one of these text components;
        /// bModifiable controls whether it may be edited.
        /// </summary>
        private ICFCText CreateCFCText(bool bModifiable, string stText)
        {
            ICFCText comp = (ICFCText)ComponentManager.Singleton.CreateInstance(GUID_CFCTEXT);
            comp.Modifiable = bModifiable;
            comp.Text = stText;
            return comp;
        }

        #endregion

        #region SFCWizardExtension

        /// <summary>
        /// SFC steps, macro steps, jump steps and transitions have no CFC counterpart; each is
        /// warned about, taken off the pending list and yields null.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Step step)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_StepIgnored);
            _pending.Remove(step.LocalId);
            return null;
        }

        public CFCImplementationPart CreateImplementationPart(MacroStep macroStep)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_MacroStepIgnored);
            _pending.Remove(macroStep.LocalId);
            return null;
        }

        public CFCImplementationPart CreateImplementationPart(JumpStep jumpStep)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_JumpStepIgnored);
            _pending.Remove(jumpStep.LocalId);
            return null;
        }

        public CFCImplementationPart CreateImplementationPart(Transition transition)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_TransitionIgnored);
            _pending.Remove(transition.LocalId);
            return null;
        }

        #endregion

        #region SFCBranchExtension

        /// <summary>
        /// SFC divergences and convergences are ignored the same way, with a warning and no item.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Divergence divergence)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_DivergenceIgnored);
            _pending.Remove(divergence.LocalId);
            return null;
        }

        public CFCImplementationPart CreateImplementationPart(Convergence convergence)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_ConvergenceIgnored);
            _pending.Remove(convergence.LocalId);
            return null;
        }

        #endregion

        #region IECActionBlock

        /// <summary>
        /// Actions are ignored with a warning; the local id is still removed so it is not left
        /// pending.
        /// </summary>
        public CFCImplementationPart CreateImplementationPart(Action action)
        {
            _reporter.ReportWarning(Properties.Resources.ImportWarning_CFC_ActionIgnored);
            _pending.Remove(action.LocalId);
            return null;
        }

        #endregion

        #endregion
    }

    #endregion
}
