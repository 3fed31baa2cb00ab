/*
 * Hosts the help viewer: dockable contents, index and search panes sit beside tabbed browser
 * documents, and every navigation goes through NavigateToCore. With redirect calculation on,
 * NavigateToCore queues each requested URL together with its mapped URLs and their fallback-root
 * copies and loads the first one. Each navigation error then moves one candidate into
 * _stNextRedirectUrl, which browser_DocumentCompleted loads; the default topic is tried once when
 * the queue runs out. browser_Navigating rewrites relative links and opens PDFs stored inside help
 * files in an external viewer. The internal Show methods marshal onto the UI thread, and settings
 * are restored in OnLoad and written back in OnFormClosing.
 */
#define DEBUG

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.HtmlHelp;
using PELTELOR.ElreVia.HtmlHelp.UIComponents;
using TD.SandDock;
using System.Data;
namespace PELTELOR.OnlineHelp
{
	public partial class MainForm : Form
	{
		#region Member

		/// <summary>
		/// Native call used by ActivateAndBringToFront, before Activate and BringToFront, to switch
		/// to this form's window handle.
		/// </summary>
		[DllImport("user32")]
		private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

		/// <summary>
		/// Delegate types used to re-invoke the internal Show methods and ActivateAndBringToFront
		/// on the UI thread; each matches the parameter list of the method it wraps.
		/// </summary>
		private delegate void ActivateAndBringToFrontDelegate();
		private delegate void ShowContentsDelegate();
		private delegate void ShowHomepageDelegate();
		private delegate void ShowIndexDelegate();
		private delegate void ShowIndexResultDelegate(string stKeyword);
		private delegate void ShowSearchDelegate();
		private delegate void ShowTopicDelegate(string stUrl);
		private delegate void ShowTopicDelegate2(string[] urls);

		/// <summary>
		/// Candidate URLs for the current navigation that have not been tried yet; NavigateToCore
		/// fills it and browser_NavigateError takes one entry per failed navigation.
		/// </summary>
		private Queue<string> _redirectUrlQueue = new Queue<string>();
		/// <summary>
		/// Value of the "rootchm" command-line option.
		/// </summary>
		private string _stRootChm;
		/// <summary>
		/// Root help file placed in front of the part after "::/" to build the fallback copy of
		/// each queued URL; it defaults to the root file when the option is missing or empty.
		/// </summary>
		private string _stFallbackRootChm;
		/// <summary>
		/// URL to load when the current document completes; browser_NavigateError sets it and
		/// browser_DocumentCompleted consumes and clears it. While it is non-null, NavigateToCore
		/// keeps the candidate queue.
		/// </summary>
		private string _stNextRedirectUrl;
		/// <summary>
		/// Search text to highlight in the next completed document; it is set from the search
		/// results list and cleared after one use.
		/// </summary>
		private string _stHighlightText;
		/// <summary>
		/// Set when the queue is empty and the default topic became the last candidate, so that a
		/// second failure stops the chain instead of retrying the default topic.
		/// </summary>
		private bool _bDefaultTopicScheduled;

		#endregion  // Member

		/// <summary>
		/// InitializeComponent must run first, because the designer fields are used by every other
		/// method.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();

			CommandLine cmdLine = new CommandLine();
			_stRootChm = cmdLine.GetOptionValue("rootchm");
			_stFallbackRootChm = cmdLine.GetOptionValue("fallbackrootchm");
			if (string.IsNullOrEmpty(_stFallbackRootChm))
			{
				_stFallbackRootChm = _stRootChm;
			}
		}

		/// <summary>
		/// When called from another thread, Invoke re-enters this method on the UI thread and
		/// blocks the caller until it returns.
		/// </summary>
		internal void ShowContents()
		{
			if (InvokeRequired)
			{
				Invoke(new ShowContentsDelegate(ShowContents));
			}
			else
			{
				_contentsContainer.Open(WindowOpenMethod.OnScreenActivate);
			}
		}

		internal void ShowIndex()
		{
			if (InvokeRequired)
			{
				Invoke(new ShowContentsDelegate(ShowIndex));
			}
			else
			{
				_indexContainer.Open(WindowOpenMethod.OnScreenActivate);
			}
		}

		internal void ShowSearch()
		{
			if (InvokeRequired)
			{
				Invoke(new ShowSearchDelegate(ShowSearch));
			}
			else
			{
				_searchContainer.Open(WindowOpenMethod.OnScreenActivate);
			}
		}

		/// <summary>
		/// Loads the default topic without redirect calculation, then selects the matching contents
		/// entry if the active browser's URL is in the table of contents.
		/// </summary>
		internal void ShowHomepage()
		{
			if (InvokeRequired)
			{
				Invoke(new ShowHomepageDelegate(ShowHomepage));
			}
			else
			{
				NavigateTo(Program.Help.DefaultTopic, false, false);
                _syncWithTOCButton_Activate(this, EventArgs.Empty);
            }
		}

