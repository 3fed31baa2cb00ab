/*
 * Plain holder for one object-dictionary entry: index, subindex, data type, size in bits and
 * display name, exposed through IDictionaryObject. PDO and SDO derive from it, and MDInfoProvider
 * also uses bare instances as mapping entries and as "---" filler entries inside PDOs.
 */
using System;
using PELTELOR.ElreVia.EthercatModularDevice;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    class DictionaryObject : IDictionaryObject
    {
        private uint index;
        private ushort subIndex;
        private EthercatType type;
        private uint bitSize;
        private string name;

        /// <summary>
        /// Leaves index and subindex at 0; MDInfoProvider uses this form for filler entries that
        /// map no real object.
        /// </summary>
        public DictionaryObject()
        {

        }
        /// <summary>
        /// Type, bit size and name remain unset and are filled in by the caller afterwards.
        /// </summary>
        public DictionaryObject(uint index, ushort subIndex)
        {
            this.index = index;
            this.subIndex = subIndex;
        }

        #region IDictionaryObject Members

        public uint Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public ushort SubIndex
        {
            get
            {
                return subIndex;
            }
            set
            {
                subIndex = value;
            }
        }

        public EthercatType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public uint BitSize
        {
            get
            {
                return bitSize;
            }
            set
            {
                bitSize = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        #endregion
    }
}
