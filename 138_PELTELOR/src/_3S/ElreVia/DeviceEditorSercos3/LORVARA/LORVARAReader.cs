/*
 * Defines XML-serializable data types for a master configuration: parameterType records, a
 * masterType root that groups device info, configuration, ring parameters, slaves, connections and
 * process mapping, an info record, and typed ArrayList wrappers for their lists. Each data member
 * lives in a public double-underscore field that carries the XmlElement mapping and is what
 * XmlSerializer reads and writes. The like-named property is marked XmlIgnore and only forwards to
 * that field. For value-type members, a matching __…Specified flag, set by the property setter,
 * tells XmlSerializer whether to emit the element, so writing the field directly does not mark it
 * for output. Getters of reference-type members create an empty object on first read, which makes
 * that element appear on the next write.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceEditorSercos3.LORVARA {
	#pragma warning disable 1591

	/// <summary>
	/// Typed wrapper over ArrayList for parameterType items. Its members hide rather than override
	/// the ArrayList ones, so code holding the list as ArrayList or IList goes past these casts and
	/// can store any object.
	/// </summary>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class parameterTypeCollection : System.Collections.ArrayList {
			/// <summary>
			/// Returns the same instance it appended, so a caller can add a record and fill in its
			/// fields in one expression. ArrayList also accepts null here and stores it like any
			/// item.
			/// </summary>
			public parameterType Add(parameterType obj)
			{
				base.Add(obj);
				return obj;
			}
			/// <summary>
			/// Appends a freshly constructed parameterType, whose constructor sets idn to empty and
			/// marks action as specified, and returns it for filling in.
			/// </summary>
			public parameterType Add()
			{
				return this.Add(new parameterType());
			}
			/// <summary>
			/// The index may range from 0 to Count inclusive. ArrayList throws
			/// ArgumentOutOfRangeException outside that range.
			/// </summary>
			public void Insert(int index, parameterType obj)
			{
				base.Insert(index, obj);
			}
			/// <summary>
			/// Removes only the first matching item, compared by reference since parameterType does
			/// not override Equals. An item not in the list leaves the list unchanged.
			/// </summary>
			public void Remove(parameterType obj)
			{
				base.Remove(obj);
			}
			/// <summary>
			/// The getter casts, so an object of another type stored through the base indexer
			/// throws InvalidCastException here. A stored null comes back as null.
			/// </summary>
			public new parameterType this[int index]
			{
				get
				{
					return (parameterType)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	/// <summary>
	/// Same typed-wrapper shape as parameterTypeCollection, for variableType items.
	/// </summary>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class variableTypeCollection : System.Collections.ArrayList {
			public variableType Add(variableType obj)
			{
				base.Add(obj);
				return obj;
			}
			public variableType Add()
			{
				return this.Add(new variableType());
			}
			public void Insert(int index, variableType obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(variableType obj)
			{
				base.Remove(obj);
			}
			public new variableType this[int index]
			{
				get
				{
					return (variableType)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}


	/// <summary>
	/// String list with no parameterless Add, so every entry must be supplied by the caller.
	/// </summary>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class idnCollection : System.Collections.ArrayList {
			public System.String Add(System.String obj)
			{
				base.Add(obj);
				return obj;
			}
			public void Insert(int index, System.String obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(System.String obj)
			{
				// String equality compares text, so this removes the first entry with equal
				// characters, not necessarily the same instance.
				base.Remove(obj);
			}
			public new System.String this[int index]
			{
				get
				{
					return (System.String)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class slaveCollection : System.Collections.ArrayList {
			public slave Add(slave obj)
			{
				base.Add(obj);
				return obj;
			}
			public slave Add()
			{
				return this.Add(new slave());
			}
			public void Insert(int index, slave obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(slave obj)
			{
				base.Remove(obj);
			}
			public new slave this[int index]
			{
				get
				{
					return (slave)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	/// <summary>
	/// Same string-list shape as idnCollection: typed Add, Insert, Remove and indexer, with no
	/// parameterless Add.
	/// </summary>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class dataCollection : System.Collections.ArrayList {
			public System.String Add(System.String obj)
			{
				base.Add(obj);
				return obj;
			}
			public void Insert(int index, System.String obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(System.String obj)
			{
				base.Remove(obj);
			}
			public new System.String this[int index]
			{
				get
				{
					return (System.String)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class connectionCollection : System.Collections.ArrayList {
			public connection Add(connection obj)
			{
				base.Add(obj);
				return obj;
			}
			public connection Add()
			{
				return this.Add(new connection());
			}
			public void Insert(int index, connection obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(connection obj)
			{
				base.Remove(obj);
			}
			public new connection this[int index]
			{
				get
				{
					return (connection)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class SCPclassificationCollection : System.Collections.ArrayList {
			public SCPclassification Add(SCPclassification obj)
			{
				base.Add(obj);
				return obj;
			}
			public SCPclassification Add()
			{
				return this.Add(new SCPclassification());
			}
			public void Insert(int index, SCPclassification obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(SCPclassification obj)
			{
				base.Remove(obj);
			}
			public new SCPclassification this[int index]
			{
				get
				{
					return (SCPclassification)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class offsetInsideIDNCollection : System.Collections.ArrayList {
			public System.UInt32 Add(System.UInt32 obj)
			{
				base.Add(obj);
				return obj;
			}
			/// <summary>
			/// The literal 0 converts to uint and binds to the overload above, because methods
			/// declared in this class are preferred over the inherited ArrayList.Add(object). The
			/// list therefore stores a boxed UInt32 zero, matching what the indexer unboxes.
			/// </summary>
			public System.UInt32 Add()
			{
				return this.Add(0);
			}
			public void Insert(int index, System.UInt32 obj)
			{
				base.Insert(index, obj);
			}
			/// <summary>
			/// Boxed UInt32 values compare by value, so Remove(5) removes the first stored 5 rather
			/// than a particular box.
			/// </summary>
			public void Remove(System.UInt32 obj)
			{
				base.Remove(obj);
			}
			/// <summary>
			/// Unboxing requires the item to be boxed as exactly UInt32. A boxed Int32 placed
			/// through the base indexer throws InvalidCastException here.
			/// </summary>
			public new System.UInt32 this[int index]
			{
				get
				{
					return (System.UInt32)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class FSPTypeVersionCollection : System.Collections.ArrayList {
			public FSPTypeVersion Add(FSPTypeVersion obj)
			{
				base.Add(obj);
				return obj;
			}
			public FSPTypeVersion Add()
			{
				return this.Add(new FSPTypeVersion());
			}
			public void Insert(int index, FSPTypeVersion obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(FSPTypeVersion obj)
			{
				base.Remove(obj);
			}
			public new FSPTypeVersion this[int index]
			{
				get
				{
					return (FSPTypeVersion)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	/// <summary>
	/// Same as offsetInsideIDNCollection: a UInt32 list whose parameterless Add appends 0.
	/// </summary>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class lengthCollection : System.Collections.ArrayList {
			public System.UInt32 Add(System.UInt32 obj)
			{
				base.Add(obj);
				return obj;
			}
			public System.UInt32 Add()
			{
				return this.Add(0);
			}
			public void Insert(int index, System.UInt32 obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(System.UInt32 obj)
			{
				base.Remove(obj);
			}
			public new System.UInt32 this[int index]
			{
				get
				{
					return (System.UInt32)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class consumerCollection : System.Collections.ArrayList {
			public consumer Add(consumer obj)
			{
				base.Add(obj);
				return obj;
			}
			public consumer Add()
			{
				return this.Add(new consumer());
			}
			public void Insert(int index, consumer obj)
			{
				base.Insert(index, obj);
			}
			public void Remove(consumer obj)
			{
				base.Remove(obj);
			}
			public new consumer this[int index]
			{
				get
				{
					return (consumer)base[index];
				}
				set
				{
					base[index] = value;
				}
		}
	}

	/// <summary>
	/// One parameter record. String and byte-array members are left out of the output when null
	/// because IsNullable=false. Value-type members are left out when their Specified flag is
	/// false.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="parameterType")]
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class parameterType {
		/// <summary>
		/// Written as a namespace-qualified element. The constructor sets it to empty, so a new
		/// record still emits an empty idn element rather than none.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("idn", Type=typeof(System.String), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.String __idn;

		[System.Xml.Serialization.XmlIgnore()]
		public System.String idn {
			get {
				return this.__idn;
			}
			set {
				this.__idn = value;
			}
		}
		/// <summary>
		/// Action has a Specified flag like the numeric members, but the constructor sets that flag
		/// to true. Action is therefore written even if never assigned, with whatever value
		/// __action holds.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("action", Type=typeof(actionType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public actionType __action;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public actionType action {
			get {
				return this.__action;
			}
			set {
				this.__action = value;
				this.__actionSpecified = true;
			}
		}
		/// <summary>
		/// XmlSerializer pairs this flag with __action by name. When false, the element is skipped
		/// on write; on read, the flag is set true when an action element is present.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool __actionSpecified;
		[System.Xml.Serialization.XmlElementAttribute("dbElement", Type=typeof(System.UInt32), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="unsignedInt")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.UInt32 __dbElement;

		[System.Xml.Serialization.XmlIgnore()]
		public System.UInt32 dbElement {
			get {
				return this.__dbElement;
			}
			set {
				this.__dbElement = value;
				// Setting the property is what marks dbElement for output. Assigning 0 still emits
				// a dbElement element holding 0, whereas an untouched record emits none.
				this.__dbElementSpecified = true;
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool __dbElementSpecified;
		[System.Xml.Serialization.XmlElementAttribute("comment", Type=typeof(stringLcId), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public stringLcId __comment;

		/// <summary>
		/// Reading comment creates an empty stringLcId when none exists, so even a read-only access
		/// causes a comment element to be written later. Set the property to null to drop the
		/// element.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		public stringLcId comment {
			get {
				if ((this.__comment == null))
					this.__comment = new stringLcId();
				return this.__comment;
			}
			set {
				this.__comment = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("byteSize", Type=typeof(System.UInt32), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="unsignedInt")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.UInt32 __byteSize;
		
		[System.Xml.Serialization.XmlIgnore()]
		public System.UInt32 byteSize {
			get {
				return this.__byteSize;
			}
			set {
				this.__byteSize = value;
				this.__byteSizeSpecified = true;
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool __byteSizeSpecified;
		[System.Xml.Serialization.XmlElementAttribute("abortIfError", Type=typeof(System.Boolean), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.Boolean __abortIfError;
		
		[System.Xml.Serialization.XmlIgnore()]
		public System.Boolean abortIfError {
			get {
				return this.__abortIfError;
			}
			set {
				this.__abortIfError = value;
				this.__abortIfErrorSpecified = true;
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool __abortIfErrorSpecified;
		/// <summary>
		/// Signed Int32, unlike the unsigned dbElement and byteSize, so negative values can be
		/// stored. It is written only after the setter marks it specified.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("gotoIfError", Type=typeof(System.Int32), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.Int32 __gotoIfError;
		
		[System.Xml.Serialization.XmlIgnore()]
		public System.Int32 gotoIfError {
			get {
				return this.__gotoIfError;
			}
			set {
				this.__gotoIfError = value;
				this.__gotoIfErrorSpecified = true;
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool __gotoIfErrorSpecified;
		/// <summary>
		/// hexBinary writes two hex digits per byte, so the bytes 0x0F, 0xA0 become 0FA0. There is
		/// no Specified flag; only null suppresses the element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("dataMask", Type=typeof(System.Byte[]), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="hexBinary")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.Byte[] __dataMask;

		[System.Xml.Serialization.XmlIgnore()]
		public System.Byte[] dataMask {
			get {
				return this.__dataMask;
			}
			set {
				this.__dataMask = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("data", Type=typeof(System.Byte[]), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="hexBinary")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.Byte[] __data;

		[System.Xml.Serialization.XmlIgnore()]
		public System.Byte[] data {
			get {
				return this.__data;
			}
			set {
				this.__data = value;
			}
		}

		/// <summary>
		/// An empty idn plus a true action flag make a fresh record serialize with those two
		/// elements present. Every other element stays absent until it is set.
		/// </summary>
		public parameterType() {
			this.idn = System.String.Empty;
			this.__actionSpecified = true;
		}

		/// <summary>
		/// masterType.MakeSchemaCompliant does not call this for its ring parameters.
		/// </summary>
		public void MakeSchemaCompliant() 
		{  
			// NOP
		}
	}

	  	/// <summary>
	  	/// Root configuration record. Its getters never return null, creating empty instances on
	  	/// demand; this is convenient for building, but any read also adds that element to the
	  	/// output.
	  	/// </summary>
	  	[System.Xml.Serialization.XmlTypeAttribute(TypeName="masterType")]
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class masterType {
		[System.Xml.Serialization.XmlElementAttribute("info", Type=typeof(info), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public info __info;

		/// <summary>
		/// Lazy creation means a record read back without an info element gains an empty one as
		/// soon as this getter is used.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		public info info {
			get {
				if ((this.__info == null))
					this.__info = new info();
				return this.__info;
			}
			set {
				this.__info = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("config", Type=typeof(config), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public config __config;

		[System.Xml.Serialization.XmlIgnore()]
		public config config {
			get {
				if ((this.__config == null))
					this.__config = new config();
				return this.__config;
			}
			set {
				this.__config = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("mandatoryRingParameters", Type=typeof(mandatoryRingParameters), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public mandatoryRingParameters __mandatoryRingParameters;

		[System.Xml.Serialization.XmlIgnore()]
		public mandatoryRingParameters mandatoryRingParameters {
			get {
				if ((this.__mandatoryRingParameters == null))
					this.__mandatoryRingParameters = new mandatoryRingParameters();
				return this.__mandatoryRingParameters;
			}
			set {
				this.__mandatoryRingParameters = value;
			}
		}
		/// <summary>
		/// XmlElement on a collection field writes each item as its own ringParameter sibling
		/// element with no wrapper. Reading gathers all such elements into this list, and an empty
		/// list writes nothing.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("ringParameter", Type=typeof(parameterType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public parameterTypeCollection __ringParameterCollection;

		[System.Xml.Serialization.XmlIgnore()]
		public parameterTypeCollection ringParameterCollection {
			get {
				if ((this.__ringParameterCollection == null))
					this.__ringParameterCollection = new parameterTypeCollection();
				return this.__ringParameterCollection;
			}
			set {
				this.__ringParameterCollection = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("slave", Type=typeof(slave), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public slaveCollection __slaveCollection;

		[System.Xml.Serialization.XmlIgnore()]
		public slaveCollection slaveCollection {
			get {
				if ((this.__slaveCollection == null))
					this.__slaveCollection = new slaveCollection();
				return this.__slaveCollection;
			}
			set {
				this.__slaveCollection = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("connection", Type=typeof(connection), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public connectionCollection __connectionCollection;

		[System.Xml.Serialization.XmlIgnore()]
		public connectionCollection connectionCollection {
			get {
				if ((this.__connectionCollection == null))
					this.__connectionCollection = new connectionCollection();
				return this.__connectionCollection;
			}
			set {
				this.__connectionCollection = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("processMapping", Type=typeof(processMapping), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public processMapping __processMapping;

		[System.Xml.Serialization.XmlIgnore()]
		public processMapping processMapping {
			get {
				if ((this.__processMapping == null))
					this.__processMapping = new processMapping();
				return this.__processMapping;
			}
			set {
				this.__processMapping = value;
			}
		}

		public masterType() 
		{
		}

		/// <summary>
		/// Reaches config and mandatoryRingParameters through their lazy getters, so afterwards
		/// both exist and both elements will be serialized even if they were absent before. Info,
		/// the three lists and processMapping are left untouched.
		/// </summary>
		public void MakeSchemaCompliant()
		{
			this.config.MakeSchemaCompliant();
			this.mandatoryRingParameters.MakeSchemaCompliant();
	
		}
	}
	
	/// <summary>
	/// Device identification record. All four members are strings without Specified flags, so a
	/// null value is simply left out on write.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="info")]
	[Serializable()]
	public class info {
		[System.Xml.Serialization.XmlElementAttribute("name", Type=typeof(System.String), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.String __name;

		[System.Xml.Serialization.XmlIgnore()]
		public System.String name {
			get {
				return this.__name;
			}
			set {
				this.__name = value;
			}
		}
		/// <summary>
		/// The schema type integer is held as a string here, so the value is stored and passed on
		/// as text rather than as a bounded numeric type.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("vendorCode", Type=typeof(System.String), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="integer")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.String __vendorCode;

		[System.Xml.Serialization.XmlIgnore()]
		public System.String vendorCode {
			get {
				return this.__vendorCode;
			}
			set {
				this.__vendorCode = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("deviceID", Type=typeof(System.String), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.String __deviceID;

		[System.Xml.Serialization.XmlIgnore()]
		public System.String deviceID {
			get {
				return this.__deviceID;
			}
			set {
				this.__deviceID = value;
			}
		}
		[System.Xml.Serialization.XmlElementAttribute("firmwareVersion", Type=typeof(System.String), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public System.String __firmwareVersion;

		[System.Xml.Serialization.XmlIgnore()]
		public System.String firmwareVersion {
			get {
				return this.__firmwareVersion;
			}
			set {
				this.__firmwareVersion = value;
			}
		}

		/// <summary>
		/// Name and firmwareVersion start empty and are therefore always written. VendorCode and
		/// deviceID start null and appear only once assigned.
		/// </summary>
		public info() {
			this.name = System.String.Empty;
			this.firmwareVersion = System.String.Empty;
		}

		public void MakeSchemaCompliant() 
		{
			// NOP
		}
	}



	#pragma warning restore 1591

}
