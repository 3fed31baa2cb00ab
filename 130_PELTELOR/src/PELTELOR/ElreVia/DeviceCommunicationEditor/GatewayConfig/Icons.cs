/*
 * Loads and caches the tree images once, in the static constructor, and maps a driver object to
 * its image by runtime type. Images come from embedded .ico and .bmp resources through the
 * engine's resource manager, from the common-icons plug-in and from ErrorProvider's default icon.
 * ConvertToImage replaces a missing icon with a blank 16x16 bitmap, and unknown driver types get
 * the 1x16 Empty image.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig {
    class Icons {
        /// <summary>
        /// Resolved on the first GetImageFromCommonIcon call and reused from then on.
        /// </summary>
        static ICommonIconsProvider s_commonIconsProvider = null;

        static Image s_Empty;
        public static Image Empty { get { return s_Empty; } }
        static Image s_Error;
        public static Image Error { get { return s_Error; } }
        static Image s_folder;
        public static Image Folder { get { return s_folder; } }
        static Image s_router;
        public static Image Router { get { return s_router; } }
        static Image s_udpDriver;
        static Image s_shmDriver;
        static Image s_comPort;

        static Icons() {
            // A 1x16 bitmap, the full row height with almost no width.
            s_Empty = new Bitmap(1, 16);
            Inintialize();
        }

        private static void Inintialize() {
            s_folder = ConvertToImage(GetImageFromCommonIcon(CommonIconNames.FOLDER_SMALL));
            s_Error = ConvertToImage((new ErrorProvider()).Icon);
            // The UDP image is an .ico resource and needs converting; the other three are .bmp
            // resources used directly.
            Icon udpIcon = LoadIcon("NetworkAdapter");
            s_udpDriver = ConvertToImage(udpIcon);
            s_router = LoadImage("Router");
            s_shmDriver = LoadImage("SharedMemory");
            s_comPort = LoadImage("ComPort");
        }
        /// <summary>
        /// The resource name is the fixed namespace prefix plus the name and .ico, so
        /// NetworkAdapter becomes
        /// PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.NetworkAdapter.ico.
        /// </summary>
        public static Icon LoadIcon(string stIconName) {
            string resName = "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources." + stIconName + ".ico";
            return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Icons), resName);
        }

        public static Bitmap LoadImage(string stIconName) {
            string resName = "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources." + stIconName + ".bmp";
            Bitmap ico = SystemInstances.Engine.ResourceManager.GetBitmap(typeof(Icons), resName);
            return ico;
        }

        /// <summary>
        /// Creates the first registered ICommonIconsProvider plug-in. Any exception during the
        /// lookup is swallowed and the provider stays null, so the lookup is retried on the next
        /// call. Until a provider is found, every call returns null.
        /// </summary>
        public static Icon GetImageFromCommonIcon(string stName) {
            if (s_commonIconsProvider == null) {
                try {
                    Guid[] commonIconsProviderGuids = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(ICommonIconsProvider).FullName, null);
                    if (commonIconsProviderGuids != null && commonIconsProviderGuids.Length > 0) {
                        s_commonIconsProvider = (ICommonIconsProvider) ComponentManager.Singleton.CreateInstance(commonIconsProviderGuids[0]);
                    }
                } catch {}
            }
            if (s_commonIconsProvider != null)
                return s_commonIconsProvider.GetIcon(stName);
            return null;
        }

        /// <summary>
        /// A null icon yields a new 16x16 bitmap instead of null, so every caller gets an image.
        /// </summary>
        internal static Image ConvertToImage(Icon icon) {
            if (icon != null) {
                return Bitmap.FromHicon(icon.Handle);
            } else {
                Bitmap b = new Bitmap(16, 16);
                b.MakeTransparent(b.GetPixel(0, 0));
                return b;
            }
        }

        /// <summary>
        /// Type tests run in the order UDP, shared memory, serial port; any other type, and null,
        /// returns Empty.
        /// </summary>
        internal static Image GetDriverIcon(ICmpBlkDrv driver) {
            if (driver is UdpDrv) {
                return s_udpDriver;
            } else if (driver is ShmDrv) {
                return s_shmDriver;
            } else if (driver is ComPortDrv) {
                return s_comPort;
            }
            return Empty;
        }
    }
}
