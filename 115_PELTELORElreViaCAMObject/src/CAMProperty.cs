using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// The properties of the table that is made of a cam: the number of its points.
	/// </summary>
	[
	StorageVersion("3.3.0.0"),
	TypeGuid("{7C7A54ED-A524-4A29-9DD1-74509A8284BA}")
	]
	public class CAMProperty : GenericObject2 {
		[
		DefaultDuplication(DuplicationMethod.ByValue),
		StorageVersion("3.3.0.0"),
		DefaultSerialization("Points")
		]
		private int _iPoints;

		/// <summary>A table of 256 points by default.</summary>
		public CAMProperty() {
			_iPoints = 256;
		}

		public int Points {
			get { return _iPoints; }
			set { _iPoints = value; }
		}
	}
}
