/*
 * Collects a crash report for an exception. The constructor writes three temporary files: the
 * exception chain as text; the startup profile, OS, .NET and plug-in versions; and an image of the
 * primary screen. Dispose or the finalizer deletes them. After the UI calls SetOptions, Process
 * packs those files into a zip archive, adding the primary project file when asked for and
 * available. It then either attaches the archive to a mail shown through the MAPI send dialog or
 * writes it where the user picks in a save dialog. A failed send falls back to saving.
 */
#region Using directives

using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Compression;
using Kernel32 = ElreVia.Kernel32;

#endregion

namespace PELTELOR.ElreVia.Main
{
	/// <summary>
	/// A bug report object.
	/// </summary>
	public class BugReport : IDisposable
	{
		#region Types
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Constructs a bug report.
		/// </summary>
		/// <param name="ex">The exception to report.</param>
		/// <param name="componentMgr">The component manager is used to get version information about the current ELREVIA session.</param>
		public BugReport(Exception ex, ComponentManager componentMgr)
		{
			// Both arguments are checked before any temporary file is written, so a null argument
			// leaves nothing on disk.
			if (ex == null)
				throw new ArgumentNullException("ex");
			if (componentMgr == null)
				throw new ArgumentNullException("componentMgr");
			// Each Create method returns the path of a new temporary file; these three paths are
			// what Dispose deletes and what CreateBugReportArchive packs.
			_stExceptionFile = CreateExceptionFile(ex);
			_stVersionsFile = CreateVersionsFile(componentMgr);
			_stScreenshotFile = CreateScreenshotFile();
		}

		/// <summary>
		/// Destroys the bug report object.
		/// </summary>
		~BugReport()
		{
			// Passes false, but Dispose(bool) deletes the files on both paths, so a report that is
			// never disposed still has its temporary files removed when finalized.
			Dispose(false);
		}
		#endregion

		#region Properties
		#endregion

		#region Methods

		/// <summary>
		/// Disposes the bug report.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region private

		/// <summary>
		/// Deletes the three temporary files, skipping any already gone; _bDisposed makes a second
		/// call, including the finalizer's, do nothing.
		/// </summary>
		private void Dispose(bool bDisposing)
		{
			if (!_bDisposed)
			{
				if (File.Exists(_stExceptionFile))
					File.Delete(_stExceptionFile);
				
				if (File.Exists(_stVersionsFile))
					File.Delete(_stVersionsFile);
				
				if (File.Exists(_stScreenshotFile))
					File.Delete(_stScreenshotFile);
				
				_bDisposed = true;
			}
		}
		/// <summary>
		/// The text of the exception file: the exception and its inner exceptions.
		/// </summary>
		public string ExceptionText
		{
			// Reads the file on every access, so it works only until Dispose deletes it.
			get { return File.ReadAllText(_stExceptionFile); }
		}

		/// <summary>
		/// Called upon UI completion to set user options.
		/// </summary>
		/// <param name="stUserDescription">The user's description of the exception.</param>
		/// <param name="bSend">True to send the bug report via Mail.</param>
		/// <param name="bIncludeProject">True to include the currently open project.</param>
		public void SetOptions(string stUserDescription, bool bSend, bool bIncludeProject)
		{
			if (stUserDescription == null)
				throw new ArgumentNullException("stUserDescription");
			// The description becomes the mail body in SendTo. Until this is called the
			// description is empty and _bSend is false, so Process saves rather than mails.
			_stUserDescription = stUserDescription;
			_bSend = bSend;
			_bIncludeProject = bIncludeProject;
		}

