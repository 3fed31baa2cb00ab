/*
 * Saves and restores splitter positions for the alarm editors as per-user options. They are stored
 * under a fixed sub key of the current-user option root. Getters return the stored value only when
 * an int is present there and otherwise return the caller's default. Setters write the value
 * directly.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
	internal sealed class LocalOptions
	{
		private const string ALARMCLASS_UPPER_SPLITTER_POSITION = "AlarmclassUpperSplitterPosition";
		private const string ALARMCLASS_LOWER_SPLITTER_POSITION = "AlarmclassLowerSplitterPosition";
		private const string ALARMGROUP_SPLITTER_POSITION = "AlarmgroupSplitterPosition";

		private const string SUB_KEY = "{8172EFB0-15F0-4134-B259-A6C90BC67D20}";

		/// <summary>
		/// Created on the first read of Instance and reused afterwards.
		/// </summary>
		private static LocalOptions _instance;

		private LocalOptions()
		{
		}


		internal static LocalOptions Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new LocalOptions();
				}

				return _instance;
			}
		}


		internal int GetAlarmClassUpperSplitterPosition(int iDefaultPosition)
		{
			int iRety = iDefaultPosition;

			// A value that is missing, or not of type int, leaves the default in place, so a
			// position stored as another type is ignored.
			if (OptionKey.HasValue(ALARMCLASS_UPPER_SPLITTER_POSITION, typeof(int)))
			{
				iRety = (int)OptionKey[ALARMCLASS_UPPER_SPLITTER_POSITION];
			}

			return iRety;
		}


		internal int GetAlarmClassLowerSplitterPosition(int iDefaultPosition)
		{
			int iRety = iDefaultPosition;

			if (OptionKey.HasValue(ALARMCLASS_LOWER_SPLITTER_POSITION, typeof(int)))
			{
				iRety = (int)OptionKey[ALARMCLASS_LOWER_SPLITTER_POSITION];
			}

			return iRety;
		}


		internal int GetAlarmGroupSplitterPosition(int iDefaultPosition)
		{
			int iRety = iDefaultPosition;

			if (OptionKey.HasValue(ALARMGROUP_SPLITTER_POSITION, typeof(int)))
			{
				iRety = (int)OptionKey[ALARMGROUP_SPLITTER_POSITION];
			}

			return iRety;
		}


		internal void SetAlarmClassUpperSplitterPosition(int iPosition)
		{
			OptionKey[ALARMCLASS_UPPER_SPLITTER_POSITION] = iPosition;
		}


		internal void SetAlarmClassLowerSplitterPosition(int iPosition)
		{
			OptionKey[ALARMCLASS_LOWER_SPLITTER_POSITION] = iPosition;
		}


		internal void SetAlarmGroupSplitterPosition(int iPosition)
		{
			OptionKey[ALARMGROUP_SPLITTER_POSITION] = iPosition;
		}


		/// <summary>
		/// Each access calls CreateSubKey, which opens the sub key or creates it if it does not
		/// exist yet.
		/// </summary>
		private static IOptionKey OptionKey
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.CurrentUser).CreateSubKey(SUB_KEY);
			}
		}
	}
}
