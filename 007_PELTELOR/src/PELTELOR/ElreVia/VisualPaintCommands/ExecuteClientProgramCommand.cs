/*
 * Reads a program path, an argument string and flags, and when executed starts that program as a
 * new process. If the stored arguments are empty, the constructor splits the path itself into
 * executable and arguments: first as a leading quoted string via the language model scanner,
 * otherwise after the first ".exe". Without the bring-to-front flag, the window starts minimized.
 * Any start failure is rethrown with a formatted message naming the path.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	#region class ExecuteClientProgramCommand
	[StorageVersion("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{1FFA8F46-E437-421B-9081-A6B1C986729A}")]
	public class ExecuteClientProgramCommand : CommandBase
	{
		/// <summary>
		/// The raw dword is cast as read, so bits other than BringToFront are kept but never
		/// tested.
		/// </summary>
		[System.Flags]
		private enum Flags : uint
		{
			Nothing = 0,
			BringToFront = 0x00000001
		}

		#region fields
		string _stPath;
		string _stArgs;
		Flags _Flags;
		#endregion fields

		#region construction
		public ExecuteClientProgramCommand()
		{
		}

		/// <param name="rh"></param>
		public ExecuteClientProgramCommand(ReadHelper rh)
		{
			Encoding enc = Encoding.Default;

			// Path
			ushort usNrOfBytes = rh.ReadWord();
			// Each length word is a byte count decoded with Encoding.Default.
			_stPath = rh.ReadString(usNrOfBytes, enc);

			// Arguments
			usNrOfBytes = rh.ReadWord();
			_stArgs = rh.ReadString(usNrOfBytes, enc);

			// The split happens only when no arguments were stored, so explicit arguments are
			// never replaced.
			if( string.IsNullOrEmpty(_stArgs) )
			{	
				SplitPathInExecutableAndArguments();
			}

			// Flags
			_Flags = (Flags) rh.ReadDWord();
		}
		#endregion construction

		#region methods
		/// <param name="g"></param>
		/// <param name="rend"></param>
		public override void Execute(Graphics g, PELTELOR.ElreVia.VisualEditor.IVisualEditorRenderer rend)
		{
			try
			{
				// Trim war für "notepad  " notwendig
				string stExecutable = _stPath.Trim();
				ProcessStartInfo PsInfo = new ProcessStartInfo(stExecutable, _stArgs);
                
				// 0x0001 Program is sent to foreground  
				if( (_Flags & Flags.BringToFront) == 0 )
					PsInfo.WindowStyle = ProcessWindowStyle.Minimized;

				// Process.Start can return null. Disposing only releases the handle, and the
				// started program keeps running.
				Process proc = Process.Start(PsInfo);
				if( proc != null )
					proc.Dispose();
			}
			catch(Exception exc)
			{
				// Only the inner exception's message is kept; its type and stack trace are lost.
				throw new Exception(string.Format(Strings.CannotExecuteProgram, _stPath, exc.Message));
			}
		}

		/// <summary>
		/// Splits a path that also holds the program arguments into executable and arguments.
		/// </summary>
		void SplitPathInExecutableAndArguments()
		{
			if( string.IsNullOrEmpty(_stPath) )
				return;

			// 1. try a quoted path
			IScanner stdScan = SystemInstances.LanguageModelMgr.CreateScanner(_stPath, false, false, false, false);
		
			IToken tok = null;
			// Only the first token decides whether the path starts with a quoted string.
			stdScan.GetNext(ref tok);

			string stPath = null;
			if( tok.Type == TokenType.SGL_STRING )
				stPath = stdScan.GetSingleByteString(tok);
			else if( tok.Type == TokenType.DBL_STRING )
				stPath = stdScan.GetDoubleByteString(tok);
				
			if( stPath != null )
			{
				// The arguments are the rest after the closing quote. For example, a quoted path
				// followed by " -v" yields arguments " -v", with the leading space kept.
				_stArgs = _stPath.Substring(tok.SourceOffset + tok.Length);
				_stPath = stPath;
			}
			else
			{
				// otherwise split after the first ".exe"
				const string stEXE = ".exe";
				// Example: "notepad.exe a.txt" gives path "notepad.exe" and arguments " a.txt".
				// The match is case sensitive, so ".EXE" is not matched and the path stays whole.
				int nPos = _stPath.IndexOf(stEXE);										// case sensitive 

				if( nPos >= 0 )
				{
					_stArgs = _stPath.Substring(nPos+stEXE.Length);
					_stPath = _stPath.Substring(0, nPos+stEXE.Length);
				}
			}
		}
		#endregion methods
		
	} // class ExecuteClientProgramCommand
	#endregion class ExecuteClientProgramCommand
} // namespace PELTELOR.ElreVia.VisualPaintCommands
