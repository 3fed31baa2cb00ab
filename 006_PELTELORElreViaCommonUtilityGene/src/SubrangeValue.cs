using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// Default implementation for IGenericValue for the specific extension 
	/// for IEC16131-3 subrange type use as declaration and value.
	/// </summary>
	[TypeGuid("{A2B0E9B5-971F-4780-93B5-3BAFFBBC018D}"),StorageVersion("3.3.0.0")]
	public class SubrangeValue : AbstractBasedValue, ISubrangeValue
	{
		/// <summary>
		/// The lower value of the range
		/// </summary>
		[DefaultSerialization("Lower"),DefaultDuplication,StorageVersion("3.3.0.0")]
		protected long _lLower;
		/// <summary>
		/// The upper value of the range
		/// </summary>
		[DefaultSerialization("Upper"),DefaultDuplication,StorageVersion("3.3.0.0")]
		protected long _lUpper;
		/// <summary>
		/// The use value, which must be in the range lower .. upper
		/// </summary>
		protected long _lValue;

		/// <summary>
		/// Ctor
		/// </summary>
		public SubrangeValue()
		: base()
		{
		}

		/// <summary>
		/// Ctor initialized with type and lower - upper constraints
		/// </summary>
		/// <param name="lLower"></param>
		/// <param name="lUpper"></param>
		/// <param name="stBaseType"></param>
		public SubrangeValue( long lLower, long lUpper, string stBaseType )
		: base( stBaseType )
		{
			_lLower = lLower;
			_lUpper = lUpper;
			// Only the numeric copy starts at the lower bound. The text in _stValue stays empty
			// until Value or LongValue is set.
			_lValue = lLower;
		}
		#region ISubrangeValue

		/// <summary>
		/// The textual representation of the value
		/// </summary>
		public override string Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				IToken token = null;
				UInt64 unsigned = 0;
				bool overflow = false;
				bool bNegative = false;
				Operator add = default( Operator );
				bool again = false;
				// The accepted form is an optional leading minus followed by one integer literal,
				// read with the tool's own scanner.
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( value, false, false, false, false );
				scanner.GetNext( ref token );
				if ( token.Type == TokenType.Operator && scanner.GetOperator( token ) == Operator.Sub )
				{
					bNegative = true;
					scanner.GetNext( ref token );
				}
				// Text that is not an integer literal leaves unsigned at 0, so the numeric copy
				// becomes 0. The text is still stored as given. No range check happens here;
				// Validate is where the bounds are enforced.
				if ( token.Type == TokenType.IntegerLiteral )
				{
					scanner.GetInteger( token, ref unsigned, ref overflow, ref add, ref again );
				}
				if ( bNegative )
				{
					// Example: "-5" yields unsigned 5, which is then negated to -5.
					_lValue = -(long)unsigned;
				}
				else
				{
					_lValue = (long)unsigned;
				}
				// The numeric copy is updated even when the text is unchanged and no ValueChanged
				// fires.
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
				return _lValue;
			}
			set
			{
				_lValue = value;
				// Writes the field directly, so ValueChanged is not raised and no range check
				// runs. Example: -12 is stored as "-12".
				_stValue = _lValue.ToString( "d" ).ToUpperInvariant();
			}
		}

		/// <summary>
		/// The lower range value of the sub range
		/// </summary>
		public long LowerBound
		{
			get
			{
				return _lLower;
			}
		}

		/// <summary>
		/// The upper range value of the sub range
		/// </summary>
		public long UpperBound
		{
			get
			{
				return _lUpper;
			}
		}

		#endregion

		#region IGenericValue Members

		/// <summary>
		/// The textual representation of the effective type of value including the range values
		/// </summary>
		public override string TypeText
		{
			get
			{
				StringBuilder sb = new StringBuilder( BaseType );
				// Example: base type "INT" with bounds -10 and 20 gives "INT(-10 .. 20)".
				sb.AppendFormat( "({0:d} .. {1:d})", _lLower, _lUpper );
				return sb.ToString();
			}
		}

		/// <summary>
		/// Validation of the input using the scanner and range checking
		/// </summary>
		/// <param name="stValue"></param>
		/// <param name="stMessage"></param>
		/// <returns></returns>
		public override bool Validate( string stValue, out string stMessage )
		{
			stMessage = string.Empty;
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
			// Anything but an integer literal after the optional minus is rejected, for example an
			// empty string or an identifier.
			if ( token.Type == TokenType.IntegerLiteral )
			{
				scanner.GetInteger( token, ref unsigned, ref overflow, ref add, ref again );
			}
			else
			{
				stMessage = Strings.GetString( "Message.Subrange.InvalidValue" );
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
			// Both bounds are inclusive. With 0..100, "100" passes and "101" is out of range.
			if ( again || unsigned > (UInt64)long.MaxValue + ( bNegative ? 1UL : 0UL ) || lValue < _lLower || lValue > _lUpper )
			{
				stMessage = Strings.GetString( "Message.Subrange.OutOfRange" );
				return false;
			}
			return true;
		}

		#endregion

		#region Object
		/// <summary>
		/// Reinitialize the object after it's creation throw deserialization and/or duplication.
		/// </summary>
		/// <seealso cref="IGenericObject.AfterDuplicate"/>
		/// <seealso cref="IGenericObject.AfterDeserialize"/>
		public override void AfterClone()
		{
			base.AfterClone();
			// _lValue is not serialized or duplicated, so re-parsing the stored text restores it.
			// The text itself is unchanged, so no ValueChanged fires.
			Value = _stValue;
		}

		/// <summary>
		/// Reinitialize the object after deserialization or duplication ended.
		/// </summary>
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
			// Same rebuild of the numeric copy after loading.
			Value = _stValue;
		}

		#endregion
	}
}
