namespace PELTELOR.ElreVia.DeviceEditorIOLink {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="CustomType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", ElementName="CustomType", IsNullable=true)]
    public class CustomType {
        
        private System.Collections.Generic.List<System.Xml.XmlElement> anyField;
        
        public CustomType() {
        }
        
        public CustomType(System.Collections.Generic.List<System.Xml.XmlElement> any) {
            this.anyField = any;
        }

        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public System.Collections.Generic.List<System.Xml.XmlElement> Any {
            get {
                return this.anyField;
            }
            set {
                if ((this.anyField != value)) {
                    this.anyField = value;
                }
            }
        }
    }
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="ParameterSectionType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", ElementName="ParameterSectionType", IsNullable=true)]
    public class ParameterSectionType {
        
        private StringRefType nameField;
        
        private StringRefType descriptionField;
        
        private object[] itemsField;
        
        public ParameterSectionType() {
        }
        
        public ParameterSectionType(StringRefType name, StringRefType description, object[] items) {
            this.nameField = name;
            this.descriptionField = description;
            this.itemsField = items;
        }

        [System.Xml.Serialization.XmlElementAttribute("Name", Order=0)]
        public StringRefType Name {
            get {
                return this.nameField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Name");
                }
                if ((this.nameField != value)) {
                    this.nameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Description", Order=1)]
        public StringRefType Description {
            get {
                return this.descriptionField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Description");
                }
                if ((this.descriptionField != value)) {
                    this.descriptionField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Parameter", typeof(ParameterType), Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("ParameterSection", typeof(ParameterSectionType), Order=2)]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                if ((this.itemsField != value)) {
                    this.itemsField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="DriverInfoType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", ElementName="DriverInfoType", IsNullable=true)]
    public class DriverInfoType {
        
        private System.Collections.Generic.List<DriverInfoTypeRequiredCyclicTask> requiredCyclicTaskField;
        
        private System.Collections.Generic.List<DriverInfoTypeRequiredExternalEventTask> requiredExternalEventTaskField;
        
        private System.Collections.Generic.List<DriverInfoTypeRequiredLib> requiredLibField;
        
        private DriverInfoTypeScan scanField;
        
        private System.Collections.Generic.List<DriverInfoTypeRequiredLibEx> requiredLibExField;
        
        private bool needsBusCycleField;

        private StopResetBehaviourType stopResetBehaviourField;

        private bool stopResetBehaviourSpecifiedField;
        
        private string stopResetBehaviourUserProgramField;
        
        private bool updateIosInStopField;
        
        private string defaultBusCycleTaskField;
        
        private bool useSlowestTaskField;
        
        private bool needsBusCycleBeforeReadInputsField;
        
        public DriverInfoType() {
            this.needsBusCycleField = false;
            this.updateIosInStopField = false;
            this.useSlowestTaskField = false;
            this.needsBusCycleBeforeReadInputsField = false;
        }

        [System.Xml.Serialization.XmlElementAttribute("RequiredCyclicTask", Order=0)]
        public System.Collections.Generic.List<DriverInfoTypeRequiredCyclicTask> RequiredCyclicTask {
            get {
                return this.requiredCyclicTaskField;
            }
            set {
                if ((this.requiredCyclicTaskField != value)) {
                    this.requiredCyclicTaskField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RequiredExternalEventTask", Order=1)]
        public System.Collections.Generic.List<DriverInfoTypeRequiredExternalEventTask> RequiredExternalEventTask {
            get {
                return this.requiredExternalEventTaskField;
            }
            set {
                if ((this.requiredExternalEventTaskField != value)) {
                    this.requiredExternalEventTaskField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RequiredLib", Order=2)]
        public System.Collections.Generic.List<DriverInfoTypeRequiredLib> RequiredLib {
            get {
                return this.requiredLibField;
            }
            set {
                if ((this.requiredLibField != value)) {
                    this.requiredLibField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Scan", Order=3)]
        public DriverInfoTypeScan Scan {
            get {
                return this.scanField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Scan");
                }
                if ((this.scanField != value)) {
                    this.scanField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RequiredLibEx", Order=4)]
        public System.Collections.Generic.List<DriverInfoTypeRequiredLibEx> RequiredLibEx {
            get {
                return this.requiredLibExField;
            }
            set {
                if ((this.requiredLibExField != value)) {
                    this.requiredLibExField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="needsBusCycle")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NeedsBusCycle {
            get {
                return this.needsBusCycleField;
            }
            set {
                if ((this.needsBusCycleField != value)) {
                    this.needsBusCycleField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="StopResetBehaviour")]
        public StopResetBehaviourType StopResetBehaviour {
            get {
                return this.stopResetBehaviourField;
            }
            set {
                if ((this.stopResetBehaviourField != value)) {
                    this.stopResetBehaviourField = value;
                    this.StopResetBehaviourSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StopResetBehaviourSpecified {
            get {
                return this.stopResetBehaviourSpecifiedField;
            }
            set {
                if ((this.stopResetBehaviourSpecifiedField != value)) {
                    this.stopResetBehaviourSpecifiedField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="StopResetBehaviourUserProgram")]
        public string StopResetBehaviourUserProgram {
            get {
                return this.stopResetBehaviourUserProgramField;
            }
            set {
                if ((this.stopResetBehaviourUserProgramField != value)) {
                    this.stopResetBehaviourUserProgramField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="UpdateIosInStop")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UpdateIosInStop {
            get {
                return this.updateIosInStopField;
            }
            set {
                if ((this.updateIosInStopField != value)) {
                    this.updateIosInStopField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="defaultBusCycleTask")]
        public string DefaultBusCycleTask {
            get {
                return this.defaultBusCycleTaskField;
            }
            set {
                if ((this.defaultBusCycleTaskField != value)) {
                    this.defaultBusCycleTaskField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="useSlowestTask")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UseSlowestTask {
            get {
                return this.useSlowestTaskField;
            }
            set {
                if ((this.useSlowestTaskField != value)) {
                    this.useSlowestTaskField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="needsBusCycleBeforeReadInputs")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NeedsBusCycleBeforeReadInputs {
            get {
                return this.needsBusCycleBeforeReadInputsField;
            }
            set {
                if ((this.needsBusCycleBeforeReadInputsField != value)) {
                    this.needsBusCycleBeforeReadInputsField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="DriverInfoTypeRequiredLib")]
    public class DriverInfoTypeRequiredLib {
        
        private System.Collections.Generic.List<FBInstanceType> fBInstanceField;
        
        private string libnameField;
        
        private string vendorField;
        
        private string versionField;
        
        private string identifierField;
        
        private string placeholderlibField;
        
        private bool loadAsSystemLibraryField;
        
        public DriverInfoTypeRequiredLib() {
            this.loadAsSystemLibraryField = true;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FBInstance", Order=0)]
        public System.Collections.Generic.List<FBInstanceType> FBInstance {
            get {
                return this.fBInstanceField;
            }
            set {
                if ((this.fBInstanceField != value)) {
                    this.fBInstanceField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="libname")]
        public string Libname {
            get {
                return this.libnameField;
            }
            set {
                if ((this.libnameField != value)) {
                    this.libnameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="vendor")]
        public string Vendor {
            get {
                return this.vendorField;
            }
            set {
                if ((this.vendorField != value)) {
                    this.vendorField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="version")]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                if ((this.versionField != value)) {
                    this.versionField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="identifier")]
        public string Identifier {
            get {
                return this.identifierField;
            }
            set {
                if ((this.identifierField != value)) {
                    this.identifierField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="placeholderlib")]
        public string Placeholderlib {
            get {
                return this.placeholderlibField;
            }
            set {
                if ((this.placeholderlibField != value)) {
                    this.placeholderlibField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="loadAsSystemLibrary")]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool LoadAsSystemLibrary {
            get {
                return this.loadAsSystemLibraryField;
            }
            set {
                if ((this.loadAsSystemLibraryField != value)) {
                    this.loadAsSystemLibraryField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="FBInstanceTypeInitialize")]
    public class FBInstanceTypeInitialize {
        
        private string methodNameField;
        
        public FBInstanceTypeInitialize() {
        }
        
        public FBInstanceTypeInitialize(string methodName) {
            this.methodNameField = methodName;
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="methodName")]
        public string MethodName {
            get {
                return this.methodNameField;
            }
            set {
                if ((this.methodNameField != value)) {
                    this.methodNameField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="FBInstanceTypeCyclicCall")]
    public class FBInstanceTypeCyclicCall {
        
        private string methodnameField;
        
        private FBInstanceTypeCyclicCallWhentocall whentocallField;
        
        private string taskField;
        
        public FBInstanceTypeCyclicCall() {
            this.taskField = "#eachtask";
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="methodname")]
        public string Methodname {
            get {
                return this.methodnameField;
            }
            set {
                if ((this.methodnameField != value)) {
                    this.methodnameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="whentocall")]
        public FBInstanceTypeCyclicCallWhentocall Whentocall {
            get {
                return this.whentocallField;
            }
            set {
                if ((this.whentocallField != value)) {
                    this.whentocallField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="task")]
        [System.ComponentModel.DefaultValueAttribute("#eachtask")]
        public string Task {
            get {
                return this.taskField;
            }
            set {
                if ((this.taskField != value)) {
                    this.taskField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="DriverInfoTypeScan")]
    public class DriverInfoTypeScan {
        
        private bool supportedField;
        
        private bool nominateField;
        
        private bool identifyField;

        private bool uploadDescriptionField;
        
        public DriverInfoTypeScan() {
            this.supportedField = false;
            this.nominateField = false;
            this.identifyField = false;
            this.uploadDescriptionField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="supported")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Supported {
            get {
                return this.supportedField;
            }
            set {
                if ((this.supportedField != value)) {
                    this.supportedField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="nominate")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Nominate {
            get {
                return this.nominateField;
            }
            set {
                if ((this.nominateField != value)) {
                    this.nominateField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="identify")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Identify {
            get {
                return this.identifyField;
            }
            set {
                if ((this.identifyField != value)) {
                    this.identifyField = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="uploadDescription")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UploadDescription {
            get {
                return this.uploadDescriptionField;
            }
            set {
                if ((this.uploadDescriptionField != value)) {
                    this.uploadDescriptionField = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="DriverInfoTypeRequiredLibEx")]
    public class DriverInfoTypeRequiredLibEx {
        
        private System.Collections.Generic.List<FBInstanceType> fBInstanceField;
        
        private string libnameField;
        
        private string vendorField;
        
        private string versionField;
        
        private string identifierField;
        
        private string clientField;
        
        private string placeholderlibField;
        
        private bool loadAsSystemLibraryField;
        
        public DriverInfoTypeRequiredLibEx() {
            this.loadAsSystemLibraryField = true;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FBInstance", Order=0)]
        public System.Collections.Generic.List<FBInstanceType> FBInstance {
            get {
                return this.fBInstanceField;
            }
            set {
                if ((this.fBInstanceField != value)) {
                    this.fBInstanceField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="libname")]
        public string Libname {
            get {
                return this.libnameField;
            }
            set {
                if ((this.libnameField != value)) {
                    this.libnameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="vendor")]
        public string Vendor {
            get {
                return this.vendorField;
            }
            set {
                if ((this.vendorField != value)) {
                    this.vendorField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="version")]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                if ((this.versionField != value)) {
                    this.versionField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="identifier")]
        public string Identifier {
            get {
                return this.identifierField;
            }
            set {
                if ((this.identifierField != value)) {
                    this.identifierField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="client")]
        public string Client {
            get {
                return this.clientField;
            }
            set {
                if ((this.clientField != value)) {
                    this.clientField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="placeholderlib")]
        public string Placeholderlib {
            get {
                return this.placeholderlibField;
            }
            set {
                if ((this.placeholderlibField != value)) {
                    this.placeholderlibField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="loadAsSystemLibrary")]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool LoadAsSystemLibrary {
            get {
                return this.loadAsSystemLibraryField;
            }
            set {
                if ((this.loadAsSystemLibraryField != value)) {
                    this.loadAsSystemLibraryField = value;
                }
            }
        }
    }
}
