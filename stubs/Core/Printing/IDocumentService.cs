// Part of the stand-in for the platform: the service that prints the documentation of objects
// (DocumentService of part 102).
using System;

namespace PELTELOR.ElreVia.Core.Printing
{
    public interface IDocumentService
    {
        void Document(Guid[] guidObjectsToDocument, bool bTitlePage, bool bTableOfContents);
    }
}
