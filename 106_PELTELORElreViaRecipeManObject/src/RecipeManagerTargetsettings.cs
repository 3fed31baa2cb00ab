using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Device;
using System.Diagnostics;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This class wraps the targetsettings for the rm
    /// </summary>
    class RecipeManagerTargetsettings
    {
        #region Fields
        /// <summary>
        /// The base key for all RecipeManager Settings
        /// </summary>
        const string PATH_BASE = @"RecipeManager\";
        /// <summary>
        /// Key for the path to store the generated recipes
        /// </summary>
        const string KEY_FILE_PATH = "FilePath";
        /// <summary>
        /// Key for the extension of generated files
        /// </summary>
        const string KEY_FILE_EXTENSION = "FileExtension";
        /// <summary>
        /// Key for the current storage type
        /// </summary>
        const string KEY_STORAGE_TYPE = "StorageType";
        /// <summary>
        /// Key for the token separator
        /// </summary>
        const string KEY_TOKEN_SEPARATOR = "TokenSeparator";
        /// <summary>
        /// Key for the selected columns in the migrators
        /// </summary>
        const string KEY_COLUMN_LIST = "SelectedColumns";
        /// <summary>
        /// Key for the auto save state
        /// </summary>
        const string KEY_AUTO_SAVE_RECIPES = "AutoSaveRecipes";
        /// <summary>
        /// Key for the state if recipes and their variables
        /// will be saved in the plc
        /// </summary>
        const string KEY_RECIPES_IN_PLC = "RecipesInPlc";

        /// <summary>
        /// The wrapped target settings
        /// </summary>
        ITargetSettings m_ts;
        #endregion

        #region Construction
        /// <summary>
        /// Standard ctor
        /// </summary>
        /// <param name="deviceId">The id for the device.</param>
        /// <exception cref="ArgumentNullException">deviceId may not be null</exception>
        public RecipeManagerTargetsettings(IDeviceIdentification deviceId)
        {
            // Only deviceId is checked; m_ts may still be null, and every property below then
            // returns the global option value instead.
            if (deviceId == null) throw new ArgumentNullException("deviceId");

            m_ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceId);
        }
        #endregion

        #region Properties

        /// <summary>
        /// the storage type of the recipes.
        /// </summary>
        public uint StorageType
        {
            get
            {
                // Without device settings the global option applies; with them, the option value
                // is only the default for a missing key.
                if (m_ts == null) return OptionsHelper.StorageType;

                string stKey = GetTargetsupportKey(KEY_STORAGE_TYPE);
                // Target settings hold ints, so the option default is cast to int on the way in
                // and the result back to uint.
                return (uint)m_ts.GetIntValue(stKey, (int)OptionsHelper.StorageType);
            }
        }

        /// <summary>
        /// The current token separator used in the generation.
        /// </summary>
        public string TokenSeparator
        {
            get
            {
                if (m_ts == null) return OptionsHelper.TokenSeparator;

                string stKey = GetTargetsupportKey(KEY_TOKEN_SEPARATOR);
                return m_ts.GetStringValue(stKey, OptionsHelper.TokenSeparator);
            }
        }

        /// <summary>
        /// Indicates if the recipes should be saved immediately after every recipe action.
        /// </summary>
        public bool AutoSaveRecipes
        {
            get
            {
                if (m_ts == null) return OptionsHelper.AutoSaveRecipes;

                string stKey = GetTargetsupportKey(KEY_AUTO_SAVE_RECIPES);
                return m_ts.GetBoolValue(stKey, OptionsHelper.AutoSaveRecipes);
            }
        }

        /// <summary>
        /// The selected columns to be exported by the migrators
        /// </summary>
        public string ColumnList
        {
            get
            {
                if (m_ts == null) return OptionsHelper.ColumnList;

                string stKey = GetTargetsupportKey(KEY_COLUMN_LIST);
                return m_ts.GetStringValue(stKey, OptionsHelper.ColumnList);
            }
        }

        /// <summary>
        /// The last file path used in generation
        /// </summary>
        public string FilePath
        {
            get
            {
                if (m_ts == null) return OptionsHelper.FilePath;

                string stKey = GetTargetsupportKey(KEY_FILE_PATH);
                return m_ts.GetStringValue(stKey, OptionsHelper.FilePath);
            }
        }

        /// <summary>
        /// The default extension for csv files
        /// </summary>
        public string FileExtension
        {
            get
            {
                if (m_ts == null) return OptionsHelper.FileExtension;

                string stKey = GetTargetsupportKey(KEY_FILE_EXTENSION);
                return m_ts.GetStringValue(stKey, OptionsHelper.FileExtension);
            }
        }
        #endregion

        /// <summary>
        /// get access status for recipes and their variables in plc
        /// </summary>
        public bool RecipesInPlc
        {
            get
            {
                // Unlike the other properties, this has no global option: it is true both without
                // device settings and when the key is missing.
                if (m_ts == null) return true;                
                return m_ts.GetBoolValue(GetTargetsupportKey(KEY_RECIPES_IN_PLC), true);
            }
        }

        /// <summary>
        /// get access status RecipesInPlc
        /// </summary>
        public TargetSettingAccess RecipesInPlcAccess
        {
            get
            {
                // Falls back to the enum's zero value when there are no device settings, no
                // section or no such key.
                return GetAccessByKey(KEY_RECIPES_IN_PLC, default(TargetSettingAccess));
            }
        }

        /// <summary>
        /// Returns the access status for a given key
        /// </summary>
        /// <param name="stKey">key to get access from</param>
        /// <param name="defaultVal">default value to use</param>
        /// <returns>access status</returns>
        private TargetSettingAccess GetAccessByKey(string stKey, TargetSettingAccess defaultVal)
        {
            Debug.Assert(stKey != null);
            // Sections are looked up by PATH_BASE including its trailing backslash and settings by
            // the bare key, not by the combined key from GetTargetsupportKey.
            if (m_ts == null || m_ts.Sections[PATH_BASE] == null)
                return defaultVal;

            ITargetSection target = m_ts.Sections[PATH_BASE];
            if (target.Settings[stKey] == null)
                return defaultVal;

            ITargetSetting setting = target.Settings[stKey];
            return setting.Access;
        }
        /// <summary>
        /// Generates a complete recipemanagerkey
        /// e.g. should this be key 'Target'
        /// and base should 'Target/foo/bar/' this will be 'Target/foo/bar/Target'
        /// </summary>
        /// <param name="stKey">the key to add</param>
        /// <returns>the complete key</returns>
        string GetTargetsupportKey(string stKey)
        {
            Debug.Assert(stKey != null);
            // Example: "FilePath" becomes "RecipeManager\FilePath".
            return string.Format("{0}{1}", PATH_BASE, stKey);
        }
    }
}
