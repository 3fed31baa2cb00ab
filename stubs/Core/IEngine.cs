// Part of the stand-in for the platform: the engine interface family (the engine is
// PELTELOR.ElreVia.Core.Engine.Engine in stubs/Core/Engine).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core
{
    public delegate void EngineStateHandler();

    public interface IEngine
    {
        void Initialize();
        void Shutdown();
        IFrame Frame { get; set; }
        IMessageService MessageService { get; }
        IResourceManager ResourceManager { get; }
        /// <summary>The component manager that loaded the plug-ins.</summary>
        PELTELOR.ElreVia.Core.Components.ComponentManager ComponentManager { get; }
        IProjectManager Projects { get; }
        /// <summary>The open editors of the objects.</summary>
        IEditorManager EditorManager { get; }
        /// <summary>The commands of the loaded parts, by TypeGuid.</summary>
        ICommandManager CommandManager { get; }
        /// <summary>The files that the projects link or embed.</summary>
        External.IFileReferenceManager FileReferenceManager { get; }
        object InvokeInPrimaryThread(Delegate method, object[] args, bool bAsynchronous);
        /// <summary>The folder of the user's settings files (the option files among them).</summary>
        string SettingsFolder { get; }
        /// <summary>Starts a lengthy operation; its progress is told to the returned callback.</summary>
        IProgressCallback StartLengthyOperation();
        event EngineStateHandler UIReady;
        /// <summary>Raised once the engine has initialized (its options read); part 121's styles repository loads its locations then.</summary>
        event EngineStateHandler Initialized;
        event EngineStateHandler Exiting;
        /// <summary>Gives the language model manager the language models of the project's objects again.</summary>
        void UpdateLanguageModel(int nProjectHandle);

        IOEMCustomization OEMCustomization { get; }
    }

    public interface IEngine2 : IEngine
    {
        void SetMessageService(IMessageService messageService);

        /// <summary>The exception that denies the access to the object, or null where it is allowed.</summary>
        System.Exception CheckObjectAccess(int nProjectHandle, System.Guid objectGuid, ObjectPermissionKind kind);

        /// <summary>Gives the language model manager the language model of the object again.</summary>
        void UpdateLanguageModel(int nProjectHandle, System.Guid objectGuid);
    }

    public interface IEngine3 : IEngine2
    {
        /// <summary>The OEM values of the loaded customization providers.</summary>
        IOEMCustomization OEMCustomization { get; }
    }

    public interface IEngine4 : IEngine3
    {
        /// <summary>A clean of all applications starts: the language models that follow are put anew.</summary>
        void BeginCleanAll();

        /// <summary>The clean of all applications has ended.</summary>
        void EndCleanAll();
    }

    public interface IEngine5 : IEngine4
    {
        /// <summary>Until the matching End..., changed objects put no new language models (the data sources, part 005).</summary>
        void BeginSuppressUpdateLanguageModel();

        void EndSuppressUpdateLanguageModel();
    }

    public interface IEngine6 : IEngine5
    {
        /// <summary>Initializes the engine for a program of the product (the name of the product's
        /// folders, e.g. "ElreVia").</summary>
        void Initialize(string stProductPathComponent);
    }

    public interface IEngine7 : IEngine6
    {
        /// <summary>Tells the engine that the console start is ready to take work.</summary>
        void ReportConsoleReady();
        /// <summary>The file that holds the user options (OptionRoot.User) of the named user.</summary>
        string GetUserOptionFilePath(string stUser);
        event EngineStateHandler ConsoleReady;
    }

    public interface IEngine8 : IEngine7
    {
        ITemporaryFileService TemporaryFileService { get; }
    }

    public interface IEngine9 : IEngine8
    {
        void Initialize(List<ICommandLineSwitchDescription> switches, List<ICommandLineOptionDescription> options, object reserved);
        ICommandLineManager CommandLineManager { get; }
    }

    public interface IEngine10 : IEngine9
    {
        /// <summary>Protects the options from being written by this session (after a package changed them).</summary>
        void EnterOptionProtectionMode();
    }
}
