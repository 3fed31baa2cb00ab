/*
 * Tracks whether the application behind a device context is logged in and raises AfterLogin or
 * AfterLogout only when that state actually changes. The constructor subscribes to the global
 * online manager's events and takes the current login state as its starting point. Logins are
 * found by comparing the LoggedIn bit of a cached operating state with the application's current
 * one. Logouts come from three paths: application logout, device logout and operating-state
 * changes. Dispose unsubscribes from these events and then signals a final logout.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    // AppStateWatcher -------------------------------------------------------
    internal class AppStateWatcher : IDisposable
    {
        // AppStateEventHandler ----------------------------------------------
        /// <summary>
        /// Represents a method that will handle AppState events.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">A set of event-handler parameters.</param>
        public delegate void AppStateEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Asked for the application Guid on every check, so the watched application is looked up
        /// afresh each time.
        /// </summary>
        private ISMDeviceContext m_smc;
        private bool m_bLoggedIn;
        private IOnlineManager5 m_onlineManager;
        /// <summary>
        /// Last operating state seen by CheckOperatingState; only its LoggedIn bit is compared
        /// against the application's current state.
        /// </summary>
        private OperatingState m_operatingState;

        public event AppStateEventHandler AfterLogin;
        public event AppStateEventHandler AfterLogout;

        public AppStateWatcher(ISMDeviceContext smc)
        {
            Debug.Assert(smc != null);
            m_smc = smc;
            m_onlineManager = (IOnlineManager5)SystemInstances.OnlineMgr;
            m_operatingState = OperatingState.NotLogin;

            m_onlineManager.AfterApplicationLogin += OnAfterApplicationLogin;
            m_onlineManager.BeforeApplicationLogout += OnBeforeApplicationLogout;
            m_onlineManager.OperatingStateChanged += OnOperatingStateChanged;
            m_onlineManager.AfterDeviceLogout += OnAfterDeviceLogout;
            m_bLoggedIn = IsAppLoggedIn();                                         // Logged in state could have been set before the watcher was created
        }

        public void Dispose()
        {
            m_onlineManager.AfterApplicationLogin -= OnAfterApplicationLogin;
            m_onlineManager.BeforeApplicationLogout -= OnBeforeApplicationLogout;
            m_onlineManager.OperatingStateChanged -= OnOperatingStateChanged;
            m_onlineManager.AfterDeviceLogout -= OnAfterDeviceLogout;
            // Runs after unsubscribing, so subscribers still get AfterLogout if the watcher is
            // disposed while logged in; it does nothing when already logged out.
            RaiseAfterLogout();
        }

        public bool IsLoggedIn()
        {
            return m_bLoggedIn;
        }

        private bool IsAppLoggedIn()
        {
            Guid appGuid = m_smc.GetAppGuid();
            IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(appGuid);
            if (app != null && app.IsLoggedIn)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// m_bLoggedIn is set before handlers run, so repeated or reentrant login signals never
        /// raise AfterLogin twice in a row.
        /// </summary>
        private void RaiseAfterLogin()
        {
            if (!m_bLoggedIn)
            {
                m_bLoggedIn = true;
                if (AfterLogin != null)
                {
                    AfterLogin(this, EventArgs.Empty);
                }
            }
        }
        private void RaiseAfterLogout()
        {
            if (m_bLoggedIn)
            {
                m_bLoggedIn = false;
                if (AfterLogout != null)
                {
                    AfterLogout(this, EventArgs.Empty);
                }
            }
        }

        private void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
        {
            // Resets the cache so the following check compares the application's state against
            // NotLogin rather than a state cached before this login.
            m_operatingState = OperatingState.NotLogin;
            CheckOperatingState();
        }
        private void OnBeforeApplicationLogout(object sender, OnlineCancelEventArgs e)
        {
            // All logout paths share RaiseAfterLogout, whose flag check keeps AfterLogout from
            // firing twice when several of these events arrive.
            RaiseAfterLogout();
        }
        private void OnAfterDeviceLogout(object sender, OnlineEventArgs e)
        {
            RaiseAfterLogout();
        }
        private void OnOperatingStateChanged(object sender, OnlineEventArgs e)
        {
            CheckOperatingState();
        }

        private void CheckOperatingState()
        {
            Guid appGuid = m_smc.GetAppGuid();
            IOnlineApplication onlineApp = SystemInstances.OnlineMgr.GetApplication(appGuid);
            // An unknown application returns early without updating the cache, so the next check
            // still compares against the older state.
            if (onlineApp == null)
            {
                return;
            }
            // Only the LoggedIn bit decides. If the cache lacks it and the current state has it,
            // AfterLogin is raised; changes to other bits raise nothing but still refresh the
            // cache.
            bool bWasLoggedIn = (m_operatingState & OperatingState.LoggedIn) != 0;
            bool bIsLoggedIn = (onlineApp.OperatingState & OperatingState.LoggedIn) != 0;
            if (!bWasLoggedIn && bIsLoggedIn)
            {
                RaiseAfterLogin();
            }
            else if (bWasLoggedIn && !bIsLoggedIn)
            {
                RaiseAfterLogout();
            }
            // Stored after any event is raised, so the next check compares against this state.
            m_operatingState = onlineApp.OperatingState;
        }
    }
}
