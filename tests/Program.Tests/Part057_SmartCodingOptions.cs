using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 057, the Smart coding page of Tools > Options: its switches are stored in the environment
    /// (machine) options, which the program saves at its end and reads at its next start.
    /// </summary>
    public class Part057_SmartCodingOptions
    {
        private const string SUB_KEY = "{24F0D403-55B9-41af-A07F-8C46BDAEEF8E}";

        /// <summary>Opens Tools > Options at the Smart coding page; handler works on the page's check boxes.</summary>
        private static void OnSmartCodingPage(Action<Func<string, CheckBox>> handler)
        {
            using (OptionsDialog dialog = new OptionsDialog())
            {
                int index = dialog.Editors.Select(e => e.Name).ToList().IndexOf("Smart coding");
                Assert.True(index >= 0, "Smart coding is listed");
                dialog.Show();
                dialog.ShowEditor(index);
                Application.DoEvents();
                handler(stName => (CheckBox)dialog.Controls.Find(stName, true).Single());
                ((Button)dialog.AcceptButton).PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void AutoDeclareTurnedOff_StaysOffAfterARestart()
        {
            Platform.Start();
            string stOldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string stConfig = Path.Combine(Path.GetTempPath(), "part057-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", stConfig);
            IOptionKey environment = SystemInstances.OptionStorage.GetRootKey(OptionRoot.Environment);
            try
            {
                OnSmartCodingPage(box =>
                {
                    box("_enableAutoDeclareCheckBox").Checked = false;
                    box("_enableIntelliSenseCheckBox").Checked = false;
                    Assert.False(box("_enableCoolIntelliSenseCheckBox").Enabled);
                });
                Assert.Equal(false, environment.OpenSubKey(SUB_KEY)["EnableAutoDeclare"]);

                // Saved as the program saves its machine options at its end (beside the user's); the
                // program's next start reads them and saves them again at its end.
                string stFile = Path.Combine(Path.GetDirectoryName(((IEngine7)SystemInstances.Engine).GetUserOptionFilePath(Environment.UserName)), "Machine.opt");
                Directory.CreateDirectory(Path.GetDirectoryName(stFile));
                using (FileStream stream = File.Create(stFile))
                    SystemInstances.OptionStorage.Save(OptionRoot.Environment, stream);
                environment.DeleteSubKey(SUB_KEY);
                Platform.Run run = Platform.RunProgram(120000, "--noUI", "--profile=\"Standard\"");
                Assert.True(run.ExitCode == 0, run.Output + run.Error);

                // A start with the saved options shows the switch off.
                using (FileStream stream = File.OpenRead(stFile))
                    ((IOptionStorage2)SystemInstances.OptionStorage).Load(OptionRoot.Environment, stream);
                OnSmartCodingPage(box =>
                {
                    Assert.False(box("_enableAutoDeclareCheckBox").Checked);
                    Assert.True(box("_enableAutoFormatCheckBox").Checked);
                });
            }
            finally
            {
                SystemInstances.OptionStorage.GetRootKey(OptionRoot.Environment).DeleteSubKey(SUB_KEY);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", stOldConfig);
                if (Directory.Exists(stConfig))
                    Directory.Delete(stConfig, true);
            }
        }
    }
}
