/*
 * Works out two plug-in versions for any object's runtime type. The target version is the one the
 * profile's constraint picks for the plug-in named by the PlugInGuidAttribute of the type's
 * assembly. The current version belongs to the plug-in component that owns the type's registered
 * type information. Each answer is cached per type, null included, so the first lookup for a type
 * fixes its answer for the life of this instance.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.XmlArchive
{
	internal class ArchiveVersionInfo : IArchiveVersionInfo
	{
		/// <summary>
		/// The profile supplies every version constraint that GetTargetVersion consults and must
		/// not be null.
		/// </summary>
		internal ArchiveVersionInfo(Profile profile/*!*/)
		{
			if (profile == null)
				throw new ArgumentNullException("profile");
			_profile = profile;
		}

		private Profile _profile;

		public Profile Profile
		{
			get { return _profile; }
		}

		/// <summary>
		/// Returns null for a null object, or when the assembly has no plug-in GUID, the profile
		/// has no constraint for it, or the plug-in cache reports no versions. An exact constraint
		/// gives its version directly; any other constraint chooses among the reported versions.
		/// </summary>
		public Version GetTargetVersion(object obj)
		{
			if (obj == null)
				return null;

			Version targetVersion;
			if (_targetVersions.TryGetValue(obj.GetType(), out targetVersion))
				return targetVersion;

            System.Reflection.Assembly assem = obj.GetType().Assembly;
            if (assem != null)
            {
                object[] attributes = assem.GetCustomAttributes(typeof(PlugInGuidAttribute), false);
                PlugInGuidAttribute owningPlugInGuidAttr = (attributes != null && attributes.Length > 0) ? attributes[0] as PlugInGuidAttribute : null;
                if (owningPlugInGuidAttr != null)
                {
                    VersionConstraint pluginVersionConstraint = _profile.GetVersionConstraint(owningPlugInGuidAttr.Guid);
                    if (pluginVersionConstraint is ExactVersionConstraint)
                    {
                        targetVersion = ((ExactVersionConstraint)pluginVersionConstraint).Version;
                    }
                    else if (pluginVersionConstraint != null)
                    {
						System.Collections.Generic.IEnumerable<Version> currentVersions = ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(owningPlugInGuidAttr.Guid);
                        if (currentVersions != null)
                            targetVersion = pluginVersionConstraint.FindVersionFast(currentVersions);
                    }
                }
            }

			// Stored even when null, so a type that resolved to nothing is not looked up again.
			_targetVersions[obj.GetType()] = targetVersion;

			return targetVersion;
		}

		/// <summary>
		/// Yields the plug-in name's version only when the type's TypeGuidAttribute leads to type
		/// information owned by an OwningPlugInComponent; every other case caches and returns null.
		/// </summary>
		public Version GetCurrentVersion(object obj)
		{
			if (obj == null)
				return null;

			Version curVersion;
			if (_currentVersions.TryGetValue(obj.GetType(), out curVersion))
				return curVersion;

			TypeGuidAttribute typeGuidAttribute = TypeGuidAttribute.FromObject(obj);

			if (typeGuidAttribute != null)
			{
				TypeInformation typeInfo = ComponentManager.Singleton.PlugInCache.GetTypeInformation(typeGuidAttribute.Guid, null);
				if (typeInfo != null && typeInfo.OwningComponent is OwningPlugInComponent)
				{
					curVersion = ((OwningPlugInComponent)typeInfo.OwningComponent).PlugInName.Version;
				}
			}

			_currentVersions[obj.GetType()] = curVersion;

			return curVersion;
		}

		private LDictionary<Type, Version> _targetVersions = new LDictionary<Type, Version>();
		private LDictionary<Type, Version> _currentVersions = new LDictionary<Type, Version>();
	}
}
