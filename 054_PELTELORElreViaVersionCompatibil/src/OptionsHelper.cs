/*
 * Persists, per user, whether version checks should run when a project loads, and ties that
 * setting to the project's active profile. The stored text is empty while checks are on and holds
 * a profile name once they are turned off, so switching to another profile turns the check back
 * on.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    internal static class OptionsHelper
    {
        #region static fields
        private static readonly string LAST_CHECKED_PROFILE_NAME = "LastCheckedProfileName";
        private static readonly string SUB_KEY = "{9EC2F79B-CAC6-4173-ABE3-6837F53B54DD}";
        #endregion
        #region public methods
        /// <summary>
        /// Reads true when no string is stored, when it is empty, or when it names a profile other
        /// than the current one; for example, stored "A" with current profile "B" gives true.
        /// Setting false records the current profile name.
        /// </summary>
        public static bool CheckForAllUpdatesOnLoad
        {
            get
            {
                if (OptionsHelper.ProjectUserOptionKey.HasValue(LAST_CHECKED_PROFILE_NAME, typeof(string)))
                    {
                        if ((string)OptionsHelper.ProjectUserOptionKey[LAST_CHECKED_PROFILE_NAME] == string.Empty
                            || (string)OptionsHelper.ProjectUserOptionKey[LAST_CHECKED_PROFILE_NAME] != GetCurrentProfileName())
                            return true;
                        return false;
                    }
                return true;
            }
            set 
            {
                if(value)
                {
                    OptionsHelper.ProjectUserOptionKey[LAST_CHECKED_PROFILE_NAME] = string.Empty;
                } else
                {
                    OptionsHelper.ProjectUserOptionKey[LAST_CHECKED_PROFILE_NAME] = OptionsHelper.GetCurrentProfileName();
                }
            }
        }

        /// <summary>
        /// Rewrites a non-empty stored name with the current profile name, so a disabled check
        /// stays disabled for the profile in use; an empty or absent value is left alone.
        /// </summary>
        public static void UpdateCurrentProfile()
        {
            if (OptionsHelper.ProjectUserOptionKey.HasValue(LAST_CHECKED_PROFILE_NAME, typeof(string)))
            {
                if ((string)OptionsHelper.ProjectUserOptionKey[LAST_CHECKED_PROFILE_NAME] != string.Empty)
                {
                    CheckForAllUpdatesOnLoad = false;
                }
            }
        }

        /// <summary>
        /// Yields an empty string when no primary project is open, and falls back to the component
        /// manager's active profile when GetProfile does not return true.
        /// </summary>
        static string GetCurrentProfileName()
        {
            string strActiveProfileName = string.Empty;
            Profile prf = null;
            IProject p = SystemInstances.Engine.Projects.PrimaryProject;

            if (p != null)
            {
                if(p.GetProfile(ref prf, ref strActiveProfileName)!=true)
                 strActiveProfileName = ComponentManager.Singleton.ActiveProfileName;
            }
            return strActiveProfileName;
        }

        static Core.Options.IOptionKey ProjectUserOptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(Core.Options.OptionRoot.CurrentUser).CreateSubKey(SUB_KEY); }
        }
        #endregion
    }
}
