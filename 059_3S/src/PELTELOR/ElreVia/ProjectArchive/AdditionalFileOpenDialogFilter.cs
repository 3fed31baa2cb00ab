/*
 * Offers .projectarchive files to the program's file-open dialog. It opens a chosen file by
 * running the command identified by GUID_EXTRACTARCHIVECOMMAND, with the file name as that
 * command's only argument.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using System.Windows.Forms;
using PELTELOR.ElreVia.FileCommands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.ProjectArchive.Properties;

namespace PELTELOR.ElreVia.ProjectArchive
{
    [TypeGuid("{CEB8A8E0-A210-42BE-9CDA-2F17D19BF5F9}")]
    public class AdditionalFileOpenDialogFilter : IAdditionalFileOpenDialogFilter
    {
        #region IAdditionalFileOpenDialogFilter Members

        public bool Enabled
        {
            get
            {
                return true;
            }
        }

        public string FileFilter
        {
            get
            {
                // The localized description comes before the bar, and the pattern after it decides
                // which files the dialog lists.
                return Resources.ProjectArchiveFileFilter + "|*.projectarchive";
            }
        }

        static readonly Guid GUID_EXTRACTARCHIVECOMMAND = new Guid("{82CFEC92-88B8-4c43-803D-839D2905E589}");
        public void Open(string fileName)
        {
            // If the command manager does not implement ICommandManager2, Open returns without
            // doing anything.
            if (SystemInstances.Engine.CommandManager is ICommandManager2)
            {
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_EXTRACTARCHIVECOMMAND, new string[]{fileName});
            }
        }
        #endregion
    }
}
