// Part of the stand-in for the platform: the online user interface services (system instance of
// IOnlineUIServices). It keeps the preselected online states (nested Begin/End pairs) and the
// permission to change the project while logged in; it has no dialog to choose a state.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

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
