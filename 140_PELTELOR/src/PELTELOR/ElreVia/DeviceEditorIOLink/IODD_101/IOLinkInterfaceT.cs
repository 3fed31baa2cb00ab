#pragma warning disable 1591

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IOLinkInterfaceT")]
    [XmlRootAttribute("IOLinkInterfaceT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IOLinkInterfaceT {
        
        private IOLinkInterfaceTBaudrate baudrateField;
        
        private uint physicsField;

        private bool physicsFieldSpecified;

        private uint minCycleTimeField;

        private bool sioSupportedField;
        
        public IOLinkInterfaceT() {
            this.physicsField = ((uint)(2));
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="baudrate")]
        public IOLinkInterfaceTBaudrate Baudrate {
            get {
                return this.baudrateField;
            }
            set {
                if ((this.baudrateField.Equals(value) != true)) {
                    this.baudrateField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="physics")]
        public uint Physics {
            get {
                return this.physicsField;
            }
            set {
                if ((this.physicsField.Equals(value) != true)) {
                    this.physicsField = value;
                    this.physicsFieldSpecified = true;
                }
            }
        }

        [XmlIgnore]
        public bool PhysicsSpecified {
            get {
                return this.physicsFieldSpecified;
            }
            set {
                if ((this.physicsFieldSpecified.Equals(value) != true)) {
                    this.physicsFieldSpecified = value;
                }
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="minCycleTime")]
        public uint MinCycleTime {
            get {
                return this.minCycleTimeField;
            }
            set {
                if ((this.minCycleTimeField.Equals(value) != true)) {
                    this.minCycleTimeField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="sioSupported")]
        public bool SioSupported {
            get {
                return this.sioSupportedField;
            }
            set {
                if ((this.sioSupportedField.Equals(value) != true)) {
                    this.sioSupportedField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
