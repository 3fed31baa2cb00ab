/*
 * Bundles what an input action's Execute call receives: the online application Guid, the generated
 * visualization instance, client data, the visualization and its element in two forms, plus the
 * object factory and enum value lookup.
 */
using System;
using ConvertedIECCode = PELTELOR.ElreVia.ConvertedIECCode;
using VisualElem = PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IIntegratedVisuInputActionExecuteArguments {
		Guid OnlineApplication { get; }
		IGeneratedVisualizationInstance GeneratedVisualizationInstance { get; }
		IVisuStructClientData ClientData { get; }
		IVisualisationIEC Visualisation { get; }
		IVisualElementIEC VisualElementIEC { get; }
		VisualElem.IVisualElem VisualElem { get; }
		ConvertedIECCode.IGeneratedAssemblyObjectFactory ObjectFactory { get; }
		ConvertedIECCode.IEnumValueLookup EnumValueLookup { get; }
	}
}
