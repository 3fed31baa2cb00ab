using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Performs a general check upon a tree.
    /// </summary>
    [TypeGuid("{EEF6A9E6-AC19-4CD9-A857-3AA854BBA421}")]
    internal class GeneralNWLChecker : AbstractNWLChecker
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public GeneralNWLChecker()
        {
        }

        /// <inheritdoc/>
        public override void Initialize(CheckingOptions options)
        {
            // The id list is rebuilt on every Initialize, so ids from an earlier check never count
            // as duplicates.
            base.Initialize(options);
            _ids = new LList<long>();
        }

        # region Private functions

        /// <summary>
        /// Checks if the id has already been used.
        /// </summary>
        /// <param name="item">The NWLItem to check.</param>
        private void CheckId(INWLItem item)
        {
            // With AllowNoIds, -1 marks an item without an id and may repeat. Without that option,
            // -1 is an ordinary id, and a second item with -1 fails.
            if (item.Id == -1 && (_options & CheckingOptions.AllowNoIds) > 0)
            {
                // Allow multiple occurences of '-1' as id.
                return;
            }

            // Ids must be unique across everything visited in one check. For an implementation
            // object that means across all its networks, not per network.
            if (_ids.Contains(item.Id))
            {
                // Id is already used, incorrect.
                _bCorrect = false;
            }
            else
            {
                // Add id.
                _ids.Add(item.Id);
            }
        }
        # endregion

        #region INWLItemVisitor  Members

        /// <inheritdoc/>
        protected override void Process(INWLImplementationObject impl)
        {
            //Nothing to do
        }

        /// <inheritdoc/>
        protected override void Process(INetwork inw)
        {
            // Networks are the outermost items whose ids are recorded. The implementation object's
            // own id is not checked.
            CheckId(inw);
        }
        #endregion

        #region IBoxTreeVisitor  Members

        /// <inheritdoc/>
        protected override void Process(IBoxTreeTerminator ibtt)
        {
            CheckId(ibtt);
        }

        /// <inheritdoc/>
        protected override void Process(IBoxTreeDemux ibtdm)
        {
            CheckId(ibtdm);
        }

        /// <inheritdoc/>
        protected override void Process(IBoxTreeMux ibtm)
        {
            CheckId(ibtm);
        }

        /// <inheritdoc/>
        protected override void Process(IBoxTreeOperand ibto)
        {
            CheckId(ibto);
        }

        /// <inheritdoc/>
        protected override void Process(IBoxTreeBox ibtb)
        {
            CheckId(ibtb);
        }

        /// <inheritdoc/>
        protected override void Process(IBoxTreeAssign ibta)
        {
            CheckId(ibta);
        }

        /// <inheritdoc/>
        protected override void Process(IBoxTreeParallel ibtp)
        {
            CheckId(ibtp);
        }

        #endregion

        /// <inheritdoc/>
        protected override void Process(IILStatement iILStatement)
        {
            this.CheckId(iILStatement);
        }

        /// <inheritdoc/>
        protected override void Process(IOperand iop)
        {
            this.CheckId(iop);
        }

        #region Member variables
        /// <summary>
        /// List of all ids occuring in tree.
        /// </summary>
        private LList<long> _ids;
        #endregion
    }
}
