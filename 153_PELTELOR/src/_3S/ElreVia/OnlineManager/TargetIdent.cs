/*
 * Storable identity of a target made of type, id and version numbers, set by the constructor and
 * exposed read-only; the parameterless constructor sets all three to zero.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region TargetIdent
	[TypeGuid("{e8dff60d-53f2-44cd-b561-3cddc9a57799}")]
	[StorageVersion("3.3.0.0")]
	public class TargetIdent : GenericObject2, ITargetIdent
	{
		#region Constructor
		public TargetIdent()
			: this(0, 0, 0)
		{
		}

		public TargetIdent(uint uiTargetType, uint uiTargetId, uint uiTargetVersion)
		{
			// The uint arguments widen to long, so each stored value lies in 0 to 4294967295; for
			// example, uint.MaxValue reads back as the positive 4294967295, not -1.
			_lType = uiTargetType;
			_lId = uiTargetId;
			_lVersion = uiTargetVersion;
		}
		#endregion constructor

		#region ITargetIdent Members

		public long Type
		{
			get { return _lType; }
		}

		public long Id
		{
			get { return _lId; }
		}

		public long Version
		{
			get { return _lVersion; }
		}

		#endregion

		#region Attribute

		[DefaultSerialization("Type")]
		[DefaultDuplication(DuplicationMethod.ReferenceShared)]
		[StorageVersion("3.3.0.0")]
		private long _lType;

		[DefaultSerialization("Id")]
		[DefaultDuplication(DuplicationMethod.ReferenceShared)]
		[StorageVersion("3.3.0.0")]
		private long _lId;

		[DefaultSerialization("Version")]
		[DefaultDuplication(DuplicationMethod.ReferenceShared)]
		[StorageVersion("3.3.0.0")]
		private long _lVersion;

		#endregion Attribute
	}

	#endregion
}
