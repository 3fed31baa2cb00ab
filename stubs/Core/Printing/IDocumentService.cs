// Part of the stand-in for the platform: the service that prints the documentation of objects
// (DocumentService of part 102), and its version that also previews it.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Printing
{
    public interface IDocumentService
    {
        void Document(Guid[] guidObjectsToDocument, bool bTitlePage, bool bTableOfContents);
    }

    public interface IDocumentService2 : IDocumentService
    {
        void PreviewDocument(IWin32Window parentWindow, Guid[] guidObjectsToDocument, bool bTitlePage, bool bTableOfContents);
    }
}
