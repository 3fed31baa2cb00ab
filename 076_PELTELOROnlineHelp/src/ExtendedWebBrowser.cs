using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Windows.Forms;

namespace PELTELOR.OnlineHelp
{
    /// <summary>
    /// WebBrowser mit erweiterungen
    /// </summary>
    internal class ExtendedWebBrowser : WebBrowser
    {
        private WebBrowserExtendedEvents _events;
        private AxHost.ConnectionPointCookie _cookie;

        #region WebBrowser überschreibt

        /// <summary>
        /// Verbindung des Ereignishandler herstellen
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Unrestricted = true)]
        protected override void CreateSink()
        {
            base.CreateSink();
            _events = new WebBrowserExtendedEvents(this);
            // Registers a second sink for DWebBrowserEvents2 on the ActiveX instance so NewWindow3
            // and NavigateError reach this control; the cookie is kept so DetachSink can
            // disconnect it.
            _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, _events, typeof(DWebBrowserEvents2));
        }
        [PermissionSet(SecurityAction.LinkDemand, Unrestricted = true)]
        protected override void DetachSink()
        {
            if (_cookie != null)
            {
                // The extra connection is dropped before the base sink is detached, and clearing
                // the cookie makes a repeated DetachSink call skip the disconnect.
                _cookie.Disconnect();
                _cookie = null;
            }
            base.DetachSink();
        }

        #endregion

        #region interne Methoden

        /// <summary>
        /// neues Fenster wird eröffnet
        /// </summary>
        /// <param name="cancel">true: Fenster-Eröffnung beenden</param>
        /// <param name="contextUrl">Fenster-Kontext</param>
        /// <param name="url">Url des neuen Fensters</param>
        internal void OnNewWindow3(ref bool cancel, ref string contextUrl, ref string url)
        {
            if (NewWindow3 != null)
            {
                // The event args copy both URLs and expose them read-only, so contextUrl and url
                // are never changed here.
                WebBrowserNewWindowEventArgs e = new WebBrowserNewWindowEventArgs(contextUrl, url);
                NewWindow3(this, e);
                // Cancel is only written back when a handler is attached; otherwise the value
                // passed in by the browser is left unchanged.
                cancel = e.Cancel;
            }
        }
        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// Fehler beim Navigieren
        /// </summary>
        /// <param name="URL">Url, die den Fehler ausgelöst hat</param>
        /// <param name="frame">Frame, dessen URL denn den Fehler ausgelöst hat</param>
        /// <param name="statusCode">IHTMLWindow2.event.returnValue-Vorschlag nach Fehler</param>
        /// <param name="cancel">true, wenn Fehlerbestätigung nicht angezeigt werden soll</param>
        internal void OnNavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel)
        {
            if (NavigateError != null)
            {
                // URL and frame must hold strings or null, and statusCode a boxed int, or these
                // casts throw.
                WebBrowserNavigateErrorEventArgs e = new WebBrowserNavigateErrorEventArgs((string)URL, (string)frame, (int)statusCode, cancel);
                NavigateError(this, e);
                // Only Url and Cancel go back to the browser; changes a handler makes to Frame or
                // StatusCode are not returned.
                URL = e.Url;
                cancel = e.Cancel;
            }
        }

        #endregion

        #region interne Ereignisse

        /// <summary>
        /// neues Fenster wird eröffnet
        /// </summary>
        internal event EventHandler<WebBrowserNewWindowEventArgs> NewWindow3;
        /// <summary>
        /// Fehler beim Navigieren
        /// </summary>
        internal event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;

        #endregion
    }

    /// <summary>
    /// Daten des Ereignisses NewWindow3
    /// </summary>
    internal class WebBrowserNewWindowEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Cancel, inherited from CancelEventArgs, starts false, so the new window is only blocked
        /// when a handler sets it.
        /// </summary>
        private string _stContextUrl;
        private string _stUrl;

        /// <summary>
        /// neuer Fenster wird geöffnet
        /// </summary>
        /// <param name="stContextUrl">context</param>
        /// <param name="stUrl">Url</param>
        internal WebBrowserNewWindowEventArgs(string stContextUrl, string stUrl)
        {
            _stContextUrl = stContextUrl;
            _stUrl = stUrl;
        }

        #region Eigenschaften

        /// <summary>
        /// Eigenschaft: Context-Url des neuen Fensters
        /// </summary>
        internal string ContextUrl
        {
            get { return _stContextUrl; }
        }
        /// <summary>
        /// Eigenschaft: zu öffnende Url
        /// </summary>
        internal string Url
        {
            get { return _stUrl; }
        }

        #endregion
    }
    //=========================================================================================================
    /// <summary>
    /// Daten des Ereignisses NavigateError
    /// </summary>
    internal class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        private string _stUrl;
        private string _stFrame;
        private int _nStatusCode;
        private bool _bCancel;

        /// <summary>
        /// Fehler wird gemeldet
        /// </summary>
        /// <param name="stUrl">Url, die den Fehler ausgelöst hat</param>
        /// <param name="stFrame">Frame, dessen URL denn den Fehler ausgelöst hat</param>
        /// <param name="nStatusCode">IHTMLWindow2.event.returnValue-Vorschlag nach Fehler</param>
        /// <param name="bCancel">true, wenn Fehlerbestätigung nicht angezeigt werden soll</param>
        internal WebBrowserNavigateErrorEventArgs(string stUrl, string stFrame, int nStatusCode, bool bCancel)
        {
            _stUrl = stUrl;
            _stFrame = stFrame;
            _nStatusCode = nStatusCode;
            _bCancel = bCancel;
        }

        #region Eigenschaften

        /// <summary>
        /// Eigenschaft: Url, die den Fehler ausgelöst hat
        /// </summary>
        internal string Url
        {
            get { return _stUrl; }
            set { _stUrl = value; }
        }
        /// <summary>
        /// Eigenschaft: Url des Frames, der den Fehler ausgelöst hat
        /// </summary>
        internal string Frame
        {
            get { return _stFrame; }
            set { _stFrame = value; }
        }
        /// <summary>
        /// Eigenschaft: StatusCode-ation
        /// </summary>
        internal int StatusCode
        {
            get { return _nStatusCode; }
            set { _nStatusCode = value; }
        }
        /// <summary>
        /// Eigenschaft: Cancel-Flag-Zustand
        /// </summary>
        internal bool Cancel
        {
            get { return _bCancel; }
            set { _bCancel = value; }
        }

        #endregion
    }
    //=========================================================================================================
    /// <summary>
    /// WebBrowserExtendedEvents: Interface DWebBrowserEvents2 wird überschrieben
    /// </summary>
    /// <remarks>Grundlage: http://support.microsoft.com</remarks>
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "internal type")]
    internal class WebBrowserExtendedEvents : System.Runtime.InteropServices.StandardOleMarshalObject, DWebBrowserEvents2
    {
        /// <summary>
        /// Calls from COM reach this sink through standard OLE marshaling from the base class
        /// rather than the free-threaded marshaler.
        /// </summary>
        private ExtendedWebBrowser _browser;

        /// <summary>
        /// Konstruktor
        /// </summary>
        internal WebBrowserExtendedEvents(ExtendedWebBrowser browser)
        {
            _browser = browser;
        }

        #region DWebBrowserEvents2 - Mitglieder

        /// <summary>
        /// pDisp and flags are not passed on; only the cancel flag and the two URLs reach the
        /// browser's event.
        /// </summary>
        public void NewWindow3(ref object pDisp, ref bool cancel, ref object flags, ref string urlContext, ref string url)
        {
            _browser.OnNewWindow3(ref cancel, ref urlContext, ref url);
        }
        public void NavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel)
        {
            // All arguments go on by reference so a handler's changes to URL and cancel reach the
            // COM caller.
            _browser.OnNavigateError(pDisp, ref URL, ref frame, ref statusCode, ref cancel);
        }

        #endregion
    }
}
