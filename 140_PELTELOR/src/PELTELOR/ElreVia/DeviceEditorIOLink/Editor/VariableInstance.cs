/*
 * Interprets one device variable from the IODD as a raw byte buffer whose length comes from the
 * datatype's bit length. At subindex 0, an array or record builds one child instance per element
 * or record item, and each child holds its own slice with a bit offset and a bit length. Reads on
 * a parent first gather the child slices into its buffer, and full-length writes split the buffer
 * back into the children. Writes raise ValueChanged, and the initialized flag records that a value
 * has been set and is passed between parent and children.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;
using PELTELOR.ElreVia.DeviceEditorIOLink.Messages;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	/// <summary>
	/// This class provides access and interpretation of a variable of the DeviceManager.
	/// The current value is internally stored in a byte array. This class interprets the stored
	/// raw value according to the IODD and allows access to it's datatype and properties.
	/// </summary>
	public class VariableInstance
	{
		#region private variables

		private string id;
		private int index;
		private DatatypeT datatype;
		private int subindex;
		private int bitLength;
		private int bitOffset;
		private AccessRightsT accessRights;
		private bool modifiesOtherVariables;
		private bool excludedFromDataStorage;
		private bool initialized = false;
		/// <summary>
		/// Selectable constant values for this variable or element, rebuilt for the element type in
		/// each init method.
		/// </summary>
		private List<ValueItem> valueItems;
		/// <summary>
		/// Number of leading bytes of rawValue that hold a string value; it stays 0 until a write
		/// sets it, so before that a string variable reads as an empty array.
		/// </summary>
		private int usedStringLength;
		/// <summary>
		/// Allocated in the constructor with ceil(BitLength / 8) bytes.
		/// </summary>
		private byte[] rawValue;

		#region editor variables
		private object defaultValue;

		private bool subindexAccessSupported;

		private bool active = false;

		private bool isMenuCondition = false;

		private string uiName;

		private string uiDescription;

		#endregion editor variables

		private VariableT Variable;

		private IODDTools ioddTools;

		#endregion private variables

		#region properties
				
		public string Id
		{
			get { return id; }
		}

		public int Index
		{
			get { return index; }
		}

		public DatatypeT Datatype
		{
			get { return datatype; }
		}

		public int Subindex
		{
			get { return subindex; }
		}

		public int ByteLength
		{
			get { return rawValue.Length; }
		}

		public int BitLength
		{
			get { return bitLength; }
		}

		public int BitOffset
		{
			get { return bitOffset; }
		}

		public AccessRightsT AccessRights
		{
			get { return accessRights; }
		}

		public bool ModifiesOtherVariables
		{
			get { return modifiesOtherVariables; }
		}

		public bool ExcludedFromDataStorage
		{
			get { return excludedFromDataStorage; }
		}

		public bool Initialized
		{
			get { return initialized; }
		}

		/// <summary>
		/// It contains a list of value item belonging to the variable for constant values.
		/// </summary>
		public List<ValueItem> ValueItems
		{
			get { return valueItems; }
		}

		/// <summary>
		/// The active variable instance only
		/// </summary>
		public byte[] GetRawValue()
		{
			// Rebuilds the parent buffer from the children first, so a value written through a
			// subelement is visible here.
			if (Subelements.Count > 0)
				aggregateValuesFromSubElements();

			// Only the used prefix is returned, e.g. a string with FixedLength 10 whose last write
			// was 4 bytes returns 4 bytes.
			if (Datatype is StringT)
			{
				byte[] returnValue = new byte[usedStringLength];
				Array.Copy(rawValue, returnValue, usedStringLength);
				return returnValue;
			}

			// A copy is returned so callers cannot change the stored value through the array.
			return (byte[])rawValue.Clone();
		}

		/// <summary>
		/// The active variable instance only
		/// </summary>
		public void SetRawValue(byte[] rawValue)
		{
			// Set before any check, so even a rejected or unchanged write marks the variable as
			// initialized.
			initialized = true;

			if (Subelements.Count > 0)
				aggregateValuesFromSubElements();

			// Returns without raising ValueChanged only when the bytes match the current value and
			// the length equals the last stored length; because usedStringLength starts at 0, the
			// first write of a non-string always goes through.
			if (byteArrayAreEqual(GetRawValue(), rawValue) && usedStringLength == rawValue.Length)
				return;

			// An over-long value only posts an error; none of the later branches match, so nothing
			// is stored.
			if (rawValue.Length > this.rawValue.Length)
				IOLinkMessage.PostMessage(Severity.Error, string.Format(Strings.ValueIsTooLong, UIName, Index.ToString(), Subindex.ToString()));

			// A shorter non-string value is rejected the same way.
			if (rawValue.Length < this.rawValue.Length && !(Datatype is StringT))
				IOLinkMessage.PostMessage(Severity.Error, string.Format(Strings.ValueIsTooShort, UIName, Index.ToString(), Subindex.ToString()));

			// A shorter string is copied over the front of the existing buffer, and the old
			// trailing bytes remain; usedStringLength hides them on read. This branch does not
			// push the value into subelements.
			if (rawValue.Length < this.rawValue.Length && Datatype is StringT)
			{
				usedStringLength = rawValue.Length;
				rawValue.CopyTo(this.rawValue, 0);
				if (ValueChanged != null)
					ValueChanged(this, null);
			}

			// Only a full-length write replaces the buffer, splits it into any children and raises
			// ValueChanged.
			if (rawValue.Length == this.rawValue.Length)
			{
				usedStringLength = rawValue.Length;
				this.rawValue = (byte[])rawValue.Clone();

				if (Subelements.Count > 0)
					propagateValuesToSubElements();

				if (ValueChanged != null)
					ValueChanged(this, null);
			}
		}

		/// <summary>
		/// It contains the default value which is read from the IODD.
		/// </summary>
		public object DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		/// <summary>
		/// It resets the values of all variables to default.
		/// </summary>
		public void setToDefault()
		{
			// Encodes this instance's own default and then recurses, so every child of an array or
			// record also gets its default.
			if (DefaultValue != null)
				ValueEncoder.encodeObject(DefaultValue, this);

			foreach (var subVariable in Subelements)
				subVariable.setToDefault();
		}

		/// <summary>
		/// Usually used for array elements to determine if an array subelement can be accessed.
		/// </summary>
		public bool SubindexAccessSupported
		{
			get { return subindexAccessSupported; }
			set { subindexAccessSupported = value; }
		}

		/// <summary>
		/// It stores whether or not an variable is currently active.
		/// </summary>
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		public bool IsMenuCondition
		{
			get { return isMenuCondition; }
			set { isMenuCondition = value; }
		}

		public string UIDatatype
		{
			get { return Datatype.GetType().Name; }
		}

		public string UIName
		{
			get { return uiName; }
			set { uiName = value; }
		}

		public string UIDescription
		{
			get { return uiDescription; }
			set { uiDescription = value; }
		}

		#endregion properties

		#region events
		public event EventHandler ValueChanged;
		#endregion events

		public List<VariableInstance> Subelements = new List<VariableInstance>();

		/// <summary>
		/// This constructor creates a new IoLinkVariable from an variable instance.
		/// </summary>
		/// <param name="variable">The variable element</param>
		/// <param name="subindex">The subindex</param>
		/// <param name="ioddTools">The IODD tools containing all other informations</param>
		public VariableInstance(VariableT variable, int subindex, IODDTools ioddTools)
		{
			Variable = variable;
			this.subindex = subindex;
			this.ioddTools = ioddTools;

			index = Variable.Index;
			id = Variable.Id;
			modifiesOtherVariables = Variable.ModifiesOtherVariables;
			excludedFromDataStorage = Variable.ExcludedFromDataStorage;
			valueItems = new List<ValueItem>();

			UIName = ioddTools.GetTextActualLang(variable.Name.TextId);
			UIDescription = variable.Description != null ? ioddTools.GetTextActualLang(variable.Description.TextId) : "";

			accessRights = variable.AccessRights;

			// A DatatypeRefT points to a datatype in the collection and is resolved through
			// ioddTools; otherwise the datatype is declared inline.
			if (variable.Item is DatatypeRefT) // collection type
				datatype = ioddTools.DereferenceDatatype((DatatypeRefT)variable.Item);
			else
				datatype = (DatatypeT)variable.Item;

			// Each init method sets bitLength, and subindex > 0 instances also replace datatype
			// with the element or item type, before the buffer is sized below.
			if (Datatype is ArrayT)
			{
				initArrayType(variable);
			}
			else
			{
				if (Datatype is RecordT)
					initRecordType(variable);
				else
					initSimpleDatatype(variable);

			}

			// Rounds up to whole bytes, e.g. 12 bits gives 2 bytes and a 1-bit boolean gives 1
			// byte.
			int byteLength = BitLength % 8 == 0 ? BitLength / 8 : BitLength / 8 + 1;
			rawValue = new byte[byteLength];

			// Only simple types encode their default here, and initialized is reset afterwards so
			// the default does not count as a value that has been set.
			if (Datatype is SimpleDatatypeT && DefaultValue != null)
			{
				ValueEncoder.encodeObject(DefaultValue, this);
				initialized = false;
			}
		}

		#region intialization

		/// <summary>
		/// A subindex 0 instance gets Count times the element bit length and creates children with
		/// subindices 1 to Count. Each child runs this method again with its own subindex and takes
		/// offset (Count - subindex) * bitLength, so subindex 1 holds the highest bits. For
		/// example, with Count 4 and 8-bit elements, subindex 1 has offset 24 and subindex 4 has
		/// offset 0.
		/// </summary>
		private void initArrayType(VariableT variable)
		{
			ArrayT arrayType = (ArrayT)Datatype;
			SimpleDatatypeT arrayElementType = null;

			SubindexAccessSupported = arrayType.SubindexAccessSupported;
			if (arrayType.Item is DatatypeRefT) // collection type
				arrayElementType = ioddTools.DereferenceDatatype((DatatypeRefT)arrayType.Item) as SimpleDatatypeT;
			else
				arrayElementType = (SimpleDatatypeT)arrayType.Item;

			if (Subindex == 0)
			{
				bitLength = arrayType.Count * getBitLength(arrayElementType);
				for (int i = 0; i < arrayType.Count; i++)
					Subelements.Add(new VariableInstance(Variable, i + 1, ioddTools));
			}
			else
			{
				datatype = arrayElementType;
				if (variable.DefaultValue != null)
					DefaultValue = ValueConverter.getObjectFromString(variable.DefaultValue, new UIVariableRefT(), this);

				bitLength = getBitLength(arrayElementType);
				bitOffset = (arrayType.Count - subindex) * bitLength;
				valueItems = ValueItem.FromSimpleDatatype(ioddTools, arrayElementType, DefaultValue);
				UIName = "[" + subindex.ToString() + "]";
			}
		}

		/// <summary>
		/// A subindex 0 instance uses the record's declared BitLength and creates one child for
		/// each record item, using that item's subindex. A child takes its item's BitOffset and the
		/// item type's bit length, and a matching RecordItemInfo can override the default value and
		/// the two flags.
		/// </summary>
		private void initRecordType(VariableT variable)
		{
			RecordT recordType = (RecordT)Datatype;
			SimpleDatatypeT recordItemType = null;

			SubindexAccessSupported = recordType.SubindexAccessSupported;

			if (Subindex == 0)
			{
				bitLength = recordType.BitLength;

				foreach (RecordItemT recordItem in recordType.RecordItem)
					Subelements.Add(new VariableInstance(Variable, recordItem.Subindex, ioddTools));
			}
			else
			{
				RecordItemT recordItem = recordType.RecordItem.Find(r => r.Subindex == Subindex);

				if (recordItem.Item is DatatypeRefT) // collection type
					recordItemType = ioddTools.DereferenceDatatype((DatatypeRefT)recordItem.Item) as SimpleDatatypeT;
				else
					recordItemType = (SimpleDatatypeT)recordItem.Item;

				datatype = recordItemType;
				bitOffset = recordItem.BitOffset;
				bitLength = getBitLength(recordItemType);

				if (variable.RecordItemInfo != null)
				{
					RecordItemInfoT recordItemInfo = variable.RecordItemInfo.Find(r => r.Subindex == Subindex);
					if (recordItemInfo != null)
					{
						if (recordItemInfo.DefaultValue != null)
							DefaultValue = ValueConverter.getObjectFromString(recordItemInfo.DefaultValue, new UIVariableRefT(), this);
						excludedFromDataStorage = recordItemInfo.ExcludedFromDataStorage;
						modifiesOtherVariables = recordItemInfo.ModifiesOtherVariables;
					}
				}

				valueItems = ValueItem.FromSimpleDatatype(ioddTools, recordItemType, DefaultValue);
				UIName = ioddTools.GetTextActualLang(recordItem.Name.TextId);
				if (recordItem.Description != null)
					UIDescription = ioddTools.GetTextActualLang(recordItem.Description.TextId);

				// A restriction only narrows a read/write variable; a variable that is already
				// restricted keeps its own rights.
				if (recordItem.AccessRightRestrictionSpecified && AccessRights == AccessRightsT.rw && recordItem.AccessRightRestriction != AccessRightsT.rw )
					accessRights = recordItem.AccessRightRestriction;
			}
		}

		/// <summary>
		/// Non-array, non-record datatypes take their bit length directly, and the IODD default
		/// string is converted to an object for the value items.
		/// </summary>
		private void initSimpleDatatype(VariableT variable)
		{
			SimpleDatatypeT simpleType = (SimpleDatatypeT)Datatype;
			bitLength = getBitLength(simpleType);

			if (variable.DefaultValue != null)
				DefaultValue = ValueConverter.getObjectFromString(variable.DefaultValue, new UIVariableRefT(), this);

			valueItems = ValueItem.FromSimpleDatatype(ioddTools, simpleType, DefaultValue);
		}

		#endregion intialization

		#region helper methods

		/// <summary>
		/// This method computes the bit length of a simples datatype.
		/// </summary>
		/// <param name="simpleDatatype">The simple datatype</param>
		/// <returns>The bit length of the datatype</returns>
		private int getBitLength(SimpleDatatypeT simpleDatatype)
		{
			if (simpleDatatype is BooleanT)
				return 1;
			else if (simpleDatatype is IntegerT)
			{
				var intT = simpleDatatype as IntegerT;
				return intT.BitLength;
			}
			else if (simpleDatatype is UIntegerT)
			{
				var uintT = simpleDatatype as UIntegerT;
				return uintT.BitLength;
			}
			else if (simpleDatatype is Float32T)
				return 32;
			else if (simpleDatatype is OctetStringT)
			{
				var octetStringType = simpleDatatype as OctetStringT;
				return (UInt16)(octetStringType.FixedLength * 8);
			}
			else if (simpleDatatype is StringT)
			{
				var stringType = simpleDatatype as StringT;
				return (UInt16)(stringType.FixedLength * 8);
			}
			else if (simpleDatatype is TimeT)
				return 64;
			else if (simpleDatatype is TimeSpanT)
				return 64;
			else
				throw new Exception("SimpleDatatypeT is unknown: " + simpleDatatype.GetType().ToString());
		}

		private bool byteArrayAreEqual(byte[] a, byte[] b)
		{
			if (a.Length != b.Length)
				return false;

			for (int i = 0; i < a.Length; i++)
				if (a[i] != b[i])
					return false;

			return true;
		}

		/// <summary>
		/// Read values from sub elements and add to array element.
		/// </summary>
		private void aggregateValuesFromSubElements()
		{
			// BitOffset counts from the low end, so each child is written starting at ByteLength*8
			// - BitOffset - BitLength. For example, in a 32-bit parent, a child with offset 24 and
			// length 8 starts at bit 0. The child buffers are read directly, without calling
			// GetRawValue, and any initialized child marks the parent as initialized.
			BitList value = new BitList(ByteLength * 8);
			foreach (var variable in Subelements)
			{
				if (variable.initialized)
					initialized = true;

				value.SetByteRange(variable.rawValue, ByteLength * 8 - variable.BitOffset - variable.BitLength, variable.BitLength);
			}
			rawValue = BitList.ToByteArray(value.Items);
		}

		/// <summary>
		/// Set the value of the element to the sub elements.
		/// </summary>
		private void propagateValuesToSubElements()
		{
			// The reverse of the aggregation above: each child receives its slice, using the same
			// start formula. Children are marked initialized only when the parent is, and their
			// used length becomes the whole slice.
			BitList value = new BitList(rawValue);
			foreach (var variable in Subelements)
			{
				if (initialized)
					variable.initialized = true;

				variable.rawValue = value.GetByteRange(ByteLength * 8 - variable.BitLength - variable.bitOffset, variable.bitLength);
				variable.usedStringLength = variable.rawValue.Length;
			}
		}

		#endregion helper methods
	}
}
