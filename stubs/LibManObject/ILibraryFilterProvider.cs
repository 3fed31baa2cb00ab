// Part of the stand-in for the platform: a plug-in that hides libraries from the Add Library dialog
// (part 083).
using System;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryFilterProvider
    {
        bool DisplayLibrary(int nProjectHandle, Guid objectGuid, string stLibraryDisplayName, bool bAdvanced);
    }
}
