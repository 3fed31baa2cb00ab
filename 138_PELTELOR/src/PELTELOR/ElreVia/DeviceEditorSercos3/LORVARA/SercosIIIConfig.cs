/*
 * Maps a device configuration XML document onto classes for
 * System.Xml.Serialization.XmlSerializer. config holds ipConfig, topologyCheck, timing and process
 * data sizes, a hotplug switch and custom content, while slave groups an electronicLabel, cp2,
 * cp3, cp4 and genericParameters. Most elements are backed by a public double-underscore field
 * that the serializer reads and writes, and the matching public properties are marked XmlIgnore
 * and only front those fields. Elements with a ...Specified companion are written only while that
 * flag is true, and property setters raise the flag. MakeSchemaCompliant runs top-down from slave
 * through cp2 into mandatoryParameters, where it adds a required SCPclassification entry.
 */
namespace PELTELOR.ElreVia.DeviceEditorSercos3.LORVARA {
    using System;
    using System.Xml.Serialization;
    using System.Collections;
    using System.Xml.Schema;
    using System.ComponentModel;
    
    
    /// <summary>
    /// Top-level settings class. Which of its elements appear in the output is decided by the
    /// Specified flags and by whether object fields are null, and the constructor and the lazy
    /// getters below set both.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="config")]
    [System.SerializableAttribute()]
    public class config {
        
        /// <summary>
        /// Serialized ipConfig element. A null field leaves the element out because IsNullable is
        /// false, but the ipConfig property fills the field on first read, and after that the
        /// element is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ipConfig", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(ipConfig))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ipConfig __ipConfig;
        
