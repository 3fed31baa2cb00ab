/*
 * Shows a single configuration page and hides the generic editor; Reload and Save pass straight to
 * that page.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceEditorASInterface.EditorPages;

namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// The connector editor of an AS-i master: its master configuration page (which holds the status page).
	/// </summary>
	public class ASiMasterEditor : AbstractDeviceEditor
	{
		bool bInit;
		MasterConfigPage configPage = new MasterConfigPage();

		public override bool HideGenericEditor
		{
			get { return true; }
		}

		public override IEditorPage[] Pages
		{
			// Returns a new array on each call, but it always holds the same page instance.
			get { return new IEditorPage[] { configPage }; }
		}

		public override void Reload()
		{
			// Registers the page with this editor only on the first Reload and unregisters it when
			// the page is disposed, so repeated reloads never register it twice.
			if (!bInit)
			{
				configPage.register(this);
				configPage.Disposed += delegate { configPage.unregister(); };
				bInit = true;
			}
			configPage.Reload();
		}

		public override void Save(bool bCommit)
		{
			configPage.Save(bCommit);
		}

		protected override void OnParameterChanged(object sender, ParameterChangedEventArgs e)
		{
		}
	}
}
