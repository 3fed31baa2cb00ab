/*
 * Read-only leaf row that shows one SDOParameter in a tree table: name, count, datatype and object
 * index. GetValue maps a column number to the matching field and formats the index in hexadecimal
 * through the language model manager's IEC converter. The node has no children and no parent,
 * reports every cell as not editable and rejects SetValue.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    class SDOParameterSelectNode : ITreeTableNode
    {
        /// <summary>
        /// Column numbers run from 0 to 3 in the order name, count, datatype, index; GetValue
        /// throws ArgumentOutOfRangeException for any other number.
        /// </summary>
        private const int COLUMN_RANGENAME = 0;
        private const int COLUMN_COUNT = COLUMN_RANGENAME + 1;
        private const int COLUMN_DATATYPE = COLUMN_COUNT + 1;
        private const int COLUMN_INDEX = COLUMN_DATATYPE + 1;
        private SDOParameter    _node;
        private SDOParameterSelectModel _model;

        public SDOParameter ItemData
        {
            get { return _node; }
        }

        public SDOParameterSelectNode(SDOParameter item, SDOParameterSelectModel model)
        {
            _node                   = item;
            _model                  = model;
        }

    #region ITreeTableNode Members
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMN_RANGENAME:
                    return _node.stRangeName;
                case COLUMN_COUNT:
                    return _node.nCount;
                case COLUMN_DATATYPE:
                    return _node.stDatatype;
                case COLUMN_INDEX:
                    // The converter is fetched anew on each request for this column rather than
                    // kept in the node.
                    IConverterToIEC converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                    return converter.GetInteger(_node.uiIndex, TypeClass.UInt);
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public int ChildCount
        {
            get { return 0; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // Throws for every column, which matches IsEditable returning false for all of them.
            throw new InvalidOperationException("This cell is read-only.");
        }

        /// <summary>
        /// Always returns 0, since the node has no children to look up.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return 0;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return null;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }
    #endregion
    }
}