        [System.Xml.Serialization.XmlElementAttribute("topologyCheck", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(topologyCheck))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public topologyCheck __topologyCheck;
        
        /// <summary>
        /// Stored as unsignedByte. It is written only while __timingMethodSpecified is true, and
        /// the constructor sets that flag through the timingMethod setter, so a new config writes
        /// timingMethod with value 1.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("timingMethod", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedByte")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public byte __timingMethod;
        
        /// <summary>
        /// The serializer finds this companion flag by name (field name plus Specified). When it is
        /// false, __timingMethod is omitted on write, and deserialization sets it to true when the
        /// element is present. XmlIgnore keeps the flag itself out of the XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __timingMethodSpecified;
        
        /// <summary>
        /// Left unflagged after construction, so outProcessDataSize is omitted until a value is
        /// assigned through the property or the flag is set directly. inProcessDataSize below
        /// behaves the same way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("outProcessDataSize", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __outProcessDataSize;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __outProcessDataSizeSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("inProcessDataSize", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __inProcessDataSize;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __inProcessDataSizeSpecified;
        
        /// <summary>
        /// Written by default because the constructor assigns false through the hotplugEnable
        /// property, and that setter raises __hotplugEnableSpecified.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("hotplugEnable", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __hotplugEnable;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __hotplugEnableSpecified;
        
        /// <summary>
        /// Free-form content. The custom class has a single Any field that holds an arbitrary XML
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("custom", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(custom))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public custom __custom;
        
        /// <summary>
        /// Lazy getter. Reading ipConfig on a config that has none creates one with empty ipAddress
        /// and netmask, so the next serialization writes that empty element. Assigning null removes
        /// it again. The topologyCheck and custom properties follow the same pattern.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ipConfig ipConfig {
            get {
                if ((__ipConfig==null)) {
                    __ipConfig = new ipConfig();
                }
                return __ipConfig;
            }
            set {
                __ipConfig = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public topologyCheck topologyCheck {
            get {
                if ((__topologyCheck==null)) {
                    __topologyCheck = new topologyCheck();
                }
                return __topologyCheck;
            }
            set {
                __topologyCheck = value;
            }
        }

        /// <summary>
        /// Each value property's setter also raises its Specified flag, so the element is written
        /// even when the value equals the type's default. The flag can only be lowered again
        /// through the public __...Specified field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public byte timingMethod {
            get {
                return __timingMethod;
            }
            set {
                __timingMethod = value;
                __timingMethodSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public uint outProcessDataSize {
            get {
                return __outProcessDataSize;
            }
            set {
                __outProcessDataSize = value;
                __outProcessDataSizeSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public uint inProcessDataSize {
            get {
                return __inProcessDataSize;
            }
            set {
                __inProcessDataSize = value;
                __inProcessDataSizeSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool hotplugEnable {
            get {
                return __hotplugEnable;
            }
            set {
                __hotplugEnable = value;
                __hotplugEnableSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public custom custom {
            get {
                if ((__custom==null)) {
                    __custom = new custom();
                }
                return __custom;
            }
            set {
                __custom = value;
            }
        }
        
        /// <summary>
        /// Defaults go through the properties rather than the fields, so their Specified flags are
        /// raised. As a result timingMethod 1 and hotplugEnable false are written by default, while
        /// the two process data sizes are not.
        /// </summary>
        public config() {
            this.timingMethod = ((byte)(1));
            this.hotplugEnable = false;
        }

        /// <summary>
        /// Does nothing and does not forward to any child, so calling it on a config leaves the
        /// object unchanged.
        /// </summary>
        public void MakeSchemaCompliant() {

        }
    }
    
    /// <summary>
    /// Base type carrying the two string elements. ipConfig derives from it and adds no members, so
    /// both serialize the same fields.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ipConfigType")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [System.SerializableAttribute()]
    public class ipConfigType {
        
        /// <summary>
        /// Plain string with no Specified companion. Null omits the element, and an empty string
        /// writes an empty element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ipAddress", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __ipAddress;
        
        [System.Xml.Serialization.XmlElementAttribute("netmask", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __netmask;
        
        [System.Xml.Serialization.XmlIgnore()]
        public string ipAddress {
            get {
                return __ipAddress;
            }
            set {
                __ipAddress = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public string netmask {
            get {
                return __netmask;
            }
            set {
                __netmask = value;
            }
        }
        
        /// <summary>
        /// Both strings start as String.Empty rather than null, so a freshly created ipConfig
        /// writes empty ipAddress and netmask elements instead of leaving them out.
        /// </summary>
        public ipConfigType() {
            this.ipAddress = String.Empty;
            this.netmask = String.Empty;
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    /// <summary>
    /// Type actually held by config.__ipConfig. It gives the element the type name ipConfig while
    /// reusing every member of ipConfigType.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ipConfig")]
    [System.SerializableAttribute()]
    public class ipConfig : ipConfigType {
        public ipConfig() {
        }
        
        /// <summary>
        /// Hides the base method with new instead of overriding it, so the version that runs
        /// depends on the static type of the reference. Both end in the empty base body.
        /// </summary>
        public new void MakeSchemaCompliant() {
            base.MakeSchemaCompliant();
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="topologyCheck")]
    [System.SerializableAttribute()]
    public class topologyCheck {
        
        /// <summary>
        /// No DataType is given, so the serializer maps topologyType by that type's own definition.
        /// The paired __topologySpecified flag controls whether the element is emitted.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("topology", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public topologyType __topology;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __topologySpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("checkTopology", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __checkTopology;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __checkTopologySpecified;
        
        [System.Xml.Serialization.XmlIgnore()]
        public topologyType topology {
            get {
                return __topology;
            }
            set {
                __topology = value;
                __topologySpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool checkTopology {
            get {
                return __checkTopology;
            }
            set {
                __checkTopology = value;
                __checkTopologySpecified = true;
            }
        }
        
        /// <summary>
        /// Both flags are raised without assigning values, so a new topologyCheck writes topology
        /// with the default value of topologyType and writes checkTopology as false.
        /// </summary>
        public topologyCheck() {
            this.__topologySpecified = true;
            this.__checkTopologySpecified = true;
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="custom")]
    [System.SerializableAttribute()]
    public class custom {
        
        /// <summary>
        /// Takes a child element of any name, so custom content passes through deserialization and
        /// serialization without a fixed shape. Because the field is a single XmlElement rather
        /// than an array, it holds one element.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        public custom() {
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="mandatoryRingParameters")]
    [System.SerializableAttribute()]
    public class mandatoryRingParameters {
        
        [System.Xml.Serialization.XmlElementAttribute("commCycleTime", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __commCycleTime;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __commCycleTimeSpecified;
        
        [System.Xml.Serialization.XmlIgnore()]
        public uint commCycleTime {
            get {
                return __commCycleTime;
            }
            set {
                __commCycleTime = value;
                __commCycleTimeSpecified = true;
            }
        }
        
        /// <summary>
        /// Raises __commCycleTimeSpecified without setting a value, so a new instance writes
        /// commCycleTime as 0 until the property is assigned.
        /// </summary>
        public mandatoryRingParameters() {
            this.__commCycleTimeSpecified = true;
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    /// <summary>
    /// One slave entry: an electronicLabel, three boolean flags, an address, and the cp2, cp3, cp4
    /// and genericParameters child blocks. Object children are created lazily by their properties,
    /// and the boolean flags stay unwritten until they are set.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="slave")]
    [System.SerializableAttribute()]
    public class slave {
        
        [System.Xml.Serialization.XmlElementAttribute("electronicLabel", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(electronicLabel))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public electronicLabel __electronicLabel;
        
        /// <summary>
        /// The constructor does not touch optional, hotPluggable or S_IP_Support, so each starts
        /// with its Specified flag false and none is written until assigned.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("optional", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __optional;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __optionalSpecified;
        
        /// <summary>
        /// Held as a string because the serializer maps the xs:integer data type to string. The
        /// text is therefore neither parsed nor range-checked here. vendorCode in electronicLabel
        /// uses the same mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SERCOSaddress", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="integer")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __SERCOSaddress;
        
        [System.Xml.Serialization.XmlElementAttribute("hotPluggable", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __hotPluggable;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __hotPluggableSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("S_IP_Support", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __S_IP_Support;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __S_IP_SupportSpecified;
        
        /// <summary>
        /// cp2, cp3 and cp4 are separate element types, and only cp2 takes part in
        /// MakeSchemaCompliant.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("cp2", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(cp2))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public cp2 __cp2;
        
        [System.Xml.Serialization.XmlElementAttribute("cp3", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(cp3))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public cp3 __cp3;
        
        [System.Xml.Serialization.XmlElementAttribute("cp4", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(cp4))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public cp4 __cp4;
        
        [System.Xml.Serialization.XmlElementAttribute("genericParameters", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(genericParameters))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public genericParameters __genericParameters;
        
        /// <summary>
        /// Same lazy getter as the other object-valued properties. Reading it on a slave that has
        /// none creates an empty electronicLabel, which is then serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public electronicLabel electronicLabel {
            get {
                if ((__electronicLabel==null)) {
                    __electronicLabel = new electronicLabel();
                }
                return __electronicLabel;
            }
            set {
                __electronicLabel = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool optional {
            get {
                return __optional;
            }
            set {
                __optional = value;
                __optionalSpecified = true;
            }
        }
        
        /// <summary>
        /// Unlike the boolean properties, this setter has no flag to raise. Null omits the element,
        /// and any other string, including an empty one, is written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string SERCOSaddress {
            get {
                return __SERCOSaddress;
            }
            set {
                __SERCOSaddress = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool hotPluggable {
            get {
                return __hotPluggable;
            }
            set {
                __hotPluggable = value;
                __hotPluggableSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool S_IP_Support {
            get {
                return __S_IP_Support;
            }
            set {
                __S_IP_Support = value;
                __S_IP_SupportSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public cp2 cp2 {
            get {
                if ((__cp2==null)) {
                    __cp2 = new cp2();
                }
                return __cp2;
            }
            set {
                __cp2 = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public cp3 cp3 {
            get {
                if ((__cp3==null)) {
                    __cp3 = new cp3();
                }
                return __cp3;
            }
            set {
                __cp3 = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public cp4 cp4 {
            get {
                if ((__cp4==null)) {
                    __cp4 = new cp4();
                }
                return __cp4;
            }
            set {
                __cp4 = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public genericParameters genericParameters {
            get {
                if ((__genericParameters==null)) {
                    __genericParameters = new genericParameters();
                }
                return __genericParameters;
            }
            set {
                __genericParameters = value;
            }
        }
        
        /// <summary>
        /// Only SERCOSaddress is initialised, to String.Empty. A new slave therefore writes an
        /// empty SERCOSaddress element and none of the optional booleans.
        /// </summary>
        public slave() {
            this.SERCOSaddress = String.Empty;
        }

        /// <summary>
        /// Walks only the cp2 branch. Because it goes through the cp2 property, a slave without cp2
        /// gains one, and the call continues into cp2.mandatoryParameters, which adds an
        /// SCPclassification if none exists. Example: after the call, a new slave serializes
        /// cp2/mandatoryParameters with allowedMstLosses 0 and one SCPclassification with ProfileID
        /// 0 and version 0. electronicLabel, cp3, cp4 and genericParameters are left untouched.
        /// </summary>
        public void MakeSchemaCompliant() {
            
            this.cp2.MakeSchemaCompliant();
        }
    }
    
    /// <summary>
    /// Identity block made of vendorCode, deviceID and a list of parameter elements. None of its
    /// fields are initialised, so both strings are omitted until assigned.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="electronicLabel")]
    [System.SerializableAttribute()]
    public class electronicLabel {
        
        [System.Xml.Serialization.XmlElementAttribute("vendorCode", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="integer")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __vendorCode;
        
        [System.Xml.Serialization.XmlElementAttribute("deviceID", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __deviceID;
        
        /// <summary>
        /// A collection field tagged with XmlElement is written flat: each parameterType item
        /// becomes its own parameter element directly inside electronicLabel, with no wrapping list
        /// element. cp2, cp3 and cp4 use the same layout.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("parameter", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(parameterType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public parameterTypeCollection __parameterCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public string vendorCode {
            get {
                return __vendorCode;
            }
            set {
                __vendorCode = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public string deviceID {
            get {
                return __deviceID;
            }
            set {
                __deviceID = value;
            }
        }
        
        /// <summary>
        /// Creates the collection on first read, so callers can add items without a null check. An
        /// empty collection writes no parameter elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public parameterTypeCollection parameterCollection {
            get {
                if ((__parameterCollection==null)) {
                    __parameterCollection = new parameterTypeCollection();
                }
                return __parameterCollection;
            }
            set {
                __parameterCollection = value;
            }
        }

        public electronicLabel() {
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="cp2")]
    [System.SerializableAttribute()]
    public class cp2 {
        
        /// <summary>
        /// The only child that cp2.MakeSchemaCompliant reaches into.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("mandatoryParameters", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(mandatoryParameters))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public mandatoryParameters __mandatoryParameters;
        
        /// <summary>
        /// cp2's own parameter list, written as flat parameter elements inside cp2.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("parameter", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(parameterType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public parameterTypeCollection __parameterCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public mandatoryParameters mandatoryParameters {
            get {
                if ((__mandatoryParameters==null)) {
                    __mandatoryParameters = new mandatoryParameters();
                }
                return __mandatoryParameters;
            }
            set {
                __mandatoryParameters = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public parameterTypeCollection parameterCollection {
            get {
                if ((__parameterCollection==null)) {
                    __parameterCollection = new parameterTypeCollection();
                }
                return __parameterCollection;
            }
            set {
                __parameterCollection = value;
            }
        }
        
        public cp2() {
        }

        public void MakeSchemaCompliant() {
            
            // Reading mandatoryParameters through the property creates it when missing, and then
            // lets it add its required SCPclassification entry.
            this.mandatoryParameters.MakeSchemaCompliant();
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="mandatoryParameters")]
    [System.SerializableAttribute()]
    public class mandatoryParameters {
        
        /// <summary>
        /// Always written because the constructor raises __allowedMstLossesSpecified, so the
        /// default output is allowedMstLosses 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("allowedMstLosses", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __allowedMstLosses;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __allowedMstLossesSpecified;
        
        /// <summary>
        /// Written as repeated FSPTypeVersion elements. Unlike SCPclassificationCollection,
        /// MakeSchemaCompliant adds nothing here, so an empty collection emits no elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("FSPTypeVersion", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(FSPTypeVersion))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public FSPTypeVersionCollection __FSPTypeVersionCollection;
        
        /// <summary>
        /// moduleTypeCodes and functionGroups use the list types stringListType and idnListType.
        /// Their getters create empty instances on first read, and those instances are then
        /// serialized.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("moduleTypeCodes", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(stringListType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public stringListType __moduleTypeCodes;
        
        [System.Xml.Serialization.XmlElementAttribute("functionGroups", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(idnListType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public idnListType __functionGroups;
        
        /// <summary>
        /// Flat list of SCPclassification elements. MakeSchemaCompliant guarantees it holds at
        /// least one entry.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SCPclassification", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(SCPclassification))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SCPclassificationCollection __SCPclassificationCollection;
        
        [System.Xml.Serialization.XmlIgnore()]
        public uint allowedMstLosses {
            get {
                return __allowedMstLosses;
            }
            set {
                __allowedMstLosses = value;
                __allowedMstLossesSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public FSPTypeVersionCollection FSPTypeVersionCollection {
            get {
                if ((__FSPTypeVersionCollection==null)) {
                    __FSPTypeVersionCollection = new FSPTypeVersionCollection();
                }
                return __FSPTypeVersionCollection;
            }
            set {
                __FSPTypeVersionCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public stringListType moduleTypeCodes {
            get {
                if ((__moduleTypeCodes==null)) {
                    __moduleTypeCodes = new stringListType();
                }
                return __moduleTypeCodes;
            }
            set {
                __moduleTypeCodes = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public idnListType functionGroups {
            get {
                if ((__functionGroups==null)) {
                    __functionGroups = new idnListType();
                }
                return __functionGroups;
            }
            set {
                __functionGroups = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public SCPclassificationCollection SCPclassificationCollection {
            get {
                if ((__SCPclassificationCollection==null)) {
                    __SCPclassificationCollection = new SCPclassificationCollection();
                }
                return __SCPclassificationCollection;
            }
            set {
                __SCPclassificationCollection = value;
            }
        }
        
        public mandatoryParameters() {
            this.__allowedMstLossesSpecified = true;
        }

        /// <summary>
        /// Guarantees at least one SCPclassification: with zero entries it adds one, otherwise it
        /// visits every existing entry. Example: Count 0 becomes Count 1, holding ProfileID 0 and
        /// version 0, both flagged as specified by the SCPclassification constructor. Count 3 stays
        /// 3.
        /// </summary>
        public void MakeSchemaCompliant() {

            if (this.SCPclassificationCollection.Count == 0) {
                  // The entry returned by Add() gets the same MakeSchemaCompliant call that
                  // existing entries get in the else branch. Its output values come from the
                  // SCPclassification constructor defaults.
                  SCPclassification scplass = this.SCPclassificationCollection.Add();
                  scplass.MakeSchemaCompliant();
                }
            else {
                // Each existing entry gets its own MakeSchemaCompliant call. The loop neither adds
                // nor removes entries, so it enumerates a fixed set.
                foreach (SCPclassification scpclass in this.SCPclassificationCollection) {
                    scpclass.MakeSchemaCompliant();
                }
            }

        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="FSPTypeVersion")]
    [System.SerializableAttribute()]
    public class FSPTypeVersion {
        
        /// <summary>
        /// The constructor leaves this flag false, so P_S is written only after the P_S property is
        /// assigned, while type and version are always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_S", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public P_S __P_S;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __P_SSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("type", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __type;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __typeSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("version", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __version;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __versionSpecified;
        
        [System.Xml.Serialization.XmlIgnore()]
        public P_S P_S {
            get {
                return __P_S;
            }
            set {
                __P_S = value;
                __P_SSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public uint type {
            get {
                return __type;
            }
            set {
                __type = value;
                __typeSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public uint version {
            get {
                return __version;
            }
            set {
                __version = value;
                __versionSpecified = true;
            }
        }
        
        /// <summary>
        /// Raises the type and version flags but not __P_SSpecified, so a new instance writes type
        /// 0 and version 0 and omits P_S.
        /// </summary>
        public FSPTypeVersion() {
            this.__typeSpecified = true;
            this.__versionSpecified = true;
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SCPclassification")]
    [System.SerializableAttribute()]
    public class SCPclassification {
        
        /// <summary>
        /// ProfileID is an unsignedByte (0 to 255) and version is an unsignedInt. Both are emitted
        /// from construction onward.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ProfileID", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedByte")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public byte __ProfileID;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __ProfileIDSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("version", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __version;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __versionSpecified;
        
        [System.Xml.Serialization.XmlIgnore()]
        public byte ProfileID {
            get {
                return __ProfileID;
            }
            set {
                __ProfileID = value;
                __ProfileIDSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public uint version {
            get {
                return __version;
            }
            set {
                __version = value;
                __versionSpecified = true;
            }
        }
        
        /// <summary>
        /// Both flags start true, which lets mandatoryParameters.MakeSchemaCompliant add a bare
        /// instance and still get ProfileID and version elements in the output.
        /// </summary>
        public SCPclassification() {
            this.__ProfileIDSpecified = true;
            this.__versionSpecified = true;
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    /// <summary>
    /// Wraps a parameterTypeCollection and repeats its main operations (enumerate, add, index,
    /// count, clear, remove) so callers can treat cp3 itself as the list. It does not declare
    /// IEnumerable, so the serializer handles it as an ordinary class and writes only the flat
    /// parameter elements of __parameterCollection.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="cp3")]
    [System.SerializableAttribute()]
    public class cp3 {

        [System.Xml.Serialization.XmlElementAttribute("parameter", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(parameterType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public parameterTypeCollection __parameterCollection;

        /// <summary>
        /// DispId -4 is the COM identifier for a new enumerator, so COM clients can enumerate cp3.
        /// In C#, the public GetEnumerator alone is enough for foreach to work over cp3 by pattern.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
          return this.parameterCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Every member here goes through the parameterCollection property, which creates the
        /// collection if it is null. Count on an empty cp3 is therefore 0 rather than a null
        /// reference error.
        /// </summary>
        public parameterType Add(parameterType obj)
        { 
          return this.parameterCollection.Add ( obj );
        }
        /// <summary>
        /// XmlIgnore keeps the indexer and Count out of serialization. The indexer is read-only, so
        /// items change only through Add, Remove and Clear.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public parameterType this[int index]
        {
          get { return this.parameterCollection[index]; }
        }
        [System.Xml.Serialization.XmlIgnore()]
        public int Count
        {
          get { return this.parameterCollection.Count; }
        }
        public void Clear() {
          this.parameterCollection.Clear();
        }

        /// <summary>
        /// Looks the item up by position, removes it by value through the collection's typed
        /// Remove, and returns the removed item.
        /// </summary>
        public parameterType Remove(int index)
        {
          parameterType obj =  this.parameterCollection[index];
          this.parameterCollection.Remove ( obj );
          return obj;
        }
        
        /// <summary>
        /// Casts to ArrayList and uses its untyped Remove, which does nothing when obj is not in
        /// the list. An int argument binds to Remove(int) instead, so passing a boxed integer to
        /// this overload needs an explicit object cast.
        /// </summary>
        public void Remove(object obj)
        {
          ((ArrayList)this.parameterCollection).Remove ( obj );
        }

        /// <summary>
        /// Same lazy getter as elsewhere. Assigning a new collection replaces the list that every
        /// wrapper member above works on.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public parameterTypeCollection parameterCollection {
            get {
                if ((__parameterCollection==null)) {
                    __parameterCollection = new parameterTypeCollection();
                }
                return __parameterCollection;
            }
            set {
                __parameterCollection = value;
            }
        }

        public cp3() {
        }

        public void MakeSchemaCompliant() {
        }
    }
    
    /// <summary>
    /// Same wrapper as cp3 over its own parameterTypeCollection, serialized under the cp4 name. A
    /// change to either class is not picked up by the other.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="cp4")]
    [System.SerializableAttribute()]
    public class cp4 {

        [System.Xml.Serialization.XmlElementAttribute("parameter", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(parameterType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public parameterTypeCollection __parameterCollection;

        /// <summary>
        /// DispId -4 is the COM new-enumerator identifier, and the public GetEnumerator also lets
        /// foreach run over cp4 directly.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
          return this.parameterCollection.GetEnumerator();
        }
        
        public parameterType Add(parameterType obj)
        { 
          return this.parameterCollection.Add ( obj );
        }
        [System.Xml.Serialization.XmlIgnore()]
        public parameterType this[int index]
        {
          get { return this.parameterCollection[index]; }
        }
        [System.Xml.Serialization.XmlIgnore()]
        public int Count
        {
          get { return this.parameterCollection.Count; }
        }
        public void Clear() {
          this.parameterCollection.Clear();
        }

        /// <summary>
        /// Same as cp3.Remove(int): it looks the item up by position, removes it by value, and
        /// returns it.
        /// </summary>
        public parameterType Remove(int index)
        {
          parameterType obj =  this.parameterCollection[index];
          this.parameterCollection.Remove ( obj );
          return obj;
        }
        
        /// <summary>
        /// An int argument binds to the overload above. This one hands obj to ArrayList.Remove,
        /// which ignores values not in the list.
        /// </summary>
        public void Remove(object obj)
        {
          ((ArrayList)this.parameterCollection).Remove ( obj );
        }

        [System.Xml.Serialization.XmlIgnore()]
        public parameterTypeCollection parameterCollection {
            get {
                if ((__parameterCollection==null)) {
                    __parameterCollection = new parameterTypeCollection();
                }
                return __parameterCollection;
            }
            set {
                __parameterCollection = value;
            }
        }

        /// <summary>
        /// Sets no defaults. The collection is created on first access through parameterCollection.
        /// </summary>
        public cp4() {
        }

        public void MakeSchemaCompliant() {
        }
    }
}
