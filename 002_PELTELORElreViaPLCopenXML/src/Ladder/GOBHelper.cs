/*
 * Turns the objects of an imported LD body back into networks of box trees, reversing what
 * ExportVisitor does. CreateNetwork picks the terminal objects and walks backwards from each one
 * through its input connections: a chain of contacts becomes an AND box, several connections into
 * one point become an OR box, and blocks and input variables become box or operand trees. Every
 * object reached is marked processed in the ImportVisitor, so later calls start from objects that
 * are still left. Once the networks exist, the ordering helpers use the NetworkSorter's start
 * objects and file indices. The comment, title and label helpers walk the objects in file order
 * and count comments to find the network each object belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.PLCopenXML.Ladder.Import;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder
{
    /// <summary>
    /// Builds the networks of an imported LD body from its objects: a coil (jump, return, output
    /// variable) is an assignment whose value is the power flow into it; contacts in a row are a
    /// wired AND box, connections into one point from several objects a wired OR box; blocks are
    /// built by the LD part factory.
    /// </summary>
    internal static class GOBHelper
    {
        /// <summary>
        /// Builds one network under the local id: from the left power rail, of the first
        /// unprocessed coil, jump, return or output variable, with all further ones fed from the
        /// same objects; else of the given object alone. Nothing is built when nothing is left.
        /// </summary>
        internal static void CreateNetwork(LD ld, ulong localId, ImportVisitor visitor, GraphicalObjectBase startGob, bool bStandalone)
        {
            List<GraphicalObjectBase> terminals = new List<GraphicalObjectBase>();
            if (!bStandalone)
            {
                // The first unprocessed terminal, in the order of ld._objects, decides the
                // network.
                GraphicalObjectBase first = visitor.GetUnProcessedElements(ld._objects).FirstOrDefault(IsLadderTerminal);
                if (first == null)
                {
                    return;
                }
                terminals.Add(first);
                // Example: contact 3 feeds coils 7 and 8, so both have sources {3}; they overlap
                // and share one network. A coil fed straight from the rail has no sources,
                // overlaps nothing and gets a network of its own. Overlap is tested against the
                // first terminal only, not against the others added.
                HashSet<ulong> sources = Sources(ld, first);
                foreach (GraphicalObjectBase other in visitor.GetUnProcessedElements(ld._objects).Where(IsLadderTerminal))
                {
                    if (other != first && Sources(ld, other).Overlaps(sources))
                    {
                        terminals.Add(other);
                    }
                }
            }
            else
            {
                // In standalone mode the given object may be a Block, which is handled below.
                terminals.Add(startGob);
            }

            INetwork network = (INetwork)ComponentManager.Singleton.CreateInstance(Common.GUID_NETWORK);
            // FindNetwork and MoveNetworkToIndex find the network later by this id.
            network.Id = (long)localId;
            // The first terminal is recorded as the start object, which
            // CalculateNetworkInsertionIndex uses to place the network.
            ld.NetworkSorter.SetStartObject(network, terminals[0]);
            INWLImplementationObject implObj = visitor.ImplObj;
            network.ImplObj = implObj;

            // terminals fed by the same connections share one assignment
            Dictionary<string, IBoxTreeAssign> assigns = new Dictionary<string, IBoxTreeAssign>();
            foreach (GraphicalObjectBase terminal in terminals)
            {
                // Marked before its tree is built, so later calls to GetUnProcessedElements skip
                // it.
                visitor.MarkProcessed(terminal);
                // A block used as a terminal is appended as its own tree, with no assignment.
                if (terminal is Block)
                {
                    IBoxTree box = CreateBlockTree(ld, (Block)terminal, visitor, network);
                    if (box != null)
                    {
                        network.AppendTree(box);
                    }
                    continue;
                }
                IEnumerable<Connection> inputs = terminal.GetInputConnections();
                // The key is "RefLocalId:FormalParameter" for each connection, joined by commas in
                // connection order. Example: two coils fed only from contact 3 both give "3:" and
                // share one assignment. "3:,4:" and "4:,3:" are different keys. A terminal with no
                // inputs gives the empty key.
                string stKey = inputs == null ? string.Empty : string.Join(",", inputs.Select(c => c.RefLocalId + ":" + c.FormalParameter));
                IBoxTreeAssign assign;
                if (!assigns.TryGetValue(stKey, out assign))
                {
                    assign = (IBoxTreeAssign)ComponentManager.Singleton.CreateInstance(Common.GUID_BOXTREEASSIGN);
                    // Built only once per key, so objects that several terminals share are turned
                    // into a tree once.
                    IBoxTree value = CreateTree(ld, inputs, visitor, network);
                    if (value == null)
                    {
                        // Null means power comes straight from the rail or there are no inputs, so
                        // the value becomes TRUE; for example x := TRUE.
                        value = CreateOperandTree("TRUE", false, EdgeModifier.None, StorageModifier.None);
                    }
                    assign.RValue = value;
                    assigns[stKey] = assign;
                    network.AppendTree(assign);
                }
                IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(Common.GUID_OPERAND);
                if (terminal is Coil)
                {
                    Coil coil = (Coil)terminal;
                    operand.OperandExpr = coil.Variable;
                    // Coils carry no edge modifier, so edge is passed as None.
                    SetFlags(operand.Flags, coil.Negated, EdgeModifier.None, coil.Storage);
                }
                else if (terminal is Jump)
                {
                    operand.OperandExpr = ((Jump)terminal).Label;
                    operand.Flags.Jump = true;
                }
                else if (terminal is Return)
                {
                    // A return has no expression, only the flag.
                    operand.Flags.Return = true;
                }
                else if (terminal is OutVariable)
                {
                    OutVariable outVariable = (OutVariable)terminal;
                    operand.OperandExpr = outVariable.Expression;
                    SetFlags(operand.Flags, outVariable.Negated, outVariable.Edge, outVariable.Storage);
                }
                // Each terminal adds one output to its assignment, so terminals sharing a key end
                // up as several outputs of one assignment.
                assign.Outputs.AppendOutputItem(operand);
            }
            // Appended at the end; CalculateNetworkInsertionIndex and MoveNetworkToIndex put it in
            // its place afterwards.
            implObj.AppendNetwork(network);
        }

        private static bool IsLadderTerminal(GraphicalObjectBase gob)
        {
            return gob is Coil || gob is Jump || gob is Return || gob is OutVariable;
        }

        /// <summary>The ids of all objects that feed the object, directly or through others (not the rails).</summary>
        private static HashSet<ulong> Sources(LD ld, GraphicalObjectBase gob)
        {
            HashSet<ulong> sources = new HashSet<ulong>();
            Stack<GraphicalObjectBase> open = new Stack<GraphicalObjectBase>();
            open.Push(gob);
            while (open.Count > 0)
            {
                IEnumerable<Connection> inputs = open.Pop().GetInputConnections();
                if (inputs == null)
                {
                    continue;
                }
                foreach (Connection connection in inputs)
                {
                    GraphicalObjectBase source = ld[connection.RefLocalId];
                    // The left rail and unknown ids are skipped. Add returns false for an id
                    // already seen, so each object is pushed once and a loop in the connections
                    // still ends.
                    if (source != null && !(source is LeftPowerRail) && sources.Add(connection.RefLocalId))
                    {
                        open.Push(source);
                    }
                }
            }
            return sources;
        }

        /// <summary>The tree of the power flow through the connections; null where it comes straight from the left power rail.</summary>
        private static IBoxTree CreateTree(LD ld, IEnumerable<Connection> connections, ImportVisitor visitor, INetwork network)
        {
            List<Connection> list = connections != null ? connections.ToList() : new List<Connection>();
            if (list.Count == 0)
            {
                return null;
            }
            // Example: a coil fed from contact 3 and from the rail gives OR(contact 3, TRUE),
            // because the rail branch yields null.
            if (list.Count > 1)
            {
                IBoxTreeBox or = CreateBox("OR");
                foreach (Connection connection in list)
                {
                    IBoxTree branch = CreateTree(ld, new[] { connection }, visitor, network);
                    or.AppendInputItem(branch != null ? branch : CreateOperandTree("TRUE", false, EdgeModifier.None, StorageModifier.None));
                    or.InputParams.AppendParam(string.Empty, string.Empty);
                }
                return or;
            }
            GraphicalObjectBase gob = ld[list[0].RefLocalId];
            // Null here means the same as power straight from the left rail.
            if (gob == null || gob is LeftPowerRail)
            {
                return null;
            }
            visitor.MarkProcessed(gob);
            if (gob is Contact)
            {
                Contact contact = (Contact)gob;
                IBoxTree operand = CreateOperandTree(contact.Variable, contact.Negated, contact.Edge, contact.Storage);
                // Walks backwards. Example: rail → a → b → coil gives AND(a, b); adding contact c
                // after b reuses that AND and gives a flat AND(a, b, c).
                IBoxTree before = CreateTree(ld, contact.GetInputConnections(), visitor, network);
                if (before == null)
                {
                    return operand;
                }
                // Only a box whose type is exactly "AND" is extended; anything else, such as an
                // OR, is wrapped in a new AND.
                IBoxTreeBox and = before is IBoxTreeBox && ((IBoxTreeBox)before).BoxType == "AND" ? (IBoxTreeBox)before : null;
                if (and == null)
                {
                    and = CreateBox("AND");
                    and.AppendInputItem(before);
                    and.InputParams.AppendParam(string.Empty, string.Empty);
                }
                and.AppendInputItem(operand);
                and.InputParams.AppendParam(string.Empty, string.Empty);
                return and;
            }
            if (gob is Block)
            {
                return CreateBlockTree(ld, (Block)gob, visitor, network);
            }
            if (gob is InVariable)
            {
                InVariable inVariable = (InVariable)gob;
                return CreateOperandTree(inVariable.Expression, inVariable.Negated, inVariable.Edge, inVariable.Storage);
            }
            // Any other kind of object is treated like the left rail; callers substitute TRUE or
            // the contact on its own.
            return null;
        }

        /// <summary>A block: its type, instance, parameters; each input the tree of its connections.</summary>
        private static IBoxTree CreateBlockTree(LD ld, Block block, ImportVisitor visitor, INetwork network)
        {
            IBoxTreeBox box = CreateBox(block.TypeName);
            // The instance name is set only when the created box offers an Instance operand.
            if (box.Instance != null && block.InstanceName != null)
            {
                box.Instance.OperandExpr = block.InstanceName;
            }
            foreach (BoxInputVariable input in block.InputVariables)
            {
                IBoxTree tree = null;
                // An input holding an expression becomes an operand; an input holding connections
                // becomes a power-flow tree; an input with neither falls back to TRUE below.
                if (input.ConnectionPointIn != null && input.ConnectionPointIn.ConnectionsOrExpression is Expression)
                {
                    tree = CreateOperandTree(((Expression)input.ConnectionPointIn.ConnectionsOrExpression).ExpressionText, input.Negated, input.Edge, input.Storage);
                }
                else if (input.ConnectionPointIn != null)
                {
                    tree = CreateTree(ld, input.ConnectionPointIn.GetInputConnections(), visitor, network);
                }
                box.AppendInputItem(tree != null ? tree : CreateOperandTree("TRUE", false, EdgeModifier.None, StorageModifier.None));
                box.InputParams.AppendParam(input.FormalParameter, string.Empty);
            }
            foreach (BoxOutputVariable output in block.OutputVariables)
            {
                box.OutputParams.AppendParam(output.FormalParameter, string.Empty);
                IOperand operand = (IOperand)ComponentManager.Singleton.CreateInstance(Common.GUID_OPERAND);
                // An output with no expression gets an empty operand, so the outputs stay aligned
                // with OutputParams.
                operand.OperandExpr = output.ConnectionPointOut != null && output.ConnectionPointOut.Expression != null ? output.ConnectionPointOut.Expression : string.Empty;
                box.Outputs.AppendOutputItem(operand);
            }
            return box;
        }

        private static IBoxTreeBox CreateBox(string stType)
        {
            IBoxTreeBox box = (IBoxTreeBox)ComponentManager.Singleton.CreateInstance(Common.GUID_BOXTREEBOX);
            box.BoxType = stType;
            return box;
        }

        private static IBoxTree CreateOperandTree(string stExpression, bool bNegated, EdgeModifier edge, StorageModifier storage)
        {
            IBoxTreeOperand operand = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(Common.GUID_BOXTREEOPERAND);
            // Flags are set both on the tree node and on its operand; ExportVisitor reads the
            // node's flags first and falls back to the operand's.
            if (operand.Operand != null)
            {
                operand.Operand.OperandExpr = stExpression != null ? stExpression : string.Empty;
                SetFlags(operand.Operand.Flags, bNegated, edge, storage);
            }
            SetFlags(operand.Flags, bNegated, edge, storage);
            return operand;
        }

        /// <summary>A block that no other object takes power from starts (ends) a network of its own.</summary>
        internal static bool IsStartingGob(LD ld, GraphicalObjectBase gob)
        {
            // A block is starting when no object has an input connection pointing at its local id.
            return gob.IsTerminal(ld);
        }

        /// <summary>Where the network of the local id belongs among the networks, in the file's order.</summary>
        internal static int CalculateNetworkInsertionIndex(LD ld, INWLImplementationObject implObj, ulong localId)
        {
            INetwork network = FindNetwork(implObj, localId);
            GraphicalObjectBase start = network != null ? ld.NetworkSorter.GetStartObject(network) : null;
            // The position of the start object within ld._objects, or -1 when there is none.
            int nFileIndex = start != null ? ld.NetworkSorter.GetFileIndex(ld._objects, start) : -1;
            int nCount = implObj.NetworkList.Length;
            // Clamped to the valid range. Example: file index 7 with 3 networks gives 2, and a
            // missing start object (-1) gives 0, as does an empty network list.
            return Math.Max(0, Math.Min(nFileIndex, nCount - 1));
        }

        internal static void MoveNetworkToIndex(INWLImplementationObject implObj, int nIndex, ulong localId)
        {
            // networks[i] is read from the array fetched before RemoveNetwork, which is how the
            // removed network is available to insert again.
            INetwork[] networks = implObj.NetworkList;
            for (int i = 0; i < networks.Length; i++)
            {
                // Networks are matched by the Id that CreateNetwork set from the local id.
                if (networks[i].Id == (long)localId)
                {
                    if (i != nIndex)
                    {
                        implObj.RemoveNetwork(i);
                        implObj.InsertNetwork(nIndex, networks[i]);
                    }
                    return;
                }
            }
        }

        private static INetwork FindNetwork(INWLImplementationObject implObj, ulong localId)
        {
            return implObj.NetworkList.FirstOrDefault(n => n.Id == (long)localId);
        }

        /// <summary>
        /// The exporter writes each network's comment first, then its label and its title: each
        /// comment opens the next network, and the title (a vendor element of the element type
        /// networktitle) belongs to the network of the comment before it.
        /// </summary>
        internal static void SetCommentTitleAndLabel(LD ld, INWLImplementationObject implObj)
        {
            // -1 until the first comment, so objects that come before any comment are not applied
            // to a network.
            int nNetwork = -1;
            foreach (GraphicalObjectBase gob in ld._objects)
            {
                INetwork network = nNetwork >= 0 && nNetwork < implObj.NetworkList.Length ? implObj.GetNetwork(nNetwork) : null;
                if (gob is Comment)
                {
                    // Each comment moves on to the next network by index. Example: Comment, Label,
                    // title element, Comment gives the first network that comment and title, and
                    // the second network the second comment.
                    nNetwork++;
                    network = nNetwork < implObj.NetworkList.Length ? implObj.GetNetwork(nNetwork) : null;
                    // An empty comment leaves the network's existing comment unchanged.
                    if (network != null && !string.IsNullOrEmpty(((Comment)gob).Content))
                    {
                        network.Comment = ((Comment)gob).Content;
                    }
                }
                else if (gob is VendorElement && network != null && IsNetworkTitle((VendorElement)gob))
                {
                    // The title is taken from the vendor element's alternative text.
                    network.Title = ((VendorElement)gob).AlternativeText;
                }
            }
        }

        /// <summary>
        /// Uses the same comment counting as SetCommentTitleAndLabel. A later label in the same
        /// network overwrites an earlier one.
        /// </summary>
        internal static void SetLabel(LD ld, INWLImplementationObject implObj)
        {
            int nNetwork = -1;
            foreach (GraphicalObjectBase gob in ld._objects)
            {
                if (gob is Comment)
                {
                    nNetwork++;
                }
                else if (gob is Label && nNetwork >= 0 && nNetwork < implObj.NetworkList.Length)
                {
                    implObj.GetNetwork(nNetwork).Label = ((Label)gob).Name;
                }
            }
        }

        private static bool IsNetworkTitle(VendorElement vendorElement)
        {
            // The add data is looked up under its key, and the element type text must be exactly
            // networktitle.
            XmlDocument data = vendorElement.AddData != null ? vendorElement.AddData["http://www.3s-software.com/plcopenxml/fbdelementtype"] : null;
            return data != null && data.DocumentElement != null && data.DocumentElement.InnerText == "networktitle";
        }

        internal static void SetFlags(IFlags flags, bool bNegated, EdgeModifier edge, StorageModifier storage)
        {
            if (flags == null)
            {
                return;
            }
            // Every flag is overwritten, so flags already set are cleared when the modifier does
            // not ask for them.
            flags.Negation = bNegated;
            flags.Rtrig = edge == EdgeModifier.Rising;
            flags.Ftrig = edge == EdgeModifier.Falling;
            flags.Set = storage == StorageModifier.Set;
            // A plain IFlags cannot hold Reset, so a Reset modifier is dropped on it.
            if (flags is IFlags2)
            {
                ((IFlags2)flags).Reset = storage == StorageModifier.Reset;
            }
        }

        /// <summary>The negation, edge and storage modifier that the flags give (none where there are no flags).</summary>
        internal static void GetFlags(IFlags flags, out bool bNegated, out EdgeModifier edge, out StorageModifier storage)
        {
            bNegated = flags != null && flags.Negation;
            // Rising is checked before Falling, in the same order as ExportVisitor.Edge.
            edge = flags == null ? EdgeModifier.None : flags.Rtrig ? EdgeModifier.Rising : flags.Ftrig ? EdgeModifier.Falling : EdgeModifier.None;
            // Set wins over Reset, matching SetFlags, which never sets both from one modifier.
            storage = flags == null ? StorageModifier.None : flags.Set ? StorageModifier.Set
                : flags is IFlags2 && ((IFlags2)flags).Reset ? StorageModifier.Reset : StorageModifier.None;
        }

        /// <summary>Sets the flags again once the trees are complete (declaration modifiers may have changed them).</summary>
        internal static void UpgradeFlags(IFlags flags, bool bNegated, EdgeModifier edge, StorageModifier storage)
        {
            // Simply runs SetFlags again, overwriting every flag with the given values.
            SetFlags(flags, bNegated, edge, storage);
        }
    }
}
