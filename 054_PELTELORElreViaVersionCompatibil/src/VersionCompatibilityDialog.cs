/*
 * Hosts one tab per version selection provider and lets the user review and apply newer versions.
 * Providers come from a fixed list of standard GUIDs plus any other plug-in type implementing
 * IVersionSelectionControlProvider. One of the Initialize overloads must run first. The bool
 * overload builds tabs for all providers and can keep only those with updates, while the flags
 * overload picks providers by flag and keeps only tabs with updates. Both call InitControls when
 * at least one tab exists; SetAllToNewestVersion and SaveControls then walk the same tab pages,
 * and the OK button saves before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    [AssociatedOnlineHelpTopic("core.filecommands.file.chm::/open_project.htm")]
    public partial class VersionCompatibilityDialog : Form
    {
        #region static fields
        /// <summary>
        /// Creation GUIDs of the standard providers; LoadVersionSelectionProviders uses them to
        /// keep these out of the custom list.
        /// </summary>
        readonly Guid GUID_LMM_PROVIDER = new Guid("{EFE8711E-64CA-49f5-A5C6-E1D63279FB43}");
        readonly Guid GUID_LIB_PROVIDER = new Guid("{D2961266-D6B7-4363-B1A5-3314FA2E798C}");
        readonly Guid GUID_VISU_PROVIDER = new Guid("{831DA52E-2A1B-4aa1-A5B6-080304B3C909}");
        readonly Guid GUID_DEVICE_PROVIDER = new Guid("{FBD3A229-80C9-480f-B153-DEC4ABB6A898}");
        readonly Guid GUID_VISUSTYLES_PROVIDER = new Guid("{A1219DD4-CA62-4f4d-9DDC-4830129EC680}");
        #endregion
        #region locals
        /// <summary>
        /// Set only by the bool Initialize overload; it stays false on the flags path, so
        /// InitControls saves all editors there too.
        /// </summary>
        private bool _bAutomaticCheck;
        #endregion
        #region ctor
        public VersionCompatibilityDialog()
        {
            InitializeComponent();
        }
        #endregion
        #region members
        /// <summary>
        /// Added to _panel only when at least one tab page survives initialisation.
        /// </summary>
        TabControl _tabs = new TabControl();
        List<Guid> _standardProviderGuids = new List<Guid>();
        /// <summary>
        /// Instances of plug-in providers that are not in the standard list.
        /// </summary>
        List<IVersionSelectionControlProvider> _customProviders = new List<IVersionSelectionControlProvider>();
        #endregion
        #region private methods

        /// <summary>
        /// Fills the standard GUID list, then creates an instance of every other cached plug-in
        /// type implementing IVersionSelectionControlProvider. A type whose creation throws is
        /// skipped without any message.
        /// </summary>
        void LoadVersionSelectionProviders()
        {
            _standardProviderGuids.Add(GUID_LIB_PROVIDER);
            _standardProviderGuids.Add(GUID_LMM_PROVIDER);
            _standardProviderGuids.Add(GUID_DEVICE_PROVIDER);
            _standardProviderGuids.Add(GUID_VISU_PROVIDER);
            _standardProviderGuids.Add(GUID_VISUSTYLES_PROVIDER);
            

            IEnumerable<Guid> iProviders = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IVersionSelectionControlProvider).FullName, (VersionConstraint)null);
            foreach (Guid guidUndoManager in iProviders)
            {
                    try
                    {
                        // Standard providers are excluded here because the Initialize overloads
                        // create them separately by GUID.
                        if (!_standardProviderGuids.Contains(guidUndoManager))
                            _customProviders.Add(ComponentManager.Singleton.CreateInstance(guidUndoManager) as IVersionSelectionControlProvider);
                    }
                    catch { }
            }
        }

        /// <summary>
        /// Used for flag-driven checks. Each USE_* flag adds its matching standard provider and
        /// ticks the check-on-load box, and USE_EXTENSIONS adds all custom providers. Only controls
        /// that report NewVersionAvailable(true) get a tab. Returns whether any tab was added; for
        /// example, USE_LMM_VERSIONS | SILENT_MODE_ONLY yields at most one tab and suppresses error
        /// messages.
        /// </summary>
        internal bool Initialize(VersionUpdateFlags flags)
        {
            // Starts unticked and ends ticked when any provider flag is set; SaveControls later
            // writes this value to the options.
            _cbCheckForUpdatesOnLoad.Checked = false;
            bool bUpdatesAvailable = false;
            LoadVersionSelectionProviders();
            List<IVersionSelectionControlProvider> liProviders = new List<IVersionSelectionControlProvider>();
            // Each provider is created in its own try block, so one failed creation does not stop
            // the others.
            try
            {
                if ((flags & VersionUpdateFlags.USE_LMM_VERSIONS) == VersionUpdateFlags.USE_LMM_VERSIONS)
                {
                    liProviders.Add(ComponentManager.Singleton.CreateInstance(GUID_LMM_PROVIDER) as IVersionSelectionControlProvider);
                    _cbCheckForUpdatesOnLoad.Checked = true;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Failed to create the LMM Version Selection Control: " + e.Message);
            }

            try
            {
                if ((flags & VersionUpdateFlags.USE_LIBRARY_VERSIONS) == VersionUpdateFlags.USE_LIBRARY_VERSIONS)
                {
                    liProviders.Add(ComponentManager.Singleton.CreateInstance(GUID_LIB_PROVIDER) as IVersionSelectionControlProvider);
                    _cbCheckForUpdatesOnLoad.Checked = true;
                }
            }
            catch
            { }

            try
            {
                if ((flags & VersionUpdateFlags.USE_VISU_VERSIONS) == VersionUpdateFlags.USE_VISU_VERSIONS)
                {
                    liProviders.Add(ComponentManager.Singleton.CreateInstance(GUID_VISU_PROVIDER) as IVersionSelectionControlProvider);
                    _cbCheckForUpdatesOnLoad.Checked = true;
                }
            }
            catch
            { }

            try
            {
                if ((flags & VersionUpdateFlags.USE_STYLE_VERSIONS) == VersionUpdateFlags.USE_STYLE_VERSIONS)
                {
                    liProviders.Add(ComponentManager.Singleton.CreateInstance(GUID_VISUSTYLES_PROVIDER) as IVersionSelectionControlProvider);
                    _cbCheckForUpdatesOnLoad.Checked = true;
                }
            }
            catch
            { }

            try
            {
                if ((flags & VersionUpdateFlags.USE_DEVICE_VERSIONS) == VersionUpdateFlags.USE_DEVICE_VERSIONS)
                {
                    liProviders.Add(ComponentManager.Singleton.CreateInstance(GUID_DEVICE_PROVIDER) as IVersionSelectionControlProvider);
                    _cbCheckForUpdatesOnLoad.Checked = true;
                }
            }
            catch
            { }

            if ((flags & VersionUpdateFlags.USE_EXTENSIONS) == VersionUpdateFlags.USE_EXTENSIONS)
            {
                liProviders.AddRange(_customProviders);
                _cbCheckForUpdatesOnLoad.Checked = true;
            }


            foreach (IVersionSelectionControlProvider provider in liProviders)
            {
                try
                {
                    // A control that does not implement IVersionSelectionControl gets no tab.
                    IVersionSelectionControl control = provider.GetControl() as IVersionSelectionControl;

                    if (control != null)
                    {
                        //Only show available updates
                        if (control.NewVersionAvailable(true))
                        {
                            TabPage tb = new TabPage(provider.ProviderName);
                            tb.Controls.Add((Control)control);
                            _tabs.TabPages.Add(tb);
                            bUpdatesAvailable = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors reach the user unless SILENT_MODE_ONLY is set; in silent mode the
                    // provider is simply left out.
                    if ((flags & VersionUpdateFlags.SILENT_MODE_ONLY) != VersionUpdateFlags.SILENT_MODE_ONLY)
                    {
                        string strError = string.Format(Strings.ErrorProviderInitFailed, provider.ProviderName);
                        SystemInstances.Engine.MessageService.Error(strError + " " + ex.Message);
                    }
                }
            }

            // InitControls runs only when tabs exist, so controls are never initialised for an
            // empty dialog.
            if (bUpdatesAvailable)
            {
                _tabs.Dock = DockStyle.Fill;
                _panel.Controls.Add(_tabs);

                InitControls();
            }


            return bUpdatesAvailable;
        }

        /// <summary>
        /// Used by the menu command with false and by the load-time check with true. The checkbox
        /// mirrors the stored option. Every standard and custom provider gets a tab first, and with
        /// bAutomaticCheck only the tabs whose first control reports a new version are kept.
        /// Returns false when no tab remains, and CheckVersioning then shows nothing.
        /// </summary>
        public bool Initialize(bool bAutomaticCheck)
        {
            _bAutomaticCheck = bAutomaticCheck;
            _cbCheckForUpdatesOnLoad.Checked = OptionsHelper.CheckForAllUpdatesOnLoad;
            List<TabPage> liTabs = new List<TabPage>();

            LoadVersionSelectionProviders();
            foreach (Guid guidSingleSelectionProvider in _standardProviderGuids)
            {
                try
                {
                    // A GUID whose instance is missing or is not a provider yields null and no
                    // tab; exceptions here are only written to debug output.
                    IVersionSelectionControlProvider provider = ComponentManager.Singleton.CreateInstance(guidSingleSelectionProvider) as IVersionSelectionControlProvider;
                    if (provider != null)
                    {
                        TabPage tb = new TabPage(provider.ProviderName);
                        tb.Controls.Add(provider.GetControl());

                        liTabs.Add(tb);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine("Failed to create version provider " + guidSingleSelectionProvider.ToString() + ": " + e.Message);
                }
            }

            // Unlike failures of standard providers, failures of custom providers are reported to
            // the user.
            foreach (IVersionSelectionControlProvider provider in _customProviders)
            {
                try
                {
                    TabPage tb = new TabPage(provider.ProviderName);
                    tb.Controls.Add(provider.GetControl());

                    liTabs.Add(tb);
                }
                catch (Exception e)
                {
                    string strError = string.Format(Strings.ErrorProviderInitFailed, provider.ProviderName);
                    SystemInstances.Engine.MessageService.Error(strError + " " + e.Message);
                }
            }

            if (bAutomaticCheck)
            {
                //Only show the pages where updates are available
                foreach (TabPage tb in liTabs)
                {
                    // A tab is kept only if its first control implements IVersionSelectionControl
                    // and reports a new version.
                    if (tb.Controls.Count > 0 && tb.Controls[0] is IVersionSelectionControl && ((IVersionSelectionControl)tb.Controls[0]).NewVersionAvailable(true))
                        _tabs.TabPages.Add(tb);
                }
            }
            else
            {
                // Manual mode keeps every tab, including those without updates.
                foreach (TabPage tb in liTabs)
                    _tabs.TabPages.Add(tb);
            }

            if(_tabs.TabPages.Count>0)
            {
                _tabs.Dock = DockStyle.Fill;
                _panel.Controls.Add(_tabs);

                InitControls();

                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// In manual mode all open editors are saved via SaveAllEditors(true) before each control's
        /// Initialize runs; in automatic mode that step is skipped.
        /// </summary>
        internal void InitControls()
        {
            if (!_bAutomaticCheck)
            {
                SystemInstances.Engine.EditorManager.SaveAllEditors(true);
            }
            foreach (TabPage tb in _tabs.TabPages)
            {
                foreach (Control ctrl in tb.Controls)
                {
                    if (ctrl is IVersionSelectionControl)
                        ((IVersionSelectionControl)ctrl).Initialize();
                }
            }
        }

        /// <summary>
        /// Disables every input during the save, so no second action can start before Close; the
        /// wait cursor is reset before the dialog closes.
        /// </summary>
        private void _okButton_Click(object sender, EventArgs e)
        {
            _okButton.Enabled = false;
            _cancelButton.Enabled = false;
            _btSetAllToNewestVersion.Enabled = false;
            _cbCheckForUpdatesOnLoad.Enabled = false;
            _panel.Enabled = false;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            SaveControls();

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            Close();
        }

        /// <summary>
        /// Stores the check-on-load option, then calls Save on each version selection control. A
        /// failure does not stop the loop: it appends a line "tab text: message" with line breaks
        /// flattened, for example "Libraries: a b" for the message "a\r\nb". A single error box
        /// appears only if the text differs from the initial heading.
        /// </summary>
        internal void SaveControls()
        {
            OptionsHelper.CheckForAllUpdatesOnLoad = _cbCheckForUpdatesOnLoad.Checked;

            string strError = Strings.ErrorSavingTheFollowingItems;
            foreach (TabPage tb in _tabs.TabPages)
            {
                foreach (Control ctrl in tb.Controls)
                {
                    if (ctrl is IVersionSelectionControl)
                    {
                        try
                        {
                            ((IVersionSelectionControl)ctrl).Save();
                        }
                        catch (Exception ex)
                        {
                            strError = strError + "\r\n" + tb.Text + ": " + ex.Message.Replace("\r\n", " ");
                        }
                    }
                }
            }
            if (strError != Strings.ErrorSavingTheFollowingItems)
                SystemInstances.Engine.Frame.MessageService.Error(strError);
        }
        
        private void _cancelButton_Click(object sender, EventArgs e)
        {

            Close();
        }

        private void _btSetAllToNewestVersion_Click(object sender, EventArgs e)
        {
            SetAllToNewestVersion(false);
        }

        /// <summary>
        /// Asks each control to move its items to the newest version and builds a summary grouped
        /// by tab text. A null dictionary means that control changed nothing. With bSilent the
        /// summary goes to debug output instead of an information box.
        /// </summary>
        internal void SetAllToNewestVersion(bool bSilent)
        {
            string strResult = Strings.UsingNewestVersions + "\r\n";
            bool bChanged = false;
            foreach (TabPage tb in _tabs.TabPages)
            {
                foreach (Control ctrl in tb.Controls)
                {
                    if (ctrl is IVersionSelectionControl)
                    {
                        Dictionary<string, string> dicItemToVersion = ((IVersionSelectionControl)ctrl).SetAllItemsToNewestVersion();

                        if (dicItemToVersion != null)
                        {
                            bChanged = true;

                            int nItem = 0;
                            strResult = strResult + "\r\n" + tb.Text + "\r\n  ";
                            foreach (KeyValuePair<string, string> res in dicItemToVersion)
                            {
                                nItem++;

                                // nItem reaches 11 on the first item past ten, so ten pairs are
                                // listed, then "..." is appended and the rest are skipped.
                                if (nItem > 10)
                                {
                                    strResult = strResult + "...\r\n  ";
                                    break;
                                }

                                strResult = strResult + res.Key + " -> " + res.Value + "\r\n  ";
                            }
                        }
                    }
                }
            }

            if (!bSilent)
            {
                if (bChanged)
                {
                    SystemInstances.Engine.Frame.MessageService.Information(strResult);
                }
                else
                {
                    SystemInstances.Engine.Frame.MessageService.Information(Strings.NoChanges);
                }
            }
            else 
            {
                if (bChanged)
                    Debug.Write("[Project Environment] " + strResult + "\r\n");
                else
                    Debug.WriteLine("[Project Environment] " + Strings.NoChanges + "\r\n");
            }
        }
        #endregion
    }
}
