using System;
using System.IO;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	internal static class FileUtilities
	{
		/// <summary>
		/// Delete all files and folders inside a given folder.
		/// Be careful, this method deletes all files 
		/// that are in the folder and its subfolders.
		/// </summary>
		public static void DeleteFolderContents(string stPath)
		{
			if (stPath == null)
				throw new ArgumentNullException("stPath");
			
            // Files are removed before folders, and every removal goes through undoMan. Any
            // exception restores state and is rethrown, and Finish runs on both paths.
            UndoManager undoMan = new UndoManager();
            try
            {
                try
                {
                    DeleteOldFiles(stPath, undoMan);
                    DeleteOldFolders(stPath, undoMan);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    undoMan.RestoreState();
                    throw;
                }
            }
            finally
            {
                undoMan.Finish();
            }
		}
		///<summary>
		///
		/// Deletes all files in one folder.
		/// This method is called in <see cref="FileUtilities.DeleteFolderContents(String)"/>.
		///
		/// </summary>
		/// <param name="stPath">path to folder where the files to delete are.</param>
		/// <param name="undoMan">If an error occurs this object contains the information to restore the deleted files.</param>
		public static void DeleteOldFiles(string stPath, UndoManager undoMan)
		{
			string[] stOldFiles = Directory.GetFiles(stPath);
			foreach (string strFile in stOldFiles)
			{
                undoMan.DoAction(new DeleteFileAction(strFile));
			}
		}
		///<summary>
		///
		///Deletes all files folders in one folder.
		///This method is called in <see cref="FileUtilities.DeleteFolderContents(String)"/>.
		///
		///</summary>
		///<param name="stPath">path to folder where the folders to delete are.</param>
		///<param name="undoMan">If an error occurs this object contains the information to restore the deleted files.</param>
		public static void DeleteOldFolders(string stPath, UndoManager undoMan)
		{
			// Only top-level folders are listed. Each action takes a whole subtree.
			string[] stOldFolders = Directory.GetDirectories(stPath);
			foreach (string strFolder in stOldFolders)
			{
                undoMan.DoAction(new DeleteFolderAction(strFolder));
			}
		}
	}
}
