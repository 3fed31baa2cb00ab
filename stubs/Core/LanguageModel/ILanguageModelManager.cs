// Part of the stand-in for the platform: the language model manager's interface
// (SystemInstances.LanguageModelMgr), with the members that the parts call, and the signatures and
// precompile contexts that it hands out.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IPreCompileContext
    {
    }

    public interface ISignature
    {
        bool HasAttribute(string stAttribute);
        string GetAttributeValue(string stAttribute);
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
    }

    public interface ILanguageModelManager2 : ILanguageModelManager
    {
        /// <summary>The reference context (the application as last downloaded), null where there is none.</summary>
        ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid);
    }
    public interface ILanguageModelManager3 : ILanguageModelManager2 { }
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

    public interface ILanguageModelManager10 : ILanguageModelManager9 { }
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
