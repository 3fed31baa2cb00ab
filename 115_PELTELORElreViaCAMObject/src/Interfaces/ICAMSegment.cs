using System;

namespace PELTELOR.ElreVia.CAMObject {
	public enum CAMSegmentType {
		Line,
		Poly3,
		Poly5
	}

	/// <summary>
	/// The curve between two points of a cam.
	/// </summary>
	public interface ICAMSegment : ICloneable {
		CAMSegmentType Type { get; }
		string SegmentType { get; }
		ICAMPoint StartPoint { get; }
		ICAMPoint EndPoint { get; }
		bool SetPoints(ICAMPoint start, ICAMPoint end);
		bool IsInside(double x);
		bool UpdateParams();
		double GetY(double x);
		double GetV(double x);
		double GetA(double x);
		double GetJ(double x);
		double MinY { get; }
		double MaxY { get; }
		double MinV { get; }
		double MaxV { get; }
		double MinA { get; }
		double MaxA { get; }
		double MinJ { get; }
		double MaxJ { get; }
	}

	/// <summary>The second version says which values the segment itself determines.</summary>
	public interface ICAMSegment2 : ICAMSegment {
		bool DeterminesY { get; }
		bool DeterminesV { get; }
		bool DeterminesA { get; }
		bool DeterminesJ { get; }
	}

	/// <summary>
	/// Knows the segment kinds and creates segments of a kind between two points.
	/// </summary>
	public interface ICAMSegmentManager {
		string[] SegmentTypes { get; }
		CAMSegmentType[] Types { get; }
		ICAMSegment CreateSegment(CAMSegmentType cst, ICAMPoint start, ICAMPoint end);
		ICAMSegment CreateSegment(string cst, ICAMPoint start, ICAMPoint end);
	}
}
