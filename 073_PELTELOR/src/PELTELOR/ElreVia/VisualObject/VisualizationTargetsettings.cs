namespace PELTELOR.ElreVia.VisualObject
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Drawing;
    using System.Collections.Generic;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Device;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.TargetSettings;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.DeviceObject;
    using PELTELOR.ElreVia.ImagePool;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Represents an interface provider for the target settings of a device 
    /// regarding the taget visualization.
    /// </summary>
    public class VisualizationTargetsettings : IAvailableTargetConstraintsProvider6
    {
        /// <summary>
        /// Null when no device could be resolved or a null settings object was passed in; every
        /// getter checks this and falls back to its default.
        /// </summary>
        private ITargetSettings _ts;
        /// <summary>
        /// Each path part ends with a backslash so that plain concatenation yields keys such as
        /// "visualization\targetsupport\webvisualization".
        /// </summary>
        private const string PATH_BASE = "visualization\\";
        private const string PATH_TARGETSUPPORT = "targetsupport\\";
        private const string PATH_TARGETCONSTRAINTS = "TargetConstraints\\";

        #region TargetSupport
        private const string KEY_SUPPORTSVISUINPLC = "visualizationinplc";
        private const string KEY_SUPPORTSTARGETVISU = "targetvisualization";
        private const string KEY_TARGETVISUINSERTBYDEFAULT = "targetvisualization_insertbydefault";
        private const string KEY_HASINTEGRATEDWEBSERVER = "integratedwebserver";
        private const string KEY_SUPPORTSWEBVISU = "webvisualization";
        private const string KEY_WEBVISUINSERTBYDEFAULT = "webvisualization_insertbydefault";
        private const string KEY_SUPPORTSHMICLIENT = "supportshmiclient";
        private const string KEY_TRANSFER_FILES_TO_PLC = "transferfilestoplc";
        private const string KEY_SUPPORTSLOCALVISUFILES = "supportslocalvisualizationfiles";
        private const string KEY_WEBVISU_USECLIENTVARIANT = "webvisualization_client";
        private const string KEY_ANTIALIASING_IN_TARGETVISU = "targetvisualization_antialiasing";
        private const string KEY_ANTIALIASING_ACTIVEBYDEFAULT_IN_TARGETVISU = "targetvisualization_antialiasing_default";
        private const string KEY_DEFAULT_STYLE = "defaultstyle";
        private const string KEY_TARGETVISU_UPDATERATE_DEFAULT = "targetvisualization_defaultupdaterate";
        private const string KEY_WEBVISU_UPDATERATE_DEFAULT = "webvisualization_defaultupdaterate";
        private const string KEY_TARGET_SUPPORTS_KEYBOARD = "targetvisualization_supportskeyboard";
        private const string KEY_TARGET_VISU_LIGHT = "targetvisulight";
        #endregion

        #region Defaults
        public const bool SUPPORTSVISUALIZATIONINPLC_DEFAULT = true;
        public const bool SUPPORTSTARGETVISU_DEFAULT = true;
        public const bool TARGETVISUINSERTBYDEFAULT_DEFAULT = true;
        public const bool HASINTEGRATEDWEBSERVER_DEFAULT = false;
        public const bool SUPPORTSWEBVISU_DEFAULT = false;
        public const bool WEBVISUINSERTBYDEFAULT_DEFAULT = false;
        public const bool SUPPORTSHMICLIENT_DEFAULT = false;
        public const bool TRANSFER_FILES_TO_PLC_DEFAULT = true;
        public const bool SUPPORTS_LOCAL_VISUALIZATION_FILES_DEFAULT = false;
        public const bool WEBVISU_USECLIENTVARIANT_DEFAULT = false;
        public const bool ANTIALIASING_IN_TARGETVISU_DEFAULT = false;
        public const bool ANTIALIASING_IN_TARGETVISU_ACTIVEBYDEFAULT_DEFAULT = false;

        /// <summary>
        /// 200 is used both when no device is known and when the device does not set a value.
        /// </summary>
        private int DEFAULT_TARGETVISU_UPDATERATE_DEFAULT = 200;
        private int DEFAULT_WEBVISU_UPDATERATE_DEFAULT = 200;
        private const bool DEFAULT_TARGET_SUPPORTS_KEYBOARD = false;
        private const bool DEFAULT_TARGET_VISU_LIGHT = false;
        #endregion

        #region TargetConstraints Konstanten

        private const string KEY_INTERIORROTATIONELEMENTS = "InteriorRotationElements";
        private const string KEY_TARGETFONTS = "TargetFonts";
        private const string KEY_TARGETCOLORS = "TargetColors";
        private const string KEY_TARGETCOLORVALUES = "TargetColorValues";
        /// <summary>
        /// Ends with a backslash because it is a section that the element list keys below are
        /// appended to.
        /// </summary>
        private const string KEY_TARGETVISUALELEMEMTS = "TargetVisualElements\\";
        private const string KEY_NOTAVAILABLEELEMEMTS = "NotAvailableElements";
        private const string KEY_AVAILABLEELEMEMTS = "AvailableElements";
        private const string KEY_TARGETIMAGEFORMATS = "TargetImageFormats";
        private const string KEY_MAXNUMOFVISUALIZATIONS = "MaxNumOfVisualizations";
        private const string KEY_MAXNUMOFELEMENTSPERVISUALIZATION = "MaxNumOfElementsPerVisualization";
        private const string KEY_SUPPORTGRADIENTFILL = "SupportGradientFill";
        private const string KEY_SUPPORTBUTTONIMAGEPOSITION = "SupportButtonImagePosition";
        private const string KEY_TARGETDISPLAYSIZE = "TargetDisplaySize";
        private const string KEY_SIZE_WIDTH = "width";
        private const string KEY_SIZE_HEIGHT = "height";
        private const string KEY_SUPPORTED_SVG_PROFILE = "SupportedSVGProfile";

        #endregion		

        #region Konstruktoren

        /// <summary>
        /// Initializes a new instance of the class <see cref="VisualizationTargetsettings"/>
        /// </summary>
        /// <param name="deviceId">The fully qualified device identification.</param>
        /// <overloads>Creates an instance of <see cref="VisualizationTargetsettings"/></overloads>
        /// <exception cref="ArgumentNullException">Is thrown when an argument passed as null or no Systeminstance is registered</exception>
        public VisualizationTargetsettings(IDeviceIdentification deviceId)
        {
            if (deviceId == null)
            {
                throw new System.ArgumentNullException("deviceId");
            }
            // Unlike the meta-object constructors, a null argument here is rejected instead of
            // leaving the settings unset.
            this._ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceId);
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="VisualizationTargetsettings"/>.
        /// </summary>
        /// <param name="mos">The meta object for gets the responsible device object.</param>
        /// <overloads>Creates an instance of <see cref="VisualizationTargetsettings"/></overloads>
        /// <exception cref="ArgumentNullException">Is thrown when an argument passed as null or no Systeminstance is registered</exception>
        public VisualizationTargetsettings(IMetaObjectStub mos)
        {
            if (mos == null)
            {
                throw new System.ArgumentNullException("mos");
            }
            // If the object has no parent device, _ts stays null and every getter returns its
            // default value.
            IDeviceObject device = Utilities.GetParentDeviceObject(mos.ProjectHandle, mos.ObjectGuid);
            if (device != null)
            {
                this._ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);
            }
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="VisualizationTargetsettings"/>.
        /// </summary>
        /// <param name="mo">The meta object for gets the responsible device object.</param>
        /// <overloads>Creates an instance of <see cref="VisualizationTargetsettings"/></overloads>
        /// <exception cref="ArgumentNullException">Is thrown when an argument passed as null or no Systeminstance is registered</exception>
        public VisualizationTargetsettings(IMetaObject mo)
        {
            if (mo == null)
            {
                throw new ArgumentNullException("mo");
            }
            // Same lookup as the stub constructor; a missing parent device leaves _ts null.
            IDeviceObject device = Utilities.GetParentDeviceObject(mo.ProjectHandle,mo.ObjectGuid);
            if (device != null)
            {
                this._ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(device.DeviceIdentification);
            }
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="VisualizationTargetsettings"/>
        /// </summary>
        /// <param name="ts">A TargetSetting-Object.</param>
        /// <overloads>Creates an instance of <see cref="VisualizationTargetsettings"/></overloads>
        public VisualizationTargetsettings(ITargetSettings ts)
        {
            // Accepted without a null check; a null value makes every getter return its default.
            this._ts = ts;
        }
        #endregion

        /// <summary>
        /// Gets the byteorder of the device.
        /// </summary>
        /// <value>The byteorder of the device.</value>
        public ByteOrder ByteOrderDevice
        {
            get
            {
                if (_ts == null)
                {
                    return ByteOrder.IntelByteOrder;
                }
                // Motorola order only when the device sets the flag; otherwise, and without a
                // device, Intel order.
                return _ts.GetBoolValue(CGConstants.TRG_MOTOROLABYTEORDER, false) ? 
                    ByteOrder.MotorolaByteOrder : 
                    ByteOrder.IntelByteOrder;
            }
        }

        /// <summary>
        /// Gets the target display size. This is empty if not available from target settings.
        /// </summary>
        /// <value>The size of the target display.</value>
        public Size TargetDisplaySize
        {
            get
            {
                if (_ts == null)
                {
                    return Size.Empty;
                }

                // Reads the section "visualization\TargetConstraints\TargetDisplaySize" and takes
                // its width and height settings.
                string stKey = GetTargetConstraintsKey(KEY_TARGETDISPLAYSIZE);
                ITargetSection subSection = GetSectionByPath(stKey);
                if (subSection != null)
                {
                    try
                    {
                        // A dimension that is missing stays 0, so a section with only width 800
                        // yields 800 x 0.
                        Size size = new Size();
                        ITargetSettingList settings = subSection.Settings;
                        foreach (ITargetSetting setting in settings)
                        {
                            // Setting names are matched ignoring case, so "Width" and "WIDTH" also
                            // count.
                            if (String.Equals(setting.Name, KEY_SIZE_WIDTH, StringComparison.OrdinalIgnoreCase))
                            {
                                // A value that is not an integer makes Parse throw, and the whole
                                // size then comes back empty.
                                size.Width = Int32.Parse(setting.DefaultValue.ToString());
                            }
                            if (String.Equals(setting.Name, KEY_SIZE_HEIGHT, StringComparison.OrdinalIgnoreCase))
                            {
                                size.Height = Int32.Parse(setting.DefaultValue.ToString());
                            }
                        }
                        return size;
                    }
                    catch (Exception)
                    {
                    }
                }
                // Reached without a section and after a parse failure; callers cannot tell these
                // cases apart.
                return Size.Empty;
            }
        }

        /// <summary>
        /// Gets the option whether files can be transfered to the PLC.
        /// </summary>
        /// <value><c>true</c> if the target can support transfers to PLCs; otherwise, <c>false</c>.</value>
        public bool TranferFilesToPlc
        {
            get
            {
                if (_ts == null)
                {
                    return TRANSFER_FILES_TO_PLC_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_TRANSFER_FILES_TO_PLC);
                return _ts.GetBoolValue(stKey, TRANSFER_FILES_TO_PLC_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option if local visualization files can be generated at runtime
        /// </summary>
        /// <value><c>true</c> if the target can support the creation of target files; otherwise, <c>false</c>.</value>
        public bool SupportsLocalVisualizationFiles
        {
            get
            {
                bool defaultValue = SUPPORTS_LOCAL_VISUALIZATION_FILES_DEFAULT;
                if (_ts == null)
                {
                    return defaultValue;
                }
                else
                {
                    return _ts.GetBoolValue(GetTargetsupportKey(KEY_SUPPORTSLOCALVISUFILES), defaultValue);
                }
            }
        }

        /// <summary>
        /// Gets the option whether the target can support target visualizations.
        /// </summary>
        /// <value><c>true</c> if the target can support target visualizations; otherwise, <c>false</c>.</value>
        public bool SupportsTargetVisualization
        {
            get
            {
                if (_ts == null)
                {
                    return SUPPORTSTARGETVISU_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_SUPPORTSTARGETVISU);
                return _ts.GetBoolValue(stKey, SUPPORTSTARGETVISU_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether the target has an integrated web Server.
        /// </summary>
        /// <value><c>true</c> if the target a web server is integrated; otherwise, <c>false</c>.</value>
        public bool HasIntegratedWebServer
        {
            get
            {
                if (_ts == null)
                {
                    return HASINTEGRATEDWEBSERVER_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_HASINTEGRATEDWEBSERVER);
                return _ts.GetBoolValue(stKey, HASINTEGRATEDWEBSERVER_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether the target supports a local visualization.
        /// </summary>
        /// <value><c>true</c> if the target supports a local visualization; otherwise, <c>false</c>.</value>
        public bool SupportsHMIClientVisualization
        {
            get
            {
                if (_ts == null)
                {
                    return SUPPORTSHMICLIENT_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_SUPPORTSHMICLIENT);
                return _ts.GetBoolValue(stKey, SUPPORTSHMICLIENT_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the  option whether the target hosts a webvisualization server
        /// </summary>
        /// <value><c>true</c> if the target supports a webvisualization; otherwise, <c>false</c>.</value>
        public bool SupportsWebVisualization
        {
            get
            {
                if (_ts == null)
                {
                    return SUPPORTSWEBVISU_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_SUPPORTSWEBVISU);
                return _ts.GetBoolValue(stKey, SUPPORTSWEBVISU_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether the target webvisualization is running on client side.
        /// </summary>
        /// <value><c>true</c> if webvisualization runs on client side; otherwise, <c>false</c>.</value>
        public bool WebVisualizationOnClient
        {
            get
            {
                if (_ts == null)
                {
                    return WEBVISU_USECLIENTVARIANT_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_WEBVISU_USECLIENTVARIANT);
                return _ts.GetBoolValue(stKey, WEBVISU_USECLIENTVARIANT_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether <see cref="VisualizationObject"/> for the target are inserted by default.
        /// </summary>
        /// <value><c>true</c> if target Objects should be inserted by default; otherwise, <c>false</c>.</value>
        public bool TargetVisualizationInsertByDefault
        {
            get
            {
                if (_ts == null)
                {
                    return TARGETVISUINSERTBYDEFAULT_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_TARGETVISUINSERTBYDEFAULT);
                return _ts.GetBoolValue(stKey, TARGETVISUINSERTBYDEFAULT_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether web <see cref="VisualizationObject"/> for the target are inserted by default.
        /// </summary>
        /// <value><c>true</c> if web Objects should be inserted by default; otherwise, <c>false</c>.</value>
        public bool WebVisualizationInsertByDefault
        {
            get
            {
                if (_ts == null)
                {
                    return WEBVISUINSERTBYDEFAULT_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_WEBVISUINSERTBYDEFAULT);
                return _ts.GetBoolValue(stKey, WEBVISUINSERTBYDEFAULT_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether the target can support visualization in plc logic.
        /// </summary>
        /// <value><c>true</c> if the target can support visualization in plc logic; otherwise, <c>false</c>.</value>
        public bool SupportsVisualizationInPlc
        {
            get
            {
                if (_ts == null)
                {
                    return SUPPORTSVISUALIZATIONINPLC_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_SUPPORTSVISUINPLC);
                return _ts.GetBoolValue(stKey, SUPPORTSVISUALIZATIONINPLC_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether the target supports antialiasing.
        /// </summary>
        /// <value><c>true</c> if the target supports antialiasing; otherwise, <c>false</c>.</value>
        public bool SupportsTargetVisualizationAntialiasing
        {
            get
            {
                if (_ts == null)
                {
                    return ANTIALIASING_IN_TARGETVISU_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_ANTIALIASING_IN_TARGETVISU);
                return _ts.GetBoolValue(stKey, ANTIALIASING_IN_TARGETVISU_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether the target supports antialiasing by default.
        /// </summary>
        /// <value><c>true</c> if target supports antialiasing by default; otherwise, <c>false</c>.</value>
        public bool AntialiasingByDefault
        {
            get
            {
                if (_ts == null)
                {
                    return ANTIALIASING_IN_TARGETVISU_ACTIVEBYDEFAULT_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_ANTIALIASING_ACTIVEBYDEFAULT_IN_TARGETVISU);
                return _ts.GetBoolValue(stKey, ANTIALIASING_IN_TARGETVISU_ACTIVEBYDEFAULT_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the update rate of target visualization by default.
        /// </summary>
        /// <value>The update rate of target visualization by default.</value>
        public int TargetvisuUpdaterateByDefault
        {
            get
            {
                if (_ts == null)
                {
                    return DEFAULT_TARGETVISU_UPDATERATE_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_TARGETVISU_UPDATERATE_DEFAULT);
                return _ts.GetIntValue(stKey, DEFAULT_TARGETVISU_UPDATERATE_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the option whether target visualizations supports keybindings.
        /// </summary>
        /// <value><c>true</c> if target visualization supports keybindings; otherwise, <c>false</c>.</value>
        public bool TargetvisuSupportsKeyboard
        {
            get
            {
                if (_ts == null)
                {
                    return DEFAULT_TARGET_SUPPORTS_KEYBOARD;
                }
                string stKey = GetTargetsupportKey(KEY_TARGET_SUPPORTS_KEYBOARD);
                return _ts.GetBoolValue(stKey, DEFAULT_TARGET_SUPPORTS_KEYBOARD);
            }
        }

        /// <summary>
        /// Gets the option whether target supports light target visualization.
        /// </summary>
        /// <value><c>true</c> if target supports light target visualization; otherwise, <c>false</c>.</value>
        public bool TargetVisuLight
        {
            get
            {
                if (_ts == null)
                {
                    return DEFAULT_TARGET_VISU_LIGHT;
                }
                // Read from the TargetConstraints section under the literal name
                // "TargetVisuLight".
                string stKey = GetTargetConstraintsKey("TargetVisuLight");
                return _ts.GetBoolValue(stKey, DEFAULT_TARGET_VISU_LIGHT);
            }
        }

        /// <summary>
        /// Gets the maximum number of polygon points.
        /// </summary>
        /// <value>The maximum number of polygon points.</value>
        public int MaxNumOfPolygonPoints
        {
            get
            {
                if (_ts == null)
                {
                    // -1 is returned both without a device and when the device sets no limit.
                    return -1;
                }
                string stKey = GetTargetConstraintsKey("MaxNumOfPolygonPoints");
                return _ts.GetIntValue(stKey, -1);
            }
        }

        /// <summary>
        /// Gets the maximum number of polyline points.
        /// </summary>
        /// <value>The maximum number of polyline points.</value>
        public int MaxNumOfPolylinePoints
        {
            get
            {
                if (_ts == null)
                {
                    return -1;
                }
                string stKey = GetTargetConstraintsKey("MaxNumOfPolylinePoints");
                return _ts.GetIntValue(stKey, -1);
            }
        }

        /// <summary>
        /// Gets the not supported element properties.
        /// </summary>
        /// <value>The not supported element properties.</value>
        public Hashtable NotSupportedElementProperties
        {
            get
            {
                if (_ts == null)
                {
                    return null;
                }
                // The last path part is the section name looked up below; the loop walks only the
                // parts before it.
                string stKey = GetTargetConstraintsKey("TargetVisualElementProperties");
                string[] stPath = stKey.Split('\\');
                ITargetSection subSection = null;
                ITargetSectionList sections = _ts.Sections;
                for (int i = 0; i < stPath.Length - 1; i++)
                {
                    // Stops at the first section that is missing, and the whole property then
                    // returns null.
                    subSection = sections[stPath[i]];
                    if (subSection == null)
                    {
                        break;
                    }
                    sections = subSection.SubSections;
                }

                if (subSection == null)
                {
                    return null;
                }

                foreach(ITargetSection section in sections)
                {
                    // The section name is compared case-sensitively.
                    if (section.Name.Equals("TargetVisualElementProperties"))
                    {
                        subSection = sections["TargetVisualElementProperties"];
                    }
                }

                if (subSection != null)
                {
                    try
                    {
                        // Keys are setting names collected from every child section; only settings
                        // of type PropertyAttribute are taken.
                        Hashtable ht = new Hashtable();
                        sections = subSection.SubSections;
                        foreach (ITargetSection section in sections)
                        {
                            ITargetSettingList settings = section.Settings;
                            foreach (ITargetSetting setting in settings)
                            {
                                string name = setting.Name;
                                if (setting.Type == SettingType.PropertyAttribute)
                                {
                                    // Hashtable.Add throws on a name that is already present, so a
                                    // duplicate name in two child sections makes the whole result
                                    // null.
                                    ht.Add(name, setting.DefaultValue);
                                }
                            }
                        }
                        return ht;
                        }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                return null;

            }
        }

        /// <summary>
        /// Gets the update rate of web visualization by default.
        /// </summary>
        /// <value>The update rate of web visualization by default.</value>
        public int WebvisuUpdaterateByDefault
        {
            get
            {
                if (_ts == null)
                {
                    return DEFAULT_WEBVISU_UPDATERATE_DEFAULT;
                }
                string stKey = GetTargetsupportKey(KEY_WEBVISU_UPDATERATE_DEFAULT);
                return _ts.GetIntValue(stKey, DEFAULT_WEBVISU_UPDATERATE_DEFAULT);
            }
        }

        #region TargetConstraints


        /// <summary>
        /// Gets the targets interior rotation elements.
        /// </summary>
        /// <value>The  interior rotation elements as string.</value>
        public string InteriorRotationElements
        {
            get
            {
                if (_ts == null)
                {
                    return string.Empty;
                }
                string stKey = GetTargetConstraintsKey(KEY_INTERIORROTATIONELEMENTS);
                return _ts.GetStringValue(stKey, string.Empty);
            }
        }

        /// <summary>
        /// Gets the default style.
        /// </summary>
        /// <value>The default style.</value>
        public string DefaultStyle
        {
            get
            {
                if (_ts == null)
                {
                    return null;
                }
                // Read directly under "visualization\" and not under targetsupport or
                // TargetConstraints; null when unset.
                return _ts.GetStringValue(PATH_BASE + KEY_DEFAULT_STYLE, null);

            }
        }

        /// <summary>
        /// Gets the fonts available on the target.
        /// </summary>
        /// <value>The target fonts.</value>
        public IVisualTargetFonts TargetFonts
        {
            get
            {
                if (_ts == null)
                {
                    return null;
                }
                string stKey = GetTargetConstraintsKey(KEY_TARGETFONTS);
                // Built even when the section is missing; the fonts object then holds a null font
                // array.
                return new VisualTargetFonts(GetSectionByPath(stKey));
            }
        }

        /// <summary>
        /// Gets the colors available on the target.
        /// </summary>
        /// <value>The colors available on the target.</value>
        public IVisualTargetColors TargetColors
        {
            get
            {
                if (_ts == null)
                {
                    return null;
                }
                string stKey = GetTargetConstraintsKey(KEY_TARGETCOLORS);
                // Colour sources are tried in a fixed order: a TargetColors section, then RGB
                // values, then BGR values; the first one found wins.
                ITargetSection section = GetSectionByPath(stKey);
                if (section != null)
                {
                    return new VisualTargetColors(section);
                }

                string stData = _ts.GetStringValue(GetTargetConstraintsKey(KEY_TARGETCOLORVALUES), string.Empty);
                if (!string.IsNullOrEmpty(stData))
                {
                    // The flag tells the colour parser the values are in RGB order; the BGR
                    // variant below passes false.
                    return new VisualTargetColorValues(stData,true);
                }

                stData = _ts.GetStringValue(GetTargetConstraintsKey("TargetColorValuesBGR"), string.Empty);
                if (!string.IsNullOrEmpty(stData))
                {
                    return new VisualTargetColorValues(stData, false);
                }
                // Null means the device defines no colour palette at all.
                return null;
            }
        }

        /// <summary>
        /// Gets the available target visual elements as string.
        /// </summary>
        /// <value>The available target visual elements.</value>
        public string AvailableTargetVisualElements
        {
            get
            {
                if (_ts == null)
                {
                    return string.Empty;
                }
                // Key is "visualization\TargetConstraints\TargetVisualElements\AvailableElements".
                string stKey = GetTargetConstraintsKey(KEY_TARGETVISUALELEMEMTS + KEY_AVAILABLEELEMEMTS);
                return _ts.GetStringValue(stKey, string.Empty);
            }
        }

        /// <summary>
        /// Gets the not available target visual elements as string.
        /// </summary>
        /// <value>The not available target visual elements.</value>
        public string NotAvailableTargetVisualElements
        {
            get
            {
                if (_ts == null)
                {
                    return string.Empty;
                }
                string stKey = GetTargetConstraintsKey(KEY_TARGETVISUALELEMEMTS + KEY_NOTAVAILABLEELEMEMTS);
                return _ts.GetStringValue(stKey, string.Empty);
            }
        }

        /// <summary>
        /// Gets the target image formats.
        /// </summary>
        /// <value>The target image formats.</value>
        public string TargetImageFormats
        {
            get
            {
                if (_ts == null)
                {
                    return string.Empty;
                }
                
                string stKey = GetTargetConstraintsKey(KEY_TARGETIMAGEFORMATS);
                string formats = _ts.GetStringValue(stKey, String.Empty);

                // Adds the long spelling next to each short one, so "*.png|*.jpg" becomes
                // "*.png|*.jpg|*.jpeg".
                formats = formats.Replace("*.jpg", "*.jpg|*.jpeg");
                if (!formats.Contains("*.tiff"))
                {
                    formats = formats.Replace("*.tif", "*.tif|*.tiff");
                }

                return formats;
            }
        }

        /// <summary>
        /// Gets the maximum number of possible visualizations.
        /// </summary>
        /// <value>The maximum number of visualizations.</value>
        public int MaxNumOfVisualizations
        {
            get
            {
                if (_ts == null)
                {
                    return 0;
                }
                string stKey = GetTargetConstraintsKey(KEY_MAXNUMOFVISUALIZATIONS);
                // 0 is returned both without a device and when the device sets no value.
                return _ts.GetIntValue(stKey, 0);
            }
        }

        /// <summary>
        /// Gets the maximum  number of elements per visualizations.
        /// </summary>
        /// <value>The maximum number of elements per visualizations.</value>
        public int MaxNumOfElementsPerVisualization
        {
            get
            {
                if (_ts == null)
                {
                    return 0;
                }
                string stKey = GetTargetConstraintsKey(KEY_MAXNUMOFELEMENTSPERVISUALIZATION);
                return _ts.GetIntValue(stKey, 0);
            }
        }

        /// <summary>
        /// Gets the supported svg profile.
        /// </summary>
        /// <value>The supported svg profile.</value>
        internal SVGProfileType SupportedSVGProfile
        {
            get
            {
                const SVGProfileType defaultProfile = SVGProfileType.Full;
                
                if (_ts == null)
                {
                    return defaultProfile;
                }

                string stKey = GetTargetConstraintsKey(KEY_SUPPORTED_SVG_PROFILE);
                // Compared ignoring case; any value other than "Tiny", including unknown ones,
                // maps to Full.
                string profile = _ts.GetStringValue(stKey, @"Full");

                if (profile.Equals(@"Tiny", StringComparison.OrdinalIgnoreCase))
                {
                    return SVGProfileType.Tiny;
                }

                return defaultProfile;
            }
        }
        #endregion

        #region Hilfsmethoden

        ///<summary>
        /// Retrieves the setting for a certain path from the targetsettings-section.
        /// </summary>
        /// <param name="stPath">The path from which to get the setting.</param>
        /// <returns>The ITargetSetting which is addressed by the provided path or null if it is not found.</returns>
        private ITargetSetting GetSettingByPath(string stPath)
        {
            // All parts except the last name sections; the last part is the setting name, so a
            // path needs at least two parts or null is returned.
            string[] stPathArray = stPath.Split('\\');
            ITargetSection subSection = null;
            ITargetSectionList sections = _ts.Sections;
            int i = 0;
            for (; i < stPathArray.Length - 1; i++)
            {
                subSection = sections[stPathArray[i]];
                if (subSection == null)
                {
                    break;
                }
                sections = subSection.SubSections;
            }
            if (subSection == null)
            {
                return null;
            }
            // After the loop, i indexes the last path part, the setting name.
            return subSection.Settings[stPathArray[i]];

        }

        ///<summary>
        /// Resolves a section by the path provided as parameter.
        /// </summary>
        /// <param name="stPath">A string in form of a backslash separated path (e.g. visualization\TargetConstraints)</param>
        /// <returns>Returns an ITargetSection found or null if nothing is found.</returns>
        private ITargetSection GetSectionByPath(string stPath)
        {
            // All parts except the last are walked as sections; the last part is the subsection
            // returned, so a one-part path returns null.
            string[] stPathArray = stPath.Split('\\');
            ITargetSection subSection = null;
            ITargetSectionList sections = _ts.Sections;
            int i = 0;
            for (; i < stPathArray.Length - 1; i++)
            {
                subSection = sections[stPathArray[i]];
                if (subSection == null)
                {
                    break;
                }
                sections = subSection.SubSections;
            }
            if (subSection == null)
            {
                return null;
            }
            // After the loop, i indexes the last path part; null if that subsection does not
            // exist.
            return subSection.SubSections[stPathArray[i]];
        }

        private string GetTargetsupportKey(string stKey)
        {
            Debug.Assert(stKey != null);
            // For example "webvisualization" becomes
            // "visualization\targetsupport\webvisualization".
            return string.Format("{0}{1}{2}", PATH_BASE, PATH_TARGETSUPPORT, stKey);
        }

        private string GetTargetConstraintsKey(string stKey)
        {
            Debug.Assert(stKey != null);
            // For example "TargetFonts" becomes "visualization\TargetConstraints\TargetFonts".
            return string.Format("{0}{1}{2}", PATH_BASE, PATH_TARGETCONSTRAINTS, stKey);
        }

        #endregion

        /// <summary>
        /// Gets the not availabe visual elements projecttargetspecific.
        /// </summary>
        /// <value>The not availabe visual elements projecttargetspecific.</value>
        public string InverseAvailableTargetVisualElements
        {
            // Fixed value that does not depend on the device.
            get { return "NativeControl"; }
        }

        /// <summary>
        /// Gets a value indicating whether [support gradient fill].
        /// </summary>
        /// <value><c>true</c> if [support gradient fill]; otherwise, <c>false</c>.</value>
        public bool SupportGradientFill
        {
            get 
            {
                if (_ts == null)
                {
                    return false;
                }
                string stKey = GetTargetConstraintsKey(KEY_SUPPORTGRADIENTFILL);
                return _ts.GetBoolValue(stKey, false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [support button image position].
        /// </summary>
        /// <value>
        /// <c>true</c> if [support button image position]; otherwise, <c>false</c>.
        /// </value>
        public bool SupportButtonImagePosition
        {
            get
            {
                if (_ts == null)
                {
                    return false;
                }
                string stKey = GetTargetConstraintsKey(KEY_SUPPORTBUTTONIMAGEPOSITION);
                return _ts.GetBoolValue(stKey, false);
            }
        }
    
        /// <summary>
        /// A new helper is built on each access, so the settings are read again every time and
        /// nothing is cached.
        /// </summary>
        public IEnumerable<string> NativelySupportedImageFormats
        {
            get
            {
                var helper =
                    new TargetImageFormatHelper(this);

                return helper.NativeFormats;
            }
        }

        /// <summary>
        /// Native formats plus "svg" when an SVG image can be replaced by a PNG or BMP.
        /// </summary>
        public IEnumerable<string> AllSupportedImageFormats
        {
            get
            {
                var helper =
                    new TargetImageFormatHelper(this);
                
                return helper.AllFormats;
            }
        }

        /// <summary>
        /// Turns the TargetImageFormats setting into sorted, duplicate-free, lowercase format
        /// names.
        /// </summary>
        private class TargetImageFormatHelper
        {
            private SortedSet<string> _nativeFormats = new SortedSet<string>();
            private SortedSet<string> _allFormats = new SortedSet<string>();

            internal TargetImageFormatHelper(VisualizationTargetsettings ts)
            {
                Debug.Assert(ts != null, "ts != null");

                if (ts == null)
                {
                    throw new ArgumentNullException("ts");
                }

                string stKey = ts.GetTargetConstraintsKey(KEY_TARGETIMAGEFORMATS);
                string formats = string.Empty;
                // Without a device, both sets stay empty.
                if (ts._ts != null)
                {
                    formats = ts._ts.GetStringValue(stKey, String.Empty);
                }

                // An empty setting leaves both sets empty, so "svg" is not offered either.
                if (formats == string.Empty)
                {
                    return;
                }

                string[] formatsList = formats.Split('|');
                foreach (string format in formatsList)
                {
                    // "*.PNG" becomes "png"; leading "*" and "." are removed in any mix, but
                    // surrounding spaces are kept.
                    _nativeFormats.Add(format.TrimStart('*', '.').ToLowerInvariant());    
                }
                
                // Adds the long spellings so lookups by either extension succeed; the set ignores
                // duplicates.
                if (_nativeFormats.Contains(@"jpg"))
                {
                    _nativeFormats.Add(@"jpeg");
                }

                if (_nativeFormats.Contains(@"tif"))
                {
                    _nativeFormats.Add(@"tiff");
                }

                // Copied after the aliases are added so that both sets contain them.
                _allFormats = new SortedSet<string>(_nativeFormats);

                // SVG images are emitted as PNG or BMP, matching SVGReplacementFormat, so one of
                // those formats is enough to accept SVG.
                if (_nativeFormats.Contains(@"bmp") ||
                    _nativeFormats.Contains(@"png"))
                {
                    _allFormats.Add(@"svg");
                }
            }

            internal IEnumerable<string> AllFormats
            {
                get { return _allFormats; }
            }

            internal IEnumerable<string> NativeFormats
            {
                get { return _nativeFormats; }
            }
        }
    }
}
