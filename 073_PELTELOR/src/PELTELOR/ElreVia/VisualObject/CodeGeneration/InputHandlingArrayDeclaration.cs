/*
 * Describes one array variable used by input handling: its base type, name and bounds. The values
 * are validated once in the constructor and then only read. A shared placeholder instance can
 * stand in wherever only the fact that some array declaration was used matters.
 */
using System;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    class InputHandlingArrayDeclaration : IArrayDeclaration
    {
        private string _stBaseType;
        private int _iLowerBound;
        private int _iUpperBound;
        private string _stVariableName;
        
        public InputHandlingArrayDeclaration(string stBaseType, string stVariableName, int iLowerBound, int iUpperBound)
        {
            // Null and empty values are rejected separately: null throws ArgumentNullException,
            // and an empty string throws ArgumentException.
            if (stBaseType == null)
                throw new ArgumentNullException("stBaseType");
            if (stBaseType.Length == 0)
                throw new ArgumentException("stBaseType");
            // Equal bounds, such as 0 and 0, pass this check; only a lower bound above the upper
            // bound throws.
            if(iLowerBound>iUpperBound)
                throw new ArgumentException("iLowerBound, iUpperBound");
            if (stVariableName == null)
                throw new ArgumentNullException("stVariableName");
            if (stVariableName.Length == 0)
                throw new ArgumentException("stVariableName");

            _stBaseType = stBaseType;
            _stVariableName = stVariableName;
            _iLowerBound = iLowerBound;
            _iUpperBound = iUpperBound;
        }

        #region IArrayDeclaration Members

        public string VariableName
        {
            get { return _stVariableName; } 
        }

        public string BaseType
        {
            get { return _stBaseType; }
        }

        public int LowerBound
        {
            get { return _iLowerBound; } 
        }

        public int UpperBound
        {
            get { return _iUpperBound; } 
        }

        #endregion

        /// <summary>
        /// use this static instance to indicate that any array declaration was used 
        /// </summary>
        public static readonly IArrayDeclaration UsesArrayDeclarationSignal = new InputHandlingArrayDeclaration("dummy", "dummy", 0, 0);
        
    }
}
