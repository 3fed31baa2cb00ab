/*
 * A leaf row of the tree table that shows a fixed name in column 0 and a text value in column 1.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
    /// <summary>
    /// Node for name/value pair
    /// </summary>
    class DiagNode : AbstractTreeNode
    {
        private String name;
        /// <summary>
        /// The value field is internal, so other code in the assembly can change what column 1
        /// shows.
        /// </summary>
        internal String value;

        public DiagNode(String name, String value, ITreeTableModel treeTableModel, ITreeTableNode parent)
            : base(treeTableModel, parent)
        {
            this.name = name;
            this.value = value;
        }

        public override object GetValue(int nColumnIndex)
        {
            // Any column other than 0 or 1 shows an empty string instead of throwing.
            switch (nColumnIndex)
            {
                case 0:
                    return name;
                case 1:
                    return value;
                default:
                    return String.Empty;
            }
        }

        public override void SetValue(int nColumnIndex, object value)
        {

        }
    }
}
