// Part of the stand-in for the platform: the base exceptions of the visual element repository (part 122 derives
// from them; no part defines them): any repository error, and an element type that is not installed.
using System;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    public abstract class VisualElementRepositoryException : Exception
    {
        protected VisualElementRepositoryException() { }

        protected VisualElementRepositoryException(string stMessage, Exception innerException) : base(stMessage, innerException) { }
    }

    public abstract class VisualElementNotInstalledExceptionBase : VisualElementRepositoryException
    {
        public abstract string ElementType { get; }

        protected abstract string ExceptionMessage { get; }

        public override string Message
        {
            get { return ExceptionMessage; }
        }
    }
}
