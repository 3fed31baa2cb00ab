/*
 * Generates a hex file for the active application as the batch command project
 * generatehexfileactiveapp. It takes no arguments and always works on
 * BuildCommandHelper.ActiveApplicationGuid. Whether it is enabled depends on that application's
 * target settings, read through BuildCommandHelper.TargetSettings.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{A5283C89-09B8-4e4b-A920-CC80F1F2ADB8}")]
    public class GenerateHexFileForActiveApplicationCommand : IStandardCommand
    {
        #region Private variables

        static readonly string[] BATCH_COMMAND = { "project", "generatehexfileactiveapp" };

        #endregion

        #region IToolBarElement Member
        public void AddedToUI()
        {
        }
        public void RemovedFromUI()
        {
        }

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        #endregion

        #region IStandardCommand Member

        public string ToolTipText
        {
            get { return Name; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GenerateHexFileForActiveApplication_Description"); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GenerateHexFileForActiveApplication_Name");
            }
        }

        public bool Enabled
        {
            get
            {
                // Three conditions must all hold: an active application, settings for it, and the
                // hex-file setting set to true.
                if (BuildCommandHelper.ActiveApplicationGuid == Guid.Empty)
                    return false;

                ITargetSettings settings = BuildCommandHelper.TargetSettings(BuildCommandHelper.ActiveApplicationGuid);
                // Missing settings disable the command. When settings exist,
                // CGConstants.TRG_HEXFILE is read with false as the default, so an unset value
                // also disables it.
                if (settings == null)
                    return false;
                else
                    return settings.GetBoolValue(CGConstants.TRG_HEXFILE, false);
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // Any argument at all throws, reporting 0 as the allowed count.
            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
            }

            string name = BuildCommandHelper.ApplicationName;
            // The name is checked only in debug builds; the call below always uses the active
            // GUID, not the name.
            Debug.Assert(name != BuildCommandHelper.NoActiveApplication);
            BuildCommandHelper.GenerateHexFile(BuildCommandHelper.ActiveApplicationGuid);
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        public Guid Category
        {
            get { return BuildCommandCategory.Guid; }
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }
}
