/*
 * Static lookups that return the editor page currently active in the front editor of the engine
 * frame, typed as CommunicationPage, SimpleComPage or ApplicationsPage. Each lookup walks the same
 * chain: the active view must be an editor frame, the front editor view's editor must be one too,
 * and its active page is then tested. Any break in that chain, including an exception, yields
 * null, so callers must handle a missing page.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    internal static class CommPageHelper
    {
        internal const ushort PORT_TCP_GATEWAY   = 11743;

        /// <summary>
        /// Gets the active comm page from the environment.
        /// </summary>
        /// <returns>The communication page or null if not activated</returns>
        internal static CommunicationPage GetComPage()
        {
            CommunicationPage pLPage = null;

            // Exceptions from the frame walk are swallowed, so a failure looks the same as having
            // no active page.
            try
            {

                if (Core.SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase)
                {
                    IEditorView view = Core.SystemInstances.Engine.Frame.EditorViewInFront;
                    if (view != null && view.Editor is IEditorFrameBase)
                    {
                        IEditorPage pPage = ((IEditorFrameBase)view.Editor).GetActiveEditorPage();
                        // A page is accepted only if its identifier is CommunicationPage. The as
                        // cast then returns null if that page is not a CommunicationPage.
                        if (pPage != null && pPage is IEditorPageAppearance2 && ((IEditorPageAppearance)((IEditorPageAppearance2)pPage)).PageIdentifier == "CommunicationPage")
                        {
                            pLPage = (pPage as CommunicationPage);
                        }
                    }
                }
            }
            catch
            {
            }
            return pLPage;
        }

        /// <summary>
        /// Gets the active simple comm page from the environment.
        /// </summary>
        /// <returns>The communication page or null if not activated</returns>
        internal static SimpleComPage GetSimpleComPage()
        {
            SimpleComPage pLPage = null;

            try
            {

                if (Core.SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase)
                {
                    IEditorView view = Core.SystemInstances.Engine.Frame.EditorViewInFront;
                    if (view != null && view.Editor is IEditorFrameBase)
                    {
                        IEditorPage pPage = ((IEditorFrameBase)view.Editor).GetActiveEditorPage();
                        // Same identifier test as GetComPage; only the cast target differs, so a
                        // page with this identifier that is not a SimpleComPage yields null.
                        if (pPage != null && pPage is IEditorPageAppearance2 && ((IEditorPageAppearance)((IEditorPageAppearance2)pPage)).PageIdentifier == "CommunicationPage")
                        {
                            pLPage = (pPage as SimpleComPage);
                        }
                    }
                }
            }
            catch
            {
            }
            return pLPage;
        }

    }

    internal static class ApplicationPageHelper
    {
        /// <summary>
        /// Gets the active application page from the environment.
        /// </summary>
        /// <returns>The application page or null if not activated</returns>
        internal static ApplicationsPage GetAppPage()
        {
            ApplicationsPage pLPage = null;

            try
            {

                if (Core.SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase)
                {
                    IEditorView view = Core.SystemInstances.Engine.Frame.EditorViewInFront;
                    if (view != null && view.Editor is IEditorFrameBase)
                    {
                        IEditorPage pPage = ((IEditorFrameBase)view.Editor).GetActiveEditorPage();

                        // Unlike the communication-page lookups, this one tests the page type
                        // directly and needs no identifier check.
                        if (pPage != null && pPage is ApplicationsPage)
                        {
                            pLPage = ((ApplicationsPage)pPage);
                        }
                    }
                }
            }
            catch
            {
            }
            return pLPage;
        }
    }
}
