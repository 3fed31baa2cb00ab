/*
 * Holds the identity data read from a CIP-family EDS file, together with the modular layout of an
 * EtherNetIP chassis. CIPDevice carries the vendor, product and revision fields and builds an id
 * string from them. Its Modular object is filled by ReadModularSection, which scans the modular
 * section of a loaded IniFile. Each rack entry there is split with ENIPHelper.SplitLine and parsed
 * by EthernetIPRack.ParseRackLine. The rack is then kept twice: in a list in file order, and in a
 * table keyed by the entry key so that GetRack can find it by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    /// <summary>
    /// CIP/ EtherNetIP Device Descriptionfile (*.EDS) Data
    /// </summary>
    public class CIPDevice
    {
        public EDSType eType;
        public string stFilename;
        /// <summary>
        /// Device Name
        /// </summary>
        public string stDescText;
        /// <summary>
        /// VendorId
        /// </summary>
        public UInt32 uiVendCode;
        /// <summary>
        /// Vendor Name
        /// </summary>
        public string stVendName;
        /// <summary>
        /// Product Type
        /// </summary>
        public UInt32 uiProdType;
        /// <summary>
        /// Product Type Description
        /// </summary>
        public string stProdType;
        /// <summary>
        /// Product Code
        /// </summary>
        public UInt32 uiProdCode;
        /// <summary>
        /// Product Name
        /// </summary>
        public string stProdName;
        /// <summary>
        /// Major Revision
        /// </summary>
        public UInt32 uiMajRev;
        /// <summary>
        /// Minor Revision
        /// </summary>
        public UInt32 uiMinRev;
        public string stIconFile;
        /// <summary>
        /// Created along with the device and never reassigned, so it is not null even when no
        /// modular section was read.
        /// </summary>
        public EthernetIPModular Modular
        {
            get { return _modular; }
        }
        EthernetIPModular _modular = new EthernetIPModular();
        public string stCatalog = string.Empty;
        /// <summary>
        /// Joins the vendor code, product type, product code and major revision in decimal,
        /// separated by underscores. The minor revision is left out, so revisions that differ only
        /// in minor share one id. Example: vendor 1, type 12, code 3, major 2 gives 1_12_3_2.
        /// </summary>
        public string GetDeviceIdString()
        {
            StringBuilder sbDeviceId = new StringBuilder();
            sbDeviceId.Append(uiVendCode.ToString());
            sbDeviceId.Append('_');
            sbDeviceId.Append(uiProdType.ToString());
            sbDeviceId.Append('_');
            sbDeviceId.Append(uiProdCode.ToString());
            sbDeviceId.Append('_');
            sbDeviceId.Append(uiMajRev.ToString());

            return sbDeviceId.ToString();
        }
    }
    
    
    public class EthernetIPModular
    {
        /// <summary>
        /// One predefined rack from a modular section: the identity fields at the head of a rack
        /// line, plus the slot numbers listed from the ninth item on.
        /// </summary>
        public class EthernetIPRack
        {
            public UInt16 _usVendorID;
            public UInt16 _usProductType;
            public UInt16 _usProductCode;
            public Byte _byMajorRevision;
            public Byte _byMinorRevision;
            /// <summary>
            /// Fills the fields by position: items 0 to 4 are vendor id, product type, product
            /// code, major and minor revision; items 5 to 7 are skipped; every item from index 8 on
            /// becomes a slot. An item starting with 0x is read as hex and the others as integers.
            /// A value that fails to parse or overflows leaves 0, and for slots that 0 is still
            /// added. Returns true whenever at least five items were present, parsed or not.
            /// Example: 0x1,12,3,2,1,a,b,c,4,5 gives vendor 1, type 12, code 3, revision 2.1 and
            /// slots 4 and 5.
            /// </summary>
            public bool ParseRackLine(string stLine)
            {
                string[] items = null;

                items = ENIPHelper.SplitLine(stLine);

                int i = 0;
                NumberStyles nsHex = NumberStyles.None;
                foreach (string item in items)
                {
                    string currentItem = item.Trim();
                    if (currentItem.StartsWith("0x"))
                    {
                        nsHex = NumberStyles.HexNumber;
                        currentItem = item.Replace("0x", "");
                    }
                    else
                    {
                        nsHex = NumberStyles.Integer;
                    }
                    switch (i)
                    {
                        case 0:
                            UInt16.TryParse(currentItem, nsHex, null, out _usVendorID);
                            break;
                        case 1:
                            UInt16.TryParse(currentItem, nsHex, null, out _usProductType);
                            break;
                        case 2:
                            UInt16.TryParse(currentItem, nsHex, null, out _usProductCode);
                            break;
                        case 3:
                            Byte.TryParse(currentItem, nsHex, null, out _byMajorRevision);
                            break;
                        case 4:
                            Byte.TryParse(currentItem, nsHex, null, out _byMinorRevision);
                            break;
                        default:
                            if (i >= 8)
                            {
                                UInt16 usSlot = 0;
                                UInt16.TryParse(currentItem, nsHex, null, out usSlot);
                                _LegalSlots.Add(usSlot);
                            }
                            break;
                    }
                    ++i;
                }

                if (items.Length > 4)
                {
                    return true;
                }

                return false;
            }
            /// <summary>
            /// Slots are appended in line order. Calling ParseRackLine again on the same rack adds
            /// to this list rather than replacing it.
            /// </summary>
            public List<UInt16> _LegalSlots = new List<ushort>();
        }
        bool _bIsChassis;
        public bool IsChassis
        {
            get { return _bIsChassis; }
        }

        /// <summary>
        /// Stays 0 when no defineslotsinrack key is read or its value does not parse.
        /// </summary>
        uint _uiDefineSlotsInRack = 0;
        public uint DefineSlotsInRack
        {
            get { return _uiDefineSlotsInRack; }
        }

        bool _bIsRack;
        public bool IsRack
        {
            get { return _bIsRack; }
        }

        uint _uiWidth = 0;
        public uint Width
        {
            get { return _uiWidth; }
        }

        /// <summary>
        /// Holds the same racks as _htRacks, in the order their entries appear in the section.
        /// </summary>
        List<EthernetIPRack> _racks = new List<EthernetIPRack>();
        /// <summary>
        /// All Racks[] 
        /// Defined by in Modular Section
        /// Predefined Racks List
        /// </summary>
        public List<EthernetIPRack> GetAllRacks
        {
            get { return _racks; }
        }
        /// <summary>
        /// Maps each rack entry key, exactly as the section returns it, to its rack. Hashtable.Add
        /// makes a second entry with the same key throw ArgumentException after that rack was
        /// already added to _racks.
        /// </summary>
        Hashtable _htRacks = new Hashtable();
        /// <summary>
        /// Lowercases the name, then returns null unless it starts with rack and a stored key
        /// equals it exactly. Stored keys are compared as stored, so only keys kept in lowercase
        /// can be found.
        /// </summary>
        public EthernetIPRack GetRack(string stRack)
        {
            string stTempRack = stRack.ToLowerInvariant();
            if (!stTempRack.StartsWith("rack"))
            {
                return null;
            }

            if (_htRacks.Contains(stTempRack))
            {
                EthernetIPRack item = (EthernetIPRack)_htRacks[stTempRack];
                return item;
            }
            
            return null;
        }

        /// <summary>
        /// Walks the section entries, fetched by index 1 through GetCount(), and matches each key
        /// by prefix. A defineslotsinrack key marks a chassis and reads its slot count; a width key
        /// marks a rack and reads its width; a rack key adds a parsed rack. The three tests are
        /// independent. A number that fails to parse leaves 0 while its flag stays set. Returns
        /// false only when the section is missing.
        /// </summary>
        public bool ReadModularSection(PELTELOR.ElreVia.IniFiles.IniFile iniFile)
        {
            PELTELOR.ElreVia.IniFiles.IniSection section = iniFile.Find("modular");
            if (section != null)
            {
                for (int i = 0; i < section.GetCount(); ++i)
                {
                    PELTELOR.ElreVia.IniFiles.IniSectionEntry item = section.GetSectionEntry(i + 1);
                    string stKey = item.GetKey();
                    if (stKey.StartsWith("defineslotsinrack"))
                    {
                        _bIsChassis = true;
                        string stValue = item.GetValue();
                        UInt32.TryParse(stValue, out _uiDefineSlotsInRack);
                    }
                    if (stKey.StartsWith("width"))
                    {
                        _bIsRack = true;
                        string stValue = item.GetValue();
                        UInt32.TryParse(stValue, out _uiWidth);
                    }
                    if (stKey.StartsWith("rack"))
                    {
                        EthernetIPRack rack = new EthernetIPRack();
                        rack.ParseRackLine(item.GetValue());
                        _racks.Add(rack);
                        _htRacks.Add(stKey, rack);

                    }
                }
                return true;
            }
            return false;
        }
    }
}