		/// <summary>
		/// Unlike the other navigation entry points, this one calculates redirects, so mapped and
		/// fallback URLs are queued behind the requested one.
		/// </summary>
		internal void ShowTopic(string stUrl)
		{
			if (InvokeRequired)
			{
				Invoke(new ShowTopicDelegate(ShowTopic), stUrl);
			}
			else
			{
				NavigateTo(stUrl, false, true);
				_syncWithTOCButton_Activate(this, EventArgs.Empty);
			}
        }

        /// <summary>
        /// Same as ShowTopic, but it takes several starting URLs; the candidates of all of them are
        /// queued in the order given.
        /// </summary>
        internal void ShowTopic2(string[] urls)
        {
            if (InvokeRequired)
            {
                // The array is cast to object so that Invoke gets it as one argument; otherwise
                // the string array would fill the params object array and be passed as separate
                // arguments.
                Invoke(new ShowTopicDelegate2(ShowTopic2), (object)urls);
            }
            else
            {
                NavigateTo2(urls, false, true);
                _syncWithTOCButton_Activate(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens the index pane, puts the keyword into the index window and asks that window to
        /// display the matching topic.
        /// </summary>
        internal void ShowIndexResult(string stKeyword)
		{
			if (InvokeRequired)
			{
				Invoke(new ShowIndexResultDelegate(ShowIndexResult), stKeyword);
			}
			else
			{
				ShowIndex();
				_indexWindow.SelectText(stKeyword);
				_indexWindow.DisplayTopic(false);
			}
		}

		internal void ActivateAndBringToFront()
		{
			if (InvokeRequired)
			{
				Invoke(new ActivateAndBringToFrontDelegate(ActivateAndBringToFront));
			}
			else
			{
				SwitchToThisWindow(Handle, true);
				Activate();
				BringToFront();
			}
		}

		private void _contentsButton_Activate(object sender, EventArgs e)
		{
			_contentsContainer.Open(WindowOpenMethod.OnScreenActivate);
		}

		private void _indexButton_Activate(object sender, EventArgs e)
		{
			_indexContainer.Open(WindowOpenMethod.OnScreenActivate);
		}

		/// <summary>
		/// The wait cursor is reset in finally, even if building the tree throws; the tree is built
		/// whether or not the help reports a table of contents, only its Enabled state follows that
		/// flag.
		/// </summary>
		private void _contentsWindow_Load(object sender, EventArgs e)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				_contentsWindow.ClearContents();
				_contentsWindow.Enabled = Program.Help.HasTableOfContents;
				_contentsWindow.BuildTOC(Program.Help.TableOfContents);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Only entries with a non-empty Local part navigate, and they load the entry's Url without
		/// redirect calculation.
		/// </summary>
		private void _contentsWindow_TocSelected(object sender, TocEventArgs e)
		{
			if (e != null && e.Item != null && !string.IsNullOrEmpty(e.Item.Local))
			{
				NavigateTo(e.Item.Url, false, false);
			}
		}

		/// <summary>
		/// Wraps one URL so it can share the array-based core.
		/// </summary>
		private void NavigateTo(string stUrl, bool bNewWindow, bool bCalculateRedirects)
		{
			string[] singleUrl = new string[1] { stUrl };
			NavigateToCore(singleUrl, bNewWindow, bCalculateRedirects);
		}

        private void NavigateTo2(string[] urls, bool bNewWindow, bool bCalculateRedirects)
        {
            NavigateToCore(urls, bNewWindow, bCalculateRedirects);
        }

        /// <summary>
        /// With bCalculateRedirects, each input URL is followed in the queue by its mapped URLs,
        /// and each of these queued URLs is followed by its fallback copy when its path contains
        /// "::/". Example: a path ending in "a.chm::/topics/x.htm" has the rest "topics/x.htm",
        /// which gives scheme + ":" + fallback + "::/topics/x.htm". The queue order is u1,
        /// fallback(u1), mapped m1, fallback(m1), and then u2 and its entries.
        /// </summary>
        private void NavigateToCore(string[] urls, bool bNewWindow, bool bCalculateRedirects)
        {
            string redirectUrl;
            if (bCalculateRedirects)
            {
                List<string> extendedUrlList = new List<string>();
                foreach (string stUrl in urls)
                {
                    extendedUrlList.Add(stUrl);
                    extendedUrlList.AddRange(Program.UrlMappingTable.Get(stUrl));
                }

                urls = extendedUrlList.ToArray();
                _redirectUrlQueue.Clear();
                if (urls != null)
                {
                    foreach (string stUrl in urls)
                    {
                        _redirectUrlQueue.Enqueue(stUrl);

                        Uri uri = new Uri(stUrl);
                        int pos = uri.PathAndQuery.IndexOf("::/");
                        if (pos >= 0)
                        {
                            string stUrlRest = uri.PathAndQuery.Substring(pos + 3);

                            string stFakeUrl = uri.Scheme + ":" + _stFallbackRootChm + "::/" + stUrlRest;
                            _redirectUrlQueue.Enqueue(stFakeUrl);
                        }
                    }
                }

                // With an empty input array nothing is queued and no browser is touched.
                if (_redirectUrlQueue.Count == 0)
                {
                    return;
                }

                // Only the first candidate is loaded now; the rest wait for browser_NavigateError.
                redirectUrl = _redirectUrlQueue.Dequeue();

                // When a log file is set, the full candidate list is appended to it; a write
                // failure only shows a warning and navigation continues.
                if (Program.Logfile != null)
                {
                    try
                    {
                        StringBuilder stb = new StringBuilder();
                        stb.AppendLine();
                        stb.AppendLine("---------- NAVIGATION ----------");

                        stb.AppendLine(redirectUrl);
                        foreach (string stUrl in _redirectUrlQueue)
                        {
                            stb.AppendLine(stUrl);
                        }
                        stb.AppendLine();

                        File.AppendAllText(Program.Logfile, stb.ToString());
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message, "OnlineHelp", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else
            {
                // Without redirect calculation only the first URL is used, so urls must hold at
                // least one entry. Outside a pending redirect, old candidates are dropped.
                if (_stNextRedirectUrl == null)
                {
                    _redirectUrlQueue.Clear();
                }
                redirectUrl = urls[0];
            }

            // A new tab becomes the active tabbed document, so the GetActiveWebBrowser call below
            // returns its browser.
            if (bNewWindow)
            {
                CreateWebBrowser();
            }

            WebBrowser browser = GetActiveWebBrowser(true);
            Debug.Assert(browser != null);
            browser.Navigate(redirectUrl);
        }


        /// <summary>
        /// Returns the browser of the active tabbed document, or null when there is none and
        /// bCreateIfNotExisting is false. It relies on each tab's first control being a WebBrowser,
        /// as CreateWebBrowser sets up.
        /// </summary>
        private WebBrowser GetActiveWebBrowser(bool bCreateIfNotExisting)
		{
			DockControl activeDoc = _sandDockManager.ActiveTabbedDocument;
			if (activeDoc == null)
			{
				if (!bCreateIfNotExisting)
				{
					return null;
				}

				CreateWebBrowser();
			}

			activeDoc = _sandDockManager.ActiveTabbedDocument;
			Debug.Assert(activeDoc != null);

			return (WebBrowser)activeDoc.Controls[0];
		}

		/// <summary>
		/// ExtendedWebBrowser supplies the NewWindow3 and NavigateError events used here. The tab
		/// starts with an empty caption, which browser_DocumentCompleted replaces with the page
		/// title.
		/// </summary>
		private void CreateWebBrowser()
		{
			ExtendedWebBrowser newBrowser = new ExtendedWebBrowser();
			newBrowser.AllowNavigation = true;
			newBrowser.AllowWebBrowserDrop = false;
			newBrowser.IsWebBrowserContextMenuEnabled = true;
			newBrowser.ScriptErrorsSuppressed = false;
			newBrowser.ScrollBarsEnabled = true;
			newBrowser.WebBrowserShortcutsEnabled = true;
			newBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(browser_DocumentCompleted);
			newBrowser.Navigating += new WebBrowserNavigatingEventHandler(browser_Navigating);
            newBrowser.NewWindow3 += new EventHandler<WebBrowserNewWindowEventArgs>(browser_NewWindow3);
            newBrowser.NavigateError += new EventHandler<WebBrowserNavigateErrorEventArgs>(browser_NavigateError);

			TabbedDocument doc = new TabbedDocument(_sandDockManager, newBrowser, string.Empty);
			doc.Open(WindowOpenMethod.OnScreenActivate);
			doc.Closed += new EventHandler(doc_Closed);
		}

        /// <summary>
        /// Chooses the next URL after a failed navigation: first the next queued candidate, then
        /// the default topic once, and after that nothing. The chosen URL is not loaded here;
        /// browser_DocumentCompleted loads it when the error page completes.
        /// </summary>
        private void browser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            string stNextRedirectUrl = null;
            if (_redirectUrlQueue.Count > 0)
            {
                stNextRedirectUrl = _redirectUrlQueue.Dequeue();
            }
            else if (_bDefaultTopicScheduled)
            {
                _bDefaultTopicScheduled = false;
                _stNextRedirectUrl = null;
                return;
            }
            else
            {
                stNextRedirectUrl = Program.Help.DefaultTopic;
                _bDefaultTopicScheduled = true;
            }

            // A candidate whose string equals its own LocalPath, such as a plain local file path,
            // is not scheduled; URI forms whose LocalPath differs from the string are.
            string stNextLocalPath = new Uri(stNextRedirectUrl).LocalPath;

            if (stNextRedirectUrl != stNextLocalPath)
            {
                _stNextRedirectUrl = stNextRedirectUrl;
            }
            else
            {
                _stNextRedirectUrl = null;
            }
        }

        /// <summary>
        /// Suppresses the pop-up window and opens a new tab instead: the tab is first pointed at
        /// the linking page and then at the link target, both without redirect calculation.
        /// </summary>
        private void browser_NewWindow3(object sender, WebBrowserNewWindowEventArgs e)
        {
            e.Cancel = true;
            NavigateTo(e.ContextUrl, true, false);
            NavigateTo(e.Url, false, false);
        }

		/// <summary>
		/// Detaches the DocumentCompleted and Navigating handlers from the browser of the closed
		/// tab.
		/// </summary>
		private void doc_Closed(object sender, EventArgs e)
		{
			TabbedDocument doc = sender as TabbedDocument;
			WebBrowser browser = doc.Controls[0] as WebBrowser;
			browser.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(browser_DocumentCompleted);
			browser.Navigating -= new WebBrowserNavigatingEventHandler(browser_Navigating);
		}

        private static bool AbsolutizeUrl(Uri currentUri, ref string stUrl)
        {
            if (string.IsNullOrEmpty(stUrl))
            {
                return false;
            }

            string stUrlLower = stUrl.ToLowerInvariant().Trim();
            if (stUrlLower.StartsWith("http://") ||
                stUrlLower.StartsWith("https://") ||
                stUrlLower.StartsWith("mailto:") ||
                stUrlLower.StartsWith("ftp://") ||
                stUrlLower.StartsWith("javascript:") ||
                stUrlLower.StartsWith("file:///"))
            {
                return false;
            }

            string stAbsoluteUrl = null;
            if (stUrlLower.StartsWith("ms-its:"))
            {
                Uri itsUri = new Uri(stUrl);

                // if link is absolut, do nothing
                try
                {
                    if (Path.IsPathRooted(itsUri.LocalPath))
                    {
                        return false;
                    }
                }
                catch
                { }

                // make link absolute
                try
                {
                    // The prefix is the scheme plus every segment of the current URI before the
                    // first one ending in "::/". For example, segments "/", "help/", "a.chm::/",
                    // "x.htm" give "ms-its:/help/", and the link's path and query are then
                    // appended.
                    stAbsoluteUrl = currentUri.Scheme + ":";
                    foreach (string str in currentUri.Segments)
                    {
                        if (str.EndsWith("::/"))
                        {
                            break;
                        }

                        stAbsoluteUrl += str;
                    }
                    stAbsoluteUrl += itsUri.PathAndQuery;

                    // PathAndQuery leaves out the fragment, so an anchor is added separately to
                    // keep jumps within the page.
                    if (!string.IsNullOrEmpty(itsUri.Fragment))
                    {
                        stAbsoluteUrl += itsUri.Fragment;
                    }
                }
                catch
                { }
            }
            else
            {
                try
                {
                    stAbsoluteUrl = currentUri.Scheme + ":";
                    foreach (string str in currentUri.Segments)
                    {
                        if (str.EndsWith("::/"))
                        {
                            break;
                        }

                        stAbsoluteUrl += str;
                    }
                    // Non-ms-its relative links are appended as written to the same prefix.
                    stAbsoluteUrl += stUrl;
                }
                catch
                { }
            }

            if (stAbsoluteUrl == null)
            {
                return false;
            }

            stUrl = stAbsoluteUrl;
            return true;
        }

        /// <summary>
        /// Returns the PDF bytes only for URLs whose local path ends in ".pdf" (any case) and
        /// contains "::\". The part before that separator names the help file and the part after it
        /// names the inner file, which is also returned as stPDFName. Any exception or non-match
        /// yields null for both.
        /// </summary>
        private static byte[] GetPDFData(string stAbsoluteUrl, out string stPDFName)
        {
            try
            {
                Uri uri2 = new Uri(stAbsoluteUrl);
                if (Path.GetExtension(uri2.LocalPath).ToLowerInvariant() == ".pdf")
                {
                    int nIndex = uri2.LocalPath.IndexOf("::\\");
                    if (nIndex >= 0)
                    {
                        string stPDFChm = uri2.LocalPath.Substring(0, nIndex);
                        string stPDFUrl = uri2.LocalPath.Substring(nIndex + 3);
                        stPDFName = stPDFUrl;
                        return Program.Help.GetPDFData(stPDFChm, stPDFUrl);
                    }
                }
            }
            catch
            { }

            stPDFName = null;
            return null;
        }

		private static string GetPDFTempFolder()
		{
			return Path.Combine(Path.GetTempPath(), "AP_OH_PDFs");
		}

		/// <summary>
		/// The folder is normalised to exactly one trailing separator before the prefix test. For
		/// example, folder "C:\T\P" becomes "C:\T\P\", so "C:\T\P\a.pdf" passes while
		/// "C:\T\PX\a.pdf" does not; the comparison ignores case.
		/// </summary>
		private static bool IsPathInsideFolder(string stFolder, string stPath)
		{
			string stFullFolder = Path.GetFullPath(stFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string stFullPath = Path.GetFullPath(stPath);
			return stFullPath.StartsWith(stFullFolder, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Deletes the extracted PDFs at the top level of the temp folder after the form closes;
		/// each file that cannot be deleted, for example one still open in a viewer, is skipped.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			try
			{
				string stPDFTempFolder = GetPDFTempFolder();
				if (Directory.Exists(stPDFTempFolder))
				{
					string[] pdfs = Directory.GetFiles(stPDFTempFolder);
					foreach (string pdf in pdfs)
					{
						try
						{
							File.Delete(pdf);
						}
						catch
                        { }
					}
				}
			}
			catch
            { }
		}

		/// <summary>
		/// Runs the relative-link rewrite first, so the PDF check sees the absolute URL. Opening a
		/// PDF takes priority over re-navigating to the rewritten link.
		/// </summary>
		private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
            string stUrl = e.Url.ToString();
			Uri baseUri = ((WebBrowser)sender).Url;
		    bool bModifiedUrl = AbsolutizeUrl(baseUri, ref stUrl);
			string stPDFName;
			byte[] pdfData = GetPDFData(stUrl, out stPDFName);
			bool bPDFOpened = false;
			if (pdfData != null)
			{
				try
				{
					string stPDFTempFolder = GetPDFTempFolder();
					if (!Directory.Exists(stPDFTempFolder))
					{
						Directory.CreateDirectory(stPDFTempFolder);
					}
					// The inner name may contain folder parts, so the full path is resolved and
					// written only if it stays inside the temp folder; otherwise the navigation is
					// not cancelled.
					string stPDFTempPath = Path.GetFullPath(Path.Combine(stPDFTempFolder, stPDFName));
					if (IsPathInsideFolder(stPDFTempFolder, stPDFTempPath))
					{
						File.WriteAllBytes(stPDFTempPath, pdfData);
						Process.Start(stPDFTempPath);
						e.Cancel = true;
						bPDFOpened = true;
					}
				}
				catch
				{ }
			}

			if (!bPDFOpened && bModifiedUrl)
			{ 
				// absolutize relative links
				try
				{
					e.Cancel = true;
					// The re-issued navigation goes to the active tab's browser and raises this
					// handler again with the rewritten URL.
					NavigateTo(stUrl, false, false);
				}
				catch { }
			}
		}

		/// <summary>
		/// While a redirect is pending, the completed page is only a step: the next candidate is
		/// loaded and nothing else happens. Otherwise the page is final, and its title and any
		/// highlighting are applied.
		/// </summary>
		private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			WebBrowser browser = (WebBrowser)sender;
			if (_stNextRedirectUrl != null)
			{
                // NavigateTo runs before the field is cleared, so NavigateToCore still sees a
                // pending redirect and keeps the remaining queue.
                NavigateTo(_stNextRedirectUrl, false, false);
				_stNextRedirectUrl = null;
			}
			else
			{
				_bDefaultTopicScheduled = false;
				string stTitle = browser.DocumentTitle;
				if (string.IsNullOrEmpty(stTitle))
				{
					// Pages without a title take the name of their table-of-contents entry, if one
					// has the same URL.
					TOCItem item = FindTOCItem(browser.Url);
					if (item != null)
					{
						stTitle = item.Name;
					}
				}

				TabbedDocument doc = (TabbedDocument)browser.Parent;
				doc.TabText = stTitle;

				if (_stHighlightText != null)
				{
					try
					{
						// replace all

						StringBuilder stb = new StringBuilder();
						// The body is lexed again; in text tokens every case-insensitive match is
						// wrapped in a highlight span, and all other tokens are copied unchanged.
						// Example with "print": the text "Print and print" finds index 0 and sets
						// nStart to 5, then finds index 10 and sets nStart to 15, giving two spans
						// around " and ".
						HtmlInput htmlInput = new HtmlInput(browser.Document.Body.OuterHtml);
						HtmlLexer lexer = new HtmlLexer(htmlInput);
						HtmlToken tok = lexer.Next();
						while (tok != null)
						{
							if (tok.Type == HtmlTokenType.Text)
							{
								int nStart = 0;
								do
								{
                                    int nIndex = tok.Text.IndexOf(_stHighlightText, nStart, StringComparison.CurrentCultureIgnoreCase);
									if (nIndex < 0)
									{
										stb.Append(tok.Text.Substring(nStart));
										break;
									}

									stb.Append(tok.Text.Substring(nStart, nIndex - nStart));
									stb.Append("<span style='color: #fff; background-color: #39f;'>" + tok.Text.Substring(nIndex, _stHighlightText.Length) + "</span>");
									nStart = nIndex + _stHighlightText.Length;
								}
								while (true);
							}
							else
							{
								stb.Append(tok.Text);
							}

							tok = lexer.Next();
						}

						browser.Document.Body.InnerHtml = stb.ToString();
					}
					catch
                    { }

					// Cleared even when highlighting failed, so only the first completed page
					// after a result selection is marked.
					_stHighlightText = null;
				}
			}
		}

		/// <summary>
		/// On each tick, the toolbar state follows the active browser; with no tab open, all five
		/// buttons are disabled.
		/// </summary>
		private void _updateTimer_Tick(object sender, EventArgs e)
		{
			WebBrowser browser = GetActiveWebBrowser(false);
			_backButton.Enabled = (browser != null && browser.CanGoBack);
			_forwardButton.Enabled = (browser != null && browser.CanGoForward);
			_refreshButton.Enabled = (browser != null);
			_printButton.Enabled = (browser != null);
			_syncWithTOCButton.Enabled = (browser != null);
		}

		private void _backButton_Activate(object sender, EventArgs e)
		{
			WebBrowser browser = GetActiveWebBrowser(false);
			if (browser != null && browser.CanGoBack)
			{
				browser.GoBack();
			}
		}

		private void _forwardButton_Activate(object sender, EventArgs e)
		{
			WebBrowser browser = GetActiveWebBrowser(false);
			if (browser != null && browser.CanGoForward)
			{
				browser.GoForward();
			}
		}

		private void _refreshButton_Activate(object sender, EventArgs e)
		{
			WebBrowser browser = GetActiveWebBrowser(false);
			if (browser != null)
			{
				browser.Refresh();
			}
		}

		private void _printButton_Activate(object sender, EventArgs e)
		{
			WebBrowser browser = GetActiveWebBrowser(false);
			if (browser != null)
			{
				browser.ShowPrintDialog();
			}
		}

		/// <summary>
		/// Does nothing when no tab is open or the current URL has no table-of-contents entry.
		/// </summary>
		private void _syncWithTOCButton_Activate(object sender, EventArgs e)
		{
			WebBrowser browser = GetActiveWebBrowser(false);
			if (browser == null)
			{
				return;
			}

			TOCItem item = FindTOCItem(browser.Url);
			if (item != null)
			{
				_contentsContainer.Open(WindowOpenMethod.OnScreenActivate);
				_contentsWindow.SelectTOCItem(item);
				_contentsWindow.Focus();
			}
		}

		private static TOCItem FindTOCItem(Uri uri)
		{
			ArrayList tocList = Program.Help.TableOfContents.TOC;
			Debug.Assert(tocList != null);
			return FindTOCItem(tocList, uri);
		}

		/// <summary>
		/// Depth-first search in which a parent is checked before its children; the first entry
		/// whose Url equals the given URI wins.
		/// </summary>
		private static TOCItem FindTOCItem(ArrayList tocList, Uri uri)
		{
			Debug.Assert(tocList != null);
			foreach (TOCItem item in tocList)
			{
				Uri cur = new Uri(item.Url);
				if (cur.Equals(uri))
				{
					return item;
				}

				if (item.Children != null)
				{
					TOCItem child = FindTOCItem(item.Children, uri);
					if (child != null)
					{
						return child;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Rebuilds the index results list and shows it. The second column holds the help file
		/// name: the first URL segment containing ".chm", trimmed of '/', '\' and ':' and cut
		/// before ".chm". For example, "help.chm::/" gives index 4, trimmed "help.chm", and then
		/// "help". If parsing fails, the full URL is kept.
		/// </summary>
		private void FillIndexResults(List<IndexResult> indexResults, string stIndex)
		{
			// show the windows
			_indexResultsContainer.Open(WindowOpenMethod.OnScreenActivate);

			try
			{
				// fill in new results
				_indexResultsListView.BeginUpdate();
				_indexResultsListView.Items.Clear();
				foreach (IndexResult indexResult in indexResults)
				{
					ListViewItem lvi = new ListViewItem(indexResult.Title);

					string stCHM = indexResult.URL;
					try
					{
						Uri uriBase = new Uri(indexResult.URL);
						foreach (string str in uriBase.Segments)
						{
							int nIndexChm = str.ToLowerInvariant().IndexOf(".chm");
							if (nIndexChm >= 0)
							{
								stCHM = str.Trim('/', '\\', ':').Substring(0, nIndexChm);
								break;
							}
						}
					}
					catch
                    { }

					lvi.SubItems.Add(stCHM);
					lvi.Tag = indexResult;
					_indexResultsListView.Items.Add(lvi);
				}

				// adjust column size
				_indexResultsListView.Columns[0].Width = -1;

				if (_indexResultsListView.Items.Count > 0)
				{
					// Selecting the first row raises SelectedIndexChanged, which navigates to that
					// result right away.
					_indexResultsListView.Items[0].Selected = true;
				}
			}
			finally
			{
				_indexResultsListView.EndUpdate();
			}

			// update caption
			_indexResultsContainer.Text = string.Format(Properties.Resources.IndexResultsCaption, stIndex, indexResults.Count);
		}

		/// <summary>
		/// The search text is stored in the list's Tag for highlighting. Rows are taken in
		/// DefaultView order, while the caption counts all rows of the table; the Rating column is
		/// cast directly to double.
		/// </summary>
		private void FillSearchResults(DataTable dataTable, string stLookFor)
		{
			// show the windows
			_searchResultsContainer.Open(WindowOpenMethod.OnScreenActivate);
			_searchResultsListView.Tag = stLookFor;

			try
			{
				// fill in new results
				_searchResultsListView.BeginUpdate();
				_searchResultsListView.Items.Clear();
				for (int i = 0; i < dataTable.DefaultView.Count; i++)
				{
					ListViewItem lvi = new ListViewItem(dataTable.DefaultView[i].Row["Title"].ToString());
					lvi.SubItems.Add(dataTable.DefaultView[i].Row["Locale"].ToString());
					lvi.Tag = new HitEventArgs(
						dataTable.DefaultView[i].Row["Title"].ToString(),
						dataTable.DefaultView[i].Row["URL"].ToString(),
						dataTable.DefaultView[i].Row["Locale"].ToString(),
						(double)dataTable.DefaultView[i].Row["Rating"]);
					_searchResultsListView.Items.Add(lvi);
				}

                // adjust column size
                _searchResultsListView.Columns[0].Width = -1;

				if (_searchResultsListView.Items.Count > 0)
				{
					_searchResultsListView.Items[0].Selected = true;
				}
			}
			finally
			{
				_searchResultsListView.EndUpdate();
			}

			// update caption
			_searchResultsContainer.Text = string.Format(Properties.Resources.SearchResultsCaption, stLookFor, dataTable.Rows.Count);
		}

		/// <summary>
		/// KLinks are preferred over ALinks; with neither, the index stays empty.
		/// </summary>
		private void _indexWindow_Load(object sender, EventArgs e)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				_indexWindow.ClearContents();
				_indexWindow.Enabled = Program.Help.HasIndex;
				if (Program.Help.HasKLinks)
				{
					_indexWindow.BuildIndex(Program.Help.Index, IndexType.KLink, Program.Help.BannedUrls);
				}
				else if (Program.Help.HasALinks)
				{
					_indexWindow.BuildIndex(Program.Help.Index, IndexType.ALink, Program.Help.BannedUrls);
				}
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// A single selected entry becomes a one-row result list with an empty Local part.
		/// </summary>
		private void _indexWindow_IndexSelected(object sender, IndexEventArgs e)
		{
			if (e != null && !string.IsNullOrEmpty(e.URL))
			{
				List<IndexResult> indexResults = new List<IndexResult>();
				indexResults.Add(new IndexResult(e.Title, string.Empty, e.URL));
				FillIndexResults(indexResults, e.Keyword);
			}
		}

		private void _indexWindow_TopicsFound(object sender, TopicsFoundEventArgs e)
		{
			if (e != null && e.Item != null)
			{
				List<IndexResult> indexResults = new List<IndexResult>();
                foreach (IndexTopic topic in e.Item.Topics)
                {
                    indexResults.Add(new IndexResult(topic.Title, topic.Local, topic.URL));
                }
				FillIndexResults(indexResults, e.Item.KeyWordPath);
			}
		}

		private void _indexResultsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_indexResultsListView.SelectedItems.Count == 0)
			{
				return;
			}

			ListViewItem lvi = _indexResultsListView.SelectedItems[0];
			IndexResult indexResult = (IndexResult)lvi.Tag;
			Debug.Assert(indexResult != null);
			NavigateTo(indexResult.URL, false, false);
		}

		/// <summary>
		/// The layout restore runs in one try block, so any failure, such as an unparsable state
		/// name, silently skips the rest of it. A minimized state is restored as normal, and empty
		/// bounds mean the window is maximized.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			try
			{
				Bounds = new Rectangle(
					Properties.Settings.Default.WindowPosition,
					Properties.Settings.Default.WindowSize);

				WindowState = (FormWindowState)Enum.Parse(
					typeof(FormWindowState),
					Properties.Settings.Default.WindowState);

				if (WindowState == FormWindowState.Minimized)
				{
					WindowState = FormWindowState.Normal;
				}

				if (Bounds.IsEmpty)
				{
					WindowState = FormWindowState.Maximized;
				}

				if (!string.IsNullOrEmpty(Properties.Settings.Default.SandDockLayout))
				{
					_sandDockManager.SetLayout(Properties.Settings.Default.SandDockLayout);
				}
				else
				{
					// Without a saved layout, the result panes and the search pane start closed.
					_indexResultsContainer.Close();
					_searchResultsContainer.Close();
					_searchContainer.Close();
				}
			}
			catch
			{ }

			if (Properties.Settings.Default.LookForHistory != null)
			{
				foreach (string st in Properties.Settings.Default.LookForHistory)
				{
                    _lookForComboBox.Items.Add(st);
				}
			}
			_titlesOnlyCheckBox.Checked = Properties.Settings.Default.SearchInTitlesOnly;
			_partialCheckBox.Checked = Properties.Settings.Default.DisplayPartialMatches;
			_limitCheckBox.Checked = Properties.Settings.Default.LimitActive;
			// The saved limit is clamped to the control's range of 10 to 1000 before assignment,
			// so 5000 becomes 1000 and 0 becomes 10; assigning an out-of-range value would throw.
			_limitUpDown.Value = Math.Max(_limitUpDown.Minimum, Math.Min(_limitUpDown.Maximum, Properties.Settings.Default.LimitCount));

			if (Program.Help.DefaultTopic != null)
			{
				NavigateTo(Program.Help.DefaultTopic, false, false);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// RestoreBounds holds the normal-state bounds even when the form is maximized, so
			// OnLoad gets a usable size back.
			Properties.Settings.Default.WindowPosition = RestoreBounds.Location;
			Properties.Settings.Default.WindowSize = RestoreBounds.Size;
			Properties.Settings.Default.WindowState = Enum.GetName(typeof(FormWindowState), WindowState);
			Properties.Settings.Default.SandDockLayout = _sandDockManager.GetLayout();
            Properties.Settings.Default.SearchInTitlesOnly = _titlesOnlyCheckBox.Checked;
			Properties.Settings.Default.DisplayPartialMatches = _partialCheckBox.Checked;
			Properties.Settings.Default.LimitActive = _limitCheckBox.Checked;
			Properties.Settings.Default.LimitCount = _limitUpDown.Value;
			base.OnFormClosing(e);
		}

		private void _searchButton_Activate(object sender, EventArgs e)
		{
			_searchContainer.Open(WindowOpenMethod.OnScreenActivate);
		}

		private void _limitCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_limitUpDown.Enabled = _limitCheckBox.Checked;
		}

		/// <summary>
		/// Keeps a most-recent-first history in both the settings and the combo box: the text moves
		/// to the front, a duplicate is removed first, and both lists are cut to 32 entries. The
		/// text is set again because changing the Items can alter it.
		/// </summary>
		private void _doSearchButton_Click(object sender, EventArgs e)
		{
			StringCollection history = Properties.Settings.Default.LookForHistory;
			if (history == null)
			{
				history = new StringCollection();
			}
			string stLookFor = _lookForComboBox.Text;
			history.Remove(stLookFor);
			history.Insert(0, stLookFor);
            _lookForComboBox.Items.Remove(stLookFor);
            _lookForComboBox.Items.Insert(0, stLookFor);
            _lookForComboBox.Text = stLookFor;
			while (history.Count > 32)
			{
				history.RemoveAt(history.Count - 1);
			}
			while (_lookForComboBox.Items.Count > 32)
			{
				_lookForComboBox.Items.RemoveAt(_lookForComboBox.Items.Count - 1);
			}
			Properties.Settings.Default.LookForHistory = history;

			try
			{
				Cursor = Cursors.WaitCursor;
				// An unchecked limit means int.MaxValue results.
				int nMaxCountResults = _limitCheckBox.Checked ? (int)_limitUpDown.Value : int.MaxValue;
				DataTable results = Program.Help.PerformSearch(_lookForComboBox.Text, nMaxCountResults, _partialCheckBox.Checked, _titlesOnlyCheckBox.Checked);
				FillSearchResults(results, _lookForComboBox.Text);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Pressing Return in the text box runs the same search as the button.
		/// </summary>
		private void _lookForComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
			{
				_doSearchButton_Click(this, EventArgs.Empty);
			}
		}

		private void _searchResultsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_searchResultsListView.SelectedItems.Count == 0)
			{
				return;
			}

			ListViewItem lvi = _searchResultsListView.SelectedItems[0];
			HitEventArgs hit = (HitEventArgs)lvi.Tag;
			Debug.Assert(hit != null);

			// Set before navigating so that browser_DocumentCompleted highlights the search text
			// in the opened page.
			_stHighlightText = _searchResultsListView.Tag as string;
			NavigateTo(hit.URL, false, false);
		}

	}
}
