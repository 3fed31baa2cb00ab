using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.CommonUtility.GenericValue;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Implements the attribute instance of an <c>SFCAttributeDescription</c>. This object serves as the base
	/// class for any SFC transition attributes.
	/// </summary>
	/// <seealso cref="AttributeId"/>
	/// <seealso cref="Value"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{21F3F16E-04FA-4637-B6B7-D84E4192E99F}")]
	public class SFCAttribute : SFCItem, ISFCAttribute
	{
		/// <summary>
		/// Becomes true once the attribute ID is assigned, or after cloning or deserializing. From
		/// then on the ID can no longer be changed.
		/// </summary>
		protected bool _bReadOnlyInst = false;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("AttributeId")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		protected Guid _attributeId = Guid.Empty;

		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Value")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		protected IGenericValue _value;

		protected void CheckReadOnly()
		{
			if (_bReadOnlyInst)
				throw new InvalidOperationException("Object is read only!");
		}

		#region ISFCAttribute Members

		/// <summary>
		/// The ID can be assigned only once. The setter locks the instance, so a second assignment
		/// throws InvalidOperationException.
		/// </summary>
		public Guid AttributeId
		{
			// [brief] Returns the ID of the description this attribute instance is based on.
			// [return value]
			// Returns the ID of the description 
			// [end]
			get { return _attributeId; }

			// [brief] Sets the ID of the description this attribute instance is based on.
			// [param name="Value"] The ID of the description this attribute instance is based on.
			// [end]
			set
			{
				CheckReadOnly();
				_attributeId = value;
				// Lock after the first assignment so any later set throws through CheckReadOnly.
				_bReadOnlyInst = true;
			}
		}

		// [brief] Returns the current value of the attribute.
		// [return value]The current value of the attribute.
		// [end]
		public IGenericValue Value
		{
			get { return _value; }
			set
			{
				// Assigning the same value object again does nothing, so the handler is never
				// subscribed twice to one value.
				if (!object.ReferenceEquals(_value, value))
				{
					// Unhook from the old value first so it stops raising ValueChanged on this
					// attribute once replaced.
					if (_value != null)
						_value.ValueChanged -= HandleValueChanged;

					_value = value;

					if (_value != null)
						_value.ValueChanged += HandleValueChanged;
				}
			}
		}

		public override void AfterClone()
		{
			base.AfterClone();

			_bReadOnlyInst = true;

			// Cloning sets the field directly and bypasses the Value setter, so the change handler
			// is attached here when a value is present.
			if (_value != null)
				_value.ValueChanged += HandleValueChanged;
		}
		
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();

			_bReadOnlyInst = true;

			// Deserializing also bypasses the Value setter, so the change handler is attached here
			// as well.
			if (_value != null)
				_value.ValueChanged += HandleValueChanged;
		}

		#endregion

		#region ISFCItem Members

		public override string GetContentString(ref short nOffset, ref int nLength, bool bWord)
		{
			// A zero length asks for the range to be found: the word around nOffset when bWord is
			// set, otherwise the whole value. Both ref parameters are updated to the returned
			// range.
			if (nLength == 0)
			{
				if (bWord)
				{
					int nStart = TextUtilities.FindWordStart(Value.Value, nOffset);
					int nEnd = TextUtilities.FindWordEnd(Value.Value, nOffset);

					nOffset = (short)nStart;
					nLength = nEnd - nStart;
					return Value.Value.Substring(nOffset, nLength);
				}
				else
				{
					nOffset = 0;
					nLength = Value.Value.Length;
					return Value.Value;
				}
			}
			else
			{
				// A non-zero length returns exactly that slice; Substring throws if nOffset plus
				// nLength runs past the end of the value.
				return Value.Value.Substring(nOffset, nLength);
			}
		}

		#endregion

		#region ISFCItemContent Members
		public override InputAssistant.IInputAssistantCategory[] InputAssistantCategories
		{
			// [brief] Returns all input assistant categories valid for this SFC item in a special context
			// [description] <see cref="ISFCItem.InputAssistantCategories"/>
			// [seealso cref="ISFCItem.InputAssistantCategories"/>	
			// [return value] Returns all input assistant categories valid for this SFC item.
			// [end]
			get
			{
				// Attribute values offer no input assistant categories.
				return null;
			}
		}

		#endregion

		#region Events

		public event SFCAttributeValueChangedEventHandler ValueChanged
		{
			add { _ehValueChanged = WeakMulticastDelegate.CombineUnique(_ehValueChanged, value); }
			remove { _ehValueChanged = WeakMulticastDelegate.Remove(_ehValueChanged, value); }
		}

		protected virtual void OnValueChanged(SFCAttributeValueChangedEventArgs e)
		{
			if (_ehValueChanged != null)
				_ehValueChanged.Invoke(this, e);
		}

		protected void HandleValueChanged(object sender, GenericValueChangedEventArgs e)
		{
			// Re-raises the generic value's change as an attribute change, passing this attribute
			// and the old value.
			OnValueChanged(new SFCAttributeValueChangedEventArgs(this, e.OldValue));
		}

		private WeakMulticastDelegate _ehValueChanged = null;

		#endregion
	}
}
