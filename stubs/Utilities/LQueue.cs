// Part of the stand-in for the platform: the platform's generic queue (a Queue<T> under its own name).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class LQueue<T> : Queue<T>
    {
        public LQueue()
        {
        }

        public LQueue(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}
