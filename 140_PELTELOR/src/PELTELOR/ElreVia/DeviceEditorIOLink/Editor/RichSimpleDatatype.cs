using System.Collections.Generic;

//using types of IODD
using IODD = PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	/// <summary>
	/// A SimpleDatatype of an IODD-File enriched with the type-information needed to convert it into a variable; 
	/// this is used for the portassignment (input of variables for IOLink-modules)
	/// </summary>
	public class RichSimpleDatatype
	{
		private IODD.SimpleDatatypeT simpleDatatype;

		// the following variable are public and can directly be modified by the caller
		public byte subindex;
		public ushort bitLength;
		public ushort bitOffset;
		public string nameID = "";
		public string name = "";
		public string description = "";
		public string type;
		public ushort userType;

		public RichSimpleDatatype(IODDTools ioddTools, IODD.SimpleDatatypeT simpleDatatype)
		{
			// first save the reference to the datatype
			this.simpleDatatype = simpleDatatype;

			// extract the specific type-info
			if (simpleDatatype is IODD.BooleanT)
			{
				this.bitLength = 1;
				this.type = "std:BIT";
			}
			if (simpleDatatype is IODD.IntegerT)
			{
				IODD.IntegerT integerType = simpleDatatype as IODD.IntegerT;
				this.bitLength = integerType.BitLength;
				// 1-8 bits map to SINT, 9-16 to INT, 17-32 to DINT and anything larger to LINT.
				if (integerType.BitLength <= 8)
				{
					this.type = "std:SINT";
				}
				else if (integerType.BitLength <= 16)
				{
					this.type = "std:INT";
				}
				else if (integerType.BitLength <= 32)
				{
					this.type = "std:DINT";
				}
				else
				{
					this.type = "std:LINT";
				}
			}
			if (simpleDatatype is IODD.UIntegerT)
			{
				IODD.UIntegerT uintegerType = simpleDatatype as IODD.UIntegerT;
				this.bitLength = uintegerType.BitLength;
				if (uintegerType.BitLength <= 8)
				{
					// use specific type for unsigned bitfields to allow online input in bitfield editor
					this.type = "localTypes:TBitFieldUSINT8";
				}
				else if (uintegerType.BitLength <= 16)
				{
					// use specific type for unsigned bitfields to allow online input in bitfield editor
					this.type = "localTypes:TBitFieldUINT16";
				}
				else if (uintegerType.BitLength <= 32)
				{
					// Only widths of 17-32 and above use standard types. Narrower widths use the
					// bitfield types above.
					this.type = "std:UDINT";
				}
				else
				{
					this.type = "std:ULINT";
				}
			}
			if (simpleDatatype is IODD.Float32T)
			{
				this.bitLength = 32;
				this.type = "std:REAL";
			}
			if (simpleDatatype is IODD.OctetStringT)
			{
				IODD.OctetStringT oType = simpleDatatype as IODD.OctetStringT;
				// FixedLength counts bytes. A length of 4 gives 32 bits and type
				// "localTypes:ByteArray_4". Lengths above 8191 wrap in the ushort cast.
				this.bitLength = (ushort)(oType.FixedLength * 8);
				this.type = "localTypes:ByteArray_" + oType.FixedLength.ToString();
			}
			if (simpleDatatype is IODD.StringT)
			{
				IODD.StringT stringType = simpleDatatype as IODD.StringT;
				this.bitLength = (ushort)(stringType.FixedLength * 8);
				// Strings map to the same byte-array type as octet strings of equal length.
				this.type = "localTypes:ByteArray_" + stringType.FixedLength.ToString();
			}
			if (simpleDatatype is IODD.TimeT)
			{
				this.bitLength = 32;
				this.type = "localTypes:IODD_PD_Time";
				// userType is 1 for time, 2 for time span and 0 for every other type.
				this.userType = 1;
			}
			if (simpleDatatype is IODD.TimeSpanT)
			{
				this.bitLength = 32;
				this.type = "localTypes:IODD_PD_TimeSpan";
				this.userType = 2;
			}

			// process all ValueEntries
			List<ValueItem> items = ValueItem.FromSimpleDatatype(ioddTools, simpleDatatype, null);
			foreach (ValueItem item in items)
			{
				// Each value entry gets a fresh, empty variable reference.
				item.VariableRef = new IODD.UIVariableRefT();
				// Entries are joined with two spaces, and a trailing separator remains.
				this.description += item.ToString() + "  ";
			}
		}  // RichSimpleDatatype
	}
}
