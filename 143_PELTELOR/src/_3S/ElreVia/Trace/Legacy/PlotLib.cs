namespace PELTELOR.ElreVia.Trace.Legacy
{
	/// <summary>
	/// Legacy constants defined in resource header file
	/// </summary>
	internal static class PlotLib
	{
		// constants defined in resource header file

		// flags
		public const int PLLS_DONTWRITE = 0;

		// grip types
		/// <summary> unused </summary>
		public const int GCGT_NOTYPE = 0;
		/// <summary> Draw points and lines. </summary>
		public const int GCGT_LINES_DOTS = 1;
		/// <summary> Draw points without connecting lines </summary>
		public const int GCGT_POINTS = 2;
		/// <summary> unused </summary>
		public const int GCGT_CURVES = 3;
		/// <summary> Draw steps (like digital ones), with points </summary>
		public const int GCGT_STEPS_DOTS = 4;
		/// <summary> Same as <see cref="GCGT_LINES_DOTS"/> </summary>
		public const int GCGT_DOTS = 5;
		/// <summary> unused </summary>
		public const int GCGT_CIRCLEPOINTS = 6;
		/// <summary> unused </summary>
		public const int GCGT_BOXPOINTS = 7;
		/// <summary> Draw lines without points </summary>
		public const int GCGT_LINES_NO_POINTS = 8;
		/// <summary> Draw steps without points </summary>
		public const int GCGT_STEPS_NO_POINTS = 9;
		/// <summary> Draw lines with points </summary>
		public const int GCGT_LINES_POINTS = 10;
		/// <summary> Draw steps with points </summary>
		public const int GCGT_STEPS_POINTS = 11;
	}

}
