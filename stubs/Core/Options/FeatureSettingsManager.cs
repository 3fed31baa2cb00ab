// Part of the stand-in for the platform: the feature settings manager. It gathers the feature settings
// that the plug-ins provide (IFeatureSettingProvider) under the ids of their groups; a setting holds its
// provider's default (on where the active profile turns it on) until it is set.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Options
{
    [SystemInterface("PELTELOR.ElreVia.Core.Options.IFeatureSettingsManager")]
    [TypeGuid("{B2D6F1C4-8E3A-4F59-9C27-5A1D0E6B7F83}")]
    public class FeatureSettingsManager : IFeatureSettingsManager
    {
        private Dictionary<string, IFeatureSettingProvider> _providers;
        private readonly Dictionary<string, bool> _values = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        private static string Key(string stGroup, string stName)
        {
            return stGroup + "\\" + stName;
        }

        /// <summary>The providers of the active plug-ins, by group id and setting id.</summary>
        private Dictionary<string, IFeatureSettingProvider> Providers
        {
            get
            {
                if (_providers == null)
                {
                    Dictionary<string, IFeatureSettingProvider> providers = new Dictionary<string, IFeatureSettingProvider>(StringComparer.OrdinalIgnoreCase);
                    foreach (Guid typeGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IFeatureSettingProvider).FullName, null))
                    {
                        IFeatureSettingProvider provider = ComponentManager.Singleton.CreateInstance(typeGuid) as IFeatureSettingProvider;
                        if (provider == null)
                            continue;
                        PlugInName plugIn = null;
                        if (!ComponentManager.Singleton.IsPlugInTypeExisting(provider.GroupProvider, ref plugIn))
                            continue;
                        IFeatureGroupProvider group = ComponentManager.Singleton.CreateInstance(provider.GroupProvider) as IFeatureGroupProvider;
                        if (group != null)
                            providers[Key(group.Id, provider.Id)] = provider;
                    }
                    _providers = providers;
                }
                return _providers;
            }
        }

        public bool GetFeatureSettingValue(string stGroup, string stName, bool bDefault)
        {
            IFeatureSettingProvider provider;
            if (!Providers.TryGetValue(Key(stGroup, stName), out provider))
                return bDefault;
            bool bValue;
            if (!_values.TryGetValue(Key(stGroup, stName), out bValue))
                bValue = provider.DefaultValue || ActiveProfileTurnsOn(Key(stGroup, stName));
            return provider.HookGet(bValue);
        }

        private static bool ActiveProfileTurnsOn(string stKey)
        {
            Profile profile = ComponentManager.Singleton.ActiveProfile;
            return profile != null && profile.Features.Contains(stKey, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Sets a provided feature setting (through its provider's hooks); false where no plug-in provides it.</summary>
        public bool SetFeatureSettingValue(string stGroup, string stName, bool bValue)
        {
            IFeatureSettingProvider provider;
            if (!Providers.TryGetValue(Key(stGroup, stName), out provider))
                return false;
            bValue = provider.HookBeforeSet(bValue);
            _values[Key(stGroup, stName)] = bValue;
            provider.HookAfterSet(bValue);
            return true;
        }
    }
}
