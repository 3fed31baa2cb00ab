using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// helper class to AddUpdatesFromAttribute from the library properties
    /// </summary>
    public class ProfileGlobalUpdatesAttributeHelper
    {
        #region public interface

        /// <param name="stLibTitle">title of library for construction of descriptions</param>
        /// <param name="stLibCompany">vendor of library for construction of descriptions</param>
        /// <param name="versionLib">version of library or plugin for construction of descriptions and verification</param>
        /// <param name="stVisuUpdatesAttribute">value of VisuUpdatesNecessaryChanges library property or null</param>
        /// <param name="stLibUpdatesAttribute">value of LibraryUpdatesNecessaryChanges library property or null</param>
        public void AddUpdatesFromAttribute(string stLibTitle, string stLibCompany, Version versionLib, string stVisuUpdatesAttribute
            , string stLibUpdatesAttribute)
        {
            // Same argument rules as for element updates. The two attribute values themselves may
            // be null or empty.
            if (stLibTitle == null)
            {
                throw new ArgumentNullException("stLibTitle");
            }
            if (stLibTitle.Length == 0)
            {
                throw new ArgumentException("stLibTitle");
            }
            if (stLibCompany == null)
            {
                throw new ArgumentNullException("stLibCompany");
            }
            if (stLibCompany.Length == 0)
            {
                throw new ArgumentException("stLibCompany");
            }
            if (versionLib == null)
            {
                throw new ArgumentNullException("versionLib");
            }
            // Visualization updates are parsed before library updates, so they appear first in
            // ResultingUpdates.
            if (!string.IsNullOrEmpty(stVisuUpdatesAttribute))
            {
                ParseAndAddChangeDescriptions(stVisuUpdatesAttribute, stLibTitle, stLibCompany, versionLib, type: ProfileSwitchUpdaterType.UpdateVisualization);
            }
            if (!string.IsNullOrEmpty(stLibUpdatesAttribute))
            {
                ParseAndAddChangeDescriptions(stLibUpdatesAttribute, stLibTitle, stLibCompany, versionLib, type: ProfileSwitchUpdaterType.UpdateLibraries);
            }
        }

        /// <summary>
        /// Has no null or empty check of its own; callers skip such values. Entries added before a
        /// failing one remain in the list after the throw.
        /// </summary>
        private void ParseAndAddChangeDescriptions(string stAttribute, string stLibTitle, string stLibCompany, Version versionLib, ProfileSwitchUpdaterType type)
        {
            // the entry is composed like NAME:VERSION;NAME2:VERSION2;...
            string[] arrUpdates = stAttribute.Split(new char[] { ';' });
            foreach (String stCurUpdateEntry in arrUpdates)
            {
                String[] arr = stCurUpdateEntry.Split(new char[] { ':' });
                // Also rejects entries with more than one ':' and reports them with the same
                // message.
                if (arr.Length != 2)
                {
                    // invalid format
                    throw new InvalidVisuUpdateAttributeException(Strings.TooFewParameters);
                }
                String stName = arr[0];
                try
                {
                    Version versionChange = new Version(arr[1]);
                    // Example: library version 2.0 with entry "Upd:2.1" throws; "Upd:2.0" is
                    // accepted.
                    if (versionChange > versionLib)
                    {
                        // the profile depends on the library feature introduced in some
                        // version newer than the library itself. Since the library cannot
                        // be newer than the plugin, we have a dependency problem.
                        throw new InvalidVisuUpdateAttributeException(Strings.VersionExceedingLibversion);
                    }
                    m_lstUpdates.Add(new ProfileSwitchGlobalChangeDescription(stName, stLibTitle, stLibCompany, versionChange, type));
                }
                catch (InvalidVisuUpdateAttributeException)
                {
                    // Rethrown as is so it is not wrapped again by the handler below.
                    throw;
                }
                catch (Exception e)
                {
                    throw new InvalidVisuUpdateAttributeException(e);
                }
            }
        }

        /// <summary>
        /// current pending global updatess
        /// </summary>
        public ICollection<ProfileSwitchGlobalChangeDescription> ResultingUpdates
        {
            get
            {
                // Returns the internal list, not a copy.
                return m_lstUpdates;
            }
        }
        #endregion

        private List<ProfileSwitchGlobalChangeDescription> m_lstUpdates = new List<ProfileSwitchGlobalChangeDescription>();
    }
}
