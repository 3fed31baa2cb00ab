// Part of the stand-in for the platform: the TD.SandDock tab control (third-party docking library, not served):
// a plain Windows Forms TabControl whose pages are TD.SandDock.TabPage; SelectedPage(Changed) name its selection.
using System;

namespace TD.SandDock
{
    public enum TabLayout
    {
        Normal,
        ExcelStyle
    }

    public class TabPage : System.Windows.Forms.TabPage
    {
    }

    public class TabControl : System.Windows.Forms.TabControl
    {
        public object Renderer { get; set; }

        public TabLayout TabLayout { get; set; }

        public event EventHandler SelectedPageChanged;

        public TabPage SelectedPage
        {
            get { return SelectedTab as TabPage; }
            set { SelectedTab = value; }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedPageChanged?.Invoke(this, e);
        }
    }
}

namespace TD.SandDock.Rendering
{
    public class WhidbeyRenderer
    {
    }
}
