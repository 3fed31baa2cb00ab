using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// Default implementation for IGenericValue for the 
	/// specific extension for IEC16131-3 enumeration type declaration and value
	/// </summary>
	[TypeGuid("{4DD7572B-4B9D-4d35-963E-6A34A4AAA5C1}"),StorageVersion("3.3.0.0")]
	public class EnumValue : AbstractBasedValue, IEnumValue
	{
		/// <summary>
		/// The language independend value of the current enumeration
		/// </summary>
		[DefaultDuplication]
		protected long _lValue;

		/// <summary>
		/// The template which provides the acces to all enumeration members
		/// </summary>
		[DefaultDuplication]
		protected IEnumValueTemplate _template;
		/// <summary>
		/// GUID reference of the EnumValueTemplate to get
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Undefined),DefaultSerialization("TemplateGuid"),StorageVersion("3.3.0.0")]
		protected Guid _guidTemplate;

		/// <summary>
		/// Default Ctor
		/// </summary>
		public EnumValue()
		: base()
		{
		}

		/// <summary>
		/// Ctor with the GUID to the EnumValueTemplate
		/// </summary>
		/// <param name="guidTemplate">the GUID</param>
		public EnumValue( Guid guidTemplate )
		: base()
		{
			// Only the GUID is kept. The template is looked up on first use, so it must already be
			// registered with EnumTemplateManager, through the factory's Create or
			// AddEnumValueTemplate.
			_guidTemplate = guidTemplate;
		}

		/// <summary>
		/// The enumeration template to access all enumeration members
		/// </summary>
		public IEnumValueTemplate Template
		{
			get
			{
				if ( _template == null )
				{
					// Values with the same GUID share one registered template instance.
					_template = EnumTemplateManager.Singleton.Get( _guidTemplate );
					if ( _template == null )
					{
						// Any member that needs the template throws while the GUID is
						// unregistered.
						throw new InvalidOperationException( "Enum template does not exist" );
					}
					// _template is assigned before this call, so the Value setter's use of
					// Template returns at once instead of recursing. The call rebuilds _lValue,
					// which is not serialized.
					Value = _stValue;
				}
				return _template;
			}
		}

		/// <summary>
		/// The value of the member as string
		/// </summary>
		public override string Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// Identifiers are tried first, using the template's case mode. Example: with
				// member RED := 2, "red" gives 2 when case-insensitive. "-3" goes on to the
				// numeric parse.
				if ( Template.IsSymbolicValue( value ) )
				{
					_lValue = Template.GetValue( value ); // we had found an enumeration member
				}
				else
				{
					// try to analyze as number
					IToken token = null;
					UInt64 unsigned = 0;
					bool overflow = false;
					bool bNegative = false;
					Operator add = default( Operator );
					bool again = false;
					IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( value, false, false, false, false );
					scanner.GetNext( ref token );
					if ( token.Type == TokenType.Operator && scanner.GetOperator( token ) == Operator.Sub )
					{
						bNegative = true;
						scanner.GetNext( ref token );
					}
					// Text that is neither a member identifier nor an integer leaves _lValue at 0.
					// A number that matches no member is kept as it is.
					if ( token.Type == TokenType.IntegerLiteral )
					{
						scanner.GetInteger( token, ref unsigned, ref overflow, ref add, ref again );
					}
					if ( bNegative )
					{
						_lValue = -(Int64)unsigned;
					}
					else
					{
						_lValue = (Int64)unsigned;
					}
				}
				// The text is stored as typed, either identifier or number. SymbolicValue maps the
				// number back to the identifier.
				base.Value = value;
			}
		}

		/// <summary>
		/// The value as long
		/// </summary>
		public long LongValue
		{
			get
			{
				if ( _template == null )
				{
					// A null template means it has not been resolved yet, for example after
					// loading. Setting Value forces the resolution and the re-parse before the
					// number is returned.
					Value = _stValue;
				}
				return _lValue;
			}
			set
			{
				_lValue = value;
				// Stores the decimal text, not the identifier, and raises no ValueChanged.
				_stValue = _lValue.ToString( "d" ).ToUpperInvariant();
			}
		}

		/// <summary>
		/// The current value as identifier
		/// </summary>
		public override string SymbolicValue
		{
			get
			{
				// Returns an empty string when no member has the current number.
				return Template.GetIdentifier( _lValue );
			}
			set
			{
				// The text is stored before the lookup. An unknown identifier gives _lValue 0,
				// because the template's GetValue returns 0 for it.
				base.Value = value;
				_lValue = Template.GetValue( value );
			}
		}

		/// <summary>
		/// The number of enumeration members in the template
		/// </summary>
		public int Count
		{
			get
			{
				return Template.Count;
			}
		}

		/// <summary>
		/// The identifier at position idx
		/// </summary>
		/// <param name="idx">position</param>
		/// <returns>The identifier string</returns>
		public string GetIdentifierAt( int idx )
		{
			return Template.GetIdentifierAt( idx );
		}

		/// <summary>
		/// The identifier of value
		/// </summary>
		/// <param name="lValue">the value</param>
		/// <returns>the identifier symbol of the value if exists or empty string</returns>
		public string GetIdentifier( long lValue )
		{
			return Template.GetIdentifier( lValue );
		}

		/// <summary>
		/// The value at position idx
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public long GetValue( int idx )
		{
			return Template.GetValue( idx );
		}

		/// <summary>
		/// The value represented by the identifier
		/// </summary>
		/// <param name="stIdentifier"></param>
		/// <returns></returns>
		public long GetValue( string stIdentifier )
		{
			return Template.GetValue( stIdentifier );
		}

		/// <summary>
		/// The localized identifier of value at position idx
		/// </summary>
		/// <param name="idx">the position</param>
		/// <returns>the localized identifier</returns>
		public string GetDisplayIdentifierAt( int idx )
		{
			return Template.GetDisplayIdentifierAt( idx );
		}

		/// <summary>
		/// The localized identifier of the value represented by the identifier
		/// </summary>
		/// <param name="stIdentifier">The identifier to localize</param>
		/// <returns>the understandable text</returns>
		public string GetDisplayIdentifier( string stIdentifier )
		{
			return Template.GetDisplayIdentifier( stIdentifier );
		}

		/// <summary>
		/// The localized identifier of the value
		/// </summary>
		/// <param name="lValue"></param>
		/// <returns></returns>
		public string GetDisplayIdentifier( long lValue )
		{
			return Template.GetDisplayIdentifier( lValue );
		}

		#region IGenericValue Members

		/// <summary>
		/// The textual representation of this enumeration as specialized 
		/// declaration as IEC
		/// </summary>
		public override string TypeText
		{
			get
			{
				// Example: members RED := 1 and GREEN := 2 with base type INT give "(RED := 1,
				// GREEN := 2)INT".
				return Template.TypeText;
			}
		}

		/// <summary>
		/// Locally validates the symbol usage or numeric usage
		/// </summary>
		/// <param name="stValue"></param>
		/// <param name="stMessage"></param>
		/// <returns></returns>
		public override bool Validate( string stValue, out string stMessage )
		{
			// Delegated so that validation uses the same case mode as the lookups in the template.
			return Template.Validate( stValue, out stMessage );
		}

		#endregion

		/// <summary>
		/// Compares to symbols using lowercase 
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		protected virtual int CompareSymbolic( string left, string right )
		{
			return string.Compare( left, right, StringComparison.OrdinalIgnoreCase );
		}
	}
}
