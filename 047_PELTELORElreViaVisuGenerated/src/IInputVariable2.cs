/*
 * Extends the input variable contract with a flags value, which is read-only like the name and
 * type.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariable2 : IInputVariable {
		InputVariableFlags Flags { get; }
	}
}
