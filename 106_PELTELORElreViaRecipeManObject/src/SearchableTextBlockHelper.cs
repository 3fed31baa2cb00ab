using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Hilfsklasse zum Erzeugen einer <see cref="SearchableTextBlock"/>-Struct.
    /// </summary>
    public class SearchableTextBlockHelper
    {
        private StringBuilder _sbTemp = new StringBuilder();
        private ArrayList _alOffsets = new ArrayList();
        private ArrayList _alPositions = new ArrayList();

        /// <summary>
        /// Fügt ein Stück Text (Wort, Zeichenkette) sowie die zugehörige Position hinzu.
        /// </summary>
        /// <param name="st">Zeichenkette</param>
        /// <param name="lPos">Position, die dem Textstück zugeordnet wird.</param>
        public void AddText(string st, long lPos)
        {
            // Each offset is the index where its piece starts in Text, and every piece is followed
            // by a space. Example: ("A", 10) then ("BC", 20) gives "A BC ", offsets [0, 2] and IDs
            // [10, 20].
            if (_alOffsets.Count == 0)
            {
                _alOffsets.Add(0);
            }
            else
            {

                // Offsets must stay int and positions long to match the int[] and long[] copies
                // made in GetTextBlock.
                _alOffsets.Add(_sbTemp.Length);
            }
            _alPositions.Add(lPos);
            _sbTemp.AppendFormat("{0} ", st);
        }
        /// <summary>
        /// Gibt die SearchableTextBlock-Struct nach dem Hinzufügen von Textstücken zurück.
        /// </summary>
        public SearchableTextBlock GetTextBlock()
        {
            Debug.Assert(_alPositions.Count == _alOffsets.Count);
            SearchableTextBlock sttRet;
            sttRet = new SearchableTextBlock();
            sttRet.Text = _sbTemp.ToString();
            sttRet.PositionOffsets = new int[_alOffsets.Count];
            _alOffsets.CopyTo(sttRet.PositionOffsets);
            sttRet.PositionIds = new long[_alPositions.Count];
            _alPositions.CopyTo(sttRet.PositionIds);
            return sttRet;
        }
    }
}
