/*
 * Defines text-editor commands that act on whichever editor control `Common.FocusedSynEdControl`
 * reports as focused, plus the category that groups them. Each command class exposes display text,
 * a visibility and enabled state, and a batch name. Its `CreateBatchArguments` builds an argument
 * array in the shape its `ExecuteBatch` accepts, and `ExecuteBatch` validates the count before
 * acting. Both methods look up the focused control afresh on each call, and in most commands
 * `ExecuteBatch` quietly does nothing when no control is focused. Two toggles flip a per-control
 * overwrite flag, while the whitespace and indentation-guide toggles flip shared settings in
 * `OptionsHelper`.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.IO;

using System.Runtime.InteropServices;

using PELTELOR.ElreVia.TextEditorBase.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Common;

#endregion

namespace PELTELOR.ElreVia.TextEditorBase
{
	/// <summary>
	/// Toggle whose checked state mirrors the overwrite flag of the focused editor. It has no icon,
	/// and it is hidden in context menus.
	/// </summary>
	[TypeGuid("{012502CA-ABFB-41cb-90FA-EBD2DCAD1813}")]
	[AssociatedOnlineHelpTopic(@"core.TextEditorBase.textEditor.chm::/Overwrite_Mode.htm")]
	public class ToggleInsertModeCommand : IToggleCommand
	{
		#region IToggleCommand Members

		/// <summary>
		/// No arguments are needed, and an empty array is the only input `ExecuteBatch` accepts.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public bool RadioCheck
		{
			get { return false; }
		}

		public bool Checked
		{
			get
			{
				object focused = Common.FocusedSynEdControl;
				
				// Reports unchecked when nothing is focused, so the toggle shows as off instead of
				// failing.
				return (focused != null) && (Common.SynEdControl_GetOverwrite(focused));
			}
		}

		public string ToolTipText
		{
			get { return Name; }
		}

		public Icon LargeIcon
		{
			// Reuses `SmallIcon`, which is null for this class, so neither size has an icon.
			get { return ((ICommand)this).SmallIcon; }
		}

		public string Description
		{
			get { return Resources.ToggleInsertModeCommand_Description; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// Never shown in a context menu; elsewhere it is shown only while an editor has focus.
			return (!bContextMenu) && ((ICommand)this).Enabled;
		}

		public string Name
		{
			get { return Resources.ToggleInsertModeCommand_Name; }
		}

		public bool Enabled
		{
			get
			{
				return Common.FocusedSynEdControl != null;
			}
		}

		/// <summary>
		/// Rejects null with `ArgumentNullException` and any argument with
		/// `BatchTooManyArgumentsException`, giving 0 as the expected count. It then reads the
		/// current overwrite flag and writes back its negation. If focus was lost in the meantime,
		/// nothing changes.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			object focused = Common.FocusedSynEdControl;

			if (focused != null)
				Common.SynEdControl_SetOverwrite(focused, !Common.SynEdControl_GetOverwrite(focused));
		}

		/// <summary>
		/// Batch name as two words. `BatchCommand` returns this same shared array instance on every
		/// call.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "text", "toggleinsertmode" };

		#endregion

		#region ICommand Members

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}

	/// <summary>
	/// Asks the user for a line number, then moves the caret to the start of that line. The number
	/// is 1-based in the dialog and in the batch argument.
	/// </summary>
	[TypeGuid("{DFBFD10A-9D9C-4aff-A296-E7D3BDF07193}")]
	[AssociatedOnlineHelpTopic(@"core.TextEditorBase.textEditor.chm::/go_to_line....htm")]
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/go_to_line.htm")]
	public class GoToLineCommand : IStandardCommand
	{
		#region IStandardCommand Members

		/// <summary>
		/// Needs a focused editor, which is checked only by debug assertions. Returns a one-element
		/// array holding the chosen line as text, or null when the dialog is not confirmed with OK.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			object focused = Common.FocusedSynEdControl;
			Debug.Assert(focused != null);

			object buffer = Common.SynEdControl_GetBuffer(focused);
			
			Debug.Assert(buffer != null);

			// The `using` statement disposes the dialog whether or not the user confirms it.
			using (GoToLineDialog dlg = new GoToLineDialog())
			{
				// Use the line the cursor is on as default
				dlg.Initialize(Common.SynEdControl_GetCaretLine(focused) + 1,
							   Common.Buffer_GetLineCount(buffer));

				if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
				{
					return new string[1] { dlg.Line.ToString() };
				}
			}

			// Null here signals cancellation, which is different from the empty array the
			// argument-free commands return.
			return null;
		}

		public string ToolTipText
		{
			get { return ((IStandardCommand)this).Name; }
		}

		public Icon LargeIcon
		{
			get { return ((IStandardCommand)this).SmallIcon; }
		}

		public string Description
		{
			get { return Resources.GoToLineCommand_Description; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && ((IStandardCommand)this).Enabled;
		}

		public string Name
		{
			get { return Resources.GoToLineCommand_Name; }
		}

		public bool Enabled
		{
			get
			{
				return Common.FocusedSynEdControl != null;
			}
		}

		/// <summary>
		/// Exactly one argument is accepted: fewer raises `BatchTooFewArgumentsException`, more
		/// raises `BatchTooManyArgumentsException`.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length < 1)
				throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);

			if (arguments.Length > 1)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);

			try
			{
				object focus = Common.FocusedSynEdControl;

				if (focus != null)
				{
					// Turns the 1-based text back into a 0-based index, so "5" becomes 4.
					// Non-numeric text throws here and is wrapped by the catch below.
					int line = int.Parse(arguments[0]) - 1;

					object buffer = Common.SynEdControl_GetBuffer(focus);

					Debug.Assert(buffer != null);

					// Move the caret to the start of the line
					Common.SynEdControl_SetCaretPosition(focus,
                        Common.Buffer_GetLineStartOffset(buffer, line));
				}
			}
			catch (Exception e)
			{
				// Any failure, whether parsing or an exception from the buffer or caret calls,
				// surfaces as a `BatchExecutionException` carrying only the original message.
				throw new BatchExecutionException(BatchCommand, e.Message);
			}
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "text", "gotoline" };

		#endregion

		#region ICommand Members

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}

	/// <summary>
	/// Inserts the whole content of a chosen file at the caret of the focused editor, refusing
	/// content that contains a NUL character.
	/// </summary>
	[TypeGuid("{C1E88C90-0294-491c-9E36-73710F679B18}")]
	[AssociatedOnlineHelpTopic(@"core.TextEditorBase.textEditor.chm::/Insert_File_As_Text...htm")]
	[AssociatedOnlineHelpTopic(@"elrevia.chm::/Insert_File_As_Text.htm")]
	public class InsertFileAsTextCommand : IStandardCommand
	{
		#region IStandardCommand Members

		/// <summary>
		/// Shows an open-file dialog whose folder and other state are restored and saved under a
		/// fixed GUID. It returns the selected path as a one-element array, or null on cancel.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = Resources.InsertFileAsText_Filter;
			dlg.Title = Resources.InsertFileAsText_Title;

			// This key must stay the same between calls for the remembered dialog state to be
			// found again.
			Guid guid = new Guid("{5FE47764-4B83-475f-B525-2036DF22D616}");

			FileDialogHelper.RestoreState(dlg, guid);

			if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
			{
				// State is stored only after OK, so a cancelled dialog leaves the previous state
				// in place.
				FileDialogHelper.StoreState(dlg, guid);
				return new string[] { dlg.FileName };
			}

			return null;
		}

		public string ToolTipText
		{
			get { return ((IStandardCommand)this).Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && ((IStandardCommand)this).Enabled;
		}

		public Icon LargeIcon
		{
			get { return ((IStandardCommand)this).SmallIcon; }
		}

		public string Description
		{
			get { return Resources.InsertFileAsText_Description; }
		}

		public string Name
		{
			get { return Resources.InsertFileAsText_Name; }
		}

		public bool Enabled
		{
			get
			{
				return Common.FocusedSynEdControl != null;
			}
		}

		/// <summary>
		/// Accepts exactly one argument, the file path. It reads the whole file into a string,
		/// checks it, and inserts it at the caret position.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length < 1)
				throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);

			if (arguments.Length > 1)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);

			// Declared outside the `try` so the `finally` block can close it; it stays null if
			// opening fails.
			Stream stream = null;

			try
			{
				object focus = Common.FocusedSynEdControl;

				if (focus != null)
				{
					stream = File.OpenRead(arguments[0]);
					// `StreamReader` uses its default encoding detection. Only the underlying
					// stream is closed later, in the `finally` block.
					StreamReader reader = new StreamReader(stream);
					string text = reader.ReadToEnd();

					// Despite its name, this flag is true when the text has no NUL character. Any
					// `'\0'`, as is common in binary files, counts as not text.
					bool found = (text.IndexOf('\0') < 0);

					if (found)
					{
						// The insert offset is the caret's character position read at this moment.
						int pos = Common.SynEdControl_GetCaretPosition(focus);

						object buf = Common.SynEdControl_GetBuffer(focus);

						Debug.Assert(buf != null);

						Common.Buffer_Insert(buf, pos, text);
					}
					else
					{
						// Binary content is reported through the message service and not thrown,
						// so the batch call still returns normally after showing the error.
						string msg = string.Format(Resources.InsertFileAsText_NotATextFile,
							arguments[0]);
						
						SystemInstances.Engine.MessageService.Error(msg);
					}
				}
			}
			catch (Exception e)
			{
				// Open or read failures, such as a missing file or denied access, become a
				// `BatchExecutionException` carrying the original message.
				throw new BatchExecutionException(BatchCommand, e.Message);
			}
			finally
			{
				// The stream is closed on both success and failure; the null check covers a failed
				// `File.OpenRead`.
				if (stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "text", "insertfile" };

		#endregion

		#region ICommand Members

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}
	
	/// <summary>
	/// Converts text to uppercase in the focused editor. The conversion itself is done by
	/// `Common.SynEdControl_ToUpperCase`.
	/// </summary>
	[TypeGuid("{E6E57377-ECD1-4991-A5F0-C835CFC526B8}")]
	[AssociatedOnlineHelpTopic(@"core.TextEditorBase.textEditor.chm::/make_uppercase.htm")]
	public class MakeUppercaseCommand : IStandardCommand
	{
		#region IStandardCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return ((IStandardCommand)this).Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// Visibility depends only on focus, so the item can be shown but disabled when nothing
			// is selected.
			return (!bContextMenu) && (Common.FocusedSynEdControl != null);
		}

		public Icon LargeIcon
		{
			get { return ((IStandardCommand)this).SmallIcon; }
		}

		public string Description
		{
			get { return Resources.MakeUppercase_Description; }
		}

		public string Name
		{
			get { return Resources.MakeUppercase_Name; }
		}

		public bool Enabled
		{
			get
			{
				object focus = Common.FocusedSynEdControl;

				// Enabled only when a control is focused and its selected text is non-null and
				// non-empty. An empty selection counts the same as no control.
				string selectedText = focus != null ? Common.SynEdControl_GetSelectedText(focus) : null;
				return ((selectedText != null) && (selectedText.Length > 0));
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// `ExecuteBatch` does not check the selection; it only requires a focused control.
			object focus = Common.FocusedSynEdControl;
			
			if (focus != null)
				Common.SynEdControl_ToUpperCase(focus);
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "text", "makeuppercase" };

		#endregion

		#region ICommand Members

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}

	/// <summary>
	/// Lowercase counterpart of the uppercase command, with the same visibility and enabled rules.
	/// The work is done by `Common.SynEdControl_ToLowerCase`.
	/// </summary>
	[TypeGuid("{74516663-F8B7-4c49-83E1-54BB800E8EEC}")]
	[AssociatedOnlineHelpTopic(@"core.TextEditorBase.textEditor.chm::/make_lowercase.htm")]
	public class MakeLowercaseCommand : IStandardCommand
	{
		#region IStandardCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return ((IStandardCommand)this).Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && (Common.FocusedSynEdControl != null);
		}

		public Icon LargeIcon
		{
			get { return ((IStandardCommand)this).SmallIcon; }
		}

		public string Description
		{
			get { return Resources.MakeLowercase_Description; }
		}

		public string Name
		{
			get { return Resources.MakeLowercase_Name; }
		}

		public bool Enabled
		{
			get
			{
				object focus = Common.FocusedSynEdControl;

				// Same rule as the uppercase command: enabled only when there is a non-empty
				// selection in a focused control.
				string selectedText = focus != null ? Common.SynEdControl_GetSelectedText(focus) : null;
				return ((selectedText != null) && (selectedText.Length > 0));
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			object focus = Common.FocusedSynEdControl;

			if (focus != null)
				Common.SynEdControl_ToLowerCase(focus);
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "text", "makelowercase" };

		#endregion

		#region ICommand Members

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}

	/// <summary>
	/// Hands the move to the matching bracket off to `Common.SynEdControl_GotoMatchingBracket`. It
	/// is enabled whenever any editor is focused, whatever is under the caret.
	/// </summary>
	[TypeGuid("{8199691f-d4b1-4de8-9d2a-9b10f2bb9bb5}")]
	[AssociatedOnlineHelpTopic(@"core.TextEditorBase.textEditor.chm::/Go_To_Matching_Bracket.htm")]
	public class GotoMatchingBracketCommand : IStandardCommand
	{
		#region IStandardCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return ((IStandardCommand)this).Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && (Common.FocusedSynEdControl != null);
		}

		public Icon LargeIcon
		{
			get { return ((IStandardCommand)this).SmallIcon; }
		}

		public string Description
		{
			get { return Resources.GotoMatchingBracket_Description; }
		}

		public string Name
		{
			get { return Resources.GotoMatchingBracket_Name; }
		}

		public bool Enabled
		{
			get
			{
				object focus = Common.FocusedSynEdControl;

				return (focus != null);
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			object focus = Common.FocusedSynEdControl;

			// Only a focused control is required; whether a matching bracket exists is left to the
			// helper.
			if (focus != null)
				Common.SynEdControl_GotoMatchingBracket(focus);
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "text", "gotomatchingbracket" };

		#endregion

		#region ICommand Members

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}

	/// <summary>
	/// Like the go-to-bracket command, but delegates to
	/// `Common.SynEdControl_SelectToMatchingBracket`. It is enabled whenever any editor is focused.
	/// </summary>
	[TypeGuid("{3879487e-90c3-4b9b-a3c6-086bade55040}")]
	[AssociatedOnlineHelpTopic(@"core.TextEditorBase.textEditor.chm::/Select_To_Matching_Bracket.htm")]
	public class SelectMatchingBracketCommand : IStandardCommand
	{
		#region IStandardCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public string ToolTipText
		{
			get { return ((IStandardCommand)this).Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && (Common.FocusedSynEdControl != null);
		}

		public Icon LargeIcon
		{
			get { return ((IStandardCommand)this).SmallIcon; }
		}

		public string Description
		{
			get { return Resources.SelectToMatchingBracket_Description; }
		}

		public string Name
		{
			get { return Resources.SelectToMatchingBracket_Name; }
		}

		public bool Enabled
		{
			get
			{
				object focus = Common.FocusedSynEdControl;

				return (focus != null);
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			object focus = Common.FocusedSynEdControl;

			if (focus != null)
				Common.SynEdControl_SelectToMatchingBracket(focus);
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "text", "selecttomatchingbracket" };

		#endregion

		#region ICommand Members

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}

	/// <summary>
	/// Toggles the shared view-whitespace setting in `OptionsHelper`, not a per-control flag, so
	/// the checked state does not depend on which editor has focus.
	/// </summary>
	[TypeGuid("{59B7C9F4-8D9B-404C-910C-866E372F6237}")]
	public class ToggleViewWhitespaceCommand : IToggleCommand
	{
		#region IToggleCommand Members

		public bool RadioCheck
		{
			get { return false; }
		}

		public bool Checked
		{
			// Read straight from `OptionsHelper`, so it can show as checked even while the command
			// is disabled for lack of focus.
			get { return OptionsHelper.ViewWhitespace; }
		}

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string Name
		{
			get
			{
				return Resources.ToggleViewWhitespaceCommand_Name;
			}
		}

		public string Description
		{
			get
			{
				return Resources.ToggleViewWhitespaceCommand_Description;
			}
		}

		public string ToolTipText
		{
			get { return ((ICommand)this).Name; }
		}

		public Icon SmallIcon
		{
			// This is the only command here that supplies an icon, and `LargeIcon` returns the
			// same one.
			get { return Resources.ViewWhitespaceIcon; }
		}

		public Icon LargeIcon
		{
			get { return ((ICommand)this).SmallIcon; }
		}

		public bool Enabled
		{
			get
			{
				return Common.FocusedSynEdControl != null;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && (Common.FocusedSynEdControl != null);
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// Negates the shared setting without checking focus, so a batch call flips it even
			// when no editor is focused.
			OptionsHelper.ViewWhitespace = !OptionsHelper.ViewWhitespace;
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = { "text", "viewwhitespace" };

		#endregion
	}

	/// <summary>
	/// Same pattern as the whitespace toggle, applied to the shared indentation-guides setting, but
	/// with no icon.
	/// </summary>
	[TypeGuid("{59EECF81-1A83-40CB-B08A-6B135E1ECE73}")]
	public class ToggleViewIndentationGuidesCommand : IToggleCommand
	{
		#region IToggleCommand Members

		public bool RadioCheck
		{
			get { return false; }
		}

		public bool Checked
		{
			get { return OptionsHelper.ViewIndentationGuides; }
		}

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get { return TextEditorCommandCategory.Guid; }
		}

		public string Name
		{
			get
			{
				return Resources.ToggleViewIndentationGuidesCommand_Name;
			}
		}

		public string Description
		{
			get
			{
				return Resources.ToggleViewIndentationGuidesCommand_Description;
			}
		}

		public string ToolTipText
		{
			get { return ((ICommand)this).Name; }
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public Icon LargeIcon
		{
			get { return ((ICommand)this).SmallIcon; }
		}

		public bool Enabled
		{
			get
			{
				return Common.FocusedSynEdControl != null;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return (!bContextMenu) && (Common.FocusedSynEdControl != null);
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			// Flips the shared setting regardless of whether an editor has focus.
			OptionsHelper.ViewIndentationGuides = !OptionsHelper.ViewIndentationGuides;
		}

		/// <summary>
		/// Batch name as two words, shared by every call to `BatchCommand`.
		/// </summary>
		static readonly string[] BATCH_COMMAND = { "text", "viewindentationguides" };

		#endregion
	}

	/// <summary>
	/// Category that every command here reports through `Category`. Its identity is the GUID in its
	/// `TypeGuid` attribute.
	/// </summary>
	[TypeGuid("{457ACEE4-2A8F-4ea1-A351-8FA9A7A982D3}")]
	public class TextEditorCommandCategory : ICommandCategory
	{
		#region ICommandCategory Members

		public string Description
		{
			get { return Resources.TextEditorCommandCategory_Description; }
		}

		public string Text
		{
			get { return Resources.TextEditorCommandCategory_Name; }
		}

		public static Guid Guid
		{
			get
			{
				// Reads the attribute by reflection on every call. Index 0 assumes the attribute
				// is present, and the lookup throws if it is removed.
				return ((TypeGuidAttribute)typeof(TextEditorCommandCategory).GetCustomAttributes(
					typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		#endregion
	}
}
