/*
 * Declares the COM interfaces and structures through which a hosted browser control and its host
 * talk. The host is handed over as a client site, answers service queries and authentication
 * requests, and steers the browser's UI through the document host handler. Each interface is bound
 * to its COM identity by its Guid and is called by vtable slot, so the order of its members
 * matters more than their names.
 */
using System;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.Store
{
    // The browser-host COM interfaces and structures that StoreView implements and calls, declared
    // in the order of their vtables (only the leading members that are used).

    [ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleObject
    {
        /// <summary>
        /// Only the first slot is declared. Any new member must come after it, in the native order;
        /// otherwise calls land on the wrong method.
        /// </summary>
        void SetClientSite(IOleClientSite pClientSite);
    }

    [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
        void SaveObject();
        void GetMoniker(UInt32 dwAssign, UInt32 dwWhichMoniker, Object ppmk);
        void GetContainer(Object ppContainer);
        void ShowObject();
        void OnShowWindow(Boolean fShow);
        void RequestNewObjectLayout();
    }

    [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        /// <summary>
        /// With PreserveSig the HRESULT comes back as the return value instead of a failure turning
        /// into an exception, so an implementation can report an unknown service without throwing.
        /// </summary>
        [PreserveSig]
        Int32 QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
    }

    [ComImport, Guid("79eac9d0-baf9-11ce-8c82-00aa004ba90b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAuthenticate
    {
        /// <summary>
        /// The window handle and the two string pointers are in/out parameters: the implementation
        /// writes them and the browser reads them.
        /// </summary>
        [PreserveSig]
        Int32 Authenticate(ref IntPtr phwnd, ref IntPtr pszUsername, ref IntPtr pszPassword);
    }

    [ComImport, Guid("bd3f23c0-d43e-11cf-893b-00aa00bdce1a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDocHostUIHandler
    {
        /// <summary>
        /// This returns a raw HRESULT, which tells the browser whether the host handled the context
        /// menu itself.
        /// </summary>
        [PreserveSig]
        UInt32 ShowContextMenu(UInt32 dwID, ref tagPOINT ppt, [MarshalAs(UnmanagedType.IUnknown)] Object pcmdtReserved, [MarshalAs(UnmanagedType.IDispatch)] Object pdispReserved);
        void GetHostInfo(ref DOCHOSTUIINFO pInfo);
        void ShowUI(UInt32 dwID, ref Object pActiveObject, ref Object pCommandTarget, ref Object pFrame, ref Object pDoc);
        void HideUI();
        void UpdateUI();
        void EnableModeless(Int32 fEnable);
        void OnDocWindowActivate(Int32 fActivate);
        void OnFrameWindowActivate(Int32 fActivate);
        void ResizeBorder(ref tagRECT prcBorder, Int32 pUIWindow, Int32 fFrameWindow);
        [PreserveSig]
        UInt32 TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, UInt32 nCmdID);
        void GetOptionKeyPath([MarshalAs(UnmanagedType.BStr)] ref String pchKey, UInt32 dw);
        [PreserveSig]
        UInt32 GetDropTarget(Int32 pDropTarget, ref Int32 ppDropTarget);
        void GetExternal([MarshalAs(UnmanagedType.IDispatch)] out Object ppDispatch);
        [PreserveSig]
        UInt32 TranslateUrl(UInt32 dwTranslate, [MarshalAs(UnmanagedType.BStr)] String pchURLIn, [MarshalAs(UnmanagedType.BStr)] ref String ppchURLOut);
        System.Windows.Forms.IDataObject FilterDataObject(System.Windows.Forms.IDataObject pDO);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagPOINT
    {
        public Int32 x;
        public Int32 y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagRECT
    {
        public Int32 left;
        public Int32 top;
        public Int32 right;
        public Int32 bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagMSG
    {
        /// <summary>
        /// IntPtr and UIntPtr follow the process's pointer size, so this layout fits both 32-bit
        /// and 64-bit processes.
        /// </summary>
        public IntPtr hwnd;
        public UInt32 message;
        public UIntPtr wParam;
        public IntPtr lParam;
        public UInt32 time;
        public tagPOINT pt;
    }

    /// <summary>
    /// CharSet.Unicode with LPWStr marshals the two strings as wide-character pointers, matching
    /// the native structure; cbSize carries the structure's size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DOCHOSTUIINFO
    {
        public UInt32 cbSize;
        public UInt32 dwFlags;
        public UInt32 dwDoubleClick;
        [MarshalAs(UnmanagedType.LPWStr)] public String pchHostCss;
        [MarshalAs(UnmanagedType.LPWStr)] public String pchHostNS;
    }
}
