/*
 * Builds a CAM segment from a cubic in the standard parameter t, Y = p3 t^3 + p2 t^2 + p1 t + p0.
 * CalcParams fits the cubic to position and velocity at both end points and stores the four
 * coefficients. The Get*Standard methods evaluate the cubic and its derivatives from those
 * coefficients. CalcMinMax records only the jerk, which is constant for a cubic.
 */
using System;
using System.Collections;						// For list types.
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CAMObject
{
	/// <summary>
	/// Segment of a CAM based on a polynomial of 3rd degree
	/// </summary>
	[TypeGuid("{E02B1F9B-0555-4ce5-BB6A-24B6885D8EE2}")]
	[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
	public class CAMSegPoly3 : CAMStandardSegment
	{
		[DefaultSerializationAttribute("p0")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected double	_p0			= 0;
		[DefaultSerializationAttribute("p1")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected double	_p1			= 0;
		[DefaultSerializationAttribute("p2")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected double	_p2			= 0;
		[DefaultSerializationAttribute("p3")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected double	_p3			= 0;

		public CAMSegPoly3() : base()
		{
		}

		public CAMSegPoly3(CAMSegPoly3 c) : base(c)
		{
			_p0 = c._p0;
			_p1 = c._p1;
			_p2 = c._p2;
			_p3 = c._p3;
		}

		public CAMSegPoly3(ICAMPoint cp0, ICAMPoint cp1)
		{
			SetPoints(cp0, cp1);
		}

		public override CAMSegmentType Type { get { return CAMSegmentType.Poly3; } }
		public override string SegmentType { get {return "Poly3"; } }

		public override bool CalcParams()
		{
			double	y0, y1, v0;
			double	v1;

			y0 = _cp0.Y;
			y1 = _cp1.Y;
			v0 = _cp0.V;
			v1 = _cp1.V;

			// End velocities are per unit X, while t runs from 0 to 1 across the span. Multiplying
			// by X1 - X0 turns them into slopes in t; for example, V = 2 over a span of 0.5
			// becomes 1.
			v1 *= (_cp1.X - _cp0.X);
			v0 *= (_cp1.X - _cp0.X);

			_p0 = y0;
			_p1 = v0;
			// These coefficients give Y(0) = y0, Y'(0) = v0, Y(1) = y1 and Y'(1) = v1. For
			// example, y0 = 0, y1 = 1 and v0 = v1 = 0 give p2 = 3 and p3 = -2, so Y = 3t^2 - 2t^3.
			_p2 = 3 * (y1-y0) - v1 - 2*v0;
			_p3 = 2 * (y0-y1) + v1 +   v0;

			// A cubic has constant jerk 6*p3 in t, i.e. 6*p3/(X1-X0)^3 per unit X. The fit counts as
			// valid only if both end points ask for that jerk within _cEpsilon.
			double	dx = _cp1.X - _cp0.X;
			// When both points share an X, dx is zero and j becomes infinite or NaN. Both
			// comparisons are then false, so the method returns false.
			double	j = 6*_p3 / (dx*dx*dx);
			return Math.Abs(_cp0.J - j) < _cEpsilon && Math.Abs(_cp1.J - j) < _cEpsilon;
		}

		public override bool CalcMinMax()
		{
			// Only the jerk gets a real range: it is constant, so min and max both take 6*p3/dx^3.
			// The Y, V and A extremes are set to zero.
			_dMinY = 0;
			_dMaxY = 0;
			_dMinV = 0;
			_dMaxV = 0;
			_dMinA = 0;
			_dMaxA = 0;
			double	dx = _cp1.X - _cp0.X;
			_dMinJ = 6 * _p3 / (dx*dx*dx);
			_dMaxJ = 6 * _p3 / (dx*dx*dx);
			return true;
		}

		public override double GetYStandard(double t)
		{
			// Horner form of the cubic. The V, A and J methods below return its first, second and
			// third derivatives in t, not per unit X.
			return ((_p3 * t + _p2)*t + _p1)*t + _p0;
		}

		public override double GetVStandard(double t)
		{
			return (3*_p3*t + 2*_p2)*t + _p1;
		}

		public override double GetAStandard(double t)
		{
			return 6 * _p3 * t + 2*_p2;
		}

		public override double GetJStandard(double t)
		{
			return 6*_p3;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CAMSegPoly3))
				return false;

			CAMSegPoly3	s = (CAMSegPoly3) obj;
			// Equality adds all four coefficients to the base comparison.
			return base.Equals(obj) && _p0 == s._p0 && _p1 == s._p1 && _p2 == s._p2 && _p3 == s._p3;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public override bool DeterminesY { get { return false; }}
		public override bool DeterminesV { get { return false; }}
		public override bool DeterminesA { get { return true; }}
		public override bool DeterminesJ { get { return true; }}

		public override object Clone()
		{		
			// The copy constructor copies the coefficients, and AfterClone runs on the copy before
			// it is returned.
			CAMSegPoly3	s = new CAMSegPoly3(this);
			s.AfterClone();
			return s;
		}

	}
}
