/*
 * Reads and writes the visual-style settings in the option storage, opening the keys anew on each
 * access instead of caching them. Repository sources live under the local-machine key as a Base64
 * string holding a binary archive, and ArchiveAsStringWrapper converts it in either direction.
 * Per-GUID view settings, and the style usage settings read by OptionControlUser, live under the
 * user key. Each getter first checks HasValue with the expected type and falls back to a fixed
 * default when the value is missing.
 */
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.Objects;
using System;

namespace PELTELOR.ElreVia.VisualStyles
{
	public static class OptionsHelper
	{
		#region Option key names for stored values
        private const string REPOSITORY_SOURCES = "RepositorySources";
		private const string EXPERT_MODE = "ExpertMode";
		private static readonly string COMPANY_FILTER = "CompanyFilter";
		private const string LOCALIZED_NAMES = "LocalizedNames";
		private const string SUB_KEY = "{5A544FB7-B807-448a-AF2B-E87654D367AB}";

		#endregion

        #region Style
        private const string POULIBSTYLE_USAGE = "PouLibStyleUsage";
        private const string POULIBSTYLE_USAGE_EXPLICITSTYLE = "PouLibStyleUsage_ExplicitStyle";
        private const string POULIBSTYLE_USAGE_AUTOFALLBACKSTYLE = "PouLibStyleUsage_AutoFallbackStyle";
        #endregion

        /// <summary>
        /// Returns null when no string value is stored. Otherwise it deserializes the value and
        /// casts the result, so a stored archive of another type throws InvalidCastException.
        /// </summary>
        internal static RepositorySourceCollection LoadRepositorySources()
        {
            RepositorySourceCollection sources = null;
            if (MachineRootKey.HasValue(REPOSITORY_SOURCES, typeof(string)))
            {
                ArchiveAsStringWrapper asstr = new ArchiveAsStringWrapper((string)MachineRootKey[REPOSITORY_SOURCES]);
                sources = (RepositorySourceCollection)asstr.LoadedObject;
            }
            return sources;
        }

        /// <summary>
        /// Each instance works in one direction. Built from an object, it can only produce
        /// SerializeString; built from a string, it can only produce LoadedObject. The other
        /// property throws InvalidOperationException.
        /// </summary>
        class ArchiveAsStringWrapper
        {
            private IArchivable _objToSave;
            private string _stSerializeString;

            public ArchiveAsStringWrapper(IArchivable objToSave)
            {
                if (objToSave == null)
                    throw new System.ArgumentNullException("objToSave");

                _objToSave = objToSave;
            }

            public ArchiveAsStringWrapper(string stSerialized)
            {
                if (stSerialized == null)
                    throw new System.ArgumentNullException("stSerialized");

                _stSerializeString = stSerialized;
            }

            public IArchivable LoadedObject
            {
                get
                {
                    if (_stSerializeString == null)
                        throw new System.InvalidOperationException("no string for loading assigned");

                    // A string that is not valid Base64 throws FormatException here.
                    byte[] data = System.Convert.FromBase64String(_stSerializeString);
                    // The reader is created through the component manager by its GUID and then
                    // reads from a stream over the decoded bytes.
                    IArchiveReader ar = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
                    ChunkedMemoryStream stream = new ChunkedMemoryStream(data);
                    ar.Initialize(stream);
                    return ar.Load();
                }
            }

