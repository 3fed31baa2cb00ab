// Part of the stand-in for the platform: the exceptions of the visualization styles (part 121 throws them; no part
// defines the base classes).
using System;

namespace PELTELOR.ElreVia.VisualStyles
{
    public class VisualStylesException : Exception
    {
        public VisualStylesException() { }
        public VisualStylesException(string stMessage) : base(stMessage) { }
        public VisualStylesException(string stMessage, Exception inner) : base(stMessage, inner) { }
    }

    public class VisualStylesRepositoryException : VisualStylesException
    {
        public VisualStylesRepositoryException() { }
        public VisualStylesRepositoryException(string stMessage) : base(stMessage) { }
        public VisualStylesRepositoryException(string stMessage, Exception inner) : base(stMessage, inner) { }
    }

    public class VisualStylesInvalidStyleDefinitionRepositoryException : VisualStylesRepositoryException
    {
        public VisualStylesInvalidStyleDefinitionRepositoryException(string stMessage) : base(stMessage) { }
        public VisualStylesInvalidStyleDefinitionRepositoryException(string stMessage, Exception inner) : base(stMessage, inner) { }
    }
}
