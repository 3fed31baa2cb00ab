using System;
using _3S.ElreVia.Utilities;

namespace _3S.ElreVia.VisualStyles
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
