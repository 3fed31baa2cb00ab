using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

// The part's files ask the compiler version in the static form CompilerVersionManager.CompilerVersionToUse();
// that helper was missing from the source. It asks the platform's compiler version manager (a system instance).
namespace PELTELOR.ElreVia.VisualElem
{
	internal static class CompilerVersionManager
	{
		internal static Version CompilerVersionToUse()
		{
			ICompilerVersionManager manager = (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
			return manager.CompilerVersionToUse();
		}
	}
}
