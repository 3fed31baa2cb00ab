using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NWLObject;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Abstract base class for all NWL checkers.
    /// </summary>
    internal abstract class AbstractNWLChecker : INWLChecker
    {
        #region Public Methods
        /// <inheritdoc/>
        public virtual void Initialize(CheckingOptions options)
        {
            // Only this method sets the flag back to true. A checker reused without calling
            // Initialize keeps any earlier failure.
            _bCorrect = true;
            _options = options;
        }

        /// <inheritdoc/>
        public bool Check(IBoxTree ibt)
        {
            // Start check by visiting tree.
            ibt.Visit(this);
            // The result covers every failure since Initialize, not only this tree. Once any node
            // sets the flag to false, it stays false.
            return _bCorrect;
        }

        /// <inheritdoc/>
        public bool Check(INetwork inw)
        {
            // Start check by accepting network.
            (inw as INetwork4).Accept(this);
            // The network must also implement INetwork4. Otherwise the cast yields null and Accept
            // throws.
            return _bCorrect;
        }

        /// <inheritdoc/>
        public bool Check(INWLImplementationObject2 implObj)
        {
            // Start check by accepting implementation object.
            implObj.Accept(this);
            return _bCorrect;
        }
        #endregion

        #region INWLItemVisitor  Members

        /// <inheritdoc/>
        public void Visit(INWLImplementationObject impl)
        {
            // Check for null references.
            if (impl == null)
            {
                _bCorrect = false;
                return;
            }

            // Process implementation object.
            Process(impl);

            // Check if an error occured.
            if (!_bCorrect)
            {
                // Process runs before the children, so a failure here skips all networks. Every
                // visit below follows the same pre-order pattern.
                return;
            }

            // Visit all networks.
            for (int i = 0; i < impl.NetworkList.Length; i++)
            {
                // The loop does not stop after a failing network. Each later Visit still calls
                // Process before it tests the flag.
                INetwork inw = impl.GetNetwork(i);
                (inw as INetwork4).Accept(this);
            }
        }

        /// <inheritdoc/>
        public void Visit(INetwork inw)
        {
            // Check for null references.
            if (inw == null)
            {
                _bCorrect = false;
                return;
            }

            // Process network.
            Process(inw);

            // Check if an error occured.
            if (!_bCorrect)
            {
                return;
            }

            // Check if IL is active
            INetworkWithIL nwil = inw as INetworkWithIL;    
            // A network in IL mode is checked only through its IL lines and their operands, and
            // its box trees are not visited. A network that is not INetworkWithIL always takes the
            // tree path.
            if(nwil!= null && nwil.ILActive)
            {
                // visit IL lines
                for(int j = 0; j < nwil.ILLineCount; j++)
                {
                    IILStatement il = nwil.GetILLine(j);
                    this.Visit(il);
                }
            }
            else
            {
                // Visit tree or splitpoint at all networkpositions.
                for (int i = 0; i < inw.NetworkItemCount; i++)
                {
                    // Each position holds either a tree or a split point. Split points are not
                    // processed, so they play no part in the check.
                    IBoxTree ibt = inw.GetTree(i);
                    if (ibt != null)
                    {
                        ibt.Visit(this);
                    }
                    else
                    {
                        ISplitPoint isp = inw.GetSplitPoint(i);
                    }
                }
            }
        }
        /// <inheritdoc/>
        public void Visit(IILStatement iILStatement)
        {
            // Check for null references.
            if (iILStatement == null)
            {
                _bCorrect = false;
                return;
            }

            // Process IL line.
            Process(iILStatement);

            // Check if an error occured.
            if (!_bCorrect)
            {
                // A null operand on the line fails the check in Visit(IOperand).
                return;
            }

            // visit operand
            this.Visit(iILStatement.Operand);
        }
        /// <inheritdoc/>
        public void Visit(IOperand iop)
        {
            // Check for null references.
            if (iop == null)
            {
                _bCorrect = false;
                return;
            }

            // Process operand
            Process(iop);
        }
        #endregion

        #region IBoxTreeVisitor  Members

        /// <inheritdoc/>
        public void Visit(IBoxTreeTerminator ibtt)
        {
            // Check for null references.
            if (ibtt == null)
            {
                _bCorrect = false;
                return;
            }

            // Process terminator.
            Process(ibtt);
        }

        /// <inheritdoc/>
        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // Check for null references.
            if (ibtdm == null)
            {
                _bCorrect = false;
                return;
            }

            // Process demux.
            Process(ibtdm);

            // Check if an error occured.
            if (!_bCorrect)
            {
                return;
            }

            // Visit input if properly initialized.
            if (ibtdm.Input != null)
            {
                // A demux without input is accepted, and then only the demux itself is processed.
                ibtdm.Input.Visit(this);
            }
        }

        /// <inheritdoc/>
        public void VisitMux(IBoxTreeMux ibtm)
        {
            // Check for null references.
            if (ibtm == null)
            {
                _bCorrect = false;
                return;
            }

            // Process mux.
            Process(ibtm);
        }

        /// <inheritdoc/>
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            // Check for null references.
            if (ibto == null)
            {
                _bCorrect = false;
                return;
            }

            // Process operand.
            Process(ibto);

            // Check if an error occured.
            if (!_bCorrect)
            {
                return;
            }

            // Visit underlying operand.            
            Visit(ibto.Operand);
        }


        /// <inheritdoc/>
        public void VisitBox(IBoxTreeBox ibtb)
        {
            // Check for null references.
            if (ibtb == null)
            {
                _bCorrect = false;
                return;
            }

            // Process box.
            Process(ibtb);

            // Check if an error occured.
            if (!_bCorrect)
            {
                return;
            }

            // Visit all input items.
            foreach (IBoxTree ibt in ibtb.InputItemList)
            {
                // A null input item fails the check. The remaining inputs, outputs and instance
                // are then skipped.
                if (ibt != null)
                {
                    ibt.Visit(this);
                }
                else
                {
                    // Improper tree encountered, stop check.
                    _bCorrect = false;
                    return;
                }
            }

            // Visit all output operands.
            foreach (IOperand iop in ibtb.Outputs.List)
            {
                // Unlike inputs, empty output slots are allowed and are skipped without failing.
                if (iop != null)
                {
                    this.Visit(iop);
                }
            }

            // Visit function block instance if applicable.
            if (ibtb.Instance != null)
            {
                // The function block instance is processed as an ordinary operand.
                this.Visit(ibtb.Instance);
            }
        }

        /// <inheritdoc/>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            // Check for null references.
            if (ibta == null)
            {
                _bCorrect = false;
                return;
            }

            // Process assignment.
            Process(ibta);

            // Check if an error occured.
            if (!_bCorrect)
            {
                return;
            }

            // Visit right hand side.
            if (ibta.RValue != null)
            {
                // An assignment must have a right-hand side. With a null one the check fails and
                // the outputs are not visited.
                ibta.RValue.Visit(this);
            }
            else
            {
                _bCorrect = false;
                return;
            }

            // Visit left hand side if properly initialized.
            if (ibta.Outputs.List != null)
            {
                // A null list is tolerated, but a null entry in it reaches Visit(IOperand) and
                // fails the check.
                foreach (IOperand iop in ibta.Outputs.List)
                {
                    this.Visit(iop);
                }
            }
        }

        /// <inheritdoc/>
        public void Visit(IBoxTreeParallel ibtp)
        {
            // Check for null references.
            if (ibtp == null)
            {
                _bCorrect = false;
                return;
            }

            // Process parallel.
            Process(ibtp);

            // Check if an error occured.
            if (!_bCorrect)
            {
                return;
            }

            // Visit input if properly initialized.
            if (ibtp.Input != null)
            {
                // A parallel box may lack an input, but every branch must be present. The first
                // null branch fails the check and ends the loop.
                ibtp.Input.Visit(this);
            }

            // Visit all branches.
            foreach (IBoxTree ibt in ibtp.Trees)
            {
                if (ibt == null)
                {
                    _bCorrect = false;
                    break;
                }
                else
                {
                    ibt.Visit(this);
                }
            }
        }
        #endregion

        #region Abstract functions of INWLItemVisitor

        /// <summary>
        /// Processs an imlementation object.
        /// </summary>
        /// <param name="impl">The implementation object to process.</param>
        protected virtual void Process(INWLImplementationObject impl)
        {
            // No specific functionality in this abstract check.
        }

        /// <summary>
        /// Process a network.
        /// </summary>
        /// <param name="inw">The network to process</param>
        protected virtual void Process(INetwork inw)
        {
            // No specific functionality in this abstract check.
        }
        #endregion

        #region Abstract functions of IBoxTreeVisitor

        /// <summary>
        /// Process a teriminator
        /// </summary>
        /// <param name="ibtt">The terminator to process.</param>
        protected virtual void Process(IBoxTreeTerminator ibtt)
        {
            // No specific functionality in this abstract check.
        }

        /// <summary>
        /// Process a demux box.
        /// </summary>
        /// <param name="ibtdm">The demux to process.</param>
        protected virtual void Process(IBoxTreeDemux ibtdm)
        {
            // No specific functionality in this abstract check.
        }

        /// <summary>
        /// Process a mux
        /// </summary>
        /// <param name="ibtm">The mux to process.</param>
        protected virtual void Process(IBoxTreeMux ibtm)
        {
            // No specific functionality in this abstract check.
        }

        /// <summary>
        /// Process an operand box.
        /// </summary>
        /// <param name="ibto">The operand box to process.</param>
        protected virtual void Process(IBoxTreeOperand ibto)
        {
            // No specific functionality in this abstract check.
        }

        /// <summary>
        /// Process a block call box.
        /// </summary>
        /// <param name="ibtb">The block call box to process.</param>
        protected virtual void Process(IBoxTreeBox ibtb)
        {
            // No specific functionality in this abstract check.
        }

        /// <summary>
        /// Process an assignment box.
        /// </summary>
        /// <param name="ibta">The assignment box to process.</param>
        protected virtual void Process(IBoxTreeAssign ibta)
        {
            // No specific functionality in this abstract check.
        }

        /// <summary>
        /// Process a parallel box.
        /// </summary>
        /// <param name="ibtp">The parallel box to process.</param>
        protected virtual void Process(IBoxTreeParallel ibtp)
        {
            // No specific functionality in this abstract check.
        }
        #endregion

        #region Abstract functions of IItemVisitor and NetworkWithIL
        /// <summary>
        /// Process an IL statement
        /// </summary>
        /// <param name="iILStatement">The IL statement to processs.</param>
        protected virtual void Process(IILStatement iILStatement)
        {
            // No specific functionality in this abstract check.
        }/// <summary>
         /// Process an operand
         /// </summary>
         /// <param name="iop">The Operand to process.</param>
        protected virtual void Process(IOperand iop)
        {
            // No specific functionality in this abstract check.
        }
        #endregion

        #region Member variables
        /// <summary>
        /// Flag to indicate whether network is properly initialized.
        /// </summary>
        protected bool _bCorrect;

        /// <summary>
        /// Extra options of the checker.
        /// </summary>
        protected CheckingOptions _options;
        #endregion
    }
}
