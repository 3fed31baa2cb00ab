/*
 * Holds the name-to-replacement string pairs collected for one frame visualization, grouped under
 * a path name. FrameVisualCallTreeNode fills these tables, numbers them and their items through
 * the Index setters, and then uses those numbers to name the variables it generates.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public class FrameStringTableItem
    {
        private string _stName;
        private string _stReplacement;
        /// <summary>
        /// Stays 0 until CountFrameData assigns a running number that is shared across all tables.
        /// </summary>
        private int _index;

        public FrameStringTableItem(string stName, string stReplacement)
        {
            _stName = stName;
            _stReplacement = stReplacement;
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string Name
        {
            get { return _stName; }
        }

        public string Replacement
        {
            get { return _stReplacement;}
        }
    }

    
    public class FrameStringTable
    {
        private string _stName;
        private ArrayList _items;
        private int _index;

        public FrameStringTable(string stName)
        {
            _items = new ArrayList();
            _stName = stName;
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public void AddTableItem(FrameStringTableItem item)
        {
            _items.Add(item);
        }

        public string Name
        {
            get { return _stName; }
        }

        /// <summary>
        /// Returns the live list, so adding to it changes this table directly.
        /// </summary>
        public ArrayList TableItems
        {
            get { return _items;}
        }
    }
}
