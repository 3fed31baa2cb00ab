/*
 * Holds a name and type pair as an IVisualInterfaceVariable for placeholders handled by an
 * element, and parses a list of such pairs from one string. Arrays of these feed
 * VisualizationParameters.AdditionalElementPlaceholders.
 */
using System;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
    internal class ElementHandledPlaceholder : IVisualInterfaceVariable
    {
        String _stName;
        String _stType;

        internal ElementHandledPlaceholder(String stName, String stType)
        {
            _stName = stName;
            _stType = stType;
        }

        public String Name { get { return _stName; } }
        public String Type { get { return _stType; } }
        /// <summary>
        /// Such a placeholder is never a reference and always reports the plain Variable type.
        /// </summary>
        public Boolean Reference { get { return false; } }
        public Operator VariableType { get { return Operator.Variable; } }

        /// <summary>
        /// Entries are split on ';' and each entry on ','; empty pieces are dropped, so
        /// "A,INT;;B,BOOL" gives two placeholders and "A,,INT" still parses. An entry without
        /// exactly two pieces, such as "A", leaves its array slot null but still counts toward the
        /// array length.
        /// </summary>
        internal static ElementHandledPlaceholder[] CreateElementHandledPlaceholder(String stAdditionalPlaceholder)
        {
            String[] astSplitted = stAdditionalPlaceholder.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int iSplittedLength = astSplitted.Length;
            ElementHandledPlaceholder[] astElementHandledPlaceholder = new ElementHandledPlaceholder[iSplittedLength];
            for (int i = 0; i < iSplittedLength; i++)
            {
                String[] astNameTypeSplitted = astSplitted[i].Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (2 == astNameTypeSplitted.Length)
                {
                    String stName = astNameTypeSplitted[0];
                    String stType = astNameTypeSplitted[1];
                    astElementHandledPlaceholder[i] = new ElementHandledPlaceholder(stName, stType);
                }
            }

            return astElementHandledPlaceholder;
        }

        public override String ToString()
        {
            return _stName + "," + _stType;
        }
    }
}
