/*
 * Holds one point of a CAM profile: a position X with the value Y and the derivatives V, A and J
 * there, each paired with a flag saying whether it may be edited. All ten fields are serialized
 * and duplicated by value. Segments read X to place their ends and, when a fit fails, write Y, V,
 * A and J back into the same instance, so one point object can be shared between owners. Equals
 * and Clone both cover every field.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// Represents a point in a CAMObject.
	/// </summary>
	[
	StorageVersion("3.3.0.0"),
	TypeGuid("{33AF5B4B-B53E-4699-8A38-5B974F57F906}")]
	public class CAMPoint : GenericObject2, ICAMPoint2 {

		/// <summary>
		/// Position along the segment axis; CAMStandardSegment maps X into its normalized parameter
		/// t and divides by the X span between its two end points.
		/// </summary>
		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("X")
		]
		private double _X;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Y")
		]
		private double _Y;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("V")
		]
		private double _V;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("A")
		]
		private double _A;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("J")
		]
		private double _J;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("XEditable")
		]
		private bool _XEditable;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("YEditable")
		]
		private bool _YEditable;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("VEditable")
		]
		private bool _VEditable;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("AEditable")
		]
		private bool _AEditable;

		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("JEditable")
		]
		private bool _JEditable;

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public CAMPoint() {
			// A default point sits at zero on every value; X, Y, V and A start editable, J does
			// not.
			_XEditable = true;
			_YEditable = true;
			_VEditable = true;
			_AEditable = true;
			_JEditable = false;
		}

		/// <summary>
		/// Constructor with five parameters
		/// </summary>
		public CAMPoint(double X, double Y, double V, double A, double J) {
			_X = X;
			_Y = Y;
			_V = V;
			_A = A;
			_J = J;
			// Same editability defaults as the parameterless constructor.
			_XEditable = true;
			_YEditable = true;
			_VEditable = true;
			_AEditable = true;
			_JEditable = false;
		}

		/// <summary>
		/// Constructor with five parameters and five boolean values
		/// </summary>
		public CAMPoint(double X, double Y, double V, double A, double J, bool XE, bool YE, bool VE, bool AE, bool JE) {
			_X = X;
			_Y = Y;
			_V = V;
			_A = A;
			_J = J;
			_XEditable = XE;
			_YEditable = YE;
			_VEditable = VE;
			_AEditable = AE;
			_JEditable = JE;
		}

		public double X {
			get {return _X;}
			set {_X = value;}
		}

		public double Y {
			get {return _Y;}
			set {_Y = value;}
		}

		public double V {
			get {return _V;}
			set {_V = value;}
		}

		public double A {
			get {return _A;}
			set {_A = value;}
		}

		public double J {
			get {return _J;}
			set {_J = value;}
		}

		public bool IsXEditable {
			get {return _XEditable;}
			set {_XEditable = value;}
		}

		public bool IsYEditable {
			get {return _YEditable;}
			set {_YEditable = value;}
		}

		public bool IsVEditable {
			get {return _VEditable;}
			set {_VEditable = value;}
		}

		public bool IsAEditable {
			get {return _AEditable;}
			set {_AEditable = value;}
		}

		public bool IsJEditable {
			get {return _JEditable;}
			set {_JEditable = value;}
		}

		/// <summary>
		/// Two points are equal only when all five values and all five flags match exactly. The
		/// doubles are compared with ==, so a NaN value never equals anything and 0 equals -0.
		/// Objects that are not CAMPoint, including null, give false.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is CAMPoint) {
				CAMPoint test = (CAMPoint) obj;
				if (this._X == test._X &&
					this._Y == test._Y &&
					this._V == test._V &&
					this._A == test._A &&
					this._J == test._J &&
					this._XEditable == test._XEditable &&
					this._YEditable == test._YEditable &&
					this._VEditable == test._VEditable &&
					this._AEditable == test._AEditable &&
					this._JEditable == test._JEditable)
					return true;
				else 
					return false;
			}
			else
				return false;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override object Clone() {
			// The ten-argument constructor copies the editability flags too, so the clone keeps
			// the source's flags rather than the defaults; AfterClone then runs on the new
			// instance.
			CAMPoint nt = new CAMPoint(_X, _Y, _V, _A, _J, _XEditable, _YEditable, _VEditable, _AEditable, _JEditable);
			nt.AfterClone();
			return nt;
		}
	}
}
