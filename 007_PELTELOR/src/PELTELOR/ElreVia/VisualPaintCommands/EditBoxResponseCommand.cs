using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// The class EditBoxResponseCommand is the corresponding response to the OpenEditControlCommands.
	/// See the documentation to the commandtype with the same name for TAG representation.
	/// </summary>
	/// <seealso cref="PELTELOR.ElreVia.Online.VisualPaintTypes3+CommandTypes+OpenEditControlResult"/>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{9EAAE381-44B8-475E-B589-686FC595F968}")]
	public class EditBoxResponseCommand : CommandBase
	{
		private int _iResult;

		private enum EditBoxResponses : int
		{
			Success = 0,
			Failed = 1,
			Close = 2
		}

		public EditBoxResponseCommand()
		{
		}

		public EditBoxResponseCommand(ReadHelper rh)
		{
			// The short is widened to int. Values other than 0, 1 and 2 match no response and do
			// nothing.
			this._iResult = rh.ReadShort();
		}

		public override void Execute (System.Drawing.Graphics g, IVisualEditorRenderer rend)
		{
			// Success and Close both close the input box. Failed leaves the box open with its
			// text.
			if (this._iResult == (int) EditBoxResponses.Success || this._iResult == (int) EditBoxResponses.Close)
			{
				if (rend is IOnlineEditorRenderer)
				{
					IOnlineEditorRenderer onlineEditorRenderer = (IOnlineEditorRenderer) rend;
					System.Windows.Forms.Control inputControl = onlineEditorRenderer.InputControl;
					// Only a box whose Tag is an OpenEditControlCommand is closed. Any other
					// control, or no control, is left alone.
					if (onlineEditorRenderer.InputControl != null && onlineEditorRenderer.InputControl.Tag != null && onlineEditorRenderer.InputControl.Tag is OpenEditControlCommand)
					{
						OpenEditControlCommand openEditControlCommand = (OpenEditControlCommand) onlineEditorRenderer.InputControl.Tag;
						openEditControlCommand.FinishInput();
					}
				}
			}
		}

		/// <summary>
		/// String representation of the command for logging.
		/// </summary>
		public override string ToString()
		{
			return String.Format("EditBoxResponseCommand:\n\tResult: {0}", this._iResult);
		}
	}
} // namespace
