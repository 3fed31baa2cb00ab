/*
 * Implements IMessageService on the console for runs without user interaction. Errors, warnings
 * and information are printed with a matching prefix. Prompts never read input: they print the
 * message with the default answer and return that default.
 */
using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.RepTool
{
	class MessageService : IMessageService
	{
		#region IMessageService Members

		public void Error(string stMessage)
		{
			Console.WriteLine("Error: {0}", stMessage);
		}

		public void Warning(string stMessage)
		{
			Console.WriteLine("Warning: {0}", stMessage);
		}

		public void Information(string stMessage)
		{
			Console.WriteLine("Information: {0}", stMessage);
		}

		public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult)
		{
			Console.WriteLine("Prompt (answer is {0}): {1}", defaultResult, stMessage);
			return defaultResult;
		}

		/// <summary>
		/// items must not be null, since its Length is read. Every item is marked as selected,
		/// whatever default answer is returned.
		/// </summary>
		public PromptResult Prompt(string stMessage, object[] items, PromptChoice choice, PromptResult defaultResult, out bool[] selection)
		{
			Console.WriteLine("Prompt (answer for {0} item(s) is {1}): {2}", items.Length, defaultResult, stMessage);
			selection = new bool[items.Length];
			for (int i=0; i<selection.Length; ++i)
				selection[i] = true;
			return defaultResult;
		}

		#endregion
	}
}
