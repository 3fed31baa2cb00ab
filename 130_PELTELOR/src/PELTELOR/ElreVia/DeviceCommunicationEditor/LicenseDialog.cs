/*
 * Shows the CodeMeter licenses on the dongles of an online device and opens a wizard to install
 * new ones. The caller must run Initialize before the form is shown, because OnShown reads the
 * dongle list through the RTSCommunicationManager created there. Filling the dongle combo selects
 * its first entry, and that selection change reloads the license tree. Selecting a single tree
 * node fills the detail labels. The _bDeviceAvailable field is rewritten by every read through its
 * out parameter, and it decides whether licenses are read and whether installing is allowed.
 * LicenseModel hides shadowed entries, LicenseNode formats each field with Strings.NA as a
 * fallback, and DongleItem builds its combo text from its info string.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Linq;
	using System.Drawing;
	
	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.CodeMeter;
	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Controls.MessageBoxes;

	public class LicenseDialog : Form
	{
		private IOnlineDevice5 _onldev;
		private RTSCommunicationManager _cm;
		/// <summary>
		/// Holds the full, unfiltered list from the last non-empty license read and is handed to
		/// the install wizard. An empty read does not reset it.
		/// </summary>
		private IList<ILicenseInfo> _allLicenses;
		private IContainer components;
		private Button _btnInstallLicenses;
		private GroupBox groupBox1;
		private Label _lbFeatureMap;
		private Label _lbUsage;
		private Label _lbNumLicenses;
		private Label _lbFirmCode;
		private Label _lbProductCode;
		private Label _lbDeactivationTime;
		private Label _lbActivationTime;
		private Label _lbUnits;
		private Label _lbCompany;
		private Label _lbName;
		private TextBox _tbDescription;
		private Label label12;
		private Label label11;
		private Label label10;
		private Label label9;
		private Label label8;
		private Label label7;
		private Label label6;
		private Label label5;
		private Label label4;
		private Label label3;
		private Label label2;
		private TreeTableView _treeTableView;
		private Panel panel1;
		private Label label15;
		private Label label14;
		private Label label13;
		private PictureBox pictureBox4;
		private PictureBox pictureBox3;
		private PictureBox pictureBox2;
		private ComboBox _cbDongle;
		private Label label1;
		private PictureBox pictureBox1;
		private Button _btnClose;
		private Button _btnReloadDongles;
		/// <summary>
		/// Starts true so the first dongle read is attempted. After that it holds the latest value
		/// returned by the communication manager.
		/// </summary>
		private bool _bDeviceAvailable = true;

		public LicenseDialog()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Throws on null. The label reset here does not clear _tbDescription. The selection
		/// handler is attached here, so detail labels only follow the tree after this call.
		/// </summary>
		internal void Initialize(IOnlineDevice5 onlineDevice)
		{
			if (onlineDevice == null)
			{
				throw new ArgumentNullException("onlineDevice");
			}
			
			this._onldev = onlineDevice;
			this._cm = new RTSCommunicationManager(this._onldev);
			
			this._lbName.Text = String.Empty;
			this._lbCompany.Text = String.Empty;
			this._lbUnits.Text = String.Empty;
			this._lbNumLicenses.Text = String.Empty;
			this._lbUsage.Text = String.Empty;
			this._lbFeatureMap.Text = String.Empty;
			this._lbActivationTime.Text = String.Empty;
			this._lbDeactivationTime.Text = String.Empty;
			this._lbFirmCode.Text = String.Empty;
			this._lbProductCode.Text = String.Empty;
			
			this._treeTableView.SelectionChanged += this.OnTreeTableViewSelectionChanged;
			this._treeTableView.DistributeColumnWidths(new int[]{10, 90});
		}
		
		
		/// <summary>
		/// Exactly one selected node fills the details. With none, or with several (MultiSelect is
		/// on), every field including the description is cleared. Any exception is swallowed, so a
		/// failing license getter leaves the labels partly updated.
		/// </summary>
		private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			try
			{
				if (this._treeTableView.SelectedNodes != null && this._treeTableView.SelectedNodes.Count == 1)
				{
					LicenseNode ln = this._treeTableView.GetModelNode(this._treeTableView.SelectedNodes[0]) as LicenseNode;
					if (ln != null)
					{
						this._lbName.Text = ln.Name;
						this._lbCompany.Text = ln.Company;
						this._lbUnits.Text = ln.UnitCounter;
						this._lbNumLicenses.Text = ln.Quantity;
						this._lbUsage.Text = ln.UsagePeriod;
						this._lbFeatureMap.Text = ln.FeatureMap;
						this._lbActivationTime.Text = ln.ActivationTime;
						this._lbDeactivationTime.Text = ln.ExpirationTime;
						this._lbFirmCode.Text = ln.FirmCode;
						this._lbProductCode.Text = ln.ProductCode;
						this._tbDescription.Text = ln.Description;
					}
				}
				else
				{
					this._lbName.Text = String.Empty;
					this._lbCompany.Text = String.Empty;
					this._lbUnits.Text = String.Empty;
					this._lbNumLicenses.Text = String.Empty;
					this._lbUsage.Text = String.Empty;
					this._lbFeatureMap.Text = String.Empty;
					this._lbActivationTime.Text = String.Empty;
					this._lbDeactivationTime.Text = String.Empty;
					this._lbFirmCode.Text = String.Empty;
					this._lbProductCode.Text = String.Empty;
					this._tbDescription.Text = String.Empty;
				}
			}
			catch
			{}
		}
		
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			this.RefreshDongleList();
		}
		
		/// <summary>
		/// Runs LicenseHelper.DeleteTemporaryFiles when the window goes away; the same helper names
		/// the update files written by CmCommunicationManager.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			LicenseHelper.DeleteTemporaryFiles();
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// The combo is cleared first. The finally block then always adds at least one entry:
		/// either the dongles or the Strings.Lic_NoDongle text. Setting SelectedIndex to 0
		/// therefore never goes out of range, and it moves the selection away from the cleared
		/// state, which triggers the product reload. A read error is shown to the user and handled
		/// like an empty list.
		/// </summary>
		private void RefreshDongleList()
		{
			this.Cursor = Cursors.WaitCursor;
			this._cbDongle.Items.Clear();
			
			IList<DongleItem> infoList = null;
			try
			{
				// The window handle is passed to the read, and the availability flag is written
				// straight into the field.
				infoList = this._cm.ReadListOfDongles(this.Handle, out this._bDeviceAvailable);
			}
			catch(Exception e)
			{
				DisplayMessage.Error(e.Message);
			}
			finally
			{
				if (infoList == null || infoList.Count() == 0)
				{
					this._cbDongle.Items.Add(Strings.Lic_NoDongle);
				}
				else
				{
					foreach (DongleItem item in infoList)
					{
						this._cbDongle.Items.Add(item);
					}
				}
				this._cbDongle.SelectedIndex = 0;
			}
			this.Cursor = Cursors.Default;
		}
		
		/// <summary>
		/// The order matters: RefreshProductList may update _bDeviceAvailable, and
		/// UpdateControlStates must see that new value.
		/// </summary>
		private void OnCbDongleSelectedIndexChanged(object sender, EventArgs e)
		{
			this.RefreshProductList();
			this.UpdateControlStates();
		}
		
		private void UpdateControlStates()
		{
			// The placeholder entry is a plain string, not a DongleItem, so installing stays
			// disabled when no dongle was found.
			this._btnInstallLicenses.Enabled = this._cbDongle.SelectedItem is DongleItem && this._bDeviceAvailable;
		}

		/// <summary>
		/// Nothing is read, and the tree keeps its old content, when the device is unavailable or
		/// the placeholder is selected.
		/// </summary>
		private void RefreshProductList()
		{
			DongleItem di = this._cbDongle.SelectedItem as DongleItem;
			
			this.Cursor = Cursors.WaitCursor;
				
			if (this._onldev != null && this._bDeviceAvailable && di != null)
			{
				IList<LicenseItem> licenses = null;
				try
				{
					licenses = this._cm.ReadLicensePerDongle(di, out this._bDeviceAvailable);
				}
				catch(Exception e)
				{
					DisplayMessage.Error(e.Message);
				}
				finally
				{
					if (licenses != null && licenses.Count() > 0)
					{
						// Replacing the model rebuilds the nodes. Selecting the first one raises
						// SelectionChanged, which fills the detail panel.
						this._treeTableView.Model = new LicenseModel(licenses);
						if (this._treeTableView.Nodes != null && this._treeTableView.Nodes.Count > 0)
						{
							this._treeTableView.Nodes[0].Selected = true;
							this._treeTableView.Nodes[0].Focus(0);
							this._treeTableView.Focus();
							this._treeTableView.Select();
						}
						
						// The list is taken from the read result, not from the model. Shadowed
						// entries hidden in the tree are therefore still passed to the wizard.
						this._allLicenses = licenses.Cast<ILicenseInfo>().ToList();
					}
					else
					{
						this._treeTableView.Clear();
					}
				}
			}
			
			this.Cursor = Cursors.Default;
		}
		
		/// <summary>
		/// Any wizard result other than Cancel re-reads the licenses of the current dongle so the
		/// tree shows the new state.
		/// </summary>
		private void OnBtnInstallLicensesClick(object sender, EventArgs e)
		{
			DongleItem di = this._cbDongle.SelectedItem as DongleItem;
			if (this._bDeviceAvailable)
			{
				InstallLicensesWizardDialog dlg = new InstallLicensesWizardDialog();
				dlg.Initialize(this._allLicenses, this._cm, di, this._bDeviceAvailable);
				if (dlg.ShowDialog(this) != DialogResult.Cancel)
				{
					this.RefreshProductList();
				}
			}
		}
		
		private void OnBtnReloadDonglesClick(object sender, EventArgs e)
		{
			this.RefreshDongleList();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out the controls. Texts, sizes and images come from the form's
		/// resources. It also wires the button clicks and the dongle selection handler. _btnClose
		/// returns Cancel and is the CancelButton, so Escape closes the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenseDialog));
			this._btnInstallLicenses = new Button();
			this.groupBox1 = new GroupBox();
			this._lbFeatureMap = new Label();
			this._lbUsage = new Label();
			this._lbNumLicenses = new Label();
			this._lbFirmCode = new Label();
			this._lbProductCode = new Label();
			this._lbDeactivationTime = new Label();
			this._lbActivationTime = new Label();
			this._lbUnits = new Label();
			this._lbCompany = new Label();
			this._lbName = new Label();
			this._tbDescription = new TextBox();
			this.label12 = new Label();
			this.label11 = new Label();
			this.label10 = new Label();
			this.label9 = new Label();
			this.label8 = new Label();
			this.label7 = new Label();
			this.label6 = new Label();
			this.label5 = new Label();
			this.label4 = new Label();
			this.label3 = new Label();
			this.label2 = new Label();
			this._treeTableView = new TreeTableView();
			this.panel1 = new Panel();
			this.label15 = new Label();
			this.label14 = new Label();
			this.label13 = new Label();
			this.pictureBox4 = new PictureBox();
			this.pictureBox3 = new PictureBox();
			this.pictureBox2 = new PictureBox();
			this._cbDongle = new ComboBox();
			this.label1 = new Label();
			this.pictureBox1 = new PictureBox();
			this._btnClose = new Button();
			this._btnReloadDongles = new Button();
			this.groupBox1.SuspendLayout();
			this.panel1.SuspendLayout();
			((ISupportInitialize)this.pictureBox4).BeginInit();
			((ISupportInitialize)this.pictureBox3).BeginInit();
			((ISupportInitialize)this.pictureBox2).BeginInit();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			this.SuspendLayout();
			// 
			// _btnInstallLicenses
			// 
			resources.ApplyResources(this._btnInstallLicenses, "_btnInstallLicenses");
			this._btnInstallLicenses.Name = "_btnInstallLicenses";
			this._btnInstallLicenses.UseVisualStyleBackColor = true;
			this._btnInstallLicenses.Click += this.OnBtnInstallLicensesClick;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._lbFeatureMap);
			this.groupBox1.Controls.Add(this._lbUsage);
			this.groupBox1.Controls.Add(this._lbNumLicenses);
			this.groupBox1.Controls.Add(this._lbFirmCode);
			this.groupBox1.Controls.Add(this._lbProductCode);
			this.groupBox1.Controls.Add(this._lbDeactivationTime);
			this.groupBox1.Controls.Add(this._lbActivationTime);
			this.groupBox1.Controls.Add(this._lbUnits);
			this.groupBox1.Controls.Add(this._lbCompany);
			this.groupBox1.Controls.Add(this._lbName);
			this.groupBox1.Controls.Add(this._tbDescription);
			this.groupBox1.Controls.Add(this.label12);
			this.groupBox1.Controls.Add(this.label11);
			this.groupBox1.Controls.Add(this.label10);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this._treeTableView);
			this.groupBox1.Controls.Add(this.panel1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _lbFeatureMap
			// 
			resources.ApplyResources(this._lbFeatureMap, "_lbFeatureMap");
			this._lbFeatureMap.Name = "_lbFeatureMap";
			// 
			// _lbUsage
			// 
			resources.ApplyResources(this._lbUsage, "_lbUsage");
			this._lbUsage.Name = "_lbUsage";
			// 
			// _lbNumLicenses
			// 
			resources.ApplyResources(this._lbNumLicenses, "_lbNumLicenses");
			this._lbNumLicenses.Name = "_lbNumLicenses";
			// 
			// _lbFirmCode
			// 
			resources.ApplyResources(this._lbFirmCode, "_lbFirmCode");
			this._lbFirmCode.Name = "_lbFirmCode";
			// 
			// _lbProductCode
			// 
			resources.ApplyResources(this._lbProductCode, "_lbProductCode");
			this._lbProductCode.Name = "_lbProductCode";
			// 
			// _lbDeactivationTime
			// 
			resources.ApplyResources(this._lbDeactivationTime, "_lbDeactivationTime");
			this._lbDeactivationTime.Name = "_lbDeactivationTime";
			// 
			// _lbActivationTime
			// 
			resources.ApplyResources(this._lbActivationTime, "_lbActivationTime");
			this._lbActivationTime.Name = "_lbActivationTime";
			// 
			// _lbUnits
			// 
			resources.ApplyResources(this._lbUnits, "_lbUnits");
			this._lbUnits.Name = "_lbUnits";
			// 
			// _lbCompany
			// 
			resources.ApplyResources(this._lbCompany, "_lbCompany");
			this._lbCompany.Name = "_lbCompany";
			// 
			// _lbName
			// 
			resources.ApplyResources(this._lbName, "_lbName");
			this._lbName.Name = "_lbName";
			// 
			// _tbDescription
			// 
			resources.ApplyResources(this._tbDescription, "_tbDescription");
			this._tbDescription.Name = "_tbDescription";
			this._tbDescription.ReadOnly = true;
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _treeTableView
			// 
			this._treeTableView.BackColor = SystemColors.Window;
			this._treeTableView.BorderStyle = BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = ColumnHeaderStyle.None;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.NoSearchStrings = false;
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.ToggleOnDblClk = false;
			// 
			// panel1
			// 
			this.panel1.BackColor = Color.FromArgb(255, 255, 225);
			this.panel1.BorderStyle = BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.label15);
			this.panel1.Controls.Add(this.label14);
			this.panel1.Controls.Add(this.label13);
			this.panel1.Controls.Add(this.pictureBox4);
			this.panel1.Controls.Add(this.pictureBox3);
			this.panel1.Controls.Add(this.pictureBox2);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// label15
			// 
			resources.ApplyResources(this.label15, "label15");
			this.label15.Name = "label15";
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// pictureBox4
			// 
			resources.ApplyResources(this.pictureBox4, "pictureBox4");
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.TabStop = false;
			// 
			// pictureBox3
			// 
			resources.ApplyResources(this.pictureBox3, "pictureBox3");
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.TabStop = false;
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// _cbDongle
			// 
			this._cbDongle.DropDownStyle = ComboBoxStyle.DropDownList;
			this._cbDongle.FormattingEnabled = true;
			resources.ApplyResources(this._cbDongle, "_cbDongle");
			this._cbDongle.Name = "_cbDongle";
			this._cbDongle.SelectedIndexChanged += this.OnCbDongleSelectedIndexChanged;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// _btnClose
			// 
			this._btnClose.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this._btnClose, "_btnClose");
			this._btnClose.Name = "_btnClose";
			this._btnClose.UseVisualStyleBackColor = true;
			// 
			// _btnReloadDongles
			// 
			resources.ApplyResources(this._btnReloadDongles, "_btnReloadDongles");
			this._btnReloadDongles.Name = "_btnReloadDongles";
			this._btnReloadDongles.UseVisualStyleBackColor = true;
			this._btnReloadDongles.Click += this.OnBtnReloadDonglesClick;
			// 
			// LicenseDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this._btnClose;
			this.Controls.Add(this._btnReloadDongles);
			this.Controls.Add(this._btnClose);
			this.Controls.Add(this._btnInstallLicenses);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this._cbDongle);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((ISupportInitialize)this.pictureBox4).EndInit();
			((ISupportInitialize)this.pictureBox3).EndInit();
			((ISupportInitialize)this.pictureBox2).EndInit();
			((ISupportInitialize)this.pictureBox1).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
	
	/// <summary>
	/// Builds a flat, single-column model with a blank header. It drops every NotAvailable entry
	/// that has another entry with the same firm and product codes in a different state. A null
	/// list gives a model with the column but no rows.
	/// </summary>
	internal class LicenseModel : AbstractTreeTableModel
	{
		internal LicenseModel(IList<LicenseItem> licenses)
		{
			this.UnderlyingModel.AddColumn(String.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			
			if (licenses != null)
			{
				List<LicenseItem> productList = new List<LicenseItem>(licenses);
				//Wenn zu einem Feature eine "shadowed Lizenz vorhanden ist, dann 
				//nur die anderen (nicht "shadowed") Lizenzen anzeigen.
				for (int i = (productList.Count - 1); i >= 0; i--)
				{
					// The loop runs backwards so RemoveAt(i) only shifts entries that have already
					// been checked. Example: [A(10,1,NotAvailable), B(10,1,Valid),
					// C(10,2,NotAvailable)]. C has no partner and stays, B is not NotAvailable,
					// and A matches B and is removed, leaving [B, C]. The state test also keeps an
					// entry from matching itself.
					if (productList[i].State == LicenseState.NotAvailable)
					{
						for (int j = 0; j < productList.Count; j++)
						{
							
							if ((productList[j].FirmCode == productList[i].FirmCode) && (productList[j].ProductCode == productList[i].ProductCode)
							    && (productList[j].State != LicenseState.NotAvailable))
							{
								//shadowed License -> Do not add it to the model!
								productList.RemoveAt(i);                                                                        
								// After removal, index i points at a different entry, so the inner
								// search must stop here.
								break;
							}
						}
					}
				}

				foreach (LicenseItem info in productList)
				{
					this.UnderlyingModel.AddRootNode(new LicenseNode(info));
				}
			}
		}
	}
	
	/// <summary>
	/// A leaf tree row that wraps one ILicenseInfo. Its string properties return Strings.NA when
	/// the value is null, zero or DateTime.MinValue. The three state icons are loaded once for the
	/// type.
	/// </summary>
	internal class LicenseNode : ITreeTableNode
	{
		private ILicenseInfo _license;
		private static readonly Bitmap LICENSE_OK = Strings.Lic_Ok;
		private static readonly Bitmap LICENSE_INVALID = Strings.Lic_Invalid;
		private static readonly Bitmap LiICENSE_NOT_AVAILABLE = Strings.Lic_NotAvailable;


		internal LicenseNode(ILicenseInfo license)
		{
			if (license == null)
			{
				throw new ArgumentNullException("license");
			}

			this._license = license;
		}

		internal string Name
		{
			get
			{
				return this._license.Name ?? Strings.NA;
			}
		}

		internal string Company
		{
			get
			{
				return this._license.Company ?? Strings.NA;
			}
		}

		internal string FirmCode
		{
			get
			{
				return this._license.FirmCode.ToString();
			}
		}

		internal string ProductCode
		{
			get
			{
				return this._license.ProductCode.ToString();
			}
		}

		internal string FeatureMap
		{
			get
			{
				if (this._license.FeatureMap > 0)
				{
					// Formats as at least four uppercase hex digits; e.g. 26 becomes "001A".
					return string.Format("{0:X4}", this._license.FeatureMap);
				}
				else
				{
					return Strings.NA;
				}
			}
		}

		internal string Description
		{
			get
			{
				return this._license.Description ?? Strings.NA;
			}
		}

		internal string ExpirationTime
		{
			get
			{
				// DateTime.MinValue marks an unset time. Other values use the current culture's
				// default date format.
				if (this._license.ExpirationTime != DateTime.MinValue)
				{
					return this._license.ExpirationTime.ToString();
				}
				else
				{
					return Strings.NA;
				}
			}
		}

		internal string ActivationTime
		{
			get
			{
				if (this._license.ActivationTime != DateTime.MinValue)
				{
					return this._license.ActivationTime.ToString();
				}
				else
				{
					return Strings.NA;
				}
			}
		}

		internal string UsagePeriod
		{
			get
			{
				if (this._license.UsagePeriod > 0)
				{
					// E.g. 30 becomes "30 " followed by the localized Strings.Days word.
					return string.Format("{0} {1}", this._license.UsagePeriod, Strings.Days);
				}
				else
				{
					return Strings.NA;
				}
			}
		}

		internal string Quantity
		{
			get
			{
				uint cnt;
				string type;
				// A false return from GetQuantity means no quantity, shown as NA; e.g. a count of
				// 5 with type T becomes "5 (T)".
				if (this._license.GetQuantity(out cnt, out type))
				{
					return string.Format("{0} ({1})", cnt, type);
				}
				else
				{
					return Strings.NA;
				}
			}
		}

		internal string UnitCounter
		{
			get
			{
				if (this._license.UnitCounter > 0)
				{
					return this._license.UnitCounter.ToString();
				}
				else
				{
					return Strings.NA;
				}
			}
		}
		
		/// <summary>
		/// Rows never nest: no children, no parent, and an index of -1 for any node.
		/// </summary>
		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		/// <summary>
		/// Only column 0 exists; any other index throws. States other than Valid and Invalid get
		/// the not-available icon. The label uses the raw name, so a null name is not replaced by
		/// NA here as it is in the Name property.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex != 0)
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
			
			Image icon;
			switch (this._license.State)
			{
				case LicenseState.Valid:
					icon = LicenseNode.LICENSE_OK;
					break;
				case LicenseState.Invalid:
					icon = LicenseNode.LICENSE_INVALID;
					break;
				case LicenseState.NotAvailable:
				default:
					icon = LicenseNode.LiICENSE_NOT_AVAILABLE;
					break;
			}
			return new IconLabelTreeTableViewCellData(icon, this._license.Name);
		}

		public bool HasChildren
		{
			get { return false; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		/// <summary>
		/// Nodes are read-only (IsEditable is always false), so setting values and swapping
		/// children do nothing.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}
	}
	
	/// <summary>
	/// An entry in the dongle combo. A handle of -1 or an empty info text makes ToString fall back
	/// to the type name.
	/// </summary>
	public class DongleItem
	{
		private long _nHandle = -1;
		private string _stInfoText = string.Empty;

		public DongleItem()
		{
		}

		internal DongleItem(long nHandle, string stInfoText)
		{
			this._nHandle = nHandle;
			this._stInfoText = stInfoText;
		}

		/// <summary>
		/// A dongle that the licence runtime listed (the store, part 025, licenses onto it).
		/// </summary>
		public DongleItem(PELTELOR.ElreVia.CodeMeter.CodeMeterDongleInfo dongleInfo)
			: this(dongleInfo.SerialNumber, dongleInfo.DisplayName)
		{
			this.DongleInfo = dongleInfo;
		}

		/// <summary>
		/// Stays null unless the item was built from a CodeMeterDongleInfo, whose serial number and
		/// display name become the handle and info text.
		/// </summary>
		public PELTELOR.ElreVia.CodeMeter.CodeMeterDongleInfo DongleInfo { get; private set; }

		internal long Handle
		{
			get { return _nHandle; }
			set { _nHandle = value; }
		}

		internal string InfoText
		{
			get { return _stInfoText; }
			set { _stInfoText = value; }
		}

		public override string ToString()
		{
			// Three labels: a parsed hard dongle gets the hard-dongle prefix, a parse that threw
			// shows the numeric handle, and anything else, including numbers that fail to parse,
			// counts as a soft container.
			if (_nHandle != -1 && !string.IsNullOrEmpty(_stInfoText))
			{
				bool error;
				if (this.IsHardDongle(out error) && !error)
				{
					return PELTELOR.ElreVia.DeviceCommunicationEditor.Strings.HardDongleText + ": " + _stInfoText;
				}
				else if (error)
				{
					return _nHandle + ": " + _stInfoText;
				}
				else
				{
					return PELTELOR.ElreVia.DeviceCommunicationEditor.Strings.SoftcontainerText + ": " + _stInfoText;
				}
			}
			else
			{
				return base.ToString();
			}
		}

		/// <summary>
		/// Takes the chip value from the text between "chip=" and the last comma, and the rev value
		/// from the text after "rev=" to the end. Matching ignores case. Example "Chip=3, Rev=2":
		/// start 5, last comma at 6, so chip is "3"; rev starts at 12, so rev is "2"; the result is
		/// true. If a Substring call throws, bError is set. TryParse failures leave a value of 0,
		/// so the result is false.
		/// </summary>
		internal bool IsHardDongle(out bool bError)
		{
			bError = false;
			short chip = -1;
			short rev = -1;

			try
			{
				int nStart = this._stInfoText.ToLowerInvariant().IndexOf("chip=") + 5;
				int nEnd = this._stInfoText.ToLowerInvariant().LastIndexOf(',');
				int nStart2 = this._stInfoText.ToLowerInvariant().IndexOf("rev=") + 4;

				Int16.TryParse(this._stInfoText.Substring(nStart, nEnd - nStart), out chip);
				Int16.TryParse(this._stInfoText.Substring(nStart2), out rev);
			}
			catch (Exception)
			{
				bError = true;
			}

			return rev > 0 && chip > 0;
		}
	}
}
