/*
 * Process-data object: a DictionaryObject that additionally carries an input or output direction
 * and an ordered list of mapped entries, which MDInfoProvider fills and pads with filler entries.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.EthercatModularDevice;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    class PDO : DictionaryObject, IPDO
    {
        private EthercatPDOType ioType;
        private List<IDictionaryObject> entries = new List<IDictionaryObject>();

        public PDO()
        {

        }

        /// <summary>
        /// Only the index is set; subindex stays 0 and name and direction are assigned by the
        /// caller.
        /// </summary>
        public PDO(uint index)
        {
            this.Index = index;
        }

        #region IPDO Members

        public void CreateEntry(uint index, ushort subindex, string name, System.Type dataType)
        {
            
        }

        /// <summary>
        /// The setter replaces the whole list, so references held to the old list stop reflecting
        /// this PDO.
        /// </summary>
        public List<IDictionaryObject> Entries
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

        public EthercatPDOType IOType
        {
            get
            {
                return ioType;
            }
            set
            {
                ioType = value;
            }
        }
        #endregion
    }
}
