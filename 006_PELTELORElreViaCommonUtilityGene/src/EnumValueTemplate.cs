using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// Default implementation of IGenericValueTemplate for all IEC special types
	/// </summary>
	[TypeGuid("{EC72E0FC-2A61-4c55-96BE-AE13100F9CBE}"),StorageVersion("3.3.0.0")]
	public abstract class ValueTemplate : GenericObject2, IGenericValueTemplate
	{
		/// <summary>
		/// The reference for the based type
		/// </summary>
		[DefaultSerialization("BaseType"),DefaultDuplication,StorageVersion("3.3.0.0")]
		protected string _stBaseType;

		/// <summary>
		/// Default ctor
		/// </summary>
		public ValueTemplate()
		: base()
		{
		}

		#region IGenericValueTemplate Members

		/// <summary>
		/// Gets or sets the textual representation of the based type
		/// </summary>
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

		#endregion
	}

	/// <summary>
	/// Default implementation of IGenericValueTemplate for the enumeration special type
	/// </summary>
	[TypeGuid("{D6BFE4F0-D62F-4b5f-9F95-2BBEB1950E28}"),StorageVersion("3.3.0.0")]
	public class EnumValueTemplate : GenericObject2, IEnumValueTemplate
	{
		/// <summary>
		/// The global unique template id.
		/// Allows the reduce the serialization footprint of tye project and simultaneously
		/// allows the automatic update of the localization texts
		/// </summary>
 		[DefaultDuplication(DuplicationMethod.Undefined),DefaultSerialization("TemplateGuid"),StorageVersion("3.3.0.0")]
		protected Guid _guidTemplate;

		/// <summary>
		/// The textual reference of the basic type, defaults to integer
		/// </summary>
		[DefaultDuplication,DefaultSerialization("BaseType"),StorageVersion("3.3.0.0")]
		protected string _stBaseType;

		/// <summary>
		/// The collection of list entries
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Undefined),DefaultSerialization("Values"),StorageVersion("3.3.0.0")]
		protected ArrayList _alValues = new ArrayList();

		/// <summary>
		/// The table with (key, text) pairs used for the display of identifiers with the user defined text 
		/// </summary>
		[DefaultDuplication]
		protected StringDictionary _dictionary;

		/// <summary>
		/// Selector for case sensitiv/insensitive symbol compare
		/// </summary>
		private CompareSymbolic _compare;

		/// <summary>
		/// Default ctor
		/// </summary>
		public EnumValueTemplate()
		{
			// Identifier lookups ignore case by default. CaseSensitive switches the comparison.
			_compare = new CompareSymbolic( Compare );
		}

		#region IEnumValueTemplate Members


		/// <summary>
		/// The GUID of the template object
		/// </summary>
		public Guid TemplateGuid
		{
			get
			{
				return _guidTemplate;
			}
			set
			{
				_guidTemplate = value;
			}
		}

		/// <summary>
		/// The basic type used for this value as textual reference
		/// </summary>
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
		/// Gets the identifier for a numeric value
		/// </summary>
		/// <param name="lValue"></param>
		/// <returns></returns>
		public string GetSymbolicValue( long lValue )
		{
			// Same result as GetIdentifier: an empty string when no member has the value.
			EnumEntry enve = Get( lValue );
			if ( enve != null )
			{
				return enve.Identifier;
			}
			return string.Empty;
		}

		/// <summary>
		/// Adds a entry in the template, used internally or by managed classes to modify the template.
		/// </summary>
		/// <param name="ev"></param>
		protected void Add( EnumEntry ev )
		{
			// Duplicates are not checked. Lookups return the first match, so a later entry with
			// the same identifier or value cannot be found, although it still counts in Count and
			// appears in TypeText.
			_alValues.Add( ev );
		}

		/// <summary>
		/// Returns a value if the specified value is an enumeration member
		/// </summary>
		/// <param name="stValue">an enumeration member ?</param>
		/// <returns>true if yes</returns>
		public bool IsSymbolicValue( string stValue )
		{
			// Uses the current case mode, so "Red" matches RED only when the template is
			// case-insensitive.
			if ( Get( stValue ) != null )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The number of enumeration members
		/// </summary>
		public int Count
		{
			get
			{
				return _alValues.Count;
			}
		}

		/// <summary>
		/// The symbol or identifier at position idx, where idx can be 0 .. Count - 1 
		/// </summary>
		/// <param name="idx">The position</param>
		/// <returns>the identifier</returns>
		public string GetIdentifierAt( int idx )
		{
			// Only the upper limit is checked here. A negative index is rejected by the ArrayList
			// indexer, which also throws ArgumentOutOfRangeException.
			if ( idx >= _alValues.Count )
			{
				throw new ArgumentOutOfRangeException( "idx" );
			}
			return ( _alValues[idx] as EnumEntry ).Identifier;
		}

		/// <summary>
		/// The symbol or identifier for this value or empty string
		/// </summary>
		/// <param name="lValue">the value</param>
		/// <returns>the identifier</returns>
		public string GetIdentifier( long lValue )
		{
			EnumEntry ev = Get( lValue );
			if ( ev != null )
			{
				return ev.Identifier;
			}
			return string.Empty;
		}

		/// <summary>
		/// Value at position idx, where idx can be 0 .. Count - 1 
		/// </summary>
		/// <param name="idx">the position</param>
		/// <returns>numeric value</returns>
		public long GetValue( int idx )
		{
			if ( idx >= _alValues.Count )
			{
				throw new ArgumentOutOfRangeException( "idx" );
			}
			return ( _alValues[idx] as EnumEntry ).Value;
		}

		/// <summary>
		/// The numeric value of the identifier or 0
		/// </summary>
		/// <param name="stIdentifier">the identifier to proof</param>
		/// <returns>the value</returns>
		public long GetValue( string stIdentifier )
		{
			EnumEntry ev = Get( stIdentifier );
			if ( ev != null )
			{
				return ev.Value;
			}
			// 0 for an unknown identifier looks the same as a member whose value is 0. Use
			// IsSymbolicValue to tell the two apart.
			return 0;
		}

		/// <summary>
		/// Gets the localized identifier at position idx, where idx can be 0 .. Count - 1 
		/// </summary>
		/// <param name="idx">The position</param>
		/// <returns>the localized identifier, an empty string if none or an internal error like idx out of range</returns>
		public string GetDisplayIdentifierAt( int idx )
		{
			if ( idx >= _alValues.Count )
			{
				throw new ArgumentOutOfRangeException( "idx" );
			}
			return GetDisplayIdentifier( _alValues[idx] as EnumEntry );
		}

		/// <summary>
		/// Gets the localized identifier for this symbol
		/// </summary>
		/// <param name="stIdentifier"></param>
		/// <returns></returns>
		public string GetDisplayIdentifier( string stIdentifier )
		{
			EnumEntry ev = Get( stIdentifier );
			// Returns null, not an empty string, for an unknown identifier.
			return GetDisplayIdentifier( ev );
		}

		/// <summary>
		/// Gets the localized identifier for this value
		/// </summary>
		/// <param name="lValue"></param>
		/// <returns></returns>
		public string GetDisplayIdentifier( long lValue )
		{
			EnumEntry ev = Get( lValue );
			// Returns null when no member has the value.
			return GetDisplayIdentifier( ev );
		}

		/// <summary>
		/// The localization table for resolving the key on an EnumEntry
		/// to an effectively displayed identifier.
		/// </summary>
		public StringDictionary LocalizationTable
		{
			get
			{
				return _dictionary;
			}
			set
			{
				// The table is held by reference. Registering another template with the same GUID
				// in EnumTemplateManager replaces it.
				_dictionary = value;
			}
		}
		#endregion

		#region IGenericValueTemplate Members

		/// <summary>
		/// Gets or sets the textual representation of the based type
		/// </summary>
		public string TypeText
		{
			get
			{
				StringBuilder strbld = new StringBuilder();
				strbld.Append( '(' );
				for ( int i = 0; i < _alValues.Count; ++i )
				{
					EnumEntry enve = _alValues[i] as EnumEntry;
					// Items that are not EnumEntry are skipped. The separator depends on the
					// position, not on what was written, so a skipped first item still leads to ",
					// " before the second. An empty list with base type INT gives "()INT".
					if ( enve != null )
					{
						if ( i > 0 )
						{
							strbld.Append( ", " );
						}
						strbld.AppendFormat( "{0} := {1:d}", enve.Identifier, enve.Value );
					}
				}
				strbld.AppendFormat( "){0}", BaseType );
				return strbld.ToString();
			}
		}

		/// <summary>
		/// Locally validates the symbol usage or numeric usage
		/// </summary>
		/// <param name="stValue"></param>
		/// <param name="stMessage"></param>
		/// <returns></returns>
		public bool Validate( string stValue, out string stMessage )
		{
			stMessage = string.Empty;
			// Identifier first, then a number. A number passes only if some member has exactly
			// that value. Example: with RED := 1 and GREEN := 2, "2" passes and "3" fails.
			EnumEntry enve = Get( stValue );
			if ( enve != null )
			{
				return true;
			}
			IToken token = null;
			UInt64 unsigned = 0;
			bool overflow = false;
			bool bNegative = false;
			Operator add = default( Operator );
			bool again = false;
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( stValue, false, false, false, false );
			scanner.GetNext( ref token );
			if ( token.Type == TokenType.Operator && scanner.GetOperator( token ) == Operator.Sub )
			{
				bNegative = true;
				scanner.GetNext( ref token );
			}
			if ( token.Type == TokenType.IntegerLiteral )
			{
				scanner.GetInteger( token, ref unsigned, ref overflow, ref add, ref again );
			}
			else
			{
				if ( stMessage != null )
				{
					stMessage = Strings.GetString( "Message.Enum.InvalidValue" );
				}
				return false;
			}
			long lValue = 0;
			if ( bNegative )
			{
				lValue = -(long)unsigned;
			}
			else
			{
				lValue = (long)unsigned;
			}
			// The parsed number must equal a member's value. A number that is inside the range but
			// matches no member is still rejected.
			enve = Get( lValue );
			if ( again || unsigned > (UInt64)long.MaxValue + ( bNegative ? 1UL : 0UL ) || enve == null )
			{
				stMessage = Strings.GetString( "Message.Enum.InvalidNumeric" );
				return false;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Helper function to get the text for the identifier using the localization table
		/// </summary>
		/// <param name="ev">the entry to resolve</param>
		/// <returns>the display text</returns>
		private string GetDisplayIdentifier( EnumEntry ev )
		{
			if ( ev != null )
			{
				// Use the localized text when the table holds the key. StringDictionary keys
				// ignore case. Otherwise fall back to the identifier.
				if ( ev.Key != null && LocalizationTable != null && LocalizationTable.ContainsKey( ev.Key ) )
				{
					return LocalizationTable[ev.Key];
				}
				return ev.Identifier;
			}
			// Null signals that no entry exists. Public callers pass this on as it is.
			return null;
		}

		/// <summary>
		/// Helper function to get the item with the value lValue
		/// </summary>
		/// <param name="lValue">value to look for</param>
		/// <returns>the ValueEnum or null</returns>
		private EnumEntry Get( long lValue )
		{
			// A linear scan where the first entry with the value wins.
			foreach ( EnumEntry enve in _alValues )
			{
				if ( enve.Value == lValue )
				{
					return enve;
				}
			}
			return null;
		}

		/// <summary>
		/// Helper function to get the item with the identifier stIdentifier
		/// </summary>
		/// <param name="stIdentifier">symbol to look for</param>
		/// <returns>the ValueEnum or null</returns>
		/// <remarks>Only one time a equal symbol could be found because of uniqueness of symbols.
		/// Because identifier and case are relevant, CompareCS or Compare are used to differenciate
		/// the comparison. </remarks>
		private EnumEntry Get( String stIdentifier )
		{
			foreach ( EnumEntry enve in _alValues )
			{
				// The comparison delegate is read on each lookup, so changing CaseSensitive
				// affects later lookups but does not re-parse values that were already set.
				if ( _compare( enve.Identifier, stIdentifier ) == 0 )
				{
					return enve;
				}
			}
			return null;
		}

		/// <summary>
		/// Case sensitive property for the comparison of enum identifiers
		/// </summary>
		public bool CaseSensitive
		{
			set
			{
				// Write-only. True gives ordinal matching, false ignores case.
				if ( value )
				{
					_compare = new CompareSymbolic( CompareCS );
				}
				else
				{
					_compare = new CompareSymbolic( Compare );
				}
			}
		}

		/// <summary>
		/// Adding of an enumeration member
		/// </summary>
		/// <param name="stIdentifier">The identifier</param>
		/// <param name="lValue">The value</param>
		/// <param name="stDisplayKey">The index in <see cref="LocalizationTable"/> to a localized display text or null/empty</param>
		public void Add( string stIdentifier, long lValue, string stDisplayKey )
		{
			// A null display key is replaced with the identifier by the EnumEntry constructor. Any
			// other key is kept as given.
			_alValues.Add( new EnumEntry( stIdentifier, lValue, stDisplayKey ) );
		}

		/// <summary>
		/// Compares to symbols using lowercase 
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		protected int Compare( string left, string right )
		{
			// Example: "Red" and "RED" compare equal.
			return string.Compare( left, right, StringComparison.OrdinalIgnoreCase );
		}

		//helpers

		/// <summary>
		/// Compare to symbols using the case
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		protected int CompareCS( string left, string right )
		{
			// Example: "Red" and "RED" differ.
			return string.Compare( left, right, StringComparison.Ordinal );
		}

		/// <summary>
		/// Lets the case mode be swapped in one field, with no branching inside Get.
		/// </summary>
		protected delegate int CompareSymbolic( string left, string right );
	}

	/// <summary>
	/// Entry of an enumeration template
	/// </summary>
	[TypeGuid("{4185E6DA-1717-44c9-B705-102861764479}"),StorageVersion("3.3.0.0")]
	public class EnumEntry : GenericObject2
	{
		/// <summary>
		/// The identifier of the entry
		/// </summary>
		[DefaultDuplication,DefaultSerialization("Identifier"), StorageVersion("3.3.0.0")]
		protected string _stIdentifier;

		/// <summary>
		/// The numeric value of the entry
		/// </summary>
		[DefaultDuplication,DefaultSerialization("Value"), StorageVersion("3.3.0.0")]
		protected Int64 _lValue;
		/// <summary>
		/// This key looks up the localized display text in the template's LocalizationTable.
		/// </summary>
		[DefaultDuplication,DefaultSerialization("Key"), StorageVersion("3.3.0.0")]
		protected string _stKey;

		/// <summary>
		/// Default ctor
		/// </summary>
		public EnumEntry()
		{
		}

		/// <summary>
		/// Ctor for an enum template entry
		/// </summary>
		/// <param name="Identifier">the identifier as symbol</param>
		/// <param name="Value">the value as numeric</param>
		/// <param name="Key">the index used for localization table or null/empty, in this case, Identifier is used</param>
		public EnumEntry( string Identifier, Int64 Value, string Key )
		{
			if ( Key == null )
			{
				// A null key falls back to the identifier, so the identifier itself can serve as
				// the localization key.
				Key = Identifier;
			}
			_stIdentifier = Identifier;
			_lValue = Value;
			_stKey = Key;
		}

		/// <summary>
		/// Identifier for field
		/// </summary>
		public string Identifier
		{
			get
			{
				return _stIdentifier;
			}
		}

		/// <summary>
		/// The value to access
		/// </summary>
		public long Value
		{
			get
			{
				return _lValue;
			}
		}

		/// <summary>
		/// Key used as identifier in the localized string dictionary
		/// </summary>
		public string Key
		{
			get
			{
				return _stKey;
			}
		}
	}
}
