using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    /// <summary>
    /// Root row for one PDO. Its children are the PDO's mapping entries.
    /// </summary>
    class PDONode : ITreeTableNode
    {
        /// <summary>
        /// These positions must match the column order added in the PDOModel constructor.
        /// </summary>
        private const int COLUMN_NAME = 0;
        private const int COLUMN_INDEX = 1;
        private const int COLUMN_SUBINDEX = 2;
        private const int COLUMN_LENGTH = 3;

        /// <summary>
        /// PDO Objekt wenn ein PDONode zugeordnet ist.
        /// </summary>
        public PDOObject ItemData
        {
            get { return _object; }
        }

        public PDONode(PDOObject pdo, PDOModel model)
        {
            _object = pdo;
            _model = model;
            // Children are built once, here, from lMappings. Later changes to the mappings appear
            // only after a new PDONode is built, as PDOView.UpdateModel does.
            foreach (PDOMappingEntry mapping in _object.lMappings)
                _lChildren.Add(new PDOMappingNode(this,mapping));
        }

        /// <summary>
        /// Liefert den Wert des Attributs zu einem Column.
        /// </summary>
        /// <param name="nColumnIndex">Index des Columns</param>
        /// <returns>Wert im TreeTable</returns>
        public object GetValue(int nColumnIndex)
        {
            IConverterToIEC converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

            switch (nColumnIndex)
            {
                case COLUMN_INDEX:
                    // The PDO row shows only its name and index, and its subindex and length cells
                    // stay empty.
                    return converter.GetInteger(_object.uiIndex, TypeClass.UInt);

                case COLUMN_SUBINDEX:
                    return string.Empty;

                case COLUMN_LENGTH:
                    return string.Empty;

                case COLUMN_NAME:
                    // ComObj must be set, because its name is read without a null check.
                    return _object.ComObj.ParameterName;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Ist true, wenn kind subnodes besitzt
        /// </summary>
        /// <returns></returns>
        public bool HasChildren
        {
            get { return _lChildren.Count > 0; }
        }

        /// <summary>
        /// Anzehl Subnodes
        /// </summary>
        /// <returns></returns>
        public int ChildCount
        {
            get { return _lChildren.Count; }
        }

        /// <summary>
        /// Setz Wert im zugehörigen Attribut
        /// </summary>
        /// <param name="nColumnIndex">Columnindex des Attribut's</param>
        /// <param name="value">Neuer Wert</param>
        public void SetValue(int nColumnIndex, object value)
        {
            throw new System.InvalidOperationException("This cell is read-only.");
        }

        /// <summary>
        /// Liefert den Index eines Subnodes. Falls Node nicht als Subnode vorhanden ist -1.
        /// Wenn Node mit dem node übereinstimmt, dann wird der Index des Node zurückgeliefert.
        /// </summary>
        /// <param name="node">Node, dessen Index geliefert werden soll</param>
        /// <returns>Index des Node</returns>
        public int GetIndex(ITreeTableNode node)
        {
            // A node that is not a PDOMappingNode becomes null. IndexOf then returns -1, because
            // the list only holds nodes created in the constructor.
            return _lChildren.IndexOf(node as PDOMappingNode);
        }

        /// <summary>
        /// Vertauscht zwei Subnodes
        /// </summary>
        /// <param name="nIndex1">Subnode1</param>
        /// <param name="nIndex2">Subnode2</param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {  
        }

        /// <summary>
        /// Liefert den Subnode mit dem Index.
        /// </summary>
        /// <param name="nIndex">Index des Subnodes</param>
        /// <returns>Subnode</returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            // nIndex must lie in 0..ChildCount-1. Otherwise the list indexer throws
            // ArgumentOutOfRangeException, unlike ODNode.GetChild, which returns null.
            return _lChildren[nIndex];
        }

        /// <summary>
        /// Ist der Wert vom übergebenen Index in den Zeilen editierbar?
        /// </summary>
        /// <param name="nColumnIndex">Column-Index</param>
        /// <returns>True falls Wert editierbar ist, sonst false.</returns>
        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Eternnode
        /// </summary>
        public ITreeTableNode Parent
        {
            // PDO rows are always roots.
            get { return null; }
        }

        private PDOObject _object;
        private PDOModel _model;
        private List<PDOMappingNode> _lChildren = new List<PDOMappingNode>();

    }

    /// <summary>
    /// Leaf row for one object mapped into a PDO. It never has children.
    /// </summary>
    class PDOMappingNode : ITreeTableNode
    {
        private const int COLUMN_NAME = 0;
        private const int COLUMN_INDEX = 1;
        private const int COLUMN_SUBINDEX = 2;
        private const int COLUMN_LENGTH = 3;

        /// <summary>
        /// PDO Objekt wenn ein PDONode zugeordnet ist.
        /// </summary>
        public PDOMappingEntry ItemData
        {
            get { return _object; }
        }

        public PDOMappingNode(PDONode parent, PDOMappingEntry mapping)
        {
            _object = mapping;
            _parent = parent;
        }

        /// <summary>
        /// Anzehl Subnodes
        /// </summary>
        /// <returns></returns>
        public int ChildCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Liefert den Subnode mit dem Index.
        /// </summary>
        /// <param name="nIndex">Index des Subnodes</param>
        /// <returns>Subnode</returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            return null;
        }

        /// <summary>
        /// Liefert den Index eines Subnodes. Falls Node nicht als Subnode vorhanden ist -1.
        /// Wenn Node mit dem node übereinstimmt, dann wird der Index des Node zurückgeliefert.
        /// </summary>
        /// <param name="node">Node, dessen Index geliefert werden soll</param>
        /// <returns>Index des Node</returns>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
        /// Liefert den Wert des Attributs zu einem Column.
        /// </summary>
        /// <param name="nColumnIndex">Index des Columns</param>
        /// <returns>Wert im TreeTable</returns>
        public object GetValue(int nColumnIndex)
        {
            IConverterToIEC converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
            // Bit length is shown in decimal, while index and subindex are in hexadecimal. For
            // example, a byBitSize of 16 is shown as 16.
            IConverterToIEC bitLengthconverter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);

            switch (nColumnIndex)
            {
                case COLUMN_INDEX:
                    return converter.GetInteger(_object.uiMappedIndex, TypeClass.UInt);

                case COLUMN_SUBINDEX:
                    return converter.GetInteger(_object.byMappedSubIdx, TypeClass.Byte);

                case COLUMN_LENGTH:
                    return bitLengthconverter.GetInteger(_object.byBitSize, TypeClass.Byte);

                case COLUMN_NAME:
                    // A mapping without a resolved object still shows its index, subindex and
                    // length, but the name cell is empty.
                    if(_object.MappedObj != null)
                        return _object.MappedObj.ParameterName;
                    return string.Empty;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Ist true, wenn kind subnodes besitzt
        /// </summary>
        /// <returns></returns>
        public bool HasChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Ist der Wert vom übergebenen Index in den Zeilen editierbar?
        /// </summary>
        /// <param name="nColumnIndex">Column-Index</param>
        /// <returns>True falls Wert editierbar ist, sonst false.</returns>
        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Eternnode
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Setz Wert im zugehörigen Attribut
        /// </summary>
        /// <param name="nColumnIndex">Columnindex des Attribut's</param>
        /// <param name="value">Neuer Wert</param>
        public void SetValue(int nColumnIndex, object value)
        {
        }

        /// <summary>
        /// Vertauscht zwei Subnodes
        /// </summary>
        /// <param name="nIndex1">Subnode1</param>
        /// <param name="nIndex2">Subnode2</param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        private PDOMappingEntry _object;
        private PDONode _parent;


    }
}
