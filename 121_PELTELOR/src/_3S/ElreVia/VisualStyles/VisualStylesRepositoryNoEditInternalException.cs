using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Exception from the component repository indicating that there was a attempt to edit the internal repository
	/// </summary>
	public class VisualStylesRepositoryNoEditInternalException : VisualStylesRepositoryException
	{
		#region Constructor

		/// <summary>
		/// The message always comes from the NoEditInternalRepository resource, so callers pass
		/// nothing.
		/// </summary>
		public VisualStylesRepositoryNoEditInternalException() : base(Resources.Strings.NoEditInternalRepository)
		{
		}

		#endregion
	}
}
