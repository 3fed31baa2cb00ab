// Part of the stand-in for the platform: the interface IInputAction4 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
using System;
using System.Collections.Generic;
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputAction4 : IInputAction3
    {
        IEnumerable<IInputCodeSnippet> STSnippets { get; }
        bool SetSnippetValue(String stSnippet, Byte btTag);
    }
}
