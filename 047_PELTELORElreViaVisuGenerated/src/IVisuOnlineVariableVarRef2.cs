/*
 * Extends IVisuOnlineVariableVarRef with one method that returns the online variable reference
 * from the core online layer.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuOnlineVariableVarRef2 : IVisuOnlineVariableVarRef
	{
		PELTELOR.ElreVia.Core.Online.IOnlineVarRef GetOnlineVarRef();
	}

}
