/*
 * Adds a GetVariables overload that also takes a visualization project handle and visualization
 * object Guid, the same two values IIntegratedVisuInputActionExecuteArguments2 exposes at
 * execution time.
 */
using System;
using VisualElem = PELTELOR.ElreVia.VisualElem;
using ConvertedIECCode = PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IIntegratedVisuInputAction2 : IIntegratedVisuInputAction {
		IInputVariable[] GetVariables(VisualElem.IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, int visuProjectHandle, Guid visuObjectGuid, Guid guidApplication);
	}
}
