// Part of the stand-in for the platform: the platform's generic stack (a Stack<T> under its own name).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class LStack<T> : Stack<T>
    {
        public LStack()
        {
        }

        public LStack(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}
