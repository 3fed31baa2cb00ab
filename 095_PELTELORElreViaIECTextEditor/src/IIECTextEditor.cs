using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// What an IEC text editor shows while its object is online.
	/// </summary>
	public enum MonitoringMode
	{
		/// <summary>Nothing: the text stays as it is offline.</summary>
		Off,
		/// <summary>The text is shown read-only.</summary>
		Edit,
		/// <summary>A watch list of the declared variables replaces the text.</summary>
		WatchList,
		/// <summary>The values are shown in the text.</summary>
		InlineMonitoring,
		/// <summary>The implementation editors' choice: values in the text of the instance.</summary>
		AutoInstance = InlineMonitoring,
		/// <summary>Editors of snippets that support monitoring: values in the text.</summary>
		MonitoringModeSupported = InlineMonitoring
	}

	/// <summary>
	/// Gives the text document of an object that an IEC text editor shows.
	/// </summary>
	public interface ITextDocumentProvider
	{
		ITextDocument GetTextDocument(IObject obj);
	}

	/// <summary>
	/// The IEC text editor {92EABB95-1C9A-4b26-9012-3D9E8A470BE5}: a view of one text document of
	/// the object of another editor.
	/// </summary>
	public interface IIECTextEditor : IEditorView
	{
		/// <summary>
		/// The editor that gives the object, the icons, where the text comes from, what is shown
		/// online and whether undeclared names are offered for declaration.
		/// </summary>
		void Initialize(IEditor editor, Icon smallIcon, Icon largeIcon, ITextDocumentProvider textDocumentProvider, MonitoringMode monitoringMode, bool bAutoDeclare);
	}

	public interface IIECTextEditor2 : IIECTextEditor
	{
		bool ReadOnly { get; set; }
	}

	public interface IIECTextEditor3 : IIECTextEditor2
	{
		bool EnableInputAssistant { get; set; }
	}

	public interface IIECTextEditor4 : IIECTextEditor3
	{
		/// <summary>Enter alone doesn't break the line (a dialog's default button takes it).</summary>
		bool ControlReturnForNewline { get; set; }
	}

	public interface IIECTextEditor5 : IIECTextEditor4
	{
		/// <summary>Asks for the text that a drop puts in.</summary>
		event EventHandler<QueryTextToDropEventArgs> QueryTextToDrop;
	}

	/// <summary>
	/// The text that a drop puts at the offset; a handler may replace it.
	/// </summary>
	public class QueryTextToDropEventArgs : EventArgs
	{
		public QueryTextToDropEventArgs(string stTextToDrop, int nOffset)
		{
			TextToDrop = stTextToDrop;
			Offset = nOffset;
		}

		public string TextToDrop { get; set; }

		public int Offset { get; private set; }
	}
}
