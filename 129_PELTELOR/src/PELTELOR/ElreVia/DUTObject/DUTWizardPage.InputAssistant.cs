using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.DUTObject
{
	public partial class DUTWizardPage
	{
		/// <summary>
		/// Picks the alias base type in the input assistant, among the standard and the user-defined
		/// types. Like the other browse actions, a null result leaves the text and any exception is
		/// swallowed.
		/// </summary>
		private void OnInputAssistant(object sender, System.EventArgs e)
		{
			try
			{
				IInputAssistantService ias = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(GUID_INPUTASSISTANTSERVICE);
				Debug.Assert(ias != null);
				IInputAssistantCategory[] categories = new IInputAssistantCategory[2];
				categories[0] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_STANDARDDATATYPES);
				categories[1] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(GUID_CATEGORY_USERDEFTYPES);
				int prjHandle = -1;
				Guid appGuid = ApplicationGuid;
				if (appGuid != Guid.Empty)
					prjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				string invokeResult = ias.Invoke(categories, null, null, null, null, null, prjHandle, appGuid, this);
				if (invokeResult != null)
					_aliasBaseTypeTextBox.Text = invokeResult;
			}
			catch
			{
			}
		}
	}
}
