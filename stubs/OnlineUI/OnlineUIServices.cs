// Part of the stand-in for the platform: the online user interface services (system instance of
// IOnlineUIServices). It keeps the preselected online states (nested Begin/End pairs) and the
// permission to change the project while logged in; it has no dialog to choose a state. An application
// logged in through it (Login) shows online in the frame's editors of its objects: those open then and
// those opened until its logout; an editor opened while a state is preselected shows that state.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.OnlineUI
{
    [TypeGuid("{6F0C3E52-2B8E-4C55-9C1D-7A3E0B9D4F21}")]
    [SystemInterface("PELTELOR.ElreVia.OnlineUI.IOnlineUIServices")]
    public class OnlineUIServices : IOnlineUIServices5
    {
        private readonly Stack<OnlineState> _preselected = new Stack<OnlineState>();
        private int _nAllowOnlineModification;

        /// <summary>The state that editors opened now show: the innermost preselected one, else offline.</summary>
        public OnlineState PreselectedOnlineState
        {
            get { return _preselected.Count > 0 ? _preselected.Peek() : default(OnlineState); }
        }

        public bool OnlineModificationAllowed
        {
            get { return _nAllowOnlineModification > 0; }
        }

        /// <summary>Without a dialog the choice is the preselected state.</summary>
        public bool SelectOnlineState(int nProjectHandle, Guid objectGuid, out OnlineState onlineState)
        {
            onlineState = PreselectedOnlineState;
            return true;
        }

        public void BeginPreselectOnlineState(OnlineState onlineState)
        {
            WatchFrame();
            _preselected.Push(onlineState);
        }

        public void EndPreselectOnlineState()
        {
            if (_preselected.Count == 0)
                throw new InvalidOperationException("EndPreselectOnlineState without BeginPreselectOnlineState.");
            _preselected.Pop();
        }

        private AfterLoginEventHandler _afterLogin;
        private AfterLogoutEventHandler _afterLogout;
        private bool _bListening;

        /// <summary>Passes on the online manager's login of an application.</summary>
        public event AfterLoginEventHandler AfterLogin
        {
            add { Listen(); _afterLogin += value; }
            remove { _afterLogin -= value; }
        }

        /// <summary>Passes on the online manager's logout of an application.</summary>
        public event AfterLogoutEventHandler AfterLogout
        {
            add { Listen(); _afterLogout += value; }
            remove { _afterLogout -= value; }
        }

        private void Listen()
        {
            if (_bListening || Core.SystemInstances.OnlineMgr == null)
                return;
            _bListening = true;
            Core.SystemInstances.OnlineMgr.AfterApplicationLogin += (sender, e) =>
            {
                if (_afterLogin != null)
                    _afterLogin(this, new OnlineUIServicesEventArgs(e.GuidObject));
            };
            Core.SystemInstances.OnlineMgr.AfterApplicationLogout += (sender, e) =>
            {
                if (_loggedIn.Remove(e.GuidObject))
                    SetEditorsOnline(e.GuidObject, false);
                if (_afterLogout != null)
                    _afterLogout(this, new OnlineUIServicesEventArgs(e.GuidObject));
            };
        }

        /// <summary>The stand-in's user interface keeps no state of its own for logged-in applications: the
        /// online manager's login is all there is; an application that is not logged in is an error.</summary>
        public void Login(Guid applicationGuid)
        {
            Core.Online.IOnlineApplication application = Core.SystemInstances.OnlineMgr.GetApplication(applicationGuid);
            if (application == null || !application.IsLoggedIn)
                throw new InvalidOperationException("The application is not logged in.");
            Listen();
            WatchFrame();
            _loggedIn.Add(applicationGuid);
            SetEditorsOnline(applicationGuid, true);
        }

        /// <summary>The applications logged in through Login and not logged out since.</summary>
        private readonly HashSet<Guid> _loggedIn = new HashSet<Guid>();

        private IFrame _frame;

        /// <summary>Follows the editors that the engine's frame opens.</summary>
        private void WatchFrame()
        {
            IFrame frame = Core.SystemInstances.Engine == null ? null : Core.SystemInstances.Engine.Frame;
            if (frame == null || frame == _frame)
                return;
            if (_frame != null)
                _frame.ViewOpened -= OnViewOpened;
            _frame = frame;
            _frame.ViewOpened += OnViewOpened;
        }

        private void OnViewOpened(object sender, ViewEventArgs e)
        {
            IEditorView view = e.View as IEditorView;
            if (!(view is IHasOnlineMode))
                return;
            if (_preselected.Count > 0)
                ((IHasOnlineMode)view).OnlineState = PreselectedOnlineState;
            else
                foreach (Guid applicationGuid in _loggedIn)
                    SetOnline(view, applicationGuid, true);
        }

        /// <summary>Switches the frame's open editors of the application's objects online or back offline.</summary>
        private void SetEditorsOnline(Guid applicationGuid, bool bOnline)
        {
            IFrame frame = Core.SystemInstances.Engine == null ? null : Core.SystemInstances.Engine.Frame;
            if (frame == null)
                return;
            foreach (IEditorView view in frame.GetEditorViews().Where(v => v is IHasOnlineMode && !v.Control.IsDisposed))
                SetOnline(view, applicationGuid, bOnline);
        }

        /// <summary>An editor of a program or global variable list of the application shows its instance
        /// (device-prefixed application name and its own), of a program's action the program's with the action's name,
        /// any other of its POUs and types the application (its
        /// device-prefixed name, as the breakpoint manager names a halt without an instance), any other object none.</summary>
        private static void SetOnline(IEditorView view, Guid applicationGuid, bool bOnline)
        {
            IObjectManager objectMgr = Core.SystemInstances.ObjectMgr;
            int nHandle = view.ProjectHandle;
            if (!objectMgr.ExistsObject(nHandle, view.ObjectGuid))
                return;
            Guid parent = view.ObjectGuid;
            while (parent != Guid.Empty && parent != applicationGuid)
                parent = objectMgr.GetMetaObjectStub(nHandle, parent).ParentObjectGuid;
            if (parent == Guid.Empty)
                return;
            OnlineState state = default(OnlineState);
            if (bOnline)
            {
                state.OnlineApplication = applicationGuid;
                IPreCompileContext context;
                ISignature signature = Core.SystemInstances.LanguageModelMgr.FindSignature(view.ObjectGuid, out context);
                if (signature != null)
                    state.InstancePath = OnlineCommands.MultipleDownloadCommand.DevicePrefixedName(nHandle, objectMgr.GetMetaObjectStub(nHandle, applicationGuid));
                if (signature != null && (signature.POUType == Operator.PROGRAM || signature.POUType == Operator.VAR_GLOBAL))
                    state.InstancePath += "." + signature.Name;
                ISignature program = signature != null && signature.POUType == Operator.ACTION ? context.GetSignature(signature.ParentObjectGuid) : null;
                if (program != null && program.POUType == Operator.PROGRAM)
                    state.InstancePath += "." + program.Name + "." + signature.OrgName;
            }
            ((IHasOnlineMode)view).OnlineState = state;
        }

        public void BeginAllowOnlineModification()
        {
            _nAllowOnlineModification++;
        }

        public void EndAllowOnlineModification()
        {
            if (_nAllowOnlineModification == 0)
                throw new InvalidOperationException("EndAllowOnlineModification without BeginAllowOnlineModification.");
            _nAllowOnlineModification--;
        }
    }
}
