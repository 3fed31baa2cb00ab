// Part of the stand-in for the platform: the form in which the CANopen editors (part 032) ask the library loader for
// the libraries that an application references.
using System;

namespace PELTELOR.ElreVia.LibManObject
{
    public static class LibraryLoaderCallForms
    {
        /// <summary>As GetReferencedLibraries(project, application, title, company): the stand-in's libraries are
        /// referenced directly by the application's library manager, so both flags (through referenced libraries,
        /// also placeholders) give the same answer.</summary>
        public static string[] GetReferencedLibraries(this ILibraryLoader10 loader, int nProjectHandle, Guid applicationObjectGuid, string stTitle, string stCompany, bool bRecursive, bool bIncludePlaceholders)
        {
            return loader.GetReferencedLibraries(nProjectHandle, applicationObjectGuid, stTitle, stCompany);
        }

        /// <summary>The same form for the earlier loader versions (the EtherCAT services of part 157 ask ILibraryLoader8).</summary>
        public static string[] GetReferencedLibraries(this ILibraryLoader3 loader, int nProjectHandle, Guid applicationObjectGuid, string stTitle, string stCompany, bool bRecursive, bool bIncludePlaceholders)
        {
            return loader.GetReferencedLibraries(nProjectHandle, applicationObjectGuid, stTitle, stCompany);
        }
    }
}
