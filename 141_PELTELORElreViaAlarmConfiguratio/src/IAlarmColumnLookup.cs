/*
 * Maps alarm table columns to column indexes and back again.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmColumnLookup
	{
		int GetColumnIndex(AlarmProperty prop);
		AlarmProperty GetProperty(int iColumnIndex);
	}
}
