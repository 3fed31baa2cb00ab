using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem.Table.Merge
{
    /// <summary>
    /// Represents an action to execute a read of the column template settings from
    /// the GenericVisualElem.
    /// </summary>
    sealed class ColumnTemplateReadAction : VisualElem.Table.VisualEditActions.AbstractColumnAction
    {
        #region Fields
        private int _iSourceIndex;
        #endregion

        #region Construction
        internal ColumnTemplateReadAction(int iSourceIndex)
        {
            _iSourceIndex = iSourceIndex;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Execute the read action by reading the template configuration from the
        /// template subelement.
        /// </summary>
        /// <param name="owner">The template subelement of the source column.</param>
        /// <param name="columnConfiguration">The column configuration.</param>
        /// <param name="newSubelements">Hashtable with new subelements.</param>
        /// <returns>The configuration of the source column.</returns>
        public override VisualElem.Table.VisualEditActions.ColumnConfiguration Execute(GenericVisualElem owner, VisualElem.Table.VisualEditActions.ColumnConfiguration columnConfiguration, System.Collections.Hashtable newSubelements)
        {
            // Read configuration elements from local column index
            VisualElem.Table.VisualEditActions.ColumnConfiguration retVal = new VisualElem.Table.VisualEditActions.ColumnConfiguration(_iSourceIndex);
            // The owner here is the template subelement, and every root node of its description
            // tree is read. The cut length of 0 keeps paths as CompletePath yields them. The
            // source index only labels the returned configuration.
            ITypeNode[] aTypeNodesRoot = owner.DescriptionTree.TypeNodes;
            if (aTypeNodesRoot != null && aTypeNodesRoot.Length > 0)
            {
                for (int iNodeNo = 0; iNodeNo < aTypeNodesRoot.Length; iNodeNo++)
                {
                    ReadConfiguration(aTypeNodesRoot[iNodeNo], owner, retVal, 0);
                }
            }
            return retVal;
        }

        public override string ToString()
        {
            return "ColumnTemplateReadAction";
        }
        #endregion
    }
}
