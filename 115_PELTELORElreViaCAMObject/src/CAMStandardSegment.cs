/*
 * Provides the shared machinery for a segment between two CAM points. Subclasses supply the curve
 * in a normalized parameter t, and this class maps physical x onto t and scales results back.
 * UpdateParams computes coefficients and extremes by running CalcParams, then CalcMinMax. The Min
 * and Max properties trigger it lazily on first read, and callers must invoke it again after
 * moving the points.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CAMObject {
	[
	StorageVersion("3.3.0.0"),
	TypeGuid("{54415503-E9EE-4990-8509-1BF7602B0C2D}")
	]
	public abstract class CAMStandardSegment : GenericObject2, ICAMSegment2 {
		public static readonly double _cEpsilon = 1e-6;

		/// <summary>
		/// End points, stored as given by SetPoints, so the segment shares them with its caller and
		/// may write into them.
		/// </summary>
		[
		DefaultDuplication(DuplicationMethod.ByReference),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("cp0")
		]
		protected CAMPoint _cp0;

		[
		DefaultDuplication(DuplicationMethod.ByReference),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("cp1")
		]
		protected CAMPoint _cp1;

		/// <summary>
		/// Set as soon as UpdateParams starts, even if it then fails, so the lazy getters do not
		/// retry.
		/// </summary>
		protected bool _bParamsInit;
		protected double _dMinY, _dMaxY, _dMinV, _dMaxV, _dMinA, _dMaxA, _dMinJ, _dMaxJ;

		#region Constructors
		public CAMStandardSegment() {}
		public CAMStandardSegment(CAMStandardSegment cs) {
			// The copy gets its own cloned points, so later edits to it do not reach the source's
			// points.
			_cp0 = (CAMPoint)cs._cp0.Clone();
			_cp1 = (CAMPoint)cs._cp1.Clone();
			_dMinY = cs._dMinY;
			_dMaxY = cs._dMaxY;
			_dMinV = cs._dMinV;
			_dMaxV = cs._dMaxV;
			_dMinA = cs._dMinA;
			_dMaxA = cs._dMaxA;
			_dMinJ = cs._dMinJ;
			_dMaxJ = cs._dMaxJ;
		}
		#endregion

		#region abstract members
		public abstract CAMSegmentType Type {
			get;
		}
		public abstract bool CalcParams();
		public abstract bool CalcMinMax();
		public abstract double GetYStandard(double t);
		public abstract double GetVStandard(double t);
		public abstract double GetAStandard(double t);
		public abstract double GetJStandard(double t);
		public abstract bool DeterminesY {
			get;
		}
		public abstract bool DeterminesV {
			get;
		}
		public abstract bool DeterminesA {
			get;
		}
		public abstract bool DeterminesJ {
			get;
		}
		#endregion
		#region Properties
		public double MinY {
			get { if (!_bParamsInit) UpdateParams(); return _dMinY; }
		}
		public double MaxY {
			get { if (!_bParamsInit) UpdateParams(); return _dMaxY; }
		}
		public double MinV {
			get { if (!_bParamsInit) UpdateParams(); return _dMinV; }
		}
		public double MaxV {
			get { if (!_bParamsInit) UpdateParams(); return _dMaxV; }
		}
		public double MinA {
			get { if (!_bParamsInit) UpdateParams(); return _dMinA; }
		}
		public double MaxA {
			get { if (!_bParamsInit) UpdateParams(); return _dMaxA; }
		}
		public double MinJ {
			get { if (!_bParamsInit) UpdateParams(); return _dMinJ; }
		}
		public double MaxJ {
			get { if (!_bParamsInit) UpdateParams(); return _dMaxJ; }
		}
		#endregion
		#region ICAMSegment Implementation
		public ICAMPoint StartPoint {
			get { return _cp0; }
		}
		public ICAMPoint EndPoint {
			get { return _cp1; }
		}
		public virtual string SegmentType {
			get { return "unknown"; }
		}
		public virtual bool SetPoints(ICAMPoint start, ICAMPoint end) {
			// Both arguments must be CAMPoint instances; any other ICAMPoint implementation makes
			// the cast throw.
			_cp0 = (CAMPoint)start;
			_cp1 = (CAMPoint)end;
			bool ok = this.UpdateParams();
			// If the fit fails, the end points are overwritten with what the segment's curve now
			// yields at their X, so the points agree with the stored curve.
			if (!ok) {
				_cp0.Y = this.GetY(_cp0.X);
				_cp0.V = this.GetV(_cp0.X);
				_cp0.A = this.GetA(_cp0.X);
				_cp0.J = this.GetJ(_cp0.X);
				_cp1.Y = this.GetY(_cp1.X);
				_cp1.V = this.GetV(_cp1.X);
				_cp1.A = this.GetA(_cp1.X);
				_cp1.J = this.GetJ(_cp1.X);
			}
			return ok;
		}
		public bool IsInside(double x) {
			// Inclusive at both ends, so an x equal to a point shared by two segments lies inside
			// both.
			return x >= _cp0.X && x <= _cp1.X;
		}
		/// <summary>
		/// Calculates the coefficients of the polynom
		/// Has to be called always after points have changed
		/// </summary>
		public virtual bool UpdateParams() {
			_bParamsInit = true;
			bool ok = true;
			// The && short-circuits: once CalcParams fails, CalcMinMax is skipped and false is
			// returned.
			ok = ok && CalcParams();
			ok = ok && CalcMinMax();
			return ok;
		}
		/// <summary>
		/// calculates the value of position s with the given physical value x
		/// </summary>
		public double GetY(double x) {
			// Maps x linearly onto t, 0 at the start X and 1 at the end X; for start 10 and end
			// 30, x = 15 gives t = 0.25.
			double t = (x - _cp0.X) / (_cp1.X - _cp0.X);
			return GetYStandard(t);
		}
		/// <summary>
		/// calculates the value of velocity v with the given physical value x
		/// </summary>
		public double GetV(double x) {
			double t = (x - _cp0.X) / (_cp1.X - _cp0.X);
			double k = GetVStandard(t);
			// Since t = (x - x0)/h, each derivative by x is the t-derivative divided by h once per
			// order: h here, h squared for A and h cubed for J.
			return k / (_cp1.X - _cp0.X);
		}
		/// <summary>
		/// calculates the value of acceleration a with the given physical value x
		/// </summary>
		public double GetA(double x) {
			double t = (x - _cp0.X) / (_cp1.X - _cp0.X);
			double k = GetAStandard(t);
			return k / Math.Pow(_cp1.X - _cp0.X, 2);
		}
		/// <summary>
		/// calculates the value of jerk j with the given physical value x
		/// </summary>
		public double GetJ(double x) {
			double t = (x - _cp0.X) / (_cp1.X - _cp0.X);
			double k = GetJStandard(t);
			return k / Math.Pow(_cp1.X - _cp0.X, 3);
		}
		public override bool Equals(object obj) {
			CAMStandardSegment ss = obj as CAMStandardSegment;
			if (ss == null)
				return false;
			// Only the two end points are compared; subclasses add their own coefficients on top.
			return _cp0.Equals(ss._cp0) && _cp1.Equals(ss._cp1);
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		#endregion
	}
}
