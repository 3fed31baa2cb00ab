/*
 * Registers an online variable for an owning element by its instance path string and returns an
 * IVisuOnlineVariable, the object through which the value is read and written.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)1600)]
	public interface IVisuOnlineManager
	{
		IVisuOnlineVariable RegisterVariable(IVisualElementIEC owningElement, string stInstancePath, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
	}
}
