using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "FeaturesT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "FeaturesT", IsNullable = true)]
    public class FeaturesT
    {
        public FeaturesT()
        {
        }
        
        public FeaturesT(SupportedAccessLocksT supportedAccessLocks, bool blockParameter, bool dataStorage, List<UInt16> profileCharacteristic)
        {
            this.supportedAccessLocks = supportedAccessLocks;
            this.blockParameter = blockParameter;
            this.dataStorage = dataStorage;
            this.profileCharacteristic = profileCharacteristic;
        }
        
        private SupportedAccessLocksT supportedAccessLocks;
        
        private bool blockParameter;
        
        private bool dataStorage;
        
        private List<UInt16> profileCharacteristic;
        
        [XmlElementAttribute(ElementName = "SupportedAccessLocks")]
        public SupportedAccessLocksT SupportedAccessLocks
        {
            get
            {
                return this.supportedAccessLocks;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("SupportedAccessLocks");
                }
                if ((System.Object.ReferenceEquals(this.supportedAccessLocks, value)
                            != true))
                {
                    this.supportedAccessLocks = value;
                }
            }
        }
        
        [XmlAttributeAttribute(AttributeName = "blockParameter")]
        public bool BlockParameter
        {
            get
            {
                return this.blockParameter;
            }
            set
            {
                if ((this.blockParameter.Equals(value) != true))
                {
                    this.blockParameter = value;
                }
            }
        }
        
        [XmlAttributeAttribute(AttributeName = "dataStorage")]
        public bool DataStorage
        {
            get
            {
                return this.dataStorage;
            }
            set
            {
                if ((this.dataStorage.Equals(value) != true))
                {
                    this.dataStorage = value;
                }
            }
        }
        
        [XmlAttributeAttribute(AttributeName = "profileCharacteristic")]
        public List<UInt16> ProfileCharacteristic
        {
            get
            {
                return this.profileCharacteristic;
            }
            set
            {
                if ((System.Object.ReferenceEquals(this.profileCharacteristic, value) != true))
                {
                    this.profileCharacteristic = value;
                }
            }
        }
    }
}
