/*
 * Rebuilds one application as the batch command project rebuildactiveapp. It parses the same
 * optional --applicationGuid=GUID argument as the build command, then calls
 * BuildCommandHelper.ForceRebuildAll and BuildCommandHelper.Build for the same GUID. Without an
 * argument the active application is used. The command is enabled whenever an active application
 * is set, and it has no icon.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{50dc8f97-9e21-4b15-a504-ea2549ab61e0}")]
    [AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/Rebuild_application.htm")]
    public class RebuildActiveApplicationCommand : IStandardCommand
    {
        #region Private variables

        static readonly string[] BATCH_COMMAND = { "project", "rebuildactiveapp" };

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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RebuildActiveApplication_Description"); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RebuildActiveApplication_Name");
            }
        }

        public bool Enabled
        {
            get 
            { 
                return BuildCommandHelper.ActiveApplicationGuid != Guid.Empty; 
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // More than one argument throws before any parsing.
            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 1);
            }

            Guid appGuid;
            if (arguments.Length == 1)
            {
                // The prefix match is case-sensitive, and a single argument without it throws.
                // Invalid GUID text after the 18-character prefix makes Guid.Parse throw
                // FormatException.
                if (arguments[0].StartsWith("--applicationGuid="))
                {
                    appGuid = Guid.Parse(arguments[0].Substring("--applicationGuid=".Length));
                }
                else
                {
                    throw new BatchWrongArgumentTypeException(BATCH_COMMAND, 0, "--applicationGuid=GUID");
                }
            }
            else
            {
                // The active GUID is passed on unchecked to both helper calls below.
                appGuid = BuildCommandHelper.ActiveApplicationGuid;
            }

            // ForceRebuildAll comes before Build for the same GUID. This pair is what separates a
            // rebuild from BuildActiveApplicationCommand, which calls Build alone.
            BuildCommandHelper.ForceRebuildAll(appGuid);
            BuildCommandHelper.Build(appGuid);
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return null;  }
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
