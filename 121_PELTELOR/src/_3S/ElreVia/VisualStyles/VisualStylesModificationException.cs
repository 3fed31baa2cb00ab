using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>Exception from the visualization styles manager indicating that a style could not be modified</summary>
	public class VisualStylesModificationException : VisualStylesException
	{
		#region Constructor

		public VisualStylesModificationException(string stMsg) : base(stMsg)
		{
		}

		/// <summary>
		/// Keeps the original failure as InnerException while showing the given message.
		/// </summary>
		public VisualStylesModificationException(string stMsg, Exception exInner) : base(stMsg, exInner)
		{
		}

		#endregion
	}
}
