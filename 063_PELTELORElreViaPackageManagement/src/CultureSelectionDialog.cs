/*
 * A fixed-size modal dialog lists every neutral and specific culture except the invariant culture
 * and those already given, sorted by display name. The pick is read through SelectedCulture after
 * the dialog returns DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Lets the user pick one culture that is not yet in the given list.
	/// </summary>
	internal class CultureSelectionDialog : Form
	{
		private readonly ListBox _lbCultures = new ListBox();
		private readonly Button _btnOk = new Button();
		private readonly Button _btnCancel = new Button();

		internal CultureSelectionDialog(IList<CultureInfo> existingCultures)
		{
			this.Text = "Add language";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new System.Drawing.Size(320, 360);

			_lbCultures.SetBounds(8, 8, 304, 308);
			_lbCultures.DisplayMember = "DisplayName";
			// Contains uses the cultures' equality, so a culture already in the list is left out;
			// a null list leaves every culture in.
			_lbCultures.DataSource = CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures)
				.Where(ci => !CultureInfo.InvariantCulture.Equals(ci) && (existingCultures == null || !existingCultures.Contains(ci)))
				.OrderBy(ci => ci.DisplayName).ToArray();
			// Double-clicking closes the dialog with OK only while an item is selected; the OK
			// button sets OK without this check.
			_lbCultures.DoubleClick += (sender, e) => { if (SelectedCulture != null) this.DialogResult = DialogResult.OK; };

			_btnOk.Text = "OK";
			_btnOk.SetBounds(156, 326, 75, 24);
			_btnOk.DialogResult = DialogResult.OK;
			_btnCancel.Text = "Cancel";
			_btnCancel.SetBounds(237, 326, 75, 24);
			_btnCancel.DialogResult = DialogResult.Cancel;

			this.Controls.AddRange(new Control[] { _lbCultures, _btnOk, _btnCancel });
			this.AcceptButton = _btnOk;
			this.CancelButton = _btnCancel;
		}

		/// <summary>The culture picked in the list; null where the list is empty.</summary>
		internal CultureInfo SelectedCulture
		{
			get { return _lbCultures.SelectedItem as CultureInfo; }
		}
	}
}
