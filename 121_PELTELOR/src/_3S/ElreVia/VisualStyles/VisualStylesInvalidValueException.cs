using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>Exception from the visualization styles manager indicating an invalid value</summary>
	public class VisualStylesInvalidValueException : VisualStylesException
	{
		#region Constructor

		/// <summary>Exception from the visualization styles manager indicating an invalid value</summary>
		/// <param name="stFoundType">The found type</param>
		/// <param name="stExpectedType">The expected type</param>
		public VisualStylesInvalidValueException(string stFoundType, string stExpectedType) : base(string.Format(Resources.Strings.InvalidValueType, stFoundType, stExpectedType))
		{
		}

		#endregion
	}
}
