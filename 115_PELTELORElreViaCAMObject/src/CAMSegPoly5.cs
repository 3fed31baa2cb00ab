/*
 * Implements a segment as a fifth-degree polynomial in a parameter t running from 0 at the start
 * point to 1 at the end point. CalcParams fits the six coefficients to position, velocity and
 * acceleration at both ends. CalcMinMax derives the extremes from those coefficients. The
 * Get*Standard methods evaluate the polynomial and its derivatives in t, and the base class turns
 * those into x-based values.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// implementation of a polynomial of degree 5 for point-point segments
	/// </summary>
	[
	StorageVersion("3.3.0.0"),
	TypeGuid("{3BFB4CBA-336C-4ed3-B189-88789DD9592E}")
	]
	public class CAMSegPoly5 : CAMStandardSegment {
		/// <summary>
		/// Coefficients p0 through p5 of p(t) = p0 + p1 t + ... + p5 t^5, valid only after
		/// CalcParams has run for the current points.
		/// </summary>
		[
		StorageVersion("3.3.0.0"),
		DefaultDuplication(DuplicationMethod.ByValue),
		DefaultSerialization("p0")
		]
		protected double _p0;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("p1")
		]
		protected double _p1;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("p2")
		]
		protected double _p2;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("p3")
		]
		protected double _p3;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("p4")
		]
		protected double _p4;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("p5")
		]
		protected double _p5;

		#region Constructors
		public CAMSegPoly5() {}

		public CAMSegPoly5(CAMSegPoly5 c) : base(c) {
			_p0 = c._p0;
			_p1 = c._p1;
			_p2 = c._p2;
			_p3 = c._p3;
			_p4 = c._p4;
			_p5 = c._p5;
		}

		public CAMSegPoly5(ICAMPoint cp0, ICAMPoint cp1) {
			SetPoints(cp0, cp1);
		}
		#endregion Constructors

		public override CAMSegmentType Type {
			get {return CAMSegmentType.Poly5;}
		}
		public override string SegmentType {
			get {return "Poly5";}
		}
		public override bool CalcParams() {
			double s0 = _cp0.Y;
			double s1 = _cp1.Y;
			double v0 = _cp0.V;
			double v1 = _cp1.V;
			double a0 = _cp0.A;
			double a1 = _cp1.A;
			// V and A are per unit x, but the polynomial runs in t with dx = h dt, where h is the
			// X span. So V is scaled by h and A by h squared before fitting.
			v1 *= _cp1.X - _cp0.X;
			v0 *= _cp1.X - _cp0.X;
			a1 *= (_cp1.X - _cp0.X) * (_cp1.X - _cp0.X);
			a0 *= (_cp1.X - _cp0.X) * (_cp1.X - _cp0.X);
			_p0 = s0;
			_p1 = v0;
			_p2 = a0 / 2.0;
			// These three follow from p(1)=s1, p'(1)=v1 and p''(1)=a1 once the start point has
			// fixed p0 to p2. Example: s0=0 and s1=1 with all velocities and accelerations zero
			// gives p3=10, p4=-15 and p5=6. Then p(t)=10t³-15t⁴+6t⁵, with p(1)=1 and p(0.5)=0.5.
			_p5 = -a0 / 2 + a1 / 2 - 3 * v0 - 3 * v1 - 6 * s0 + 6 * s1;
			_p4 = 1.5 * a0 - a1 + 8 * v0 + 7 * v1 + 15 * s0 - 15 * s1;
			_p3 = -1.5 * a0 + a1 / 2 - 6 * v0 - 4 * v1 - 10 * s0 + 10 * s1;
			return true;
		}
		public override bool CalcMinMax() {
			double delta_x = _cp1.X - _cp0.X;
			Polynomial p = new Polynomial(new double[]{_p0, _p1, _p2, _p3, _p4, _p5});
			Polynomial dp, ddp, dddp, da;
			// Each call's last output becomes the input polynomial of the next call. The values
			// written are divided by h, h squared and h cubed, the same scaling GetV, GetA and
			// GetJ use to move from t to x.
			PH.ExtremeValues(p, 0, 1, out _dMinY, out _dMaxY, out dp);
			PH.ExtremeValues(dp, 0, 1, out _dMinV, out _dMaxV, out ddp);
			_dMinV /= delta_x;
			_dMaxV /= delta_x;
			PH.ExtremeValues(ddp, 0, 1, out _dMinA, out _dMaxA, out dddp);
			_dMinA /= delta_x*delta_x;
			_dMaxA /= delta_x*delta_x;
			PH.ExtremeValues(dddp, 0, 1, out _dMinJ, out _dMaxJ, out da);
			_dMinJ /= delta_x*delta_x*delta_x;
			_dMaxJ /= delta_x*delta_x*delta_x;
			return true;
		}
		public override double GetYStandard(double t) {
			// Horner form of p(t); the next three methods evaluate its first, second and third
			// derivatives the same way.
			return ((((_p5 * t + _p4) * t + _p3) * t + _p2) * t + _p1) * t + _p0;
		}
		public override double GetVStandard(double t) {
			return (((5.0 * _p5 * t + 4.0 * _p4) * t + 3.0 * _p3) * t + 2.0 * _p2) * t + _p1;
		}
		public override double GetAStandard(double t) {
			return ((20.0 * _p5 * t + 12.0 * _p4) * t + 6.0 * _p3) * t + 2.0 * _p2;
		}
		public override double GetJStandard(double t) {
			return (60.0 * _p5 * t + 24.0 * _p4) * t + 6.0 * _p3;
		}
		public override bool Equals(object obj) {
			if (!(obj is CAMSegPoly5))
				return false;
			CAMSegPoly5 seg = (CAMSegPoly5)obj;
			return base.Equals(obj)
				&& _p0 == seg._p0
				&& _p1 == seg._p1
				&& _p2 == seg._p2
				&& _p3 == seg._p3
				&& _p4 == seg._p4
				&& _p5 == seg._p5;
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		public override bool DeterminesY {
			get { return false; }
		}
		public override bool DeterminesV {
			get { return false; }
		}
		public override bool DeterminesA {
			get { return false; }
		}
		public override bool DeterminesJ {
			get { return true; }
		}
		public override object Clone() {
			CAMSegPoly5 c = new CAMSegPoly5(this);
			c.AfterClone();
			return c;
		}
	}
}
