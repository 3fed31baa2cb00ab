// Thrown when a visual instance names a visualization that does not exist; the class was missing from the source.
using System;

namespace PELTELOR.ElreVia.VisualObject
{
    [Serializable]
    public class VisualObjectNotExistingException : Exception
    {
        public VisualObjectNotExistingException(object id)
            : base(string.Format("The visualization '{0}' does not exist.", id))
        {
            Id = id;
        }

        public object Id { get; private set; }
    }
}
