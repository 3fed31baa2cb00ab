/*
 * Hosts an embedded web browser for the online store as a dockable view. The constructor sets the
 * session user agent, adding the OEM identifier when one is configured. OnLoad registers the view
 * as the browser's OLE client site, so the browser can query it for IAuthenticate and get proxy
 * credentials through Authentication. Then it posts the login form with the saved account, or
 * shows a local HTML page when the store host does not answer a ping or the browser engine is too
 * old. Navigation handlers turn package links into downloads and offer to save typed login data.
 * After an order-success page, they scrape purchased products into an install dialog. The
 * temporary HTML files are deleted when the handle is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TD.SandBar;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.PackageManagementUI;
using System.Reflection;
using System.ComponentModel;
using System.Text;

namespace PELTELOR.ElreVia.Store
{
    /// <summary>
    /// Component for ElreVia Online Store.
    /// </summary>
    [TypeGuid("{8E7E3879-694E-41B8-8B97-42A7FE87134B}")]
    public partial class StoreView : UserControl, IView, IOleClientSite, IServiceProvider, IAuthenticate, IDocHostUIHandler
    {
        #region Constants
        // Store
        public const string STORE_HOME_URL = "https://store.example";

        /// <summary>
        /// Login appends a ?___store= query to this address, so it must not carry a query string of
        /// its own.
        /// </summary>
        public const string STORE_LOGIN_URL = "https://store.example/apps/customer_account/loginPost/";
        /// <summary>
        /// Matched as a suffix of the last URL segment in BrowserNavigating, and of each link in
        /// GetProducts.
        /// </summary>
        public const string PACKAGE_EXTENSION = ".package";

        // Cart
        // after successful order
        public const string ORDER_SUCCESS_URL = "/checkout/onepage/success/";

        // Login
        public const string LOGIN_URL = "/customer/account/loginPost/";

        // FAQ
        public const string FAQ_URL = "https://store.example/faqs";

        /// <summary>
        /// Opened by the info button, which OnLoad shows only when administrator rights are needed
        /// and missing.
        /// </summary>
        public const string FAQ_ADMINRIGHT_URL = "https://store.example/faqs#adminright";

        /// <summary>
        /// Section and key looked up in the engine's OEM customization by the constructor; when
        /// present, the value becomes part of the user agent.
        /// </summary>
        public const string OEM_STORE_SECTION = "StoreView";
		public const string OEM_STORE_ID = "OEMIdentifier";
		#endregion

		#region ProgectdefinedConstants
		/// <summary>
		/// Temp-file paths, created on first use by the Show…Site methods, reused afterwards and
		/// deleted in OnHandleDestroyed.
		/// </summary>
		private string _stNoConnectionHtm = null;
		private string _wrongIEVersion = null;
		/// <summary>
		/// Ping.Send is synchronous and Login runs from OnLoad, so a host that does not answer can
		/// hold loading for up to 10000 ms, which is ten seconds.
		/// </summary>
		private const Int32 PING_TIMEOUT = 10000; // ping tiemout in ms

        private static readonly Version MIN_IE_VERSION = new Version(8, 0, 0, 0);
		#endregion

		#region URLMON constants
		/// <summary>
		/// Option id given to UrlMkSetSessionOption to replace the user agent for the process's URL
		/// session.
		/// </summary>
		private const Int32 URLMON_OPTION_USERAGENT = 0x10000001;
		#endregion

		#region Return values
        /// <summary>
        /// Return codes for the COM interfaces below: S_OK means handled, E_NOTIMPL lets the
        /// browser use its own behaviour, and INET_E_DEFAULT_ACTION tells QueryService callers to
        /// fall back to their default.
        /// </summary>
        private const Int32 S_OK = 0x0000000;

		private const UInt32 E_NOTIMPL = 0x80004001;

		private const Int32 E_FAIL = -2147467259;

        private const Int32 INET_E_DEFAULT_ACTION = -2146697199;

		#endregion

		/// <summary>
		/// The view is its own control, so the host docks this UserControl directly.
		/// </summary>
		public System.Windows.Forms.Control Control { get { return this; } }

        public System.Windows.Forms.Control[] Panes { get { return null; } }

        public string Caption { get { return Strings.Store; } }

        public string Description { get { return Strings.ElreViaOnlineStore; } }

        public System.Drawing.Icon SmallIcon { get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Store.Resources.StoreSmall.ico"); } }

        public System.Drawing.Icon LargeIcon { get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Store.Resources.StoreLarge.ico"); } }

        /// <summary>
        /// No standard commands are supported, so the host is never expected to call
        /// ExecuteStandardCommand with effect.
        /// </summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            // nothing
        }

        public DockingPosition DefaultDockingPosition { get { return DockingPosition.Documents; } }

        public DockingPosition PossibleDockingPositions { get { return DockingPosition.Left | DockingPosition.Right | DockingPosition.Top | DockingPosition.Bottom | DockingPosition.Float | DockingPosition.Documents; } }

        #region Events

        /// <summary>
        /// Sets the option for the whole process session, so every browser in the process sends the
        /// changed user agent.
        /// </summary>
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

        public StoreView()
        {
            // basics
            InitializeComponent();
            // The buttons stay disabled until the browser raises CanGoBackChanged or
            // CanGoForwardChanged.
            _backButton.Enabled = false;
            _forwardButton.Enabled = false;

            InitializeBrowserEvents();
            IEngine3 engine = SystemInstances.Engine as IEngine3;
            IOEMCustomization oemCustomization = engine != null ? engine.OEMCustomization : null;
            bool chService = oemCustomization != null && oemCustomization.HasValue(OEM_STORE_SECTION, OEM_STORE_ID);
            if (chService)
            {
                // The cast throws when the stored value is not a string; the exception is
                // swallowed and no user agent is set in that case.
                try { SetOEMIdentifier((string)oemCustomization.GetValue(OEM_STORE_SECTION, OEM_STORE_ID)); }
                catch { }
            }
            else
            {
                try
                {
                    string stNewAgent = string.Format("Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; ELREVIA V{0})", Assembly.GetExecutingAssembly().GetName().Version);
                    ChangeUserAgent(stNewAgent);
                }
                catch (Exception ex)
                {
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // create a browser
            _webBrowser.Navigate("about:blank");
            // The client site must be set before TryLogin, so that proxy authentication during the
            // login post already reaches QueryService and Authenticate.
            Object obj = null;
            // Mono's browser has no ActiveX instance (NotSupportedException): it goes without this client site.
            try { obj = _webBrowser.ActiveXInstance; } catch (NotSupportedException) { }
            // Registering this object as client site is what lets the browser find
            // IServiceProvider, and through it IAuthenticate.
            IOleObject oleObj = obj as IOleObject;
            if (oleObj != null)
                oleObj.SetClientSite(this);
            
            //login
            TryLogin();

            // The info button links to the administrator-rights FAQ and is shown only when rights
            // are needed up front and the process lacks them.
            if (Common.NeedsToBeAdministratorAPriori() && !Common.IsAdministrator())
            {
                _infoButton.Visible = true;
            }
            else
            {
                _infoButton.Visible = false;
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // Handlers are detached before the temp files are removed; the fields are reset to
            // null so a later Show…Site call would write a fresh file.
            RemoveBrowserEvents();
            try
            {
                if (_stNoConnectionHtm != null)
                    File.Delete(_stNoConnectionHtm);
                _stNoConnectionHtm = null;
                if (_wrongIEVersion != null)
                    File.Delete(_wrongIEVersion);
                _wrongIEVersion = null;
            }
            catch { }
        }

        /// <summary>
        /// One handler serves both events and reads both flags each time, so the two buttons always
        /// match the browser history.
        /// </summary>
        public void CanGoForwardOrBackChanged(object sender, EventArgs e)
        {
            _forwardButton.Enabled = _webBrowser.CanGoForward;
            _backButton.Enabled = _webBrowser.CanGoBack;
        }


        public void BrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Uri.Segments leaves out the query. For ".../files/tool.package?x=1" the last segment
            // is "tool.package", so the link is still caught.
            if (e.Url.Segments.Length > 0 && e.Url.Segments[e.Url.Segments.Length - 1].EndsWith(PACKAGE_EXTENSION))
            {
                // The browser's own navigation is cancelled for every package link. The download
                // starts only while the current page is on the store host, and the package manager
                // opens only when Download returns non-null.
                e.Cancel = true;
                // download package and install/update it
                if (IsStoreUrl(_webBrowser.Url) && DownloadManager.Instance().Download(e.Url, Control, false) != null)
                {
                    DownloadManager.Instance().ShowPackageManager();
                }
            }
            else if (e.Url.AbsolutePath.Contains(LOGIN_URL))
            {
                // logging in
                HtmlDocument doc = _webBrowser.Document;
                // Navigating fires before the login post replaces the page, so the form fields
                // with ids email and pass still hold what the user typed.
                HtmlElement email = doc.GetElementById("email");
                HtmlElement pass = doc.GetElementById("pass");
                if (email != null && pass != null)
                {
                    
                    String m = email.GetAttribute("value");
                    String p = pass.GetAttribute("value");
                    // Both values must be non-empty, and the prompt appears only when they differ
                    // from the saved pair; the default answer is Yes.
                    if (!String.IsNullOrEmpty(m) && !String.IsNullOrEmpty(p))
                    {
                        if (OptionHelper.StoreLoginname != m || OptionHelper.StorePassword != p)
                        {
                            // Store loginname and password?
                            PromptResult result = SystemInstances.Engine.MessageService.Prompt(Strings.SaveLoginQuestion, PromptChoice.YesNo, PromptResult.Yes);
                            if (result == PromptResult.Yes)
                            {
                                OptionHelper.StoreLoginname = m;
                                OptionHelper.StorePassword = p;
                            }
                        }
                    }
                }
            }
        }

        public void BrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // AbsoluteUri includes any query, so a success page reached as ".../success/?id=1"
            // does not match and shows no dialog.
            if (IsStoreUrl(e.Url) && e.Url.AbsoluteUri.EndsWith(ORDER_SUCCESS_URL))
            {
                try {
                    // A table shaped differently from what GetProducts expects throws inside it,
                    // and the exception message is shown as an error instead of crashing the view.
                    IList<Product> products = GetProducts(_webBrowser.Document);
                    if (products.Count > 0)
                    {
                        InstallAndLicenseDialog dlg = new InstallAndLicenseDialog(products);
                        dlg.ShowDialog(Control);
                    }
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
        }

        public void BrowserFileDownload(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any exception from the browser during history navigation is ignored, leaving the page
        /// unchanged.
        /// </summary>
        private void BackButtonClicked(object sender, EventArgs e)
        {
            try
            {
                _webBrowser.GoBack();
            }
            catch { }
        }

        private void InfoButtonClicked(object sender, EventArgs e)
        {
            Navigate(StoreView.FAQ_ADMINRIGHT_URL);
        }

        private void HomeButtonClicked(object sender, EventArgs e)
        {
            Navigate(STORE_HOME_URL);
        }

        private void ForwardButtonClicked(object sender, EventArgs e)
        {
            try
            {
                _webBrowser.GoForward();
            }
            catch { }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Without saved account options, the post is still sent, with empty fields, so the login
        /// page is loaded either way.
        /// </summary>
        public void TryLogin()
        {
            if (OptionHelper.HasAccountOptions())
            {
                TryLogin(OptionHelper.StoreLoginname, OptionHelper.StorePassword);
            }
            else
            {
                TryLogin(string.Empty, string.Empty);
            }
        }

        public void TryLogin(String email, String password)
        {
            Login(STORE_LOGIN_URL, email, password);
        }

		public void SetOEMIdentifier(string oemIdentifier)
        {
			try
			{
				string stNewAgent = string.Format("Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; ELREVIA V{0} OEM{1})", Assembly.GetExecutingAssembly().GetName().Version, oemIdentifier);
				ChangeUserAgent(stNewAgent);
			}
			catch (Exception ex)
			{
			}
		}

        /// <summary>
        /// RemoveBrowserEvents must detach exactly the handlers attached here.
        /// </summary>
        private void InitializeBrowserEvents()
		{
			_webBrowser.CanGoForwardChanged += CanGoForwardOrBackChanged;
			_webBrowser.CanGoBackChanged += CanGoForwardOrBackChanged;
			_webBrowser.Navigating += BrowserNavigating;
			_webBrowser.FileDownload += BrowserFileDownload;
			_webBrowser.DocumentCompleted += BrowserDocumentCompleted;
		}

		private void RemoveBrowserEvents()
		{
			_webBrowser.CanGoForwardChanged -= CanGoForwardOrBackChanged;
			_webBrowser.CanGoBackChanged -= CanGoForwardOrBackChanged;
			_webBrowser.Navigating -= BrowserNavigating;
			_webBrowser.FileDownload -= BrowserFileDownload;
			_webBrowser.DocumentCompleted -= BrowserDocumentCompleted;
		}

		/// <summary>
		/// Exceptions from the browser are swallowed, so a bad URL leaves the current page shown.
		/// </summary>
		public void Navigate(string url)
        {
            try
            {
                _webBrowser.Navigate(url);
            }
            catch { }
        }

        // performs login on ElreVia Store
        private void Login(String loginUrl, String name, String password)
        {
            // With an engine that is too old, no post is sent and all navigation buttons are
            // disabled, so the user stays on the explanation page.
            Version ieversion = _webBrowser.Version;
            if (ieversion < MIN_IE_VERSION)
            {
                // Wrong IE version, open an HTML page with explanations
                ShowWrongIEVersionSite();
                _backButton.Enabled = false;
                _forwardButton.Enabled = false;
                _homeButton.Enabled = false;
                return;
            }

            // sends the post request
            UTF8Encoding enc = new UTF8Encoding();
            byte[] postDataBytes = enc.GetBytes("login[username]=" + Uri.EscapeDataString(name ?? string.Empty) + "&login[password]=" + Uri.EscapeDataString(password ?? string.Empty));
            // WebBrowser.Navigate takes extra headers as CRLF-terminated lines.
            String header = "Content-Type: application/x-www-form-urlencoded\r\n";

			var culture = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.EffectiveCulture;
            // Only "de" selects the German store view; every other language gets the English one.
            if (culture.TwoLetterISOLanguageName == "de")
            {
                loginUrl += "?___store=integrated_de";
            }
            else
            {
                loginUrl += "?___store=integrated_en";
            }

            try
            {
                // The store host is pinged first. Only a successful reply sends the login post; a
                // failed ping or any exception here shows the connection error page or nothing at
                // all.
                if (IsAvailable(STORE_HOME_URL))
                {
                    _webBrowser.Navigate(loginUrl, "", postDataBytes, header);
                }
                else
                {
                    ShowConnectionErrorSite();
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the embedded no-connection page for the current culture to a temp file once, then
        /// navigates to that file.
        /// </summary>
        private void ShowConnectionErrorSite()
        {
            var culture = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.EffectiveCulture;
            // The English resource is the default and is replaced only for German.
            Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PELTELOR.ElreVia.Store.Resources.NoConnection_en.htm");
            if (culture.TwoLetterISOLanguageName == "de")
                stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PELTELOR.ElreVia.Store.Resources.NoConnection_de.htm");

            // The file is written only on the first call, so a later culture change still shows
            // the page written first.
            if (_stNoConnectionHtm == null)
            {
                _stNoConnectionHtm = Path.GetTempFileName();
                using (Stream sw = File.Create(_stNoConnectionHtm))
                {
                    // Copies the resource in 1024-byte chunks until Read returns 0; File.Create
                    // overwrites the empty file made by GetTempFileName.
                    Byte[] bytes = new Byte[1024];
                    Int32 bytesStreamed;
                    while ((bytesStreamed = stream.Read(bytes, 0, bytes.Length)) > 0)
                        sw.Write(bytes, 0, bytesStreamed);
                }
            }
            _webBrowser.Navigate(_stNoConnectionHtm);
        }

        /// <summary>
        /// Same steps as ShowConnectionErrorSite, using the wrong-version page and its own temp
        /// file.
        /// </summary>
        private void ShowWrongIEVersionSite()
        {
            var culture = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.EffectiveCulture;
            Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PELTELOR.ElreVia.Store.Resources.WrongIEVersion_en.htm");
            if (culture.TwoLetterISOLanguageName == "de")
                stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PELTELOR.ElreVia.Store.Resources.WrongIEVersion_de.htm");

            if (_wrongIEVersion == null)
            {
                _wrongIEVersion = Path.GetTempFileName();
                using (Stream sw = File.Create(_wrongIEVersion))
                {
                    Byte[] bytes = new Byte[1024];
                    Int32 bytesStreamed;
                    while ((bytesStreamed = stream.Read(bytes, 0, bytes.Length)) > 0)
                        sw.Write(bytes, 0, bytesStreamed);
                }
            }
            _webBrowser.Navigate(_wrongIEVersion);
        }

        private static Boolean IsAvailable(String stIPAddress)
        {
            try
            {
                stIPAddress = new Uri(stIPAddress).DnsSafeHost;
                Ping myPing = new Ping();

                return myPing.Send(stIPAddress, PING_TIMEOUT).Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only scheme and host are compared, case-insensitively; path, port and query are ignored.
        /// An http address on the same host is not a store URL, and null or relative URIs return
        /// false.
        /// </summary>
        private static bool IsStoreUrl(Uri url)
        {
            Uri store = new Uri(STORE_HOME_URL);
            return url != null && url.IsAbsoluteUri
                && string.Equals(url.Scheme, store.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(url.Host, store.Host, StringComparison.OrdinalIgnoreCase);
        }

		private void ChangeUserAgent(String Agent)
		{
			// The DllImport marshals the agent string as ANSI.
			UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, Agent, Agent.Length, 0);
		}

        /// <summary>
        /// Reads the license ticket table of the order-success page. Its second child is used as
        /// the row container, and each row gives the ticket from cell 0, the name from cell 1 and
        /// the link of the first child in cell 2.
        /// </summary>
        private IList<Product> GetProducts(HtmlDocument doc)
        {
            var result = new List<Product>();
            HtmlElement tickets = doc.GetElementById("license-ticket-table");
            // A missing table returns an empty list, which makes the caller skip the dialog; a
            // missing cell or child throws to the caller instead.
            if (tickets == null) return result;
            HtmlElement body = tickets.Children[1];
            if (body == null) return result;
            foreach (HtmlElement row in body.Children)
            {
                String plak = row.Children[0].InnerText;
                String name = row.Children[1].InnerText;

                String url = row.Children[2].Children[0].GetAttribute("HREF");
                bool alreadyIn = false;
                foreach (var product in result)
                {
                    if (product.Name == name)
                    {
                        alreadyIn = true;
                    }
                }
                // Rows repeating a name already collected are dropped, keeping the first, and so
                // are links that do not end with the package extension.
                if (!alreadyIn && url.EndsWith(PACKAGE_EXTENSION))
                {
                    result.Add(new Product(name, plak, url));
                }
            }
            return result;
        }

        #endregion

        #region IOleClientSite

        /// <summary>
        /// These IOleClientSite members do nothing; the interface exists so the browser accepts
        /// this object as client site and can reach QueryService.
        /// </summary>
        public void SaveObject() { return; }

        public void GetMoniker(UInt32 dwAssign, UInt32 dwWhichMoniker, Object ppmk) { }

        public void GetContainer(Object ppContainer) { ppContainer = this; }

        public void ShowObject() { return; }

        public void OnShowWindow(Boolean fShow) { return; }

        public void RequestNewObjectLayout() { return; }

        #endregion

        #region IServiceProvider

        /// <summary>
        /// Answers only when both the service id and the interface id equal IID_IAuthenticate,
        /// handing out a COM pointer to this object as IAuthenticate.
        /// </summary>
        public Int32 QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            Int32 x = guidService.CompareTo(IID_IAuthenticate);
            if (x == 0)
            {
                x = riid.CompareTo(IID_IAuthenticate);
                if (x == 0)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IAuthenticate));
                    return StoreView.S_OK;
                }
            }

            // Any other request gets a zero pointer and INET_E_DEFAULT_ACTION, so the browser uses
            // its own handling.
            ppvObject = new IntPtr();
            return StoreView.INET_E_DEFAULT_ACTION;
        }

        #endregion

        #region IAuthenticate

        private static readonly Guid IID_IAuthenticate = new Guid("79eac9d0-baf9-11ce-8c82-00aa004ba90b");

        /// <summary>
        /// Without a default proxy, or when the dialog is cancelled or fails, E_FAIL is returned.
        /// The proxy URI serves as the credential target, and the dialog shows a save check box
        /// because saveAlways is false.
        /// </summary>
        public Int32 Authenticate(ref IntPtr phwnd, ref IntPtr pszUsername, ref IntPtr pszPassword)
        {
            string proxyServer = ProxyInformation.GetDefaultWebProxy();
            string username;
            string password;
            if (proxyServer != null && Authentication.PromptForPassword(phwnd, proxyServer, string.Format(Strings.ConnectTo, proxyServer), string.Format(Strings.ConnectToProxyServer, proxyServer), false, false, out username, out password))
            {
                // The strings are allocated with CoTaskMemAlloc, and ownership passes to the
                // calling browser, which frees them.
                pszUsername = Marshal.StringToCoTaskMemAuto(username);
                pszPassword = Marshal.StringToCoTaskMemAuto(password);
                return S_OK;
            }
            return E_FAIL;
        }

        #endregion

        #region IDocHostUIHandler

        /// <summary>
        /// Any value other than S_OK lets the browser show its default context menu.
        /// </summary>
        public UInt32 ShowContextMenu(UInt32 dwID, ref tagPOINT ppt, System.Object pcmdtReserved, System.Object pdispReserved)
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// Of these flags, GetHostInfo uses only NO3DBORDER; the rest are unused.
        /// </summary>
        private const UInt32 DOCHOSTUIFLAG_DIALOG = 0x00000001;

        private const UInt32 DOCHOSTUIFLAG_DISABLE_HELP_MENU = 0x00000002;

        private const UInt32 DOCHOSTUIFLAG_NO3DBORDER = 0x00000004;

        private const UInt32 DOCHOSTUIFLAG_SCROLL_NO = 0x00000008;

        private const UInt32 DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE = 0x00000010;

        private const UInt32 DOCHOSTUIFLAG_OPENNEWWIN = 0x00000020;

        private const UInt32 DOCHOSTUIFLAG_DISABLE_OFFSCREEN = 0x00000040;

        private const UInt32 DOCHOSTUIFLAG_FLAT_SCROLLBAR = 0x00000080;

        private const UInt32 DOCHOSTUIFLAG_DIV_BLOCKDEFAULT = 0x00000100;

        private const UInt32 DOCHOSTUIFLAG_ACTIVATE_CLIENTHIT_ONLY = 0x00000200;

        private const UInt32 DOCHOSTUIFLAG_OVERRIDEBEHAVIORFACTORY = 0x00000400;

        private const UInt32 DOCHOSTUIFLAG_CODEPAGELINKEDFONTS = 0x00000800;

        private const UInt32 DOCHOSTUIFLAG_URL_ENCODING_DISABLE_UTF8 = 0x00001000;

        private const UInt32 DOCHOSTUIFLAG_URL_ENCODING_ENABLE_UTF8 = 0x00002000;

        private const UInt32 DOCHOSTUIFLAG_ENABLE_FORMS_AUTOCOMPLETE = 0x00004000;

        private const UInt32 DOCHOSTUIFLAG_ENABLE_INPLACE_NAVIGATION = 0x00010000;

        private const UInt32 DOCHOSTUIFLAG_IME_ENABLE_RECONVERSION = 0x00020000;

        private const UInt32 DOCHOSTUIFLAG_THEME = 0x00040000;

        private const UInt32 DOCHOSTUIFLAG_NOTHEME = 0x00080000;

        private const UInt32 DOCHOSTUIFLAG_NOPICS = 0x00100000;

        private const UInt32 DOCHOSTUIFLAG_NO3DOUTERBORDER = 0x00200000;

        private const UInt32 DOCHOSTUIFLAG_DISABLE_EDIT_NS_FIXUP = 0x00400000;

        private const UInt32 DOCHOSTUIFLAG_LOCAL_MACHINE_ACCESS_CHECK = 0x00800000;

        private const UInt32 DOCHOSTUIFLAG_DISABLE_UNTRUSTEDPROTOCOL = 0x01000000;

        /// <summary>
        /// Tells the browser to draw no 3D border, keep default double-click handling, and use no
        /// host style sheet or namespace.
        /// </summary>
        public void GetHostInfo(ref DOCHOSTUIINFO pInfo)
        {
            pInfo.cbSize = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf(pInfo);
            pInfo.dwFlags = DOCHOSTUIFLAG_NO3DBORDER;
            pInfo.dwDoubleClick = DOCHOSTUIDBLCLK_DEFAULT;
            pInfo.pchHostCss = null;
            pInfo.pchHostNS = null;
        }

        /// <summary>
        /// Only DOCHOSTUIDBLCLK_DEFAULT is used, in GetHostInfo.
        /// </summary>
        private const UInt32 DOCHOSTUIDBLCLK_DEFAULT = 0x00000000;

        private const UInt32 DOCHOSTUIDBLCLK_SHOWPROPERTIES = 0x00000001;

        private const UInt32 DOCHOSTUIDBLCLK_SHOWCODE = 0x00000002;

        public void ShowUI(UInt32 dwID, ref System.Object pActiveObject, ref System.Object pCommandTarget, ref System.Object pFrame, ref System.Object pDoc)
        {
            return;
        }

        public void HideUI() { return; }

        public void UpdateUI() { return; }

        public void EnableModeless(System.Int32 fEnable) { return; }

        public void OnDocWindowActivate(System.Int32 fActivate) { return; }

        public void OnFrameWindowActivate(System.Int32 fActivate) { return; }

        public void ResizeBorder(ref tagRECT prcBorder, System.Int32 pUIWindow, System.Int32 fFrameWindow) { return; }

        /// <summary>
        /// Returning E_NOTIMPL leaves all key handling to the browser.
        /// </summary>
        public UInt32 TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, UInt32 nCmdID)
        {
            return E_NOTIMPL;

        }

        public void GetOptionKeyPath(ref System.String pchKey, System.UInt32 dw) { return; }

        public UInt32 GetDropTarget(System.Int32 pDropTarget, ref System.Int32 ppDropTarget)
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// A null dispatch means pages get no window.external object from this host.
        /// </summary>
        public void GetExternal(out System.Object ppDispatch)
        {
            ppDispatch = null;
        }

        /// <summary>
        /// E_NOTIMPL keeps every URL unchanged.
        /// </summary>
        public UInt32 TranslateUrl(UInt32 dwTranslate, System.String pchURLIn, ref System.String ppchURLOut)
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// Drag-and-drop and clipboard data pass through without changes.
        /// </summary>
        public System.Windows.Forms.IDataObject FilterDataObject(System.Windows.Forms.IDataObject pDO)
        {
            return pDO;
        }
        #endregion
    }

    /// <summary>
    /// Creates a new StoreView on each Create call.
    /// </summary>
    [TypeGuid("{AAECD93A-58FE-42E2-A645-87334610EA34}")]
    public class StoreViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public string Name
        {
            get { return Strings.Store; }
        }

        public string Description
        {
            get { return Strings.ElreViaOnlineStore; }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return Resources.StoreSmall; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return Resources.StoreSmall; }
        }

        public IView Create()
        {
            return new StoreView();
        }

        #endregion
    }

    /// <summary>
    /// One row scraped from the license ticket table. ToString gives e.g. "Tool (T-1)" for name
    /// "Tool" and ticket "T-1".
    /// </summary>
    public class Product
    {
        public String Name { get; set; }
        public String LicenseTicket { get; set; }
        public String URL { get; set; }

        public Product(String name, String licenseTicket, String url)
        {
            this.Name = name;
            this.LicenseTicket = licenseTicket;
            this.URL = url;
        }

        public override string ToString() 
        { 
            return Name + " (" + LicenseTicket + ")"; 
        }
    }
}
