using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceEditor
{
	/// <summary>
	/// Helper class for invoking the "rebind" wizard.
	/// </summary>
	internal class RebindDialogHelper
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle of the data source object, which is to be rebound.
		/// </param>
		/// <param name="gdDataSourceObject">
		/// GUID of the data source object, which is to be rebound.
		/// </param>
		public RebindDialogHelper(int nProjectHandle, System.Guid gdDataSourceObject)
		{
			IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdDataSourceObject);
			Debug.Assert(metaObjectStub != null);

			_objFactory = ComponentManager.Singleton.CreateInstance(Guids.DataSourceObjectFactory) as IObjectFactory;
			Debug.Assert(_objFactory != null);

			// Set the parent object of the new data source, so the wizard page to select a new data source
			// provider will know which provider can be associated with this parent.
			IObject parentObject = SystemInstances.ObjectMgr.GetObjectToRead(metaObjectStub.ProjectHandle,
				metaObjectStub.ParentObjectGuid).Object;
			Debug.Assert(parentObject != null);
			_objFactory.AcceptsParentObject(parentObject);
		}

		/// <summary>
		/// Shows the rebind dialog at the given location.
		/// </summary>
		/// <param name="ptLocation">
		/// Location of the dialog window's upper left corner.
		/// </param>
		/// <returns>
		/// OK if the dialog was closed in a non-cancel way, 
		/// otherwise DialogResult.Cancel.
		/// </returns>
		public DialogResult ShowModal(Point ptLocation)
		{
			// Only show the wizard page that allows modification of the data source provider
			// (ie. remove the page for entering the object name).
			Control dsWizardCtrl = _objFactory.WizardPage as Control;
			// The name control's bottom edge is read before it is removed. Every remaining control
			// then moves up by that amount and the page shrinks by the same amount. For example,
			// with a name control ending at y=40, a control at y=60 moves to y=20.
			Rectangle rect = _objFactory.ObjectNameControl.Bounds;
			dsWizardCtrl.Controls.Remove(_objFactory.ObjectNameControl);
			foreach (Control ctrl in dsWizardCtrl.Controls)
				ctrl.Location -= new Size(0, rect.Bottom);
			dsWizardCtrl.Size -= new Size(0, rect.Bottom);

			// Show the wizard page in a dialog frame.
			CustomizableDialogFrame dialogFrame = new CustomizableDialogFrame(dsWizardCtrl,
				Strings.RebindDataSource_Title);
			dialogFrame.Location = ptLocation;
			// The dialog is modal to the active view's control if there is one, otherwise to the
			// main frame form.
			DialogResult dres = dialogFrame.ShowDialog(Owner);
			
			// Keep reference to the "unbound" ds provider. It will be discared, when this instance is 
			// garbage collected.
			if (dres == DialogResult.OK)
			{
				// The object is created only after OK, so Result stays null after a cancel. The
				// created object is used only to obtain its provider.
				DataSourceObject.IDataSourceObject dsObject = _objFactory.Create() as DataSourceObject.IDataSourceObject;
				_result = dsObject.Provider;
			}

			return dres;
		}

		/// <summary>
		/// Returns a new data source provider instance, if the dialog was closed in a non-cancel way, 
		/// otherwise null.
		/// </summary>
		public DataSourceObject.IDataSourceProvider Result
		{
			get { return _result; }
		}

		#region Utility methods

		/// <summary>
		/// Prefers the active view's control as dialog owner and falls back to the frame form when
		/// no view or view control exists.
		/// </summary>
		private IWin32Window Owner
		{
			get 
			{
				if (SystemInstances.Engine.Frame.ActiveView != null && SystemInstances.Engine.Frame.ActiveView.Control != null)
					return SystemInstances.Engine.Frame.ActiveView.Control;
				return SystemInstances.FrameForm;
			}
		}

		#endregion

		#region Private fields

		private DataSourceObject.IDataSourceProvider _result;
		private IObjectFactory _objFactory;

		#endregion
	}
}
