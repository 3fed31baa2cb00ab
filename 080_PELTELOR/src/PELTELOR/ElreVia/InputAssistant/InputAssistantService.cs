using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// The input assistant for callers without an editor (wizards, the task configuration): shows the
	/// dialog with the categories asked for, in the scope of the application, and gives back the text
	/// picked (null where the user cancelled).
	/// </summary>
	[TypeGuid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}")]
	public class InputAssistantService : IInputAssistantService
	{
		public string Invoke(IInputAssistantCategory[] categories, object dataTypesFormatter, object forFormatter1, object forFormatter2,
			object forFormatter3, object standardFunctionsFormatter, int nProjectHandle, Guid applicationGuid, IWin32Window owner)
		{
			ServiceTarget target = new ServiceTarget(categories);
			target.FunctionBlockArgumentsFormatter = dataTypesFormatter as IInputAssistantArgumentsFormatter;
			target.ActionArgumentsFormatter = forFormatter1 as IInputAssistantArgumentsFormatter;
			target.ProgramArgumentsFormatter = forFormatter2 as IInputAssistantArgumentsFormatter;
			target.MethodArgumentsFormatter = forFormatter3 as IInputAssistantArgumentsFormatter;
			target.FunctionArgumentsFormatter = standardFunctionsFormatter as IInputAssistantArgumentsFormatter;
			using (InputAssistantDialog dialog = new InputAssistantDialog())
			{
				dialog.Initialize(target, nProjectHandle, applicationGuid);
				if (dialog.ShowDialog(owner ?? SystemInstances.FrameForm) != DialogResult.OK)
					return null;
			}
			return target.Text;
		}

		/// <summary>Gives the dialog the categories and keeps the text it completes with.</summary>
		private class ServiceTarget : IInputAssistantTarget
		{
			private readonly IInputAssistantCategory[] _categories;

			public ServiceTarget(IInputAssistantCategory[] categories)
			{
				_categories = categories ?? new IInputAssistantCategory[0];
			}

			public string Text { get; private set; }

			public bool IsEnabled
			{
				get { return true; }
			}

			public IInputAssistantCategory[] GetInputAssistantCategories()
			{
				return _categories;
			}

			public void InputAssistantCompleted(string stText)
			{
				Text = stText;
			}

			public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter { get; set; }
			public IInputAssistantArgumentsFormatter ActionArgumentsFormatter { get; set; }
			public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter { get; set; }
			public IInputAssistantArgumentsFormatter MethodArgumentsFormatter { get; set; }
			public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter { get; set; }
		}
	}
}
