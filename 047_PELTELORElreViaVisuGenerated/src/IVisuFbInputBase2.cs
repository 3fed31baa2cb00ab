/*
 * Hands an input delegate to the implementer together with the global context; IInputDelegate then
 * carries the mouse, dialog and capture event calls.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._3700)]
	public interface IVisuFbInputBase2 {
		void SetInputDelegate(IInputDelegate inputdelegate, IGlobalContext globalContext);
	}
}
