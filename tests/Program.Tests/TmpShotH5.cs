using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using Xunit;
namespace Program.Tests
{
    public class TmpShotH5
    {
        [Fact]
        public void Shot()
        {
            Platform.Start();
            foreach (var g in new[] { "{661FEE33-9787-4975-9672-A21A5E4D3FB2}", "{0A6DAFF5-1070-41c6-BD4E-BC13961A190B}" })
            {
                IObjectFactory f = (IObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(g));
                Control page = f.WizardPage;
                Form form = new Form { ClientSize = page.Size, StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
                form.Controls.Add(page);
                form.Show();
                Application.DoEvents();
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                System.Diagnostics.Process.Start("import", "-window root /tmp/h5_" + g.Substring(1, 8) + ".png").WaitForExit();
                form.Close();
            }
        }
    }
}
