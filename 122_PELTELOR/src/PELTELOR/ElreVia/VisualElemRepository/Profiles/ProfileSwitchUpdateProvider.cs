using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    [TypeGuid("{6CB1CDE1-D5DC-4a3b-9054-21FA756A3FA4}")]
    public class ProfileSwitchUpdateProviders : IVisualizationUpdaterProvider, ILibrariesUpdaterProvider
    {
        #region IVisualizationElementUpdaterProvider Members

        /// <summary>
        /// No element updaters are offered; every request throws.
        /// </summary>
        public IVisualizationElementUpdater CreateElementUpdater(string stUpdaterKey, string stElementTypeName, Version changingVersion)
        {
            throw new Exception("Invalid Updater requested");
        }

        #endregion

        #region IVisualizationUpdaterProvider Members

        /// <summary>
        /// The key must match exactly; any other key returns null.
        /// </summary>
        public IVisualizationUpdater CreateVisualizationUpdater(string stUpdaterKey, Version changingVersion)
        {
            switch (stUpdaterKey)
            {
                case "UpdateLanguageModelForConvertibleLibraries":
                    return new LanguageModelForConvertibleLibrariesUpdater();
            }
            return null;
        }

        #endregion

        #region ILibrariesUpdaterProvider Members

        public ILibrariesUpdater CreateUpdater(string stUpdaterKey, Version changingVersion)
        {
            switch (stUpdaterKey)
            {
                case "UpdateLanguageModelForConvertibleLibraries":
                    return new LibrariesForConvertibleLibrariesUpdated();
            }
            return null;
        }

        #endregion
    }


    public class LibrariesForConvertibleLibrariesUpdated : ILibrariesUpdater
    {
        #region ILibrariesUpdater Members

        public void ChangeToNewerVersion(ILibManObject libmanToUpdate)
        {
            FindAndReplaceVisuDialogsLibrary(libmanToUpdate, false);
        }

        public void ChangeToOlderVersion(ILibManObject libmanToUpdate)
        {
            FindAndReplaceVisuDialogsLibrary(libmanToUpdate, true);
        }

        #endregion

        /// <summary>
        /// Each managed item whose display name parses to the title "VisuDialogs" is checked
        /// against the version test that bAdd33 selects. A matching item is removed and replaced by
        /// a managed reference under the resolver's VisuDialogs display name. Non-managed items and
        /// names that do not parse are left alone.
        /// </summary>
        private void FindAndReplaceVisuDialogsLibrary(ILibManObject lmo, bool bAdd33)
        {
            ILibraryLoader3 ll3 = Common.LibraryLoader3;
            if (ll3 == null)
                throw new Exception("ILibraryLoader3 necessary");

            ILibManItem[] items = lmo.GetAllLibraries(false);
            foreach (ILibManItem libItem in items)
            {
                IManagedLibManItem mitem = libItem as IManagedLibManItem;
                string stTitle, stVersion, stVendor;
                if (mitem != null && ll3.ParseDisplayName(libItem.Name, out stTitle, out stVersion, out stVendor))
                {
                    if (stTitle == "VisuDialogs")
                    {
                        if (  (!bAdd33 && SafeVersionAtLast(stVersion))
                           || ( bAdd33 && SafeVersionLarger33(stVersion)) )
                        {
                            lmo.Remove(libItem);
                            // Fallback name, used when the resolver lookup throws, since that
                            // exception is swallowed.
                            string stNewName = "VisuDialogs, * (System)";
                            try
                            {
                                RepositoryElementsResolver.ILibraryResolver res  = (RepositoryElementsResolver.ILibraryResolver)
                                    ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(RepositoryElementsResolver.ILibraryResolver).FullName);
                                stNewName = res.GetLibraryDisplayName("PELTELOR.ElreVia.VisualObject.VisuDialogs");
                            }
                            catch { }
                            // Passing false leaves the system flag unset on the new reference.
                            LibraryUtils.AddManagedLibrary(lmo, stNewName, false);
                        }
                    }
                }

            }
        }


        private static bool SafeVersionLarger33(string stVersion)
        {
            try
            {
                if (stVersion.Contains("*"))
                    return true;
                Version v = new Version(stVersion);

                return v > new Version(3, 3, 0, 0);
            }
            catch
            {
                return false;
            }
        }
        private static bool SafeVersionAtLast(string stVersion)
        {
            try
            {
                if (stVersion.Contains("*"))
                    return false;
                Version v = new Version(stVersion);
                return v <= new Version(3, 3, 0, 0);
            }
            catch
            {
                return false;
            }
        }
    }



    public class LanguageModelForConvertibleLibrariesUpdater : IVisualizationUpdater
    {
        #region IVisualizationUpdater Members

        /// <summary>
        /// The newer direction throws when the object lacks IVisualObject3, while the older
        /// direction below leaves such objects unchanged.
        /// </summary>
        public void ChangeToNewerVersion(IVisualObject visualizationToUpdate)
        {
            IVisualObject3 sv = visualizationToUpdate as IVisualObject3;
            if (sv == null)
                throw new Exception("IVisualObject3 necessary for new visualization libraries (>= 3.3.0.10)");

            // update from local to major language versioning
            sv.MajorLanguageModelVersion = 1;
        }

        public void ChangeToOlderVersion(IVisualObject visualizationToUpdate)
        {
            IVisualObject3 sv = visualizationToUpdate as IVisualObject3;
            if (sv == null)
                return;

            // reset to local language compatibility
            sv.MajorLanguageModelVersion = 0;
        }

        #endregion
    }
}
