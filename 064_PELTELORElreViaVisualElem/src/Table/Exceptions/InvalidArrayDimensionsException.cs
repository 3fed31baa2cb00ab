using System;

namespace PELTELOR.ElreVia.VisualElem.Table.Exceptions
{
    /// <summary>
    /// Thrown when an array variable has a number of dimensions that the table cannot show.
    /// </summary>
    public class InvalidArrayDimensionsException : Exception
    {
        public InvalidArrayDimensionsException()
        {
        }
    }
}
