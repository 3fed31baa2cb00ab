/*
 * Service-data object: a DictionaryObject extended with a complete-access flag, an untyped Data
 * payload and a sorted element map. MDInfoProvider stores byte arrays in Data and derives BitSize
 * from their length; the debugger attributes show index and name in summary and the element map
 * when expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.EthercatModularDevice;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    [DebuggerDisplay("{Index} {Name}")]
    [DebuggerTypeProxy(typeof(SDO.DebugView))]
    class SDO : DictionaryObject, ISDO
    {
        private bool isCompleteAccess;
        /// <summary>
        /// Declared as object, so readers such as MDInfoProvider cast it, there to byte[].
        /// </summary>
        private object data;

        /// <summary>
        /// Keyed by int, so elements enumerate in ascending key order.
        /// </summary>
        private SortedDictionary<int, DataObjectElement> entries = new SortedDictionary<int,DataObjectElement>();

        public SDO()
        {
            
        }

        public SDO(uint index,ushort subIndex) : base(index,subIndex)
        {

        }

        public bool IsCompleteAccess
        {
            get
            {
                return isCompleteAccess;
            }
            set
            {
                isCompleteAccess = value;
            }
        }

        public object Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        public SortedDictionary<int, DataObjectElement> Entries
        {
            get
            {
                return entries;
            }
            set
            {
                entries = value;
            }
        }

        /// <summary>
        /// Debugger proxy that replaces the SDO's member view with its element values.
        /// </summary>
        internal class DebugView
        {
            private SDO sdo;

            public DebugView(SDO sdo)
            {
                this.sdo = sdo;
            }

            /// <summary>
            /// RootHidden makes the debugger list the elements directly under the SDO instead of
            /// under a property node.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public DataObjectElement[] SDOElements
            {
                get
                {
                    DataObjectElement[] elements = new List<DataObjectElement>(sdo.entries.Values).ToArray();
                    return elements;
                }
            }
        }

    }
}
