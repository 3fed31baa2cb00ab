using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Licensing;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 108: the licence check at start (031's reporter, the missing-licence dialog, the
    /// component manager) and the update-licenses wizard. No dongle is ever found here.
    /// </summary>
    public class Part108_CodeMeter
    {
        private static ILicensingInitializationReporter CreateReporter()
        {
            Type type = Assembly.Load("ElreVia").GetType("PELTELOR.ElreVia.Main.LicensingInitializationReporter", true);
            return (ILicensingInitializationReporter)Activator.CreateInstance(type, true);
        }

        private static IEnumerable<T> FindAll<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    yield return (T)c;
                foreach (T t in FindAll<T>(c))
                    yield return t;
            }
        }

        /// <summary>
        /// Runs act on the first shown form of type T once the message loop of this thread runs
        /// (e.g. in ShowDialog). A dialog that act leaves open is closed with "load anyway", so
        /// that the reporter never ends the process.
        /// </summary>
        private static void WhenShown<T>(Action<T> act) where T : Form
        {
            Timer timer = new Timer { Interval = 100 };
            int nTicks = 0;
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null && ++nTicks < 100)
                    return;
                timer.Stop();
                timer.Dispose();
                if (form == null)
                    return;
                try
                {
                    act(form);
                }
                finally
                {
                    if (form.Visible && form.DialogResult == DialogResult.None)
                        FindAll<Button>(form).First(b => b.Name == "_continueButton").PerformClick();
                }
            };
            timer.Start();
        }

        private static string[] ListedRows(Form dialog)
        {
            return FindAll<ListView>(dialog).SelectMany(l => l.Items.Cast<ListViewItem>())
                .Select(i => string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text.Trim()))).ToArray();
        }

        /// <summary>
        /// Loads the plug-ins of the profiles again with 031's reporter, the test assembly listed
        /// with licence data in a profile of its own; the dialog's button named stButton is pressed.
        /// </summary>
        private static string[] StartWithLicensedPlugIn(string stButton)
        {
            string stProfile = Path.Combine(Platform.BinFolder, "Profiles", "Part108Licensed.profile");
            File.WriteAllText(stProfile, "Program.Tests | CodeMeter;6000105;800101;Firm;Product\n");
            string[] rows = null;
            try
            {
                WhenShown<MissingLicenseDialog>(dlg =>
                {
                    rows = ListedRows(dlg);
                    FindAll<Button>(dlg).First(b => b.Name == stButton).PerformClick();
                });
                bool bExit;
                ComponentManager.Singleton.InitializePlugInCache(null, CreateReporter(), out bExit);
                Assert.False(bExit);
            }
            finally
            {
                File.Delete(stProfile);
            }
            return rows;
        }

        private static bool IsPlugInLoaded(string stAssemblyName)
        {
            PlugInCache cache = ComponentManager.Singleton.PlugInCache;
            return cache.GetPlugInsFast().SelectMany(g => cache.GetPlugInVersionsFast(g).Select(v => cache.GetPlugInInformation(new PlugInName(g, v))))
                .Any(i => i.AssemblyName == stAssemblyName);
        }

        [Fact]
        public void LicensedPlugInIsRefusedListedAndThenLoadedAnywayOrDisabled()
        {
            Platform.Start();

            // "Load anyway": the dialog lists the plug-in, which is loaded.
            string[] rows = StartWithLicensedPlugIn("_continueButton");
            Assert.NotNull(rows);
            Assert.Single(rows);
            Assert.StartsWith("Program.Tests", rows[0]);
            Assert.True(IsPlugInLoaded("Program.Tests"));

            // "Disable": the plug-in is refused again and kept out.
            rows = StartWithLicensedPlugIn("_retryButton");
            Assert.Single(rows);
            Assert.False(IsPlugInLoaded("Program.Tests"));
        }

        [Fact]
        public void ProgramWithoutUiEndsAndNamesTheMissingLicence()
        {
            string stProfile = Path.Combine(Platform.BinFolder, "Profiles", "Part108Licensed.profile");
            File.WriteAllText(stProfile, "PELTELOR.ElreVia.CodeMeter | CodeMeter;6000105;800101;Firm;Product;AllowNetwork\n");
            try
            {
                Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard");
                Assert.Equal(1, run.ExitCode);
                Assert.Contains("firm code 6000105, product code 800101", run.Error);
            }
            finally
            {
                File.Delete(stProfile);
            }
        }

        [Fact]
        public void LicenceDataOfAnotherProtectionOrUnreadableCountsAsUnlicensed()
        {
            ILicensingInitializationReporter reporter = CreateReporter();
            ConstructorInfo ctor = typeof(PlugInInformation).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic).Single();
            Func<string[], PlugInInformation> info = data => (PlugInInformation)ctor.Invoke(new object[] { typeof(Part108_CodeMeter).Assembly, data });

            Assert.False(reporter.CheckLicense(info(new[] { "CodeMeter", "6000105", "800101" })));
            Assert.False(reporter.CheckLicense(info(new[] { "OtherKey", "6000105", "800101" })));
            Assert.False(reporter.CheckLicense(info(new[] { "CodeMeter", "not a number" })));
            Assert.Throws<ArgumentNullException>(() => reporter.CheckLicense(null));
        }

        [Fact]
        public void ClosingTheDialogWithoutAButtonMeansExit()
        {
            using (MissingLicenseDialog dlg = new MissingLicenseDialog())
            {
                dlg.Initialize(new[] { new RequiredLicenseInfo(1, 2, "A", "B", "C", "Firm", "Product", false) });
                WhenShown<MissingLicenseDialog>(d => d.Close());
                dlg.ShowDialog();
                Assert.Equal(MissingLicenseDialogResult.Exit, dlg.Result);
            }
        }

        [Fact]
        public void UpdateLicensesWizardOffersTheServersAndVendorsOfTheLicences()
        {
            LicenseInfo a = new LicenseInfo("L1", "Vendor A", null, 10, 1, 0, LicenseState.Active) { ActivationUrl = "https://a.example/" };
            LicenseInfo a2 = new LicenseInfo("L2", "Vendor A", null, 11, 2, 0, LicenseState.Inactive) { ActivationUrl = "https://other.example/" };
            LicenseInfo b = new LicenseInfo("L3", "Vendor B", null, 20, 3, 0, LicenseState.Missing);
            using (UpdateLicensesWizardDialog wizard = new UpdateLicensesWizardDialog())
            {
                Assert.Throws<ArgumentNullException>(() => wizard.Initialize(null, null));
                wizard.Initialize(new ILicenseInfo[] { a, a2, b }, new CodeMeterDongleInfo(3, 1234567, false));
                wizard.Show();
                Application.DoEvents();

                // The first visible page is the choice of what to do.
                Assert.True(FindAll<WizardPage>(wizard).Single(p => p.Name == "_whatToDoPage").Visible);
                // Servers: only companies with a URL, the first URL of a company wins.
                ComboBox servers = FindAll<ComboBox>(wizard).Single(c => c.Name == "_licenseServerComboBox");
                Assert.Equal(new[] { "Vendor A (https://a.example/)" }, servers.Items.Cast<object>().Select(o => o.ToString()));
                // Vendors: each company once, with the firm code of its first licence.
                ComboBox vendors = FindAll<ComboBox>(wizard).Single(c => c.Name == "_vendorComboBox");
                Assert.Equal(new[] { "Vendor A (Firm Code=10)", "Vendor B (Firm Code=20)" }, vendors.Items.Cast<object>().Select(o => o.ToString()));

                // "Request a license" leads from the first page to the request page.
                FindAll<RadioButton>(wizard).Single(r => r.Name == "_requestLicenseRadioButton").Checked = true;
                FindAll<Button>(wizard).Single(btn => btn.Text == "&Next >").PerformClick();
                Assert.True(FindAll<WizardPage>(wizard).Single(p => p.Name == "_requestPage").Visible);
                wizard.Close();
            }
        }
    }
}
