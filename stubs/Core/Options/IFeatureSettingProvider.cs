// Part of the stand-in for the platform: a provider of a feature setting (a switch of a feature, in the group of its group provider).
using System;

namespace PELTELOR.ElreVia.Core.Options
{
    /// <summary>Who sees and changes a feature setting.</summary>
    public enum FeatureSettingAccess
    {
        None,
        Public,
        ReadWrite,
        Advanced
    }

    public interface IFeatureSettingProvider
    {
        /// <summary>The setting's name within its group.</summary>
        string Id { get; }

        /// <summary>The TypeGuid of the IFeatureGroupProvider of the setting's group.</summary>
        Guid GroupProvider { get; }

        string Name { get; }

        string Description { get; }

        bool DefaultValue { get; }

        FeatureSettingAccess Access { get; }

        /// <summary>The value that is set where bValue is to be set.</summary>
        bool HookBeforeSet(bool bValue);

        void HookAfterSet(bool bValue);

        /// <summary>The value that is read where bValue is set.</summary>
        bool HookGet(bool bValue);
    }
}
