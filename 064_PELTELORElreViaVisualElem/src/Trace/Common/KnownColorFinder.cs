using System;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.Trace.Common
{
	/// <summary>
	/// Finds the known (web) colours by value or by name. The system colours (window, control ...)
	/// are left out: their value depends on the desktop scheme.
	/// </summary>
	internal sealed class KnownColorFinder
	{
		private static readonly KnownColorFinder s_instance = new KnownColorFinder();

		private KnownColorFinder()
		{
		}

		public static KnownColorFinder Instance
		{
			get { return s_instance; }
		}

		/// <summary>
		/// The first known colour with the ARGB value; Color.Empty if there is none.
		/// </summary>
		public Color FindKnownColor(int iArgb)
		{
			foreach (KnownColor knownColor in Enum.GetValues(typeof(KnownColor)))
			{
				Color color = Color.FromKnownColor(knownColor);
				if (!color.IsSystemColor && color.ToArgb() == iArgb)
				{
					return color;
				}
			}
			return Color.Empty;
		}

		/// <summary>
		/// Whether the name (case ignored) is that of a known colour.
		/// </summary>
		public bool IsKnownColor(string stName)
		{
			if (string.IsNullOrEmpty(stName))
			{
				return false;
			}
			foreach (KnownColor knownColor in Enum.GetValues(typeof(KnownColor)))
			{
				if (!Color.FromKnownColor(knownColor).IsSystemColor && string.Equals(knownColor.ToString(), stName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
