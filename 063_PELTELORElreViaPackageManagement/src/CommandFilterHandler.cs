using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// True for a command the command panel lists.
	/// </summary>
	public delegate bool CommandFilterHandler(ICommand command);
}
