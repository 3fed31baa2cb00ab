/*
 * Dialog that lets the user pick products and a connected dongle, then downloads, installs and
 * licenses every checked product. The products constructor adds all products to the list, checks
 * them all, and loads the connected dongles into the combo box. The install button runs
 * InstallAndLicense, which calls DownloadManager.Download in automatic mode for each checked
 * product, reads the package.xml info, and then either writes the product's ticket to the selected
 * dongle through SingleLicense (SL) or stores it through a ticket storage service (RL). The dialog
 * closes and opens the package manager only when no step reported failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.DeviceCommunicationEditor;

namespace PELTELOR.ElreVia.Store
{
    public partial class InstallAndLicenseDialog : Form
    {
        #region Fields

        /// <summary>
        /// The same Product objects fill the list box. InstallAndLicense works on the list box's
        /// checked items, not on this list.
        /// </summary>
        private IList<Product> _products;
        private static readonly System.Guid GUID_MANAGEDLIBRARYMANAGER   = new System.Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");
        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Used alone, the constructor leaves the list empty, so InstallAndLicense finds nothing to
        /// do and returns true.
        /// </summary>
        public InstallAndLicenseDialog()
        {
            InitializeComponent();
        }

        public InstallAndLicenseDialog(IList<Product> products) : this()
        {
            this._products = products;
            foreach(Product package in this._products)
            {
                this._productListBox.Items.Add(package);
            }
            for (int pos = 0; pos < this._productListBox.Items.Count;pos++)
            {
                this._productListBox.SetItemChecked(pos, true);
            }
            ReadDongles();
        }
        #endregion

        /// <summary>
        /// Rebuilds the combo box from the dongles connected right now. An error is shown and may
        /// leave the list partly filled. The first dongle is selected when there is one; otherwise
        /// SelectedItem stays null, which InstallAndLicense treats as no dongle.
        /// </summary>
        private void ReadDongles()
        {
            try
            {
                _dongleCombobox.Items.Clear();
                using (CodeMeterSubSystem subsys = new CodeMeterSubSystem())
                {
                    CodeMeterDongleInfo[] dongles = subsys.GetConnectedDongles();
                    foreach (CodeMeterDongleInfo info in dongles)
                    {
                        DongleItem item = new DongleItem(info);
                        _dongleCombobox.Items.Add(item);
                    }
                }
            }
            catch(Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            if(_dongleCombobox.Items.Count>0)
            {
                _dongleCombobox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// success starts true and is ANDed with each licensing result. An exception in one product
        /// sets it false and the loop moves on to the next product.
        /// </summary>
        private bool InstallAndLicense()
        {
            bool success = true;
            foreach (Product product in this._productListBox.CheckedItems)
            {
                try
                {
                    // Automatic mode suppresses the already-installed message and the license
                    // hint. An already installed package still returns its info, so it is licensed
                    // again here.
                    IPackageInstallationInfo2 info =  DownloadManager.Instance().Download(new System.Uri(product.URL), this, true) as IPackageInstallationInfo2;
                    UpdateInfo updateInfo = DownloadManager.Instance().ReadUpdateInfo(product.URL);
                    // ReadUpdateInfo never returns null, so only a canceled or failed download or
                    // a declined wizard skips the product, and the skip does not change success.
                    if (info == null || updateInfo == null)
                    {
                        continue;
                    }

                    this.Cursor = Cursors.WaitCursor;
                    // An unreadable package.xml leaves License at its default SL, so such products
                    // go through dongle licensing.
                    if (updateInfo.License == UpdateInfo.LicenseType.SL)
                    {
                        if (_dongleCombobox.SelectedItem == null)
                        {
                            // Rescans for dongles while the user keeps answering Yes and none is
                            // found. Answering No leaves the product unlicensed without changing
                            // success.
                            while (SystemInstances.Engine.MessageService.Prompt(Strings.DongleNeeded, PromptChoice.YesNo, PromptResult.Yes) == PromptResult.Yes && _dongleCombobox.SelectedItem == null)
                            {
                                ReadDongles();
                            }
                        }
                        if (_dongleCombobox.SelectedItem != null)
                        {
                            DongleItem item = _dongleCombobox.SelectedItem as DongleItem;
                            success &= SingleLicense(item, product, info);
                        }
                    }
                    else if(updateInfo.License == UpdateInfo.LicenseType.RL)
                    {
                        // Class ids of the ticket storage service and of the ticket object. The
                        // ticket carries the product's ticket id and name, and AddTicket's result
                        // feeds success.
                        IRTSTicketStorageService storage = ComponentManager.Singleton.CreateInstance(new System.Guid("{B2FFC8F9-F2C7-46FD-B08F-A74697E05F1C}")) as IRTSTicketStorageService;
                        ISingleLicenseStoreTicket ticket = ComponentManager.Singleton.CreateInstance(new System.Guid("{99253A1F-7215-4A75-9048-93258ACBBC9E}")) as ISingleLicenseStoreTicket;
                        ticket.TicketId = product.LicenseTicket;
                        ticket.ProductName = product.Name;
                        success &= storage.AddTicket(ticket);
                    }
                    this.Cursor = Cursors.Default;
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Writes the product's ticket to the chosen dongle at most once, guarded by addedTicket.
        /// The first library that reports required license info is used; if none does, the first
        /// plugin with "CodeMeter" protection data is used. CodeMeterDongle.Update gets the ticket,
        /// the license string, a set holding one code, and the dongle info, and a non-empty return
        /// is treated as an error message.
        /// </summary>
        private static bool SingleLicense(DongleItem item, Product product, IPackageInstallationInfo2 packageInstallationInfo)
        {
            bool success = true;
            bool addedTicket = false;
            if (packageInstallationInfo != null && packageInstallationInfo.LibraryInfos != null)
            {
                foreach (ILibraryInfo libraryInfo in packageInstallationInfo.LibraryInfos)
                {
                    IManagedLibraryManager manager = ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER) as IManagedLibraryManager;
                    IManagedLibrary library = null;
                    try
                    {
                        library = manager.FindLibrary(libraryInfo.DisplayName, out var _);
                    }
                    catch (Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(ex.Message);
                        success = false;
                    }

                    // A library that cannot be found ends the library loop; plugins are still
                    // processed.
                    if (library == null)
                    {
                        break;
                    }

                    if(library is IManagedLibrary3)
                    {
                        // Of the four out values, the first becomes the single entry of the code
                        // set and the third is the license string.
                        if (((IManagedLibrary3)library).GetRequiredLicenseInfo(out var libraryFirmCode, out var _, out var license, out var _) && !addedTicket)
                        {
                            HashSet<uint> featureCodes = new HashSet<uint>();

                            featureCodes.Add(libraryFirmCode);

                            string result = CodeMeterDongle.Update(product.LicenseTicket, license, featureCodes, item.DongleInfo);

                            if (!string.IsNullOrEmpty(result))
                            {
                                SystemInstances.Engine.MessageService.Error(result);
                                success = false;
                            }
                            addedTicket = true;
                        }
                    }
                }
            }

            if (packageInstallationInfo != null && packageInstallationInfo.PluginInfos != null)
            {
                foreach (IPluginInfo pluginInfo in packageInstallationInfo.PluginInfos)
                {
                    PlugInName plugInName = new PlugInName(pluginInfo.PluginGuid, pluginInfo.PluginVersion);
                    PlugInInformation plugInInformation = null;
                    try
                    {
                        plugInInformation = ComponentManager.Singleton.PlugInCache.GetPlugInInformationFromCacheFile(plugInName);
                    }
                    catch (Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(ex.Message);
                        success = false;
                    }

                    if (plugInInformation != null && plugInInformation.LicenseProtectionData != null
                        && plugInInformation.LicenseProtectionData.Length > 0 && plugInInformation.LicenseProtectionData[0] == "CodeMeter")
                    {
                        try
                        {
                            // Entries 1 and 2 must parse as unsigned integers and entry 3 must
                            // exist, otherwise the catch reports failure. Entry 1 and entry 3 are
                            // the values passed to Update.
                            UInt32 topFirmCode = UInt32.Parse(plugInInformation.LicenseProtectionData[1]);
                            UInt32 productCode = UInt32.Parse(plugInInformation.LicenseProtectionData[2]);
                            string license = plugInInformation.LicenseProtectionData[3];
                            if (!addedTicket)
                            {
                                HashSet<uint> featureCodes = new HashSet<uint>();

                                featureCodes.Add(topFirmCode);

                                string result = CodeMeterDongle.Update(product.LicenseTicket, license, featureCodes, item.DongleInfo);

                                if (!string.IsNullOrEmpty(result))
                                {
                                    SystemInstances.Engine.MessageService.Error(result);
                                    success = false;
                                }
                                addedTicket = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            SystemInstances.Engine.MessageService.Error(ex.Message);
                            success = false;
                        }
                        // Plugins with matching protection data skip the failure below even after
                        // the ticket has been written.
                        continue;
                    }
                    // A plugin without "CodeMeter" protection data, or one whose cache lookup
                    // failed, makes the whole licensing report failure.
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// The dialog is disposed and the package manager is shown only after full success. On
        /// failure the dialog stays open so the user can change the selection and try again.
        /// </summary>
        private void _installButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (InstallAndLicense())
                {
                    this.Dispose();
                    DownloadManager.Instance().ShowPackageManager();
                }
            }
            catch(Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        private void _refreshButton_Click(object sender, EventArgs e)
        {
            // Shows a wait cursor while the dongle scan runs, then restores the default cursor.
            this.Cursor = Cursors.WaitCursor;
            ReadDongles();
            this.Cursor = Cursors.Default;
        }
    }
}
