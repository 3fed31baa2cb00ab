/*
 * Numeric codes and flag values for paint commands, native controls, image and text drawing, and
 * events, plus a plain structure for native control parameters.
 */
namespace PELTELOR.ElreVia.VisualPaintCommands
{
	public enum CallNativeControlMethodFlags
	{
		CNCMF_WITHOUT_RESULT = 1,
		CNCMF_WITH_RESULT = 2,
	}

	/// <summary>
	/// Each tag has an explicit number, so reordering members keeps the values; 21, 22 and 38 to 43
	/// are unassigned.
	/// </summary>
	internal enum CommandTag : uint
	{
		DrawRect = 1,
		DrawPolygon = 2,
		DrawTextA = 3,
		SetFill = 4,
		SetLine = 5,
		SetFont = 6,
		InvalidateRect = 7,
		ClipRect = 8,
		UnClipRect = 9,
		OpenEditControl = 10,
		DrawTextW = 11,
		EditControlResponse = 12,
		DrawBitmap = 13,
		DrawTooltipA = 14,
		DrawTooltipW = 15,
		CloseTooltip = 16,
		ExecuteCommand = 17,
		SetRenderLocation = 18,
		DrawImage = 19,
		ExecuteClientProgram = 20,
		DrawButtonOnClient = 23,
		SetCursor = 24,
		OpenEditControl2 = 25,
		CreateNativeControl = 26,
		CallNativeControlMethod = 27,
		MoveNativeControl = 28,
		ShowNativeControl = 29,
		SetGradientFill = 30,
		DrawRectRelative = 31,
		StartMeasureString = 32,
		MeasureStringA = 33,
		MeasureStringW = 34,
		EndMeasureString = 35,
		DrawPie = 36,
		SetVisualizationName = 37,
		DrawPixels = 44,
	}

	/// <summary>
	/// Values are distinct powers of two and can be combined bitwise: DBF_ISOTROPIC, DBF_HCENTER
	/// and DBF_VCENTER give 1 + 128 + 1024 = 1153.
	/// </summary>
	public enum DrawImageFlags
	{
		DBF_ISOTROPIC = 1,
		DBF_ANISOTROPIC = 2,
		DBF_FIXED = 4,
		DBF_SHOWFRAME = 8,
		DBF_CLIPFRAME = 16,
		DBF_TRANSPARENT = 32,
		DBF_LEFT = 64,
		DBF_HCENTER = 128,
		DBF_RIGHT = 256,
		DBF_TOP = 512,
		DBF_VCENTER = 1024,
		DBF_BOTTOM = 2048,
	}

	/// <summary>
	/// Also powers of two, starting at 16, which leaves the values 1 to 8 unused by this enum.
	/// </summary>
	public enum DrawTextFlags
	{
		DTF_AUTO_SHRINK_TEXT = 16,
		DTF_CALCULATE_RESULTING_POSITION = 32,
		DTF_DRAW_RELATIVE = 64,
		DTF_ROTATE = 128,
	}

	internal enum EventTags
	{
		EditboxReturn = 512,
		InvalidateTooltip = 513,
		CallNativeContolMethodResult = 515,
		MeasureStringResult = 518,
	}

	public enum ExecuteCommandType
	{
		EC_START_PROCESS = 0,
		EC_PRINT = 1,
	}

	public enum ShowNativeControlFlags
	{
		SNCF_SHOW = 1,
		SNCF_HIDE = 2,
	}

	public struct NativeControlParam
	{
		public uint dwType;
		public uint dwSize;
		public uint dwFlags;
		public bool bValid;
		public object obj;
	}
}
