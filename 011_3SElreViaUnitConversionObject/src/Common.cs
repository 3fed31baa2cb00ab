/*
 * Gives the unit conversion code shared access to the library loader and the compiler version
 * manager, plus two shared name constants; both services are looked up by interface name from the
 * component manager on every read.
 */
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// Define common properties
    /// </summary>
	abstract class Common
	{
		public static ILibraryLoader LibraryLoader
		{
			get
			{
				// The cast throws if the instance registered under this name does not implement
				// ILibraryLoader.
				return (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
			}
		}

		public static ICompilerVersionManager CompilerVersionManager
		{
			get { return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName); }
		}
		public const string DataServerInstance = "DataServerInstance";
		public static string GVL_DATASERVERINTERN = "__GVL_DataServer";

	}

}
