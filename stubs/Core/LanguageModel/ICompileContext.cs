// Part of the stand-in for the platform: the compile contexts of an application (the result of its
// last compile, and the reference context of its last download) and their compiled POUs.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompiledPOU
    {
        string Name { get; }

        /// <summary>The signature (declaration) of the POU.</summary>
        int SignatureId { get; }

        /// <summary>The POU's body, which the code generator walks.</summary>
        IStatement ParseTree { get; }

        /// <summary>The code that a code generator made for the POU.</summary>
        ICompiledCode CompiledCode { get; set; }

        /// <summary>The bytes of the frame that the compiler reserves for intermediate results.</summary>
        int ScratchSize { get; }

        bool GetFlag(CompiledPOUFlags flag);

        /// <summary>Where in the source the breakpoint position lies.</summary>
        ISourcePosition GetSourcePositionOfBreakpoint(IBreakpoint bp);
    }

    public interface ICompiledPOU2 : ICompiledPOU { }

    public interface ICompiledPOU3 : ICompiledPOU2
    {
        /// <summary>The checksum of the POU's compiled code.</summary>
        long Checksum { get; }
    }

    public interface ICompiledPOU4 : ICompiledPOU3 { }

    public interface ICompiledPOU5 : ICompiledPOU4
    {
        /// <summary>The stack bytes that the code generator used for its own pushes.</summary>
        int CodeGeneratorStackSize { get; set; }
    }

    [Flags]
    public enum CompiledPOUFlags
    {
        None = 0,
        /// <summary>The POU's parameters lie in a segment of their own.</summary>
        SeparateParamSegment = 0x01,
        /// <summary>The POU is an entry of system code (its prolog and epilog save more).</summary>
        PROGLOC = 0x02
    }

    public interface ICompileContextCommon
    {
        /// <summary>The compiled POU of the object, null where the context has none.</summary>
        ICompiledPOU GetCompiledPOU(Guid objectGuid);
    }

    public interface ICompileContext : ICompileContextCommon
    {
        /// <summary>The code generator of the application's target, null where it has none.</summary>
        ICodegenerator Codegenerator { get; }

        /// <summary>The compiled POU of the signature, null where the context has none.</summary>
        ICompiledPOU GetCompiledPOUById(int nSignatureId);
    }
}
