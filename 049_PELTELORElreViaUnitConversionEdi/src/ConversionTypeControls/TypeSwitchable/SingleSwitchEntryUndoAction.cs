/*
 * Base for undo actions that act on one switchable entry under a parent table node. Both
 * constructors reject null arguments and store the parent node. The node-based constructor copies
 * the node's current name and condition into the entry that the field initializer creates. Later
 * edits to the node therefore don't change that copy. The entry-based constructor replaces that
 * entry with the caller's object and holds it by reference.
 */
using System;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable
{
    public abstract class SingleSwitchEntryUndoAction : AbstractUndoAction
    {
        #region ----Ctor---
        protected SingleSwitchEntryUndoAction(TypeSwitchableControl control, SwitchableConversionNode node, ConversionTableNode parentNode)
            : base(control)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }
            _ParentNode = parentNode;
            // Only the name and condition are copied here. The entry id keeps whatever value the
            // created instance starts with.
            _RefConversion.RefConversionName = node.GetCurrentName;
            _RefConversion.SwitchConditionValue = node.GetCurrentCondSetting;
        }
        protected SingleSwitchEntryUndoAction(TypeSwitchableControl control, ISwitchableTypeEntry switchEntry, ConversionTableNode parentNode)
            : base(control)
        {
            if (switchEntry == null)
            {
                throw new ArgumentNullException("switchEntry");
            }
            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }
            _ParentNode = parentNode;
            _RefConversion = switchEntry;
        }
        #endregion ----Ctor---
        protected ISwitchableTypeEntry RefConversion { get { return _RefConversion; } }
        protected ConversionTableNode ParentNode { get { return _ParentNode; } }
        #region Members
        private ConversionTableNode _ParentNode;
        /// <summary>
        /// Field initializers run before the constructor body, so this instance already exists when
        /// the node-based constructor fills it. The entry-based constructor discards it.
        /// </summary>
        private ISwitchableTypeEntry _RefConversion = (ISwitchableTypeEntry)ComponentManager.Singleton.CreateInstance(Guids.SwitchableTypeBaseObject);
        #endregion Members
    }
}
