using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// A command that the online visualization asks the client to run: the type as a DWord
	/// (<see cref="ExecuteCommandType"/>), then the parameter's length as a word and the parameter
	/// (ANSI). Only an online renderer runs it; EC_START_PROCESS starts the parameter as a program
	/// line, EC_PRINT is not supported by this client.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{B1DE34E5-CF63-4B12-9219-F66150996C3E}")]
	public class ExecuteCommandCommand : CommandBase
	{
		ExecuteCommandType m_Type;
		string m_stParameter = string.Empty;

		public ExecuteCommandCommand()
		{
		}

		public ExecuteCommandCommand(ReadHelper rh)
		{
			m_Type = (ExecuteCommandType)rh.ReadDWord();
			ushort usLen = rh.ReadWord();
			m_stParameter = rh.ReadString(usLen, Encoding.Default);
		}

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			if (!(rend is IOnlineEditorRenderer) || m_Type != ExecuteCommandType.EC_START_PROCESS || string.IsNullOrEmpty(m_stParameter))
				return;
			try
			{
				Process.Start(m_stParameter.Trim());
			}
			catch (Exception exc)
			{
				throw new Exception(string.Format(Strings.CannotExecuteProgram, m_stParameter, exc.Message));
			}
		}

		public override string ToString()
		{
			return string.Format("ExecuteCommandCommand:\n\tType: {0}, Parameter: {1}", m_Type, m_stParameter);
		}
	}
}
