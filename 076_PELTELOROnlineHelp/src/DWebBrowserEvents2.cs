using System.Runtime.InteropServices;

namespace PELTELOR.OnlineHelp
{
    /// <summary>
    /// The two events of the web browser's event interface DWebBrowserEvents2 that
    /// WebBrowserExtendedEvents handles, by their dispatch ids.
    /// </summary>
    [ComImport]
    [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    internal interface DWebBrowserEvents2
    {
        [DispId(273)]
        void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object pDisp, [In, Out] ref bool cancel, [In] ref object flags, [In, MarshalAs(UnmanagedType.BStr)] ref string urlContext, [In, MarshalAs(UnmanagedType.BStr)] ref string url);

        [DispId(271)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
    }
}
