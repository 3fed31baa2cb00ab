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

        /// <summary>The signature of the object, null where the context has none.</summary>
        ISignature GetSignature(Guid objectGuid);

        /// <summary>The signature of the (top level) name, case ignored; null where the context has none.</summary>
        ISignature GetSignature(string stName);

        /// <summary>The signatures of the object's children (methods, property accessors).</summary>
        ISignature[] GetSubSignatures(Guid objectGuid);

        /// <summary>The contexts of the libraries that the context uses.</summary>
        IPreCompileContext[] LibraryContexts { get; }

        /// <summary>The namespace of a library's context (empty for an application).</summary>
        string Namespace { get; }

        /// <summary>What the context knows of the (qualified) identifier, seen from the object.</summary>
        IIdentifierInfo[] GetIdentifierInfo(Guid objectGuid, string stIdentifier);

        /// <summary>The members of what the access path names, seen from the object; null where it names
        /// nothing with members.</summary>
        IIdentifierInfo[] FindSubelements(Guid objectGuid, string stAccessPath, FindSubelementsFlags flags, out bool bIsImplementation);

        /// <summary>The signatures of the global variable lists.</summary>
        ISignature[] GVLSignatures { get; }

        /// <summary>The names that the text (of the POU, or of its action/method where stActionName is not empty) uses
        /// and nothing declares, each with the declaration its use suggests.</summary>
        IDeclarationInfo[] ParseForUnknownIdentifiers(string stContent, string stPOUName, string stActionName);

        /// <summary>The top level signatures of the (qualified) name, case ignored; empty where there is none.</summary>
        ISignature[] FindSignature(string stName);

        /// <summary>The compiled POU of the object, null where the context has none (the stand-in compiles nothing).</summary>
        ICompiledPOU GetCompiledPOU(Guid objectGuid);

        /// <summary>The expression of the text as seen from the object, with its type; null where the text is no
        /// expression.</summary>
        IExpressionInfo GetExpressionInfo(Guid objectGuid, string stExpression);
    }

    public interface IPreCompileContext2 : IPreCompileContext
    {
    }

    public interface IPreCompileContext4 : IPreCompileContext3
    {
        /// <summary>The size of each variable (of the signature at the same index) into locations; -1
        /// where it is not known.</summary>
        void CalculateVariableSizes(System.Collections.Generic.List<ISignature> signatures, System.Collections.Generic.List<IVariable> variables, ref System.Collections.Generic.List<int> locations);

        // The references of the application that the visualization (part 073) follows into the library projects.
        IPrecompileLibInfo[] ReferencedLibraries { get; }

        ILibraryPlaceholder[] ReferencedPlaceholders { get; }
    }
    public interface IPreCompileContext5 : IPreCompileContext4 { }
    public interface IPreCompileContext6 : IPreCompileContext5 { }

    public interface IPreCompileContext7 : IPreCompileContext6
    {
        /// <summary>The context's names are reached only with its namespace (a library referenced qualified only).</summary>
        bool QualifiedAccessOnly { get; }
    }

    public interface IPreCompileContext3 : IPreCompileContext2
    {
        /// <summary>The namespace by which this context reaches the library's names (stDefault where it
        /// doesn't use the library; empty where no namespace is needed).</summary>
        string GetNamespaceOfLibrary(IPreCompileContext libraryContext, string stDefault);
    }

    public interface ISignature
    {
        /// <summary>The messages of compiling the declaration (the visualization, part 073, passes them on).</summary>
        PELTELOR.ElreVia.Core.Messages.IMessage[] Messages { get; }
        /// <summary>The names of the attributes ({attribute '...'} pragmas) of the declaration.</summary>
        string[] Attributes { get; }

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

        /// <summary>The ids of the signatures that its code calls.</summary>
        int[] CalleeIds { get; }

        /// <summary>The outputs; a function's return value is the first.</summary>
        IVariable[] Outputs { get; }

        string Name { get; }

        /// <summary>The name as it was written.</summary>
        string OrgName { get; }

        /// <summary>The library project that declares the signature; empty where it is the application's own.</summary>
        string LibraryPath { get; }

        /// <summary>The object that declares the signature.</summary>
        Guid ObjectGuid { get; }

        /// <summary>All variables of the declaration.</summary>
        IVariable[] All { get; }

        IVariable[] Inputs { get; }

        /// <summary>The inputs and the VAR_IN_OUTs.</summary>
        IVariable[] AllInputs { get; }

        /// <summary>The outputs and the VAR_IN_OUTs.</summary>
        IVariable[] AllOutputs { get; }

        /// <summary>Where the POU's data (a function's frame pointer) lies, null where it has none.</summary>
        IDataLocation FPDataLocation { get; }

        /// <summary>The signature that a method's signature belongs to.</summary>
        int ParentSignatureId { get; }

        /// <summary>The object above the declaring object (a method's function block).</summary>
        Guid ParentObjectGuid { get; }

        /// <summary>The constants of the declaration (an enumeration's values among them).</summary>
        IVariable[] Constant { get; }

        /// <summary>The signatures of the methods and properties of the POU.</summary>
        ISignature[] SubSignatures { get; }

        /// <summary>The variable of the name, null where the declaration has none.</summary>
        IVariable this[string stName] { get; }

        /// <summary>The VAR_IN_OUTs.</summary>
        IVariable[] InOuts { get; }

        /// <summary>The local variables (VAR).</summary>
        IVariable[] Locals { get; }

        /// <summary>The object that messages about the signature name (its object where it has one).</summary>
        Guid MessageGuid { get; }

        /// <summary>The id of the signature that this one EXTENDS, -1 where there is none.</summary>
        int BaseSignatureId { get; }

        /// <summary>The signature that this one extends, null where it extends none.</summary>
        ISignature BaseSignature { get; }

        /// <summary>The ids of the interfaces that the signature IMPLEMENTS.</summary>
        int[] InterfaceIds { get; }

        /// <summary>The sub-signature (method, action, property) of the name, case ignored; null where there is none.</summary>
        ISignature GetSubSignature(string stName);
    }

    /// <summary>A signature with the base and the interfaces of its declaration (EXTENDS, IMPLEMENTS)
    /// and its attributes.</summary>
    public interface ISignature2 : ISignature
    {
        /// <summary>The base (EXTENDS) of a function block or interface, null where there is none.</summary>
        IExpression BaseExpression { get; }

        /// <summary>The name of the declaration as an expression.</summary>
        IExpression NameExpression { get; }

        /// <summary>The interfaces that a function block IMPLEMENTS (or an interface EXTENDS after its first).</summary>
        IExpression[] InterfaceExpressions { get; }

        /// <summary>The names of the attributes ({attribute '...'} pragmas) of the declaration.</summary>
        string[] Attributes { get; }

        /// <summary>The variable of the name, case ignored; null where there is none.</summary>
        IVariable this[string stName] { get; }
    }

    /// <summary>A signature with the documentation comment of its declaration.</summary>
    public interface ISignature3 : ISignature2
    {
        string Comment { get; }
    }

    public interface ISignature4 : ISignature3 { }

    public class SignatureChangedEventArgs : EventArgs
    {
        public SignatureChangedEventArgs(ISignature oldSignature, ISignature newSignature)
        {
            OldSignature = oldSignature;
            NewSignature = newSignature;
        }

        /// <summary>null where the signature is new.</summary>
        public ISignature OldSignature { get; private set; }

        public ISignature NewSignature { get; private set; }

        /// <summary>The application whose signature changed (Guid.Empty where that isn't told).</summary>
        public Guid ApplicationGuid { get; private set; }

        public SignatureChangedEventArgs(ISignature oldSignature, ISignature newSignature, Guid applicationGuid)
            : this(oldSignature, newSignature)
        {
            ApplicationGuid = applicationGuid;
        }
    }

    public delegate void SignatureChangedEventHandler(object sender, SignatureChangedEventArgs e);

    /// <summary>A compiled POU of an application's compile context changed (after code generation).</summary>
    public class CompiledPOUChangedEventArgs : EventArgs
    {
    }

    public delegate void CompiledPOUChangedEventHandler(object sender, CompiledPOUChangedEventArgs e);

    /// <summary>Parses IEC text that a scanner reads, from where the scanner stands.</summary>
    public interface IParser
    {
        /// <summary>A variable (a.b[i]^) or a literal; null where the text doesn't start with one.</summary>
        IExpression ParseOperand();

        /// <summary>A data type (INT, STRING(80), ARRAY [0..9] OF T, POINTER TO T, a type's name, an
        /// enumeration, STRUCT ... END_STRUCT); null where none comes.</summary>
        ICompiledType ParseTypeDeclaration();

        /// <summary>The statements of the text (up to its end) as a sequence.</summary>
        ISequenceStatement ParseStatement();
    }

    public interface IParser2 : IParser
    {
        /// <summary>An expression; null where the text doesn't start with one.</summary>
        IExpression ParseExpression();
    }

    public interface IParser3 : IParser2
    {
        /// <summary>The signature of a declaration (header and variable sections); null where the text is none.</summary>
        ISignature ParseInterface();

        /// <summary>The signature, of the name, of a global variable list's sections.</summary>
        ISignature ParseGlobalVarlist(string stName);

        /// <summary>Declarations "name : type := init;" up to the end of the text: a sequence of IVariableDeclarationStatement.</summary>
        IStatement ParseVariableDeclarationList();
    }

    public interface IParser4 : IParser3
    {
    }

    public interface ILanguageModelManager
    {
        /// <summary>The application of the name "device.application" (the device object and the application
        /// below it) in the open projects, Guid.Empty where there is none.</summary>
        Guid GetApplicationGuidByName(string stName);

        /// <summary>A parser over the scanner's text.</summary>
        IParser CreateParser(IScanner scanner);

        /// <summary>A typifier of statements in the scope of the signature of the application.</summary>
        IExpressionTypifier CreateTypifier(Guid applicationGuid, int nSignatureId);

        /// <summary>The signature of the object, null where the language model has none.</summary>
        ISignature FindSignature(Guid objectGuid, out IPreCompileContext context);

        /// <summary>The signatures that the name means, seen from the object.</summary>
        ISignature[] FindSignaturesByName(int nProjectHandle, Guid objectGuid, string stName);

        /// <summary>A scanner over IEC text.</summary>
        IScanner CreateScanner(string stText, bool bVerbose, bool bWithComments, bool bWithWhitespaces, bool bWithPragmas);

        /// <summary>A scanner over IEC text that gives neither comments, whitespace nor pragmas.</summary>
        IScanner CreateScanner(string stText);

        /// <summary>The compile context of the application's last compile, null where there is none.</summary>
        ICompileContext GetCompileContext(Guid applicationGuid);

        /// <summary>Raised after an application has been compiled.</summary>
        event CompileEventHandler AfterCompile;

        /// <summary>The expression at the source position, null where there is none; the precompile
        /// context of the position is given back in context.</summary>
        IExprement FindExpressionAtSourcePosition(ISourcePosition position, WhatToFind whatToFind, ref IPreCompileContext context);

        /// <summary>The monitorable expressions in the code of the instance (inline monitoring), in the
        /// application's compile context where none is given; null where nothing is compiled.</summary>
        IVarRef[] GetAllVarReferences(string stInstancePath, ICompileContext compileContext);

        /// <summary>Reads IEC literals into values.</summary>
        IConverterFromIEC GetConverterFromIEC();

        /// <summary>
        /// Writes values as IEC literals, integers in the display mode's base. The two options of the
        /// platform's converter don't change the stand-in's literals.
        /// </summary>
        IConverterToIEC GetConverterToIEC(bool bOption1, bool bOption2, DisplayMode displayMode);

        /// <summary>Raised before an application is compiled.</summary>
        event CompileEventHandler BeforeCompile;

        /// <summary>Raised while an application's code is generated: the handlers add language models of
        /// their own to it.</summary>
        event AddLanguageModelEventHandler AddLateLanguageModel;

        /// <summary>The code of an application was generated anew (after its compile).</summary>
        event CompileEventHandler CodeChanged;

        /// <summary>Raised before the language model is cleared.</summary>
        event EventHandler BeforeClearAll;

        /// <summary>Takes the language model of the provider (an object) into the application's model.</summary>
        void PutLanguageModel(ILanguageModelProvider languageModelProvider, bool bLast);

        /// <summary>Drops the language model that the object gave.</summary>
        void RemoveLanguageModelOfObject(int nProjectHandle, Guid objectGuid);

        /// <summary>Removes the language models of the library project of that id.</summary>
        void RemoveLanguageModelOfProject(string stProjectId);

        /// <summary>The next build of the application compiles all of it.</summary>
        void ForceRebuildAll(Guid applicationGuid);

        /// <summary>Forgets what was last downloaded of the application.</summary>
        void ClearDownloadContext(Guid applicationGuid);

        /// <summary>The precompile context of the application (Guid.Empty: of the active one), null where there is none.</summary>
        IPreCompileContext GetPrecompileContext(Guid applicationGuid);

        /// <summary>The name of the application in the language model, null where it has none.</summary>
        string GetApplicationNameByGuid(Guid applicationGuid);

        ISignature[] AllPrecompiledSignatures(bool bWithLibraries, bool bWithImplicit);

        /// <summary>The precompile contexts of the applications (and of the libraries where bWithLibraries).</summary>
        IPreCompileContext[] AllPreCompileContexts(bool bWithLibraries, bool bWithImplicit);

        /// <summary>All precompile contexts: of the applications and of the libraries.</summary>
        IPreCompileContext[] PrecompileContexts { get; }

        /// <summary>The signatures that all precompile contexts hold (with the implicit ones where bWithImplicit), as a scope.</summary>
        IScope GlobalSignatures(bool bWithImplicit);

        /// <summary>The application (its compile context) of the device and application names; Guid.Empty where there is none.</summary>
        Guid GetCompileContextGuidByName(string stDevice, string stApplication);

        /// <summary>The precompile contexts of the loaded libraries.</summary>
        IPreCompileContext[] LibraryContexts { get; }

        /// <summary>The reference to the variable of the instance path ("App.PLC_PRG.x"), null where there is none.</summary>
        IVarRef GetVarReference(string stInstancePath);

        /// <summary>The reference to the variable of the instance path in the application, null where there is none.</summary>
        IVarRef GetVarReference(Guid applicationGuid, string stInstancePath);

        /// <summary>Whether the bytes of the device can be read as a value of the type.</summary>
        bool CanConvertRaw(byte[] raw, IType type, Guid applicationGuid, ByteOrder byteOrder);

        /// <summary>The value of the type that the bytes of the device hold.</summary>
        object ConvertRaw(byte[] raw, IType type, Guid applicationGuid, ByteOrder byteOrder);

        /// <summary>The bytes of the value as the device holds a value of the type.</summary>
        byte[] ConvertToRaw(object value, IType type, Guid applicationGuid, ByteOrder byteOrder);

        /// <summary>Compiles the application and makes its code; false where that failed.</summary>
        bool GenerateCode(Guid applicationGuid, bool bOnlineChange, bool bDownloadOnly);

        /// <summary>The ids of the code and data of the application's last code generation (left as they are where there is none).</summary>
        void GetCompiledIds(Guid applicationGuid, ref Guid guidCode, ref Guid guidData);

        /// <summary>The ids of the application's last download (data and code).</summary>
        void GetDownloadIds(Guid applicationGuid, ref Guid guidData, ref Guid guidCode);

        /// <summary>What a download of the application sends, null where there is no code.</summary>
        IDownloadInfo GetDownloadInfo(Guid applicationGuid, bool bOnlineChange, bool bDownloadOnly);

        /// <summary>Whether the code of the application is that of its objects.</summary>
        bool IsUpToDate(Guid applicationGuid, out bool bChanged);

        /// <summary>Takes the application's code as downloaded.</summary>
        void UpdateDownloadContext(Guid applicationGuid);

        /// <summary>Compiles the application (Guid.Empty: the objects outside any application) and writes
        /// the result to the build messages; false where it has errors.</summary>
        bool Compile(Guid applicationGuid);

        /// <summary>Forgets the compile results of all applications.</summary>
        void ClearAll();

        /// <summary>The messages of the application's last compile, null where it was not compiled.</summary>
        PELTELOR.ElreVia.Core.Messages.IMessage[] GetCompilerMessages(Guid applicationGuid);

        /// <summary>The compile contexts of the applications that are referenced (downloaded ones).</summary>
        ICompileContext[] ReferenceContexts { get; }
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

        /// <summary>Raised when the compiler has placed an application's variables.</summary>
        event CompileEventHandler AfterLocation;
    }
    public interface ILanguageModelManager4 : ILanguageModelManager3
    {
        /// <summary>The signature that the signature EXTENDS (its base expression in the signature's context), null where there is none.</summary>
        ISignature2 GetBaseSignature(ISignature signature);

        /// <summary>The signatures of the interfaces that the signature implements.</summary>
        ISignature[] GetInterfaceSignatures(ISignature2 signature);

        /// <summary>The variables of the signature and of its bases (own ones first), in the context of the signature's own application.</summary>
        IVariable2[] GetAllVariables(ISignature2 signature);

        /// <summary>What a boot application of the application (as the project has it) holds.</summary>
        IDownloadInfo GetOfflineBootProjectInfo(Guid applicationGuid);

        /// <summary>What a boot application of the application (as downloaded) holds.</summary>
        IDownloadInfo GetOnlineBootProjectInfo(Guid applicationGuid);

        /// <summary>The methods of the signature and of its bases, in the context of the signature's own application.</summary>
        ISignature2[] GetAllMethods(ISignature2 signature);
    }
    public interface ILanguageModelManager5 : ILanguageModelManager4
    {
        /// <summary>Raised after the language model was cleared.</summary>
        event EventHandler AfterClearAll;

        /// <summary>With bUpdate false, the compile contexts aren't brought up to date at once.</summary>
        void RemoveLanguageModelOfObject(int nProjectHandle, Guid objectGuid, bool bUpdate);

        /// <summary>The precompile context of a compiled library, read from its archive.</summary>
        void SetLibraryPreCompileContextFromArchive(PELTELOR.ElreVia.Core.Objects.IArchiveReader archiveReader, string stLibraryId);

        /// <summary>Writes the precompile context (of a project saved as compiled library).</summary>
        void SavePreCompileContextToArchive(IPreCompileContext2 context, PELTELOR.ElreVia.Core.Objects.IArchiveWriter archiveWriter);
    }
    public interface ILanguageModelManager6 : ILanguageModelManager5
    {
        /// <summary>Raised when a signature comes into a precompile context (an object's language model was put).</summary>
        event SignatureChangedEventHandler SignatureInserted;

        /// <summary>Raised when a signature of a precompile context changed, or was deleted.</summary>
        event SignatureChangedEventHandler SignatureChanged;

        event SignatureChangedEventHandler SignatureDeleted;

        /// <summary>Raised when a compiled POU changed (the stand-in compiles nothing, so never).</summary>
        event CompiledPOUChangedEventHandler CompiledPOUChanged;

        /// <summary>The application above the application, Guid.Empty where there is none.</summary>
        Guid GetParentApplicationGuid(Guid applicationGuid);

        /// <summary>Raised when the task configuration of an application changed (the stand-in has no such change of its own, so never).</summary>
        event CompileEventHandler TaskConfigChanged;
    }
    public interface ILanguageModelManager7 : ILanguageModelManager6
    {
        void UpdateDownloadContextSynchWriteContext(Guid applicationGuid);
    }

    public interface ILanguageModelManager8 : ILanguageModelManager7
    {
        void SetLibraryPreCompileContextFromArchive(PELTELOR.ElreVia.Core.Objects.IArchiveReader2 archiveReader, string stLibraryId, PELTELOR.ElreVia.Core.Objects.ISharedDataStorage sharedDataStorage);

        void SavePreCompileContextToArchive(IPreCompileContext2 context, PELTELOR.ElreVia.Core.Objects.IArchiveWriter2 archiveWriter, PELTELOR.ElreVia.Core.Objects.ISharedDataStorage sharedDataStorage, PELTELOR.ElreVia.Core.Components.Profile profile, PELTELOR.ElreVia.Core.Objects.IArchiveReporter reporter);

        /// <summary>Makes the code of the system application of the library; false where that failed.</summary>
        bool GenerateCodeForSystemApp(Guid applicationGuid, string stLibraryId);
    }

    public interface ILanguageModelManager9 : ILanguageModelManager8
    {
        /// <summary>A typifier of expressions in the scope of the signature of the application (the data sources, part 005).</summary>
        IExpressionTypifier CreateTypifier(Guid applicationGuid, int nSignatureId, bool bUseReferenceContext, bool bReportErrors);

        /// <summary>The variable reference of the instance path, as GetVarReference(applicationGuid, stInstancePath).</summary>
        IVarRef GetVarReference(Guid applicationGuid, string stInstancePath, bool bFlag);

        /// <summary>Queues the reading of a compiled library's precompile context; the handler is called with
        /// callerData when it is done.</summary>
        void EnqueueSetLibraryPreCompileContextFromArchive(System.IO.Stream stream, Guid readerClassId, string stLibraryId, PELTELOR.ElreVia.Core.Objects.ISharedDataStorage sharedDataStorage, SetLibraryPreCompileContextCompletionHandler completionHandler, object callerData);

        /// <summary>The libraries whose loading is still queued.</summary>
        int PendingLibrariesInLoadQueue { get; }

        /// <summary>Makes the precompile contexts of the libraries whose loading is queued.</summary>
        void ProcessQueuedLibraryPreCompileContexts(bool bWait);

        /// <summary>The signatures that the name means, seen from the object of the application.</summary>
        ISignature[] FindSignaturesByName(int nProjectHandle, Guid applicationGuid, Guid objectGuid, string stName);

        /// <summary>The signature of the base (EXTENDS) of the function block or interface, null where it has none.</summary>
        ISignature2 GetBaseSignature(ISignature signature, Guid applicationGuid);

        /// <summary>As above, in the context of the signature's own application.</summary>
        ISignature2 GetBaseSignature(ISignature signature);

        /// <summary>The variables of the signature and of its bases (own ones first).</summary>
        IVariable2[] GetAllVariables(ISignature2 signature, Guid applicationGuid);

        /// <summary>The methods of the signature and of its bases (own ones first; an overridden one once).</summary>
        ISignature[] GetAllMethods(ISignature2 signature, Guid applicationGuid);
    }

    public interface ILanguageModelManager10 : ILanguageModelManager9
    {
        /// <summary>Raised after libraries that were loaded later (lazily) came into the language model.</summary>
        event EventHandler AfterLazyLibraryLoad;
    }
    public interface ILanguageModelManager11 : ILanguageModelManager10
    {
        /// <summary>Raised on idle, in slices, after a queued library's precompile context was read.</summary>
        event EventHandler<SetLibraryPreCompileContextCompletionPostProcessEventArgs> SetLibraryPreCompileContextCompletionPostProcess;

        /// <summary>Keeps the downloaded code as that of the boot application.</summary>
        void CreateBootDuplicate(Guid applicationGuid);

        void UpdateDownloadContext(Guid applicationGuid, bool bOnlineChange);
    }
    public interface ILanguageModelManager12 : ILanguageModelManager11
    {
        /// <summary>The flow values (whether the code was reached) of the instance; null where nothing is compiled.</summary>
        IVarRef[] GetAllFlowVarReferences(string stInstancePath, ICompileContext compileContext);
    }
    public interface ILanguageModelManager13 : ILanguageModelManager12 { }
    public interface ILanguageModelManager14 : ILanguageModelManager13 { }
    public interface ILanguageModelManager15 : ILanguageModelManager14
    {
        /// <summary>The content of an application read from the device's bytes.</summary>
        IApplicationContent BuildApplicationContentFromUpload(byte[] content);

        /// <summary>Whether the variable is hidden where the flags say (no variable counts as hidden).</summary>
        bool IsHiddenVariable(IVariable var, GUIHidingFlags flags);

        /// <summary>Whether the signature is hidden where the flags say (no signature counts as hidden).</summary>
        bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags);
    }
    public interface ILanguageModelManager16 : ILanguageModelManager15
    {
        /// <summary>A builder of structured language models; null where the compiler has none.</summary>
        ILanguageModelBuilder CreateLanguageModelBuilder();

        /// <summary>After the simulation mode of a PLC logic object changed.</summary>
        event SimulationModeChangedEventHandler AfterSimulationModeChanged;
    }

    public interface ILanguageModelManager17 : ILanguageModelManager16
    {
        /// <summary>What the newer version of a library changes incompatibly in its interface, or null.</summary>
        PELTELOR.ElreVia.Core.Messages.IMessage[] CheckInterfaceLibraryCompatibility(IPreCompileContext olderContext, IPreCompileContext newerContext);

        /// <summary>Whether the object (or one of its parents) is excluded from the build.</summary>
        bool IsExcludedFromBuild(int nProjectHandle, Guid objectGuid);
    }

    public interface ILanguageModelManager18 : ILanguageModelManager17
    {
        void UpdateDownloadContextSynchWriteContext(Guid applicationGuid, bool bOnlineChange);

        IApplicationContent BuildApplicationContentFromUpload(byte[] content, bool bMotorolaByteOrder);

        string GetApplicationNameByGuid(Guid applicationGuid, bool bWithProject);
    }

    public interface ILanguageModelManager19 : ILanguageModelManager18 { }

    public interface ILanguageModelManager20 : ILanguageModelManager19
    {
        /// <summary>What keeps code made against the caller's context (an older library version) from
        /// working with the callee's (the newer one), as error messages.</summary>
        PELTELOR.ElreVia.Core.Messages.IMessage[] CheckLibraryCompatibility(IPreCompileContext caller, IPreCompileContext callee, bool bWarnings);

        /// <summary>A typifier of expressions in the scope of the signature of the application (part 061 checks a breakpoint's condition with it).</summary>
        IExpressionTypifier CreateTypifier(Guid applicationGuid, int nSignatureId, bool bUseReferenceContext, bool bReportErrors);
    }
}
