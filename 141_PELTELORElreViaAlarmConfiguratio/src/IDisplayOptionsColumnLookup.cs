/*
 * Maps display option table columns to column indexes and back.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IDisplayOptionsColumnLookup
	{
		int GetColumnIndex(DisplayOptionsProperty prop);
		DisplayOptionsProperty GetProperty(int iColumnIndex);
	}
}
