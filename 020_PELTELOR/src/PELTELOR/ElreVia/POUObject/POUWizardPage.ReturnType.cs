using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.POUObject
{
	public partial class POUWizardPage
	{
		/// <summary>
		/// Picks a function's return type in the input assistant, among the standard and the
		/// user-defined types. Like the other browse buttons, a null result leaves the text and any
		/// exception is swallowed.
		/// </summary>
		private void OnReturnTypeBrowseButtonClick(object sender, System.EventArgs e)
		{
			try
			{
				IInputAssistantService svc = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
				Debug.Assert(svc != null);
				IInputAssistantCategory[] arr = new IInputAssistantCategory[2];
				arr[0] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_STANDARDDATATYPES);
				arr[1] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES);
				Guid curr = ApplicationGuid;
				int projHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				string outstr = svc.Invoke(arr, null, null, null, null, null, projHandle, curr, this);
				if (outstr != null)
					_returnTypeTextBox.Text = outstr;
			}
			catch
			{
			}
		}
	}
}
