/*
 * Extends IVisuGlobalContextProxy4 with two published calls about deactivation. One takes client
 * data and a flag, and the other takes a single visual element. Both return bool and take the
 * global context last.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)20000)]
	[GlobalContextExtensionInterface("VisuElemBase", "3.5.4.0")]
	public interface IVisuGlobalContextProxy5 : IVisuGlobalContextProxy4
	{
		[Publish("VisuElemBase.VisuFctSetElementLookDeactive")]
		bool VisuFctSetElementLookDeactive(IVisuStructClientData pClientData, bool xDeactive, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
		[Publish("VisuElemBase.VisuFctIsDeactivated")]
		bool VisuFctIsDeactivated(IVisualElementIEC itfVisualElement, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
	}
}
