/*
 * Exposes an expected type both as a compiled type and as an allowed type class; the checker's
 * CreateInstance overloads take either one.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariableType {
		ICompiledType Type { get; }
		TypeClass AllowedTypeClass { get; }
	}
}
