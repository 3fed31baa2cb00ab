using System;
using System.Diagnostics;
using System.Text;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfigUtilities;
using PELTELOR.ElreVia.Controls;

using PELTELOR.ElreVia.RepositoryElementsResolver;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Base class for variable path representations in the tree.
    /// </summary>
    ///
    /// <remarks>
    /// All other variable representations (structtype values, arraytype values, arrayvariables, structvariables, elementaryvariables) inherit from this.
    /// </remarks>
    public abstract class VariablePathItemBase : SymbolPathItem, IVariableDataSourceItem, ICompilerelevantUpdateable
    {
	    /// <remarks>
	    /// This attribute is not in serialization list, to make the newly crated attribute beeing used in case of dserializing.
	    /// Via reflection in serialization procedure.
	    /// </remarks>
	    [DefaultSerialization("AccessRight")]
	    [DefaultDuplication(DuplicationMethod.ByValue)]
	    [StorageVersion("3.3.0.0")]
	    protected DataSourceAccessRights _accessRight;

        /// <remarks>
        /// This attribute is not in serialization list, to make the newly crated attribute beeing used in case of dserializing.
        /// Via reflection in serialization procedure.
	    /// </remarks>
	    [DefaultSerialization("TypeClass")]
        [DefaultDuplication(DuplicationMethod.ByValue)]
        [StorageVersion("3.3.0.0")]
        protected TypeClass _tc;
    
	    /// <see cref="AddressInfo"/>
        /// <remarks>
        /// This attribute is not in serialization list, to make the newly crated attribute beeing used in case of dserializing.
        /// Via reflection in serialization procedure.
	    /// </remarks>
        [DefaultDuplication(DuplicationMethod.ByValue)]
        [DefaultSerialization("AddrInfo")]
        [StorageVersion("3.3.0.0")]
        protected SerializableAddressInfo _addrInfo;

	    /// <summary>
	    /// Type string for the type of the object.
	    /// </summary>
        /// <remarks>
        /// This attribute is not in serialization list, to make the newly crated attribute beeing used in case of dserializing.
        /// Via reflection in serialization procedure.
        /// </remarks>
		[DefaultSerialization("Type")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		[StorageVersion("3.3.0.0")]
        protected string _stType;
        
        /// <summary>
        /// Type string for hte base type of the object (complex types etc.)
        /// </summary>
        /// <remarks>
        /// This attribute is not in serialization list, to make the newly crated attribute beeing used in case of dserializing.
        /// Via reflection in serialization procedure.
        /// </remarks>
        [DefaultDuplication(DuplicationMethod.ByValue)]
        [DefaultSerialization("BaseType")]
        [StorageVersion("3.3.0.0")]
        protected string _stBaseType;

        #region constructors

        /// <summary>
        /// Constructor for serialisation instantiation
        /// </summary>
	    protected VariablePathItemBase()
	    {
	    }

	    /// <summary>
        /// Creates a new instance
	    /// </summary>
	    protected VariablePathItemBase(string name, string qualifiedName)
            : base(name, qualifiedName, Guid.Empty)
        {
        }
	    #endregion

	    /// <summary>
	    /// Derives type, type class and base type from the variable.
	    /// </summary>
	    protected virtual void DeriveTypeInformation(WalkCompileContextInfo walkInfo, ISignature optSignature, IVariable variable)
        {
            // The variable and its Type must be non-null.
            Debug.Assert(variable != null, "variable != null");
            Debug.Assert(variable.Type != null, "variable.Type != null");
            _stType = DeriveType(walkInfo, variable.Type);
            _tc = variable.Type.Class;
            // The base type comes from the compiled type, while _stType comes from the declared
            // type.
            _stBaseType = SymbolTypeItem.GetTypeVariableName(variable.CompiledType, optSignature, variable, walkInfo);
        }

        protected static string DeriveType(WalkCompileContextInfo walkInfo, IType type)
        {
			Debug.Assert(walkInfo!=null);
			Debug.Assert(type!=null);
        	// When CompilerVersions.GE_V34_1 holds, TypeDeriver builds the type string. Otherwise
        	// the type's own ToString is used.
        	if(CompilerVersions.GE_V34_1)
        	{
   		     	TypeDeriver td = new TypeDeriver(walkInfo);
        		return td.DeriveType(type);
        	}

            return type.ToString();

        }
        /// <summary>
        /// <see cref="SymbolPathItem.ChildVariableName"/>
        /// </summary>
        /// <value>
        /// Name of the variable.
        /// </value>
        public override string ChildVariableName
        {
            // Variables use their own name for child arrays. The setter ignores assignments, so
            // the prefixing done by NamespacePathItem never applies here.
            get
            {
                return Name;
            }
            set
            {
            }
        }

        /// <summary>
        /// HTML documentation showing the qualified name.
        /// </summary>
        public override string HtmlDocumentation
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
                sb.Append("<HTML>");
                sb.Append("<BODY FONT=\"Tahoma\">");
                sb.Append(QualifiedName);
                sb.Append("</BODY>");
                sb.Append("</HTML>");
                return sb.ToString();
            }
        }

        /// <summary>
        /// <see cref="IVariableDataSourceItem.Type"/>
        /// </summary>
        /// <value>
        /// String represenation of the variable.
        /// </value>
        public override string Type
        {
            get
            {
                return _stType;
            }
        }

        /// <summary>
        /// <see cref="IVariableDataSourceItem.TypeClass"/>
        /// </summary>
        /// <value>
        /// <see cref="PELTELOR.ElreVia.Core.LanguageModel.TypeClass"/>
        /// </value>
        public TypeClass TypeClass
        {
            get
            {
                return _tc;
            }
        }

        /// <see cref="IVariableDataSourceItem.AddressInfo"/>
        public IAddressInfo AddressInfo
        {
            get
            {
                return _addrInfo;
            }
            // Only values the factory can create are accepted. The stored object is the factory's
            // serializable form, not the value passed in. Anything else throws ArgumentException.
            set
            {
                if (SerializableAddressInfoFactory.Singleton.CanCreate(value))
                    _addrInfo = SerializableAddressInfoFactory.Singleton.Create(value);
	            else
    	            throw new ArgumentException("AddressInfo");
            }
        }

        /// <summary>
        /// <see cref="IVariableDataSourceItem.AccessRight"/>
        /// </summary>
        public virtual DataSourceAccessRights AccessRight 
        {
            get
            {
                return _accessRight;
            }
            set
            {
                _accessRight = value;
            }
        }
    
        /// <summary>
        /// <see cref="IVariableDataSourceItem.BaseType"/>
        /// </summary>
        /// <value>
        /// Method return <see cref="_stBaseType"/>.
        /// </value>
        public string BaseType
        {
            get
            {
                return _stBaseType;
            }
            set
            {
                _stBaseType = value;
            }
        }
        
        /// <summary>
        /// Sets both type strings without touching the type class, which stays as derived.
        /// </summary>
        internal void SetTypes(string stType, string stBaseType)
        {
            _stType = stType;
            _stBaseType = stBaseType;
        }

        /// <summary>
        /// Copies the fields DataSourceItemBase does not know. The address info goes through Clone,
        /// so _addrInfo must be set before duplicating.
        /// </summary>
        protected override void DuplicateBase(DataSourceItemBase duplicate)
        {
            base.DuplicateBase(duplicate);
            VariablePathItemBase item = duplicate as VariablePathItemBase;
            Debug.Assert(item != null, "item != null");
            item._accessRight = _accessRight;
            item._stType = _stType;
            item._tc = _tc;
            item._stBaseType = _stBaseType;
            item._addrInfo = _addrInfo.Clone() as SerializableAddressInfo;
        }

        #region ICompilerelevantUpdateable
        /// <summary>
        /// Updates oime relevant member or uses the new object to update internal information.
        /// </summary>
        /// <param name="itemWithNewData">Variable containing new information.</param>
        public void Update(IDataSourceItem itemWithNewData)
        {
            // The other item must be a VariablePathItemBase. Only the address info is taken over,
            // and it goes through the setter, which throws ArgumentException if the factory cannot
            // create it.
            VariablePathItemBase other = itemWithNewData as VariablePathItemBase;
            Debug.Assert(other != null, "other != null");
            //update all compilerrelevant values here
            //properties set automatically on tree
            this.AddressInfo = other.AddressInfo;
        }
        
        #endregion
	}
}
