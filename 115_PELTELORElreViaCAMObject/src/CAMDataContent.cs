/*
 * Bundles what makes up one CAM object: its name, area, periodicity and period, point, segment and
 * tappet track lists, continuity requirements and properties. The constructor stores each argument
 * as given, so the lists and objects stay shared with the caller rather than copied.
 */
using System.Collections;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.CAMObject {
	/// <summary>
	/// Represents a CAMObject as a class. 
	/// </summary>
	internal class CAMDataContent : ICAMDataContent {
		#region Attributes
		public string				_Name;
		public CAMArea				_Dimension;
		public bool					_Periodic;
		public double				_Period;
		public ArrayList				_Points;
		public ArrayList				_Segments;
		public uint				_ContinuityRequirements;
		public ArrayList				_TappetTracks;
		public CAMProperty _Properties; 
		#endregion

		#region Constructors
		public CAMDataContent(string Name, CAMArea Dimension, bool Periodic, double Period, ArrayList Points, ArrayList Segments, 
			uint ContinuityRequirements, ArrayList TappetTracks, CAMProperty Properties) {

			_Name = Name;
			_Dimension = Dimension;
			_Periodic = Periodic;
			_Period = Period;
			_Points = Points;
			_Segments = Segments;
			_ContinuityRequirements = ContinuityRequirements;
			_TappetTracks = TappetTracks;
			_Properties = Properties;
		}
		#endregion
	}
}
