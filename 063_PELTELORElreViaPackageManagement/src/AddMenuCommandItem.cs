using System;
using System.Xml;
using System.Xml.Schema;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PackageManagement.Properties;



namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Places one command inside a popup of the target profile's menu configuration, building
    /// missing popups along the way, and removes it again on uninstall.
    /// </summary>
    [Serializable]
    class AddMenuCommandItem : AbstractAddCommandItem, IAddMenuCommandItem2    // AddMenuCommandItem IS ADDCOMMANDITEM IS ITEM
    {
        #region Constructors
        internal AddMenuCommandItem(IEnvironment env, XmlElement element, Package package)
            : base(env, element, true, package)
        {
        }

        /// <summary>
        /// This constructor creates an empty MenuCommandItem object ready to be filled with data. It is used as input in the dialog.
        /// </summary>
        internal AddMenuCommandItem()
        {
            // The dialog starts with the structured path. When InsertionPath2 is null, install and
            // uninstall use the "::"-separated InsertionPath string instead.
            _insertionPath2 = new InsertionPath();
        }
        #endregion  // Constructors


        #region Properties
        /// <summary>
        /// Not visible for this kind of item in the dialog. Else it could occur that the property grid has two instances of the
        /// insertionpath -  this insertion path and the popup structure.
        /// </summary>
        [Browsable(false)]
        public override ILocalizedString InsertionPath
        {
            get
            {
                return base.InsertionPath;
            }
            set
            {
                base.InsertionPath = value;
            }
        }

        /// <summary>
        /// Check to see if objects comply with the standard 
        /// </summary>
        [Browsable(false)]
        public override ItemKind Kind
        {
            get
            {
                return ItemKind.AddMenuCommand;
            }
        }

        /// <summary>
        /// returns the name of the <see cref="ItemKind"/>
        /// </summary>
        /// <returns>the localized name of the item kind</returns>
        public override string GetKindText()
        {
            return Resources.AddMenuCommandItem;
        }
        
        /// <summary>
        /// The <see cref="IInsertionPath InsertionPath"/> that describes the position where the menu item will be inserted
        /// </summary>
        [TypeConverter(typeof(InsertionPath2Converter))]
        [Browsable(true), Mandatory(MandatoryCheckType.Null)]
        [LocalizedDisplayName("PropertyGridAddMenuCommandItemDisplayNameAttributeInsertionPath2")]
        [LocalizedDescription("PropertyGridAddMenuCommandItemDescriptionAttributeInsertionPath2")]
        public IInsertionPath InsertionPath2
        {
            get
            {
                return _insertionPath2;
            }
            set
            {
                _insertionPath2 = value;
            }
        }
        #endregion

        #region IAddMenuCommandItem2 implementation
        /// <summary>
        /// Returns the Keyword for the Online-Help.<BR/>
        /// This method is not necessary for any kind of package item.
        /// </summary>
        /// <returns>The Keyword string as the name suggests</returns>
        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        /// <summary>
        /// Returns the URL for the Online-Help.<BR/>
        /// This method is not necessary for any kind of package item, and other associated methods are already implemented, so this is
        /// a <strong>strong recommendation</strong> not an obligation.
        /// </summary>
        /// <returns>The URL</returns>
        public string GetOnlineHelpUrl()
        {
            return @"ELREVIA_Package_Designer.chm::/PD_AddMenuCommand.htm";
        }


        /// <summary>
        /// Checks if the package can be newly installed on the current target.
        /// </summary>
        /// <param name="context">Installation context</param>
        /// <returns>A string that represents the checksum, or null if not. The value is not necessary for this item.</returns>
        public override string GetTargetChecksum(IPackageInstallationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            Debug.Assert(s_cache != null);

            // The command is searched for anywhere in the menu configuration, not only under the
            // insertion path.
            IMenuConfiguration menuConfiguration = s_cache.LoadMenuConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
            ICommandMenuItem commandItem = (menuConfiguration != null ? menuConfiguration.FindCommandMenuItem(CommandGuid) : null);
            if (commandItem != null)
            {
                // A fixed non-null value marks the command as present. Null means it is absent or
                // no configuration was loaded.
                return "1";
            }

            return null;
        }

        /// <summary>
        /// Creates a new menu item according to the target profile. The target profile is saved in the <see cref="IPackageInstallationContext"/>.
        /// </summary>
        /// <param name="context">Installation context</param>
        /// <param name="bNeedRestart">(Output) Showing if a restart of ELREVIA Development System is necessary or not.</param>
        public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            Debug.Assert(s_cache != null);

            IMenuConfiguration menuConfiguration = s_cache.LoadMenuConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
            IPopupMenuItem popupItem;

            // InsertionPath2 takes precedence. The string path is used only when InsertionPath2 is
            // null.
            if (InsertionPath2 != null)
            {
                // The whole path is looked up first, so an existing path is reused and only a
                // missing tail is created.
                popupItem = FindPopupMenuItem(menuConfiguration, InsertionPath2);
                if (popupItem == null)
                {
                    popupItem = CreatePopupMenuItem(menuConfiguration, InsertionPath2);
                }
            }
            else
            {
                popupItem = FindPopupMenuItem(menuConfiguration, this.InsertionPath);
                if (popupItem == null)
                {
                    popupItem = CreatePopupMenuItem(menuConfiguration, this.InsertionPath);
                }
            }



            int nPosition;
            // This is the command's own position inside the final popup, distinct from each
            // popup's position in InsertionPath2.
            switch (InsertionPosition.Where)
            {
                case Where.First:
                    nPosition = 0;
                    break;

                case Where.Last:
					nPosition = popupItem.Items.Count;
                    break;

                case Where.Before:
                    // Before with an anchor command that is not found puts the command at the top.
                    // After with a missing anchor puts it at the end.
                    nPosition = FindCommandMenuItem(popupItem.Items, InsertionPosition.CommandGuid);
                    if (nPosition < 0)
                    {
                        nPosition = 0;
                    }
                    break;

                case Where.After:
                    nPosition = FindCommandMenuItem(popupItem.Items, InsertionPosition.CommandGuid);
                    if (nPosition >= 0)
                    {
                        // Insert behind the anchor: an anchor at index 2 gives 3.
                        nPosition++;
                    }
                    else
                    {
                        nPosition = popupItem.Items.Count;
                    }
                    break;
                default:
                    nPosition = popupItem.Items.Count;
                    break;
            }

            popupItem.Items.Insert(nPosition, menuConfiguration.CreateCommandMenuItem(CommandGuid));
            if (BeginGroup == true)
            {
                // The separator is inserted at the same index after the command, pushing the
                // command down one, so the separator lands directly above it. Example: nPosition 3
                // gives the separator at 3 and the command at 4.
                popupItem.Items.Insert(nPosition, menuConfiguration.CreateSeparatorMenuItem());
            }
          

            // Saving is deferred through a delegate. SaveConfiguration expects exactly profile and
            // call data, in this order.
            FinalizeFrameConfiguration(context,
                new FinalizationDelegate(SaveConfiguration), new string[] { context.CurrentTargetProfile, context.CurrentCallDataValue },
                out bNeedRestart);
        }

        /// <summary>
        /// Save the menu configuration to the current target profile.
        /// </summary>
        /// <param name="finalizationData">context data: Current target profile (string) and current call data (string)</param>
        /// <param name="bNeedRestart">(Output) restart after save?</param>
        private void SaveConfiguration(object finalizationData, out bool bNeedRestart)
        {
            string[] sa = finalizationData as string[];
            // Rejects anything but the two-string array built by CreateTarget and DeleteTarget.
            if (sa == null || sa.Length != 2)
            {
                throw new ArgumentException("finalizationData");
            }
            Debug.Assert(s_cache != null);

            s_cache.SaveMenuConfiguration(sa[0], sa[1]);
            // This delegate always reports that a restart is needed.
            bNeedRestart = true;
        }

        /// <summary>
        /// Overwrites the item by creating it again on the current target profile.
        /// </summary>
        /// <param name="context">Installation context</param>
        /// <param name="bNeedRestart">(Output) Showing if a restart of ELREVIA Development System is necessary or not.</param>
        public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            Debug.Assert(s_cache != null);

            IMenuConfiguration menuConfiguration = s_cache.LoadMenuConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);
            IPopupMenuItem popupItem = (InsertionPath2 != null ? FindPopupMenuItem(menuConfiguration, InsertionPath2) : FindPopupMenuItem(menuConfiguration, this.InsertionPath));
            int nPos = (popupItem != null ? FindCommandMenuItem(popupItem.Items, CommandGuid) : -1);
            if (nPos >= 0)
            {
                popupItem.Items.RemoveAt(nPos);
            }
            CreateTarget(context, out bNeedRestart);
        }

        /// <summary>
        /// Deletes the item on the current target profile.
        /// </summary>
        /// <param name="context">Installation context</param>
        /// <param name="bNeedRestart">(Output) Showing if a restart of ELREVIA Development System is necessary or not.</param>
        public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            Debug.Assert(s_cache != null);

            IMenuConfiguration menuConfiguration = s_cache.LoadMenuConfiguration(context.CurrentTargetProfile, context.CurrentCallDataValue);

            IPopupMenuItem popupItem;

            // Uses the same path choice as CreateTarget but never creates popups, so a missing
            // path means there is nothing to remove.
            if (InsertionPath2 != null)
            {
                popupItem = FindPopupMenuItem(menuConfiguration, InsertionPath2);
            }
            else
            {
                popupItem = FindPopupMenuItem(menuConfiguration, this.InsertionPath);
            }

            // Returning before FinalizeFrameConfiguration leaves the stored configuration unsaved
            // and asks for no restart.
            if (popupItem == null)
            {
                // Nothing found
                bNeedRestart = false;
                return;
            }

            // Only the first command with this guid directly in the found popup is removed.
            int nPos = FindCommandMenuItem(popupItem.Items, CommandGuid);
            if (nPos < 0)
            {
                // Nothing found
                bNeedRestart = false;
                return;
            }

            popupItem.Items.RemoveAt(nPos);

            FinalizeFrameConfiguration(context,
                new FinalizationDelegate(SaveConfiguration), new string[] { context.CurrentTargetProfile, context.CurrentCallDataValue },
                out bNeedRestart);
        }

        /// <summary>
        /// Creates a path of menu items that lead to a menu item that is filled with a localized name. Might not be used since the constructor
        /// with the new version of InsertionPath is used instead.
        /// </summary>
        /// <param name="menuConfiguration">The <see cref="IMenuConfiguration"/></param>
        /// <param name="lstInsertionPath">The path that has to be built if not already found</param>
        /// <returns>The new menu item or the already existing menu item that is searched for</returns>
        private static IPopupMenuItem CreatePopupMenuItem(IMenuConfiguration menuConfiguration, ILocalizedString lstInsertionPath)
        {
            Debug.Assert(menuConfiguration != null);
            Debug.Assert(lstInsertionPath != null);

            IPopupMenuItem popupItem = null;

            // Grows the prefix one level at a time until a prefix is not found, and the last found
            // popup becomes the parent of the rest. Callers use this only after the full-path
            // lookup failed, because if every prefix matched, the loop would never reach its
            // break.
            for (int nNumberOfPathPartsToConsider = 1; ; nNumberOfPathPartsToConsider++)
            {
                IPopupMenuItem tmpPopupItem = FindPopupMenuItem(menuConfiguration, lstInsertionPath, nNumberOfPathPartsToConsider);
                if (tmpPopupItem != null)
                {
                    popupItem = tmpPopupItem;
                }
                else
                {
                    // Example: for "File::Export::Archive" with only "File" found, this is reached
                    // with 2 parts, so "Export" and "Archive" are created, each inside the
                    // previous one.
                    string[] sa = Split(lstInsertionPath.NeutralString);
                    for (int i = nNumberOfPathPartsToConsider - 1; i < sa.Length; i++)
                    {
                        // New popups are named from the neutral string. A localized name is added
                        // only for a culture whose path has a part at the same index.
                        tmpPopupItem = menuConfiguration.CreatePopupMenuItem(sa[i]);
                        foreach (CultureInfo ci in lstInsertionPath.DefinedCultures)
                        {
                            string[] sb = Split(lstInsertionPath.GetLocalizedString(ci));
                            if (sb != null && i < sb.Length)
                            {
                                tmpPopupItem.LocalizedNames[ci] = sb[i];
                            }
                        }
                        if (popupItem == null)
                        {
                            // With no found prefix, the first new popup goes to the top level.
                            // This string form has no insertion positions, so every new popup is
                            // appended.
                            menuConfiguration.Items.Add(tmpPopupItem);
                        }
                        else
                        {
                            popupItem.Items.Add(tmpPopupItem);
                        }
                        popupItem = tmpPopupItem;
                    }
                    break;
                }
            }

            return popupItem;
        }

        /// <summary>
        /// Creates a path of menu items that lead to a menu item that is filled with a localized name. It takes the new <see cref="IInsertionPath"/> as input.
        /// </summary>
        /// <param name="menuConfiguration">The <see cref="IMenuConfiguration"/></param>
        /// <param name="insertionPath">The path that has to be built if not already found</param>
        /// <returns></returns>
        private static IPopupMenuItem CreatePopupMenuItem(IMenuConfiguration menuConfiguration, IInsertionPath insertionPath)
        {
            Debug.Assert(menuConfiguration != null);
            Debug.Assert(insertionPath != null);

            IPopupMenuItem popupItem = null;

            // Same prefix-growing search as the string version, with the same precondition.
            // Example: for Tools, Export, Archive with only Tools present, 2 parts fail, and
            // Export and Archive are added.
            for (int nNumberOfPathPartsToConsider = 1; ; nNumberOfPathPartsToConsider++)
            {
                IPopupMenuItem tmpPopupItem = FindPopupMenuItem(menuConfiguration, insertionPath, nNumberOfPathPartsToConsider);
                if (tmpPopupItem != null)
                {
                    popupItem = tmpPopupItem;
                }
                else
                {
                    for (int i = nNumberOfPathPartsToConsider - 1; i < insertionPath.Popups.Length; i++)
                    {
                        // The neutral name names the new popup, and each defined culture's name is
                        // copied as its localized name.
                        tmpPopupItem = menuConfiguration.CreatePopupMenuItem(insertionPath.Popups[i].Name.NeutralString);

                        //set localized name of the menu item
                        foreach (CultureInfo ci in insertionPath.Popups[i].Name.DefinedCultures)
                        {
                            tmpPopupItem.LocalizedNames[ci] = insertionPath.Popups[i].Name.GetLocalizedString(ci); 
                        }

                        if (popupItem == null)
                        {
                            // When not even the first popup of the path exists, the first new
                            // popup is placed among the top-level items.
                            AddPopupMenuItem(menuConfiguration, menuConfiguration.Items, tmpPopupItem, insertionPath.Popups[i].InsertionPosition);
                        }
                        else
                        {
                            AddPopupMenuItem(menuConfiguration, popupItem.Items, tmpPopupItem, insertionPath.Popups[i].InsertionPosition);
                        }

                        popupItem = tmpPopupItem;
                    }
                    break;
                }
            }

            return popupItem;
        }

        /// <summary>
        /// Adds the new path of menu items to the already existing <see cref="IMenuConfiguration"/> according to the
        /// information of where to insert the new menu item
        /// </summary>
        /// <param name="menuConfiguration">The <see cref="IMenuConfiguration"/></param>
        /// <param name="itemList"></param>
        /// <param name="item"></param>
        /// <param name="position"></param>
        private static void AddPopupMenuItem(IMenuConfiguration menuConfiguration, IList<IMenuItemBase> itemList, IPopupMenuItem item, IPopupInsertionPosition position)
        {
            Debug.Assert(menuConfiguration != null);
            Debug.Assert(itemList != null);
            Debug.Assert(item != null);
            Debug.Assert(position != null);

            int nPosition;
            // Same fallbacks as the command placement: a missing Before anchor gives 0, and a
            // missing After anchor gives the end.
            switch (position.Where)
            {
                case Where.First:
                    nPosition = 0;
                    break;

                case Where.Last:
                    nPosition = itemList.Count;
                    break;
                case Where.Before:
                    // A non-empty guid anchors to a command. Otherwise, or when that command is
                    // not found, the anchor is the sibling popup matched by PopupName.
                    if (position.CommandGuid != Guid.Empty)
                    {
                        nPosition = FindCommandMenuItem(itemList, position.CommandGuid);
                        if (nPosition < 0 && position.PopupName != null)
                            nPosition = FindPopupMenuItem(itemList, position.PopupName);
                    }
                    else
                    {
                        nPosition = FindPopupMenuItem(itemList, position.PopupName);
                    }
                    if (nPosition < 0)
                    {
                        nPosition = 0;
                    }
                    break;

                case Where.After:
                    if (position.CommandGuid != Guid.Empty)
                    {
                        nPosition = FindCommandMenuItem(itemList, position.CommandGuid);
                        if (nPosition < 0 && position.PopupName != null)
                            nPosition = FindPopupMenuItem(itemList, position.PopupName);
                    }
                    else
                    {
                        nPosition = FindPopupMenuItem(itemList, position.PopupName);
                    }
                    if (nPosition >= 0)
                    {
                        nPosition++;
                    }
                    else
                    {
                        nPosition = itemList.Count;
                    }
                    break;
                default:
                    nPosition = itemList.Count;
                    break;
            }
            itemList.Insert(nPosition, item);
        }

        /// <summary>
        /// Finds the path and the last element. It's useful because the new constructor also supports a merging of the new popup path into
        /// an already existing path if possible. Useful if  old version was used that could not deal with existing paths correctly.
        /// </summary>
        /// <param name="menuConfiguration">The <see cref="IMenuConfiguration"/></param>
        /// <param name="lstInsertionPath">The path that has to be built if not already found</param>
        /// <returns>The last menu item of the found path</returns>
        private static IPopupMenuItem FindPopupMenuItem(IMenuConfiguration menuConfiguration, ILocalizedString lstInsertionPath)
        {
            // Int32.MaxValue means no truncation, so the whole path is searched.
            return FindPopupMenuItem(menuConfiguration, lstInsertionPath, Int32.MaxValue);
        }

        /// <summary>
        /// Finds the path and the last element. Is useful because the new constructor also supports a merging of the new popup path into
        /// an already existing path if possible
        /// </summary>
        /// <param name="menuConfiguration">The <see cref="IMenuConfiguration"/></param>
        /// <param name="insertionPath">The path that has to be built if not already found</param>
        /// <returns>The last menu item of the found path</returns>
        private static IPopupMenuItem FindPopupMenuItem(IMenuConfiguration menuConfiguration, IInsertionPath insertionPath)
        {
            return FindPopupMenuItem(menuConfiguration, insertionPath, Int32.MaxValue);
        }

        /// <summary>
        /// Finds the path and the last element. It's useful because the new constructor also supports a merging of the new popup path into
        /// an already existing path if possible. Useful if  old version was used that could not deal with existing paths correctly.
        /// </summary>
        /// <param name="menuConfiguration">The <see cref="IMenuConfiguration"/></param>
        /// <param name="lstInsertionPath">The path that has to be built if not already found</param>
        /// <param name="nNumberOfPathPartsToConsider">The integer that determines the number of the menu hierarchy levels</param>
        /// <returns>The last menu item of the found path</returns>
        private static IPopupMenuItem FindPopupMenuItem(IMenuConfiguration menuConfiguration, ILocalizedString lstInsertionPath, int nNumberOfPathPartsToConsider)
        {
            Debug.Assert(menuConfiguration != null);
            Debug.Assert(lstInsertionPath != null);

            // Pass 0 tries the neutral path, then there is one pass per defined culture, and the
            // first language whose path matches wins. A path that mixes neutral and localized
            // parts is not matched.
            for (int nCulture = 0; nCulture < lstInsertionPath.DefinedCultures.Length + 1; nCulture++)
            {
                string st;
                if (nCulture == 0)
                {
                    st = lstInsertionPath.NeutralString;
                }
                else
                {
                    st = lstInsertionPath.GetLocalizedString(lstInsertionPath.DefinedCultures[nCulture - 1]);
                }

                // split to get names of every menu item
                string[] sa = Split(st);
                if (sa.Length > nNumberOfPathPartsToConsider)
                {
                    // Truncates to the prefix being probed: "File::Export::Archive" with 2 gives
                    // File and Export.
                    Array.Resize<string>(ref sa, nNumberOfPathPartsToConsider);
                }

                // search
                IPopupMenuItem popupItem = menuConfiguration.FindPopupMenuItem(null, sa);

                if (popupItem != null)
                {
                    return popupItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the path and the last element based on the new <see cref="IInsertionPath "/>. Is useful because the new constructor also 
        /// supports a merging of the new popup path into an already existing path if possible.
        /// </summary>
        /// <param name="menuConfiguration">The <see cref="IMenuConfiguration"/></param>
        /// <param name="insertionPath">The path that has to be built if not already found</param>
        /// <param name="nNumberOfPathPartsToConsider"> The integer that determines the number of the menu hierarchy levels</param>
        /// <returns>The last menu item of the found path</returns>
        private static IPopupMenuItem FindPopupMenuItem(IMenuConfiguration menuConfiguration, IInsertionPath insertionPath, int nNumberOfPathPartsToConsider)
        {
            Debug.Assert(menuConfiguration != null);
            Debug.Assert(insertionPath != null);


            //stores the kind of every data entry of array insertionPath. that means for every popup which cultures are defined
			Dictionary<CultureInfo, object> dictionaryOfDefinedCultures = new Dictionary<CultureInfo, object>();

			// The dictionary serves only as a set, collecting every culture defined on any popup
			// so each one is tried once.
			foreach (IPopup popup in insertionPath.Popups)
			{
				foreach (CultureInfo ci in popup.Name.DefinedCultures)
				{
					dictionaryOfDefinedCultures[ci] = null;
				}
			}

            List<CultureInfo> definedCultureList = new List<CultureInfo>(dictionaryOfDefinedCultures.Keys);

            for (int nCulture = 0; nCulture < definedCultureList.Count + 1; nCulture++)
            {
                string[] sa;
                if (nCulture == 0)
                {
                    sa = Array.ConvertAll<IPopup, string>(insertionPath.Popups, (IPopup popup) =>
                        {
                            return popup.Name.NeutralString;
                        });
                }
                else
                {
                    // The path is searched in one language at a time, and a culture is tried even
                    // if only some popups define it.
                    sa = Array.ConvertAll<IPopup, string>(insertionPath.Popups, (IPopup popup) =>
                        {
                            return popup.Name.GetLocalizedString(definedCultureList[nCulture - 1]);
                        });

                }
                if (sa.Length > nNumberOfPathPartsToConsider)
                {
                    Array.Resize<string>(ref sa, nNumberOfPathPartsToConsider);
                }

                // search
                IPopupMenuItem popupItem = menuConfiguration.FindPopupMenuItem(null, sa);

                if (popupItem != null)
                {
                    return popupItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches all items of a <see cref="IMenuConfiguration"/> for the name given in the ILocalizedString-input field
        /// </summary>
        /// <param name="itemList">The menu configuration in which to search</param>
        /// <param name="lstName">The popup that needs to be found</param>
        /// <returns>Integer that describes the position of the popup in the menu configuration list</returns>
        private static int FindPopupMenuItem(IList<IMenuItemBase> itemList, ILocalizedString lstName)
        {
            Debug.Assert(itemList != null);
            Debug.Assert(lstName != null);

            // Returns the index of the first popup whose default name equals the neutral name, or
            // whose localized name equals the same culture's name, ignoring '&'. Non-popup items
            // are skipped, and -1 means no match.
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i] is IPopupMenuItem)
                {
                    IPopupMenuItem menuItem = (IPopupMenuItem)itemList[i];

                    if (StringEqualsIgnoreAmpersands(menuItem.DefaultName, lstName.NeutralString) == true)
                    {
                        return i;
                    }

                    foreach (CultureInfo ci in lstName.DefinedCultures)
                    {
                        string st;
                        if (menuItem.LocalizedNames.TryGetValue(ci, out st) && StringEqualsIgnoreAmpersands(st, lstName.GetLocalizedString(ci)))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Compares two strings disregarding '&'
        /// </summary>
        /// <param name="st1"></param>
        /// <param name="st2"></param>
        /// <returns>True if the two strings are the same. Otherwise False.</returns>
        private static bool StringEqualsIgnoreAmpersands(string st1, string st2)
        {
            // Two nulls are equal. A null and a non-null string are not.
            if (st1 == null || st2 == null)
            {
                return st1 == st2;
            }
            // '&' marks the access key in menu text, so "&File" equals "File". Every ampersand is
            // removed, including a doubled one.
            return st1.Replace("&", "") == st2.Replace("&", "");
        }

        /// <summary>
        /// Searches all the items of the <see cref="IList IList"/>
        /// </summary>
        /// <param name="itemList"></param>
        /// <param name="commandGuid"></param>
        /// <returns>Integer that describes the position of the found <see cref="ICommandMenuItem"/></returns>
        private static int FindCommandMenuItem(IList<IMenuItemBase> itemList, Guid commandGuid)
        {
            Debug.Assert(itemList != null);

            for (int i = 0; i < itemList.Count; i++)
            {
                // The first match wins. Only this level is searched; child popups are not.
                if (itemList[i] is ICommandMenuItem && ((ICommandMenuItem)itemList[i]).CommandGuid == commandGuid)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Checks whether writing the menu configuration of the current target profile needs elevated rights.
        /// </summary>
        /// <param name="context">Installation context</param>
        /// <returns>True if the menu configuration file cannot be written or its location is unknown. Otherwise False.</returns>
        public override bool RequiresElevation(IPackageInstallationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            Debug.Assert(s_cache != null);

            // Without IFrameConfiguration2 the file location cannot be queried, so elevation is
            // assumed.
            IFrameConfiguration2 frameConfiguration = s_cache.FrameConfiguration as IFrameConfiguration2;
            if (frameConfiguration == null)
            {
                return true;
            }

            string sFilePath = frameConfiguration.GetMenuConfigurationFilePath(context.CurrentTargetProfile, context.CurrentCallDataValue);
            // A null path counts as not needing elevation. Only a known path without write access
            // returns true.
            if (sFilePath != null && !Common.WriteAccess(sFilePath))
            {
                return true;
            }
            return false;
        }
        #endregion
        
        #region Private methods
        private static readonly string[] SEPARATOR = new string[] { "::" };
        private static string[] Split(string st)
        {
            if (st != null)
            {
                // Empty parts are dropped, so "File::::Export" and "::File::Export" both give File
                // and Export. A null string gives an empty array.
                return st.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            }
                return new string[0];
        }
        #endregion
    }
}
