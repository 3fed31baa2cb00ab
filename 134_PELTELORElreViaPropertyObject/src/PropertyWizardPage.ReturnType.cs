using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.PropertyObject
{
	public partial class PropertyWizardPage
	{
		/// <summary>
		/// Picks the type of the property in the input assistant, from the standard and the user-defined
		/// types of the selected application. Nothing picked or a failing lookup leaves the box
		/// unchanged.
		/// </summary>
		private void OnReturnTypeBrowseButtonClick(object sender, EventArgs e)
		{
			try
			{
				IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
				IInputAssistantCategory[] categories = new IInputAssistantCategory[]
				{
					(IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_STANDARDDATATYPES),
					(IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES)
				};
				Guid applicationGuid = ApplicationGuid;
				int nProjectHandle = applicationGuid != Guid.Empty ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
				string stAnswer = service.Invoke(categories, null, null, null, null, null, nProjectHandle, applicationGuid, this);
				if (stAnswer != null)
					_returnTypeTextBox.Text = stAnswer;
			}
			catch { }
		}
	}
}
