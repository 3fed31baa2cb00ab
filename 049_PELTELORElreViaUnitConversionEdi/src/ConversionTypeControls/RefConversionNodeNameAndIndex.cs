/*
 * Stores a fixed copy of two values read from a SwitchableConversionNode when this object is
 * built: the node's current entry id and the index the node reports for itself. A null node throws
 * ArgumentNullException.
 */
using System;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
        
    public class RefConversionNodeNameAndIndex
    {
        #region private Member
        private int _EntryIndex;
        private int _iIndex;
        #endregion private Member

        #region Ctor
        public RefConversionNodeNameAndIndex(SwitchableConversionNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            _EntryIndex = node.GetCurrentIndex;
            // The node computes its own index by being passed to its own GetIndex.
            _iIndex = node.GetIndex(node);
        }
        #endregion Ctor

        #region properties
        public int EntryId
        {
            get { return _EntryIndex; }
        }
        public int Index
        {
            get { return _iIndex; }
        }
        #endregion properties
    }
}
