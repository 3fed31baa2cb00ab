// Part of the stand-in for the platform: the compile contexts of an application (the result of its
// last compile, and the reference context of its last download) and their compiled POUs.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompiledPOU
    {
        /// <summary>The breakpoint positions of the POU's code, null where none are kept.</summary>
        IBreakpointList BreakpointList { get; }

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

        /// <summary>Changes with each compile of the POU.</summary>
        long TimeStamp { get; }

        /// <summary>The position of the POU's implicit return (its end), null where it has none.</summary>
        ISourcePosition ImplicitReturnPosition { get; }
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
        PROGLOC = 0x02,
        /// <summary>The POU has a body (not only its interface).</summary>
        BodyExists = 0x04,
        /// <summary>The POU is the function block of a trace.</summary>
        SIF_FB_TRACE = 0x08
    }

    public interface ICompileContextCommon
    {
        /// <summary>The compiled POU of the object, null where the context has none.</summary>
        ICompiledPOU GetCompiledPOU(Guid objectGuid);

        /// <summary>The signature of the object, null where the context has none.</summary>
        ISignature GetSignature(Guid objectGuid);

        /// <summary>The signature of the name, null where the context has none.</summary>
        ISignature GetSignature(string stName);
    }

    public interface ICompileContext : ICompileContextCommon
    {
        /// <summary>The code generator of the application's target, null where it has none.</summary>
        ICodegenerator Codegenerator { get; }

        /// <summary>The compiled POU of the signature, null where the context has none.</summary>
        ICompiledPOU GetCompiledPOUById(int nSignatureId);

        Guid ApplicationGuid { get; }

        ISignature[] AllSignatures { get; }

        /// <summary>Changes with each compile of the application.</summary>
        long TimeStampContext { get; }

        /// <summary>Changes with each change of the POUs pool that the application uses.</summary>
        long TimeStampPool { get; }

        ISignature GetSignatureById(int nSignatureId);

        /// <summary>The scope of the global variables.</summary>
        IScope CreateGlobalIScope();

        /// <summary>The instance paths below the element (a variable of the signature) down to its
        /// elementary members; null where it has none.</summary>
        string[] SubElements(string stSignatureName, string stElement, out bool bActiveCompilerConfiguration);

        /// <summary>The scope of the signature's variables.</summary>
        IScope CreateIScope(int nSignatureId);

        /// <summary>The breakpoint position at the code position of the area; its POU in pou.</summary>
        IBreakpoint GetBreakpointByCodePosition(int nArea, uint uiPosition, ref ICompiledPOU pou);

        /// <summary>The instance paths of the signature's instances, with the variables and signatures on each path.</summary>
        string[] InstancePaths(ISignature signature, out IVariable[] variables, out ISignature[] signatures);

        /// <summary>The compiled POU whose code is at the code position of the area, null where there is none.</summary>
        ICompiledPOU GetPOUByCodePosition(int nArea, uint uiPosition);

        /// <summary>The POU that the task runs after the POU (where a step out of the task's last POU goes), null where there is none.</summary>
        ICompiledPOU GetTaskSuccessor(ICompiledPOU cpou, ISignature sigTask);

        /// <summary>The signatures of the object's children (methods, actions, property accessors).</summary>
        ISignature[] GetSubSignatures(Guid objectGuid);
    }

    public interface ICompileContext2 : ICompileContext
    {
        IBreakpoint FindBreakpointByCodePosition(int nArea, uint uiPosition, bool bNearest, ref ICompiledPOU pou);
    }

    public interface ICompileContext3 : ICompileContext2 { }
    public interface ICompileContext4 : ICompileContext3 { }

    public interface ICompileContext5 : ICompileContext4
    {
        bool IsUpToDate(out bool bChanged);
    }

    public interface ICompileContext6 : ICompileContext5
    {
        /// <summary>The memory manager of the area (by its index), null where the area has none.</summary>
        IMemoryManager GetMemoryManager(ushort usArea);
    }

    /// <summary>How much of an area the compiler has allocated.</summary>
    public interface IMemoryManager
    {
        /// <summary>The area's bytes.</summary>
        int Size { get; }

        /// <summary>The bytes allocated from the start of the area.</summary>
        int SizeAllocated { get; }
    }
    public interface ICompileContext7 : ICompileContext6 { }

    public interface ICompileContext8 : ICompileContext7
    {
        /// <summary>The namespace of the library of the path.</summary>
        string GetLibraryNamespace(string stLibraryPath);
    }

    public interface ICompileContext9 : ICompileContext8
    {
        /// <summary>The content (POUs and their checksums) that a download of the application would give, null where none was compiled.</summary>
        IApplicationContent GetApplicationContent();
    }
    public interface ICompileContext10 : ICompileContext9
    {
        /// <summary>All signatures, the sub-signatures among them.</summary>
        ISignature[] GetAllSignaturesFlatEx();
    }

    public interface ICompileContext11 : ICompileContext10
    {
        /// <summary>The direct variable (%IX0.0, ...) at the address, null where there is none.</summary>
        IDirectVariable FindDirectVariable(IAbsoluteAddressInfo address);
    }

    /// <summary>A direct variable (%I, %Q, %M); its text is its address.</summary>
    public interface IDirectVariable
    {
        /// <summary>The image the address lies in (%I, %Q, %M).</summary>
        DirectVariableLocation Location { get; }

        /// <summary>The size prefix of the address (X, B, W, D, L; none: Undefined).</summary>
        DirectVariableSize Size { get; }

        /// <summary>The numbers of the address (%QX2.3: 2 and 3).</summary>
        int[] Components { get; }
    }

    public enum DirectVariableLocation
    {
        InputVar, OutputVar, MemoryVar,
        InputImage = InputVar
    }

    public enum DirectVariableSize
    {
        Undefined, Bit, Byte, Word, DWord, LWord,
        // The size letters of the address (part 157).
        X = Bit, B = Byte, W = Word, D = DWord, L = LWord
    }
}
