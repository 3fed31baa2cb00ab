using System;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// The categories of this part: they share the dialog's scope (object, application, libraries).
	/// </summary>
	public interface IBuidInInputAssistantCategory
	{
		InputAssistantScope AssistantScope { get; set; }
	}
}
