/*
 * Mirrors five boolean status parameters of the master connector as properties while the device is
 * monitored. createWatchPoints looks the connector up through the editor, starts a watch on each
 * parameter that can be watched and records its current value. Each watch's Changed event then
 * updates the flag map and raises PropertyChanged with an empty name. removeWatchPoints releases
 * the watches, forgets all flags and notifies, so every property reads false again. Editor must be
 * set before createWatchPoints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.EditorPages
{
	/// <summary>
	/// The online flags of an AS-i master, each watched on its status parameter of the master connector
	/// while the device is monitored.
	/// </summary>
	public class MasterStatusModel : INotifyPropertyChanged
	{
		public const long PARAMID_CONFIG_OK = 10;
		public const long PARAMID_ADDRESS0_SLAVE = 11;
		public const long PARAMID_AUTO_ADDRESSING_ENABLED = 12;
		public const long PARAMID_PERIPHERY_FAILURE = 13;
		public const long PARAMID_POWER_FAILURE = 14;

		readonly Dictionary<long, bool> flags = new Dictionary<long, bool>();
		readonly List<IOnlineVarRef> watchpoints = new List<IOnlineVarRef>();

		public event PropertyChangedEventHandler PropertyChanged;

		public IConnectorEditor Editor { get; set; }

		public bool ConfigOK { get { return Flag(PARAMID_CONFIG_OK); } }
		public bool Address0Slave { get { return Flag(PARAMID_ADDRESS0_SLAVE); } }
		public bool AutoAddressingEnabled { get { return Flag(PARAMID_AUTO_ADDRESSING_ENABLED); } }
		public bool PeripheryFailure { get { return Flag(PARAMID_PERIPHERY_FAILURE); } }
		public bool PowerFailure { get { return Flag(PARAMID_POWER_FAILURE); } }

		bool Flag(long lId)
		{
			bool bValue;
			// A flag that is not watched or was never set reads false.
			return flags.TryGetValue(lId, out bValue) && bValue;
		}

		public void createWatchPoints()
		{
			IConnector connector = Editor.ConnectorEditorFrame.GetConnector(Editor.ConnectorId, false);
			if (connector == null)
				return;
			foreach (long lId in new long[] { PARAMID_CONFIG_OK, PARAMID_ADDRESS0_SLAVE, PARAMID_AUTO_ADDRESSING_ENABLED, PARAMID_PERIPHERY_FAILURE, PARAMID_POWER_FAILURE })
			{
				IDataElement2 element = connector.HostParameterSet.GetParameter(lId) as IDataElement2;
				if (element == null || !element.CanWatch)
					continue;
				IOnlineVarRef varRef = element.CreateWatch();
				// The handler captures this copy, which ties each watch to its own parameter id.
				long lFlag = lId;
				varRef.Changed += delegate(IOnlineVarRef changed) { SetFlag(lFlag, changed); };
				watchpoints.Add(varRef);
				// Reads the value right away, so the flag is set before the first change arrives.
				SetFlag(lFlag, varRef);
			}
		}

		public void removeWatchPoints()
		{
			foreach (IOnlineVarRef varRef in watchpoints)
				varRef.Release();
			watchpoints.Clear();
			flags.Clear();
			Notify(string.Empty);
		}

		void SetFlag(long lId, IOnlineVarRef varRef)
		{
			// Only a good state with a boxed true gives true; a bad state, a non-bool or a null
			// value gives false.
			flags[lId] = varRef.State == VarRefState.Good && varRef.Value is bool && (bool)varRef.Value;
			Notify(string.Empty);
		}

		void Notify(string stProperty)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(stProperty));
		}
	}
}
