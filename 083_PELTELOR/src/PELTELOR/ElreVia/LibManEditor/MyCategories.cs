/*
 * Registers an options group with the id "library-management" and three boolean feature settings
 * that belong to it. Each setting names the group through FeatureGroupProvider.TypeGuid, which is
 * read from the group class's TypeGuid attribute. All three settings use Advanced access and hooks
 * that pass values through unchanged. Simplified library handling and hiding system libraries
 * default to true, while the repository dialog defaults to false.
 */
using System;

namespace PELTELOR.ElreVia.LibManEditor
{
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{F73F7CC2-7DA4-408f-8590-909EF6039810}")]
    public class FeatureGroupProvider : PELTELOR.ElreVia.Core.Options.IFeatureGroupProvider
    {
        internal static Guid TypeGuid
        {
            get
            {
                // Reflection runs on every access. Index 0 depends on the TypeGuid attribute on
                // this class, and inherit is false, so only attributes declared on this class
                // itself count.
                return ((PELTELOR.ElreVia.Core.Components.TypeGuidAttribute)typeof(FeatureGroupProvider).GetCustomAttributes(typeof(PELTELOR.ElreVia.Core.Components.TypeGuidAttribute), false)[0]).Guid;
            }
        }

        public string Id
        {
            get
            {
                // This is the group's id in the options. AddManagedLibraryDialog2 uses the same
                // text as the name of a target-settings section.
                return "library-management";
            }
        }

        public string Name
        {
            get
            {
                return Strings.FeatureGroupProvider_Name;
            }
        }

        public string Description
        {
            get
            {
                return Strings.FeatureGroupProvider_Description;
            }
        }

    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{37014AEC-A437-4a7c-A710-BB95B230506D}")]
    public class EnableSimplifiedLibraryHandlingFeatureSettingProvider : PELTELOR.ElreVia.Core.Options.IFeatureSettingProvider
    {
        public string Id
        {
            get
            {
                // This id names the setting. Its boolean value defaults to true and passes through
                // the hooks unchanged.
                return "enable-simplified-library-handling";
            }
        }
        public Guid GroupProvider
        {
            get
            {
                // The setting is placed in the "library-management" group through the group
                // provider's type GUID.
                return FeatureGroupProvider.TypeGuid;
            }
        }
        public string Name
        {
            get
            {
                return Strings.EnableSimplifiedLibraryHandlingFeatureSettingProvider_Name;
            }
        }
        public string Description
        {
            get
            {
                return Strings.EnableSimplifiedLibraryHandlingFeatureSettingProvider_Description;
            }
        }
        public bool DefaultValue
        {
            get
            {
                return true;
            }
        }
        public PELTELOR.ElreVia.Core.Options.FeatureSettingAccess Access
        {
            get
            {
                return PELTELOR.ElreVia.Core.Options.FeatureSettingAccess.Advanced;
            }
        }

        /// <summary>
        /// The value is stored unchanged, and nothing runs after a set.
        /// </summary>
        public bool HookBeforeSet(bool bValue)
        {
            return bValue;
        }
        public void HookAfterSet(bool bValue)
        {
        }
        public bool HookGet(bool bValue)
        {
            return bValue;
        }
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{ACF4E0B9-98CC-43ef-864F-5C8241E38669}")]
    public class HideSystemLibrariesFeatureSettingsProvider : PELTELOR.ElreVia.Core.Options.IFeatureSettingProvider
    {
        public string Id
        {
            get
            {
                // This setting also defaults to true and uses the same pass-through hooks and
                // group as the other settings.
                return "hide-system-libraries";
            }
        }
        public Guid GroupProvider
        {
            get
            {
                return FeatureGroupProvider.TypeGuid;
            }
        }
        public string Name
        {
            get
            {
                return Strings.HideSystemLibrariesFeatureSettingsProvider_Name;
            }
        }
        public string Description
        {
            get
            {
                return Strings.HideSystemLibrariesFeatureSettingsProvider_Description;
            }
        }
        public bool DefaultValue
        {
            get
            {
                return true;
            }
        }
        public PELTELOR.ElreVia.Core.Options.FeatureSettingAccess Access
        {
            get
            {
                return PELTELOR.ElreVia.Core.Options.FeatureSettingAccess.Advanced;
            }
        }

        public bool HookBeforeSet(bool bValue)
        {
            return bValue;
        }
        public void HookAfterSet(bool bValue)
        {
        }
        public bool HookGet(bool bValue)
        {
            return bValue;
        }
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{938D4A79-81EC-4a83-8363-AB558A1A1594}")]
    public class EnableRepositoryDialogFeatureSettingsProvider : PELTELOR.ElreVia.Core.Options.IFeatureSettingProvider
    {
        public string Id
        {
            get
            {
                // Unlike the other two settings, this one defaults to false, so it stays off until
                // changed under Advanced access.
                return "enable-repository-dialog";
            }
        }
        public Guid GroupProvider
        {
            get
            {
                return FeatureGroupProvider.TypeGuid;
            }
        }
        public string Name
        {
            get
            {
                return Strings.EnableRepositoryDialogFeatureSettingsProvider_Name;
            }
        }
        public string Description
        {
            get
            {
                return Strings.EnableRepositoryDialogFeatureSettingsProvider_Description;
            }
        }
        public bool DefaultValue
        {
            get
            {
                return false;
            }
        }
        public PELTELOR.ElreVia.Core.Options.FeatureSettingAccess Access
        {
            get
            {
                return PELTELOR.ElreVia.Core.Options.FeatureSettingAccess.Advanced;
            }
        }

        public bool HookBeforeSet(bool bValue)
        {
            return bValue;
        }
        public void HookAfterSet(bool bValue)
        {
        }
        /// <summary>
        /// Reads return the stored value unchanged.
        /// </summary>
        public bool HookGet(bool bValue)
        {
            return bValue;
        }
    }

}
