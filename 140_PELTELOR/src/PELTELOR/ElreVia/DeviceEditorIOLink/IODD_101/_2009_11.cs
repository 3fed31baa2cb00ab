using System;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIntegerValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IntegerValueRangeT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SingleValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Float32ValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ValueRangeT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IntegerValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BooleanValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Float32ValueRangeT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIntegerValueRangeT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "AbstractValueT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "AbstractValueT")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class AbstractValueT
    {

        private TextRefT nameField;

        public AbstractValueT()
        {
        }

        public AbstractValueT(TextRefT name)
        {
            this.nameField = name;
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Name")]
        public TextRefT Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Name");
                }
                if ((object.ReferenceEquals(this.nameField, value) != true))
                {
                    this.nameField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AbstractVariableT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VariableT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ObjectT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ObjectT")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IODDStandardVariableT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DataItemT))]
    public class ObjectT {

        private string idField;

        public ObjectT() {
        }

        public ObjectT(string id)
        {
            this.idField = id;
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "token", AttributeName = "id")]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                if ((this.idField != value))
                {
                    this.idField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "DataItemT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "DataItemT")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VariableT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IODDStandardVariableT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AbstractVariableT))]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DataItemT : ObjectT
    {

        private object itemField;

        public DataItemT()
        {
        }

        public DataItemT(object item)
        {
            this.itemField = item;
        }

        [System.Xml.Serialization.XmlElementAttribute("Datatype", typeof(DatatypeT))]
        [System.Xml.Serialization.XmlElementAttribute("DatatypeRef", typeof(DatatypeRefT))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                if ((this.itemField != value))
                {
                    this.itemField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VariableT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "AbstractVariableT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "AbstractVariableT")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IODDStandardVariableT))]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class AbstractVariableT : DataItemT
    {

        private System.Collections.Generic.List<RecordItemInfoT> recordItemInfoField;

        private TextRefT nameField;

        private TextRefT descriptionField;

        private AccessRightsT accessRightsField;

        private string defaultValueField;

        private bool dynamicField;

        public AbstractVariableT()
        {
            this.dynamicField = false;
        }

        [System.Xml.Serialization.XmlElementAttribute("RecordItemInfo")]
        public System.Collections.Generic.List<RecordItemInfoT> RecordItemInfo
        {
            get
            {
                return this.recordItemInfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.recordItemInfoField, value) != true))
                {
                    this.recordItemInfoField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Name")]
        public TextRefT Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Name");
                }
                if ((object.ReferenceEquals(this.nameField, value) != true))
                {
                    this.nameField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Description")]
        public TextRefT Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Description");
                }
                if ((object.ReferenceEquals(this.descriptionField, value) != true))
                {
                    this.descriptionField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "accessRights")]
        public AccessRightsT AccessRights
        {
            get
            {
                return this.accessRightsField;
            }
            set
            {
                if ((this.accessRightsField != value))
                {
                    this.accessRightsField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "defaultValue")]
        public string DefaultValue
        {
            get
            {
                return this.defaultValueField;
            }
            set
            {
                if ((this.defaultValueField != value))
                {
                    this.defaultValueField = value;
                }
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "dynamic")]
        public bool Dynamic
        {
            get
            {
                return this.dynamicField;
            }
            set
            {
                if ((this.dynamicField != value))
                {
                    this.dynamicField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BooleanT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeSpanT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StringT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OctetStringT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessDataUnionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(NumberT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Float32T))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIntegerT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IntegerT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "DatatypeT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "DatatypeT")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessDataOutUnionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessDataInUnionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SimpleDatatypeT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ComplexDatatypeT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ArrayT))]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class DatatypeT
    {
        private TextRefT nameField;
        private string idField;

        public DatatypeT() {
        }

        public DatatypeT(TextRefT name, string id)
        {
            this.nameField = name;
            this.idField = id;
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Name")]
        public TextRefT Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Name");
                }
                if ((object.ReferenceEquals(this.nameField, value) != true))
                {
                    this.nameField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "token", AttributeName = "id")]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                if ((this.idField != value))
                {
                    this.idField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RecordT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ArrayT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ComplexDatatypeT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ComplexDatatypeT")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class ComplexDatatypeT : DatatypeT
    {

        private bool subindexAccessSupportedField;
        public ComplexDatatypeT() {
            this.subindexAccessSupportedField = true;
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "subindexAccessSupported")]
        public bool SubindexAccessSupported
        {
            get
            {
                return this.subindexAccessSupportedField;
            }
            set
            {
                if ((this.subindexAccessSupportedField != value))
                {
                    this.subindexAccessSupportedField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ArrayT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "ArrayT")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ArrayT : ComplexDatatypeT
    {

        private object itemField;

        private uint countField;

        public ArrayT() {
        }

        public ArrayT(object item, uint count)
        {
            this.itemField = item;
            this.countField = count;
        }

        [System.Xml.Serialization.XmlElementAttribute("SimpleDatatype", typeof(SimpleDatatypeT))]
        [System.Xml.Serialization.XmlElementAttribute("DatatypeRef", typeof(DatatypeRefT))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                if ((this.itemField != value))
                {
                    this.itemField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "count")]
        public uint Count
        {
            get
            {
                return this.countField;
            }
            set
            {
                if ((this.countField != value))
                {
                    this.countField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BooleanT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeSpanT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TimeT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StringT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OctetStringT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(NumberT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Float32T))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIntegerT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IntegerT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "SimpleDatatypeT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = "SimpleDatatypeT")]
    public abstract class SimpleDatatypeT : DatatypeT
    {
        public SimpleDatatypeT() {
        }
    }
}
