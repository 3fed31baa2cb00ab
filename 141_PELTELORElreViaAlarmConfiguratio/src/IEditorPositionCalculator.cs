/*
 * Encodes a subelement, row and column into an editor position and decodes one back again;
 * decoding reports success as a bool.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IEditorPositionCalculator
	{
		EditorPosition CalculateEditorPosition(EmbeddedSubelement eOffset, int iRowIdentifier, byte byCol);
		bool DetermineEditorPosition(EditorPosition position, out EmbeddedSubelement offset, out int iRowIdentifier, out byte byCol);
	}
}
