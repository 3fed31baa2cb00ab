using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// Gives a tree model the parameter it shows, read or taken for change at the moment it needs it.
	/// </summary>
	internal interface IParameterProvider
	{
		IParameter GetParameter(bool bToModify);
	}
}
