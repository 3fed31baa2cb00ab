// Part of the stand-in for the platform: the compiled code of a POU, as a back end hands it to the linker.
using System.IO;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface ICompiledCode
    {
        int CodeSize { get; }
        /// <summary>Writes the code bytes.</summary>
        void GetCode(BinaryWriter binwriter);
        IRelocationList RelocationList { get; }
        /// <summary>Where the linker placed the code.</summary>
        IDataLocation Location { get; set; }
    }

    public interface ICompiledCode2 : ICompiledCode
    {
        /// <summary>The stream of the code bytes.</summary>
        Stream GetCode();
    }

    public interface ICompiledCode3 : ICompiledCode2
    {
        /// <summary>Drops the code entries kept for the listing.</summary>
        void ClearListEntries();
    }

    public interface ICompiledCode4 : ICompiledCode3
    {
        bool GetFlag(CompiledCodeFlags flag);
        void SetFlag(CompiledCodeFlags flag, bool bSet);
    }

    public interface ICompiledCode5 : ICompiledCode4
    {
    }
}
