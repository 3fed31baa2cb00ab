using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.NavigatorControl;
using OEMFDTContainer.Runtime.Xml;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// List command that offers the DTM standard functions of the selected object as subcommands. A
    /// subcommand index points into _dtmFunctions, which the last read of Subcommands filled.
    /// </summary>
    [TypeGuid("{A4D7C288-B07E-4a36-9CCF-0B501D10699F}")]
	public class DtmStandardFunctions : IListCommand2
	{
		public System.Drawing.Icon[] SubcommandIcons { get { return null; } }
		string[] PELTELOR.ElreVia.Core.Commands.ICommand.CreateBatchArguments() { return new string[0]; }
		#region IListCommand implementation

		private FdtIntegration _fdt;
		/// <summary>
		/// _nProjectHandle and _objectGuid are out values of each selection check, so every call to
		/// Enabled, IsVisible or Subcommands overwrites them. ExecuteBatch uses whatever the last
		/// of these calls left.
		/// </summary>
		private int _nProjectHandle;
		private Guid _objectGuid;
        
        /// <summary>
        /// Returns a list of arguments for the batch execution
        /// </summary>
        /// <param name="nIndex">Index of the DTM standard function</param>
        /// <param name="bInvokedByContextMenu">invoked by context menu?</param>
        /// <returns>batch arguments</returns>
        public string[] CreateBatchArguments(int nIndex, bool bInvokedByContextMenu)
        {
            // The only argument is the subcommand index as text. For example, index 2 becomes "2".
            // The context-menu flag is not encoded.
            return new string[] {nIndex.ToString()};
        }

		/// <summary>
		/// Returns a list of subcommand names.
		/// </summary>
		public string[] Subcommands
		{
			get
			{
				List<string> listSubCommandNames = new List<string>();
				// Enabled already checks the selection once. This second check refreshes the
				// handle and guid that are used for the function lookup below.
				if (Enabled && _fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
				{
					// The list is rebuilt on each read so that its positions match the names this
					// read returns.
					_dtmFunctions.Clear();
					if (DtmInstanceController.LockDtmInstanceForCommand(_objectGuid))
					{
						DTMFunctionXml functionXml = _fdt.GetDtmFunctionXml(_nProjectHandle, _objectGuid);
						if (functionXml != null)
						{
							foreach (DTMStandardFunction func in functionXml.StandardFunctions)
							{
								// Functions that have no status, are disabled or are hidden get
								// neither a name nor a list slot. This keeps the names and
								// _dtmFunctions aligned one to one.
								if (func.Status != null && func.Status.IsEnabled && !func.Status.IsHidden)
								{
									_dtmFunctions.Add(func);
									listSubCommandNames.Add(FdtHelper.GetNameForDtmApplicationID(func.ApplicationID));
								}
							}
						}
					}
				}
				return listSubCommandNames.ToArray();
			}
		}

		public string[] CreateBatchArguments(int nIndex)
		{
			return CreateBatchArguments(nIndex, false);
		}

		/// <summary>
		/// Batch arguments
		/// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "dtmstandardfunctions" };

		/// <summary>
		/// DTM standard functions offered as subcommands
		/// </summary>
		private List<DTMFunctionElement> _dtmFunctions = new List<DTMFunctionElement>();

		/// <summary>
		/// The current command was added to the UI
		/// </summary>
		public void AddedToUI()
		{
			// see IListCommand
		}

		/// <summary>
		/// The current command was removed from the UI
		/// </summary>
		public void RemovedFromUI()
		{
			// no specific UI elements were created
		}
		#endregion
		
		#region ICommand

		/// <summary>
		/// Category of the command
		/// </summary>
		public Guid Category
		{
			get { return FdtConstants.GUID_FDTCOMMANDCATEGORY; }
		}

        /// <summary>
        /// Description of the command
        /// </summary>
        public string Description
        {
            get { return Strings.CommandDtmStandardFunctions_Name; }
        }

		/// <summary>
		/// The human readable name for a command
		/// Texts are always read from the resource.
		/// </summary>
		public string Name
		{
			get { return Strings.CommandDtmStandardFunctions_Name; }
		}

		/// <summary>
		/// Description text for a command.
		/// Texts are always read from the resource.
		/// </summary>
		public string ToolTipText
		{
			get { return Name; }
		}

		/// <summary>
		/// Icon for listboxes and navigator tabs
		/// </summary>
		public Icon SmallIcon
		{
			get { return null; }
		}

		/// <summary>
		/// Icon for desktop toolbars
		/// </summary>
		public Icon LargeIcon
		{
			get { return null; }
		}

		/// <summary>
		/// Command is enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				Initialize();
				if (_fdt == null)
					return false;
				return _fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid);
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu)
			{
				Initialize();
                if (_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid)) {
                    INavigatorControl navCtrl = (SystemInstances.Engine.Frame != null) ? SystemInstances.Engine.Frame.ActiveView as INavigatorControl : null;
                    return (navCtrl != null);
                }
            }
            return false;
		}

		/// <summary>
		/// Execute command.
		/// </summary>
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            Initialize();
            // arguments[0] is the index produced by CreateBatchArguments. "1" runs the second
            // function from the last Subcommands read. Text that is not a number, a value above
            // 32767 or an index outside the list throws.
            _fdt.ExecuteDtmFunction(_dtmFunctions[Convert.ToInt16(arguments[0])], true, _nProjectHandle, _objectGuid);
        }
		#endregion

		/// <summary>
		/// Retrieve FdtIntegration from projectenvironment
		/// </summary>
		private void Initialize()
		{
			if (_fdt == null)
				_fdt = FdtHelper.GetFdtIntegration();
		}
	}
}
