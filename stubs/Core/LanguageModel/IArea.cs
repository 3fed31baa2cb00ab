// Part of the stand-in for the platform: the data areas of an application (memory ranges that the
// linker places; code refers to their addresses through relocations).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    [Flags]
    public enum AreaFlags
    {
        None = 0,
        /// <summary>The area holds global variables (memory).</summary>
        VG = 0x01,
        /// <summary>The area holds instances of function blocks and programs.</summary>
        Instance = 0x02,
        /// <summary>The area holds the retain and persistent variables, whose values a warm reset keeps.</summary>
        Retain = 0x10,
        /// <summary>The area keeps its content over a restart (the boot application goes there).</summary>
        LongMemory = 0x20
    }

    public interface IArea
    {
        /// <summary>The area's number, by which relocations name it.</summary>
        int Index { get; }
        AreaFlags Flags { get; }
        /// <summary>The address at which the linker placed the area.</summary>
        long StartAddress { get; }
        /// <summary>The area's bytes.</summary>
        int Size { get; }
    }

    public interface IArea2 : IArea
    {
        /// <summary>The checksum of the area's layout.</summary>
        uint Checksum { get; }
    }

    /// <summary>An area whose values the device keeps (retain, persistent).</summary>
    public interface IPersistentArea : IArea
    {
        uint Checksum { get; }
    }

    /// <summary>A data area of the stand-in compiler.</summary>
    public class Area : IArea
    {
        public Area(int nIndex, AreaFlags flags)
        {
            Index = nIndex;
            Flags = flags;
        }

        /// <summary>An area placed at lStartAddress with nSize bytes.</summary>
        public Area(int nIndex, AreaFlags flags, long lStartAddress, int nSize) : this(nIndex, flags)
        {
            StartAddress = lStartAddress;
            Size = nSize;
        }

        public int Index { get; private set; }
        public AreaFlags Flags { get; private set; }
        public long StartAddress { get; private set; }
        public int Size { get; private set; }
    }
}
