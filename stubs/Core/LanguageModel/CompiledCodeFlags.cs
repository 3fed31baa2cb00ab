// Part of the stand-in for the platform: the flags of a POU's compiled code.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>The flags of a POU's compiled code; stored with it (hence its TypeGuid).</summary>
    [Flags]
    [TypeGuid("{9E4A7C21-5D3B-4F80-A6C9-1B2E8D7F4A05}")]
    public enum CompiledCodeFlags : ushort
    {
        None = 0
    }
}
