/*
 * Maps between the columns of the additional parameter structure table and their column indexes,
 * in both directions.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAdditionalParameterStructureColumnLookup
	{
		int GetColumnIndex(AdditionalParameterStructureProperty prop);
		AdditionalParameterStructureProperty GetProperty(int iColumnIndex);
	}
}
