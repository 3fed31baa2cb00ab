using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	[TypeGuid("{43D52BCE-942C-44d7-9E94-1BFDF310E63C}"),
	StorageVersion("3.3.0.0")]
	public class PluginVersionConstraint : GenericObject2
	{
		#region serialization

		[DefaultSerialization("PluginGuid"),
		DefaultDuplication(DuplicationMethod.Copy),
		StorageVersion("3.3.0.0")]
		private Guid _gdPlugin;

		/// <summary>
		/// Not serialized itself; AtLeastVersionForSerialize carries it to and from storage.
		/// </summary>
		private Version _atLeastNecessaryVersion;

		[DefaultSerialization("AtLeastVersion"),
		DefaultDuplication(DuplicationMethod.Copy),
		StorageVersion("3.3.0.0")]
		int[] AtLeastVersionForSerialize
		{
			get
			{
				return VerisionSerialization.VersionAsIntArray(_atLeastNecessaryVersion);
			}
			set
			{
				_atLeastNecessaryVersion = VerisionSerialization.VersionFromIntArray(value);
			}
		}

		/// <summary>
		/// Used for serialization.
		/// </summary>
		public PluginVersionConstraint()
		{ }

		/// <summary>
		/// Creates a constraint that a specific plugin (where the Guid is the GuidAttribute instance of the plugin's type) must have at least the specified version.
		/// </summary>
		public PluginVersionConstraint(Guid gd, Version minimumVersion)
		{
			// An empty Guid is rejected because it could not identify any plugin.
			if (gd == Guid.Empty)
				throw new ArgumentException("gd");
			if (minimumVersion == null)
				throw new ArgumentNullException("minimumVersion");
			_gdPlugin = gd;
			int build, rev;
			// System.Version reports -1 for parts that were never given; clamping them here keeps
			// the stored value equal to what VersionFromIntArray later rebuilds.
			build = minimumVersion.Build < 0 ? 0 : minimumVersion.Build;
			rev = minimumVersion.Revision < 0 ? 0 : minimumVersion.Revision;
			_atLeastNecessaryVersion = new Version(minimumVersion.Major, minimumVersion.Minor, build, rev);
		}

		#endregion

		public Guid PluginGuid
		{
			get { return _gdPlugin; }
		}

		public Version MinimumVersion
		{
			get { return _atLeastNecessaryVersion; }
		}
	}

	/// <summary>
	/// Provides version helper methods with serialization in mind.
	/// </summary>
	static class VerisionSerialization
	{
		public static int[] VersionAsIntArray(Version v)
		{
			if (v == null)
				throw new ArgumentNullException("v");
			// Build and Revision may be -1 here if the Version was built with fewer than four
			// parts; the reverse conversion turns them into 0.
			return new int[] { v.Major, v.Minor, v.Build, v.Revision };
		}

		public static Version VersionFromIntArray(int[] values)
		{
			if (values == null)
				throw new ArgumentNullException("values");
			// More than four elements are accepted and the extras are ignored.
			if (values.Length < 4)
				throw new ArgumentException("values");
			// Negative build and revision become 0 because the four-argument Version constructor
			// rejects negative parts with ArgumentOutOfRangeException; negative major or minor
			// values still throw.
			return new Version(values[0], values[1], values[2] < 0 ? 0 : values[2], values[3] < 0 ? 0 : values[3]);
		}
	}
}
