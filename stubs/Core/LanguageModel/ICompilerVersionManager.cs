// Part of the stand-in for the platform: the compiler version that the primary project uses (a system instance).
using System;
namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface ICompilerVersionManager
    {
        Version CompilerVersionToUse();
    }
}
