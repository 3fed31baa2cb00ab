using System;
using PELTELOR.ElreVia._PlotLib;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// The guids of the edit commands and views the editor works with, and the sizes of the tappet
	/// panel (pixels).
	/// </summary>
	internal static class Common
	{
		public static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		public static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		public static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		public static readonly Guid GUID_TOOLBOXVIEWFACTORY = new Guid("{1C243B97-28C7-494b-BF6C-4B158342FA86}");
		public static readonly Guid GUID_PROPERTYVIEWFACTORY = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");
		public static readonly Guid GUID_NODEITEMFACTORY = new Guid("{2464F36C-FAA7-4680-AB6D-44DA67CA9035}");

		/// <summary>Half the width of a tappet, and the inset of the tappet row at both ends.</summary>
		public const int TAPPETSIZE = 10;
		/// <summary>The size of the centre and of the four action toggles of a tappet.</summary>
		public const int TAPPETARROWSIZE = 6;
		/// <summary>The height of a track row, and of the axis band above the rows.</summary>
		public const int TAPPETTRACKHEIGHT = 40;
		/// <summary>The width of the track ID box at the left of a row.</summary>
		public const int TAPPETTEXTWIDTH = 50;
	}

	/// <summary>The graph type of the printed points (drawn as circles, as the graph window draws them).</summary>
	internal static class PEN
	{
		public const int TAB = GraphTypeConfigClass.GCGT_CIRCLEPOINTS;
	}
}
