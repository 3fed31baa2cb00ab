/*
 * Read-only view of an online variable reference: its compiled type, the visual element that owns
 * it, and its instance path string.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuOnlineVariableVarRef
	{
		ICompiledType Type
		{
			get;
		}

		IVisualElementIEC OwningElement
		{
			get;
		}
		
		string InstancePath
		{
			get;
		}
	}

}
