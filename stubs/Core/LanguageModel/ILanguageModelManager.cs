// Part of the stand-in for the platform: the language model manager's interface
// (SystemInstances.LanguageModelMgr), with the members that the parts call, and the signatures and
// precompile contexts that it hands out.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPreCompileContext
    {
        /// <summary>The application whose declarations the context holds.</summary>
        Guid ApplicationGuid { get; }

        /// <summary>The library project of a library's context.</summary>
        string LibraryPath { get; }

        ISignature[] AllSignatures { get; }

        /// <summary>A scope within the signature of the object (Guid.Empty: the global scope).</summary>
        IPrecompileScope CreatePrecompileScope(Guid objectGuid);

        /// <summary>What the context knows of the (qualified) identifier, seen from the object.</summary>
        IIdentifierInfo[] GetIdentifierInfo(Guid objectGuid, string stIdentifier);
    }

    public interface ISignature
    {
        bool HasAttribute(string stAttribute);
        string GetAttributeValue(string stAttribute);

        /// <summary>The signature's id, by which code refers to it.</summary>
        int Id { get; }

        /// <summary>The kind of POU (PROGRAM, FUNCTION_BLOCK, FUNCTION, ...).</summary>
        Operator POUType { get; }

        bool GetFlag(SignatureFlag flag);

        /// <summary>The size of the POU's frame (its parameters and locals).</summary>
        int Size { get; }

        /// <summary>The bytes that the called POU allocates on the stack itself.</summary>
        int CalleeSize { get; }

        /// <summary>The outputs; a function's return value is the first.</summary>
        IVariable[] Outputs { get; }

        string Name { get; }

        /// <summary>The object that declares the signature.</summary>
        Guid ObjectGuid { get; }

        /// <summary>All variables of the declaration.</summary>
        IVariable[] All { get; }

        IVariable[] Inputs { get; }

        /// <summary>Where the POU's data (a function's frame pointer) lies, null where it has none.</summary>
        IDataLocation FPDataLocation { get; }

        /// <summary>The signature that a method's signature belongs to.</summary>
        int ParentSignatureId { get; }
    }

    public interface ILanguageModelManager
    {
        /// <summary>The signature of the object, null where the language model has none.</summary>
        ISignature FindSignature(Guid objectGuid, out IPreCompileContext context);

        /// <summary>A scanner over IEC text.</summary>
        IScanner CreateScanner(string stText, bool bVerbose, bool bWithComments, bool bWithWhitespaces, bool bWithPragmas);

        /// <summary>The compile context of the application's last compile, null where there is none.</summary>
        ICompileContext GetCompileContext(Guid applicationGuid);

        /// <summary>Raised after an application has been compiled.</summary>
        event CompileEventHandler AfterCompile;

        /// <summary>The expression at the source position, null where there is none; the precompile
        /// context of the position is given back in context.</summary>
        IExprement FindExpressionAtSourcePosition(ISourcePosition position, WhatToFind whatToFind, ref IPreCompileContext context);

        /// <summary>Reads IEC literals into values.</summary>
        IConverterFromIEC GetConverterFromIEC();

        /// <summary>
        /// Writes values as IEC literals, integers in the display mode's base. The two options of the
        /// platform's converter don't change the stand-in's literals.
        /// </summary>
        IConverterToIEC GetConverterToIEC(bool bOption1, bool bOption2, DisplayMode displayMode);

        /// <summary>Raised before an application is compiled.</summary>
        event CompileEventHandler BeforeCompile;

        /// <summary>Takes the language model of the provider (an object) into the application's model.</summary>
        void PutLanguageModel(ILanguageModelProvider languageModelProvider, bool bLast);

        /// <summary>Drops the language model that the object gave.</summary>
        void RemoveLanguageModelOfObject(int nProjectHandle, Guid objectGuid);

        /// <summary>The next build of the application compiles all of it.</summary>
        void ForceRebuildAll(Guid applicationGuid);

        /// <summary>Forgets what was last downloaded of the application.</summary>
        void ClearDownloadContext(Guid applicationGuid);

        /// <summary>The precompile context of the application (Guid.Empty: of the active one), null where there is none.</summary>
        IPreCompileContext GetPrecompileContext(Guid applicationGuid);

        /// <summary>The name of the application in the language model, null where it has none.</summary>
        string GetApplicationNameByGuid(Guid applicationGuid);

        ISignature[] AllPrecompiledSignatures(bool bWithLibraries, bool bWithImplicit);

        /// <summary>The precompile contexts of the loaded libraries.</summary>
        IPreCompileContext[] LibraryContexts { get; }
    }

    public interface ILanguageModelManager2 : ILanguageModelManager
    {
        /// <summary>The reference context (the application as last downloaded), null where there is none.</summary>
        ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid);
    }
    public interface ILanguageModelManager3 : ILanguageModelManager2
    {
        /// <summary>The sizes of the data types, null where no compiler gives them.</summary>
        ITypeInfo TypeInfo { get; }
    }
    public interface ILanguageModelManager4 : ILanguageModelManager3 { }
    public interface ILanguageModelManager5 : ILanguageModelManager4 { }
    public interface ILanguageModelManager6 : ILanguageModelManager5 { }
    public interface ILanguageModelManager7 : ILanguageModelManager6 { }
    public interface ILanguageModelManager8 : ILanguageModelManager7 { }

    public interface ILanguageModelManager9 : ILanguageModelManager8
    {
        /// <summary>The libraries whose loading is still queued.</summary>
        int PendingLibrariesInLoadQueue { get; }
    }

    public interface ILanguageModelManager10 : ILanguageModelManager9
    {
        /// <summary>Raised after libraries that were loaded later (lazily) came into the language model.</summary>
        event EventHandler AfterLazyLibraryLoad;
    }
    public interface ILanguageModelManager11 : ILanguageModelManager10 { }
    public interface ILanguageModelManager12 : ILanguageModelManager11 { }
    public interface ILanguageModelManager13 : ILanguageModelManager12 { }
    public interface ILanguageModelManager14 : ILanguageModelManager13 { }
    public interface ILanguageModelManager15 : ILanguageModelManager14 { }
    public interface ILanguageModelManager16 : ILanguageModelManager15 { }

    public interface ILanguageModelManager17 : ILanguageModelManager16
    {
        /// <summary>Whether the object (or one of its parents) is excluded from the build.</summary>
        bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid);
    }
}
