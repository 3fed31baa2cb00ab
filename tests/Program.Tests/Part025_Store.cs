/*
 * Tests the store view and the store's download manager against a small HTTP server on the
 * loopback address. The constructor starts the platform, creates a temporary root folder and shows
 * a main frame set as the engine's frame, and Dispose undoes these in reverse. Download reaches
 * the non-public download manager by reflection, and DownloadWithWizard runs it while a Windows
 * Forms timer clicks through the installation wizard. The download tests note the recorder's error
 * or information count first and compare it afterwards, so only messages raised by the download
 * itself are counted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI;
using PELTELOR.ElreVia.Store;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 025, the store: its view {AAECD93A} (opened by the Package Manager's store link) and its
    /// download manager, which fetches a package and installs it through the package engine (063).
    /// </summary>
    [Collection("Package wizard windows")]
    public class Part025_Store : IDisposable
    {
        private static readonly Guid StoreViewFactory = new Guid("{AAECD93A-58FE-42E2-A645-87334610EA34}");
        private readonly string _stRoot = Path.Combine(Path.GetTempPath(), "Part025_" + Guid.NewGuid().ToString("N"));
        private readonly MainFrame _frame;

        /// <summary>
        /// Per-test setup, since xUnit builds a new instance for each test; each test gets its own
        /// root folder and frame.
        /// </summary>
        public Part025_Store()
        {
            Platform.Start();
            Directory.CreateDirectory(_stRoot);
            _frame = new MainFrame();
            // The frame must be the engine's before the store view is opened through it and before
            // it is passed to the download manager.
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
        }

        public void Dispose()
        {
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            // Recursive delete, because the tests put the package source under "pkg" and its
            // installed file under "target" here.
            Directory.Delete(_stRoot, true);
        }

        private static T Field<T>(object o, string stName)
        {
            // Reads a private instance field by name; GetField returns null for an unknown name,
            // so a wrong name surfaces as a NullReferenceException here.
            return (T)o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void TheStoreViewOpensOnItsLocalPage()
        {
            // As the Package Manager's store link does.
            IView view = _frame.OpenView(StoreViewFactory, null);
            EditorFrame.Pump();

            Assert.IsType<StoreView>(view);
            Assert.Equal("Store", view.Caption);
            // Mono's browser reports version 4.0, below the store's minimum 8.0: the view shows its embedded
            // explanation page instead of logging in, and its toolbar buttons are off.
            Assert.True(Field<WebBrowser>(view, "_webBrowser").Version < new Version(8, 0));
            string stPage = Field<string>(view, "_wrongIEVersion");
            Assert.NotNull(stPage);
            Assert.Contains("Browser version too old", File.ReadAllText(stPage));
            Assert.False(Field<TD.SandBar.ButtonItem>(view, "_homeButton").Enabled);
        }

        [Fact]
        public void TheDownloadManagerFetchesAPackageAndInstallsIt()
        {
            // A package with one file, readme.txt, whose install target is the root's "target"
            // folder; Pack gives the path of the packed file.
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).File("readme.txt", "installed from the store", Path.Combine(_stRoot, "target")).WriteManifest();
            byte[] packageBytes = File.ReadAllBytes(package.Pack());
            // The store's package information beside the package: a free one.
            byte[] infoBytes = System.Text.Encoding.UTF8.GetBytes("<Packages><Package free=\"true\" /></Packages>");

            int nPort;
            // Requests are answered by path: "/shop/Test.package" ends in ".package" and gets the
            // package bytes, "/shop/package.xml" gets the info, and anything else gets null and so
            // a 404.
            using (HttpListener listener = Serve(path => path.EndsWith(".package") ? packageBytes : path.EndsWith("/package.xml") ? infoBytes : null, out nPort))
            {
                int nErrors = ((MessageRecorder)SystemInstances.Engine.MessageService).Errors.Count;
                object result = DownloadWithWizard("http://127.0.0.1:" + nPort + "/shop/Test.package");

                Assert.Equal(nErrors, ((MessageRecorder)SystemInstances.Engine.MessageService).Errors.Count);
                Assert.NotNull(result);
                Assert.Equal("installed from the store", File.ReadAllText(Path.Combine(_stRoot, "target", "readme.txt")));
                IPackageEngine engine = SystemInstances.Get<IPackageEngine>();
                // Uninstalling afterwards keeps the package engine from still listing this package
                // in later tests.
                engine.Uninstall(engine.GetInstalledPackage(package.Id, new Version(package.Version)));
            }
        }

        [Fact]
        public void ADownloadThatFailsIsReportedAndInstallsNothing()
        {
            int nPort;
            // Every path answers null, so every request gets a 404 and nothing reaches the wizard,
            // which is why the plain Download is used.
            using (HttpListener listener = Serve(path => null, out nPort))
            {
                MessageRecorder messages = (MessageRecorder)SystemInstances.Engine.MessageService;
                int nErrors = messages.Errors.Count;

                Assert.Null(Download("http://127.0.0.1:" + nPort + "/shop/Missing.package"));
                Assert.Equal(nErrors + 1, messages.Errors.Count);
                Assert.Contains("404", messages.Errors.Last());
            }
        }

        [Fact]
        public void APaidPackageWithoutALicenseGetsTheLicenseHint()
        {
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).File("paid.txt", "paid", Path.Combine(_stRoot, "target")).WriteManifest();
            byte[] packageBytes = File.ReadAllBytes(package.Pack());
            byte[] infoBytes = System.Text.Encoding.UTF8.GetBytes("<Packages><Package free=\"false\" license=\"SL\" /></Packages>");
            int nPort;
            using (HttpListener listener = Serve(path => path.EndsWith(".package") ? packageBytes : path.EndsWith("/package.xml") ? infoBytes : null, out nPort))
            {
                MessageRecorder messages = (MessageRecorder)SystemInstances.Engine.MessageService;
                int nInformations = messages.Informations.Count;

                Assert.NotNull(DownloadWithWizard("http://127.0.0.1:" + nPort + "/shop/Paid.package"));
                // Installed, but no dongle holds a licence for it (none is ever listed here).
                Assert.Equal(nInformations + 1, messages.Informations.Count);
                Assert.Contains("no valid license", messages.Informations.Last());
                IPackageEngine engine = SystemInstances.Get<IPackageEngine>();
                engine.Uninstall(engine.GetInstalledPackage(package.Id, new Version(package.Version)));
            }
        }

        /// <summary>Downloads with the installation wizard driven as a user would: Next until Finish shows, then Finish.</summary>
        private object DownloadWithWizard(string stUrl)
        {
            // A deadline of 60 seconds: once passed, the tick clicks Finish whatever page is
            // shown, so the wizard cannot hold Download open forever.
            DateTime end = DateTime.Now.AddSeconds(60);
            // A Windows Forms timer ticks on the thread that created it, and only while that
            // thread pumps messages, as it does while the wizard is shown.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form wizard = Application.OpenForms.OfType<InstallationWizardDialog>().FirstOrDefault();
                    // Before the wizard appears (for instance while the package is still
                    // downloading) the tick does nothing and waits for the next one.
                    if (wizard == null)
                        return;
                    // Single throws unless exactly one such button exists; the buttons are found
                    // by their captions, mnemonic ampersands included.
                    Button finish = All(wizard).OfType<Button>().Single(b => b.Text == "&Finish");
                    Button next = All(wizard).OfType<Button>().Single(b => b.Text == "&Next >");
                    // Finish wins over Next; Next is clicked only when visible and enabled, so a
                    // page still busy is waited on rather than skipped.
                    if (finish.Visible || DateTime.Now > end)
                        finish.PerformClick();
                    else if (next.Visible && next.Enabled)
                        next.PerformClick();
                };
                timer.Start();
                // Returning inside the using block disposes the timer only after Download has
                // returned.
                return Download(stUrl);
            }
        }

        private object Download(string stUrl)
        {
            // The download manager is found by name and reached through its static Instance
            // method; Download takes the URI, the frame and a false flag, and its result is what
            // the tests check for null.
            Type downloadManager = typeof(StoreView).Assembly.GetType("PELTELOR.ElreVia.Store.DownloadManager");
            object manager = downloadManager.GetMethod("Instance").Invoke(null, null);
            return downloadManager.GetMethod("Download").Invoke(manager, new object[] { new Uri(stUrl), _frame, false });
        }

        /// <summary>An HTTP server on 127.0.0.1 that answers each path with its body, or 404 where there is none.</summary>
        private static HttpListener Serve(Func<string, byte[]> bodyOfPath, out int nPort)
        {
            // Binding to port 0 lets the system pick a free port, which is read and released so
            // the HTTP listener can claim it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            nPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
            listener.Start();
            // A background thread, so it never keeps the process alive; disposing the listener at
            // the end of the using block makes GetContext throw, and the empty catch ends the
            // loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] body = bodyOfPath(context.Request.Url.AbsolutePath);
                        // The status code is set before any body is written, since writing starts
                        // sending the response.
                        context.Response.StatusCode = body != null ? 200 : 404;
                        if (body != null)
                        {
                            context.Response.ContentLength64 = body.Length;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control control)
        {
            // Lists every descendant depth first, each child followed by all of its own children,
            // so buttons nested in panels are found too.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
