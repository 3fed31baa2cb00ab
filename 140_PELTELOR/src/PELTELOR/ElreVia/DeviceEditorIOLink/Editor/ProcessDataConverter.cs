using System.Collections.Generic;

//using types of IODD
using IODD = PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	/// <summary>
	/// Converts the ProcessData of an IODD-File into a list of SimpleDatatypes which can then be converted into variables; 
	/// this is used for the portassignment (input of variables for IOLink-modules)
	/// </summary>
	class ProcessDataConverter
	{
		public string ParameterSection;
		public List<RichSimpleDatatype> ParameterList;

		/// <summary>
		/// With a null pdItem the list stays empty and ParameterSection stays null.
		/// </summary>
		public ProcessDataConverter(IODDTools ioddTools, IODD.ProcessDataItemT pdItem)
		{
			this.ParameterList = new List<RichSimpleDatatype>();

			if (pdItem == null)
			{
				return;
			}

			// dereference processdata datatype if neccessary
			IODD.DatatypeT dataType;
			object o = pdItem.Item;
			// Item holds either an inline datatype or a reference that ioddTools resolves.
			if (o is IODD.DatatypeRefT)
			{
				dataType = ioddTools.DereferenceDatatype((IODD.DatatypeRefT)o);
			}
			else
			{
				dataType = (IODD.DatatypeT)o;
			}

			// the pdIn may be an array or a record, extract the single Datatypes from this or just save the simpleDatatype
			IODD.SimpleDatatypeT sType;
			RichSimpleDatatype simpleType;
			if (dataType is IODD.ArrayT)
			{
				IODD.ArrayT arrayType = (IODD.ArrayT)dataType;
				// ParameterSection is set only for arrays and records. It stays null for a single
				// simple type.
				this.ParameterSection = pdItem.Name.TextId;

				if (arrayType.Item is IODD.DatatypeRefT)
				{
					// The "as" cast yields null if the referenced type is not simple.
					sType = ioddTools.DereferenceDatatype((IODD.DatatypeRefT)arrayType.Item) as IODD.SimpleDatatypeT;
				}
				else
				{
					sType = (IODD.SimpleDatatypeT)arrayType.Item;
				}

				for (int i = 0; i < (int)arrayType.Count; i++)
				{
					simpleType = new RichSimpleDatatype(ioddTools, sType);
					simpleType.name = "[" + i.ToString() + "]";
					// Element 0 gets the highest offset. With Count 4 and bitLength 8, [0] is at
					// bit 24 and [3] is at bit 0. Offsets above 65535 wrap in the ushort cast.
					simpleType.bitOffset = (ushort)(simpleType.bitLength * ((int)arrayType.Count - i - 1));
					this.ParameterList.Add(simpleType);
				}  // for
			} // if ( dataType is ArrayT )
			else if (dataType is IODD.RecordT)
			{
				IODD.RecordT record = (IODD.RecordT)dataType;
				this.ParameterSection = pdItem.Name.TextId;

				foreach (IODD.RecordItemT ri in record.RecordItem)
				{
					if (ri.Item is IODD.DatatypeRefT)
					{
						sType = ioddTools.DereferenceDatatype((IODD.DatatypeRefT)ri.Item) as IODD.SimpleDatatypeT;
					}
					else
					{
						sType = (IODD.SimpleDatatypeT)ri.Item;
					}

					simpleType = new RichSimpleDatatype(ioddTools, sType);
					simpleType.nameID = ri.Name.TextId;
					// For record items, offset and subindex are taken unchanged from the IODD.
					// nameID is set, but name stays empty.
					simpleType.bitOffset = ri.BitOffset;
					simpleType.subindex = ri.Subindex;
					this.ParameterList.Add(simpleType);
				} // foreach ( IODD.RecordItemT ri in record.RecordItem )
			} // if (dataType is record)
			else
			{
				sType = (IODD.SimpleDatatypeT)dataType;
				simpleType = new RichSimpleDatatype(ioddTools, sType);
				simpleType.nameID = pdItem.Name.TextId;
				// A single simple type starts at bit 0, and its subindex stays 0.
				simpleType.bitOffset = 0;
				this.ParameterList.Add(simpleType);
			}
		}
	}
}