            public string SerializeString
            {
                get
                {
                    if (_objToSave == null)
                        throw new System.InvalidOperationException("ob object for saving assigned");

                    IArchiveWriter aw = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
                    ChunkedMemoryStream stream = new ChunkedMemoryStream();
                    // The writer saves into an in-memory stream, and its bytes are then
                    // Base64-encoded so the archive fits in a string option value.
                    aw.Initialize(stream, System.Text.Encoding.UTF8);
                    aw.Save(_objToSave);
                    return System.Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// A null collection makes the wrapper constructor throw ArgumentNullException, so nothing
        /// is written.
        /// </summary>
        internal static void StoreRepositorySources(RepositorySourceCollection sources)
        {
            MachineRootKey[REPOSITORY_SOURCES] = new ArchiveAsStringWrapper(sources).SerializeString;
        }

		#region Get/Set
		/// <summary>
		/// Opens the component's subkey under the local-machine root on every access.
		/// </summary>
		private static IOptionKey MachineRootKey
		{
            get { return PELTELOR.ElreVia.Core.SystemInstances.OptionStorage.GetRootKey(OptionRoot.LocalMachine).CreateSubKey(SUB_KEY); }
		}

		private static IOptionKey UserRootKey
		{
            get { return PELTELOR.ElreVia.Core.SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); }
		}

        /// <summary>
        /// Each view's settings sit in a subkey named by its GUID in braced "B" format.
        /// </summary>
        private static IOptionKey GetOptionKey(System.Guid persistencyKey)
        {
            return UserRootKey.CreateSubKey(SUB_KEY).CreateSubKey(persistencyKey.ToString("B"));
        }

        /// <summary>
        /// Returns false when the value is missing or is not a bool. The key is opened twice, once
        /// for the check and once for the read.
        /// </summary>
        internal static bool GetExpertMode(System.Guid persistencyKey)
        {
            return GetOptionKey(persistencyKey).HasValue(EXPERT_MODE, typeof (bool)) && (bool)GetOptionKey(persistencyKey)[EXPERT_MODE];
        }

        /// <summary>
        /// Defaults to true, so only a stored false turns localized names off.
        /// </summary>
        internal static bool GetDisplayLocalizedNames(System.Guid persistencyKey)
        {
            return !GetOptionKey(persistencyKey).HasValue(LOCALIZED_NAMES, typeof (bool)) || (bool)GetOptionKey(persistencyKey)[LOCALIZED_NAMES];
        }

        /// <summary>
        /// Returns null when no string is stored.
        /// </summary>
        internal static string GetCompanyFilter(System.Guid persistencyKey)
        {
            if (GetOptionKey(persistencyKey).HasValue(COMPANY_FILTER, typeof (string)))
            {
                return (string)GetOptionKey(persistencyKey)[COMPANY_FILTER];
            }
            return null;
        }

        internal static void SetCompanyFilter(System.Guid persistencyKey, string stCompanyFilter)
        {
            GetOptionKey(persistencyKey)[COMPANY_FILTER] = stCompanyFilter;
        }

        internal static void SetExpertMode(System.Guid persistencyKey, bool bExpertMode)
        {
            GetOptionKey(persistencyKey)[EXPERT_MODE] = bExpertMode;
        }

        internal static void SetDisplayLocalizedNames(System.Guid persistenceKey, bool bLocalizedNames)
        {
            GetOptionKey(persistenceKey)[LOCALIZED_NAMES] = bLocalizedNames;
        }

        #region Style
        /// <summary>
        /// Defaults to Automatic when no int is stored. The stored int is cast to the enum without
        /// a range check, so an unknown number comes back as an undefined enum value.
        /// </summary>
        internal static POULibStyleUsage POULibStyleUsage
        {
            get
            {
                return UserRootKey.HasValue(POULIBSTYLE_USAGE, typeof (int))
                           ? (POULibStyleUsage) (int) UserRootKey[POULIBSTYLE_USAGE]
                           : POULibStyleUsage.Automatic;
            }
            set { UserRootKey[POULIBSTYLE_USAGE] = (int) value; }
        }

        /// <summary>
        /// Both style names read as null when nothing is stored, which FillStylesComboBox treats as
        /// no selection. The control writes null here when its NoStyleItem is chosen.
        /// </summary>
        internal static string POULibStyleUsageExplicit
        {
            get
            {
                return UserRootKey.HasValue(POULIBSTYLE_USAGE_EXPLICITSTYLE, typeof(string)) ? (string) UserRootKey[POULIBSTYLE_USAGE_EXPLICITSTYLE] : null;
            }
            set
            {
                UserRootKey[POULIBSTYLE_USAGE_EXPLICITSTYLE] = value;
            }
        }

        internal static string POULibStyleUsageAutoFallback
        {
            get
            {
                return UserRootKey.HasValue(POULIBSTYLE_USAGE_AUTOFALLBACKSTYLE, typeof(string)) ? (string)UserRootKey[POULIBSTYLE_USAGE_AUTOFALLBACKSTYLE] : null;
            }
            set
            {
                UserRootKey[POULIBSTYLE_USAGE_AUTOFALLBACKSTYLE] = value;
            }
        }
        #endregion
		#endregion
	}
}
