/*
 * An UndoManager records reversible steps as IUndoAction objects so that a series of file-system
 * and in-memory changes can be rolled back or committed together. Callers apply each step through
 * DoAction, which calls Redo, or through UndoAction, which calls Undo, and the manager appends an
 * entry remembering which direction was taken. CreateSavePoint returns the current entry count,
 * and RestoreState reverses entries newest first; Finish calls each action's Finish to discard
 * backups and renamed leftovers. The action classes copy, write and delete files and folders, load
 * libraries, and swap values on repository content or profiles. Deletions only rename the item to
 * a GUID name until Finish, so Undo can rename it back.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.VisualElemRepository {
	/// <summary>
	/// Verwaltet Aktionen, sofern diese UndoAction implementieren. Soll
	/// erreicht werden, dass während einer Exception kein Schreiben ins Dateisystem
	/// erfolgt, wird man auch nur IUndoActions verwenden können, wobei eigentlich
	/// alle Actions gegenseitig rückgängig gemacht werden können.
	/// Sollten sich Actions widersprechen (z.B. Löschen einer Datei-IUndoAction nach einer
	/// erfolgreichen Kopier-IUndoAction) so ist das Ergebnis, wie wenn man Code schreibt, der diese
	/// Punkte nacheinander in normaler Programmierweise erfüllt.
	/// In der IUndoAction sollte auf das Filesystem gearbeitet werden.
	/// </summary>
	public class UndoManager {
		/// <summary>
		/// Runs Redo, records the action as done, and only then rethrows an exception that Redo
		/// returned instead of throwing. Because the entry is added before the rethrow, a later
		/// RestoreState also reverses a partly applied action such as LoadNeededLibrariesAction. If
		/// Redo throws directly, nothing is recorded.
		/// </summary>
		public void DoAction (IUndoAction action) {
			if (action == null)
				throw new ArgumentNullException ("action");		
		
			// Redo's return value serves as an error channel; null or any non-Exception value
			// leaves exc null.
			Exception exc = action.Redo () as Exception;
			_alActions.Add (new ListEntry (action, true));

			if (exc != null)
				throw exc;
		}

		/// <summary>
		/// Commits by calling Finish on every entry, newest first, whether it was recorded as done
		/// or undone. The list is not cleared.
		/// </summary>
		public void Finish () {
			for (int iPos = _alActions.Count -1; iPos >= 0; --iPos) {
				ListEntry entry = (ListEntry) _alActions [iPos];
				entry.Action.Finish ();
			}
		}

		// Wird eine Action bereits als Undone eingetragen, so wird genau der gleiche Code ausgeführt,
		// als wäre sie mit DoAction eingetragen worden. Ist dies zes Aktion, wenn es nicht sofort
		// durchgeführt wird, muss man den Code eben selbst zwischen Aufruf von UndoAction() und UndoManager
		// durchführen.
		public void UndoAction (IUndoAction action) {
			if (action == null)
				throw new ArgumentNullException ("action");	

			// Undo runs immediately and the entry is stored with done = false, so restoring it
			// later calls Redo.
			action.Undo ();
			_alActions.Add (new ListEntry (action, false));
		}

		/// <summary>
		/// The save point is the entry count boxed as an int. Example: with 3 entries the save
		/// point is 3; after two more DoAction calls, RestoreState(3) reverses indexes 4 and 3 and
		/// removes them.
		/// </summary>
		public object CreateSavePoint () {
			return _alActions.Count;
		}

		/// <summary>
		/// Reverses all entries newest first but, unlike the overload, keeps them in the list.
		/// </summary>
		public void RestoreState () {
			for (int iPos = _alActions.Count -1; iPos >= 0; --iPos) {
				ListEntry entry = (ListEntry) _alActions [iPos];
				entry.Restore ();
			}
		}

		public void RestoreState (object savePoint) {
			// Only a boxed int, as produced by CreateSavePoint, is accepted.
			if (! (savePoint is int))
				throw new ArgumentException ("savePoint");

			int iSavePoint = (int) savePoint;

			// A save point above the count can come from before an earlier restore to a lower
			// point. A save point equal to the count reverses nothing and removes a range of
			// length zero.
			if (iSavePoint > _alActions.Count)
				throw new ArgumentException ("savePoint");

			// Reverses in the opposite order of application, so each action is undone against the
			// state it left behind.
			for (int iPos = _alActions.Count -1; iPos >= iSavePoint; --iPos) {
				ListEntry entry = (ListEntry) _alActions [iPos];
				entry.Restore ();
			}
			// Entries from the save point onward are dropped after they are reversed, so Finish no
			// longer reaches them. If a Restore call throws, this removal is skipped.
			_alActions.RemoveRange (iSavePoint, _alActions.Count - iSavePoint);
		}

		private ArrayList _alActions = new ArrayList ();
		/// <summary>
		/// Pairs an action with the direction in which it was applied.
		/// </summary>
		private class ListEntry {
			private bool		_bDone;
			private IUndoAction	_action;

			public ListEntry (IUndoAction action, bool bDone) {
				_bDone = bDone;
				_action = action;
			}

			public IUndoAction Action {
				get {
					return _action;
				}
			}

			public bool Done {
				get {
					return _bDone;
				}
			}

			/// <summary>
			/// Applies the opposite of the recorded direction.
			/// </summary>
			public void Restore () {
				if (Done)
					_action.Undo ();
				else
					_action.Redo ();
			}
		}
	}

	/// <summary>
	/// Kopiert/überschreibt Datei. Undo-Informationen bleiben bestehen,
	/// bis <see cref="Finish"/> aufgerufen wird.
	/// </summary>
	public class FileCopyAction : IUndoAction {
		public FileCopyAction (string stSource, string stDest) {
			// Debug.Assert checks only in debug builds; release builds accept null paths here.
			Debug.Assert (stSource != null && stDest != null);
			_stSource = stSource;
			_stDest = stDest;
		}

		/// <summary>
		/// Removes the copy, then moves the backup of the previous destination back into place.
		/// Without a backup, the destination did not exist before Redo.
		/// </summary>
		public object Undo () {
			File.Delete (_stDest);

			if (_bBackupCreated)
				File.Move (BackupDestinationPath, _stDest);
			return null;
		}					  

		public object Redo () {
			// An existing destination is moved aside to the .bak path, after any stale file there
			// is deleted; File.Delete does not throw for a missing file.
			if (File.Exists (_stDest)) {
				// Weglaufen mit backup-File
				File.Delete (BackupDestinationPath);
				File.Move (_stDest, BackupDestinationPath);
				_bBackupCreated = true;
			}

			// Overwrite is allowed, although the destination was already moved away when it
			// existed.
			File.Copy (_stSource, _stDest, true);
			return null;
		}

		/// <summary>
		/// Commits by dropping the backup; after this Undo can no longer restore the old
		/// destination.
		/// </summary>
		public void Finish () {
			if (_bBackupCreated)
				File.Delete (BackupDestinationPath);
		}

		private string BackupDestinationPath {
			get {
				// Path.ChangeExtension replaces the extension, e.g. "C:\r\a.xml" becomes
				// "C:\r\a.bak"; a name without an extension gets ".bak" appended.
				return Path.ChangeExtension (_stDest, "bak");
			}
		}

		private string	_stSource;
		private string	_stDest;
		private bool	_bBackupCreated = false;
	}

	public class WriteElementDescriptionAction : IUndoAction {
		public WriteElementDescriptionAction (IVisualElementIdentification elem) {
			// Only the concrete VisualElementIdentification is accepted; any other implementation
			// gives an ArgumentException.
			_element = elem as VisualElementIdentification;

			if (_element == null)
				throw new ArgumentException ("elem");
		}

		public object Undo () {
			// Undo removes the file rather than bringing back any content that FileMode.Create
			// overwrote.
			if (_bWritten)
				File.Delete (DescriptionFileName);
			return null;
		}

		public object Redo () {
			FileStream stream = null;

			try {
				// FileMode.Create creates the file or truncates an existing one. _bWritten is set
				// only after SaveObject returns.
				stream = new FileStream (DescriptionFileName, FileMode.Create);
				LoadSaveHelper.SaveObject (_element.ForPersistency, stream);
				_bWritten = true;
			}
			finally {
				if (stream != null)
					stream.Close ();
			}

			return null;
		}

		public void Finish () { }

		private string DescriptionFileName {
			get {
				return FileSystemRepositorySourceProfileWrapper.GetDescriptionFileNameWritingOnly (_element);				
			}
		}

		private VisualElementIdentification _element;
		private bool _bWritten = false;
	}

	/// <summary>
	/// Subclasses supply only WriteToFile. The base opens the stream, cleans up after a failed
	/// write, and undoes by deleting the file.
	/// </summary>
	public abstract class AbstractWriteFileAction : IUndoAction {
		public abstract void WriteToFile (Stream stream);

		public AbstractWriteFileAction (string stFile) {
			_stFileName = stFile;
		}

		public object Undo () {
			if (_bWritten)
				File.Delete (_stFileName);
			return null;
		}

		public object Redo () {
			bool bErrors = false;
			FileStream stream = null;

			try {
				stream = new FileStream (_stFileName, FileMode.Create);
				// The flag is set as soon as the file exists, before any content is written.
				_bWritten = true;

				WriteToFile (stream);			
			}
			catch {
				// The error is flagged and rethrown with its stack trace kept. The finally block
				// then closes the stream, deletes the partial file and clears _bWritten, so Undo
				// has nothing left to do. DoAction records nothing in this case.
				bErrors = true;
				throw;
			}
			finally {
				if (stream != null)
					stream.Close ();

				if (bErrors && File.Exists (_stFileName)) {
					File.Delete (_stFileName);
					_bWritten = false;
				}
			}

			return null;
		}

		public void Finish () { }

		private string _stFileName;
		private bool _bWritten;
	}

	/// <summary>
	/// IUndoAction zur Speicherung eines Icons in ein übergebenes File
	/// </summary>
	public class WriteIconFileAction : AbstractWriteFileAction {

		public WriteIconFileAction (string stFile, System.Drawing.Icon icon) : base (stFile) {
			_icon = icon;
		}

		public override void WriteToFile (Stream stream) {
			// The icon is converted to a bitmap, saved TIFF-encoded, and the bitmap is disposed
			// after saving.
			using (System.Drawing.Bitmap bmp = _icon.ToBitmap ())
				bmp.Save (stream, System.Drawing.Imaging.ImageFormat.Tiff);
		}

		private System.Drawing.Icon _icon;
	}

	public class WriteRepositoryInfoAction : AbstractWriteFileAction {
		public WriteRepositoryInfoAction (string stFileName, IRepositoryContent content, bool bConvertedCodeDrawingMode)
			: base (stFileName)
		{
			_content = content;
			_bConvertedCodeDrawingMode = bConvertedCodeDrawingMode;
		}

		public override void WriteToFile (Stream stream) {
			// The cast requires the concrete RepositoryContent; any other type throws inside Redo,
			// and the partial file is removed.
			RepositoryContent content = (RepositoryContent) _content;

			RepositoryPersistentInfo persInfo = new RepositoryPersistentInfo ();
			persInfo.TypesMap = content.TypesMap.InternalMap;
			persInfo.CategoriesMap = content.CategoriesMap.CategoryLocalizations;
			persInfo.CategoryDefaultValues = content.CategoriesMap.CategoryDefaultLocalizations;

			ArrayList alTypes = new ArrayList ();
			// Type names are collected in the enumeration order of Elements; duplicates are kept.
			foreach (IVisualElementIdentification elem in _content.Elements)
				alTypes.Add(elem.TypeName);

			string[] stsTypes = new string[alTypes.Count];
			alTypes.CopyTo (stsTypes);
			persInfo.ElementsIndex.RegisteredTypeNames = stsTypes;
			persInfo.ConvertedCodeDrawingMode = _bConvertedCodeDrawingMode;

			LoadSaveHelper.SaveObject (persInfo, stream);

		}

		bool _bConvertedCodeDrawingMode;
		private IRepositoryContent _content;
	}

	public class WriteElementFolderAction : IUndoAction {
		public WriteElementFolderAction (string stRootFolder, IVisualElementIdentification element, UndoManager undoMan) {
			_element = element;
			_stRootFolder = stRootFolder;
			_undoMan = undoMan;
		}

		/// <summary>
		/// Undo does nothing itself. The sub-actions that Redo registers are separate entries in
		/// the manager and are reversed one by one.
		/// </summary>
		public object Undo () {
			return null;
		}

		/// <summary>
		/// Nested DoAction calls add the sub-entries before this action's own entry, which DoAction
		/// appends only after Redo returns. RestoreState therefore reverses this no-op entry first
		/// and the sub-actions after it. If a sub-action fails, the earlier sub-actions stay
		/// recorded but this entry does not.
		/// </summary>
		public object Redo () {
			if (Directory.Exists (ElementFolder))
				_undoMan.DoAction (new DeleteFolderAction (ElementFolder));
			_undoMan.DoAction (new CreateFolderAction (ElementFolder));

			// The folder is created before the description and icon files so they have a parent
			// directory.
			_undoMan.DoAction (new WriteElementDescriptionAction (_element));

			// One file per icon index; the file names come from the element and the index.
			for (int iPos = 0; iPos < _element.LargeIcons.Length; ++ iPos) {
				_undoMan.DoAction (new WriteIconFileAction (
					FileSystemRepositorySourceProfileWrapper.LargeIconFileNameWritingOnly (_element, iPos),
					_element.LargeIcons [iPos]));
			}

			for (int iPos = 0; iPos < _element.SmallIcons.Length; ++ iPos) {
				_undoMan.DoAction (new WriteIconFileAction (
					FileSystemRepositorySourceProfileWrapper.SmallIconFileNameWritingOnly (_element, iPos),
					_element.SmallIcons [iPos]));
			}

			return null;
		}

		public void Finish () { }

		private string ElementFolder {
			get {
				// The element folder is named after the type name, directly under the root folder.
				return Path.Combine (_stRootFolder, _element.TypeName);
			}
		}

		string						_stRootFolder;
		IVisualElementIdentification	_element;
		UndoManager					_undoMan;
	}


	/// <summary>
	/// Verschiedene String- oder Numerische Werte sollen in eine Datei geschrieben
	/// werden.
	/// </summary>
	internal abstract class WriteEncodedStringToFileAction : AbstractWriteFileAction {
		/// <summary>
		/// Subclasses supply the text, and the base writes it as encoded bytes.
		/// </summary>
		protected abstract string StringToWrite {
			get;
		}

		protected WriteEncodedStringToFileAction (string stFileName) : base (stFileName) { }

		public override void WriteToFile (Stream stream) {
			// Encoding.GetBytes does not emit a byte-order mark, so the file holds only the
			// encoded text.
			byte[] buff = FileSystemRepositorySourceWrapper.ENCODING.GetBytes (StringToWrite);
			stream.Write (buff, 0, buff.Length);
		}
	}
	internal class WriteFormatInfoFileAction : WriteEncodedStringToFileAction {
		int _iMajor;
		int _iMinor;
		public WriteFormatInfoFileAction (string stFileName, int iMajorVersion, int iMinorVersion)
			: base (stFileName) {
			_iMajor = iMajorVersion;
			_iMinor = iMinorVersion;
		}

		protected override string StringToWrite {
			// E.g. major 3 and minor 1 give "3.1".
			get { return _iMajor + "." + _iMinor; }
		}
	}

	internal class WriteInterfaceVersionInfoFileAction : WriteEncodedStringToFileAction {
		private string _stVersion;

		public WriteInterfaceVersionInfoFileAction (string stFileName, string stVersion)
			: base (stFileName) {
			_stVersion = stVersion;
		}

		protected override string StringToWrite {
			get { return _stVersion; }
		}
	}

	internal class WriteTimeStampFileAction : WriteEncodedStringToFileAction {
		private long _lTimeStamp;

		public WriteTimeStampFileAction (string stFileName, long lTimeStamp)
			: base (stFileName) {
			_lTimeStamp = lTimeStamp;
		}

		protected override string StringToWrite {
			// Written in decimal, e.g. 12345 becomes "12345".
			get { return _lTimeStamp.ToString (); }
		}
	}

	internal class WriteProfileInfoFileAction : AbstractWriteFileAction {
		private Profiles.ProfileInformation _profileInfo;

		public WriteProfileInfoFileAction (string stFileName, Profiles.ProfileInformation profileInfo)
			: base (stFileName) {
			// The null check runs at construction, before any file is touched.
			if (profileInfo == null)
				throw new ArgumentNullException ("profileInfo");

			_profileInfo = profileInfo;
		}

		public override void WriteToFile (Stream stream) {
			LoadSaveHelper.SaveObject (_profileInfo, stream);
		}

	}

	/// <summary>
	/// Deletion happens in two phases. Redo renames the item to a GUID name in the same folder,
	/// Undo renames it back, and only Finish deletes the renamed item.
	/// </summary>
	public abstract class DeleteActionBase : IUndoAction {
		private string _stElement;
		private string _stRootFolder;
		private Guid _gdRenameName;

		protected abstract bool Exists ();
		protected abstract void Rename (bool bToGuid);
		protected abstract void Delete ();

		protected DeleteActionBase (string stPath) {
			// The path is split into parent folder and name. The renamed path is a sibling, so the
			// move stays inside the same folder.
			_stRootFolder = Path.GetDirectoryName (stPath);
			_stElement = Path.GetFileName (stPath);

			// Exists is called from the base constructor, before a derived constructor body runs.
			// The overrides here use only ElementPath, whose fields are already set. A missing
			// item throws, so no action is created.
			if (! Exists ())
				throw new IOException (string.Format ("'{0}' does not exist.", stPath));
		}

		public object Undo () {
			// A GUID still empty means Redo never ran, so there is nothing to rename back.
			if (_gdRenameName != Guid.Empty)
				Rename (false);
			return null;
		}

		public object Redo () {
			// Each Redo generates a fresh name, so a Redo after an Undo renames to a new path. The
			// GUID is stored before Rename, so it is set even when Rename throws.
			_gdRenameName = Guid.NewGuid ();
			Rename (true);
			return null;
		}

		public void Finish () {
			// Runs even after Undo. The derived Delete checks that the renamed item still exists,
			// so an undone delete removes nothing.
			Delete ();
		}

		protected string ElementPath {
			get {
				return Path.Combine (_stRootFolder, _stElement);
			}
		}

		protected string RenamedElementPath {
			get {
				return Path.Combine (_stRootFolder, _gdRenameName.ToString ());
			}
		}
	}

	/// <summary>
	/// In ELREVIA 3.0 RC 2 gab es noch einen Bug, wodurch man Ordner anlegen konnte,
	/// deren Namen bereits durch Dateien belegt waren. Daher sollte ggf. beim Schreiben der
	/// Datei 'Type' im Ordner vorsichtiger vorgegangen werden.
	/// </summary>
	public class DeleteFolderAction : DeleteActionBase {
		public DeleteFolderAction (string stPath) : base (stPath) { }

		protected override bool Exists () {
			return Directory.Exists (ElementPath);
		}

		protected override void Rename (bool bToGuid) {
			if (bToGuid) {
				// Renaming away is refused with UnauthorizedAccessException if any file below the
				// folder is read-only. Renaming back has no such check.
				if (AnySubElementReadonly ())
					throw new UnauthorizedAccessException (string.Format (Strings.AccessDenied_Pattern, ElementPath));

				Directory.Move (ElementPath, RenamedElementPath);
			}
			else
				Directory.Move (RenamedElementPath, ElementPath);
		}

		protected override void Delete () {
			if (Directory.Exists (RenamedElementPath))
				Directory.Delete (RenamedElementPath, true);
		}

		// Read only dateien werden manchmal automatisch von ELREVIA geschrieben. Es wäre
		// gar nicht gut, wenn man daher nicht auf das Löschen des Elementordners reagiert.
		// Der Test verhindert, dass man sich ELREVIA "selbst aushängt" indem man das Element
		// in ein anderes Repository kopiert.
		private bool AnySubElementReadonly () {
			// Scans files in all subfolders and stops at the first read-only one. The attributes
			// of folders themselves are not checked.
			foreach (string st in Directory.GetFiles (ElementPath, "*", SearchOption.AllDirectories)) {
				if ((File.GetAttributes (st) & FileAttributes.ReadOnly) != 0)
					return true;
			}
			return false;
		}
	}

	public class DeleteFileAction : DeleteActionBase {
		public DeleteFileAction (string stPath) : base (stPath) { }

		protected override void Delete () {
			if (File.Exists (RenamedElementPath))
				File.Delete (RenamedElementPath);
		}

		protected override bool Exists () {
			return File.Exists (ElementPath);
		}

		protected override void Rename (bool bToGuid) {
			if (bToGuid) {
				// Two checks come before the rename: the ReadOnly attribute, then a probe showing
				// whether the file can really be deleted.
				if ((File.GetAttributes (ElementPath) & FileAttributes.ReadOnly) != 0)
					throw new UnauthorizedAccessException (string.Format (Strings.AccessDenied_Pattern, ElementPath));

				if (! CouldDelete (ElementPath))
					throw new UnauthorizedAccessException (string.Format (Strings.AccessDenied_Pattern, ElementPath));

				File.Move (ElementPath, RenamedElementPath);
			}
			else
				File.Move (RenamedElementPath, ElementPath);
		}


		// Als ReadOnly gekennzeichnete Dateien dürfen vom Projekt aus nicht geändert werden,
		// außer erstmalig (eher keine Lösung). 
		// getestet: write-only-access
		// read-only-access

		// getestet: write-only-access auf "Kopie"
		// es bleibt beim read-only-access /- file.Create(..., Write)
		// allerdings sind Daten verschwunden.

		// wir brauchen also write&read-only-access
		// Aber: ReadOnly.xml muss trotzdem entfernt werden können
		// lösungsansatz: große Datei in "Kopie" schreiben
		// prüfen, ob file.delete geht
		// wenn ja: entfernen & schreiben
		private bool CouldDelete (string stFile) {
			// Probes deletability by copying the file to a temp file, deleting the original, and
			// copying it back in the finally block. It returns true only if both the copy and the
			// delete succeeded. If the delete fails, the original is untouched and the result is
			// false.
			string stTempFile = Path.GetTempFileName ();

			bool bCopied = false;
			try {
				// GetTempFileName already creates an empty file, hence overwrite = true.
				File.Copy (stFile, stTempFile, true);
				File.Delete (stFile);
				bCopied = true;

				return true;
			}
			catch {
				return false;
			}
			finally {
				// The copy-back runs only when the original was deleted, so copying without
				// overwrite finds no file in the way.
				if (bCopied)
					File.Copy (stTempFile, stFile);

				// The temp file is removed on every path.
				File.Delete (stTempFile);
			}
		}
	}

	public class CreateFolderAction : IUndoAction {
		public CreateFolderAction (string stPath) {
			// Refusing an existing folder ensures that Undo's recursive delete removes only a
			// folder this action created.
			if (Directory.Exists (stPath))
				throw new IOException (string.Format ("'{0}' already exists.", stPath));
			_stPath = stPath;
		}

		public object Undo () {
			// Recursive, so files written into the folder by later actions go as well.
			if (Directory.Exists (_stPath))
				Directory.Delete (_stPath, true);
			return null;
		}

		public object Redo () {
			// CreateDirectory also creates missing parent folders, which Undo leaves in place.
			Directory.CreateDirectory (_stPath);
			return null;
		}

		public void Finish () { }

		private string _stPath;
	}

	public class LoadNeededLibrariesAction : IUndoAction {
		internal LoadNeededLibrariesAction (IRepositoryContent content, LibraryPlaceholderDefinitions placeholders) {

			Debug.Assert (!(content == null), "content != null");
			Debug.Assert (!(placeholders == null), "placeholders != null");

			// The Hashtable keys drop duplicate library names across elements, using the keys'
			// default equality. The order of the resulting array follows the Hashtable, not the
			// element order.
			Hashtable htLibraries = new Hashtable ();
			foreach (IVisualElementIdentification elem in content.Elements)
				htLibraries [elem.InstallationLibrary] = null;

			_placeholders = placeholders;
			_stsLibsToLoad = new string [htLibraries.Count];
			htLibraries.Keys.CopyTo (_stsLibsToLoad, 0);

			CheckMainLibrary ();
		}

		private void CheckMainLibrary () {
			// Appends the main library unless some name matches it ignoring case. Example:
			// {"Base","Extra"} with main "base" stays unchanged; with main "Core" it becomes
			// {"Base","Extra","Core"}.
			string stMatch = Array.Find (_stsLibsToLoad,
				delegate (string st) {
					return st.Equals (_placeholders.MainLibDisplayName, StringComparison.OrdinalIgnoreCase);
				});

			if (stMatch == null) {
				List<string> listLibs = new List<string> ();
				listLibs.AddRange (_stsLibsToLoad);
				listLibs.Add (_placeholders.MainLibDisplayName);
				_stsLibsToLoad = listLibs.ToArray ();
			}
		}

		public object Undo () {
			// Calls UndoAll on the helper that did the loading.
			_lh.UndoAll ();
			return null;
		}

		public object Redo () {
			// Any exception is returned instead of thrown, so DoAction records the entry before
			// rethrowing. RestoreState can then call Undo for libraries loaded before the failure.
			try {
				foreach (string stLib in _stsLibsToLoad)
					_lh.AssureLibraryLoadedWithDependencies (stLib, true, _placeholders);

				return null;
			}
			catch (Exception exc) {
				return exc;
			}
		}

		public void Finish () {
			// Commit calls UndoAll on the helper, the same call that Undo makes.
			_lh.UndoAll ();
		}

		private string[] _stsLibsToLoad;
		private LibraryPlaceholderDefinitions _placeholders;

		private LoadingStuffHelper _lh = new LoadingStuffHelper ();
	}


	public class WriteInputInformationAction : AbstractWriteFileAction {
		public WriteInputInformationAction (string stFile, IRepositoryContent content) : base (stFile) {
			_content = content;
		}

		public override void WriteToFile (Stream stream) {
			// Inputs are copied into a new array of the same length, which is passed to the
			// persistent info object.
			VisualElementInputInformation[] inputs = new VisualElementInputInformation [_content.Inputs.Length];
			Array.Copy (_content.Inputs, inputs, _content.Inputs.Length);

			AllInputsPersistentInfo info = new AllInputsPersistentInfo (inputs);
			LoadSaveHelper.SaveObject (info, stream);
		}

		// nicht ganz korrekt, da hier der undo gebende in einem anderen stadium als der redo-gebende content steht.
		private IRepositoryContent _content;
	}

	public class WritePersistantTextsAction : AbstractWriteFileAction {
		public WritePersistantTextsAction (string stFile, RepositoryContent content) : base (stFile) {
			_content = content;
		}

		public override void WriteToFile (Stream stream) {
			// Saves PersistantTexts as they stand when Redo runs.
			LoadSaveHelper.SaveObject (_content.PersistantTexts, stream);
		}

		private RepositoryContent _content;
	}

	public class AssignUseConvertedCodeAction : IUndoAction {
		public AssignUseConvertedCodeAction (RepositoryContent contentNew, bool bValue) {
			if (contentNew == null)
				throw new ArgumentNullException ("contentNew");

			_content = contentNew;
			_bNewValue = bValue;
		}

		public object Undo () {
			_content.ConvertedCodeDrawingMode = _bOldValue;
			return null;
		}

		public object Redo () {
			// The old value is captured at each Redo, so Undo restores whatever was set before the
			// latest Redo. An Undo before any Redo assigns false.
			_bOldValue = _content.ConvertedCodeDrawingMode;
			_content.ConvertedCodeDrawingMode = _bNewValue;
			return null;
		}

		public void Finish () {
		}

		bool _bOldValue;
		bool _bNewValue;
		RepositoryContent _content;
	}

	public class AssignInterfaceVersionAction : IUndoAction {
		Profiles.VisualizationProfile _profile;
		Profiles.IVersionInfo _versionInfoOld;
		string _stInterfaceVersion;

		public AssignInterfaceVersionAction (Profiles.VisualizationProfile profile, string stInterfaceVersion) {
			if (profile == null)
				throw new ArgumentNullException ("profile");
			if (stInterfaceVersion == null)
				throw new ArgumentNullException ("stInterfaceVersion");

			_profile = profile;
			_stInterfaceVersion = stInterfaceVersion;
		}

		public object Undo () {
			_profile.ProfileInfo.InterfaceVersionInfo = _versionInfoOld;
			return null;
		}

		public object Redo () {
			// Keeps the previous version info object for Undo; each Redo builds a new VersionInfo
			// from the string.
			_versionInfoOld = _profile.ProfileInfo.InterfaceVersionInfo;
			_profile.ProfileInfo.InterfaceVersionInfo = new VersionInfo (_stInterfaceVersion);
			return null;
		}

		public void Finish () { }
	}

	public class AssignProfileInformationAction : IUndoAction {
		public AssignProfileInformationAction (Profiles.VisualizationProfile visuProfile, Profiles.ProfileInformation info) {
			if (visuProfile == null)
				throw new ArgumentNullException ("visuProfile");
			if (info == null)
				throw new ArgumentNullException ("info");

			_profile = visuProfile;
			_infoNew = info;
		}

		public object Undo () {
			_profile.ProfileInfo = _infoOld;
			return null;
		}

		public object Redo () {
			// Same capture-on-Redo pattern; an Undo before any Redo assigns null.
			_infoOld = _profile.ProfileInfo;
			_profile.ProfileInfo = _infoNew;
			return null;
		}

		public void Finish () { }

		Profiles.VisualizationProfile _profile;
		Profiles.ProfileInformation _infoNew, _infoOld;
	}

	public class AssignElementsToContentAction : IUndoAction {
		public AssignElementsToContentAction (RepositoryContent contentNew, RepositoryContent contentOld, IVisualElementIdentification[] elementsNew, IVisualElementIdentification[] elementsOld) {
			if (contentNew == null)
				throw new ArgumentNullException ("contentNew");
			if (contentOld == null)
				throw new ArgumentNullException ("contentOld");
			if (elementsNew == null)
				throw new ArgumentNullException ("elementsNew");
			if (elementsOld == null)
				throw new ArgumentNullException ("elementsOld");

			_contentNew = contentNew;
			_contentOld = contentOld;
			_elementsNew = elementsNew;
			_elementsOld = elementsOld;
		}

		public object Undo () {
			// Undo and Redo work on different objects: Redo sets the new elements on contentNew,
			// Undo sets the old elements on contentOld, and each leaves the other object
			// untouched.
			_contentOld.Elements = _elementsOld;
			return null;
		}

		public object Redo () {
			_contentNew.Elements = _elementsNew;
			return null;
		}

		public void Finish () {
		}

		IVisualElementIdentification[] _elementsNew;
		IVisualElementIdentification[] _elementsOld;

		RepositoryContent _contentNew;
		RepositoryContent _contentOld;
	}

	public class AssignGenericAction<T> : IUndoAction {
		public delegate void AssignmentDelegate (RepositoryContent content, T value);

		public AssignGenericAction (RepositoryContent content, T oldValue, T newValue, AssignmentDelegate assignment) {
			if (content == null)
				throw new ArgumentNullException ("content");
			// The cast to object makes the null check compile for an unconstrained T; a boxed
			// value type is never null.
			if ((object) oldValue == null)
				throw new ArgumentNullException ("oldValue");
			if ((object) newValue == null)
				throw new ArgumentNullException ("newMap");
			if (assignment == null)
				throw new ArgumentNullException ("assignment");

			_content = content;
			_newValue = newValue;
			_oldValue = oldValue;
			_assignment = assignment;
		}

		public object Undo () {
			// The caller supplies both values up front, so Undo and Redo only replay the delegate
			// with one or the other.
			_assignment (_content, _oldValue);
			return null;
		}

		public object Redo () {
			_assignment (_content, _newValue);
			return null;
		}

		public void Finish () { }

		RepositoryContent _content;
		T _oldValue;
		T _newValue;
		AssignmentDelegate _assignment;
	}

	/// <summary>
	/// Zum kompletten Kopieren eines Ordners
	/// </summary>
	public class CopyDirectoryRecursivelyAction : IUndoAction {
		public CopyDirectoryRecursivelyAction (string stSrc, string stDest) {
			// The two-argument form refuses an existing destination.
			CopyDirectoryRecursivelyActionInit (stSrc, stDest, true);
		}

		public CopyDirectoryRecursivelyAction (string stSrc, string stDest, bool bCheckForExistingDir) {
			CopyDirectoryRecursivelyActionInit (stSrc, stDest, bCheckForExistingDir);
		}

		private void CopyDirectoryRecursivelyActionInit (string stSrc, string stDest, bool bCheckForExistingDir) {
			if (stSrc == null)
				throw new ArgumentNullException ("stSrc");
			if (stDest == null)
				throw new ArgumentNullException ("stDest2");

			_stSource = stSrc;
			_stDest = stDest;
			_bCheckForExistingDir = bCheckForExistingDir;
		}

		public object Undo () {
			// Deletes the whole destination once Redo has run. A destination that Redo deleted in
			// non-checking mode is not restored.
			if (_bCreatedDirectory && Directory.Exists (_stDest))
				Directory.Delete (_stDest, true);
			return null;
		}

		public object Redo () {
			// In checking mode an existing destination throws before anything changes; otherwise
			// it is deleted and then copied over.
			if (_bCheckForExistingDir && Directory.Exists(_stDest)) {
				throw new Exception("The destination directory already exists");
			} 
			if (!_bCheckForExistingDir && Directory.Exists (_stDest)) {
				Directory.Delete (_stDest, true);
			}
			// Set before copying, so a copy that fails midway still leaves Undo able to remove the
			// partial destination.
			_bCreatedDirectory = true;
			CopyDirectoryRecusively (_stSource, _stDest);
			return null;
		}

		public void Finish () { }

		private static void CopyDirectoryRecusively (string stSrc, string stDst) {
			// A trailing separator lets child names be appended directly, e.g. "C:\out" becomes
			// "C:\out\".
			if (stDst [stDst.Length - 1] != Path.DirectorySeparatorChar)
				stDst += Path.DirectorySeparatorChar;

			if (! Directory.Exists (stDst))
				Directory.CreateDirectory (stDst);
			String[] fileSystemEntries = Directory.GetFileSystemEntries (stSrc);

			foreach (String entry in fileSystemEntries) {
				// Subfolders recurse, and files are copied with overwrite. Example: source A
				// holding x.txt and folder B gives dst\x.txt and dst\B with B's contents.
				if (Directory.Exists (entry))
					CopyDirectoryRecusively (entry, stDst + Path.GetFileName (entry));
				else
					File.Copy (entry, stDst + Path.GetFileName (entry), true);
			}
		}

		string _stSource;
		string _stDest;
		bool _bCreatedDirectory = false;
		bool _bCheckForExistingDir;
	}
}
