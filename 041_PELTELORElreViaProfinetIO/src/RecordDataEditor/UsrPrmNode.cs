/*
 * Shows one leaf row of a record-parameter tree table. The row holds the entry's label, its
 * current value decoded from the record bytes, its data type, byte and bit position, default value
 * and allowed values. The constructor looks up a tooltip once, but the value cells are worked out
 * again on every read, using the model's Symbolic flag. Only the value column can be edited.
 * SetValue and UpdateValue report changes through the shared model rather than storing anything in
 * the node.
 */
using System;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ProfinetIO.Data;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
    internal class UsrPrmNode : ITreeTableNode
    {
        private RecordDataRefT _recordDataRef;
        private ISO15745Profile _gsd;
        private PNIOUsrPrmTreeModel _model;
        private RecordData _recordData;
        string tooltip = null;

        public RecordDataRefT RecordDataRef
        {
            get { return _recordDataRef; }
        }

        public ISO15745Profile Gsd
        {
            get { return _gsd; }
        }

        internal PNIOUsrPrmTreeModel Model
        {
            get { return _model; }
        }

        internal RecordData RecordData
        {
            get { return _recordData; }
        }

        public UsrPrmNode(PNIOUsrPrmTreeModel model, RecordDataRefT recordDataRef, ISO15745Profile gsd, RecordData recordData)
        {
            _recordDataRef = recordDataRef;
            _gsd = gsd;
            _model = model;
            _recordData = recordData;
            // The tooltip is set only when the entry names a value item and that item has help
            // text; otherwise it stays null.
            if (recordDataRef.ValueItemTarget != null)
            {
                ValueItemT valueItemT = gsd.GetValueItem(recordDataRef.ValueItemTarget);
                if (valueItemT != null && valueItemT.Help != null)
                    this.Tooltip = gsd.GetExternalText(valueItemT.Help.TextId);
            }
        }

        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value; }
        }

        public int ChildCount
        {
            // This is a leaf, so it always has zero children: GetChild throws and GetIndex returns
            // -1 for any node.
            get { return 0; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new InvalidOperationException("No children are defined for this kind of node");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            // The columns are: 0 label, 1 current value, 2 data type, 3 byte offset, 4 bit offset,
            // 5 bit length, 6 default, 7 allowed values; any other index gives null.
            switch (nColumnIndex)
            {
                case 0:
                    return _gsd.GetExternalText(_recordDataRef.TextId);

                case 1:
                    return GetValue();

                case 2:
                    return _recordDataRef.DataType.ToString();

                case 3:
                    return _recordDataRef.ByteOffset.ToString();

                case 4:
                    // Bit offset and bit length mean something only for Bit and BitArea entries,
                    // so other types show empty cells in columns 4 and 5.
                    if (_recordDataRef.DataType == RefTypeEnumT.BitArea || _recordDataRef.DataType == RefTypeEnumT.Bit)
                        return _recordDataRef.BitOffset.ToString();
                    return string.Empty;

                case 5:
                    if (_recordDataRef.DataType == RefTypeEnumT.BitArea || _recordDataRef.DataType == RefTypeEnumT.Bit)
                        return _recordDataRef.BitLength.ToString();
                    return string.Empty;

                case 6:
                    return GetDefaultValue();

                case 7:
                    if (_recordDataRef.AllowedValues != null)
                        return _recordDataRef.AllowedValues.ToString();
                    return string.Empty;

                default:
                    return null;
            }
        }

        /// <summary>
        /// The value is decoded from RecordData.data at this entry's offsets on every call, with
        /// nothing cached, so it always reflects the current bytes.
        /// </summary>
        private object GetValue()
        {
            ValueEncoder encoder = new ValueEncoder(RecordData.data);
            DataRef dataRef = DataRef.Create(RecordDataRef);
            ValueFormatter decoder = new ValueFormatter(_gsd);
            decoder.SymbolicValues = _model.Symbolic;
            object result = decoder.FormatIEC(dataRef, encoder);
            return result;
        }

        private object GetDefaultValue()
        {
            DataRef dataRef = DataRef.Create(RecordDataRef);
            ValueFormatter decoder = new ValueFormatter(_gsd);
            decoder.SymbolicValues = _model.Symbolic;
            string def = RecordDataRef.DefaultValue;
            if (!string.IsNullOrEmpty(def))
            {
                // Any formatting exception is swallowed, so a default that cannot be formatted
                // shows as an empty cell instead of breaking the row.
                try
                {
                    return decoder.FormatIEC(dataRef, def);
                }
                catch (Exception)
                { }
            }
            return string.Empty;
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            // Only the value column is editable, and only when the entry is marked Changeable.
            if (nColumnIndex == 1 && _recordDataRef.Changeable)
                return true;
            
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // A null value is ignored. Otherwise the "RecordData" property change is raised first,
            // then a row change for column 1 that carries this node.
            if (nColumnIndex == 1 && value != null)
            {
                _model.NotifyPropertyChanged("RecordData");
                // Parent is always null here, so the event carries no parent node.
                _model.RaiseChanged(new TreeTableModelEventArgs(Parent, nColumnIndex, this));
            }
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        /// <summary>
        /// Lets callers repaint the value column after the record bytes change elsewhere; because
        /// GetValue decodes afresh, the next read shows the new value.
        /// </summary>
        internal void UpdateValue()
        {
            _model.RaiseChanged(new TreeTableModelEventArgs(Parent, 1, this));
        }
    }
}
