using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// A cam disc as its editor sees it: the master/slave area, the points with the segments
	/// between them, and the slave value, velocity, acceleration and jerk at a master position.
	/// </summary>
	public interface ICAMObject : IObject {
		string Name { get; }
		ICAMArea Dimension { get; }
		bool Periodic { get; set; }
		double Period { get; set; }
		ICAMSegmentManager CAMSegmentManager { get; }

		int NumberOfPoints { get; }
		/// <summary>null for an index outside the points.</summary>
		ICAMPoint GetPoint(int n);
		int GetIndexOfPoint(ICAMPoint point);
		ICAMPoint GetClosestPoint(double x);
		bool ModifyPoint(int n, ICAMPoint point);
		bool ModifyPoint(ICAMPoint pointOrig, ICAMPoint pointNew);
		int InsertPoint(double x, double y, double v, double a, double j);
		/// <summary>Deletes a point (not the first or last), a tappet or a tappet track.</summary>
		bool DeleteObject(object o);

		int NumberOfSegments { get; }
		ICAMSegment GetSegment(int n);
		int GetIndexOfSegment(ICAMSegment segment);
		ICAMSegment GetSegmentWithPoint(double x);
		bool ModifySegment(int n, ICAMSegment segment);

		double CalcSlaveValue(double x);
		double CalcVelValue(double x);
		double CalcAccValue(double x);
		double CalcJerkValue(double x);
		double MinVelocity { get; }
		double MaxVelocity { get; }
		double MinAcceleration { get; }
		double MaxAcceleration { get; }
		double MinJerk { get; }
		double MaxJerk { get; }

		/// <summary>A copy of the cam's data, for undo.</summary>
		ICAMDataContent GetCAMDataContent();
		void SetCAMDataContent(ICAMDataContent content);
	}

	/// <summary>The second version adds the tappet tracks.</summary>
	public interface ICAMObject2 : ICAMObject {
		int NumberOfTappetTracks { get; }
		ICAMTappetTrack GetTappetTrack(int n);
		/// <summary>null where no track has the ID.</summary>
		ICAMTappetTrack GetTappetTrackByID(int iID);
		/// <summary>false where a track with the ID exists already.</summary>
		bool AppendTappetTrack(int iID);
	}

	/// <summary>The third version adds the properties of the generated table.</summary>
	public interface ICAMObject3 : ICAMObject2 {
		CAMProperty Properties { get; }
	}

	/// <summary>A copy of a cam's data (CAMDataContent).</summary>
	public interface ICAMDataContent {
	}

	/// <summary>
	/// Says whether a cam may be created below a parent object; the cam asks every loaded one.
	/// </summary>
	public interface ICAMObjectPermission {
		bool AllowCreationBelow(IObject parentObj);
	}
}
