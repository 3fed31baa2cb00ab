using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// A cam disc: points ordered by master position X, one segment between each two neighbouring
	/// points (segment i runs from point i to point i+1 and shares their instances), the tappet
	/// tracks and the properties of the generated table. The archive and the clone keep copies of the
	/// segments' points, so both link the segments to the cam's own points again afterwards.
	/// </summary>
	[
	StorageVersion("3.3.0.0"),
	TypeGuid("{DDE4C724-B25E-49AA-8BE6-E375914DE37A}")
	]
	public class CAMObject : GenericObject2, ICAMObject3 {
		internal static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
		private static readonly CAMSegmentManager s_segmentManager = new CAMSegmentManager();

		[
		DefaultDuplication(DuplicationMethod.Deep),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Dimension")
		]
		private CAMArea _Dimension;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Periodic")
		]
		private bool _Periodic;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Period")
		]
		private double _Period;

		[
		DefaultDuplication(DuplicationMethod.Deep),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Points")
		]
		private ArrayList _Points;

		[
		DefaultDuplication(DuplicationMethod.Deep),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Segments")
		]
		private ArrayList _Segments;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("ContinuityRequirements")
		]
		private uint _ContinuityRequirements;

		[
		DefaultDuplication(DuplicationMethod.Deep),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("TappetTracks")
		]
		private ArrayList _TappetTracks;

		[
		DefaultDuplication(DuplicationMethod.Deep),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Properties")
		]
		private CAMProperty _Properties;

		private IMetaObject _metaObject;

		/// <summary>
		/// A new cam maps master 0..360 to slave 0..360 with one poly5 segment from (0, 0) to
		/// (360, 360), not periodic, with a period of 360 and no tappets.
		/// </summary>
		public CAMObject() {
			_Dimension = new CAMArea();
			_Periodic = false;
			_Period = 360;
			_Points = new ArrayList();
			_Points.Add(new CAMPoint(_Dimension.dMasterStart, _Dimension.dSlaveStart, 0, 0, 0));
			_Points.Add(new CAMPoint(_Dimension.dMasterEnd, _Dimension.dSlaveEnd, 0, 0, 0));
			_Segments = new ArrayList();
			_Segments.Add(new CAMSegPoly5((ICAMPoint)_Points[0], (ICAMPoint)_Points[1]));
			_ContinuityRequirements = 0;
			_TappetTracks = new ArrayList();
			_Properties = new CAMProperty();
		}

		#region Links of segments and points
		/// <summary>Segment i takes points i and i+1 again.</summary>
		private static void LinkSegments(ArrayList points, ArrayList segments) {
			for (int i = 0; i < segments.Count && i + 1 < points.Count; i++)
				((ICAMSegment)segments[i]).SetPoints((ICAMPoint)points[i], (ICAMPoint)points[i + 1]);
		}

		private static ArrayList CopyList(ArrayList list) {
			ArrayList copy = new ArrayList(list.Count);
			foreach (ICloneable item in list)
				copy.Add(item.Clone());
			return copy;
		}

		public override void AfterClone() {
			base.AfterClone();
			LinkSegments(_Points, _Segments);
		}

		public override void AfterDeserialize() {
			base.AfterDeserialize();
			LinkSegments(_Points, _Segments);
		}
		#endregion

		#region ICAMObject
		public ICAMArea Dimension {
			get { return _Dimension; }
		}

		public bool Periodic {
			get { return _Periodic; }
			set { _Periodic = value; }
		}

		public double Period {
			get { return _Period; }
			set { _Period = value; }
		}

		public ICAMSegmentManager CAMSegmentManager {
			get { return s_segmentManager; }
		}

		public int NumberOfPoints {
			get { return _Points.Count; }
		}

		public ICAMPoint GetPoint(int n) {
			if (n < 0 || n >= _Points.Count)
				return null;
			return (ICAMPoint)_Points[n];
		}

		/// <summary>The point itself, or else the first equal one; -1 if none.</summary>
		public int GetIndexOfPoint(ICAMPoint point) {
			for (int n = 0; n < _Points.Count; n++)
				if (_Points[n] == point)
					return n;
			return _Points.IndexOf(point);
		}

		public ICAMPoint GetClosestPoint(double x) {
			ICAMPoint closest = null;
			double dist = double.MaxValue;
			foreach (ICAMPoint p in _Points) {
				if (Math.Abs(p.X - x) < dist) {
					dist = Math.Abs(p.X - x);
					closest = p;
				}
			}
			return closest;
		}

		/// <summary>
		/// Puts the point at index n; the segments on both sides of it are calculated again.
		/// </summary>
		public bool ModifyPoint(int n, ICAMPoint point) {
			if (n < 0 || n >= _Points.Count || point == null)
				return false;
			_Points[n] = point;
			if (n > 0)
				((ICAMSegment)_Segments[n - 1]).SetPoints((ICAMPoint)_Points[n - 1], point);
			if (n < _Segments.Count)
				((ICAMSegment)_Segments[n]).SetPoints(point, (ICAMPoint)_Points[n + 1]);
			return true;
		}

		public bool ModifyPoint(ICAMPoint pointOrig, ICAMPoint pointNew) {
			return ModifyPoint(GetIndexOfPoint(pointOrig), pointNew);
		}

		/// <summary>
		/// Inserts a point strictly between two points and splits the segment there into two of
		/// its kind. Returns the new point's index, or -1 where x is not between the first and the
		/// last point or another point has it.
		/// </summary>
		public int InsertPoint(double x, double y, double v, double a, double j) {
			int i = 1;
			while (i < _Points.Count && ((ICAMPoint)_Points[i]).X < x)
				i++;
			if (i >= _Points.Count || !(((ICAMPoint)_Points[i - 1]).X < x) || !(x < ((ICAMPoint)_Points[i]).X))
				return -1;
			CAMPoint p = new CAMPoint(x, y, v, a, j);
			ICAMSegment left = (ICAMSegment)_Segments[i - 1];
			ICAMSegment right = (ICAMSegment)left.Clone();
			_Points.Insert(i, p);
			_Segments.Insert(i, right);
			left.SetPoints((ICAMPoint)_Points[i - 1], p);
			right.SetPoints(p, (ICAMPoint)_Points[i + 1]);
			return i;
		}

		/// <summary>
		/// A point between the first and the last is removed and the segment before it reaches to
		/// the next point; a tappet track is removed; a tappet is removed from its track.
		/// </summary>
		public bool DeleteObject(object o) {
			if (o is ICAMPoint) {
				int i = GetIndexOfPoint((ICAMPoint)o);
				if (i <= 0 || i >= _Points.Count - 1)
					return false;
				_Points.RemoveAt(i);
				_Segments.RemoveAt(i);
				((ICAMSegment)_Segments[i - 1]).SetPoints((ICAMPoint)_Points[i - 1], (ICAMPoint)_Points[i]);
				return true;
			}
			if (o is ICAMTappetTrack) {
				int n = _TappetTracks.Count;
				_TappetTracks.Remove(o);
				return n != _TappetTracks.Count;
			}
			if (o is ICAMTappet) {
				foreach (ICAMTappetTrack track in _TappetTracks)
					if (track.DeleteTappet((ICAMTappet)o))
						return true;
			}
			return false;
		}

		public int NumberOfSegments {
			get { return _Segments.Count; }
		}

		public ICAMSegment GetSegment(int n) {
			if (n < 0 || n >= _Segments.Count)
				return null;
			return (ICAMSegment)_Segments[n];
		}

		public int GetIndexOfSegment(ICAMSegment segment) {
			for (int n = 0; n < _Segments.Count; n++)
				if (_Segments[n] == segment)
					return n;
			return _Segments.IndexOf(segment);
		}

		public ICAMSegment GetSegmentWithPoint(double x) {
			foreach (ICAMSegment seg in _Segments)
				if (seg.IsInside(x))
					return seg;
			return null;
		}

		/// <summary>The segment takes the points at n and n+1.</summary>
		public bool ModifySegment(int n, ICAMSegment segment) {
			if (n < 0 || n >= _Segments.Count || segment == null)
				return false;
			_Segments[n] = segment;
			segment.SetPoints((ICAMPoint)_Points[n], (ICAMPoint)_Points[n + 1]);
			return true;
		}

		/// <summary>
		/// The segment for a master position: a periodic cam repeats its master range, each
		/// repetition shifted by the period in the slave (returned in dOffset); before the first
		/// point the first segment and after the last point the last one continue.
		/// </summary>
		private ICAMSegment SegmentAt(ref double x, out double dOffset) {
			dOffset = 0;
			double dSpan = _Dimension.dMasterEnd - _Dimension.dMasterStart;
			if (_Periodic && dSpan > 0) {
				double k = Math.Floor((x - _Dimension.dMasterStart) / dSpan);
				x -= k * dSpan;
				dOffset = k * _Period;
			}
			ICAMSegment seg = GetSegmentWithPoint(x);
			if (seg == null && _Segments.Count > 0)
				seg = (ICAMSegment)(x < ((ICAMPoint)_Points[0]).X ? _Segments[0] : _Segments[_Segments.Count - 1]);
			return seg;
		}

		public double CalcSlaveValue(double x) {
			double dOffset;
			ICAMSegment seg = SegmentAt(ref x, out dOffset);
			return seg == null ? 0 : seg.GetY(x) + dOffset;
		}

		public double CalcVelValue(double x) {
			double dOffset;
			ICAMSegment seg = SegmentAt(ref x, out dOffset);
			return seg == null ? 0 : seg.GetV(x);
		}

		public double CalcAccValue(double x) {
			double dOffset;
			ICAMSegment seg = SegmentAt(ref x, out dOffset);
			return seg == null ? 0 : seg.GetA(x);
		}

		public double CalcJerkValue(double x) {
			double dOffset;
			ICAMSegment seg = SegmentAt(ref x, out dOffset);
			return seg == null ? 0 : seg.GetJ(x);
		}

		private delegate double SegmentValue(ICAMSegment seg);

		/// <summary>The least (bMin) or greatest value over all segments; 0 without segments.</summary>
		private double Extreme(SegmentValue value, bool bMin) {
			if (_Segments.Count == 0)
				return 0;
			double d = value((ICAMSegment)_Segments[0]);
			foreach (ICAMSegment seg in _Segments)
				d = bMin ? Math.Min(d, value(seg)) : Math.Max(d, value(seg));
			return d;
		}

		public double MinVelocity {
			get { return Extreme(delegate(ICAMSegment s) { return s.MinV; }, true); }
		}

		public double MaxVelocity {
			get { return Extreme(delegate(ICAMSegment s) { return s.MaxV; }, false); }
		}

		public double MinAcceleration {
			get { return Extreme(delegate(ICAMSegment s) { return s.MinA; }, true); }
		}

		public double MaxAcceleration {
			get { return Extreme(delegate(ICAMSegment s) { return s.MaxA; }, false); }
		}

		public double MinJerk {
			get { return Extreme(delegate(ICAMSegment s) { return s.MinJ; }, true); }
		}

		public double MaxJerk {
			get { return Extreme(delegate(ICAMSegment s) { return s.MaxJ; }, false); }
		}

		/// <summary>Copies of all data, the segments linked to the copied points.</summary>
		public ICAMDataContent GetCAMDataContent() {
			ArrayList points = CopyList(_Points);
			ArrayList segments = CopyList(_Segments);
			LinkSegments(points, segments);
			return new CAMDataContent(Name, (CAMArea)_Dimension.Clone(), _Periodic, _Period, points, segments,
				_ContinuityRequirements, CopyList(_TappetTracks), (CAMProperty)_Properties.Clone());
		}

		/// <summary>Takes copies of the data, so the content can be set again.</summary>
		public void SetCAMDataContent(ICAMDataContent content) {
			CAMDataContent data = (CAMDataContent)content;
			_Dimension = (CAMArea)data._Dimension.Clone();
			_Periodic = data._Periodic;
			_Period = data._Period;
			_Points = CopyList(data._Points);
			_Segments = CopyList(data._Segments);
			LinkSegments(_Points, _Segments);
			_ContinuityRequirements = data._ContinuityRequirements;
			_TappetTracks = CopyList(data._TappetTracks);
			_Properties = (CAMProperty)data._Properties.Clone();
		}
		#endregion

		#region ICAMObject2
		public int NumberOfTappetTracks {
			get { return _TappetTracks.Count; }
		}

		public ICAMTappetTrack GetTappetTrack(int n) {
			if (n < 0 || n >= _TappetTracks.Count)
				return null;
			return (ICAMTappetTrack)_TappetTracks[n];
		}

		public ICAMTappetTrack GetTappetTrackByID(int iID) {
			foreach (ICAMTappetTrack track in _TappetTracks)
				if (track.ID == iID)
					return track;
			return null;
		}

		public bool AppendTappetTrack(int iID) {
			if (GetTappetTrackByID(iID) != null)
				return false;
			_TappetTracks.Add(new CAMTappetTrack(iID));
			return true;
		}
		#endregion

		#region ICAMObject3
		public string Name {
			get { return _metaObject != null ? _metaObject.Name : null; }
		}

		public CAMProperty Properties {
			get { return _Properties; }
		}
		#endregion

		#region IObject
		public IMetaObject MetaObject {
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		public int CheckRelationships(IObject parentObject, IObject[] childObjects) {
			return AcceptsParentObject(parentObject) ? 0 : 1;
		}

		public bool CanRename {
			get { return true; }
		}

		public bool CheckName(string stName) {
			return Common.CheckIdentifier(stName);
		}

		public bool AcceptsParentObject(IObject parentObject) {
			return Common.AcceptsParentObject(parentObject);
		}

		public bool AcceptsChildObject(Type childObjectType) {
			return Common.AcceptsChildObject(childObjectType);
		}

		public Guid Namespace {
			get { return GUID_POUNAMESPACE; }
		}

		public void HandleRenamed() {
		}

		public string GetPositionText(long nPosition) {
			return null;
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord) {
			return null;
		}

		public IEmbeddedObject[] EmbeddedObjects {
			get { return new IEmbeddedObject[0]; }
		}

		public IUniqueIdGenerator UniqueIdGenerator {
			get { return null; }
		}
		#endregion
	}
}
