/*
 * Packs an embedded-subelement offset, a row identifier and a column index into one 64-bit
 * EditorPosition, and unpacks them again. Both directions use the shifts from
 * EditorPositionBitShifts and the masks from EditorPositionMask.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	[TypeGuid("{F6838BCD-CAE1-4578-823F-8CE0B12BD9C2}")]
	internal sealed class EditorPositionCalculator : IEditorPositionCalculator
	{
		private const byte MAX_COLUMNS_PER_ROW = 31;
		#region IEditorPositionCalculator メンバ

		public EditorPosition CalculateEditorPosition(EmbeddedSubelement eOffset, int iRowIdentifier, byte byCol)
		{
			// Columns 0 to 31 are accepted; 32 or more throws ArgumentException.
			if (byCol > MAX_COLUMNS_PER_ROW)
			{
				throw new System.ArgumentException(String.Format(Strings.InvalidColumnIndex_Error, byCol, MAX_COLUMNS_PER_ROW));
			}

			Int64 eEditorPos = (Int64)iRowIdentifier << (int)EditorPositionBitShifts.RowIdentifier;
			// Masking after the shift drops row bits that would spill into other fields, such as
			// the sign-extended high bits of a negative hash.
			eEditorPos &= (Int64)EditorPositionMask.RowIdentifier;
			eEditorPos |= ((Int64)eOffset << (int)EditorPositionBitShifts.Offset);
			eEditorPos |= (Int64)byCol << (int)EditorPositionBitShifts.Col;
			return (EditorPosition)eEditorPos;
		}

		public bool DetermineEditorPosition(EditorPosition position, out EmbeddedSubelement offset, 
			out int iRowIdentifier, out byte byCol)
		{
			bool bIsInline = false;
			offset = (EmbeddedSubelement)0;
			iRowIdentifier = -1;
			byCol = 0xff;

			Int64 position64 = (Int64)position;

			int nOffset = (int)((position64 & (Int64)EditorPositionMask.Offset) >> (int)EditorPositionBitShifts.Offset);
			// A zero offset field means the position is not inline. In that case the outputs keep
			// their marker values: offset 0, row -1 and column 0xff.
			if (nOffset != 0)
			{
				bIsInline = true;
				offset = (EmbeddedSubelement)nOffset;
				iRowIdentifier = (int)((position64 & (Int64)EditorPositionMask.RowIdentifier) >> (int)EditorPositionBitShifts.RowIdentifier);
				byCol = (byte)((position64 & (Int64)EditorPositionMask.Col) >> (int)EditorPositionBitShifts.Col);
			}
			return bIsInline;
		}
		#endregion
	}
}
