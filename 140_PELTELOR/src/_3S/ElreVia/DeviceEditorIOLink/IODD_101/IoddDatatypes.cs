using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;


namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="BooleanT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="BooleanT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class BooleanT : SimpleDatatypeT {
        
        private System.Collections.Generic.List<BooleanValueT> singleValue;
        
        public BooleanT() {
        }
        
        public BooleanT(System.Collections.Generic.List<BooleanValueT> singleValue) {
            this.singleValue = singleValue;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SingleValue")]
        public System.Collections.Generic.List<BooleanValueT> SingleValue {
            get {
                return this.singleValue;
            }
            set {
                if ((this.singleValue != value)) {
                    this.singleValue = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="BooleanValueT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="BooleanValueT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class BooleanValueT : SingleValueT {
        
        private bool value;
        
        public BooleanValueT() {
        }
        
        public BooleanValueT(bool value) {
            this.value = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="value")]
        public bool Value {
            get {
                return this.value;
            }
            set {
                if ((this.value != value)) {
                    this.value = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="CollectionT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="CollectionT")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ExternalTextCollectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EventCollectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UnitCollectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IODDStandardEventCollectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IODDStandardVariableCollectionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuCollectionT))]
    public class CollectionT {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="CommNetworkProfileT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="CommNetworkProfileT")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IOLinkCommNetworkProfileT))]
    public abstract class CommNetworkProfileT {
        
        public CommNetworkProfileT() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Float32ValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IntegerValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BooleanValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIntegerValueT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="SingleValueT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="SingleValueT")]
    public abstract class SingleValueT : AbstractValueT {
        
        public SingleValueT() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="ConditionT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="ConditionT")]
    public class ConditionT {
        
        private string variableId;
        
        private byte subindex;
        
        private bool subindexSpecified;
        
        private byte value;
        
        public ConditionT() {
        }
        
        public ConditionT(string variableId, byte subindex, bool subindexSpecified, byte value) {
            this.variableId = variableId;
            this.subindex = subindex;
            this.subindexSpecified = subindexSpecified;
            this.value = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="variableId", DataType="token")]
        public string VariableId {
            get {
                return this.variableId;
            }
            set {
                if ((this.variableId != value)) {
                    this.variableId = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="subindex")]
        public byte Subindex {
            get {
                return this.subindex;
            }
            set {
                if ((this.subindex != value)) {
                    this.subindex = value;
                    subindexSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SubindexSpecified {
            get {
                return this.subindexSpecified;
            }
            set {
                if ((this.subindexSpecified != value)) {
                    this.subindexSpecified = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="value")]
        public byte Value {
            get {
                return this.value;
            }
            set {
                if ((this.value != value)) {
                    this.value = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="DatatypeCollectionT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="DatatypeCollectionT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DatatypeCollectionT : CollectionT {
        
        private System.Collections.Generic.List<DatatypeT> datatype;
        
        public DatatypeCollectionT() {
        }
        
        public DatatypeCollectionT(System.Collections.Generic.List<DatatypeT> datatype) {
            this.datatype = datatype;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Datatype")]
        public System.Collections.Generic.List<DatatypeT> Datatype {
            get {
                return this.datatype;
            }
            set {
                if ((this.datatype != value)) {
                    this.datatype = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="DatatypeRefT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true, ElementName="DatatypeRefT")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DatatypeRefT {
        
        private string datatypeId;
        
        public DatatypeRefT() {
        }
        
        public DatatypeRefT(string datatypeId) {
            this.datatypeId = datatypeId;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="datatypeId", DataType="token")]
        public string DatatypeId {
            get {
                return this.datatypeId;
            }
            set {
                if ((this.datatypeId != value)) {
                    this.datatypeId = value;
                }
            }
        }
    }
}
