/*
 * Stores one exported variable, made of its name, type, current and maximal access, and operator
 * kind, as a serializable object. The enum values are persisted as ints through private storage
 * properties. The comment, attribute flags, type library id and base type are not serialized and
 * are set only by internal setters. Their string getters turn null into an empty string.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	[TypeGuid("{D8F96A30-175D-4274-9FD9-F7DB39255531}"), StorageVersion("3.3.0.0")]
	public class SymbolVariable : GenericObject2, ISymbolConfigVariable2
	{
		[DefaultSerialization("VarName"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
		string _stName;
		[DefaultSerialization("VarType"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
		string _stType;

		/// <summary>
		/// Stores the access as an int; the setter casts any int back without checking it against
		/// the defined flags.
		/// </summary>
		[DefaultSerialization("VarAccess"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
		int AccessForStorage { get { return (int)_access; } set { _access = (SymbolAccess)value; } }
		SymbolAccess _access;

		[DefaultSerialization("MaxVarAccess"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
		int MaxAccessForStorage { get { return (int)_maxAccess; } set { _maxAccess = (SymbolAccess)value; } }
		/// <summary>
		/// Fields without the DefaultSerialization attribute start at their initial values.
		/// </summary>
		SymbolAccess _maxAccess = SymbolAccess.Read | SymbolAccess.Write; // to be backward compatible
	    
		[DefaultSerialization("VariableType"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Reference)]
		int VarTypeForStorage { get { return (int)_varType; } set { _varType = (PELTELOR.ElreVia.Core.LanguageModel.Operator)value; } }
		PELTELOR.ElreVia.Core.LanguageModel.Operator _varType;
        
        /// <summary>
        /// The fields below have no serialization attributes and are filled only in memory.
        /// </summary>
        string _stComment;
        bool _bExportedViaAttribute;
        SymbolAccess _attributeAccess;
        string _stTypeLibraryId;
        string _stFullQualifiedBaseType;
        
		/// <summary>
		/// Leaves the name and type null; the other constructor rejects null for both.
		/// </summary>
		public SymbolVariable ()
		{
		}
		
		/// <summary>
		/// Name and type must not be null, and access is not checked against maxAccess.
		/// </summary>
		public SymbolVariable (string stName, string stType, SymbolAccess access, SymbolAccess maxAccess, PELTELOR.ElreVia.Core.LanguageModel.Operator varType)
		{
            if (stName == null)
                throw new ArgumentNullException("stName");
            if (stType == null)
                throw new ArgumentNullException("stType");
            _stName = stName;
			_stType = stType;
			_access = access;
			_maxAccess = maxAccess;
			_varType = varType;
		}
		
		#region ISymbolConfigVariable Members

		
		public string Name
		{
			get { return _stName; }
		}
		
		public string Type
		{
			get { return _stType; }
		}

		
		public SymbolAccess Access
		{
			get { return _access; }
		}

		public PELTELOR.ElreVia.Core.LanguageModel.Operator VariableType
		{
			get { return _varType; }
		}

		public SymbolAccess MaximalAccess
		{
			get { return _maxAccess; }
		}

	    /// <summary>
	    /// Never returns null: an unset comment reads as "".
	    /// </summary>
	    public string Comment
	    {
	        get { return _stComment ?? ""; }
            internal set { _stComment = value; }
	    }

	    public bool ExportedViaAttribute
	    {
	        get { return _bExportedViaAttribute; }
	        internal set { _bExportedViaAttribute = value; }
	    }

	    public SymbolAccess AttributeAccess
	    {
	        get { return _attributeAccess; }
	        internal set { _attributeAccess = value; }
	    }

	    public string TypeLibraryId
	    {
	        get { return _stTypeLibraryId ?? ""; }
	        internal set { _stTypeLibraryId = value; }
	    }

	    public string FullQualifiedBaseType
	    {
	        get { return _stFullQualifiedBaseType ?? ""; }
	        internal set { _stFullQualifiedBaseType = value; }
	    }

        #endregion
	}
	
}
