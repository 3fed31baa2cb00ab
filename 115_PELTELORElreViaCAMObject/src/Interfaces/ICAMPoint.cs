using System;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// The master and slave bounds of a cam.
	/// </summary>
	public interface ICAMArea : ICloneable {
		double dMasterStart { get; set; }
		double dMasterEnd { get; set; }
		double dSlaveStart { get; set; }
		double dSlaveEnd { get; set; }
	}

	/// <summary>
	/// A point of a cam: master position X, slave position Y and its derivatives V, A, J.
	/// </summary>
	public interface ICAMPoint : ICloneable {
		double X { get; set; }
		double Y { get; set; }
		double V { get; set; }
		double A { get; set; }
		double J { get; set; }
	}

	/// <summary>The second version says which values may be edited.</summary>
	public interface ICAMPoint2 : ICAMPoint {
		bool IsXEditable { get; set; }
		bool IsYEditable { get; set; }
		bool IsVEditable { get; set; }
		bool IsAEditable { get; set; }
		bool IsJEditable { get; set; }
	}
}
