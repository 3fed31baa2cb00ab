/*
 * Supplies the icons for the driver and router context menus, loading them once in the static
 * constructor from embedded resources. Bitmaps are made transparent using their top-left pixel and
 * are wrapped as icons through an HICON. The New properties have setters so callers can replace
 * the loaded icons, while Delete, Remove and Add are read-only.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig {

    public static class MenuIcons {
        static Icon s_delete;
        static Icon s_remove;
        static Icon s_add;
        static Icon s_newRouter;
        static Icon s_newComPort;
        static Icon s_newUdpDriver;
        static Icon s_newSharedMemory;
        
        public static Icon Delete {
            get {
                return s_delete;
            }
        }
        public static Icon Remove {
            get {
                return s_remove;
            }
        }
        public static Icon Add {
            get {
                return s_add;
            }
        }
        public static Icon NewRouter {
            get {
                return s_newRouter;
            }
            set {
                s_newRouter = value;
            }
        }
        public static Icon NewComPort {
            get {
                return s_newComPort;
            }
            set {
                s_newComPort = value;
            }
        }
        public static Icon NewUdpDriver {
            get {
                return s_newUdpDriver;
            }
            set {
                s_newUdpDriver = value;
            }
        }
        public static Icon NewSharedMemory {
            get {
                return s_newSharedMemory;
            }
            set {
                s_newSharedMemory = value;
            }
        }

        /// <summary>
        /// All loads share one try block in a fixed order, so an exception at any step is swallowed
        /// and leaves that icon and every later one null.
        /// </summary>
        static MenuIcons() {
            try {
                s_delete = LoadIcon("DeleteMenuItem");
                s_remove = LoadIcon("RemoveMenuItem");
                s_add = LoadIcon("AddMenuItem");
                
                s_newUdpDriver = LoadIcon("NetworkAdapter");
                Bitmap newRouterBitmap = LoadImage("Router");
                s_newRouter = Icon.FromHandle(newRouterBitmap.GetHicon());
                Bitmap newComPortBitmap = LoadImage("ComPort");
                s_newComPort = Icon.FromHandle(newComPortBitmap.GetHicon());
                Bitmap newShmBitmap = LoadImage("SharedMemory");
                s_newSharedMemory = Icon.FromHandle(newShmBitmap.GetHicon());
            } catch (Exception) {
            }
        }

        private static Icon LoadIcon(string stIconName) {
            string resName = "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources." + stIconName + ".ico";
            return SystemInstances.Engine.ResourceManager.GetIcon(typeof(MenuIcons), resName);
        }


        /// <summary>
        /// Unlike Icons.LoadImage, this makes every pixel that matches the colour of pixel (0, 0)
        /// transparent, so the background colour must sit in that corner of each bitmap.
        /// </summary>
        public static Bitmap LoadImage(string stIconName) {
            string resName = "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources." + stIconName + ".bmp";
            Bitmap ico = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(MenuIcons), resName);
            ico.MakeTransparent(ico.GetPixel(0, 0));
            return ico;
        }
    }
}
