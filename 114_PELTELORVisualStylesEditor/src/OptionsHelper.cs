/*
 * Persists editor settings under one fixed subkey of the application's option storage. Dialog and
 * file-dialog states are stored as byte arrays written and read through the two dialog helpers'
 * stream methods. The file pick list and the recent new-style folders are stored as string arrays,
 * kept most recent first by AddItemToListOfItems. Program calls LoadDialogStates after creating
 * the main form and SaveDialogStates after the message loop ends; NewStyleDlg reads and extends
 * the folder history.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.VisualStylesEditor
{
    /// <summary>
    /// Provides support for storing option values.
    /// </summary>
    public class OptionsHelper
    {
        #region Common options

        /// <summary>
        /// Loads the state of the dialogs and dockables.
        /// </summary>
        public static void LoadDialogStates()
        {
            // States are restored only when a byte array is stored under the key; a missing or
            // differently typed value leaves the helpers' current states untouched.
            if (OptionKey.HasValue(FILE_DIALOG_STATES, typeof(byte[])))
            {
                byte[] bytes = (byte[])OptionKey[FILE_DIALOG_STATES];
                MemoryStream ms = new MemoryStream(bytes);
                FileDialogHelper.LoadStatesFromStream(ms);
                ms.Close();
            }

            if (OptionKey.HasValue(DIALOG_STATES, typeof(byte[])))
            {
                byte[] bytes = (byte[])OptionKey[DIALOG_STATES];
                MemoryStream ms = new MemoryStream(bytes);
                DialogHelper.LoadStatesFromStream(ms);
                ms.Close();
            }
        }

        /// <summary>
        /// Stores the state of the dialogs and dockables.
        /// </summary>
        public static void SaveDialogStates()
        {
            MemoryStream ms = new MemoryStream();
            FileDialogHelper.SaveStatesToStream(ms);
            // ToArray copies the stream contents, so the stored array stays valid after the stream
            // is closed.
            OptionKey[FILE_DIALOG_STATES] = ms.ToArray();
            ms.Close();

            ms = new MemoryStream();
            DialogHelper.SaveStatesToStream(ms);
            OptionKey[DIALOG_STATES] = ms.ToArray();
            ms.Close();
        }

        #endregion

        #region File pick list options

        /// <summary>
        /// Add given path to the pick list.
        /// </summary>
        /// <param name="path">Path of file to be added.</param>
        internal static void AddPickListItem(string path)
        {
            Debug.Assert(path != null, "path != null");
            // The whole pick list is written back as a new array on every addition.
            OptionKey[FILE_PICKLIST_ITEMS] = AddItemToListOfItems(path, PickListItems, MaxNumPickListItems).ToArray();
        }

        private static int MaxNumPickListItems
        {
            get
            {
                // A stored limit of type int overrides the default of 8 entries.
                if (OptionKey.HasValue(FILE_PICKLIST_MAXNUMITEMS, typeof(int)))
                    return (int)OptionKey[FILE_PICKLIST_MAXNUMITEMS];
                return DEFAULT_NUM_PICKLIST_ITEMS;
            }
        }

        private static List<string> AddItemToListOfItems(string toAdd, IEnumerable<string> currentItems, int maxCount)
        {
            Debug.Assert(toAdd != null, "toAdd != null");
            Debug.Assert(currentItems != null, "currentItems != null");

            // Works on a copy, so the caller's sequence is left unchanged; the returned list has
            // toAdd moved or inserted at the front.
            List<string> list = new List<string>(currentItems);
            // Only the first exact, case-sensitive match is removed, so an existing entry moves to
            // the front instead of appearing twice; e.g. adding B to [A,B,C] gives [B,A,C].
            int index = list.IndexOf(toAdd);
            if (index != -1)
                list.RemoveAt(index);

            list.Insert(0, toAdd);

            // Drops the oldest entries from the end, e.g. [A,B,C] with maxCount 3 plus D gives
            // [D,A,B]; a maxCount of 0 or less leaves the list empty.
            while (list.Count > maxCount)
            {
                list.RemoveAt(list.Count-1);
            }

            return list;
        }

        internal static IEnumerable<string> PickListItems
        {
            get
            {
                // A missing or differently typed value yields an empty sequence, never null.
                if (OptionKey.HasValue(FILE_PICKLIST_ITEMS, typeof(string[])))
                    return (string[])OptionKey[FILE_PICKLIST_ITEMS];
                return new string[0];
            }
        }

        internal static IEnumerable<string> RecentNewStyleFolders
        {
            get
            {
                if (OptionKey.HasValue(RECENT_NEW_STYLE_FOLDERS, typeof(string[])))
                    return (string[])OptionKey[RECENT_NEW_STYLE_FOLDERS];
                return new string[0];
            }
        }

        internal static void AddNewRecentStylesFolder(string folder)
        {
            Debug.Assert(folder != null, "folder != null");
            // The folder history is capped at 100 entries.
            OptionKey[RECENT_NEW_STYLE_FOLDERS] = AddItemToListOfItems(folder, RecentNewStyleFolders, 100).ToArray();
        }

        #endregion

        #region Private stuff

        private static IOptionKey OptionKey
        {
            get
            {
                // The root key and subkey are looked up again on every access rather than cached,
                // so each read and write goes through the option storage.
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.CreateIfNotExist).CreateSubKey(SUB_KEY);
            }
        }

        private const string FILE_DIALOG_STATES = "FileDialogStates";
        private const string DIALOG_STATES = "DialogStates";
        private const string FILE_PICKLIST_ITEMS = "FilePickListItems";
        private const string SUB_KEY = "{574A8D93-4B1D-4d72-8C77-C986C9F5E818}";
        private const string FILE_PICKLIST_MAXNUMITEMS = "FilePickListMaxItems";
        private const string RECENT_NEW_STYLE_FOLDERS = "RecentNewStyleFolders";

        private const int DEFAULT_NUM_PICKLIST_ITEMS = 8;

        #endregion
    }
}
