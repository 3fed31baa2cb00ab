/*
 * Maps the Sercos III configuration XML onto classes that XmlSerializer reads and writes: ring
 * topology, parameter actions, localized texts, IDN lists, cross communication connections and the
 * master's process image. Each class stores its data in public double-underscore fields that carry
 * the XML attributes, and XmlIgnore properties give code a plain view of them. List properties
 * create their collection on first read, so callers get an empty list rather than null. Optional
 * numeric values pair with a Specified flag that the property setter raises, so the value is
 * written only once something has set it.
 */
namespace PELTELOR.ElreVia.DeviceEditorSercos3.LORVARA {
    using System;
    using System.Xml.Serialization;
    using System.ComponentModel;

    // The types of the Sercos III configuration XML that SercosIIIConfig.cs and LORVARAReader.cs
    // name but that are not in the checkout, written in the same generated style. Each collection
    // class of LORVARAReader.cs has its element here.

    /// <summary>Topology of the ring (topologyCheck/topology).</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="topologyType")]
    [System.SerializableAttribute()]
    public enum topologyType {
        /// <summary>
        /// No member carries an XmlEnum name, so the member names themselves are the XML text read
        /// and written; renaming one changes the accepted format.
        /// </summary>
        line,
        ring,
    }

    /// <summary>What a parameter entry does with its IDN (parameterType/action).</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="actionType")]
    [System.SerializableAttribute()]
    public enum actionType {
        /// <summary>
        /// As with topologyType, "write", "read" and "compare" are the exact XML strings, and any
        /// other text makes deserialization throw.
        /// </summary>
        write,
        read,
        compare,
    }

    /// <summary>Kind of an FSP type's IDNs: product specific (P) or standard (S).</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="P_S")]
    [System.SerializableAttribute()]
    public enum P_S {
        /// <summary>
        /// The single letters are the XML values verbatim; lowercase "p" or "s" is not accepted.
        /// </summary>
        P,
        S,
    }

    /// <summary>A text with the locale id of its language.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="stringLcId")]
    [System.SerializableAttribute()]
    public class stringLcId {

        /// <summary>
        /// Serialized as the lcId attribute, which is left out on write while __lcIdSpecified is
        /// false, because the serializer pairs the two by the field name plus Specified.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("lcId", DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __lcId;

        /// <summary>
        /// On read the serializer sets this true when the attribute is present, so a missing lcId
        /// can be told apart from an explicit lcId="0".
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __lcIdSpecified;

        /// <summary>
        /// XmlText makes the element's character content the text itself, so a stringLcId element
        /// holds no child elements.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute(DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __Value;

