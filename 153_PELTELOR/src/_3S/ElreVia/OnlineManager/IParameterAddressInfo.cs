using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Address information of a device parameter.
	/// </summary>
	internal interface IParameterAddressInfo : IAddressInfo
	{
		int ModuleType { get; }

		int ModuleInstance { get; }

		long ParameterId { get; }

		int BitOffset { get; }

		int BitSize { get; }

		string Type { get; }

		ICompiledType CompiledType { get; }
	}
}
