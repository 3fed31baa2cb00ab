/*
 * Builds a read-only page showing the device identity from the loaded IODD: vendor data, IDs,
 * compatible device IDs, profile characteristics and one selected device variant. The constructor
 * fills the vendor-wide fields once. readDeviceVariants then loads the product IDs into the combo
 * box, and selecting index 0 raises SelectedIndexChanged, which calls setDeviceVariant to fill the
 * variant fields and set actualDeviceVariant. Picking the extra last combo entry instead queues a
 * parameter read, and detectCallback uses the reply to select the variant with the matching
 * product ID. The connection link opens a dialog for the product ID of the variant currently
 * shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorIOLink.Messages;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceEditorIOLink.Services;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// Shows the DeviceInfo GUI and handles all DeviceInfo relevant user inputs.
    /// </summary>
    [AssociatedOnlineHelpTopicAttribute("core_IOLink_Configuration_Editor.chm::/IOLink_deviceinfo.htm")]
    public class DeviceInfoPage : UserControl, IEditorPage, IEditorPageAppearance
    {
        private static readonly Image NavigatorRight = Resources.ResourceManager.GetImageFromResource("Resources.NavigatorRight.png");
        private static readonly Image NavigatorRightActive = Resources.ResourceManager.GetImageFromResource("Resources.NavigatorRightActive.png");
        private static readonly Image NavigatorLeft = Resources.ResourceManager.GetImageFromResource("Resources.NavigatorLeft.png");
        private static readonly Image NavigatorLeftActive = Resources.ResourceManager.GetImageFromResource("Resources.NavigatorLeftActive.png");

        /// <summary>
        /// IODD access and text lookup, taken from the environment in the constructor and used by
        /// every fill step.
        /// </summary>
        private IODDTools ioddTools;
        /// <summary>
        /// Source of repository images, of the service handler for device reads, and of the error
        /// display used by detectCallback.
        /// </summary>
        private IOLinkEditorEnvironment environment;
        /// <summary>
        /// Holds the most recently opened connection dialog; each click on the connection link
        /// replaces it with a new one.
        /// </summary>
        private ConnectionDialog connectionDialog;
        /// <summary>
        /// Variant last shown by setDeviceVariant; null until the first selection, and read by
        /// linkConnection_LinkClicked for its product ID.
        /// </summary>
        private DeviceVariantT actualDeviceVariant;

        private IContainer components;
        private Label lbl_5;
        private Label lbl_4;
        private Label lbl_DeviceID;
        private Label lbl_VendorText;
        private Label lbl_6;
        private Label lbl_DeviceFamily;
        private PictureBox pB_DeviceSymbol;
        private PictureBox pB_VendorLogo;
        private Label lbl_FirmwareRevision;
        private Label lbl_HardwareRevision;
        private LinkLabel linklbl_VendorURL;
        private Label lbl_3;
        private Label lbl_11;
        private Label lbl_FirmwareRevision_Descr;
        private Label lbl_1;
        private Label lbl_HardwareRevision_Descr;
        private Label lbl_VendorName;
        private Label lbl_2;
        private Label lbl_ProductName;
        private Label lbl_VendorID;
        private Label lbl_7;
        private PictureBox pictureBox5;
        private PictureBox pictureBox4;
        private PictureBox pictureBox3;
        private TextBox txtB_ProductText;
        private ComboBox comboBoxDeviceVariants;
        private Label lbl_ProductID;
        private Label lbl_ioddVersion;
        private LinkLabel linkConnection;
        private Label lbl_CompDevIDs;
        private Label lbl_CompatibleDevices;
        private Panel panelProfiles;
        private Label lblProfileCharacteristic;
        private ListBox listBoxProfile;

        #region IEditorPage

        public string PageIdentifier
        {
            get { return "IOLinkDeviceInfoPage"; }
        }

        public Control Control
        {
            get { return this; }
        }

        #endregion

        #region IEditorPageAppearance

        public Icon Icon
        {
            get { return null; }
        }

        public string PageName
        {
            get { return Strings.DeviceInfoPageName; }
        }
        #endregion

        /// <summary>
        /// Shows the device variant with the given index on the form.
        /// </summary>
        /// <param name="index">Index of the device variant.</param>
        private void setDeviceVariant(int index)
        {
            // index must be a valid position in DeviceVariant. Callers pass combo indices, which
            // match this list because readDeviceVariants added the product IDs in the same order.
            var deviceIdentity = ioddTools.IODD.ProfileBody.DeviceIdentity;
            this.actualDeviceVariant = deviceIdentity.DeviceVariantCollection.DeviceVariant[index];

            //show symbol
            if (actualDeviceVariant.DeviceSymbol != null)
            {
                // The symbol is looked up under DeviceSymbol_ plus the product ID. If none is
                // found, the picture box keeps whatever it showed before, so switching variants
                // can leave an earlier symbol in place.
                var img = environment.GetImageFromRepos("DeviceSymbol_" + actualDeviceVariant.ProductId);
                if (img != null)
                {
                    pB_DeviceSymbol.Image = img;
                }
            }

            //show product name
            lbl_ProductName.Text = getNiceText(actualDeviceVariant.Name);
            //show product description
            txtB_ProductText.Text = getNiceText(actualDeviceVariant.Description);
            //show hardware and firmware revision
            if (ioddTools.ModuleType == Constants.CT_IOLINK_DEVICE_11)
            {
                // For CT_IOLINK_DEVICE_11 the four revision labels are hidden and not filled;
                // other module types show the variant's revisions, with an empty value shown as
                // '-'.
                lbl_HardwareRevision.Visible = false;
                lbl_FirmwareRevision.Visible = false;
                lbl_HardwareRevision_Descr.Visible = false;
                lbl_FirmwareRevision_Descr.Visible = false;
            }
            else
            {
                lbl_HardwareRevision.Text = replaceEmptyString(actualDeviceVariant.HardwareRevision);
                lbl_FirmwareRevision.Text = replaceEmptyString(actualDeviceVariant.FirmwareRevision);
            }
        }

        /// <summary>
        /// Reads all existing device variants from the currently valid IODD and adds them to the combobox.
        /// </summary>
        private void readDeviceVariants()
        {
            // One item is added per variant in list order, so combo index n always refers to
            // variant n.
            var deviceIdentity = ioddTools.IODD.ProfileBody.DeviceIdentity;

            foreach (var dvtItem in deviceIdentity.DeviceVariantCollection.DeviceVariant)
            {
                comboBoxDeviceVariants.Items.Add(dvtItem.ProductId);
            }

            //add "read from device" entry if there is more than one variant
            if (comboBoxDeviceVariants.Items.Count > 1)
            {
                // The extra entry always sits last, which is how
                // comboBoxDeviceVariants_SelectedIndexChanged recognises it.
                comboBoxDeviceVariants.Items.Add(Strings.ReadFromDevice);
            }
            else
            {
                // With a single variant there is nothing to choose or detect, so no extra entry is
                // added and the box is disabled.
                comboBoxDeviceVariants.Enabled = false;
            }
        }

        #region UserControl

        /// <summary>
        /// Constructor for a new DeviceInfoPage including construction of the GUI.
        /// </summary>
        /// <param name="environment">Gives access to the IODD object and the device services.</param>
        public DeviceInfoPage(IOLinkEditorEnvironment environment)
        {
            // Must run first, because every control field is null until it creates them.
            InitializeComponent();

            ioddTools = environment.IODDTools;
            this.environment = environment;

            //show iodd version
            if (ioddTools.ModuleType == Constants.CT_IOLINK_DEVICE_101)
            {
                // Module types other than the two checked here leave the version label and the
                // connection link as InitializeComponent set them.
                lbl_ioddVersion.Text = "IODD v1.0.1";
                linkConnection.Visible = false;
            }
            if (ioddTools.ModuleType == Constants.CT_IOLINK_DEVICE_11)
            {
                lbl_ioddVersion.Text = "IODD v1.1";
                linkConnection.Visible = true;
            }

            //show vendor logo
            if (ioddTools.IODD.ProfileBody.DeviceIdentity.VendorLogo != null)
            {
                // The logo is fetched under the fixed key VendorLogo only when the IODD declares
                // one; a missing image leaves the box empty.
                Image img = environment.GetImageFromRepos("VendorLogo");
                if (img != null)
                {
                    pB_VendorLogo.Image = img;
                }
            }

            var deviceIdentity = ioddTools.IODD.ProfileBody.DeviceIdentity;

            //show vendor name
            lbl_VendorName.Text = replaceEmptyString(deviceIdentity.VendorName);
            //show device and vendor id
            if (ioddTools.IsGenericDevice)
            {
                // Generic devices show '-' instead of numeric vendor and device IDs.
                lbl_VendorID.Text = "-";
                lbl_DeviceID.Text = "-";
            }
            else
            {
                lbl_VendorID.Text = deviceIdentity.VendorId.ToString();
                lbl_DeviceID.Text = deviceIdentity.DeviceId.ToString();
            }
            //show vendor text
            linklbl_VendorURL.Text = getNiceText(deviceIdentity.VendorUrl);
            lbl_VendorText.Text = getNiceText(deviceIdentity.VendorText);

            //show device family
            lbl_DeviceFamily.Text = getNiceText(deviceIdentity.DeviceFamily);

            // The compatible-ID labels stay hidden unless there is at least one additional ID. The
            // IDs are joined with ', ', so IDs 17 and 18 show as "17, 18".
            if (deviceIdentity.AdditionalDeviceIds.Count > 0)
            {
                lbl_CompDevIDs.Visible = true;
                lbl_CompatibleDevices.Visible = true;
                lbl_CompatibleDevices.Text = deviceIdentity.AdditionalDeviceIds[0].ToString();

                for (int i = 1; i < deviceIdentity.AdditionalDeviceIds.Count; i++)
                {
                    lbl_CompatibleDevices.Text += ", " + deviceIdentity.AdditionalDeviceIds[i].ToString();
                }
            }

            // Each profile value becomes one list line via getStringFromProfileCharacteristic; the
            // panel stays hidden when there are none.
            if (ioddTools.IODD.ProfileBody.DeviceFunction.Features.ProfileCharacteristic.Count > 0)
            {
                panelProfiles.Visible = true;

                foreach (ushort profile in ioddTools.IODD.ProfileBody.DeviceFunction.Features.ProfileCharacteristic)
                {
                    listBoxProfile.Items.Add(getStringFromProfileCharacteristic(profile));
                }
            }

            // The variants must be in the combo box before the selection below.
            readDeviceVariants();

            // Setting the index raises SelectedIndexChanged, which shows variant 0. Index 0 is
            // always a real variant, because the handler never treats index 0 as the read entry.
            comboBoxDeviceVariants.SelectedIndex = 0;
        }

        /// <summary>
        /// Classifies a profile value by range: 0 means none, 1 to 16383 is a device profile, 16384
        /// to 32767 a common application profile, 32768 to 49151 a function class, and 49152 and up
        /// reserved. Hex is unpadded, so 16385 gives "CommonApplicationProfileID = 0x4001".
        /// </summary>
        private string getStringFromProfileCharacteristic(ushort profile)
        {
            string text = "";
            if (profile == 0)
            {
                text = "No profile supported";
            }
            else if (profile > 0 && profile < 16384)
            {
                text = "DeviceProfileID = 0x" + profile.ToString("X");
            }
            else if (profile > 16383 && profile < 32768)
            {
                text = "CommonApplicationProfileID = 0x" + profile.ToString("X");
            }
            else if (profile > 32767 && profile < 49152)
            {
                text = "FunctionClassID = 0x" + profile.ToString("X");
            }
            else if (profile > 49151)
            {
                text = "Reserved ( 0x" + profile.ToString("X") + " )";
            }
            return text;
        }

        /// <summary>
        /// Generates '-' for empty string.
        /// </summary>
        /// <param name="text">Parameter string.</param>
        /// <returns>Output string.</returns>
        private String replaceEmptyString(String text)
        {
            // Only the exact empty string is replaced; null is returned unchanged.
            if (text == "")
            {
                return "-";
            }
            return text;
        }

        /// <summary>
        /// Returns '-' for a empty or non-existing text child element. Passes through
        /// and returns the text value otherwise.
        /// </summary>
        /// <param name="key">TextRef child element defined within the current device variant.</param>
        /// <returns>Text value associated with the textId defined within the TextRef element.</returns>
        private string getNiceText(TextRefT key)
        {
            // The text is fetched by the TextRef's id in the current language, and an empty result
            // then becomes '-'.
            return replaceEmptyString(ioddTools.GetTextActualLang(key.TextId));
        }

        private void linklbl_VendorURL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // '-' is the placeholder set by getNiceText, not a URL.
            if (linklbl_VendorURL.Text == "-")
                return;
            string url = linklbl_VendorURL.Text;
            if (!url.Contains("://"))
                url = "http://" + url;
            Uri uri;
            // Only absolute http and https URIs are opened; anything else is ignored without a
            // message.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return;
            // Hands the URI to the shell, which opens it with the default handler.
            System.Diagnostics.Process.Start(uri.AbsoluteUri);
        }

        /// <summary>
        /// Handles the reply to the read queued by the combo box. A non-empty reply is decoded as
        /// ASCII and compared with each variant's ProductId, while a null or empty reply goes to
        /// ParameterError.DisplayError.
        /// </summary>
        private void detectCallback(ParameterServiceResult result, object sender, byte[] values)
        {
            if (values != null && values.Length > 0)
            {
                string variant = System.Text.Encoding.ASCII.GetString(values);
                //find variant in drop down
                int index = ioddTools.IODD.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant.FindIndex(d => d.ProductId == variant);
                // When no variant matches, the selection is left unchanged.
                if (index > -1)
                {
                    // Because variant n is combo item n, this checks that the item exists before
                    // selecting it; otherwise a fatal message is posted and the first variant is
                    // shown.
                    if (comboBoxDeviceVariants.Items.Count > index)
                        comboBoxDeviceVariants.SelectedIndex = index;
                    else
                    {
                        IOLinkMessage.PostMessage(Severity.Fatal, Strings.ImplausibleVariant);
                        comboBoxDeviceVariants.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                environment.ParameterError.DisplayError(sender, values);
            }
        }

        private void comboBoxDeviceVariants_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The read entry is the last item. Requiring index > 0 stops a single-variant box,
            // whose only item is index 0, from starting a read.
            if ((comboBoxDeviceVariants.SelectedIndex > 0) && (comboBoxDeviceVariants.SelectedIndex == comboBoxDeviceVariants.Items.Count - 1))
            {
                // The read runs through the environment's service handler and reports to
                // detectCallback. The combo box keeps showing the read entry until that reply
                // selects a variant.
                ParameterService service = new ReadParameterService(19, 0, null, new ParameterServiceCallback(detectCallback));
                environment.ServiceHandler.Work(service);
            }
            else
            {
                // Any other index is a variant position and is shown directly.
                setDeviceVariant(comboBoxDeviceVariants.SelectedIndex);
            }
        }

        private void resetCallback(byte res, byte[] values)
        {
        }

        private void linkConnection_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A new dialog is created on each click, using the product ID of the variant currently
            // shown.
            connectionDialog = new ConnectionDialog(environment, actualDeviceVariant.ProductId);
            connectionDialog.Show();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls, applies their localized layout from the resources, and wires
        /// the vendor link, connection link and combo box events. Layout stays suspended until all
        /// controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DeviceInfoPage));
            this.lbl_5 = new Label();
            this.lbl_4 = new Label();
            this.lbl_DeviceID = new Label();
            this.lbl_VendorText = new Label();
            this.lbl_6 = new Label();
            this.lbl_DeviceFamily = new Label();
            this.pB_DeviceSymbol = new PictureBox();
            this.pB_VendorLogo = new PictureBox();
            this.lbl_FirmwareRevision = new Label();
            this.lbl_HardwareRevision = new Label();
            this.linklbl_VendorURL = new LinkLabel();
            this.lbl_3 = new Label();
            this.lbl_11 = new Label();
            this.lbl_FirmwareRevision_Descr = new Label();
            this.lbl_1 = new Label();
            this.lbl_HardwareRevision_Descr = new Label();
            this.lbl_VendorName = new Label();
            this.lbl_2 = new Label();
            this.lbl_ProductName = new Label();
            this.lbl_VendorID = new Label();
            this.lbl_7 = new Label();
            this.pictureBox5 = new PictureBox();
            this.pictureBox4 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.txtB_ProductText = new TextBox();
            this.comboBoxDeviceVariants = new ComboBox();
            this.lbl_ProductID = new Label();
            this.lbl_ioddVersion = new Label();
            this.linkConnection = new LinkLabel();
            this.lbl_CompDevIDs = new Label();
            this.lbl_CompatibleDevices = new Label();
            this.panelProfiles = new Panel();
            this.listBoxProfile = new ListBox();
            this.lblProfileCharacteristic = new Label();
            ((ISupportInitialize)(this.pB_DeviceSymbol)).BeginInit();
            ((ISupportInitialize)(this.pB_VendorLogo)).BeginInit();
            ((ISupportInitialize)(this.pictureBox5)).BeginInit();
            ((ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.panelProfiles.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbl_5
            // 
            resources.ApplyResources(this.lbl_5, "lbl_5");
            this.lbl_5.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_5.Name = "lbl_5";
            // 
            // lbl_4
            // 
            resources.ApplyResources(this.lbl_4, "lbl_4");
            this.lbl_4.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_4.Name = "lbl_4";
            // 
            // lbl_DeviceID
            // 
            resources.ApplyResources(this.lbl_DeviceID, "lbl_DeviceID");
            this.lbl_DeviceID.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_DeviceID.Name = "lbl_DeviceID";
            // 
            // lbl_VendorText
            // 
            resources.ApplyResources(this.lbl_VendorText, "lbl_VendorText");
            this.lbl_VendorText.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_VendorText.Name = "lbl_VendorText";
            // 
            // lbl_6
            // 
            resources.ApplyResources(this.lbl_6, "lbl_6");
            this.lbl_6.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_6.Name = "lbl_6";
            // 
            // lbl_DeviceFamily
            // 
            resources.ApplyResources(this.lbl_DeviceFamily, "lbl_DeviceFamily");
            this.lbl_DeviceFamily.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_DeviceFamily.Name = "lbl_DeviceFamily";
            // 
            // pB_DeviceSymbol
            // 
            this.pB_DeviceSymbol.BackColor = Color.White;
            resources.ApplyResources(this.pB_DeviceSymbol, "pB_DeviceSymbol");
            this.pB_DeviceSymbol.Name = "pB_DeviceSymbol";
            this.pB_DeviceSymbol.TabStop = false;
            // 
            // pB_VendorLogo
            // 
            this.pB_VendorLogo.BackColor = Color.White;
            resources.ApplyResources(this.pB_VendorLogo, "pB_VendorLogo");
            this.pB_VendorLogo.Name = "pB_VendorLogo";
            this.pB_VendorLogo.TabStop = false;
            // 
            // lbl_FirmwareRevision
            // 
            resources.ApplyResources(this.lbl_FirmwareRevision, "lbl_FirmwareRevision");
            this.lbl_FirmwareRevision.Name = "lbl_FirmwareRevision";
            // 
            // lbl_HardwareRevision
            // 
            resources.ApplyResources(this.lbl_HardwareRevision, "lbl_HardwareRevision");
            this.lbl_HardwareRevision.Name = "lbl_HardwareRevision";
            // 
            // linklbl_VendorURL
            // 
            resources.ApplyResources(this.linklbl_VendorURL, "linklbl_VendorURL");
            this.linklbl_VendorURL.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.linklbl_VendorURL.Name = "linklbl_VendorURL";
            this.linklbl_VendorURL.TabStop = true;
            this.linklbl_VendorURL.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linklbl_VendorURL_LinkClicked);
            // 
            // lbl_3
            // 
            resources.ApplyResources(this.lbl_3, "lbl_3");
            this.lbl_3.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_3.Name = "lbl_3";
            // 
            // lbl_11
            // 
            resources.ApplyResources(this.lbl_11, "lbl_11");
            this.lbl_11.Name = "lbl_11";
            // 
            // lbl_FirmwareRevision_Descr
            // 
            resources.ApplyResources(this.lbl_FirmwareRevision_Descr, "lbl_FirmwareRevision_Descr");
            this.lbl_FirmwareRevision_Descr.Name = "lbl_FirmwareRevision_Descr";
            // 
            // lbl_1
            // 
            resources.ApplyResources(this.lbl_1, "lbl_1");
            this.lbl_1.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_1.Name = "lbl_1";
            // 
            // lbl_HardwareRevision_Descr
            // 
            resources.ApplyResources(this.lbl_HardwareRevision_Descr, "lbl_HardwareRevision_Descr");
            this.lbl_HardwareRevision_Descr.Name = "lbl_HardwareRevision_Descr";
            // 
            // lbl_VendorName
            // 
            resources.ApplyResources(this.lbl_VendorName, "lbl_VendorName");
            this.lbl_VendorName.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_VendorName.Name = "lbl_VendorName";
            // 
            // lbl_2
            // 
            resources.ApplyResources(this.lbl_2, "lbl_2");
            this.lbl_2.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_2.Name = "lbl_2";
            // 
            // lbl_ProductName
            // 
            resources.ApplyResources(this.lbl_ProductName, "lbl_ProductName");
            this.lbl_ProductName.Name = "lbl_ProductName";
            // 
            // lbl_VendorID
            // 
            resources.ApplyResources(this.lbl_VendorID, "lbl_VendorID");
            this.lbl_VendorID.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_VendorID.Name = "lbl_VendorID";
            // 
            // lbl_7
            // 
            resources.ApplyResources(this.lbl_7, "lbl_7");
            this.lbl_7.Name = "lbl_7";
            // 
            // pictureBox5
            // 
            resources.ApplyResources(this.pictureBox5, "pictureBox5");
            this.pictureBox5.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.TabStop = false;
            // 
            // pictureBox4
            // 
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.TabStop = false;
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // txtB_ProductText
            // 
            this.txtB_ProductText.BackColor = SystemColors.Control;
            resources.ApplyResources(this.txtB_ProductText, "txtB_ProductText");
            this.txtB_ProductText.Name = "txtB_ProductText";
            this.txtB_ProductText.ReadOnly = true;
            // 
            // comboBoxDeviceVariants
            // 
            this.comboBoxDeviceVariants.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxDeviceVariants, "comboBoxDeviceVariants");
            this.comboBoxDeviceVariants.Name = "comboBoxDeviceVariants";
            this.comboBoxDeviceVariants.SelectedIndexChanged += new EventHandler(this.comboBoxDeviceVariants_SelectedIndexChanged);
            // 
            // lbl_ProductID
            // 
            resources.ApplyResources(this.lbl_ProductID, "lbl_ProductID");
            this.lbl_ProductID.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_ProductID.Name = "lbl_ProductID";
            // 
            // lbl_ioddVersion
            // 
            resources.ApplyResources(this.lbl_ioddVersion, "lbl_ioddVersion");
            this.lbl_ioddVersion.BackColor = Color.FromArgb(128, 255, 255, 255);
            this.lbl_ioddVersion.Name = "lbl_ioddVersion";
            // 
            // linkConnection
            // 
            resources.ApplyResources(this.linkConnection, "linkConnection");
            this.linkConnection.BackColor = SystemColors.Control;
            this.linkConnection.Name = "linkConnection";
            this.linkConnection.TabStop = true;
            this.linkConnection.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkConnection_LinkClicked);
            // 
            // lbl_CompDevIDs
            // 
            resources.ApplyResources(this.lbl_CompDevIDs, "lbl_CompDevIDs");
            this.lbl_CompDevIDs.Name = "lbl_CompDevIDs";
            // 
            // lbl_CompatibleDevices
            // 
            resources.ApplyResources(this.lbl_CompatibleDevices, "lbl_CompatibleDevices");
            this.lbl_CompatibleDevices.Name = "lbl_CompatibleDevices";
            // 
            // panelProfiles
            // 
            resources.ApplyResources(this.panelProfiles, "panelProfiles");
            this.panelProfiles.Controls.Add(this.listBoxProfile);
            this.panelProfiles.Controls.Add(this.lblProfileCharacteristic);
            this.panelProfiles.Name = "panelProfiles";
            // 
            // listBoxProfile
            // 
            this.listBoxProfile.BackColor = SystemColors.Control;
            this.listBoxProfile.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxProfile, "listBoxProfile");
            this.listBoxProfile.Name = "listBoxProfile";
            // 
            // lblProfileCharacteristic
            // 
            resources.ApplyResources(this.lblProfileCharacteristic, "lblProfileCharacteristic");
            this.lblProfileCharacteristic.Name = "lblProfileCharacteristic";
            // 
            // DeviceInfoPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panelProfiles);
            this.Controls.Add(this.lbl_CompatibleDevices);
            this.Controls.Add(this.lbl_CompDevIDs);
            this.Controls.Add(this.linkConnection);
            this.Controls.Add(this.lbl_ioddVersion);
            this.Controls.Add(this.lbl_ProductID);
            this.Controls.Add(this.comboBoxDeviceVariants);
            this.Controls.Add(this.txtB_ProductText);
            this.Controls.Add(this.lbl_FirmwareRevision);
            this.Controls.Add(this.lbl_HardwareRevision);
            this.Controls.Add(this.lbl_11);
            this.Controls.Add(this.lbl_FirmwareRevision_Descr);
            this.Controls.Add(this.lbl_HardwareRevision_Descr);
            this.Controls.Add(this.lbl_ProductName);
            this.Controls.Add(this.lbl_7);
            this.Controls.Add(this.lbl_5);
            this.Controls.Add(this.lbl_4);
            this.Controls.Add(this.lbl_DeviceID);
            this.Controls.Add(this.lbl_VendorText);
            this.Controls.Add(this.lbl_6);
            this.Controls.Add(this.lbl_DeviceFamily);
            this.Controls.Add(this.pB_DeviceSymbol);
            this.Controls.Add(this.pB_VendorLogo);
            this.Controls.Add(this.linklbl_VendorURL);
            this.Controls.Add(this.lbl_3);
            this.Controls.Add(this.lbl_1);
            this.Controls.Add(this.lbl_VendorName);
            this.Controls.Add(this.lbl_2);
            this.Controls.Add(this.lbl_VendorID);
            this.Controls.Add(this.pictureBox5);
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox3);
            this.Name = "DeviceInfoPage";
            ((ISupportInitialize)(this.pB_DeviceSymbol)).EndInit();
            ((ISupportInitialize)(this.pB_VendorLogo)).EndInit();
            ((ISupportInitialize)(this.pictureBox5)).EndInit();
            ((ISupportInitialize)(this.pictureBox4)).EndInit();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            this.panelProfiles.ResumeLayout(false);
            this.panelProfiles.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
