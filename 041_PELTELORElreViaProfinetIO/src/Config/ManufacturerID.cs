using System;
using System.IO;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.ProfinetIO.Config
{
	/// <summary>
	/// The PROFINET manufacturer id table (Man_ID_Table.xml, the table PI publishes): one entry a
	/// vendor, with its id and name.
	/// </summary>
	[XmlRoot("Man_ID_Table")]
	public class Man_ID_Table
	{
		[XmlElement("Manufacturer")]
		public ManufacturerT[] Manufacturer;
	}

	public class ManufacturerT
	{
		[XmlAttribute("ID")]
		public int ID;

		[XmlElement("ManufacturerInfo")]
		public ManufacturerInfoT ManufacturerInfo;
	}

	public class ManufacturerInfoT
	{
		[XmlElement("ManufacturerName")]
		public ManufacturerNameT[] ManufacturerName;
	}

	public class ManufacturerNameT
	{
		[XmlText]
		public string[] Text;
	}

	/// <summary>Looks vendors up in the manufacturer id table.</summary>
	internal class ManufacturerID
	{
		internal const string TableFileName = "Man_ID_Table.xml";
		private Man_ID_Table _table;
		private bool _loaded;

		internal ManufacturerID()
		{
		}

		internal ManufacturerID(Man_ID_Table table)
		{
			_table = table;
			_loaded = true;
		}

		/// <summary>The table from Man_ID_Table.xml beside the program; null where there is none.</summary>
		internal Man_ID_Table GetManIDTable()
		{
			if (!_loaded)
			{
				_loaded = true;
				string stFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TableFileName);
				if (File.Exists(stFile))
				{
					using (FileStream stream = File.OpenRead(stFile))
						_table = (Man_ID_Table)new XmlSerializer(typeof(Man_ID_Table)).Deserialize(stream);
				}
			}
			return _table;
		}

		/// <summary>The vendor of the id; null where the table has none.</summary>
		internal ManufacturerT FindManufacturer(int nVendorId)
		{
			Man_ID_Table table = GetManIDTable();
			if (table == null || table.Manufacturer == null)
				return null;
			return Array.Find(table.Manufacturer, m => m.ID == nVendorId);
		}
	}
}