		/// <summary>
		/// Processes the bug report, either by sending it via Mail, or by saving it at a user specified location.
		/// </summary>
		public void Process()
		{
			// If sending fails, the handler clears _bSend and calls Process again, which then
			// takes the save branch; the recursion stops after one level because _bSend stays
			// false.
			if (_bSend)
			// send via mail
			{
				try
				{
					SendTo("Example Vendor - Technical Support", "support@vendor.example");
				}
				catch (Exception exc)
				{
					MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					_bSend = false;	// fallback: save the bugreport
					Process();
				}
			}
			else
			{
				try
				{
					Save();
				}
				catch (Exception exc)
				{
					// Save errors are shown and not rethrown, so failures of either branch reach
					// the user only as a message box.
					MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		#endregion
		#endregion
		
		#region private
		
		#region Save

		private void Save()
		{
			SaveFileDialog dlgSave = new SaveFileDialog();
			dlgSave.DefaultExt = ".zip";
			dlgSave.Filter = "Bugreport archives (*.zip)|*.zip|All files (*.*)|*.*";
			dlgSave.Title = "Save Bugreport";
			// Cancelling the dialog writes nothing.
			if (dlgSave.ShowDialog() == DialogResult.OK)
			{
				CreateBugReportArchive(dlgSave.FileName);
			}
		}

		#endregion
		
		#region SendTo

		private void SendTo(string stName, string stAddress)
		{
			// GetTempFileName creates an empty file with a unique name; the archive goes to the
			// same name with a .zip extension, so the finally block deletes both paths.
			string stTempFile = Path.GetTempFileName();
			string stBugReportZip = CreateBugReportArchive(Path.ChangeExtension(stTempFile, ".zip"));
			bool bMapiInitialized = false;
			IntPtr pRecipDesc = IntPtr.Zero;
			IntPtr pToRecipDesc = IntPtr.Zero;
			IntPtr pFileDesc = IntPtr.Zero;
			IntPtr pMessage = IntPtr.Zero;
			try
			{
				uint ulRes = 0;
				
				// Init MAPI
				MAPIINIT_0 mapiInit = new MAPIINIT_0();
				// The init structure is copied to unmanaged memory only for the MAPIInitialize
				// call and freed straight after it.
				mapiInit.ulVersion = 0;
				mapiInit.ulFlags = MAPI_MULTITHREAD_NOTIFICATIONS;
				IntPtr mapiInitPtr = Marshal.AllocHGlobal(Marshal.SizeOf(mapiInit));
				Marshal.StructureToPtr(mapiInit, mapiInitPtr, false);
				ulRes = PInvoke.Mapi32.MAPIInitialize(mapiInitPtr);
				Marshal.FreeHGlobal(mapiInitPtr);
				mapiInitPtr = IntPtr.Zero;

				if (ulRes != SUCCESS_SUCCESS)
					throw new ApplicationException(string.Format("Could not initialize the MAPI subsystem. (Reason: {0})", ulRes));
				
				// Set only after initialization succeeded, so the finally block calls
				// MAPIUninitialize only to balance a successful MAPIInitialize.
				bMapiInitialized = true;

				// Originator
				MapiRecipDesc recipDesc = new MapiRecipDesc();
				// The originator entry carries only its class; name and address stay unset.
				recipDesc.ulRecipClass = MAPI_ORIG;
				pRecipDesc = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiRecipDesc)));
				Marshal.StructureToPtr(recipDesc, pRecipDesc, false);
                
				// To Recipient
				MapiRecipDesc toRecipDesc = new MapiRecipDesc();
				toRecipDesc.ulRecipClass = MAPI_TO;
				toRecipDesc.lpszName = stName;
				// The SMTP: prefix gives MAPI the address type together with the address.
				toRecipDesc.lpszAddress = "SMTP:" + stAddress;
				pToRecipDesc = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiRecipDesc)));
				Marshal.StructureToPtr(toRecipDesc, pToRecipDesc, false);
                
				// Attachment:
				MapiFileDesc fileDesc = new MapiFileDesc();
				// uint.MaxValue is -1 as an unsigned value, which in MAPI means the attachment has
				// no position in the note text.
				fileDesc.nPosition = uint.MaxValue;
				// lpszFileName is the name shown for the attachment; lpszPathName is the real
				// temporary file, expanded to its long form.
				fileDesc.lpszFileName = "BugReport.zip";
				fileDesc.lpszPathName = GetLongPathName(stBugReportZip);
				pFileDesc = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
				Marshal.StructureToPtr(fileDesc, pFileDesc, false);

