/*
 * Holds the master connector's auto-addressing flag and module number for an editor page. LoadData
 * reads both from the connector's host parameters, along with the module number's allowed range
 * and whether that parameter exists, and SaveData writes them back. Setters raise PropertyChanged
 * only on a real change. LoadData fills the fields directly and then raises one change with an
 * empty name. CheckReload tells the caller whether a changed parameter is one of the two this
 * model shows.
 */
using System;
using System.ComponentModel;

using PELTELOR.ElreVia.DeviceObject;
using IParameterDataModel = PELTELOR.ElreVia.DeviceEditor.Util.IParameterDataModel;
using PELTELOR.ElreVia.DeviceEditorASInterface.Util;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.EditorPages
{
	/// <summary>
	/// The master configuration of an AS-i master connector: auto addressing and the module number,
	/// whose range comes from the module number parameter.
	/// </summary>
	public class MasterConfigModel : IParameterDataModel
	{
		public const long PARAMID_ENABLE_AUTO_ADDRESSING = 1;
		public const long PARAMID_MODULE_NUMBER = 2;

		bool enableAutoAddressing;
		bool moduleNumberExists;
		byte moduleNumber;
		byte masterNrMin;
		byte masterNrMax;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool EnableAutoAddressing
		{
			get { return enableAutoAddressing; }
			set { if (enableAutoAddressing != value) { enableAutoAddressing = value; Notify("EnableAutoAddressing"); } }
		}

		public bool ModuleNumberExists
		{
			get { return moduleNumberExists; }
		}

		public byte ModuleNumber
		{
			get { return moduleNumber; }
			set { if (moduleNumber != value) { moduleNumber = value; Notify("ModuleNumber"); } }
		}

		public byte MasterNrMin
		{
			get { return masterNrMin; }
		}

		public byte MasterNrMax
		{
			get { return masterNrMax; }
		}

		public void LoadData(IConnector con)
		{
			ParameterSetAdapter pset = new ParameterSetAdapter((IParameterSet2)con.HostParameterSet);
			RangeParameter<byte> number = pset.ReadRange<byte>(PARAMID_MODULE_NUMBER);
			moduleNumberExists = number.Exists;
			masterNrMin = number.Minimum;
			masterNrMax = number.Maximum;
			moduleNumber = number.NumericValue;
			enableAutoAddressing = pset.ReadBool(PARAMID_ENABLE_AUTO_ADDRESSING);
			// The fields were set directly, so no per-property event has fired; an empty name
			// signals that every property may have changed.
			Notify(string.Empty);
		}

		public void SaveData(IConnector con)
		{
			ParameterSetAdapter pset = new ParameterSetAdapter((IParameterSet2)con.HostParameterSet);
			pset.Write(PARAMID_ENABLE_AUTO_ADDRESSING, enableAutoAddressing);
			// Writes the module number only where LoadData found the parameter.
			if (moduleNumberExists)
				pset.Write(PARAMID_MODULE_NUMBER, (object)moduleNumber);
		}

		public bool CheckReload(object sender, ParameterChangedEventArgs e)
		{
			long lId = e.Parameter.Id;
			return lId == PARAMID_ENABLE_AUTO_ADDRESSING || lId == PARAMID_MODULE_NUMBER;
		}

		void Notify(string stProperty)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(stProperty));
		}
	}
}
