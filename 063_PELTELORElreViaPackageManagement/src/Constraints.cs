/*
 * Validates a package model held by Manager.Package and records every problem as an error in the
 * shared Messages list. CheckContraints clears the messages and runs the unique-id checks. It then
 * walks the package, the target directory definitions and the component tree with its
 * dependencies, items and post-install actions. Most property checks go through
 * CheckMandatoryProperties, which uses reflection to read properties marked with the Mandatory
 * attribute and tests each one by the check type named there. When a TreeView is supplied, each
 * error is extended with the text of the tree node whose Tag is the offending object, so the user
 * can locate it.
 */
#region Using Directives

using PELTELOR.ElreVia.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Messages;

#endregion

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// CheckContraints ignores the return values of the private checks and decides validity solely
    /// from the error count in Messages.
    /// </summary>
    class Constraints
    {
        #region fields

        /// <summary>
        /// The tree whose node Tags are searched to label errors; it is null when the parameterless
        /// constructor was used, and then messages carry no node text.
        /// </summary>
        TreeView _tree;

        #endregion

        #region constructor/destructor

        /// <summary>
        /// Leaves the tree null, so CreateMessage returns error texts unchanged.
        /// </summary>
        public Constraints()
        {

        }

        public Constraints(TreeView tree)
        {
            _tree = tree;
        }

        #endregion

        #region public methodes

        /// <summary>
        /// Runs all checks and returns true only when no error message was recorded;
        /// bShowValidMessage adds an information entry for a valid package. The messages are shown
        /// in every case, valid or not.
        /// </summary>
        public bool CheckContraints(bool bShowValidMessage)
        {
            bool isValid = false;
            // Clearing first is needed because validity is decided from the error count, which
            // would otherwise include errors left from an earlier run.
            Messages.Clear();

            CheckUniqueStringIdConstraint();
            
            CheckUniqueIdConstraint();

            CheckPackageContraints();

            CheckTargetDirectoryDefinitionContraints();
            
            // Starts the recursive walk at the top-level components; child components are handled
            // inside that walk.
            CheckComponentContraints(Manager.Package.Components);
            
            // Counts errors from all checks above, including those that CheckMandatoryProperties
            // adds directly for missing localized files.
            if (Messages.ErrorMessagesCount == 0)
            {
                if (bShowValidMessage)
                    Messages.AddMessage(Severity.Information, Properties.Resources.ValidPackage);

                isValid = true;
            }
            Messages.ShowMessages();

            return isValid;
        }

        #endregion

        #region private methodes

        /// <summary>
        /// Unique string id constraint
        /// Each string id that be used in the package must be unique.
        /// </summary>
        /// <returns>true Success, false otherwise</returns>
        private bool CheckUniqueStringIdConstraint()
        {
            bool isValid = false;
            // Ids from the file table and the string table are checked together as one list.
            var idList = Manager.Package.FileTable.GetIdList().ToList();
            idList.AddRange(Manager.Package.StringTable.GetIdList().ToList());
            string msg = null;
            // Manager.CheckDuplicateStringId decides the result and supplies the message text
            // through msg.
            isValid = Manager.CheckDuplicateStringId(idList, out msg);

            // An error is recorded only when the call reported true and also returned a non-empty
            // message.
            if (isValid && !string.IsNullOrEmpty(msg))
            {
                Messages.AddMessage(Severity.Error, msg);
            }

            return isValid;
        }

        /// <summary>
        /// Walks the component tree depth first: each component's mandatory properties,
        /// dependencies, items and post-install actions are checked before its children. Components
        /// are cast to the concrete Component type for the property and post-install checks. The
        /// result is always true; failures are recorded only as messages.
        /// </summary>
        private bool CheckComponentContraints(IComponent[] components)
        {
            bool valid = true;

            if (components != null && components.Length > 0)
            {
                for (int i = 0; i < components.Length; i++)
                {
                    IComponent com = components[i];

                    CheckMandatoryProperties((Component)com, null, null);

                    CheckDependencyContraints(com.Dependencies);

                    CheckItemsConstraints(com.Items);

                    CheckPostInstallActionsConstraints(((Component)com).PostInstallActions);

                    if (com.ChildComponents != null && com.ChildComponents.Length > 0)
                    {
                        CheckComponentContraints(com.ChildComponents);
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Checks each item by its concrete kind and records at most one extra item-level error per
        /// item after the kind-specific branch; mandatory-property failures are reported separately
        /// inside CheckMandatoryProperties. Always returns true.
        /// </summary>
        private bool CheckItemsConstraints(IItem[] items)
        {
            bool valid = true;
            string msg = null;

            if (items != null)
            {
                foreach (IItem item in items)
                {
                    if (item is AddMenuCommandItem)
                    {
                        // The item kind name is used as the parent label in messages about the
                        // item's own properties.
                        CheckMandatoryProperties(item, item.Kind.ToString(), null);

                        // Failures in the insertion path are labelled with the popup resource text
                        // and attributed to the item's tree node when the path has no node of its
                        // own.
                        CheckMandatoryProperties(((AddMenuCommandItem)item).InsertionPath2, Properties.Resources.InsertionPath2Popup, item);
                        if (((AddMenuCommandItem)item).InsertionPath2.Popups != null)
                        {
                            foreach (IPopup pop in ((AddMenuCommandItem)item).InsertionPath2.Popups)
                            {
                                var popup = (Popup)pop;
                                CheckMandatoryProperties(popup, null, item);
                                if (popup.InsertionPosition != null)
                                {

                                    // A popup placed in front of or after something needs an
                                    // anchor, either a command GUID or a popup name; with neither,
                                    // the popup message is set.
                                    if ((popup.InsertionPosition.Where == Where.InFrontOf) || (popup.InsertionPosition.Where == Where.After))
                                    {
                                        if (popup.InsertionPosition.CommandGuid == Guid.Empty && popup.InsertionPosition.PopupName == null)
                                        {
                                            msg = Properties.Resources.AddMenuCommandPopupNoCommandOrName;
                                        }
                                    }
                                }
                            }
                        }
 
                        // Here valid means the insertion position is relative (After or InFrontOf)
                        // yet has no command GUID; for example, Where After with Guid.Empty sets
                        // the no-GUID message. It is then set back to true, so this branch does
                        // not affect the value returned.
                        valid = ((((AddMenuCommandItem)item).InsertionPosition.CommandGuid == Guid.Empty) && ((((AddMenuCommandItem)item).InsertionPosition.Where == Where.After) || (((AddMenuCommandItem)item).InsertionPosition.Where == Where.InFrontOf)));
                        
                        if (valid)
                        { 
                            msg = string.Format(Properties.Resources.ConstraintsNoGuid, Properties.Resources.AddMenuCommandInsertionPosition);
                        }
                        valid = true;
                    }
                    else if (item is AddToolbarCommandItem)
                    {
                        CheckMandatoryProperties(item, item.Kind.ToString(), null);
                        
                        valid = ((((AddToolbarCommandItem)item).InsertionPosition.CommandGuid == Guid.Empty) && ((((AddToolbarCommandItem)item).InsertionPosition.Where == Where.After) || (((AddToolbarCommandItem)item).InsertionPosition.Where == Where.InFrontOf)));
                        
                        if (valid)
                        {
                            msg = string.Format(Properties.Resources.ConstraintsNoGuid, Properties.Resources.AddToolbarCommandInsertionPosition);
                        }
                        valid = true;
                    }
                    else if (item is IExternalCallItem)
                    {
                        // Installation and uninstallation are optional, but when present their
                        // process info and its environment variable list go through the mandatory
                        // checks; if that list is an array, each element is checked.
                        if (((IExternalCallItem)item).Installation != null)
                        {
                            valid = CheckMandatoryProperties(((IExternalCallItem)item).Installation, Properties.Resources.ExternalCallInstallation, null);
                            // The cast to ProcessInfo requires the installation object to be that
                            // concrete type; any other type throws InvalidCastException.
                            if (((ProcessInfo)((IExternalCallItem)item).Installation).EnvironmentVariablesList != null)
                            {
                                valid = CheckMandatoryProperties(((ProcessInfo)((IExternalCallItem)item).Installation).EnvironmentVariablesList, Properties.Resources.InstallationEnvironmentVariable, null);
                            }
                        }
                        if (((IExternalCallItem)item).Uninstallation != null)
                        {
                            valid = CheckMandatoryProperties(((IExternalCallItem)item).Uninstallation, Properties.Resources.ExternalCallUninstallation, null);
                            if (((ProcessInfo)((IExternalCallItem)item).Uninstallation).EnvironmentVariablesList != null)
                            {
                                valid = CheckMandatoryProperties(((ProcessInfo)((IExternalCallItem)item).Uninstallation).EnvironmentVariablesList, Properties.Resources.UninstallationEnvironmentVariable, null);
                            }
                        }
                    }
                    else if (item is IPlugInItem)
                    {
                        // Plug-in items are cast to IFileBasedItem to reach their path; assembly
                        // references are checked only when a path is set, using its extracted
                        // local path.
                        if (((IFileBasedItem)item).Path != null)
                        {
                            Common.CheckAssemblyReferences(item, ((IFileBasedItem)item).Path.ExtractedLocalPath, false, false);
                        }
                        valid = CheckMandatoryProperties(item, item.Kind.ToString(), null);
                    }
                    else
                    {
                        valid = CheckMandatoryProperties(item, item.Kind.ToString(), null);
                    }
              
                    // The item-level message is reported once per item and cleared so it does not
                    // carry over to the next item.
                    if(!string.IsNullOrEmpty(msg))
                    {
                        Messages.AddMessage(Severity.Error, CreateMessage(msg, item, null));
                        msg = null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks every post-install action's mandatory properties; an open-project action must
        /// also either have no file item id or refer to a file item that its component can find.
        /// Always returns true.
        /// </summary>
        private bool CheckPostInstallActionsConstraints(IPostInstallAction[] actions)
        {
            string msg = null;
            if (actions != null)
            {
                foreach (IPostInstallAction action in actions)
                {
                    if (action is OpenProjectPostInstallAction)
                    {
                        CheckMandatoryProperties(action, action.Kind.ToString(), null);
                        var projAction = (OpenProjectPostInstallAction)action;
                        bool valid = false;
                        // A null FileItemId counts as valid; a set id fails when the action has no
                        // component or FindFileItem returns null, for example id 7 with no file
                        // item 7.
                        if (projAction.FileItemId != null)
                        {
                            if (projAction.Component != null)
                            {
                                if ((projAction.Component.FindFileItem((int)projAction.FileItemId)) != null)
                                {
                                    valid = true;
                                }
                            }
                        }
                        else
                        {
                            valid = true;
                        }
                        if (!valid)
                        {
                            // The message names the action's runtime type.
                            msg = string.Format(Properties.Resources.ConstraintsNoValidFileItemId, action.GetType().Name);
                        }
                    }
                    else
                    {
                        CheckMandatoryProperties(action, action.Kind.ToString(), null);
                    }

                    if (!string.IsNullOrEmpty(msg))
                    {
                        Messages.AddMessage(Severity.Error, CreateMessage(msg, action, null));
                        msg = null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks dependencies by kind through their concrete classes; for an external dependency
        /// only its ExternalCode object is checked, labelled with the ExternalDependency type name.
        /// Dependencies of other kinds are skipped. Always returns true.
        /// </summary>
        private bool CheckDependencyContraints(IDependency[] dependencies)
        {
            bool valid = true;

            if (dependencies != null)
            {
                foreach (IDependency dependency in dependencies)
                {
                    if (dependency is IMinimumPlugInVersionDependency)
                    {
                        CheckMandatoryProperties((MinimumPlugInVersionDependency)dependency, null, null);
                    }
                    else if (dependency is IMinimumProfileDependency)
                    {
                        CheckMandatoryProperties((MinimumProfileDependency)dependency, null, null);
                    }
                    else if (dependency is IExternalDependency)
                    {
                        ExternalDependency externalDependency = (ExternalDependency)dependency;
                        
                        CheckMandatoryProperties(((ExternalDependency)dependency).ExternalCode, typeof(ExternalDependency).Name, null);
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Checks each target directory definition of the package for its mandatory properties;
        /// returns true regardless of the outcome.
        /// </summary>
        private bool CheckTargetDirectoryDefinitionContraints()
        {
            bool valid = true;
            ITargetDirectoryDefinition[] targetDirectoryDefinitions = Manager.Package.GetTargetDirectoryDefinitions();
            if (targetDirectoryDefinitions != null && targetDirectoryDefinitions.Count() > 0)
            {
                for (int i = 0; i < targetDirectoryDefinitions.Count(); i++)
                {
                    ITargetDirectoryDefinition targetDirectoryDefinition = targetDirectoryDefinitions[i];
                    CheckMandatoryProperties((TargetDirectoryDefinition)targetDirectoryDefinition, null, null);
                }
            }
            return valid;
        }

        private void ShowMessage(string message)
        {
        }


        /// <summary>
        /// Reflects over the public instance properties of objectToCheck and tests each one that
        /// carries Mandatory attributes according to their check type, adding an error per failed
        /// check. An array is not inspected itself: each element is checked recursively with the
        /// same labels. stParent replaces the type name in messages, and parent is the fallback for
        /// locating a tree node. The returned flag reflects only the last String, Guid,
        /// Enumeration, Object, Path or Version check run; for an array it is true. objectToCheck
        /// must not be null, as GetType is called on it.
        /// </summary>
        private bool CheckMandatoryProperties(object objectToCheck, string stParent, object parent)
        {
            bool valid = true;
            string msg = null;

            if (objectToCheck is System.Array)
            {
                foreach (object obj in ((System.Array)(objectToCheck)))
                {
                    CheckMandatoryProperties(obj, stParent, parent);
                }
            }
            else
            {
                PropertyInfo[] props = objectToCheck.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

                // Properties are visited in name order, which fixes the order of the resulting
                // messages; the attribute array read below decides which ones are actually
                // checked.
                foreach (PropertyInfo prop in props.ToList().Where(p => p.GetCustomAttributes(typeof(Mandatory), true) != null).OrderBy(t => t.Name))
                {
                    string objectName = null;

                    object[] customAttributes = prop.GetCustomAttributes(typeof(Mandatory), true);

                    object[] displayNameAttributes = prop.GetCustomAttributes(typeof(LocalizedDisplayNameAttribute), true);

                    // A single localized display name is preferred for the message; otherwise the
                    // property name is used.
                    if (displayNameAttributes != null && displayNameAttributes.Length == 1)
                    {
                        objectName = ((LocalizedDisplayNameAttribute)displayNameAttributes[0]).DisplayName;
                    }
                    else
                    {
                        objectName = prop.Name;
                    }

                    if (customAttributes != null && customAttributes.Length > 0)
                    {
                        // The value is read once and shared by all Mandatory attributes of the
                        // property.
                        object value = prop.GetValue(objectToCheck, null);
                        for (int i = 0; i < customAttributes.Length; i++)
                        {
                            if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.String)
                            {
                                // Null is treated as empty, so a missing string fails the same way
                                // as an empty one.
                                if (value == null)
                                    value = string.Empty;

                                valid = !string.IsNullOrEmpty(value.ToString());

                                if (!valid)
                                {
                                    msg = string.Format(Properties.Resources.ConstraintsNoSingleAttribute, stParent != null ? stParent : objectToCheck.GetType().Name, objectName, objectName);
                                }
                                else if (value is ILocalizedString && value.ToString().StartsWith("$") && !Manager.Package.StringTable.GetIdList().Contains(value.ToString().Substring(1)))
                                {
                                    // A localized string written as "$title" is a reference into
                                    // the string table; the id "title" must be defined there, or
                                    // this error is raised.
                                    msg = string.Format(Properties.Resources.ContraintsReferenceNotDefinedInStringTable, value.ToString().Substring(1));
                                }
                            }
                            else if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.Guid)
                            {
                                // The value is unboxed as Guid, so the property must hold a Guid;
                                // an empty GUID fails.
                                valid = ((Guid)value) != Guid.Empty;

                                if (!valid)
                                {
                                    msg = string.Format(Properties.Resources.ConstraintsNoSingleAttribute, stParent != null ? stParent : objectToCheck.GetType().Name, objectName, objectName);
                                }
                            }
                            else if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.Enumeration)
                            {
                                // The value must be an array with at least one element; null or an
                                // empty array fails.
                                valid = (System.Array)value != null && ((System.Array)value).Length > 0;

                                if (!valid)
                                {
                                    msg = string.Format(Properties.Resources.ConstraintsNoEnumeration, stParent != null ? stParent : objectToCheck.GetType().Name, objectName, objectName);
                                }
                            }
                            else if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.Object)
                            {
                                valid = value != null;

                                if (!valid)
                                {
                                    msg = string.Format(Properties.Resources.ConstraintsNoSingleAttribute, stParent != null ? stParent : objectToCheck.GetType().Name, objectName, objectName);
                                }

                            }
                            else if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.Path)
                            {
                                // A path passes only when it is set and its ArchivePath is
                                // non-empty.
                                valid = value != null && !string.IsNullOrEmpty(((IPath)value).ArchivePath);

                                if (!valid)
                                {
                                    msg = string.Format(Properties.Resources.ConstraintsNoPath, stParent != null ? stParent : objectToCheck.GetType().Name, objectName, objectName);
                                }
                            }
                            else if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.FileExists)
                            {
                                // A null value is not reported here, only a value that names a
                                // missing file; the file and directory checks set msg but never
                                // change valid.
                                if ((value != null))
                                {
                                    // Absolute paths are checked as given; relative ones are
                                    // resolved against the package base directory.
                                    if (System.IO.Path.IsPathRooted(value.ToString()))
                                    {
                                        if (!System.IO.File.Exists(value.ToString()))
                                        {
                                            msg = string.Format(Properties.Resources.ConstraintsFileNotExist, (new System.IO.FileInfo(value.ToString())).Name);
                                        }
                                    }
                                    else
                                    {
                                        if (value is ILocalizedPath)
                                        {
                                            string path = null;
                                            // A "$" prefix marks a file table id: every localized
                                            // file for that id, plus the neutral entry, must
                                            // exist.
                                            if (((ILocalizedPath)value).ToString().StartsWith("$"))
                                            {
                                                var pathId = ((ILocalizedPath)value).ToString().Substring(1);
                                                // Localizations are fetched before the id is known
                                                // to be in the file table; they are only used when
                                                // it is.
                                                Dictionary<System.Globalization.CultureInfo, string> dict = Manager.Package.FileTable.GetLocalizations(pathId);

                                                if (Manager.Package.FileTable.GetIdList().Contains(pathId))
                                                {
                                                    var neutralPath = Manager.Package.FileTable.GetNeutralString(pathId);
                                                    // The neutral path is added under a NeutralCulture
                                                    // key so it is checked along with the localized
                                                    // files, unless the dictionary already holds such a
                                                    // key.
                                                    if (!dict.ContainsKey(new NeutralCulture()))
                                                    {
                                                        dict.Add(new NeutralCulture(), neutralPath);
                                                    }
                                                    foreach (KeyValuePair<System.Globalization.CultureInfo, string> pair in dict)
                                                    {
                                                        path = System.IO.Path.Combine(Manager.Package.BaseDirectory, pair.Value);
                                                        
                                                        if (!System.IO.File.Exists(path))
                                                        {
                                                            // Each missing localized file gets its own error,
                                                            // added directly rather than through msg, so it
                                                            // carries no tree node text.
                                                            Messages.AddMessage(Severity.Error, string.Format(Properties.Resources.ConstraintsFileNotExist, (new System.IO.FileInfo(path)).Name));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    msg = string.Format(Properties.Resources.ContraintsReferenceNotDefinedInFileTable, pathId);
                                                }
                                            }
                                            else
                                            {
                                                // A plain localized path is taken relative to the
                                                // base directory.
                                                path = System.IO.Path.Combine(Manager.Package.BaseDirectory, ((ILocalizedPath)value).ToString());
                                                if (!System.IO.File.Exists(path))
                                                {
                                                    msg = string.Format(Properties.Resources.ConstraintsFileNotExist, (new System.IO.FileInfo(path)).Name);
                                                }
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(value.ToString()))
                                        {
                                            // Forward slashes become backslashes before combining;
                                            // for example "img/a.png" is checked as the base
                                            // directory joined with "img\a.png".
                                            string path = System.IO.Path.Combine(Manager.Package.BaseDirectory, value.ToString().Replace("/", "\\"));
                                            if (!System.IO.File.Exists(path))
                                            {
                                                msg = string.Format(Properties.Resources.ConstraintsFileNotExist, (new System.IO.FileInfo(path)).Name);
                                            }
                                        }
                                    }
                                }

                            }
                            else if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.DirectoryExits)
                            {
                                if ((value != null))
                                {
                                    if (System.IO.Path.IsPathRooted(value.ToString()))
                                    {
                                        if (!System.IO.Directory.Exists(value.ToString()))
                                        {
                                            // Only the last segment of the path appears in the
                                            // message, through FileInfo.Name.
                                            msg = string.Format(Properties.Resources.ConstraintsDirectoryNotExist, (new System.IO.FileInfo(value.ToString())).Name);
                                        }
                                    }
                                    else
                                    {
                                        string path = System.IO.Path.Combine(Manager.Package.BaseDirectory, value.ToString().Replace("/", "\\"));
                                        if (!System.IO.Directory.Exists(path))
                                        {
                                            msg = string.Format(Properties.Resources.ConstraintsDirectoryNotExist, (new System.IO.FileInfo(path)).Name);
                                        }
                                    }
                                }

                            }
                            else if (((Mandatory)customAttributes[i]).Type == MandatoryCheckType.Version)
                            {
                                Version version;
                                // The value's text must parse as a Version, such as "1.2.3"; null
                                // or text like "1.x" fails. This message uses the type name, not
                                // stParent.
                                valid = value != null && Version.TryParse(value.ToString(), out version);

                                if (!valid)
                                {
                                    msg = string.Format(Properties.Resources.ConstraintsNoSingleAttribute, objectToCheck.GetType().Name, objectName, objectName);
                                }
                            }

                            // Reported after each attribute and then cleared, so every failed
                            // check yields its own error.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                Messages.AddMessage(Severity.Error, CreateMessage(msg, objectToCheck, parent));
                                msg = null;
                            }
                        }

                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Appends the text of the tree node that shows the object, falling back to the parent's
        /// node; the error text comes back unchanged when there is no tree or no node matches.
        /// </summary>
        private string CreateMessage(string error, object objectToCheck, object parent)
        {
            if (_tree != null)
            {
                string nodeText = GetNodeTextByTag(objectToCheck, _tree.Nodes);
                if (string.IsNullOrEmpty(nodeText) && parent != null)
                {
                    nodeText = GetNodeTextByTag(parent, _tree.Nodes);
                }
                if (string.IsNullOrEmpty(nodeText))
                {
                    return error;
                }
                else
                {
                    // For example, error "X missing" with node "Setup" becomes "X missing", a
                    // space, the Node resource text and ": 'Setup'".
                    return error + " " + Properties.Resources.Node + ": '" + nodeText + "'";
                }
            }
            else
            {
                return error;
            }
        }

        /// <summary>
        /// Searches the tree depth first in node order and returns the text of the first node whose
        /// Tag is the very same object (reference comparison), or null when none matches.
        /// </summary>
        private string GetNodeTextByTag(object objectToCheck, TreeNodeCollection nodes)
        {
            string treeNodeText = null;
            foreach (TreeNode tn in nodes)
            {
                if (tn != null && tn.Tag != null && tn.Tag == objectToCheck)
                {
                    return tn.Text;
                }
                if (tn.Nodes != null && tn.Nodes.Count > 0)
                {
                    treeNodeText = GetNodeTextByTag(objectToCheck, tn.Nodes);
                    if (!string.IsNullOrEmpty(treeNodeText))
                        return treeNodeText;
                }
            }
            return treeNodeText;
        }

        /// <summary>
        /// Only the Mandatory properties declared directly on the package are checked here;
        /// components and target directories are checked by their own methods.
        /// </summary>
        private bool CheckPackageContraints()
        {
            return CheckMandatoryProperties(Manager.Package, null, null);
        }

        /// <summary>
        /// Unique id constraint
        /// Each id that be used in the package must be unique.
        /// </summary>
        /// <returns>true Success, false otherwise</returns>
        private bool CheckUniqueIdConstraint()
        {
            // Component ids and target directory definition ids share one id space, so the same id
            // in both counts as a duplicate.
            bool valid = true;
            var idList = Manager.Package.GetComponentIdList();
            idList.AddRange(Manager.Package.GetTargetDirectoryDefinitionIds());
            // Grouping keeps each id that occurs more than once, listed once; ids 1, 2, 2, 5, 5
            // yield 2 and 5.
            var duplicateidlist = from i in idList
                                  group i by i into g
                                  where g.Count() > 1
                                  select g.Key;
         
            if (duplicateidlist != null && duplicateidlist.Count() > 0)
            {
                valid = false;
                System.Text.StringBuilder sb = new System.Text.StringBuilder(Properties.Resources.DuplicateIdInfoString);
                // With several duplicates each id is followed by ", " and the final separator is
                // removed, so duplicates 2 and 5 end the text with "2, 5".
                if(duplicateidlist.Count() == 1)
                    duplicateidlist.ToList().ForEach(p => sb.Append(p.ToString()));
                else
                {
                    duplicateidlist.ToList().ForEach(p => sb.Append(p.ToString() + ", "));
                    sb.Remove(sb.Length - 2, 2);
                }
               Messages.AddMessage(Severity.Error, sb.ToString());
            }
            return valid;
        }
        #endregion

    }
}
