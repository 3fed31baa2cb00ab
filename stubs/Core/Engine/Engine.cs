// Part of the stand-in for the platform: the engine, the system instance behind SystemInstances.Engine.
// It holds the frame, the message service (message boxes, until the start sets another), the
// resource manager and the command-line manager, and raises the ready and exit events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Engine
{
    [SystemInterface("PELTELOR.ElreVia.Core.IEngine")]
    [TypeGuid("{6A1E2B3C-0D4F-4E5A-9B6C-7D8E9F0A1B2C}")]
    public class Engine : IEngine9
    {
        private IFrame _frame;
        private IMessageService _messageService;
        private readonly ResourceManager _resourceManager = new ResourceManager();
        private readonly OEMCustomization _oemCustomization = new OEMCustomization();
        private CommandLineManager _commandLineManager;
        private bool _bShutDown;

        public event EngineStateHandler UIReady;
        public event EngineStateHandler Initialized;
        public event EngineStateHandler ConsoleReady;
        public event EngineStateHandler Exiting;

        public void Initialize()
        {
            Initialize(null, null, null);
        }

        /// <summary>The stand-in's folders are named by the OEM customization's product (see
        /// SettingsFolder), whatever the program's product path component.</summary>
        public void Initialize(string stProductPathComponent)
        {
            Initialize(null, null, null);
        }

        public void Initialize(List<ICommandLineSwitchDescription> switches, List<ICommandLineOptionDescription> options, object reserved)
        {
            IEnumerable<ICommandLineDescription> descriptions = (switches ?? new List<ICommandLineSwitchDescription>()).Cast<ICommandLineDescription>()
                .Concat((options ?? new List<ICommandLineOptionDescription>()).Cast<ICommandLineDescription>());
            _commandLineManager = new CommandLineManager(new CommandLine(), descriptions);
            if (_messageService == null)
                _messageService = new WindowMessageService();
            OptionFiles.Load(SettingsFolder);
            Initialized?.Invoke();
        }

        /// <summary>Under the user's application data, named for the product (see OptionFiles).</summary>
        public string SettingsFolder
        {
            get { return OptionFiles.GetSettingsFolder(_oemCustomization); }
        }

        public string GetUserOptionFilePath(string stUser)
        {
            return OptionFiles.GetUserOptionFilePath(SettingsFolder, stUser);
        }

        public ICommandLineManager CommandLineManager
        {
            get { return _commandLineManager ?? (_commandLineManager = new CommandLineManager(new CommandLine(), null)); }
        }

        /// <summary>Setting the frame raises UIReady once its window has been shown.</summary>
        public IFrame Frame
        {
            get { return _frame; }
            set
            {
                _frame = value;
                if (_frame != null)
                    _frame.Form.Shown += (s, e) => UIReady?.Invoke();
            }
        }

        public IMessageService MessageService
        {
            get { return _messageService ?? (_messageService = new WindowMessageService()); }
        }

        public void SetMessageService(IMessageService messageService)
        {
            _messageService = messageService;
        }

        /// <summary>The cleans of all applications that have begun and not ended; the stand-in's language
        /// model manager keeps nothing that waits for their end.</summary>
        private int _nCleanAll;

        public void BeginCleanAll()
        {
            _nCleanAll++;
        }

        public void EndCleanAll()
        {
            _nCleanAll--;
        }

        public void UpdateLanguageModel(int nProjectHandle)
        {
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            for (int i = 0; i < objectGuids.Length; i++)
                PutLanguageModel(nProjectHandle, objectGuids[i], i == objectGuids.Length - 1);
        }

        public void UpdateLanguageModel(int nProjectHandle, Guid objectGuid)
        {
            PutLanguageModel(nProjectHandle, objectGuid, true);
        }

        /// <summary>Puts the language model of the object, where it gives one, into the language model manager.</summary>
        private static void PutLanguageModel(int nProjectHandle, Guid objectGuid, bool bLast)
        {
            Objects.IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            if (SystemInstances.LanguageModelMgr == null || !typeof(LanguageModel.ILanguageModelProvider).IsAssignableFrom(mos.ObjectType))
                return;
            LanguageModel.ILanguageModelProvider provider = (LanguageModel.ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object;
            SystemInstances.LanguageModelMgr.PutLanguageModel(provider, bLast);
        }

        /// <summary>The user management's denial of the access, null where it grants it.</summary>
        public Exception CheckObjectAccess(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind)
        {
            UserManagement.UserManagement userMgmt = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(UserManagement.IUserManagement).FullName) as UserManagement.UserManagement;
            return userMgmt != null ? userMgmt.CheckObjectAccess(nProjectHandle, objectGuid, kind) : null;
        }

        public IProjectManager Projects { get; } = new ProjectManager();

        private int _nSuppressUpdateLanguageModel;

        public void BeginSuppressUpdateLanguageModel()
        {
            _nSuppressUpdateLanguageModel++;
        }

        public void EndSuppressUpdateLanguageModel()
        {
            if (_nSuppressUpdateLanguageModel > 0)
                _nSuppressUpdateLanguageModel--;
        }

        public IEditorManager EditorManager { get; } = new EditorManager();

        public ICommandManager CommandManager { get; } = new CommandManager();

        public External.IFileReferenceManager FileReferenceManager
        {
            get { return External.FileReferenceManager.Singleton; }
        }

        public PELTELOR.ElreVia.Core.Components.ComponentManager ComponentManager
        {
            get { return PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton; }
        }

        public IResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }
        public IOEMCustomization OEMCustomization
        {
            get { return _oemCustomization; }
        }

        public void ReportConsoleReady()
        {
            ConsoleReady?.Invoke();
        }

        /// <summary>
        /// Runs the delegate on the frame's thread. Asynchronous calls are posted to the frame's
        /// message loop (or run when the frame first shows); without a frame the delegate runs here.
        /// </summary>
        public object InvokeInPrimaryThread(Delegate method, object[] args, bool bAsynchronous)
        {
            Form form = _frame == null ? null : _frame.Form;
            if (form != null && !form.IsDisposed)
            {
                if (form.IsHandleCreated)
                {
                    if (bAsynchronous)
                    {
                        form.BeginInvoke(method, args);
                        return null;
                    }
                    return form.InvokeRequired ? form.Invoke(method, args) : method.DynamicInvoke(args);
                }
                if (bAsynchronous)
                {
                    EventHandler shown = null;
                    shown = (s, e) => { form.Shown -= shown; method.DynamicInvoke(args); };
                    form.Shown += shown;
                    return null;
                }
            }
            return method.DynamicInvoke(args);
        }

        public IProgressCallback StartLengthyOperation()
        {
            return new ProgressCallback();
        }

        public ITemporaryFileService TemporaryFileService
        {
            get { return _temporaryFileService; }
        }

        private readonly ITemporaryFileService _temporaryFileService = new TemporaryFileService();

        /// <summary>Raises Exiting once, then saves the options; later calls do nothing.</summary>
        public void Shutdown()
        {
            if (_bShutDown)
                return;
            _bShutDown = true;
            Exiting?.Invoke();
            OptionFiles.Save(SettingsFolder);
        }
    }
}
