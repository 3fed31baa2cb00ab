using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProcessDataInUnionT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ProcessDataInUnionT")]
    public class ProcessDataInUnionT : ProcessDataUnionT
    {
        public ProcessDataInUnionT()
        {
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProcessDataItemT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ProcessDataItemT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProcessDataItemT : DataItemT
    {
        private TextRefT nameField;
        private ushort bitLengthField;


        public ProcessDataItemT()
        {
        }

        public ProcessDataItemT(TextRefT name, ushort bitLength)
        {
            this.nameField = name;
            this.bitLengthField = bitLength;
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Name")]
        public TextRefT Name
        {
            get { return this.nameField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Name");
                }

                if ((this.nameField != value))
                {
                    this.nameField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "bitLength")]
        public ushort BitLength
        {
            get { return this.bitLengthField; }
            set
            {
                if ((this.bitLengthField != value))
                {
                    this.bitLengthField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ProcessDataOutUnionT")]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProcessDataOutUnionT")]
    public class ProcessDataOutUnionT : ProcessDataUnionT
    {
        public ProcessDataOutUnionT()
        {
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ProcessDataT")]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProcessDataT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProcessDataT : ObjectT
    {
        private ConditionT conditionField;
        private ProcessDataItemT processDataInField;
        private ProcessDataItemT processDataOutField;
        public ProcessDataT()
        {
        }
        public ProcessDataT(ConditionT condition, ProcessDataItemT processDataIn, ProcessDataItemT processDataOut)
        {
            this.conditionField = condition;
            this.processDataInField = processDataIn;
            this.processDataOutField = processDataOut;
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Condition")]
        public ConditionT Condition
        {
            get { return this.conditionField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Condition");
                }

                if ((this.conditionField != value))
                {
                    this.conditionField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProcessDataIn")]
        public ProcessDataItemT ProcessDataIn
        {
            get { return this.processDataInField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ProcessDataIn");
                }

                if ((this.processDataInField != value))
                {
                    this.processDataInField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProcessDataOut")]
        public ProcessDataItemT ProcessDataOut
        {
            get { return this.processDataOutField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ProcessDataOut");
                }

                if ((this.processDataOutField != value))
                {
                    this.processDataOutField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProfileBodyT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ProfileBodyT")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProfileBodyT
    {
        private DeviceIdentityT deviceIdentityField;
        private DeviceFunctionT deviceFunctionField;
        public ProfileBodyT()
        {
        }
        public ProfileBodyT(DeviceIdentityT deviceIdentity, DeviceFunctionT deviceFunction)
        {
            this.deviceIdentityField = deviceIdentity;
            this.deviceFunctionField = deviceFunction;
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DeviceIdentity")]
        public DeviceIdentityT DeviceIdentity
        {
            get { return this.deviceIdentityField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("DeviceIdentity");
                }

                if ((this.deviceIdentityField != value))
                {
                    this.deviceIdentityField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DeviceFunction")]
        public DeviceFunctionT DeviceFunction
        {
            get { return this.deviceFunctionField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("DeviceFunction");
                }

                if ((this.deviceFunctionField != value))
                {
                    this.deviceFunctionField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProfileHeaderT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ProfileHeaderT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProfileHeaderT
    {
        private ProfileHeaderTProfileIdentification profileIdentificationField;
        private string profileRevisionField;
        private ProfileHeaderTProfileName profileNameField;
        private ProfileHeaderTProfileSource profileSourceField;
        private ProfileHeaderTProfileClassID profileClassIDField;
        private ProfileHeaderTISO15745Reference iSO15745ReferenceField;
        public ProfileHeaderT()
        {
        }
        public ProfileHeaderT(ProfileHeaderTProfileIdentification profileIdentification, string profileRevision, ProfileHeaderTProfileName profileName, ProfileHeaderTProfileSource profileSource, ProfileHeaderTProfileClassID profileClassID, ProfileHeaderTISO15745Reference iSO15745Reference)
        {
            this.profileIdentificationField = profileIdentification;
            this.profileRevisionField = profileRevision;
            this.profileNameField = profileName;
            this.profileSourceField = profileSource;
            this.profileClassIDField = profileClassID;
            this.iSO15745ReferenceField = iSO15745Reference;
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProfileIdentification")]
        public ProfileHeaderTProfileIdentification ProfileIdentification
        {
            get { return this.profileIdentificationField; }
            set
            {
                if ((this.profileIdentificationField != value))
                {
                    this.profileIdentificationField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProfileRevision")]
        public string ProfileRevision
        {
            get { return this.profileRevisionField; }
            set
            {
                if ((this.profileRevisionField != value))
                {
                    this.profileRevisionField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProfileName")]
        public ProfileHeaderTProfileName ProfileName
        {
            get { return this.profileNameField; }
            set
            {
                if ((this.profileNameField != value))
                {
                    this.profileNameField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProfileSource")]
        public ProfileHeaderTProfileSource ProfileSource
        {
            get { return this.profileSourceField; }
            set
            {
                if ((this.profileSourceField != value))
                {
                    this.profileSourceField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProfileClassID")]
        public ProfileHeaderTProfileClassID ProfileClassID
        {
            get { return this.profileClassIDField; }
            set
            {
                if ((this.profileClassIDField != value))
                {
                    this.profileClassIDField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ISO15745Reference")]
        public ProfileHeaderTISO15745Reference ISO15745Reference
        {
            get { return this.iSO15745ReferenceField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ISO15745Reference");
                }

                if ((this.iSO15745ReferenceField != value))
                {
                    this.iSO15745ReferenceField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProfileHeaderTISO15745Reference")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProfileHeaderTISO15745Reference
    {
        private string iSO15745PartField;
        private string iSO15745EditionField;
        private string profileTechnologyField;
        public ProfileHeaderTISO15745Reference()
        {
        }
        public ProfileHeaderTISO15745Reference(string iSO15745Part, string iSO15745Edition, string profileTechnology)
        {
            this.iSO15745PartField = iSO15745Part;
            this.iSO15745EditionField = iSO15745Edition;
            this.profileTechnologyField = profileTechnology;
        }
        [System.Xml.Serialization.XmlElementAttribute(DataType = "positiveInteger", ElementName = "ISO15745Part")]
        public string ISO15745Part
        {
            get { return this.iSO15745PartField; }
            set
            {
                if ((this.iSO15745PartField != value))
                {
                    this.iSO15745PartField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(DataType = "positiveInteger", ElementName = "ISO15745Edition")]
        public string ISO15745Edition
        {
            get { return this.iSO15745EditionField; }
            set
            {
                if ((this.iSO15745EditionField != value))
                {
                    this.iSO15745EditionField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProfileTechnology")]
        public string ProfileTechnology
        {
            get { return this.profileTechnologyField; }
            set
            {
                if ((this.profileTechnologyField != value))
                {
                    this.profileTechnologyField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "RecordItemInfoT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "RecordItemInfoT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class RecordItemInfoT
    {
        private byte subindexField;
        private string defaultValueField;
        public RecordItemInfoT()
        {
        }
        public RecordItemInfoT(byte subindex, string defaultValue)
        {
            this.subindexField = subindex;
            this.defaultValueField = defaultValue;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "subindex")]
        public byte Subindex
        {
            get { return this.subindexField; }
            set
            {
                if ((this.subindexField != value))
                {
                    this.subindexField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "defaultValue")]
        public string DefaultValue
        {
            get { return this.defaultValueField; }
            set
            {
                if ((this.defaultValueField != value))
                {
                    this.defaultValueField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "RecordItemT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "RecordItemT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]

    public class RecordItemT
    {
        private object itemField;
        private TextRefT nameField;
        private byte subindexField;
        private ushort bitOffsetField;
        private AccessRightsT accessRightRestrictionField;
        private bool accessRightRestrictionFieldSpecified;
        public RecordItemT()
        {
        }
        public RecordItemT(object item, TextRefT name, byte subindex, ushort bitOffset, AccessRightsT accessRightRestriction, bool accessRightRestrictionSpecified)
        {
            this.itemField = item;
            this.nameField = name;
            this.subindexField = subindex;
            this.bitOffsetField = bitOffset;
            this.accessRightRestrictionField = accessRightRestriction;
            this.accessRightRestrictionFieldSpecified = accessRightRestrictionSpecified;
        }
        [System.Xml.Serialization.XmlElementAttribute("SimpleDatatype", typeof(SimpleDatatypeT))]
        [System.Xml.Serialization.XmlElementAttribute("DatatypeRef", typeof(DatatypeRefT))]
        public object Item
        {
            get { return this.itemField; }
            set
            {
                if ((this.itemField != value))
                {
                    this.itemField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Name")]
        public TextRefT Name
        {
            get { return this.nameField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Name");
                }

                if ((this.nameField != value))
                {
                    this.nameField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "subindex")]
        public byte Subindex
        {
            get { return this.subindexField; }
            set
            {
                if ((this.subindexField != value))
                {
                    this.subindexField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "bitOffset")]
        public ushort BitOffset
        {
            get { return this.bitOffsetField; }
            set
            {
                if ((this.bitOffsetField != value))
                {
                    this.bitOffsetField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "accessRightRestriction")]
        public AccessRightsT AccessRightRestriction
        {
            get { return this.accessRightRestrictionField; }
            set
            {
                if ((this.accessRightRestrictionField != value))
                {
                    this.accessRightRestrictionField = value;
                }
                this.accessRightRestrictionFieldSpecified = true;
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccessRightRestrictionSpecified
        {
            get { return this.accessRightRestrictionFieldSpecified; }
            set
            {
                if ((this.accessRightRestrictionFieldSpecified != value))
                {
                    this.accessRightRestrictionFieldSpecified = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "RecordT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "RecordT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class RecordT : ComplexDatatypeT
    {
        private System.Collections.Generic.List<RecordItemT> recordItemField;
        private ushort bitLengthField;
        public RecordT()
        {
        }
        public RecordT(System.Collections.Generic.List<RecordItemT> recordItem, ushort bitLength)
        {
            this.recordItemField = recordItem;
            this.bitLengthField = bitLength;
        }
        [System.Xml.Serialization.XmlElementAttribute("RecordItem")]
        public System.Collections.Generic.List<RecordItemT> RecordItem
        {
            get { return this.recordItemField; }
            set
            {
                if ((this.recordItemField != value))
                {
                    this.recordItemField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "bitLength")]
        public ushort BitLength
        {
            get { return this.bitLengthField; }
            set
            {
                if ((this.bitLengthField != value))
                {
                    this.bitLengthField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StampT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "StampT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StampT
    {
        private StampTChecker checkerField;
        private uint crcField;
        public StampT()
        {
        }
        public StampT(StampTChecker checker, uint crc)
        {
            this.checkerField = checker;
            this.crcField = crc;
        }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Checker")]
        public StampTChecker Checker
        {
            get { return this.checkerField; }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Checker");
                }

                if ((this.checkerField != value))
                {
                    this.checkerField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "crc")]
        public uint Crc
        {
            get { return this.crcField; }
            set
            {
                if ((this.crcField != value))
                {
                    this.crcField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StampTChecker")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StampTChecker
    {
        private string nameField;
        private string versionField;
        public StampTChecker()
        {
        }
        public StampTChecker(string name, string version)
        {
            this.nameField = name;
            this.versionField = version;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "token", AttributeName = "name")]
        public string Name
        {
            get { return this.nameField; }
            set
            {
                if ((this.nameField != value))
                {
                    this.nameField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "version")]
        public string Version
        {
            get { return this.versionField; }
            set
            {
                if ((this.versionField != value))
                {
                    this.versionField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlInclude(typeof(StdVariableRefT))]
    [XmlInclude(typeof(StdRecordItemRefT))]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdDataItemRefT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "StdDataItemRefT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class StdDataItemRefT
    {
        private System.Collections.Generic.List<object> itemsField;
        public StdDataItemRefT()
        {
        }
        public StdDataItemRefT(List<object> items)
        {
            this.itemsField = items;
        }
        [XmlElement("SingleValue", Type = typeof(StdDataItemRefTSingleValue))]
        [XmlElement("ValueRange", Type = typeof(StdDataItemRefTValueRange))]
        [XmlElement("StdSingleValueRef", Type = typeof(StdSingleValueRefT))]
        [XmlElement("StdValueRangeRef", Type = typeof(StdValueRangeRefT))]
        public List<object> Items
        {
            get { return this.itemsField; }
            set
            {
                if ((this.itemsField != value))
                {
                    this.itemsField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdDataItemRefTSingleValue")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdDataItemRefTSingleValue : SingleValueT
    {
        private string valueField;
        public StdDataItemRefTSingleValue()
        {
        }
        public StdDataItemRefTSingleValue(string value)
        {
            this.valueField = value;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "value")]
        public string Value
        {
            get { return this.valueField; }
            set
            {
                if ((this.valueField != value))
                {
                    this.valueField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdDataItemRefTValueRange")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdDataItemRefTValueRange : ValueRangeT
    {
        private string lowerValueField;
        private string upperValueField;
        public StdDataItemRefTValueRange()
        {
        }
        public StdDataItemRefTValueRange(string lowerValue, string upperValue)
        {
            this.lowerValueField = lowerValue;
            this.upperValueField = upperValue;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "lowerValue")]
        public string LowerValue
        {
            get { return this.lowerValueField; }
            set
            {
                if ((this.lowerValueField != value))
                {
                    this.lowerValueField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "upperValue")]
        public string UpperValue
        {
            get { return this.upperValueField; }
            set
            {
                if ((this.upperValueField != value))
                {
                    this.upperValueField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdEventRefT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "StdEventRefT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdEventRefT
    {
        private string eventCodeField;
        public StdEventRefT()
        {
        }
        public StdEventRefT(string eventCode)
        {
            this.eventCodeField = eventCode;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "token", AttributeName = "eventCode")]
        public string EventCode
        {
            get { return this.eventCodeField; }
            set
            {
                if ((this.eventCodeField != value))
                {
                    this.eventCodeField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdRecordItemRefT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "StdRecordItemRefT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdRecordItemRefT : StdDataItemRefT
    {

        private byte subindexField;
        public StdRecordItemRefT()
        {
        }

        public StdRecordItemRefT(byte subindex)
        {
            this.subindexField = subindex;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "subindex")]
        public byte Subindex
        {
            get { return this.subindexField; }
            set
            {
                if ((this.subindexField != value))
                {
                    this.subindexField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdSingleValueRefT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "StdSingleValueRefT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdSingleValueRefT
    {
        private string valueField;
        public StdSingleValueRefT()
        {
        }
        public StdSingleValueRefT(string value)
        {
            this.valueField = value;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "value")]
        public string Value
        {
            get { return this.valueField; }
            set
            {
                if ((this.valueField != value))
                {
                    this.valueField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdValueRangeRefT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "StdValueRangeRefT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdValueRangeRefT
    {
        private string lowerValueField;
        private string upperValueField;
        public StdValueRangeRefT()
        {
        }
        public StdValueRangeRefT(string lowerValue, string upperValue)
        {
            this.lowerValueField = lowerValue;
            this.upperValueField = upperValue;
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "lowerValue")]
        public string LowerValue
        {
            get { return this.lowerValueField; }
            set
            {
                if ((this.lowerValueField != value))
                {
                    this.lowerValueField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "upperValue")]
        public string UpperValue
        {
            get { return this.upperValueField; }
            set
            {
                if ((this.upperValueField != value))
                {
                    this.upperValueField = value;
                }
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [Serializable()]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "StdVariableRefT")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "StdVariableRefT")]
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdVariableRefT : StdDataItemRefT
    {
        private System.Collections.Generic.List<StdVariableRefTStdRecordItemRef> stdRecordItemRefField;
        private string idField;
        private string defaultValueField;
        private byte fixedLengthRestrictionField;
        private bool fixedLengthRestrictionFieldSpecified;

        public StdVariableRefT()
        {
        }

        public StdVariableRefT(List<StdVariableRefTStdRecordItemRef> stdRecordItemRef, string id, string defaultValue, byte fixedLengthRestriction, bool fixedLengthRestrictionSpecified)
        {
            this.stdRecordItemRefField = stdRecordItemRef;
            this.idField = id;
            this.defaultValueField = defaultValue;
            this.fixedLengthRestrictionField = fixedLengthRestriction;
            this.fixedLengthRestrictionFieldSpecified = fixedLengthRestrictionSpecified;
        }
        [System.Xml.Serialization.XmlElementAttribute("StdRecordItemRef")]
        public System.Collections.Generic.List<StdVariableRefTStdRecordItemRef> StdRecordItemRef
        {
            get { return this.stdRecordItemRefField; }
            set
            {
                if ((this.stdRecordItemRefField != value))
                {
                    this.stdRecordItemRefField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "token", AttributeName = "id")]
        public string Id
        {
            get { return this.idField; }
            set
            {
                if ((this.idField != value))
                {
                    this.idField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "defaultValue")]
        public string DefaultValue
        {
            get { return this.defaultValueField; }
            set
            {
                if ((this.defaultValueField != value))
                {
                    this.defaultValueField = value;
                }
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "fixedLengthRestriction")]
        public byte FixedLengthRestriction
        {
            get { return this.fixedLengthRestrictionField; }
            set
            {
                if ((this.fixedLengthRestrictionField != value))
                {
                    this.fixedLengthRestrictionField = value;
                    this.fixedLengthRestrictionFieldSpecified = true;
                }
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FixedLengthRestrictionSpecified
        {
            get { return this.fixedLengthRestrictionFieldSpecified; }
            set
            {
                if ((this.fixedLengthRestrictionFieldSpecified != value))
                {
                    this.fixedLengthRestrictionFieldSpecified = value;
                }
            }
        }
    }
}
