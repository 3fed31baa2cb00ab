using System;

namespace PELTELOR.ElreVia.VisualElem.Table.Exceptions
{
    /// <summary>
    /// Thrown when an array's lower bound is greater than its upper bound.
    /// </summary>
    public class ReverseArrayBoundsException : Exception
    {
        private readonly int _iLowerBound;
        private readonly int _iUpperBound;

        public ReverseArrayBoundsException(int iLowerBound, int iUpperBound)
        {
            _iLowerBound = iLowerBound;
            _iUpperBound = iUpperBound;
        }

        public int GetLowerBound()
        {
            return _iLowerBound;
        }

        public int GetUpperBound()
        {
            return _iUpperBound;
        }
    }
}
