// Part of the stand-in for the platform: the searcher of the global text list that holds a text
// (implemented by part 034's GlobalTextListSearcher).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TextList
{
    public interface IGlobalTextListSearcher
    {
        void Initialize(int iSearchingProject, Guid gdSearchingObject, bool bApplicationGuid);

        IMetaObjectStub SearchForTextList(string stText, out bool bExists, out string stId);
    }
}
