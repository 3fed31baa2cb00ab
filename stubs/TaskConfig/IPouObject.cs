// Part of the stand-in for the platform: the calls of POUs in a task (TaskConfig).
using System;
using System.Collections;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface IPouObject
    {
        long Id { get; set; }

        string Name { get; set; }

        string Comment { get; set; }
    }

    public interface IPouObjectList : ICollection, ICloneable
    {
        int Add(IPouObject pou);

        void Insert(int nIndex, IPouObject pou);

        void Remove(IPouObject pou);

        void RemoveAt(int nIndex);

        void Clear();

        IPouObject this[int nIndex] { get; set; }
    }
}
