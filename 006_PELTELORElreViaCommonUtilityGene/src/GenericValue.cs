using System;
using System.ComponentModel;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// Base implementation for IGenericValue
	/// </summary>
	[TypeGuid("{5C1D5F1D-17B6-40ac-A347-9942A5150BDE}"),StorageVersion("3.3.0.0")]
	public abstract class AbstractValue : GenericObject2, IGenericValue
	{
		/// <summary>
		/// Textual representation of the special type
		/// </summary>
		public abstract string TypeText
		{
			get;
		}

		/// <summary>
		/// The raw text is serialized under "Value" and duplicated. Subclasses that keep a parsed
		/// copy (a long or a bool) do not serialize that copy, and they rebuild it from this text
		/// after load or clone.
		/// </summary>
		[DefaultDuplication,DefaultSerialization("Value"),StorageVersion("3.3.0.0")]
		protected string _stValue = String.Empty;
		[DefaultDuplication,DefaultSerialization("DefaultValue"),StorageVersion("3.3.0.0")]
		protected string _stDefault = String.Empty;

		/// <summary>
		/// Default ctor
		/// </summary>
		public AbstractValue()
		{
		}

		#region IGenericValue Members

		/// <summary>
		/// The value of the object
		/// </summary>
		public virtual string Value
		{
			get
			{
				return _stValue;
			}
			set
			{
				// Assigning the same text raises no event. The string comparison is ordinal and
				// case-sensitive, so "true" to "TRUE" counts as a change.
				if ( _stValue != value )
				{
					string stOld = _stValue;
					_stValue = value;
					// The field is updated before the event fires, so handlers read the new text
					// from the sender. The event args carry the previous text.
					OnValueChanged( new GenericValueChangedEventArgs( this, stOld ) );
				}
			}
		}


		/// <summary>
		/// The default value used by new instances
		/// </summary>
		public virtual string Default
		{
			get
			{
				return _stDefault;
			}
			set
			{
				// Same rule as Value: DefaultChanged fires only on a real change, and only after
				// the field holds the new text.
				if ( _stDefault != value )
				{
					string stOld = _stDefault;
					_stDefault = value;
					OnDefaultChanged( new GenericValueChangedEventArgs( this, stOld ) );					
				}
			}
		}

		/// <summary>
		/// The symbolic value of the object
		/// </summary>
		public virtual string SymbolicValue
		{
			get
			{
				return Value;
			}
			set
			{
				// Routed through the virtual Value setter, so a subclass's parsing and
				// ValueChanged still run.
				Value = value;
			}
		}
		
		/// <summary>
		/// The local validator for this value,
		/// in general, it uses a IScanner and verifies the validity of the value.
		/// </summary>
		/// <param name="stValue">The represented value to verify</param>
		/// <param name="stMessage">The reason if failed with a value not valid</param>
		/// <returns>true if valid</returns>
		/// <remarks>
		/// The validator verifies the local representation of the object, and do not check any context.
		/// If the verification is ok, the value is accepted
		/// </remarks>
		public virtual bool Validate( string stValue, out string stMessage )
		{
			// The base accepts any text, including an empty string. Subclasses narrow this.
			stMessage = string.Empty;
			return true;
		}

		/// <summary>
		/// The local validator for this value,
		/// in general, it uses a IScanner and verifies the validity of the value.
		/// </summary>
		/// <param name="stMessage">The reason if failed with a value not valid</param>
		/// <returns>true if valid</returns>
		/// <remarks>
		/// The validator verifies the local representation of the object, and do not check any context.
		/// If the verification is ok, the value is accepted
		/// </remarks>
		public bool Validate( out string stMessage )
		{
			// Checks the stored text through the virtual overload, so the subclass rules apply.
			return Validate( _stValue, out stMessage );
		}

		#endregion

		private WeakMulticastDelegate _ehValueChanged;
		/// <summary>
		/// The event is fired immediately after the value is changed
		/// </summary>
		public event GenericValueChangedEventHandler ValueChanged
		{
			add
			{
				_ehValueChanged = WeakMulticastDelegate.CombineUnique( _ehValueChanged, value );
			}
			remove
			{
				_ehValueChanged = WeakMulticastDelegate.Remove( _ehValueChanged, value );
			}
		}

		private WeakMulticastDelegate _ehDefaultChanged;
		/// <summary>
		/// The event is fired immediately after the default value is changed
		/// </summary>
		public event GenericValueChangedEventHandler DefaultChanged
		{
			add
			{
				_ehDefaultChanged = WeakMulticastDelegate.CombineUnique( _ehDefaultChanged, value );
			}
			remove
			{
				_ehDefaultChanged = WeakMulticastDelegate.Remove( _ehDefaultChanged, value );
			}
		}

		/// <summary>
		/// Generates the <see cref="ValueChanged"/> event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnValueChanged( GenericValueChangedEventArgs e )
		{
			if ( _ehValueChanged != null )
			{
				// Invoke takes the handler arguments as an object array in signature order:
				// sender, then event args.
				_ehValueChanged.Invoke( new object[] { this, e } );
			}
		}

		/// <summary>
		/// Generates the <see cref="DefaultChanged"/> event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDefaultChanged( GenericValueChangedEventArgs e )
		{
			if ( _ehDefaultChanged != null )
			{
				_ehDefaultChanged.Invoke( new object[] { this, e } );
			}
		}
	}

	/// <summary>
	/// Base implementation for IGenericValue that uses a basic type
	/// </summary>
	[TypeGuid("{C8305076-921B-4f2e-98A6-A4439621AEC6}"),StorageVersion("3.3.0.0")]
	public abstract class AbstractBasedValue : AbstractValue
	{
		/// <summary>
		/// There is no setter, so the base type only changes through construction, deserialization
		/// or duplication.
		/// </summary>
		[DefaultSerialization("BaseType"),DefaultDuplication,StorageVersion("3.3.0.0")]
		protected string _stBaseType;

		/// <summary>
		/// Default ctor
		/// </summary>
		public AbstractBasedValue()
		{
		}

		/// <summary>
		/// Ctor with the reference to the type used by this value
		/// </summary>
		/// <param name="stBaseType">Textual reference of the basic or IEC type represented by this value</param>
		public AbstractBasedValue( string stBaseType )
		: base()
		{
			// Stored as given without any check. TypeText returns this same text.
			_stBaseType = stBaseType;
		}

		/// <summary>
		/// The textual reference of type used by this value
		/// </summary>
		public string BaseType
		{
			get
			{
				return _stBaseType;
			}
		}

		/// <summary>
		/// Textual representation of the special type
		/// </summary>
		public override string TypeText
		{
			get
			{
				return BaseType;
			}
		}

	}
}
