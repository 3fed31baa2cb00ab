/*
 * Stores a range over two axes, a master interval and a slave interval, as four doubles that the
 * framework serializes and duplicates by value under the listed storage keys. Both constructors
 * only assign fields, and the properties only read or write them. No ordering between start and
 * end is enforced. Clone builds a fresh instance from the current values.
 */
using System;

namespace PELTELOR.ElreVia.CAMObject {
	[PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{D33A766F-2682-46e4-9246-C08C4C59ED7E}")]
	public class CAMArea : PELTELOR.ElreVia.Core.Objects.GenericObject2, ICAMArea {
		[
		PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.ByValue),
		PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0"),
		PELTELOR.ElreVia.Core.Objects.DefaultSerialization("dMasterStart")
		]
		private double _dMasterStart;
		[
		PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.ByValue),
		PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0"),
		PELTELOR.ElreVia.Core.Objects.DefaultSerialization("dMasterEnd")
		]
		private double _dMasterEnd;
		[
		PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.ByValue),
		PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0"),
		PELTELOR.ElreVia.Core.Objects.DefaultSerialization("dSlaveStart")
		]
		private double _dSlaveStart;
		[
		PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.ByValue),
		PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0"),
		PELTELOR.ElreVia.Core.Objects.DefaultSerialization("dSlaveEnd")
		]
		private double _dSlaveEnd;

		#region Constructors
		/// <summary>
		/// A new area spans 0 to 360 on both axes.
		/// </summary>
		public CAMArea() {
			_dMasterStart = 0;
			_dMasterEnd = 360;
			_dSlaveStart = 0;
			_dSlaveEnd = 360;
		}

		/// <summary>
		/// Parameters come as master start, slave start, master end, slave end, which differs from
		/// the field order. Callers such as Clone must pass them in this order, or the axes get
		/// crossed.
		/// </summary>
		public CAMArea(double dMasterStart, double dSlaveStart, double dMasterEnd, double dSlaveEnd) {
			_dMasterStart = dMasterStart;
			_dMasterEnd = dMasterEnd;
			_dSlaveStart = dSlaveStart;
			_dSlaveEnd = dSlaveEnd;
		}
		#endregion

		#region Properties
		public double dMasterStart {
			get { return _dMasterStart; }
			set { _dMasterStart = value; }
		}

		public double dMasterEnd {
			get { return _dMasterEnd; }
			set { _dMasterEnd = value; }
		}

		public double dSlaveStart {
			get { return _dSlaveStart; }
			set { _dSlaveStart = value; }
		}

		public double dSlaveEnd {
			get { return _dSlaveEnd; }
			set { _dSlaveEnd = value; }
		}
		#endregion
		#region Object Overrides
		public override object Clone() {
			return new CAMArea(dMasterStart, dSlaveStart, dMasterEnd, dSlaveEnd);
		}
		#endregion
	};
}
