/*
 * Runs a version check automatically once the primary project has finished loading and its
 * libraries are loaded, and holds flags that steer how that check behaves. The constructor defers
 * event hookup until all system instances exist. After that, library loader and object manager
 * events set two readiness flags, and whichever arrives second calls CheckVersioning. That method
 * clears both flags, acts on the current VersionUpdateFlags and resets them to USE_NONE, so flags
 * set through SetVersionSelectionMode or SetVersionUpdateFlags apply to one check only. Project
 * saving refreshes the stored profile option.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    [TypeGuid("{D2E1303E-C3E0-443f-B530-274FBF1C7110}")]
    [SystemInterface("PELTELOR.ElreVia.VersionCompatibilityManager.IVersionCompatibilityManager")]
    public class VersionCompatibilityManager : IVersionCompatibilityManager2
    {
        #region static fields
        #region private
        /// <summary>
        /// Readiness flags for the current project; both must be true before a check runs, and
        /// closing the project or running a check clears them.
        /// </summary>
        private bool _bLibrariesLoaded;
        private bool _bProjectLoaded;
        private VersionUpdateFlags _flags;
        #endregion
        #endregion
        #region ctor
        public VersionCompatibilityManager()
        {
            ComponentManager.Singleton.AllSystemInstancesCreated += new EventHandler(OnAllSystemInstancesCreated);
        }
        #endregion

        #region event handler
        /// <summary>
        /// Subscribes only when the services exist and implement ILibraryLoader5 and
        /// IObjectManager6; otherwise no automatic check is ever triggered.
        /// </summary>
        void OnAllSystemInstancesCreated(object sender, EventArgs e)
        {
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILibraryLoader).FullName))
            {
                ILibraryLoader5 loader = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader5;
                if (loader != null)
                    loader.AfterLoadingAllLibraries += new LoadLibrariesEventHandler(OnAfterLoadingAllLibraries);
            }

            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
            {
                if (SystemInstances.ObjectMgr is IObjectManager6)
                {
                    SystemInstances.ObjectMgr.ProjectClosing += new ProjectClosingEventHandler(OnProjectClosing);
                    ((IObjectManager6)SystemInstances.ObjectMgr).ProjectLoadFinished += new ProjectLoadFinishedEventHandler(OnProjectLoadFinished);
                    ((IObjectManager)((IObjectManager6)SystemInstances.ObjectMgr)).ProjectSaving += new ProjectSavingEventHandler(OnProjectSaving);
                }
            }
        }

        /// <summary>
        /// Only saves of the primary project update the stored profile name.
        /// </summary>
        void OnProjectSaving(object sender, ProjectSavingEventArgs e)
        {
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return;
            if (SystemInstances.Engine.Projects.PrimaryProject.Handle != e.ProjectHandle)
                return;

            OptionsHelper.UpdateCurrentProfile();
      }

      /// <summary>
      /// Clears readiness, so a project loaded later does not inherit the closed project's state.
      /// </summary>
      void OnProjectClosing(object sender, ProjectClosingEventArgs e)
      {
        if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return;
        if (SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle)
          {
            _bProjectLoaded = false;
                _bLibrariesLoaded = false;
          }
      }

      /// <summary>
      /// Load events for any project other than the primary one are ignored.
      /// </summary>
      void OnProjectLoadFinished(object sender, ProjectLoadFinishedEventArgs e)
      {
        if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return;
        if (SystemInstances.Engine.Projects.PrimaryProject.Handle ==  e.ProjectHandle)
        {
                _bProjectLoaded = true;
            if(_bLibrariesLoaded && _bProjectLoaded)
                CheckVersioning(e.ProjectHandle);
        }
      }

        /// <summary>
        /// Unlike the project events, this handler does not compare project handles. It marks the
        /// libraries ready and runs the check if the project has already finished loading.
        /// </summary>
        void OnAfterLoadingAllLibraries(object sender, LoadLibrariesEventArgs e)
        {
            _bLibrariesLoaded = true;

            if (_bLibrariesLoaded && _bProjectLoaded)
                CheckVersioning(e.ProjectHandle);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Both flags are cleared first, so the next load must raise both events again before
        /// another check runs.
        /// </summary>
        void CheckVersioning(int nProjectHandle)
        {
            //If the libraries finished loading -> disable this flag
            _bProjectLoaded = false;
            _bLibrariesLoaded = false;

            VersionCompatibilityDialog dlg = null;
            try
            {
                //if the suppress flag is set -> return;
                if ((_flags & VersionUpdateFlags.SUPPRESS_VERSION_COMPATIBILITY_MANAGER) > 0)
                   return;

                // Without a main frame (console mode) no dialog is shown; silent mode still saves.
                bool bWithDialog = SystemInstances.Engine.Frame != null;

                // Default path: the dialog appears only when the stored option asks for a check
                // and a frame exists. Initialize(true) keeps only tabs with updates, and when none
                // remain nothing is shown.
                if (_flags == VersionUpdateFlags.USE_NONE)
                {
                    //Execute the normal procedure and check if the "Check on project load" option is set
                    if (OptionsHelper.CheckForAllUpdatesOnLoad && bWithDialog)
                    {
                        dlg = new VersionCompatibilityDialog();
                        if (dlg.Initialize(true))
                        {
                            dlg.ShowDialog(PELTELOR.ElreVia.Core.SystemInstances.FrameForm);
                        }
                    }
                }
                else
                {
                    dlg = new VersionCompatibilityDialog();

                    // Silent mode applies the newest versions and saves them without showing any
                    // window, even when no frame exists.
                    if ((_flags & VersionUpdateFlags.SILENT_MODE_ONLY) == VersionUpdateFlags.SILENT_MODE_ONLY)
                    {
                        //Silent Mode
                        if (dlg.Initialize(_flags))
                        {
                            dlg.InitControls();
                            dlg.SetAllToNewestVersion(true);
                            dlg.SaveControls();
                        }
                    }
                    else
                    {
                        // Otherwise the newest versions are applied in the controls and the dialog
                        // is shown. OK saves them, while Cancel closes without saving.
                        if (bWithDialog && dlg.Initialize(_flags))
                        {
                            dlg.InitControls();
                            dlg.SetAllToNewestVersion(true);
                            dlg.ShowDialog(PELTELOR.ElreVia.Core.SystemInstances.FrameForm);
                        }
                    }
                }
            }
            finally
            {
                //reset the flags
                _flags = VersionUpdateFlags.USE_NONE;
                // Disposing here covers every path that created a dialog, including one that
                // throws.
                if (dlg != null)
                    dlg.Dispose();
            }
        }
        #endregion        
        #region IVersionCompatibilityManager Members

        /// <summary>
        /// Maps a mode to the update flags for the next check; for example,
        /// UPDATE_DEVICES_SILENT_MODE gives USE_DEVICE_VERSIONS | SILENT_MODE_ONLY. USE_SILENT_MODE
        /// and unknown modes both give USE_NONE, which is the default load-time behaviour.
        /// </summary>
        public void SetVersionSelectionMode(VersionSelectionMode mode)
        {
            switch (mode)
            {
                case VersionSelectionMode.USE_SILENT_MODE:
                    _flags = VersionUpdateFlags.USE_NONE;
                    break;

                case VersionSelectionMode.SUPPRESS_VERSION_COMPATIBILITY_MANAGER:
                    _flags = VersionUpdateFlags.SUPPRESS_VERSION_COMPATIBILITY_MANAGER;
                    break;

                case VersionSelectionMode.ALWAYS_USE_NEWEST_VERSION:
                    _flags = VersionUpdateFlags.ALL;
                    break;

                case VersionSelectionMode.UPDATE_LMM_SILENT_MODE:
                    _flags = VersionUpdateFlags.USE_LMM_VERSIONS | VersionUpdateFlags.SILENT_MODE_ONLY;
                    break;

                case VersionSelectionMode.UPDATE_DEVICES_SILENT_MODE:
                    _flags = VersionUpdateFlags.USE_DEVICE_VERSIONS | VersionUpdateFlags.SILENT_MODE_ONLY;
                    break;

                case VersionSelectionMode.UPDATE_LIBRARIES_SILENT_MODE:
                    _flags = VersionUpdateFlags.USE_LIBRARY_VERSIONS | VersionUpdateFlags.SILENT_MODE_ONLY;
                    break;

                case VersionSelectionMode.UPDATE_VISU_SILENT_MODE:
                    _flags = VersionUpdateFlags.USE_VISU_VERSIONS | VersionUpdateFlags.SILENT_MODE_ONLY;
                    break;

                case VersionSelectionMode.UPDATE_VISU_STYLES_SILENT_MODE:
                    _flags = VersionUpdateFlags.USE_STYLE_VERSIONS | VersionUpdateFlags.SILENT_MODE_ONLY;
                    break;

                default:
                    _flags = VersionUpdateFlags.USE_NONE;
                    break;
            }
        }

        /// <summary>
        /// Stores the flags unchanged; the next CheckVersioning consumes them and resets them.
        /// </summary>
        public void SetVersionUpdateFlags(VersionUpdateFlags flags)
        {
            _flags = flags;
        }
        #endregion
    }
}
