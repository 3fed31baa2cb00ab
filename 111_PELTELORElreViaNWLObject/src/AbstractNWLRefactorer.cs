using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Traverses the inline code and performs changes due to refactoring operations like Rename.
    /// Hint: Although a INWLItemVisitorVeto which allows to veto child items could be used, no implementation is given. Because every item has to checked if changes are required and veto extension doesn't improve performance.
    /// </summary>
    internal abstract class AbstractNWLRefactorer : INWLItemVisitor2, IBoxTreeVisitor4
    {
        /// <summary>
        /// A snaphot of the references which could be maybe changed (performance reason).
        /// </summary>
        protected System.Collections.Generic.IDictionary<long, PELTELOR.ElreVia.Refactoring.ICrossRefCollection> _dict;

        /// <summary>
        /// True when changes took place.
        /// </summary>
        protected bool _bModified;

        /// <summary>
        /// Is true when traversing IL code or when the compiler version is older than 3.5.1.0; then a text position shifted by one char may be accepted.
        /// </summary>
        protected bool _bTextualLanguageModel;

        /// <summary>
        /// Initalizes a new instance.
        /// </summary>
        /// <param name="dict">The references which could be maybe changed (performance reason).</param>
        public AbstractNWLRefactorer(IDictionary<long, PELTELOR.ElreVia.Refactoring.ICrossRefCollection> dict)
        {
            // The dictionary is shared with the caller, not copied, and items are looked up in it
            // by their Id.
            _dict = dict;

            if ((Version)Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_5_1_0)
            {
                // new decision to set once initially
                _bTextualLanguageModel = true;
            }
        }

        /// <summary>
        /// True when changes took place.
        /// </summary>
        public bool Modified { get { return _bModified; } }

        /// <summary>
        /// Don't call it directly, use impl.Accept(this).
        /// </summary>
        /// <param name="impl">The visited implementation object.</param>
        public void Visit(INWLImplementationObject impl)
        {
            if (impl == null)
            {
                throw new ArgumentNullException("impl");
            }
            // The implementation is processed before any of its networks, so a subclass sees it
            // first.
            Process(impl);
            for (int i = 0; i < impl.NetworkList.Length; i++)
            {
                var network = impl.GetNetwork(i);
                (network as INetwork4).Accept((INWLItemVisitor)this);
            }
        }

        /// <summary>
        /// Don't call it directly, use inw.Accept(this).
        /// </summary>
        /// <param name="inw">The visited network object.</param>
        public void Visit(INetwork inw)
        {
            if (inw == null)
            {
                throw new ArgumentNullException("inw");
            }
            // An out-commented network is skipped whole: neither the network nor any item in it is
            // processed, so names inside it stay unchanged.
            if (inw.OutCommented)
            {
                return;// vetoed
            }
            // The flag is saved here and restored at the end, so setting it for one IL network
            // does not carry over to the next graphical network.
            bool backup = _bTextualLanguageModel;
            Process(inw);
            INetworkWithIL iNetworkWithIL = inw as INetworkWithIL;
            // A network is traversed either as IL lines or as box trees, never both; while IL is
            // active the trees are not visited.
            if (iNetworkWithIL != null && iNetworkWithIL.ILActive)
            {
                _bTextualLanguageModel = true; // nested IL statements: brackets do nested not text shifting; ST code could use structured text shifting
                for (int i = 0; i < iNetworkWithIL.ILLineCount; i++)
                {
                    var ilLine = iNetworkWithIL.GetILLine(i);
                    Visit(ilLine);
                }
            }
            else
            {
                for (int i = 0; i < inw.NetworkItemCount; i++)
                {
                    var box = inw.GetTree(i);
                    if (box != null)
                    {
                        box.Visit((IBoxTreeVisitor)this);
                    }
                    else
                    {
                        inw.GetSplitPoint(i);
                    }
                }
            }
            _bTextualLanguageModel = backup;
        }

        /// <summary>
        /// Don't call it directly, use iLOp.Accept(this).
        /// </summary>
        /// <param name="iILStatement">The visited IL implementation object.</param>
        public void Visit(IILStatement iILStatement)
        {
            if (iILStatement == null)
            {
                throw new ArgumentNullException("iILStatement");
            }
            // The statement is processed before its operand. A null Operand makes Visit(IOperand)
            // throw ArgumentNullException.
            Process(iILStatement);
            Visit(iILStatement.Operand);
        }

        /// <summary>
        /// Don't call it directly, use iop.Accept(this).
        /// </summary>
        /// <param name="iop">The visited operand.</param>
        public void Visit(IOperand iop)
        {
            if (iop == null)
            {
                throw new ArgumentNullException("iop");
            }
            Process(iop);
        }

        /// <summary>
        /// Don't call it directly, use ibtt.Visit(this).
        /// </summary>
        /// <param name="ibtt">The visited box terminator.</param>
        public void Visit(IBoxTreeTerminator ibtt)
        {
            if (ibtt == null)
            {
                throw new ArgumentNullException("ibtt");
            }
            Process(ibtt);
        }

        /// <summary>
        /// Don't call it directly, use ibtdm.Visit(this).
        /// </summary>
        /// <param name="ibtdm">The visited EN demultiplexer.</param>
        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            if (ibtdm == null)
            {
                throw new ArgumentNullException("ibtdm");
            }
            Process(ibtdm);
            if (ibtdm.Input != null)
            {
                ibtdm.Input.Visit((IBoxTreeVisitor)this);
            }
        }

        /// <summary>
        /// Don't call it directly, use ibtm.VisitMux(this).
        /// </summary>
        /// <param name="ibtm">The visited EN multiplexer.</param>
        public void VisitMux(IBoxTreeMux ibtm)
        {
            if (ibtm == null)
            {
                throw new ArgumentNullException("ibtm");
            }
            Process(ibtm);
        }

        /// <summary>
        /// Don't call it directly, use ibto.Visit(this).
        /// </summary>
        /// <param name="ibto">The visited operand.</param>
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            if (ibto == null)
            {
                throw new ArgumentNullException("ibto");
            }
            Process(ibto);
            Visit(ibto.Operand);
        }

        /// <summary>
        /// Don't call it directly, use ibtb.Visit(this).
        /// </summary>
        /// <param name="ibtb">The visited box.</param>
        public void VisitBox(IBoxTreeBox ibtb)
        {
            if (ibtb == null)
            {
                throw new ArgumentNullException("ibtb");
            }
            // The order is the box first, then input subtrees, then outputs, then the instance, so
            // a subclass sees the box before any operand under it.
            Process(ibtb);
            foreach (var item in ibtb.InputItemList)
            {
                if (item != null)
                {
                    item.Visit((IBoxTreeVisitor)this);
                }
            }
            // Unconnected output slots are null and are skipped.
            foreach (var item in ibtb.Outputs.List)
            {
                if (item != null)
                {
                    Visit(item);
                }
            }
            if (ibtb.Instance != null)
            {
                Visit(ibtb.Instance);
            }
        }

        /// <summary>
        /// Don't call it directly, use ibta.Visit(this).
        /// </summary>
        /// <param name="ibta">The visited assignment box.</param>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            if (ibta == null)
            {
                throw new ArgumentNullException("ibta");
            }
            Process(ibta);
            if (ibta.RValue != null)
            {
                ibta.RValue.Visit((IBoxTreeVisitor)this);
            }
            // A null list is skipped, but every entry in it must be non-null, because
            // Visit(IOperand) throws on null.
            if (ibta.Outputs.List != null)
            {
                foreach (var op in ibta.Outputs.List)
                {
                    Visit(op);
                }
            }
        }

        /// <summary>
        /// Don't call it directly, use ibtp.Visit(this).
        /// </summary>
        /// <param name="ibtp">The visited parallel split.</param>
        public void Visit(IBoxTreeParallel ibtp)
        {
            if (ibtp == null)
            {
                throw new ArgumentNullException("ibtp");
            }
            Process(ibtp);
            if (ibtp.Input != null)
            {
                ibtp.Input.Visit((IBoxTreeVisitor)this);
            }
            // Every tree in Trees must be non-null; only Input is checked for null.
            foreach (var tree in ibtp.Trees)
            {
                tree.Visit((IBoxTreeVisitor)this);
            }
        }

        #region Virtual methods do nothing by default in order that children can change only what they want to change

        /// <summary>
        /// Called when a NWL implementation object is visited.
        /// </summary>
        /// <param name="impl">The visited NWL implementation object.</param>
        protected virtual void Process(INWLImplementationObject impl)
        { }

        /// <summary>
        /// Called when a network is visited.
        /// </summary>
        /// <param name="inw">The visited network.</param>
        protected virtual void Process(INetwork inw)
        { }

        /// <summary>
        /// Called when a box tree terminator is visited.
        /// </summary>
        /// <param name="ibtt">The visited box tree terminator.</param>
        protected virtual void Process(IBoxTreeTerminator ibtt)
        { }

        /// <summary>
        /// Called when a box tree demultiplexer is visited.
        /// </summary>
        /// <param name="ibtdm">The visited box tree demultiplexer.</param>
        protected virtual void Process(IBoxTreeDemux ibtdm)
        { }

        /// <summary>
        /// Called when a box tree multiplexer is visited.
        /// </summary>
        /// <param name="ibtm">The visited box tree multiplexer.</param>
        protected virtual void Process(IBoxTreeMux ibtm)
        { }

        /// <summary>
        /// Called when a box tree operand is visited.
        /// </summary>
        /// <param name="ibto">The visited box tree operand.</param>
        protected virtual void Process(IBoxTreeOperand ibto)
        { }

        /// <summary>
        /// Called when a box tree box is visited.
        /// </summary>
        /// <param name="ibtb">The visited box tree box.</param>
        protected virtual void Process(IBoxTreeBox ibtb)
        { }

        /// <summary>
        /// Called when a assignment box tree is visited.
        /// </summary>
        /// <param name="ibta">The visited assignment box tree.</param>
        protected virtual void Process(IBoxTreeAssign ibta)
        { }

        /// <summary>
        /// Called when an IL statement is visited.
        /// </summary>
        /// <param name="iILStatement">The visited IL statement.</param>
        protected virtual void Process(IILStatement iILStatement)
        { }

        /// <summary>
        /// Called when a NWL item (operand) is visited.
        /// </summary>
        /// <param name="iop">The visited NWL item (operand).</param>
        protected virtual void Process(IOperand iop)
        { }

        /// <summary>
        /// Called when a box tree parallel split is visited.
        /// </summary>
        /// <param name="ibtp">The visited parallel split.</param>
        protected virtual void Process(IBoxTreeParallel ibtp)
        {}

        #endregion Virtual methods do nothing by default in order that children can change only what they want to change
    }
}
