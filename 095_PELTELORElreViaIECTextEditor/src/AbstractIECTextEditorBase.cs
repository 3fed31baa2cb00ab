using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// How a new line is indented.
	/// </summary>
	public enum AutoIndent
	{
		None,
		Block,
		Smart,
		SmartWithCodeCompletion
	}

	/// <summary>
	/// The base of the IEC text editors: what the editor offers to the input assistant, the
	/// completion list and the parameter tips, and how it indents. The derived editor holds the
	/// syntax editor control and its document.
	/// </summary>
	public abstract class AbstractIECTextEditorBase : UserControl, IInputAssistantTarget3
	{
		public abstract InlineMonitoring InlineMonitoring { get; }

		public abstract bool IsDeclarationEditor();

		public abstract ITextDocument GetTextDocument(bool bToModify);

		public abstract IntelliSenseItem[] GetIntelliSenseItems(string stAccessPath, bool bParameter, out bool bIncludeKeywordsIfAppropriate);

		public abstract QuickTipData GetQuickTipData(string accessPath);

		public abstract AutoIndent AutoIndent { get; }

		public abstract int IndentSize { get; }

		public abstract bool EnableIntelliSense { get; }

		public abstract bool EnableCoolIntelliSense { get; }

		public abstract bool EnableAutoTransformDeclLine { get; }

		public abstract IInputAssistantCategory[] GetInputAssistantCategories();

		public abstract void InputAssistantCompleted(string stText);

		public abstract void InputAssistantCompleted(string stItem, string stArguments, IInputAssistantCategory2 category);

		/// <summary>
		/// Whether the input assistant may put text into the editor.
		/// </summary>
		public abstract bool IsEnabled { get; }

		public abstract IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter { get; }

		/// <summary>The editor formats the arguments of function block calls only; the other calls are
		/// inserted without arguments.</summary>
		public virtual IInputAssistantArgumentsFormatter ActionArgumentsFormatter { get { return null; } }

		public virtual IInputAssistantArgumentsFormatter ProgramArgumentsFormatter { get { return null; } }

		public virtual IInputAssistantArgumentsFormatter MethodArgumentsFormatter { get { return null; } }

		public virtual IInputAssistantArgumentsFormatter FunctionArgumentsFormatter { get { return null; } }

		/// <summary>
		/// The selected range of the text, or the caret with length 0.
		/// </summary>
		public abstract void GetSelection(out int nOffset, out int nLength);

		/// <summary>
		/// The word (letters, digits, '_') at the selection start, or null where there is none.
		/// </summary>
		public virtual string GetOnlineHelpKeyword()
		{
			int nOffset, nLength;
			GetSelection(out nOffset, out nLength);
			ITextDocument textDocument = GetTextDocument(false);
			if (textDocument == null || nOffset < 0 || nOffset > textDocument.Length)
			{
				return null;
			}
			string stText = textDocument.Text;
			int nStart = nOffset, nEnd = nOffset;
			while (nStart > 0 && (Char.IsLetterOrDigit(stText[nStart - 1]) || stText[nStart - 1] == '_'))
			{
				nStart--;
			}
			while (nEnd < stText.Length && (Char.IsLetterOrDigit(stText[nEnd]) || stText[nEnd] == '_'))
			{
				nEnd++;
			}
			return nEnd > nStart ? stText.Substring(nStart, nEnd - nStart) : null;
		}
	}
}
