namespace PELTELOR.ElreVia.GVLObject
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Engine;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;

	using PELTELOR.ElreVia.VarDeclObject;

	/// <summary>
	/// Stored data of one variable in a persistent list. Each field is saved only for the storage
	/// versions named on it.
	/// </summary>
	[StorageVersion("3.4.4.20")]
	[TypeGuid("{ED461AC2-3299-4262-8283-899C520663A6}")]	
	public class PersVariable : GenericObject2
	{

		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("sourcepos"), DefaultDuplication(DuplicationMethod.None)]
		string _sourcePosition;

		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("attributes")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		string [] _attributes;
		
		/// <summary>
		/// Serialized form of AttributesValue. The getter returns a new array built from the list.
		/// The setter appends to the list instead of replacing it, so a load that starts with a
		/// non-empty list keeps the old entries.
		/// </summary>
		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("attvalue")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		string[] attrToSave
		{
			get
			{
				return _attributesValue.ToArray();
			}
			set
			{
				_attributesValue.AddRange(value);
			}
		}
		/// <summary>
		/// Created here so that loading through attrToSave has a list to append to. AttributesValue
		/// must not be set to null before saving, because attrToSave calls ToArray on it.
		/// </summary>
		List<string> _attributesValue = new List<string>();
		
		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("init")]
		[DefaultDuplication(DuplicationMethod.None)]
		string _initial;
		
		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("name")]
		[DefaultDuplication(DuplicationMethod.None)]
		string _name;

		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("type")]
		[DefaultDuplication(DuplicationMethod.None)]
		string _type;

		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("addr")]
		[DefaultDuplication(DuplicationMethod.None)]
		string _address;

		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("comment")]
		[DefaultDuplication(DuplicationMethod.None)]
		string _comment;

		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("typeUserdef")]
		[DefaultDuplication(DuplicationMethod.None)]
		string _typeUserdef;
		
		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("TypeSize")]
		[DefaultDuplication(DuplicationMethod.None)]
		int _typesize;

		[StorageVersion("3.4.4.20")]
		[DefaultSerialization("TypeCRC")]
		[DefaultDuplication(DuplicationMethod.None)]
		uint _typeCRC;

		/// <summary>
		/// Written only for the listed version ranges. Data saved outside these ranges loads as
		/// false.
		/// </summary>
		[StorageVersion("3.4.4.30-3.4.4.999,3.5.1.0")]
		[StorageDefaultValue(false)]
		[DefaultSerialization("DummyVar")]
		[DefaultDuplication(DuplicationMethod.None)]
		bool _bDummyVar;
		
		/// <summary>
		/// Data saved before these versions has no GapBefore entry and loads as -1, meaning not
		/// specified.
		/// </summary>
		[StorageVersion("3.4.5.61-3.4.5.999,3.5.4.0")]
		[StorageDefaultValue(-1)]
		[DefaultSerialization("GapBefore")]
		[DefaultDuplication(DuplicationMethod.None)]
		int _gapBefore;

		/// <summary>
		/// Like GapBefore, older data loads as -1, meaning not specified.
		/// </summary>
		[StorageVersion("3.4.5.61-3.4.5.999,3.5.4.0")]
		[StorageDefaultValue(-1)]
		[DefaultSerialization("CompiledTypeSize")]
		[DefaultDuplication(DuplicationMethod.None)]
		int _compiledTypeSize;
		#region Infrastructure

		/// <summary>
		/// Newly created variables get the same -1 defaults that older stored data loads with.
		/// Either way, -1 reads as not specified.
		/// </summary>
		public PersVariable()
		{
			_gapBefore = -1;
			_compiledTypeSize = -1;
		}


		
		#endregion

		#region Properties
		
		/// <summary>
		/// Returns the name of the file border including path and line no
		/// </summary>
		/// <value>The source position.</value>
		public String SourcePosition
		{
			get
			{
				return _sourcePosition;
			}
			set
			{
				_sourcePosition = value;
			}
		}

		/// <summary>
		/// specifies the amount of space before this variable depending on it's alignment
		/// -1 means not specified
		/// </summary>
		/// <value>The gap before.</value>
		public int GapBefore
		{
			get
			{
				return _gapBefore;
			}
			set
			{
				_gapBefore = value;
			}
		}
	
		/// <summary>
		/// specifies the size of the variable in byte 
		/// -1 means not specified
		/// </summary>
		/// <value>The size of the compiled type.</value>
		public int CompiledTypeSize
		{
			get
			{
				return _compiledTypeSize;
			}
			set
			{
				_compiledTypeSize = value;
			}
		}
	
		
		/// <summary>
		/// returns the attributes of this symbol, i.e. an array of names (e.g. AT, READ_ONLY)
		/// </summary>
		public String[] Attributes
		{
			get
			{
				return _attributes;
			}
			set
			{
				_attributes = value;
			}
		}

		/// <summary>
		/// gets the attribute values for corresponding attr names,
		/// if null, then no values, otherwise the array has the same size as the Attributes
		/// array and has null entries, where no value is given, and string entries, if a value is given
		/// for the corresponding attribute.
		/// sets the attribute values for corresponding attr names - null are NOT allowed, 
		/// order MUST correspond to Attributes array
		/// </summary>
		public List<String> AttributesValue
		{
			get
			{
				return _attributesValue;
			}
			set
			{
				_attributesValue = value;
			}
		}

		
		/// <summary>
		/// returns the initialization value, null if not set
		/// </summary>
		public String Initial 
		{
			get
			{
				return _initial;
			}
			set
			{
				_initial = value;
			}
		}

		
		/// <summary>
		/// returns the name of this symbol, e.g. "x"
		/// </summary>
		public String Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

	
		
		/// <summary>
		/// returns the data type of this symbol, e.g. "LOGICAL"
		/// </summary>
		public String Type 
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		
		/// <summary>
		/// returns the physical address of this symbol, e.g. "%IX3.2.1"
		/// </summary>
		public String Address 
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
			}
		}

		/// <summary>
		/// returns the comment of this symbol, e.g. "limit number of attempts" ('AT' attributes)
		/// </summary>
		public String Comment 
		{
			get
			{
				return _comment;
			}
			set
			{
				_comment = value;
			}
		}

		
		/// <summary>
		/// returns the name of the userdefined datatype of this symbol, if type is STRONG_ALIAS
		/// </summary>
		public String TypeUserdef 
		{
			get
			{
				return _typeUserdef;
			}
			set
			{
				_typeUserdef = value;
			}
		}

		
		/// <summary>
		/// returns the size in bytes of this symbol, if type is VAR_USER_DEFINED_TYPE, 1<= size, else -1
		/// </summary>
		public int TypeSize
		{
			get
			{
				return _typesize;
			}
			set
			{
				_typesize = value;
			}
		}

		
		/// <summary>
		/// returns the CRC-32 of the type definition of a VAR_USER_DEFINED_TYPE symbol, else 0
		/// </summary>
		public uint TypeCRC
		{
			get
			{
				return _typeCRC;
			}
			set
			{
				_typeCRC = value;
			}
		}

		

		/// <summary>
		/// Stored only for the version ranges on _bDummyVar. In other data it defaults to false.
		/// </summary>
		public bool DummyVar
		{
			get
			{
				return _bDummyVar;
			}
			set
			{
				_bDummyVar = value;
			}
		}
		#endregion
	}
}
