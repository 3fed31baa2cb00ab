/*
 * Fixed component identifiers that ControlAndModel uses to create the style content control and
 * model.
 */
using System;

namespace PELTELOR.VisualStylesEditor
{
	static class Guids
	{
		internal static readonly Guid StyleContentControl = new Guid("{E5A4A9F3-449E-41d6-BC76-7766FE97E319}");
		internal static readonly Guid StyleContentModel = new Guid("{DB613CB4-4201-4cf8-9EA0-CA46EED465CA}");
	}
}
