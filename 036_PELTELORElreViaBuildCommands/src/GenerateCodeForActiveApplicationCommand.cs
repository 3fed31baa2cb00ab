/*
 * Generates code for one application as the batch command project generatecodeactiveapp.
 * ExecuteBatch accepts at most one argument, --applicationGuid=GUID, and otherwise falls back to
 * BuildCommandHelper.ActiveApplicationGuid. It then calls BuildCommandHelper.GenerateCode with
 * both boolean options false. The command is enabled only while an active application is set, and
 * it has no icon.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{095EB048-7E69-4a49-8C7C-3B3EFB494BC5}")]
    [AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/Generate_code_for_application.htm")]
    public class GenerateCodeForActiveApplicationCommand : IStandardCommand
    {
        #region Private variables

        static readonly string[] BATCH_COMMAND = new string[] { "project", "generatecodeactiveapp" };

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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GenerateCodeForActiveApplication_Description"); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GenerateCodeForActiveApplication_Name");
            }
        }

        public bool Enabled
        {
            get { return BuildCommandHelper.ActiveApplicationGuid != Guid.Empty; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // Two or more arguments throw; zero or one are handled below.
            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 1);
            }

            Guid appGuid;
            if (arguments.Length == 1)
            {
                // A single argument without this case-sensitive prefix throws
                // BatchWrongArgumentTypeException, naming position 0 and the expected form. With
                // the prefix, Guid.Parse reads the text after its 18 characters and throws
                // FormatException on invalid text.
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
                // The name is read only for the assertion, which exists in debug builds alone.
                // Release builds take the active GUID as it is.
                string name = BuildCommandHelper.ApplicationName;
                Debug.Assert(name != BuildCommandHelper.NoActiveApplication);

                appGuid = BuildCommandHelper.ActiveApplicationGuid;
            }
            // Both boolean options are passed as false on every path.
            BuildCommandHelper.GenerateCode(appGuid, false, false);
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
