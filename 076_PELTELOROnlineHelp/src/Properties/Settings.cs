/*
 * Stores the viewer's per-user settings through ApplicationSettingsBase. Each property reads and
 * writes the base indexer under its own name and casts the stored object to the property's type.
 * When nothing has been stored yet, the string in DefaultSettingValue is converted to that type.
 * The shared instance behind Default is the one point of access, so every caller reads and writes
 * the same values.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;

namespace PELTELOR.OnlineHelp.Properties
{
    /// <summary>
    /// The viewer's user settings: window bounds and state, the docking layout, the search history and
    /// the search options. Program saves them when the viewer ends.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to its values is thread-safe, and this
        /// single wrapped instance is the one handed out by Default.
        /// </summary>
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0, 0")]
        public Point WindowPosition
        {
            // The indexer returns object, so each getter unboxes or casts; an empty store yields
            // the default string converted, here Point(0, 0).
            get { return (Point)this["WindowPosition"]; }
            set { this["WindowPosition"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("800, 600")]
        public Size WindowSize
        {
            get { return (Size)this["WindowSize"]; }
            set { this["WindowSize"] = value; }
        }

        /// <summary>
        /// The state is kept as text rather than an enum, with "Normal" until something else is
        /// saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public string WindowState
        {
            get { return (string)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }

        /// <summary>
        /// An empty layout string is the default, so a first run starts with no saved docking
        /// layout.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SandDockLayout
        {
            get { return (string)this["SandDockLayout"]; }
            set { this["SandDockLayout"] = value; }
        }

        /// <summary>
        /// This setting has no DefaultSettingValue, so the getter can return null until a
        /// collection has been assigned and saved.
        /// </summary>
        [UserScopedSetting]
        public StringCollection LookForHistory
        {
            get { return (StringCollection)this["LookForHistory"]; }
            set { this["LookForHistory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SearchInTitlesOnly
        {
            get { return (bool)this["SearchInTitlesOnly"]; }
            set { this["SearchInTitlesOnly"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayPartialMatches
        {
            get { return (bool)this["DisplayPartialMatches"]; }
            set { this["DisplayPartialMatches"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool LimitActive
        {
            get { return (bool)this["LimitActive"]; }
            set { this["LimitActive"] = value; }
        }

        /// <summary>
        /// The default "500" is parsed as a decimal, so LimitCount reads 500 on first use.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public decimal LimitCount
        {
            get { return (decimal)this["LimitCount"]; }
            set { this["LimitCount"] = value; }
        }
    }
}