        [System.Xml.Serialization.XmlIgnore()]
        public uint lcId {
            get {
                return __lcId;
            }
            // Going through the property marks the id as present, so even 0 is then written;
            // assigning __lcId directly leaves the flag unchanged.
            set {
                __lcId = value;
                __lcIdSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public string Value {
            get {
                return __Value;
            }
            set {
                __Value = value;
            }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// reading.
        /// </summary>
        public stringLcId() {
        }
    }

    /// <summary>A list of texts, one "data" element each.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="stringListType")]
    [System.SerializableAttribute()]
    public class stringListType {

        /// <summary>
        /// There is no wrapping element: each "data" child sits directly under the list element and
        /// becomes one string in the collection, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("data", Type=typeof(System.String), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public dataCollection __dataCollection;

        [System.Xml.Serialization.XmlIgnore()]
        public dataCollection dataCollection {
            // Created lazily, so reading the property never yields null; an empty collection
            // writes no data elements at all.
            get {
                if ((__dataCollection==null)) {
                    __dataCollection = new dataCollection();
                }
                return __dataCollection;
            }
            // Null is allowed here; the next read through the getter replaces it with a fresh
            // empty collection.
            set {
                __dataCollection = value;
            }
        }

        public stringListType() {
        }
    }

    /// <summary>A list of IDNs, one "idn" element each.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="idnListType")]
    [System.SerializableAttribute()]
    public class idnListType {

        /// <summary>
        /// Each "idn" child is kept as its raw text; nothing here parses it into an EIDN or checks
        /// its form.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("idn", Type=typeof(System.String), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public idnCollection __idnCollection;

        [System.Xml.Serialization.XmlIgnore()]
        public idnCollection idnCollection {
            get {
                if ((__idnCollection==null)) {
                    __idnCollection = new idnCollection();
                }
                return __idnCollection;
            }
            set {
                __idnCollection = value;
            }
        }

        public idnListType() {
        }
    }

    /// <summary>Parameters of a slave or the ring beyond the mandatory ones.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="genericParameters")]
    [System.SerializableAttribute()]
    public class genericParameters {

        /// <summary>
        /// Each "parameter" child is read as a parameterType object and appended to the list, with
        /// no wrapper element around them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("parameter", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(parameterType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public parameterTypeCollection __parameterCollection;

        [System.Xml.Serialization.XmlIgnore()]
        public parameterTypeCollection parameterCollection {
            get {
                // Because of this lazy creation, code can append parameters without first
                // assigning a collection.
                if ((__parameterCollection==null)) {
                    __parameterCollection = new parameterTypeCollection();
                }
                return __parameterCollection;
            }
            set {
                __parameterCollection = value;
            }
        }

        public genericParameters() {
        }

        public void MakeSchemaCompliant() {
        }
    }

    /// <summary>A consumer of a connection: the slave's address and the IDNs it takes.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="consumer")]
    [System.SerializableAttribute()]
    public class consumer {

        /// <summary>
        /// xsd:integer has no fixed range, so XmlSerializer binds it to a string; the address stays
        /// text and must be parsed by whoever uses it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SERCOSaddress", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="integer")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __SERCOSaddress;

        /// <summary>
        /// The IDNs this consumer takes, as raw texts written after the SERCOSaddress element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("idn", Type=typeof(System.String), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public idnCollection __idnCollection;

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
        public idnCollection idnCollection {
            get {
                if ((__idnCollection==null)) {
                    __idnCollection = new idnCollection();
                }
                return __idnCollection;
            }
            set {
                __idnCollection = value;
            }
        }

        public consumer() {
        }
    }

    /// <summary>A cross communication connection: the producing slave, the IDNs it sends with
    /// their offsets and lengths, and its consumers.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="connection")]
    [System.SerializableAttribute()]
    public class connection {

        /// <summary>
        /// Like consumer.SERCOSaddress, the producer's integer address is held as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("producer", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="integer")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __producer;

        [System.Xml.Serialization.XmlElementAttribute("idn", Type=typeof(System.String), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public idnCollection __idnCollection;

        /// <summary>
        /// The serializer writes these lists in declaration order after the producer: every idn,
        /// then every offsetInsideIDN, then every length, then every consumer, each list keeping
        /// its own item order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("offsetInsideIDN", Type=typeof(System.UInt32), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public offsetInsideIDNCollection __offsetInsideIDNCollection;

        [System.Xml.Serialization.XmlElementAttribute("length", Type=typeof(System.UInt32), Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public lengthCollection __lengthCollection;

        [System.Xml.Serialization.XmlElementAttribute("consumer", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(consumer))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public consumerCollection __consumerCollection;

        /// <summary>
        /// Getter and setter pass the text through unchanged, with no check that it holds digits.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string producer {
            get {
                return __producer;
            }
            set {
                __producer = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public idnCollection idnCollection {
            get {
                if ((__idnCollection==null)) {
                    __idnCollection = new idnCollection();
                }
                return __idnCollection;
            }
            set {
                __idnCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public offsetInsideIDNCollection offsetInsideIDNCollection {
            get {
                if ((__offsetInsideIDNCollection==null)) {
                    __offsetInsideIDNCollection = new offsetInsideIDNCollection();
                }
                return __offsetInsideIDNCollection;
            }
            set {
                __offsetInsideIDNCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public lengthCollection lengthCollection {
            get {
                if ((__lengthCollection==null)) {
                    __lengthCollection = new lengthCollection();
                }
                return __lengthCollection;
            }
            set {
                __lengthCollection = value;
            }
        }

        /// <summary>
        /// Reading this on a connection without consumers creates an empty list, which still writes
        /// no consumer elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public consumerCollection consumerCollection {
            get {
                if ((__consumerCollection==null)) {
                    __consumerCollection = new consumerCollection();
                }
                return __consumerCollection;
            }
            set {
                __consumerCollection = value;
            }
        }

        public connection() {
        }
    }

    /// <summary>A variable of the process image: its name, the IDN it maps and its bit offset.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="variableType")]
    [System.SerializableAttribute()]
    public class variableType {

        /// <summary>
        /// A null name or idn is simply left out on write, since the serializer skips null members
        /// of non-nullable elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("name", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __name;

        [System.Xml.Serialization.XmlElementAttribute("idn", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __idn;

        /// <summary>
        /// Written as the bitOffset element only while __bitOffsetSpecified is true; otherwise the
        /// element is left out and the field reads 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("bitOffset", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __bitOffset;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __bitOffsetSpecified;

        [System.Xml.Serialization.XmlIgnore()]
        public string name {
            get {
                return __name;
            }
            set {
                __name = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public string idn {
            get {
                return __idn;
            }
            set {
                __idn = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public uint bitOffset {
            // Returns 0 both for an absent element and for an explicit 0; __bitOffsetSpecified
            // tells the two apart.
            get {
                return __bitOffset;
            }
            set {
                // Setting the offset through the property raises the flag, so an explicit offset
                // of 0 is still written.
                __bitOffset = value;
                __bitOffsetSpecified = true;
            }
        }

        public variableType() {
        }
    }

    /// <summary>The master's process image: its input and output variables.</summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="processMapping")]
    [System.SerializableAttribute()]
    public class processMapping {

        /// <summary>
        /// Inputs and outputs share variableType; only the element name, "input" or "output", tells
        /// the serializer which list an item belongs to.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("input", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(variableType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public variableTypeCollection __inputCollection;

        [System.Xml.Serialization.XmlElementAttribute("output", Form=System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable=false, Type=typeof(variableType))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public variableTypeCollection __outputCollection;

        [System.Xml.Serialization.XmlIgnore()]
        public variableTypeCollection inputCollection {
            get {
                // Both lists are created on first read, so an untouched process image serializes
                // as an empty processMapping element.
                if ((__inputCollection==null)) {
                    __inputCollection = new variableTypeCollection();
                }
                return __inputCollection;
            }
            set {
                __inputCollection = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public variableTypeCollection outputCollection {
            get {
                if ((__outputCollection==null)) {
                    __outputCollection = new variableTypeCollection();
                }
                return __outputCollection;
            }
            set {
                __outputCollection = value;
            }
        }

        public processMapping() {
        }
    }
}
