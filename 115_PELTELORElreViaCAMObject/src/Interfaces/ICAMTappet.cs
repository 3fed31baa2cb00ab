using System;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// What a tappet does when the master passes it. The four values are the choices of the
	/// editor's list (none, on, off, invert); the editor toggles the two bits ignore and reset.
	/// </summary>
	[Flags]
	public enum CAMTappetActionType {
		CAM_TAPPET_NONE = 0,
		ignore = 1,
		reset = 2,
		Pass = ignore,
		Release = reset,
		Invert = ignore | reset
	}

	public interface ICAMTappetAction : ICloneable {
		CAMTappetActionType ActionType { get; set; }
	}

	/// <summary>
	/// A tappet at master position X with its actions for a pass in positive and negative direction.
	/// </summary>
	public interface ICAMTappet : ICloneable {
		double X { get; set; }
		ICAMTappetAction PositivePass { get; set; }
		ICAMTappetAction NegativePass { get; set; }
	}

	/// <summary>
	/// The tappets of one track, ordered by X.
	/// </summary>
	public interface ICAMTappetTrack : ICloneable {
		int ID { get; set; }
		int NumberOfTappets { get; }
		int GetIndexOfTappet(ICAMTappet ct);
		bool ModifyTappet(int n, ICAMTappet tappet);
		bool ModifyTappet(ICAMTappet tOrig, ICAMTappet tNew);
		ICAMTappet GetTappet(int n);
		ICAMTappet GetClosestTappet(double x);
		int InsertTappet(double x);
		bool DeleteTappet(ICAMTappet ct);
		bool DeleteTappet(int n);
	}
}
