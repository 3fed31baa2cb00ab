// The tab control of the platform's control library (pages with titles, the selected page in bold, tabs on
// top or below), which the resource editor's form names; here over the Windows Forms tab control. It is
// internal to this part: in the platform's namespace it would make TabControl and TabPage ambiguous for
// every file that also uses System.Windows.Forms.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    internal class TabControl : System.Windows.Forms.TabControl, System.ComponentModel.ISupportInitialize
    {
        /// <summary>The designer's batch of property changes (nothing waits for its end here).</summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public TabControl()
        {
            SelectedIndexChanged += (sender, e) => SelectionChanged?.Invoke(this, e);
        }

        /// <summary>Whether the title of the selected page is drawn in bold (the stand-in draws them all alike).</summary>
        public bool BoldSelectedPage { get; set; }

        /// <summary>The IDE look of the pages' area and border (the stand-in keeps the Windows Forms look).</summary>
        public bool IDEPixelArea { get; set; }

        public bool IDEPixelBorder { get; set; }

        /// <summary>Whether the tabs are on top (else at the bottom).</summary>
        public bool PositionTop
        {
            get { return Alignment == TabAlignment.Top; }
            set { Alignment = value ? TabAlignment.Top : TabAlignment.Bottom; }
        }

        /// <summary>The scrolling of the control's area (the pages scroll themselves here).</summary>
        public bool AutoScroll { get; set; }

        public System.Drawing.Size AutoScrollMargin { get; set; }

        public System.Drawing.Size AutoScrollMinSize { get; set; }

        /// <summary>After another page was selected.</summary>
        public event EventHandler SelectionChanged;
    }

    internal class TabPage : System.Windows.Forms.TabPage
    {
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>Whether the page is the selected one of its tab control.</summary>
        public bool Selected
        {
            get { System.Windows.Forms.TabControl tabs = Parent as System.Windows.Forms.TabControl; return tabs != null && tabs.SelectedTab == this; }
            set
            {
                System.Windows.Forms.TabControl tabs = Parent as System.Windows.Forms.TabControl;
                if (value && tabs != null)
                    tabs.SelectedTab = this;
            }
        }
    }
}
