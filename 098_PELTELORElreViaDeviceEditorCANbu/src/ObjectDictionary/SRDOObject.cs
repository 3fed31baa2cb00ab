/*
 * Loads one SRDO from the object dictionary into fields: the communication object at uiIndex and
 * the mapping object at uiIndex + 0x80. It exposes them through properties and can remove either
 * object again. SRDOMapping pairs a plain mapping entry with its inverse, and computes its start
 * bit from its position in the owning SRDO's mapping list. ReadFromOD must run before the
 * properties hold dictionary values; until then they keep their field initializers.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public class SRDOObject
    {
        PDOCOBID _COBID1 = new PDOCOBID();
        PDOCOBID _COBID2 = new PDOCOBID();
        bool _bSRVTSupported = true;
        /// <summary>
        /// Initial value, kept only until ReadFromOD sets it from sub-object 3 or to 0.
        /// </summary>
        byte _bySRVT = 20;

        #region Properties

        public uint uiIndex;
        public ObjectOwner eOwner;

        public IODStructuredObject ComObj;

        InformationDirection _eAllowedSRDODirection;
        InformationDirection _eInformationDirection;
        ushort _uiSCT;
        

        public IODStructuredObject MappingObject;
        public List<SRDOMapping> lMappings;
        byte _byTransmissionType = 0xFE;

        #endregion


        /// <summary>
        /// Returns false when the communication object is missing or not structured, or when any
        /// read throws. uiIndex and the allowed direction are already set by then. A mapping pair
        /// that fails to read is skipped without failing the whole SRDO.
        /// </summary>
        public bool ReadFromOD(CANObjectDictionary OD, uint uiIndex)
        {
            try
            {
                _eAllowedSRDODirection = OD.GetSRDODirection(uiIndex);
                this.uiIndex = uiIndex;

                // Com Object
                ComObj = OD.GetObject(uiIndex) as IODStructuredObject;
                if (ComObj == null)
                return false;

                eOwner = ComObj.Owner;

                bool bIsFormula;

                // Mapping Objects
                MappingObject = OD.GetObject(uiIndex + 0x80) as IODStructuredObject;
                lMappings = new List<SRDOMapping>();
                if (MappingObject != null)
                {
                    // Mapping entries come in plain/inverse pairs starting at subindex 1. With 5
                    // sub-objects the loop reads pairs (1,2) and (3,4). It stops at the first pair
                    // where either half is missing.
                    for (int i = 1; i < MappingObject.SubObjectList.Count; i += 2)
                    {
                        IODSimpleObject oMappingPlain = MappingObject.SubObjectList.GetSubObject((uint)(i));
                        IODSimpleObject oMappingInverse = MappingObject.SubObjectList.GetSubObject((uint)(i + 1));
                        if (oMappingPlain == null || oMappingInverse == null) break;

                        SRDOMapping oSRDOMapping = new SRDOMapping(this);

                        if (oSRDOMapping.ReadFromOD(OD, oMappingPlain, oMappingInverse))
                            lMappings.Add(oSRDOMapping);
                    }
                }

                // SRDO Direction (SDO Entry "Information Direction") .. and SCT
                _eInformationDirection = (InformationDirection)ODValueConverter.GetUIntValue(ComObj.SubObjectList[1], 0);

                // bIsFormula records whether the COB-ID was written as a $NODEID expression; in
                // that case uiCOBID holds only the offset.
                _COBID1.uiCOBID = ODValueConverter.GetUIntValue(ComObj.SubObjectList[5], 0, out bIsFormula);
                _COBID1.bIsFormula = bIsFormula;

                _COBID2.uiCOBID = ODValueConverter.GetUIntValue(ComObj.SubObjectList[6], 0, out bIsFormula);
                _COBID2.bIsFormula = bIsFormula;

                _byTransmissionType = (byte)ODValueConverter.GetUIntValue(ComObj.SubObjectList[4], 0);

                _uiSCT = (ushort)ODValueConverter.GetUIntValue(ComObj.SubObjectList[2], 0);
                
                // SRVT
                SRVTSupported = ComObj.SubObjectList.Contains(3);
                if (SRVTSupported)
                    _bySRVT = (byte)ODValueConverter.GetUIntValue(ComObj.SubObjectList[3], 0);
                else
                    _bySRVT = 0;

                return true;
            }
            catch
            {
                return false;
            }
        }

        #region property accessors

        public PDOCOBID COBID1
        {
            get
            {
                return _COBID1;
            }
            set
            {
                _COBID1 = value;
            }
        }

        public PDOCOBID COBID2
        {
            get
            {
                return _COBID2;
            }
            set
            {
                _COBID2 = value;
            }
        }

        public InformationDirection AllowedInformationDirection
        {
            get
            {
                return _eAllowedSRDODirection;
            }
            set
            {
                _eAllowedSRDODirection = value;
            }
        }

        public InformationDirection InformationDirection
        {
            get
            {
                return _eInformationDirection;
            }
            set
            {
                _eInformationDirection = value;
            }
        }

        public ushort SCT
        {
            get
            {
                return _uiSCT;
            }
            set
            {
                _uiSCT = value;
            }
        }
        
        public bool SRVTSupported
        {
            get
            {
                return _bSRVTSupported;
            }
            set
            {
                _bSRVTSupported = value;
            }
        }

        public byte SRVT
        {
            get {
                return _bySRVT;
            }
            set {
                _bySRVT = value;
            }
        }
 
 
        public byte TransmissionType
        {
            get
            {
                return _byTransmissionType;
            }
            set
            {
                _byTransmissionType = value;
            }
        }
        #endregion


        /// <summary>
        /// Removal errors are ignored, and ComObj is cleared whether or not the removal succeeded.
        /// </summary>
        public void DeleteCOMObject(CANObjectDictionary OD)
        {
            try
            {
                OD.RemoveObject(uiIndex);
            }

            catch
            {

            }

            ComObj = null;
        }

        /// <summary>
        /// Removes the mapping object at uiIndex + 0x80, ignoring errors, and always clears
        /// MappingObject.
        /// </summary>
        public void DeleteMappingObjects(CANObjectDictionary OD)
        {
            try
            {
                OD.RemoveObject(uiIndex + 0x80);
            }

            catch
            {

            }

            MappingObject = null;
        }


    }

    /// <summary>
    /// Holds one plain/inverse pair of mapping entries and a reference back to the SRDO whose
    /// lMappings list contains it.
    /// </summary>
    public class SRDOMapping
    {
        public PDOMappingEntry MappingPlainObject;
        public PDOMappingEntry MappingInverseObject;
        public SRDOObject SRDO;

        public SRDOMapping(SRDOObject SRDO)
        {
            this.SRDO = SRDO;
        }

        /// <summary>
        /// Both entries are replaced before reading. If either read fails the method returns false,
        /// and the caller does not add this mapping.
        /// </summary>
        public bool ReadFromOD(CANObjectDictionary OD, IODSimpleObject MappingPlainObject, IODSimpleObject MappingInverseObject)
        {
            this.MappingPlainObject = new PDOMappingEntry();
            this.MappingInverseObject = new PDOMappingEntry();

            if (!this.MappingPlainObject.ReadFromOD(OD, MappingPlainObject))
                return false;
            if (!this.MappingInverseObject.ReadFromOD(OD, MappingInverseObject))
                return false;

            return true;
        }

        /// <summary>
        /// Sums the plain bit sizes of the mappings before this one in SRDO.lMappings. With 8-bit
        /// and 16-bit mappings ahead, the result is 24. If this mapping is not in the list, the sum
        /// covers every mapping.
        /// </summary>
        public uint uiStartBit
        {
            get
            {
                uint uiStartBit = 0;

                foreach (SRDOMapping m in SRDO.lMappings)
                {
                    if (m == this) { break; }
                    uiStartBit += m.MappingPlainObject.byBitSize;
                }

                return uiStartBit;
            }
        }
    }
}
