// Part of the stand-in for the platform: event arguments that carry one value (the composer's editors
// report with them).
using System;

namespace PELTELOR.ElreVia.Composer
{
    public class EventArgsT<T> : EventArgs
    {
        public EventArgsT(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
