/*
 * Tests for the branded frame and the About dialogs, driven through the UI. The OEM customization
 * supplies the product name, the path component and the company, and MainFrame takes its title and
 * icon from it; the About and web commands are found on the Help menu through the type guids of
 * their Tags. RunAbout clicks Help > About, which blocks in a modal dialog, so a 200 ms WinForms
 * timer calls a step delegate from inside that dialog's message loop. The step reads private
 * fields by reflection and posts clicks with BeginInvoke until it returns true. The web command is
 * checked by putting an xdg-open script first on PATH that records its arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 066, the brand-label About box: the OEM customization brands the frame, Help > About
    /// shows the About box, its details link the detailed About with the plug-in list, which is
    /// saved to the file picked in the save dialog.
    /// </summary>
    public class Part066_BrandlabelingAbout
    {
        /// <summary>
        /// These type guids identify the commands through the ICommand object stored in each menu
        /// item's Tag.
        /// </summary>
        private static readonly Guid AboutCommandGuid = new Guid("{A7322206-15EA-4E87-A15D-FF7B814D6A28}");
        private static readonly Guid WebCommandGuid = new Guid("{D0F44879-E125-4F38-AF01-77B8A7C5E8C5}");
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static IOEMCustomization Oem
        {
            get { return ((IEngine3)SystemInstances.Engine).OEMCustomization; }
        }

        /// <summary>
        /// The declaring type is passed explicitly because GetField with NonPublic does not return
        /// private fields of base classes, such as those of CommonDialog and FileDialog.
        /// </summary>
        private static T Field<T>(object owner, Type type, string stName)
        {
            return (T)type.GetField(stName, Private).GetValue(owner);
        }

        private static Form OpenForm(string stTypeName)
        {
            // Only visible forms count, so a dialog that is being closed is not picked up again;
            // returns null when none is open.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == stTypeName && f.Visible);
        }

        /// <summary>
        /// Runs Help > About from the frame's menu; each tick of a timer hands the open dialogs to
        /// step until it returns true. Closes what is left open after 30 s.
        /// </summary>
        private static void RunAbout(Func<bool> step)
        {
            // One stopwatch serves both as the 30 s limit checked inside the tick and as the final
            // assertion.
            Stopwatch watch = Stopwatch.StartNew();
            using (MainFrame frame = new MainFrame())
            using (Timer timer = new Timer { Interval = 200 })
            {
                bool bBusy = false;
                timer.Tick += (s, e) =>
                {
                    // A tick that arrives while step is still running, for example while a click
                    // it made is processing messages, returns at once instead of nesting.
                    if (bBusy)
                        return;
                    bBusy = true;
                    try
                    {
                        // On success or timeout the timer stops, and the detailed dialog is closed
                        // before the About dialog that opened it, which lets the blocked
                        // PerformClick return.
                        if (step() || watch.ElapsedMilliseconds > 30000)
                        {
                            timer.Stop();
                            foreach (string stName in new[] { "DetailedAboutDialog", "AboutDialog" })
                                OpenForm(stName)?.Close();
                        }
                    }
                    finally
                    {
                        bBusy = false;
                    }
                };
                // Searches the direct drop-down items of all menus; First throws if no item
                // carries the About command.
                ToolStripMenuItem about = frame.Menus.SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                    .First(i => i.Tag is ICommand && TypeGuidAttribute.FromType(i.Tag.GetType()).Guid == AboutCommandGuid);
                // The timer must run before the click, since PerformClick does not return until
                // the modal About dialog closes; all ticks run inside that dialog's loop.
                timer.Start();
                about.PerformClick();
                timer.Stop();
            }
            // Reaching 30 s means the timeout, not the step, closed the dialogs.
            Assert.True(watch.ElapsedMilliseconds < 30000, "The About dialogs did not run through in time.");
        }

        private static void ClickDetailsLink(Form about)
        {
            LinkLabel link = Field<LinkLabel>(about, about.GetType(), "detailsLinkLabel");
            // OnLinkClicked is protected; invoking it with the first link raises LinkClicked just
            // as a user's click would.
            typeof(LinkLabel).GetMethod("OnLinkClicked", Private).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        [Fact]
        public void Frame_IsBrandedByTheProvider_AndHelpMenuHoldsAboutAndWeb()
        {
            Platform.Start();
            Assert.StartsWith("ELREVIA", Oem.ProductName);
            Assert.Equal("ElreVia", Oem.ProductPathComponent);
            Assert.Equal("Zallevia AG & Co. KG", Oem.GetStringValue(null, "Company"));
            using (MainFrame frame = new MainFrame())
            {
                Assert.Equal(Oem.ProductName, frame.Text);
                using (System.Drawing.Bitmap icon = frame.Icon.ToBitmap())
                    Assert.Equal(System.Drawing.Color.White.ToArgb(), icon.GetPixel(16, 16).ToArgb());
                ToolStripMenuItem help = frame.Menus.Single(m => m.Text == "Help");
                // Every Help item needs a Tag here; an item without one would make GetType throw.
                List<Guid> commands = help.DropDownItems.OfType<ToolStripMenuItem>().Select(i => TypeGuidAttribute.FromType(i.Tag.GetType()).Guid).ToList();
                Assert.Contains(AboutCommandGuid, commands);
                Assert.Contains(WebCommandGuid, commands);
            }
        }

        [Fact]
        public void HelpAbout_ShowsAboutBox_AndDetailedAboutListsThePlugIns()
        {
            Platform.Start();
            string stProfile = null;
            List<string> components = null;
            string stOs = null;
            RunAbout(() =>
            {
                // The detailed dialog is checked first because the About dialog stays open
                // underneath it. Sequence: About seen, label read and link clicked; detailed seen,
                // data read and dialog closed; About seen again with components set, so the step
                // returns true.
                Form detailed = OpenForm("DetailedAboutDialog");
                if (detailed != null)
                {
                    ListView list = Field<ListView>(detailed, detailed.GetType(), "_listView");
                    // Each row becomes "name|version" from its first two subitems, matching the
                    // string built in the assertion below.
                    components = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text).ToList();
                    stOs = Field<Label>(detailed, detailed.GetType(), "_osVersionLabel2").Text;
                    detailed.Close();
                    return false;
                }
                Form about = OpenForm("AboutDialog");
                if (about == null)
                    return false;
                if (components != null)
                    return true;
                stProfile = Field<Label>(about, about.GetType(), "profileLabel").Text;
                // Posted with BeginInvoke so the modal detailed dialog opens after this tick has
                // ended and bBusy has been cleared.
                about.BeginInvoke((Action)(() => ClickDetailsLink(about)));
                return false;
            });
            Assert.Equal("Standard", stProfile);
            Assert.Equal(Environment.OSVersion.ToString(), stOs);
            // Single also asserts that exactly one version of that plug-in is installed.
            Version version = ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(PlugInGuidOf("Zallevia.Brandlabeling.About")).Single();
            Assert.Contains("Zallevia.Brandlabeling.About|" + version, components);
            Assert.Equal(ComponentManager.Singleton.PlugInCache.GetPlugInsFast().Count(), components.Count);
        }

        private static Guid PlugInGuidOf(string stAssembly)
        {
            // For each plug-in guid, reads the information of its first version and picks the
            // entry with that assembly name; Single throws on no match or several.
            return ComponentManager.Singleton.PlugInCache.GetPlugInsFast()
                .Select(g => ComponentManager.Singleton.PlugInCache.GetPlugInInformation(new PlugInName(g, ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(g).First())))
                .Single(i => i.AssemblyName == stAssembly).Name.Guid;
        }

        [Fact]
        public void DetailedAbout_SavesThePlugInListToTheChosenFile()
        {
            Platform.Start();
            string stFile = Path.Combine(Path.GetTempPath(), "066-versions-" + Guid.NewGuid().ToString("N") + ".txt");
            bool bSaved = false;
            try
            {
                RunAbout(() =>
                {
                    Form detailed = OpenForm("DetailedAboutDialog");
                    if (detailed != null)
                    {
                        SaveFileDialog dialog = Field<SaveFileDialog>(detailed, detailed.GetType(), "_exportFileDialog");
                        // A visible form in CommonDialog's form field is taken to mean the save
                        // dialog is showing. Sequence: About, click link; detailed, click export;
                        // save dialog, type name and save; detailed again with bSaved, close;
                        // About with bSaved, done.
                        Form dialogForm = Field<Form>(dialog, typeof(CommonDialog), "form");
                        if (dialogForm != null && dialogForm.Visible)
                        {
                            // As the user does: type the file name and press Save.
                            Field<ComboBox>(dialog, typeof(FileDialog), "fileNameComboBox").Text = stFile;
                            Field<Button>(dialog, typeof(FileDialog), "openSaveButton").PerformClick();
                            bSaved = true;
                        }
                        else if (bSaved)
                            detailed.Close();
                        else
                            detailed.BeginInvoke((Action)(() => Field<Button>(detailed, detailed.GetType(), "_exportButton").PerformClick()));
                        return false;
                    }
                    Form about = OpenForm("AboutDialog");
                    if (about == null)
                        return false;
                    if (bSaved)
                        return true;
                    about.BeginInvoke((Action)(() => ClickDetailsLink(about)));
                    return false;
                });
                string[] lines = File.ReadAllLines(stFile);
                Assert.Equal(" DETAILED VERSION INFORMATION ", lines[1]);
                string stProfileLine = lines.Single(l => l.StartsWith("Startup profile: "));
                Assert.Equal(81 + "Standard".Length, stProfileLine.Length);
                Assert.EndsWith("... Standard", stProfileLine);
                int nComponents = Array.IndexOf(lines, "Components:");
                string[] plugIns = lines.Skip(nComponents + 3).ToArray();
                Assert.Equal(ComponentManager.Singleton.PlugInCache.GetPlugInsFast().Count(), plugIns.Length);
                Assert.Contains(plugIns, l => l.StartsWith("Zallevia.Brandlabeling.About ....") && l.Length > 81);
            }
            finally
            {
                // File.Delete does not throw when the file was never written, so a failed run
                // still reaches this cleanup.
                File.Delete(stFile);
            }
        }

        [Fact]
        public void WebCommand_HandsTheVendorPageToTheDesktopOpener()
        {
            Platform.Start();
            string stDir = Path.Combine(Path.GetTempPath(), "066-opener-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stDir);
            string stPath = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // A stand-in for the desktop's opener that notes what it was asked to open.
                string stOpened = Path.Combine(stDir, "opened.txt");
                // The script writes all its arguments into opened.txt; chmod makes it executable,
                // and the directory is put first on PATH so it is found before any other xdg-open.
                File.WriteAllText(Path.Combine(stDir, "xdg-open"), "#!/bin/sh\necho \"$@\" > '" + stOpened + "'\n");
                Process.Start("chmod", "+x \"" + Path.Combine(stDir, "xdg-open") + "\"").WaitForExit();
                Environment.SetEnvironmentVariable("PATH", stDir + ":" + stPath);
                ICommand web = (ICommand)ComponentManager.Singleton.CreateInstance(WebCommandGuid);
                web.ExecuteBatch(web.CreateBatchArguments());
                Stopwatch watch = Stopwatch.StartNew();
                // The command may start the opener asynchronously, so the test polls for up to 10
                // s; the extra 100 ms lets the redirect finish writing after the file has been
                // created.
                while (!File.Exists(stOpened) && watch.ElapsedMilliseconds < 10000)
                    System.Threading.Thread.Sleep(50);
                System.Threading.Thread.Sleep(100);
                // The command's Description is the address that was handed to the opener.
                Assert.Equal(web.Description, File.ReadAllText(stOpened).Trim());
                Assert.StartsWith("http://", web.Description);
            }
            finally
            {
                // PATH is restored for the whole process, because SetEnvironmentVariable changed
                // it for every later test.
                Environment.SetEnvironmentVariable("PATH", stPath);
                Directory.Delete(stDir, true);
            }
        }

        [Fact]
        public void WebCommand_TakesNoBatchArguments()
        {
            Platform.Start();
            ICommand web = (ICommand)ComponentManager.Singleton.CreateInstance(WebCommandGuid);
            Assert.Equal("Zallevia on the web", web.Name);
            // ExecuteBatch rejects null and also rejects a single argument, so it accepts only the
            // empty set that CreateBatchArguments gives.
            Assert.Throws<ArgumentNullException>(() => web.ExecuteBatch(null));
            Assert.Throws<BatchTooManyArgumentsException>(() => web.ExecuteBatch(new[] { "x" }));
        }

        [Fact]
        public void OemProvider_AnswersOnlyTheNullSection()
        {
            Platform.Start();
            // Only the null section answers, and key lookup is case-sensitive: "productname" is
            // not found even though "ProductName" is.
            Assert.False(Oem.HasValue("Frame", "ProductName"));
            Assert.Null(Oem.GetValue("Frame", "ProductName"));
            Assert.False(Oem.HasValue(null, "productname"));
            // Each read of "AboutDialog" builds a new Form; neither is shown, so both are disposed
            // here.
            Form first = (Form)Oem.GetValue(null, "AboutDialog");
            Form second = (Form)Oem.GetValue(null, "AboutDialog");
            Assert.NotSame(first, second);
            first.Dispose();
            second.Dispose();
        }
    }
}
