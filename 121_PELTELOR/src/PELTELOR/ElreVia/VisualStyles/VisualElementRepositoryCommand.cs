/*
 * Command that either opens the repository dialog or installs style files directly, depending on
 * Common.EnableRepositoryDialog, which also chooses its name and description. It is exposed as the
 * batch command made of two tokens, takes no arguments, and refuses to run without an interactive
 * frame. In dialog mode it first checks every repository source for consistency and shows the
 * collected errors. It then shows the dialog with its position restored and stored under a fixed
 * GUID. Otherwise it installs the chosen files into the first repository source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Common;

namespace PELTELOR.ElreVia.VisualStyles
{
    [TypeGuid( "{90FC44E5-75A1-474f-9385-E829BAAB7B53}" )]
    public class VisualElementRepositoryCommand : IStandardCommand
    {
        /// <summary>
        /// The two tokens returned by BatchCommand and reported in the batch exceptions.
        /// </summary>
        static readonly string[] BATCH_COMMAND = { "installation", "visualizationstylesrepository" };

        #region ICommand Members

        public string[] CreateBatchArguments()
        {
            // The command never needs arguments, matching the zero-argument check in ExecuteBatch.
            return new string[0];
        }

        public string ToolTipText
        {
            get
            {
                return this.Name;
            }
        }

        public bool IsVisible( bool bContextMenu )
        {
            // Visible everywhere except in context menus.
            return !bContextMenu;
        }

        public Icon LargeIcon
        {
            get
            {
                return this.SmallIcon;
            }
        }

        public string Description
        {
            get
            {
                return Common.EnableRepositoryDialog
                    ? Resources.Strings.RepositoryCommand_Description
                    : Resources.Strings.InstallStyleCommand_Description;
            }
        }

        public string Name
        {
            get
            {
                return Common.EnableRepositoryDialog
                    ? Resources.Strings.RepositoryCommand_Name
                    : Resources.Strings.InstallStyleCommand_Name;
            }
        }

        public bool Enabled
        {
            get
            {
                return true;
            }
        }

        public void ExecuteBatch( string[] arguments )
        {
            if( arguments == null )
            {
                throw new ArgumentNullException( "arguments" );
            }

            if( arguments.Length > 0 )
            {
                // Any argument at all is rejected. The exception reports the count given and the
                // zero expected.
                throw new BatchTooManyArgumentsException( this.BatchCommand, arguments.Length, 0 );
            }

            // A null Frame means there is no interactive UI, and both branches below need a
            // window.
            if( SystemInstances.Engine.Frame == null )
            {
                throw new BatchInteractiveException( this.BatchCommand );
            }

            if( Common.EnableRepositoryDialog )
            {
                // Runs before the dialog opens, so consistency errors are shown first.
                this.CheckConsistency();

                RepositoryDialog dlg = new RepositoryDialog();
                // Fixed key under which the dialog's position and state are restored now and
                // stored after it closes.
                Guid guidPosId = new Guid( 0x711241f7, 0x964c, 0x4154, 0x95, 0x40, 0xc8, 0x91, 0xaa, 0x34, 0xf0, 0x9e );
                DialogHelper.RestoreStateWithPosition( dlg, guidPosId );
                dlg.ShowDialog(SystemInstances.FrameForm );
                DialogHelper.StoreState( dlg, guidPosId );
                dlg.Dispose();
            }
            else
            {
                IEnumerable<IVisualizationStyleIdentification> installed;
                IEnumerable<IRepositorySource> skipped;
                // Installs into the first repository source, with the frame form as the owner
                // window.
                InstallationHelper.InstallStylesFromFiles(
                    SystemInstances.FrameForm,
                    Repository.Singleton.Sources[0],
                    out installed,
                    out skipped );
            }
        }

        public void AddedToUI()
        {
        }

        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(
                    this.GetType(),
                    "PELTELOR.ElreVia.VisualStyles.Resources.VisualizationStyles.ico" );
            }
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get
            {
                return CommandGuids.InstallationCommandCategory;
            }
        }

        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        #endregion

        void CheckConsistency()
        {
            List<string> errorMessages = new List<string>();
            // Checks every source and collects messages only from those that report an
            // inconsistency.
            foreach( IRepositorySource many in Repository.Singleton.Sources )
            {
                IEnumerable<string> results;
                if( !Repository.Singleton.CheckConsistency( many.RootFolder, many.Name, out results ) )
                {
                    errorMessages.AddRange( results );
                }
            }

            // Also called when errorMessages is empty. What appears then is up to
            // ShowConsistencyMessageBox.
            Utilities.ShowConsistencyMessageBox( Resources.Strings.CommandConsistencyCheck_Errors, errorMessages );
        }
    }
}
