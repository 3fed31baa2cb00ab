/*
 * Contract for a manager that registers and unregisters visualization objects and selects the main
 * visualization for a client. Results come back as short codes. SetMainVisu picks by a name
 * string, while NextMainVisu and LastMainVisu take only client data. The manager also hands out
 * frame, intern-command and dialog sub-managers, each given the global context.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)500)]
	public interface IVisuManagerBase
	{
		short UnregisterVisu(IVisualisationIEC visu, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		short RegisterVisu(IVisualisationIEC visu, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		short SetMainVisu(IVisuStructClientData pClientData, string stVisu, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		short NextMainVisu(IVisuStructClientData pClientData, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		short LastMainVisu(IVisuStructClientData pClientData, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		/// <summary>
		/// The three getters below take only the global context and return the sub-manager objects.
		/// </summary>
		IFrameManagerBase GetFrameManagerBase(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		IInternCommandManagerBase GetInternCommandManagerBase( PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		IDialogManagerBase GetDialogManagerBase( PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
	}
}
