using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// BOOL specializing implementation for IGenericValue
	/// </summary>
	[TypeGuid("{89E1C7BB-C9F8-4be3-B8A7-019CDBB9F7E8}"),StorageVersion("3.3.0.0")]
	public class BoolValue : AbstractValue, IBoolValue
	{
		/// <summary>
		/// The value represented as bool
		/// </summary>
		protected bool _bValue;

		/// <summary>
		/// Default ctor
		/// </summary>
		public BoolValue()
		: base()
		{
			// Writes the text "FALSE" directly without raising ValueChanged, so a new object holds
			// consistent text and a consistent bool.
			TypedValue = false;
		}

		#region IBoolValue Members

		/// <summary>
		/// The value represented as bool
		/// </summary>
		public bool TypedValue
		{
			get
			{
				return _bValue;
			}
			set
			{
				_bValue = value;
				// bool.ToString gives "True" or "False", and uppercasing makes it "TRUE" or
				// "FALSE", the IEC spelling. ValueChanged is not raised.
				_stValue = _bValue.ToString().ToUpperInvariant();
			}
		}

		#endregion
		#region IGenericValue Members
		/// <summary>
		/// The value represented as string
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
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( value, false, false, false, false);
				scanner.GetNext( ref token );
				// Only the first token is read. Anything that is not a BOOL literal gives false,
				// while the text is still stored as given.
				if ( token.Type == TokenType.BoolLiteral )
				{
					_bValue = scanner.GetBoolean( token );
				}
				else
				{
					_bValue = false;
				}
				// ValueChanged fires only when the text differs. The bool is updated either way.
				base.Value = value;
			}
		}
		/// <summary>
		/// The name of the basic type
		/// </summary>
		public override string TypeText
		{
			get
			{
				return "BOOL";
			}
		}

		/// <summary>
		/// The validator of the input of user
		/// </summary>
		/// <param name="stValue"></param>
		/// <param name="stMessage"></param>
		/// <returns></returns>
		public override bool Validate( string stValue, out string stMessage )
		{
			IToken token = null;
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( stValue, false, false, false, false );
			scanner.GetNext( ref token );
			// Only the first token has to be a BOOL literal for the input to pass.
			if ( token.Type == TokenType.BoolLiteral )
			{
				stMessage = string.Empty;
				return true;
			}
			stMessage = Strings.GetString( "Message.Bool.Invalid" );
			return false;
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
			// _bValue is not serialized, so re-parsing the stored text restores it.
			Value = _stValue;
		}

		/// <summary>
		/// Reinitialize the object after deserialization or duplication ended.
		/// </summary>
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
			// Same rebuild of the bool after loading.
			Value = _stValue;
		}

		#endregion
	}
}
