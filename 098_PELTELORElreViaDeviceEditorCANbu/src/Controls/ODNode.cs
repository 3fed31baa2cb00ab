using System;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    /// <summary>
    /// Tree table row for one object dictionary entry. A structured object has its sub-objects as
    /// children, and a simple object is a leaf. All cells are read-only.
    /// </summary>
    class ODNode : ITreeTableNode
    {
        /// <summary>
        /// These are the column positions of the object dictionary table. GetValue and IsEditable
        /// switch on them.
        /// </summary>
        private const int COLUMN_INDEX       = 0;
        private const int COLUMN_NAME        = 1 ;
        private const int COLUMN_DATATYPE    = 2 ;
        private const int COLUMN_DEFAULTVALUE= 3;
        private const int COLUMN_ACCESSTYPE  = 4 ;
        private const int COLUMN_MAPPABLE    = 5 ;
        private const int COLUMN_LOWLIMIT    = 6 ;
        private const int COLUMN_HIGHLIMIT   = 7 ;

        public IODObject ItemData
        {
            get { return _object; }
        }

        /// <summary>
        /// Creates a root row. With no parent, a simple object shows its index without a subindex.
        /// </summary>
        public ODNode(IODObject item, ODModel model)
        {
            _object = item;
            _model = model;
            _parent = null;
            
        }

        /// <summary>
        /// Konstruktor mit Elternnode
        /// </summary>
        /// <param name="item">Objekt</param>
        /// <param name="model">Model</param>
        /// <param name="parent">Parentnode</param>
        private ODNode(IODObject item, ODModel model, ITreeTableNode parent)
        {
            _object = item;
            _model = model;
            _parent = parent;
        }

        /// <summary>
        /// Liefert den Wert des Attributs zu einem Column.
        /// </summary>
        /// <param name="nColumnIndex">Index des Columns</param>
        /// <returns>Wert im TreeTable</returns>
        public object GetValue(int nColumnIndex)
        {
            // Integers in this table are formatted in hexadecimal by the IEC converter.
            IConverterToIEC converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
            string sValue;
            string sSubValue;
            switch (nColumnIndex)
            {
                case COLUMN_INDEX:
                    sValue = converter.GetInteger(_object.Index, TypeClass.Word);
                    // Only a simple object below a structured parent gets "index:subindex".
                    // Structured objects and root rows show the index alone.
                    if (_object is IODStructuredObject)
                        return sValue;
                    else if (_parent == null)
                        return sValue;
                    // Every object that is not structured is cast to IODSimpleObject here, so each
                    // object must be one of the two kinds.
                    sSubValue = converter.GetInteger(((IODSimpleObject)_object).SubIndex, TypeClass.Byte);
                    return sValue + ":" + sSubValue;

                case COLUMN_NAME:
                    return _object.ParameterName; 

                case COLUMN_DATATYPE:
                    //Strukturierte Objekte besitzen keinen Datentyp
                    if (_object is IODSimpleObject)                      
                        return ((IODSimpleObject)_object).DataType.ToString();
                    return string.Empty;
                    
                case COLUMN_DEFAULTVALUE:
                    //Defaultwert nur bei einfachen Objekten vorhanden, Länge überprüfen
                    if (_object is IODSimpleObject)                      
                    {
                        // A null or empty default is shown as "0". Hex prefixes are rewritten to
                        // IEC notation: "0x1a" becomes "0X1A" and then "16#1A".
                        if (!string.IsNullOrEmpty(((IODSimpleObject)_object).DefaultValue))
                            return ((IODSimpleObject)_object).DefaultValue.ToUpperInvariant().Replace("0X", "16#");
                        else
                            return "0";
                    }
                    return string.Empty;

                case COLUMN_ACCESSTYPE:
                    //Accesstype nur bei einfachen Objekten vorhanden
                    if (_object is IODSimpleObject)                      
                        return EDSHelper.ConvertAccessType(((IODSimpleObject)_object).AccessType);
                    return string.Empty;

                case COLUMN_MAPPABLE:
                    //PDOMapping nur bei einfachen Objekten vorhanden
                    if (_object is IODSimpleObject)                      
                    {
                        if (!((IODSimpleObject)_object).PDOMapping)
                            return "No";
                        return "Yes";
                    }
                    return string.Empty;

                // Limits come from ObjectRange and use the same 16# rewriting as the default
                // value. Without a range, both limit cells are empty.
                case COLUMN_LOWLIMIT:
                    //Range als Limit
                    if (_object is IODSimpleObject)                      
                    {
                        //Range ist vorhanden
                        if (((IODSimpleObject)_object).ObjectRange != null)
                            return ((IODSimpleObject)_object).ObjectRange.LowLimit.ToUpperInvariant().Replace("0X", "16#");

                        return string.Empty;
                    }
                    return string.Empty;

                case COLUMN_HIGHLIMIT:
                    //Range als Limit
                    if (_object is IODSimpleObject)                      
                    {
                        //Range ist vorhanden
                        if (((IODSimpleObject)_object).ObjectRange != null)
                            return ((IODSimpleObject)_object).ObjectRange.HighLimit.ToUpperInvariant().Replace("0X", "16#");
                        
                        return string.Empty;
                    }
                    return string.Empty; 

                default:
                    // An unknown column throws here, whereas the PDO rows return an empty string.
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Ist true, wenn kind subnodes besitzt
        /// </summary>
        /// <returns></returns>
        public bool HasChildren
        {
            get { return ChildCount > 0; }
        }

        /// <summary>
        /// Anzehl Subnodes
        /// </summary>
        /// <returns></returns>
        public int ChildCount
        {
            get
            {
                // Only structured objects have children, and the count is the size of
                // SubObjectList.
                if(_object is IODStructuredObject)
                    return ((IODStructuredObject)_object).SubObjectList.Count;
                return 0;
            }
        }

        /// <summary>
        /// Setz Wert im zugehörigen Attribut
        /// </summary>
        /// <param name="nColumnIndex">Columnindex des Attribut's</param>
        /// <param name="value">Neuer Wert</param>
        public void SetValue(int nColumnIndex, object value)
        {
            // The table is read-only, so writing any cell throws.
            throw new InvalidOperationException("This cell is read-only.");
        }

        /// <summary>
        /// Liefert den Index eines Subnodes. Falls Node nicht als Subnode vorhanden ist -1.
        /// Wenn Node mit dem node übereinstimmt, dann wird der Index des Node zurückgeliefert.
        /// </summary>
        /// <param name="node">Node, dessen Index geliefert werden soll</param>
        /// <returns>Index des Node</returns>
        public int GetIndex(ITreeTableNode node)
        {
            //Nur durchführen, falls Node ein SimpleObject ist
            if (_object is IODStructuredObject && node is ODNode && ((ODNode)node).ItemData is IODSimpleObject)
            {
                // Only a simple node with the same Index as this structured object can be a child.
                // It is matched by SubIndex, and the result is its position in SubObjectList.
                IODSimpleObject simpleObjectNode = (IODSimpleObject)((ODNode)node).ItemData;
                //Simple Objects müssen den gleichen Index besitzen
                if (simpleObjectNode.Index != _object.Index)
                    return -1;

                //Node muss Subobject sein
                int nCount = -1;
                // The enumeration order of SubObjectList gives the child positions. GetChild uses
                // the same order, so the two must agree.
                foreach (IODSimpleObject childObject in ((IODStructuredObject)_object).SubObjectList)
                {
                    nCount++;
                    if (childObject.SubIndex == simpleObjectNode.SubIndex)
                        return nCount;
                }
            }
            return -1;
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
            //Nicht verfügbarer Child
            if(nIndex >= ChildCount || nIndex < 0)
                return null;

            //Suche Childnode mit dem Index
            int nCount = 0;
            // Each call builds a new ODNode for the child, so the same child is never the same
            // instance twice. That is why GetIndex compares by Index and SubIndex rather than by
            // reference.
            foreach (IODSimpleObject simpleObject in ((IODStructuredObject)_object).SubObjectList)
            {
                if (nCount++ != nIndex)
                    continue;

                //Child gefunden
                return new ODNode(simpleObject, _model, this);
            }
            return null;
            
        }

        /// <summary>
        /// Ist der Wert vom übergebenen Index in den Zeilen editierbar?
        /// </summary>
        /// <param name="nColumnIndex">Column-Index</param>
        /// <returns>True falls Wert editierbar ist, sonst false.</returns>
        public bool IsEditable(int nColumnIndex)
        {
            // Every column returns false, including the limit columns that fall through to
            // default.
            switch(nColumnIndex)
            {
                case COLUMN_INDEX:
                    return false;

                case COLUMN_NAME:
                    return false;

                case COLUMN_DATATYPE:
                    return false;

                case COLUMN_DEFAULTVALUE:
                    return false;

                case COLUMN_ACCESSTYPE:
                    return false;

                case COLUMN_MAPPABLE:
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Eternnode
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return _parent; }
        }

        private IODObject _object;

        private ODModel _model;

        private ITreeTableNode _parent;
    }
}
