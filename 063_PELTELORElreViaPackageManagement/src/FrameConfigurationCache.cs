/*
 * Caches menu, toolbar, shortcut and view-startup configurations loaded from one frame
 * configuration, so every request for the same profile and call data returns the same object and
 * edits pile up on it. A Load method asks the frame configuration only on the first request for a
 * key, and the matching Save writes back only what a Load put in the cache. Callers must therefore
 * Load before they Save: a Save for a key never loaded does nothing.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Keeps the frame configurations that the items of an installation change, one per profile
    /// (and call data), so that several items change the same loaded configuration and the
    /// finalization saves it once.
    /// </summary>
    internal class FrameConfigurationCache
    {
        /// <summary>
        /// May be null; then every Load returns null and caches nothing, and every Save finds no
        /// entry, so this field is never dereferenced.
        /// </summary>
        private readonly IFrameConfiguration _frameConfiguration;
        /// <summary>
        /// One dictionary per kind, so the same key held by a menu and a toolbar configuration
        /// stays two separate entries.
        /// </summary>
        private readonly Dictionary<string, IMenuConfiguration> _menus = new Dictionary<string, IMenuConfiguration>();
        private readonly Dictionary<string, IToolbarConfiguration> _toolbars = new Dictionary<string, IToolbarConfiguration>();
        private readonly Dictionary<string, IShortcutConfiguration> _shortcuts = new Dictionary<string, IShortcutConfiguration>();
        private readonly Dictionary<string, IViewStartupConfiguration> _viewStartups = new Dictionary<string, IViewStartupConfiguration>();

        internal FrameConfigurationCache(IFrameConfiguration frameConfiguration)
        {
            _frameConfiguration = frameConfiguration;
        }

        internal IFrameConfiguration FrameConfiguration
        {
            get { return _frameConfiguration; }
        }

        /// <summary>
        /// Joins the two parts with "|": ("Main", "x") gives "Main|x". String concatenation turns
        /// null into an empty string, so ("Main", null) and ("Main", "") both give "Main|" and
        /// share one entry.
        /// </summary>
        private static string Key(string stProfile, string stCallData)
        {
            return stProfile + "|" + stCallData;
        }

        internal IMenuConfiguration LoadMenuConfiguration(string stProfile, string stCallData)
        {
            IMenuConfiguration cfg;
            // A null returned by the frame configuration is stored as well, so later requests for
            // that key return null without asking again.
            if (!_menus.TryGetValue(Key(stProfile, stCallData), out cfg) && _frameConfiguration != null)
                _menus[Key(stProfile, stCallData)] = cfg = _frameConfiguration.LoadMenuConfiguration(stProfile, stCallData);
            return cfg;
        }

        internal void SaveMenuConfiguration(string stProfile, string stCallData)
        {
            IMenuConfiguration cfg;
            // The null check skips keys whose cached load returned null.
            if (_menus.TryGetValue(Key(stProfile, stCallData), out cfg) && cfg != null)
                _frameConfiguration.SaveMenuConfiguration(stProfile, stCallData, cfg);
        }

        internal IToolbarConfiguration LoadToolbarConfiguration(string stProfile, string stCallData)
        {
            IToolbarConfiguration cfg;
            if (!_toolbars.TryGetValue(Key(stProfile, stCallData), out cfg) && _frameConfiguration != null)
                _toolbars[Key(stProfile, stCallData)] = cfg = _frameConfiguration.LoadToolbarConfiguration(stProfile, stCallData);
            return cfg;
        }

        internal void SaveToolbarConfiguration(string stProfile, string stCallData)
        {
            IToolbarConfiguration cfg;
            if (_toolbars.TryGetValue(Key(stProfile, stCallData), out cfg) && cfg != null)
                _frameConfiguration.SaveToolbarConfiguration(stProfile, stCallData, cfg);
        }

        internal IShortcutConfiguration LoadShortcutConfiguration(string stProfile, string stCallData)
        {
            IShortcutConfiguration cfg;
            if (!_shortcuts.TryGetValue(Key(stProfile, stCallData), out cfg) && _frameConfiguration != null)
                _shortcuts[Key(stProfile, stCallData)] = cfg = _frameConfiguration.LoadShortcutConfiguration(stProfile, stCallData);
            return cfg;
        }

        internal void SaveShortcutConfiguration(string stProfile, string stCallData)
        {
            IShortcutConfiguration cfg;
            if (_shortcuts.TryGetValue(Key(stProfile, stCallData), out cfg) && cfg != null)
                _frameConfiguration.SaveShortcutConfiguration(stProfile, stCallData, cfg);
        }

        internal IViewStartupConfiguration LoadViewStartupConfiguration(string stProfile)
        {
            IViewStartupConfiguration cfg;
            // View-startup configurations have no call data, so their key is the profile followed
            // by "|".
            if (!_viewStartups.TryGetValue(Key(stProfile, null), out cfg) && _frameConfiguration != null)
                _viewStartups[Key(stProfile, null)] = cfg = _frameConfiguration.LoadViewStartupConfiguration(stProfile);
            return cfg;
        }

        internal void SaveViewStartupConfiguration(string stProfile)
        {
            IViewStartupConfiguration cfg;
            if (_viewStartups.TryGetValue(Key(stProfile, null), out cfg) && cfg != null)
                _frameConfiguration.SaveViewStartupConfiguration(stProfile, cfg);
        }
    }
}
