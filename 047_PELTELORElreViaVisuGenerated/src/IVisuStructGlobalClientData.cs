/*
 * Global client data holding the current language, which can be set and read as a plain string.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)2800)]
	public interface IVisuStructGlobalClientData
	{
		void Set_currentlanguage(string currentlanguage);
		string Get_currentlanguage();
	}

}