				// Prepare the message
				MapiMessage msgEmail = new MapiMessage();
				msgEmail.lpszSubject = "ELREVIA Bug Report";
				msgEmail.lpszNoteText = _stUserDescription;
				// The message holds only pointers to the other unmanaged blocks, so those stay
				// allocated until MAPISendMail returns and are freed in the finally block.
				msgEmail.lpOriginator = pRecipDesc;
				msgEmail.nRecipCount = 1;
				msgEmail.lpRecips = pToRecipDesc;
				msgEmail.nFileCount = 1;
				msgEmail.lpFiles = pFileDesc;
                pMessage = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiMessage)));
				Marshal.StructureToPtr(msgEmail, pMessage, false);
                
				// Send the E-mail
				ulRes = PInvoke.Mapi32.MAPISendMail(0, 0, pMessage, MAPI_DIALOG | MAPI_LOGON_UI, 0);
				if (ulRes != SUCCESS_SUCCESS && ulRes != 1) // MAPI_USER_CANCEL = 1 (user cancels the dialog, no error!)
					throw new ApplicationException(string.Format("Could not send the mail using MAPI. (Reason: {0})", ulRes));
			}
			finally
			{
				// Free Memory
				if (pFileDesc != IntPtr.Zero)
				{
					// DestroyStructure frees the strings StructureToPtr allocated for the string
					// fields before the block itself is freed; the pointer fields of MapiMessage
					// are plain IntPtrs, freed here through their own variables.
					Marshal.DestroyStructure(pFileDesc, typeof(MapiFileDesc));
					Marshal.FreeHGlobal(pFileDesc);
				}
				if (pToRecipDesc != IntPtr.Zero)
				{
					Marshal.DestroyStructure(pToRecipDesc, typeof(MapiRecipDesc));
					Marshal.FreeHGlobal(pToRecipDesc);
				}
				if (pRecipDesc != IntPtr.Zero)
				{
					Marshal.DestroyStructure(pRecipDesc, typeof(MapiRecipDesc));
					Marshal.FreeHGlobal(pRecipDesc);
				}
				if (pMessage != IntPtr.Zero)
				{
					Marshal.DestroyStructure(pMessage, typeof(MapiMessage));
					Marshal.FreeHGlobal(pMessage);
				}
				
				// Uninit MAPI
				if (bMapiInitialized)
					PInvoke.Mapi32.MAPIUninitialize();
				
				// The archive is deleted whether or not the mail went out, so nothing may rely on
				// it after MAPISendMail returns.
				if (File.Exists(stBugReportZip))
					File.Delete(stBugReportZip);
				if (File.Exists(stTempFile))
					File.Delete(stTempFile);
			}
		}

		#endregion

		private string CreateBugReportArchive(string stFileName)
		{
			// the files to pack
			string[] arrstNames, arrstShortNames;
			// The project file is included only when asked for and when the engine instance, its
			// primary project and the file on disk all exist; the && chain short-circuits, so
			// later checks never touch a missing engine or project.
			if (_bIncludeProject && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.Core.IEngine).FullName)
				&& PELTELOR.ElreVia.Core.SystemInstances.Engine != null && PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject != null
				&& File.Exists(PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Path))
			{
				// arrstNames and arrstShortNames are parallel: each entry of the second is the
				// archive name for the file at the same index of the first.
				arrstNames = new string[] {
					_stExceptionFile,
					_stVersionsFile,
					_stScreenshotFile,
					PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Path
				};
				arrstShortNames = new string[] {
					"Exception",
					"Versions",
					"Screenshot.bmp",
					Path.GetFileName(PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Path)
				};
				
			}
			else
			{
				arrstNames = new string[] {
					_stExceptionFile,
					_stVersionsFile,
					_stScreenshotFile
				};
				arrstShortNames = new string[] {
					"Exception",
					"Versions",
					"Screenshot.bmp"
				};
				
			}
			// let ZipHelper do the work
			ZipHelper.Pack(stFileName, arrstNames, arrstShortNames, 9);
			// Returns the path it was given, so SendTo can use the result as the archive path.
			return stFileName;
		}
		
		#region CreateExceptionFile

		private static string CreateExceptionFile(Exception ex)
		{
			Debug.Assert(ex != null);
			StreamWriter sw = null;
			try
			{
				string stFileName = Path.GetTempFileName();
				sw = File.CreateText(stFileName);
				sw.WriteLine("--------------------------------------------------------------------------------");
				sw.WriteLine(" ELREVIA Exception File ");
				sw.WriteLine(" Created at: {0} ", DateTime.Now.ToLongDateString());
				sw.WriteLine("--------------------------------------------------------------------------------");
				// Walks the InnerException chain from the outermost exception inward, writing one
				// block plus a separator line per exception; a lone exception yields one block.
				while (ex != null)
				{
					sw.Write(GetExceptionInfo(ex));
					sw.WriteLine("- - - - - - - - - -");
					ex = ex.InnerException;
				}
				return stFileName;
			}
			finally
			{
				if (sw != null)
					sw.Close();
			}
		}

		private static string GetExceptionInfo(Exception ex)
		{
			Debug.Assert(ex != null);
			string stStackTrace = string.Empty;
			// StackTrace is null for an exception never thrown, leaving the section empty. Trim
			// strips leading whitespace so the three-space indent applies to the first frame line
			// only.
			if (ex.StackTrace != null)
				stStackTrace = "   " + ex.StackTrace.Trim();
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Type:       {0}" + Environment.NewLine, ex.GetType().AssemblyQualifiedName);
			sb.AppendFormat("Message:    {0}" + Environment.NewLine, ex.Message);
			sb.AppendFormat("Source:     {0}" + Environment.NewLine, ex.Source);
			sb.AppendFormat("Stack trace:" + Environment.NewLine + "{0}" + Environment.NewLine, stStackTrace);
			return sb.ToString();
		}

		#endregion

		#region CreateVersionsFile

		private static string CreateVersionsFile(ComponentManager componentMgr)
		{
			Debug.Assert(componentMgr != null);
			StreamWriter sw = null;
			try
			{
				string stFileName = Path.GetTempFileName();
				sw = File.CreateText(stFileName);
				sw.WriteLine("--------------------------------------------------------------------------------");
				sw.WriteLine(" ELREVIA Versions File ");
				sw.WriteLine(" Created at: {0} ", DateTime.Now.ToLongDateString());
				sw.WriteLine("--------------------------------------------------------------------------------");

				sw.WriteLine(TabbedOutput("Startup profile:", componentMgr.ActiveProfileName));
				sw.WriteLine(TabbedOutput("OS version:", System.Environment.OSVersion.ToString()));
				sw.WriteLine(TabbedOutput(".NET version:", System.Environment.Version.ToString()));

				sw.WriteLine("- - - - - - - - - -");

				// For each cached plug-in, lists the version that the active profile's constraint
				// selects among the cached versions; a plug-in with no versions, no constraint or
				// no matching version is skipped.
				foreach (Guid guid in componentMgr.PlugInCache.GetPlugInsFast())
				{
					// An exception for one plug-in is swallowed so the remaining plug-ins are
					// still written.
					try
					{
						IEnumerable<Version> vrs = componentMgr.PlugInCache.GetPlugInVersionsFast(guid);
						VersionConstraint vc = componentMgr.ActiveProfile.GetVersionConstraint(guid);
						if (vrs == null || vc == null)
							continue;
						Version vr = vc.FindVersionFast(vrs);
						if (vr == null)
							continue;
						PlugInName pln = new PlugInName(guid, vr);
						PlugInInformation pli = componentMgr.PlugInCache.GetPlugInInformation(pln);
						sw.WriteLine(TabbedOutput(pli.Title, vr.ToString()));
					}
					catch
					{
						// ignore
					}
				}

				return stFileName;
			}
			finally
			{
				if (sw != null)
					sw.Close();
			}
		}

		#endregion

		#region CreateScreenshotFile

		private static string CreateScreenshotFile()
		{
			IntPtr hdcScreen = Gdi32.CreateDC("DISPLAY", null, null, IntPtr.Zero);
			// hdcDisplay keeps the DC created here because hdcScreen is later overwritten by
			// GetHdc; DeleteDC needs the created handle.
			IntPtr hdcDisplay = hdcScreen;
			Graphics gfxScreen = Graphics.FromHdc(hdcScreen);
			Rectangle bounds = Screen.PrimaryScreen.Bounds;
			// The bitmap matches the primary screen's size, and BitBlt with SRCCOPY copies that
			// area from origin 0,0 of the display DC into it.
			Bitmap bm = new Bitmap(bounds.Width, Screen.PrimaryScreen.Bounds.Height, gfxScreen);
			Graphics gfxImage = Graphics.FromImage(bm);
			IntPtr hdcImage = gfxImage.GetHdc();
			hdcScreen = gfxScreen.GetHdc();
			Gdi32.BitBlt(hdcImage, 0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, hdcScreen, 0, 0, SRCCOPY);
			// Each HDC taken with GetHdc is released before its Graphics is disposed.
			gfxImage.ReleaseHdc(hdcImage);
			gfxScreen.ReleaseHdc(hdcScreen);
			gfxImage.Dispose();
			gfxScreen.Dispose();
			Gdi32.DeleteDC(hdcDisplay);
			string stFileName = Path.GetTempFileName();
			bm.Save(stFileName);
			bm.Dispose();
			return stFileName;
		}

		#endregion
		
		#region misc

		/// <summary>
		/// Pads st1 plus one space with dots up to 40 characters, then adds a space and st2, so
		/// values line up. Example: "OS version:" is 11 characters, 12 with the space, so 28 dots
		/// follow and the value starts at column 42; a label of 39 or more characters gets no dots.
		/// </summary>
		private static string TabbedOutput(string st1, string st2)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(st1);
			sb.Append(' ');
			while (sb.Length < 40)
				sb.Append('.');
			sb.Append(' ');
			sb.Append(st2);
			return sb.ToString();
		}
		
		private static string GetLongPathName(string stShortPath)
		{
			Debug.Assert(stShortPath != null);
			// Builds the long form of the path in a 1024-character buffer and returns the buffer's
			// text.
			StringBuilder sb = new StringBuilder(1024);
			Kernel32.GetLongPathName(stShortPath, sb, (uint) sb.Capacity);
			return sb.ToString();
		}

		#endregion
		
		#endregion

		#region Constants

		/// <summary>
		/// MAPI result and flag values; SRCCOPY is the GDI raster operation for a plain copy,
		/// passed to BitBlt.
		/// </summary>
		private const uint SUCCESS_SUCCESS = 0;
		private const uint MAPI_MULTITHREAD_NOTIFICATIONS = 0x1;
		private const uint MAPI_ORIG = 0;
		private const uint MAPI_TO = 1;
		private const uint MAPI_LOGON_UI = 0x1;
		private const uint MAPI_DIALOG = 0x8;
		private const int SRCCOPY = 0x00CC0020;

		#endregion
		
		#region Fields

		/// <summary>
		/// Set by Dispose(bool) so the temporary files are deleted only once.
		/// </summary>
		private bool _bDisposed;
		private string _stExceptionFile;
		private string _stVersionsFile;
		private string _stScreenshotFile;
		/// <summary>
		/// Starts empty so a report processed without SetOptions still has non-null mail text.
		/// </summary>
		private string _stUserDescription = string.Empty;
		private bool _bSend;
		private bool _bIncludeProject;

		#endregion

	}

}
