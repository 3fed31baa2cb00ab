/*
 * Describes one variable inside a data source by its type text, type class, address info and
 * access right, each stored under a serialization name. The four public constructors all chain to
 * a private one that sets name and qualified name with Guid.Empty as object guid and AR_NONE as
 * access right. The two constructors taking an IVariable resolve an icon from it; the two taking
 * an ArrayDataSourceItem reuse the parent's icon. Address info is never kept as given: it is
 * converted by SerializableAddressInfoFactory.Singleton or created empty.
 */
using System;
using System.Text;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>	Defines an item within a data source for a variable. </summary>
	[TypeGuid("{C0359B42-FC7E-458d-9ECA-B18954398C4C}")]
	[StorageVersion("3.3.0.0")]
	[DebuggerDisplay("VariableDataSourceItem: {Name}")]
	public class VariableDataSourceItem : DataSourceItemBase, IVariableDataSourceItem
	{
        /// <summary>	create dummy object for creating with no-args constructor. </summary>
		public VariableDataSourceItem()
		{}

        /// <summary>	Creates a new VariableDataSourceItem instance to represent a variable source item </summary>
        public VariableDataSourceItem(IVariable variable, string stName, string stQualifiedName, IAddressInfo addressInfo)
			:this(stName, stQualifiedName)
		{
			if (variable == null)
			{
				throw new ArgumentNullException("variable");
			}

			if (addressInfo == null)
			{
				throw new ArgumentNullException("addressinfo");
			}

			// Address info the factory cannot convert is rejected with ArgumentException before
			// type, icon or address fields are assigned.
			if (!SerializableAddressInfoFactory.Singleton.CanCreate(addressInfo))
			{
				throw new ArgumentException("addressinfo");
			}

			// The type's ToString text is stored as is and returned unchanged by the Type
			// property.
			_stType			= variable.Type.ToString();
			_tc				= variable.Type.Class;
            _addrInfo		= SerializableAddressInfoFactory.Singleton.Create (addressInfo);
			// The icon name is kept in _stIcon and then resolved by the resource manager against
			// this class's runtime type.
			_stIcon			= Utilities.GetIconFromVariable(variable);
			_icon			= SystemInstances.Engine.ResourceManager.GetIcon(GetType(), _stIcon);
		}

		/// <summary>	Creates a new VariableDataSourceItem instance to represent an array source item. </summary>
		public VariableDataSourceItem(ArrayDataSourceItem parentItem, IType type, string stName, string stQualifiedName, IAddressInfo addressInfo)
			:this(stName, stQualifiedName)
		{
			if (addressInfo == null)
			{
				throw new ArgumentNullException("addressinfo");
			}

			if (!SerializableAddressInfoFactory.Singleton.CanCreate(addressInfo))
			{
				throw new ArgumentException("addressinfo");
			}

			// A null type is allowed here; _stType and _tc then keep their defaults, so Type
			// returns null.
			if (type != null)
			{
				_stType	= type.ToString();
                _tc     = type.Class;
			}

            _addrInfo = SerializableAddressInfoFactory.Singleton.Create(addressInfo);
			// parentItem is not checked, so it must be non-null; array elements show the same icon
			// as their array.
			_icon		= parentItem.Icon;
		}

        /// <summary>	Creates a new VariableDataSourceItem instance to represent an array source item. </summary>
        public VariableDataSourceItem(ArrayDataSourceItem parentItem, IType type, string stName, string stQualifiedName, bool bEmptyAddrInfo)
          : this(stName, stQualifiedName)
        {
            // As in the previous constructor, a null type leaves the type text and type class at
            // their defaults.
            if (type != null)
            {
                _stType = type.ToString();
                _tc = type.Class;
            }

            _icon = parentItem.Icon;
            // The address info is a fresh empty instance from the factory, so AddressInfo is not
            // null for items built here.
            _addrInfo = SerializableAddressInfoFactory.Singleton.CreateEmpty();
        }

        /// <summary>
        /// Construtor for Hw-Datasource Mgr
        /// </summary>
        public VariableDataSourceItem(IVariable variable, string stName, string stQualifiedName, bool bEmptyAddrInfo)
          : this(stName, stQualifiedName)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            // The type is checked explicitly because both the type text and the type class are
            // read from it below.
            if (variable.Type == null)
            {
                throw new ArgumentNullException("variable.Type");
            }

            _stType = variable.Type.ToString();
            _tc = variable.Type.Class;
            _stIcon = Utilities.GetIconFromVariable(variable);
            _icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), _stIcon);
            _addrInfo = SerializableAddressInfoFactory.Singleton.CreateEmpty();
        }

        /// <summary>
        /// Shared starting point for every public constructor; access right starts at AR_NONE until
        /// a caller sets AccessRight.
        /// </summary>
        private VariableDataSourceItem(string stName, string stQualifiedName)
            : base(stName, stQualifiedName, Guid.Empty)

        {
            _accessRight = DataSourceAccessRights.AR_NONE;
        }

        #region DataSourceItemBase overrides
		/// <summary> Creates a new instance with the same values as this instance. </summary>
		/// <returns> Returns the new instance </returns>
		public override IDataSourceItem Duplicate()
		{
			// The no-argument constructor leaves every field at its default, so each value is
			// copied explicitly; the address info is cloned so the duplicate does not share that
			// instance with this item.
			VariableDataSourceItem dup = new VariableDataSourceItem();
			dup._accessRight	= _accessRight;
            dup._stType         = _stType;
            dup._tc             = _tc;
            dup._addrInfo       = (SerializableAddressInfo)_addrInfo.Clone();			
			DuplicateBase(dup);
			return dup;
		}

		/// <summary>	Gets the html documentation of the item. </summary>
		public override string HtmlDocumentation
		{
			get
			{
				// Produces a minimal HTML page whose body is only the qualified name, in the same
				// form ArrayDataSourceItem uses.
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

		/// <summary>	Returns an appropriate type specifier of the item if available. </summary>
		public override string Type
		{
			get
			{
				return _stType;
			}
		}
		#endregion

		#region IVariableDataSourceItem implementation

        /// <summary>Type specifier.</summary>
        [DefaultSerialization("Type")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.3.0.0")]
        private string _stType;

        /// <summary>
        /// Set together with _stType by the constructors and copied by Duplicate.
        /// </summary>
        [DefaultSerialization("TypeClass")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.3.0.0")]
        private TypeClass _tc;
        /// <summary>Type class.</summary>
        public TypeClass TypeClass
        {
            get { return _tc; }
        }

        /// <summary>
        /// Holds the factory-made serializable copy, never the IAddressInfo object the caller
        /// passed in.
        /// </summary>
        [DefaultSerialization("AddrInfo")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.3.0.0")]
        SerializableAddressInfo _addrInfo;


        public IAddressInfo AddressInfo
        {
            get
            {
                return _addrInfo;
            }

            set
            {
                // The getter therefore returns a converted copy rather than the assigned object; a
                // value the factory cannot convert throws ArgumentException and keeps the previous
                // address info.
                if (SerializableAddressInfoFactory.Singleton.CanCreate(value))
                {
                    _addrInfo = SerializableAddressInfoFactory.Singleton.Create(value);
                    return;
                }

                throw new ArgumentException("AddressInfo");


            }
        }

        /// <summary>	Accessright of the variable. </summary>
        [DefaultSerialization("AccessRight")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageVersion("3.3.0.0")]
        DataSourceAccessRights _accessRight;
        /// <summary>
        /// Plain read/write access with no validation; the value starts at AR_NONE and is carried
        /// over by Duplicate.
        /// </summary>
        public DataSourceAccessRights AccessRight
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


		#endregion
	
	}
}
