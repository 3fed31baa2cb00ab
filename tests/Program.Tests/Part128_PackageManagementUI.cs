using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 128, the package manager's user interface: its command (Tools, batch "installation
    /// packagemanager") and the installation wizard, which installs a package made by the test
    /// through the package engine of part 063.
    /// </summary>
    [Collection("Package wizard windows")]
    public class Part128_PackageManagementUI : IDisposable
    {
        private readonly string _stRoot = Path.Combine(Path.GetTempPath(), "Part128_" + Guid.NewGuid().ToString("N"));

        public Part128_PackageManagementUI()
        {
            Platform.Start();
            Directory.CreateDirectory(_stRoot);
        }

        public void Dispose()
        {
            Directory.Delete(_stRoot, true);
        }

        private static IPackageEngine Engine
        {
            get { return SystemInstances.Get<IPackageEngine>(); }
        }

        private static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void TheWizardInstallsThePackage()
        {
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).File("readme.txt", "installed by the wizard", Path.Combine(_stRoot, "target")).WriteManifest();
            string stFile = package.Pack();
            IPackage loaded;
            using (Stream stream = File.OpenRead(stFile))
                loaded = Engine.LoadCompressedPackage(stream);

            // The wizard of the package UI service, driven as a user would: Next until Finish shows, then Finish.
            IPackageUIService2 service = (IPackageUIService2)ComponentManager.Singleton.CreateInstance(new Guid("{CCCE94F1-FD8D-433a-8BF5-1FD0EF68DDFD}"));
            DateTime end = DateTime.Now.AddSeconds(60);
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form wizard = Application.OpenForms.OfType<InstallationWizardDialog>().FirstOrDefault();
                    if (wizard == null)
                        return;
                    Button finish = All(wizard).OfType<Button>().Single(b => b.Text == "&Finish");
                    Button next = All(wizard).OfType<Button>().Single(b => b.Text == "&Next >");
                    if (finish.Visible || DateTime.Now > end)
                        finish.PerformClick();
                    else if (next.Visible && next.Enabled)
                        next.PerformClick();
                };
                timer.Start();
                service.ShowInstallationWizard(null, Engine.CreateContext(loaded), stFile);
            }

            Assert.Equal("installed by the wizard", File.ReadAllText(Path.Combine(_stRoot, "target", "readme.txt")));
            Engine.Uninstall(Engine.GetInstalledPackage(package.Id, new Version(package.Version)));
            Assert.False(File.Exists(Path.Combine(_stRoot, "target", "readme.txt")));
        }

        /// <summary>A letter typed into the wizard's target directory opens the folder dialog; its Cancel ends the edit
        /// without a value (the letter stayed in the cell and was taken as the directory: "The target path has to be an
        /// absolute path.").</summary>
        [Fact]
        public void ACancelledFolderDialogKeepsTheTargetDirectory()
        {
            TestPackage package = new TestPackage(Path.Combine(_stRoot, "pkg")).File("readme.txt", "documents", "$1").WriteManifest();
            string stManifest = Path.Combine(package.Folder, "package.manifest");
            File.WriteAllText(stManifest, File.ReadAllText(stManifest).Replace("<Components>", "<TargetDirectoryDefinitions><TargetDirectoryDefinition>" +
                @"<Id>1</Id><Name>Documents</Name><DefaultValue>C:\Docs</DefaultValue></TargetDirectoryDefinition></TargetDirectoryDefinitions><Components>"));
            string stFile = package.Pack();
            IPackageInstallationContext context;
            using (Stream stream = File.OpenRead(stFile))
                context = Engine.CreateContext(Engine.LoadCompressedPackage(stream));
            IPackageUIService2 service = (IPackageUIService2)ComponentManager.Singleton.CreateInstance(new Guid("{CCCE94F1-FD8D-433a-8BF5-1FD0EF68DDFD}"));
            // Next up to the directories page, where the keys are typed; the dialogs above the wizard are closed (a timer
            // of their own, as a timer's tick does not come again while it runs).
            int nDialogs = 0;
            bool bTyped = false;
            using (Timer closer = new Timer { Interval = 200 })
            using (Timer timer = new Timer { Interval = 200 })
            {
                closer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is InstallationWizardDialog) && f.Modal && f.Visible).ToArray())
                    {
                        nDialogs++;
                        dialog.Close();
                    }
                };
                timer.Tick += (s, e) =>
                {
                    Form wizard = Application.OpenForms.OfType<InstallationWizardDialog>().FirstOrDefault();
                    if (wizard == null || bTyped)
                        return;
                    TreeTableView list = (TreeTableView)All(wizard).Single(c => c.Name == "_directoryList");
                    if (!list.Visible)
                    {
                        All(wizard).OfType<Button>().Single(b => b.Text == "&Next >").PerformClick();
                        return;
                    }
                    bTyped = true;
                    TreeTableCells.Click(list, list.Nodes[0], 0);
                    TreeTableCells.Xdo("type x");
                    TreeTableCells.Xdo("key Return");
                    All(wizard).OfType<Button>().Single(b => b.Text == "Cancel").PerformClick();
                };
                closer.Start();
                timer.Start();
                service.ShowInstallationWizard(null, context, stFile);
            }

            Assert.Equal(1, nDialogs);
            Assert.Equal(@"C:\Docs", context.GetTargetDirectory(1));
        }

        [Fact]
        public void TheStoreLinkOpensTheStorePageAndTheMainWindowStaysUsable()
        {
            // Commands > Package Manager, then the link "Visit the store" of the dialog.
            // Mono's engine-less browsers share one flag that any browser's finalizer clears: earlier tests' browsers
            // are finalized first, so that none clears it while the store page's browser is being set up.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            using (MainFrame frame = new MainFrame())
            {
                SystemInstances.Engine.Frame = frame;
                frame.Show();
                bool bClicked = false, bStillOpen = false;
                Timer timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.OfType<PackageManagerDialog>().FirstOrDefault();
                    if (dialog == null || !dialog.Visible)
                        return;
                    if (bClicked)
                    {
                        bStillOpen = true;
                        dialog.Close();
                        return;
                    }
                    bClicked = true;
                    LinkLabel store = (LinkLabel)dialog.Controls.Find("_storeLinkLabel", true).Single();
                    typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(store, new object[] { new LinkLabelLinkClickedEventArgs(store.Links[0]) });
                };
                timer.Start();
                try
                {
                    ((ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{7D20F8E2-A557-47ff-ABAB-70D417887AC3}"))).ExecuteBatch(new string[0]);
                    EditorFrame.Pump();
                }
                finally
                {
                    timer.Dispose();
                    SystemInstances.Engine.Frame = null;
                }

                Assert.True(bClicked);
                Assert.False(bStillOpen);
                Assert.True(frame.Enabled);
                Assert.Single(frame.GetViews(new Guid("{AAECD93A-58FE-42E2-A645-87334610EA34}")));
            }
        }

        /// <summary>Remind later on a rating reminder a month overdue asks again in 14 days from today (the days
        /// were added to the old date, which was still past: the prompt came again at the next start).</summary>
        [Fact]
        public void RemindLaterOnAnOverdueRatingReminderAsksAgainInTwoWeeks()
        {
            OptionHelper.ReminderDate = DateTime.Now.AddDays(-30);
            try
            {
                RatingDialog dialog = new RatingDialog("Package", "SKU", true);
                typeof(RatingDialog).GetMethod("_rememberLaterButton_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(dialog, new object[] { dialog, EventArgs.Empty });
                Assert.True(OptionHelper.ReminderDate > DateTime.Now.AddDays(13));
            }
            finally
            {
                OptionHelper.ReminderDate = DateTime.MaxValue;
            }
        }

        [Fact]
        public void ThePackageManagerIsTheBatchCommandInstallationPackagemanager()
        {
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{7D20F8E2-A557-47ff-ABAB-70D417887AC3}"));

            Assert.IsType<PackageManagerCommand>(command);
            Assert.Equal(new[] { "installation", "packagemanager" }, ((IStandardCommand)command).BatchCommand);
            // Without a main frame the batch run refuses to open the dialog.
            Assert.ThrowsAny<Exception>(() => ((IStandardCommand)command).ExecuteBatch(new string[] { "extra" }));
        }
    }
}
