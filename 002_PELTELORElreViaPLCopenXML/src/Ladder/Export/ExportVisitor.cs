/*
 * Builds the LD objects of one network by walking box trees through the IBoxTreeVisitor2
 * callbacks. The single piece of state, _feeding, holds the connections that power the next object
 * created. A visit that creates a contact or block replaces _feeding with that object's output, so
 * later visits are wired in series behind it. An assignment first visits its value and then
 * creates coils, jumps or returns fed from wherever the value ended. Each created object takes a
 * fresh local id from the LD's generator and is registered with AddGob. ResetTopLevel must run
 * before each tree so that it starts at the left power rail.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder.Export
{
    /// <summary>
    /// Turns the box trees of one LD network into LD objects of the body: operands become
    /// contacts, the outputs of an assignment coils (jumps, returns), a wired AND box contacts in
    /// series, a wired OR box parallel branches, other boxes blocks. Power flows from the left
    /// power rail; each object is connected to the objects that feed it.
    /// </summary>
    internal class ExportVisitor : IBoxTreeVisitor2
    {
        /// <summary>
        /// The body that supplies local ids and collects every object this visitor creates.
        /// </summary>
        private readonly LD _ld;
        private readonly IPLCopenXMLExportReporter _reporter;
        /// <summary>The objects whose outputs feed the object visited next.</summary>
        private LList<Connection> _feeding;

        /// <summary>
        /// Calls Initialize, so the first visit is already fed from the left power rail.
        /// </summary>
        internal ExportVisitor(LD ld, IPLCopenXMLExportReporter reporter)
        {
            if (ld == null)
            {
                throw new ArgumentNullException("ld");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }
            _ld = ld;
            _reporter = reporter;
            Initialize();
        }

        /// <summary>Starts a network: power comes from the left power rail.</summary>
        internal void Initialize()
        {
            ResetTopLevel();
        }

        /// <summary>Starts a tree of the network at the left power rail.</summary>
        internal void ResetTopLevel()
        {
            // A new list is made rather than clearing the old one, because VisitBox keeps earlier
            // lists as branch and block starting points; clearing would change those too.
            _feeding = new LList<Connection>();
            // The reserved left power rail id stands in for the rail as the source of power.
            _feeding.Add(new Connection(null, null, null, Common.ReservedIdLeftPowerRail, null));
        }

        /// <summary>
        /// Copies each feeding connection into new Connection objects, keeping only RefLocalId and
        /// FormalParameter, so each created object gets its own list. Example: after an OR of
        /// contacts 3 and 4, the point holds two connections, which draws the parallel join.
        /// </summary>
        private ConnectionPointIn FeedingPoint()
        {
            LList<Connection> connections = new LList<Connection>();
            foreach (Connection connection in _feeding)
            {
                connections.Add(new Connection(null, null, null, connection.RefLocalId, connection.FormalParameter));
            }
            return new ConnectionPointIn(null, new Connections(connections), null, null);
        }

        /// <summary>
        /// Replaces _feeding, never changes it in place, for the same reason as ResetTopLevel.
        /// </summary>
        private void Feed(ulong nLocalId, string stFormalParameter)
        {
            _feeding = new LList<Connection>();
            _feeding.Add(new Connection(null, null, null, nLocalId, stFormalParameter));
        }

        private static bool Negated(IFlags flags)
        {
            return flags != null && flags.Negation;
        }

        private static EdgeModifier Edge(IFlags flags)
        {
            // Rtrig is checked before Ftrig, so flags with both set give Rising.
            return flags == null ? EdgeModifier.None : flags.Rtrig ? EdgeModifier.Rising : flags.Ftrig ? EdgeModifier.Falling : EdgeModifier.None;
        }

        private static StorageModifier Storage(IFlags flags)
        {
            if (flags == null)
            {
                return StorageModifier.None;
            }
            if (flags.Set)
            {
                return StorageModifier.Set;
            }
            // Reset is only available through IFlags2, and Set wins when both are set.
            return flags is IFlags2 && ((IFlags2)flags).Reset ? StorageModifier.Reset : StorageModifier.None;
        }

        public void VisitOperand(IBoxTreeOperand ibto)
        {
            ulong nLocalId = _ld.UniqueIdGenerator.GetNextLocalId();
            // Flags on the tree node take precedence; the operand's own flags are used only when
            // the node has none.
            IFlags flags = ibto.Flags != null ? ibto.Flags : (ibto.Operand != null ? ibto.Operand.Flags : null);
            // Contacts get size 0 and no position. A missing operand gives an empty variable
            // expression.
            Contact contact = new Contact(null, null, null, nLocalId, 0, 0, null, FeedingPoint(), Negated(flags),
                ibto.Operand != null ? ibto.Operand.OperandExpr : string.Empty, Edge(flags), Storage(flags));
            _ld.UniqueIdGenerator.AddGob(contact);
            // The contact's output becomes the feed, so the next operand visited is placed in
            // series behind it.
            Feed(nLocalId, null);
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            // The type is compared trimmed and in upper case, so " and " counts as AND. Block
            // still receives the untrimmed BoxType.
            string stType = ibtb.BoxType != null ? ibtb.BoxType.Trim().ToUpperInvariant() : string.Empty;
            IBoxTree[] inputs = ibtb.InputItemList != null ? ibtb.InputItemList : new IBoxTree[0];
            // Example AND(a, b) fed from the rail: contact a is fed by the rail, then contact b by
            // a, and _feeding ends at b.
            if (stType == "AND")
            {
                // in series: each input continues the power flow of the one before
                foreach (IBoxTree input in inputs)
                {
                    if (input != null)
                    {
                        input.Visit(this);
                    }
                }
                return;
            }
            if (stType == "OR")
            {
                // in parallel: each input starts where the box starts; the branches join after it
                LList<Connection> branchStart = _feeding;
                LList<Connection> joined = new LList<Connection>();
                foreach (IBoxTree input in inputs)
                {
                    if (input != null)
                    {
                        // Example OR(a, b) fed from the rail: a (id 3) and b (id 4) are each fed
                        // by the rail, joined becomes [3, 4], and the next object is fed by both.
                        _feeding = branchStart;
                        input.Visit(this);
                        joined.AddRange(_feeding);
                    }
                }
                _feeding = joined;
                return;
            }

            // any other box is a block: its first input takes the power flow, the others their trees
            LList<BoxInputVariable> inputVariables = new LList<BoxInputVariable>();
            string[] inputNames = ibtb.InputParams != null && ibtb.InputParams.Names != null ? ibtb.InputParams.Names : new string[0];
            LList<Connection> start = _feeding;
            for (int i = 0; i < inputs.Length; i++)
            {
                ConnectionPointIn point;
                // Input 0 always carries the power flow, even when it is a plain operand, and
                // becomes a contact. A later plain operand becomes a text expression with no
                // contact. A later non-operand tree is wired as its own power-flow path.
                if (inputs[i] is IBoxTreeOperand && i > 0)
                {
                    IOperand operand = ((IBoxTreeOperand)inputs[i]).Operand;
                    point = new ConnectionPointIn(null, new Expression(operand != null && operand.OperandExpr != null ? operand.OperandExpr : string.Empty), null, null);
                }
                else
                {
                    // Every wired input begins at the block's own feed, not at the end of the
                    // input visited before it.
                    _feeding = start;
                    if (inputs[i] != null)
                    {
                        inputs[i].Visit(this);
                    }
                    point = FeedingPoint();
                }
                // An input with no matching name gets an empty formal parameter.
                inputVariables.Add(new BoxInputVariable(null, i < inputNames.Length ? inputNames[i] : string.Empty, false, EdgeModifier.None, StorageModifier.None, false, point));
            }
            LList<BoxOutputVariable> outputVariables = new LList<BoxOutputVariable>();
            string[] outputNames = ibtb.OutputParams != null && ibtb.OutputParams.Names != null ? ibtb.OutputParams.Names : new string[0];
            IOperand[] outputs = ibtb.Outputs != null && ibtb.Outputs.List != null ? ibtb.Outputs.List : new IOperand[0];
            // The number of outputs comes from the names. A name with no matching operand gets a
            // null expression.
            for (int i = 0; i < outputNames.Length; i++)
            {
                string stExpression = i < outputs.Length && outputs[i] != null ? outputs[i].OperandExpr : null;
                outputVariables.Add(new BoxOutputVariable(null, outputNames[i], false, EdgeModifier.None, StorageModifier.None, false,
                    new ConnectionPointOut(null, stExpression, null, null, null, false)));
            }
            ulong nLocalId = _ld.UniqueIdGenerator.GetNextLocalId();
            string stInstance = ibtb.Instance != null ? ibtb.Instance.OperandExpr : null;
            // The block is created after its inputs, so its id is higher than the ids of the
            // objects that feed it.
            Block block = new Block(null, null, null, nLocalId, 0, 0, null, 0, inputVariables, null, outputVariables, ibtb.BoxType, stInstance);
            _ld.UniqueIdGenerator.AddGob(block);
            // Power continues from the first output's formal parameter; a block with no outputs
            // continues with a null parameter.
            Feed(nLocalId, outputNames.Length > 0 ? outputNames[0] : null);
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            // Visiting the value first leaves _feeding at the end of its power path, where the
            // outputs attach.
            if (ibta.RValue != null)
            {
                ibta.RValue.Visit(this);
            }
            IOperand[] outputs = ibta.Outputs != null && ibta.Outputs.List != null ? ibta.Outputs.List : new IOperand[0];
            // _feeding is not changed inside this loop, so every output is fed from the same
            // connections and the outputs are drawn as parallel coils.
            foreach (IOperand output in outputs)
            {
                if (output == null)
                {
                    continue;
                }
                ulong nLocalId = _ld.UniqueIdGenerator.GetNextLocalId();
                IFlags flags = output.Flags;
                GraphicalObjectBase gob;
                // Jump is checked before Return, and both are checked before an ordinary coil.
                if (flags != null && flags.Jump)
                {
                    gob = new Jump(null, null, null, nLocalId, 0, 0, null, 0, FeedingPoint(), output.OperandExpr);
                }
                else if (flags != null && flags.Return)
                {
                    gob = new Return(null, null, null, nLocalId, 0, 0, null, 0, FeedingPoint());
                }
                else
                {
                    gob = new Coil(null, null, null, nLocalId, 0, 0, null, FeedingPoint(), null, output.OperandExpr, Storage(flags), Negated(flags));
                }
                _ld.UniqueIdGenerator.AddGob(gob);
            }
        }

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // Only the input is walked, so its objects are created and _feeding is left at the end
            // of its path.
            if (ibtdm.Input != null)
            {
                ibtdm.Input.Visit(this);
            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }
    }
}
