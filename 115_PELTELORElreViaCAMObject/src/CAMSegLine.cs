/*
 * Builds a CAM segment whose position is a straight line in the standard parameter t, Y = _p1*t +
 * _p0. CalcParams derives both coefficients from the end points _cp0 and _cp1. CalcMinMax and the
 * Get*Standard methods then read those coefficients, so CalcParams has to run first for them to
 * match the current points. Velocity is constant, and acceleration and jerk are always zero.
 */
using System;
using System.Collections;						// For list types.
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CAMObject
{
	/// <summary>
	/// Segment of a CAM based on a linear function
	/// </summary>
	[TypeGuid("{7EDE90D3-C635-4970-9884-6CB82027DC11}")]
	[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
	public class CAMSegLine : CAMStandardSegment
	{
		[DefaultSerializationAttribute("p0")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected double	_p0			= 0;
		[DefaultSerializationAttribute("p1")]
		[DefaultDuplication(DuplicationMethod.VALUE)]
		[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
		protected double	_p1			= 0;

		public CAMSegLine() : base()
		{
		}

		public CAMSegLine(CAMSegLine c) : base(c)
		{
			_p0 = c._p0;
			_p1 = c._p1;
		}

		public CAMSegLine(ICAMPoint cp0, ICAMPoint cp1)
		{
			SetPoints(cp0, cp1);
		}

		public override CAMSegmentType Type { get { return CAMSegmentType.Line; } }
		public override string SegmentType { get {return "Line"; } }

		public override bool CalcParams()
		{
			// GetYStandard gives _cp0.Y at t = 0 and _cp1.Y at t = 1, so the slope is the whole
			// rise. For example, Y going from 2 to 5 gives _p1 = 3 and _p0 = 2.
			_p1 = _cp1.Y-_cp0.Y;
			_p0 = _cp0.Y;
			// The coefficients are always set, but the fit is reported valid only when both ends
			// ask for exactly zero acceleration and a velocity exactly equal to _p1.
			return _cp0.A == 0 && _cp1.A == 0 &&
				_cp0.V == _p1 && _cp1.V == _p1;
		}
		
		public override bool CalcMinMax()
		{
			// Min/Max Y
			_dMinY = _p1 > 0 ? _cp0.Y : _cp1.Y;
			_dMaxY = _p1 > 0 ? _cp1.Y : _cp0.Y;

			// Min/Max V
			_dMinV = _p1;
			_dMaxV = _p1;

			// Min/Max A
			_dMinA = 0;
			_dMaxA = 0;

			// Min/Max J
			_dMinJ = 0;
			_dMaxJ = 0;

			return true;
		}
			
		public override double GetYStandard(double t)
		{
			return _p1 * t + _p0;
		}
		
		public override double GetVStandard(double t)
		{
			return _p1;
		}

		public override double GetAStandard(double t)
		{
			return 0;
		}

		public override double GetJStandard(double t)
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CAMSegLine))
				return false;

			CAMSegLine	s = (CAMSegLine) obj;
			// Equality adds the two coefficients to the base comparison and needs the other object
			// to be a CAMSegLine.
			return base.Equals(obj) && _p0 == s._p0 && _p1 == s._p1;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public override bool DeterminesY { get { return false; } }
		public override bool DeterminesV { get { return true; } }
		public override bool DeterminesA { get { return true; } }
		public override bool DeterminesJ { get { return true; } }

		public override object Clone()
		{		
			// The copy constructor copies the coefficients, and AfterClone then runs on the new
			// object before it is returned.
			CAMSegLine	s = new CAMSegLine(this);
			s.AfterClone();
			return s;
		}
	}
}
