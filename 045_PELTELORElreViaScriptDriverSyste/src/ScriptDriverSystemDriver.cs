using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	/// <summary>
	/// The script driver that gives every executor its own "system" object, and the enums that
	/// its calls take, under their names.
	/// </summary>
	[TypeGuid("{4387A43A-54CF-4159-BC79-B9486885D946}")]
	public class ScriptDriverSystem : IScriptDriver
	{
		public void OnDriverLoad(IScriptExecutor executor)
		{
			// Scripts reach these under their global names; renaming one breaks the scripts.
			executor.ProvideObjectForScript("system", new SystemImpl(executor));
			executor.ProvideObjectForScript("Severity", executor.Engine.PrepareType(typeof(Severity)));
			executor.ProvideObjectForScript("PromptChoice", executor.Engine.PrepareType(typeof(PromptChoice)));
			executor.ProvideObjectForScript("PromptResult", executor.Engine.PrepareType(typeof(PromptResult)));
			executor.ProvideObjectForScript("PromptHandling", executor.Engine.PrepareType(typeof(PromptHandling)));
			executor.ProvideObjectForScript("MultipleChoiceSelector", executor.Engine.PrepareType(typeof(MultipleChoiceSelector)));
			executor.ProvideObjectForScript("PromptChoiceFilter", executor.Engine.PrepareType(typeof(PromptChoiceFilter)));
		}
	}

	/// <summary>
	/// The items whose selection flag is set, in their order; the flags line up with the items.
	/// </summary>
	class SelectedElementsSequence : IEnumerable<object>
	{
		private readonly object[] _items;
		private readonly bool[] _selection;

		internal SelectedElementsSequence(object[] items, bool[] selection)
		{
			_items = items;
			_selection = selection;
		}

		public IEnumerator<object> GetEnumerator()
		{
			for (int i = 0; i < _items.Length && i < _selection.Length; ++i)
			{
				if (_selection[i])
					yield return _items[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
