/*
 * Pairs an enumeration member, qualified as Visu_Types.<name>, with an integer. For example,
 * ("Rect", 2) yields EnumValue Visu_Types.Rect and Value 2.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    public class VisuType
    {
        private string _stEnum;
        private int _int;

        public VisuType(string stEnumWithoutBase, int intVal)
        {
            string baseName = "Visu_Types";
            _stEnum = String.Format("{0}.{1}", baseName, stEnumWithoutBase);
            _int = intVal;
        }

        public string EnumValue
        {
            get
            {
                return _stEnum;
            }
        }

        public int Value
        {
            get
            {
                return _int;
            }
        }
    }
    
}
