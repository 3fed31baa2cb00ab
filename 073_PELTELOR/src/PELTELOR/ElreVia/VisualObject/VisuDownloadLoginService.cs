/*
 * Follows whether a compound login is in progress by subscribing to the login service's start and
 * finish events and exposing the result as DuringLogin.
 */
using System;
using PELTELOR.ElreVia.OnlineCommands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
    class VisuDownloadLoginService
    {
        internal static ILoginService _svc = null;

        bool _bDuringLogin;

        public VisuDownloadLoginService()
        {
        }

        private void CompoundAfterLoginFinished(object sender, LoginServiceEventArgs e)
        {
            _bDuringLogin = false;
        }

        private void CompoundLoginStarted(object sender, LoginServiceEventArgs e)
        {
            _bDuringLogin = true;
        }

        public bool DuringLogin
        {
            get { return _bDuringLogin; }
        }

        internal void InitializeLoginService()
        {
            try
            {
                // The service is kept in a static field shared by all instances; if creation or
                // subscribing fails, the error is swallowed and DuringLogin stays false.
                _svc = ComponentManager.Singleton.CreateInstance(new Guid("560CFF22-3AAB-4707-853D-91B6D702C666")) as ILoginService;
                _svc.CompoundLoginStarted += new CompoundLoginStartedHandler(CompoundLoginStarted);
                _svc.CompoundAfterLoginFinished += new CompoundAfterLoginFinishedHandler(CompoundAfterLoginFinished);
            }
            catch { }
        }

    }
}
