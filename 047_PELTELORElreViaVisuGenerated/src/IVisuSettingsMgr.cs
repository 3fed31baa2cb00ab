/*
 * Reads settings by a string key in three types: string, 32-bit int and bool. Each call also takes
 * a default value of the same type as its result, plus the global context.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)1400)]
	public interface IVisuSettingsMgr
	{
		string GetStringValue(string stKey, string stDefault, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		int GetDintValue(string stKey, int diDefault, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		bool GetBoolValue(string stKey, bool bDefault, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);	
	}

}
