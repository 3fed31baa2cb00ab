// Part of the stand-in for the platform: the compile contexts of an application (the result of its
// last compile, and the reference context of its last download) and their compiled POUs.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompiledPOU
    {
    }

    public interface ICompiledPOU2 : ICompiledPOU { }

    public interface ICompiledPOU3 : ICompiledPOU2
    {
        /// <summary>The checksum of the POU's compiled code.</summary>
        long Checksum { get; }
    }

    public interface ICompileContextCommon
    {
        /// <summary>The compiled POU of the object, null where the context has none.</summary>
        ICompiledPOU GetCompiledPOU(Guid objectGuid);
    }

    public interface ICompileContext : ICompileContextCommon
    {
    }
}
