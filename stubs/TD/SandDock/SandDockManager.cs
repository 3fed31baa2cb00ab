// Part of the stand-in for the platform: the TD.SandDock docking manager (third-party docking library,
// not served): the tabbed documents fill the rest of the manager's container as tabs; the dockable
// windows are tabs of the dock containers at its edges. A layout is the list of the open dockable
// windows' GUIDs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace TD.SandDock
{
    public enum WindowOpenMethod
    {
        OnScreen,
        OnScreenSelect,
        OnScreenActivate
    }

    public class SandDockManager : Component
    {
        private Control _container;
        private TabControl _documents;
        internal readonly List<DockableWindow> Windows = new List<DockableWindow>();

        public Control DockSystemContainer
        {
            get { return _container; }
            set { _container = value; }
        }

        public Form OwnerForm { get; set; }

        /// <summary>Unlocks the library with a licence key. The stand-in library needs no licence: it checks
        /// no key, unlocks nothing and makes none.</summary>
        public static void ActivateProduct(string stLicenseKey)
        {
        }

        /// <summary>The tab control of the documents, made in the container on first use.</summary>
        internal TabControl Documents
        {
            get
            {
                if (_documents == null)
                {
                    _documents = new TabControl();
                    _documents.Dock = DockStyle.Fill;
                    _container.Controls.Add(_documents);
                    _documents.BringToFront();
                }
                return _documents;
            }
        }

        /// <summary>The document of the selected tab, or null.</summary>
        public DockControl ActiveTabbedDocument
        {
            get
            {
                if (_documents == null || _documents.SelectedTab == null)
                    return null;
                return _documents.SelectedTab.Controls.OfType<DockControl>().FirstOrDefault();
            }
        }

        /// <summary>The GUIDs of the open dockable windows, separated by ';'.</summary>
        public string GetLayout()
        {
            return string.Join(";", Windows.Where(w => w.IsOpen).Select(w => w.Guid.ToString()));
        }

        /// <summary>Opens the dockable windows that the layout lists and closes the others.</summary>
        public void SetLayout(string stLayout)
        {
            HashSet<Guid> open = new HashSet<Guid>(stLayout.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => new Guid(s)));
            foreach (DockableWindow window in Windows)
            {
                if (open.Contains(window.Guid))
                    window.Open(WindowOpenMethod.OnScreen);
                else
                    window.Close();
            }
        }
    }
}
