using System;
using System.Collections.Generic;
using System.Threading;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// The table of the updates that the store offers for the installed store packages, keyed by
    /// the package id. The store of this installation is not reachable (no store address is
    /// configured), so a search finds no update and the table stays empty.
    /// </summary>
    internal class UpdateManager
    {
        private static UpdateManager s_instance;
        private readonly Dictionary<string, IUpdateInfo> _updates = new Dictionary<string, IUpdateInfo>();
        private Timer _timer;
        private static readonly TimeSpan SEARCH_INTERVAL = TimeSpan.FromHours(24);

        internal static UpdateManager Instance()
        {
            if (s_instance == null)
                s_instance = new UpdateManager();
            return s_instance;
        }

        /// <summary>Searches now and then once a day.</summary>
        internal void StartTimer()
        {
            if (_timer == null)
                _timer = new Timer(state => SearchForNewPackageUpdates(), null, TimeSpan.Zero, SEARCH_INTERVAL);
        }

        internal void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        internal IDictionary<string, IUpdateInfo> GetUpdateDictionary()
        {
            lock (_updates)
                return new Dictionary<string, IUpdateInfo>(_updates);
        }

        internal IDictionary<string, IUpdateInfo> SearchForNewPackageUpdates()
        {
            return GetUpdateDictionary();
        }

        internal IAsyncResult BeginSearchForNewPackageUpdates()
        {
            Func<IDictionary<string, IUpdateInfo>> search = SearchForNewPackageUpdates;
            return search.BeginInvoke(null, search);
        }

        internal IDictionary<string, IUpdateInfo> EndSearchForNewPackageUpdates(IAsyncResult result)
        {
            return ((Func<IDictionary<string, IUpdateInfo>>)result.AsyncState).EndInvoke(result);
        }
    }

    /// <summary>What the store offers for an installed package.</summary>
    internal class UpdateInfo : IUpdateInfo
    {
        internal UpdateInfo(UpdateType type)
        {
            UpdateType = type;
        }

        public UpdateType UpdateType { get; private set; }
        public string Version { get; internal set; }
        public string UpdateURL { get; internal set; }
        public string Info { get; internal set; }
    }

    /// <summary>A plug-in that an installation brought.</summary>
    internal class PluginInfo : IPluginInfo
    {
        public Guid PluginGuid { get; set; }
        public Version PluginVersion { get; set; }
    }

    /// <summary>A library that an installation brought.</summary>
    internal class LibraryInfo : ILibraryInfo
    {
        public string DisplayName { get; set; }
    }
}
