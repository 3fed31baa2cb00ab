/*
 * Reads user management options for the project from the option storage, below a fixed subkey of
 * the project root key. Each property checks that its value exists with the expected type before
 * casting, and otherwise returns a default: Automatic, null, Guid.Empty or false.
 */
namespace PELTELOR.ElreVia.PropertyView
{
    using PELTELOR;
    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Options;
    using System;
    using System.Runtime.CompilerServices;
    using Utils = Utilities;

    [TypeGuid("{C796178B-2B9F-47D2-AD29-0A5CDFC2AD1A}")]
    internal class OptionsHelperAccessRights : IOptionHelperAccessRights
    {
        /// <summary>
        /// Opens the subkey again on every access; each getter below touches it twice, once in
        /// HasValue and once in the indexer.
        /// </summary>
        private static IOptionKey UserRootKey
        {
            get
            {
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey("{246001F4-279D-43AC-B241-948EB31120E1}");
            }
        }

        /// <summary>
        /// Instance access to the static UseGroupHierarchy option, for callers that use the
        /// interface.
        /// </summary>
        public bool IsGroupHierarchyUsed
        {
            get
            {
                return UseGroupHierarchy;
            }
        }

        private const string SUB_KEY = "{246001F4-279D-43AC-B241-948EB31120E1}";
        private const string POULIBUSERMGMT = "PouLibUserMgmt";
        private const string POULIBUSERMGMT_SPECIFYUSERMGMT = "PouLibUserMgmt_SpecifiyUserMgmt";
        private const string POULIBUSERMGMT_AUTOUSERMGMT = "PouLibUserMgmt_AutoUserMgmt";
        private const string POULIBUSERMGMT_MANAGERGUID = "PouLibUserMgmt_ManagerGuid";
        private const string USEGROUPHIERARCHY = "UseGroupHierarchy";

        /// <summary>
        /// Stored as an int and cast to the enum; Automatic when missing or not an int.
        /// </summary>
        internal static POULibUserMgmtUsage POULibUserMgmtUsage
        {
            get
            {
                if (UserRootKey.HasValue("PouLibUserMgmt", typeof(int)))
                {
                    return (POULibUserMgmtUsage)((int)UserRootKey["PouLibUserMgmt"]);
                }
                return POULibUserMgmtUsage.Automatic;
            }
        }

        /// <summary>
        /// Null when the value is missing or not a string.
        /// </summary>
        internal static string POULibUserMgmtUsageSpecify
        {
            get
            {
                if (UserRootKey.HasValue("PouLibUserMgmt_SpecifiyUserMgmt", typeof(string)))
                {
                    return (string)UserRootKey["PouLibUserMgmt_SpecifiyUserMgmt"];
                }
                return null;
            }
        }

        internal static string POULibUserMgmtUsageAuto
        {
            get
            {
                if (UserRootKey.HasValue("PouLibUserMgmt_AutoUserMgmt", typeof(string)))
                {
                    return (string)UserRootKey["PouLibUserMgmt_AutoUserMgmt"];
                }
                return null;
            }
        }

        /// <summary>
        /// Guid.Empty when the value is missing or not stored as a Guid.
        /// </summary>
        internal static Guid POULibUserMgmtManagerGuid
        {
            get
            {
                if (UserRootKey.HasValue("PouLibUserMgmt_ManagerGuid", typeof(Guid)))
                {
                    return (Guid)UserRootKey["PouLibUserMgmt_ManagerGuid"];
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// False unless a bool value exists and is true.
        /// </summary>
        public static bool UseGroupHierarchy
        {
            get
            {
                return (UserRootKey.HasValue("UseGroupHierarchy", typeof(bool)) && ((bool)UserRootKey["UseGroupHierarchy"]));
            }
        }
    }
}
