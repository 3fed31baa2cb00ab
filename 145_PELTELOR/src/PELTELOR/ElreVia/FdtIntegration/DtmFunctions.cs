/*
 * Context-menu list command that offers the functions of the selected object's DTM and runs the
 * one picked. Enabled, IsVisible and Subcommands each call IsSelectedObjectDtmEnabled, which
 * refreshes the shared project handle and object GUID. Subcommands also rebuilds _dtmFunctions in
 * the same order as the labels it returns. CreateBatchArguments turns the picked label's position
 * into a string, and ExecuteBatch parses it back and indexes _dtmFunctions, so Subcommands must
 * have been read first for the same selection.
 */
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NavigatorControl;
using OEMFDTContainer.Runtime.Xml;
using OEMFDTContainer.Runtime;

namespace PELTELOR.ElreVia.FdtIntegration
{
	[TypeGuid("{D780E95A-9F7F-474a-828C-9AEEB2B2E118}")]
	public class DtmFunctions : IListCommand2
	{
		public System.Drawing.Icon[] SubcommandIcons { get { return null; } }
		string[] PELTELOR.ElreVia.Core.Commands.ICommand.CreateBatchArguments() { return new string[0]; }
		#region Variablen
		/// <summary>
		/// Parallel to the label array from Subcommands: entry n is the function behind label n.
		/// </summary>
		private List<DTMFunction> _dtmFunctions = new List<DTMFunction>();
		private FdtIntegration _fdt = null;
		/// <summary>
		/// Out-values of the last IsSelectedObjectDtmEnabled call; ExecuteBatch passes them on
		/// unchanged.
		/// </summary>
		private int _nProjectHandle = 0;
		private System.Guid _objectGuid;
		#endregion
		#region IListCommand2 Member

		public string[] CreateBatchArguments(int nIndex, bool bInvokedByContextMenu)
		{
			return new string[] { nIndex.ToString() };
		}

		public string[] Subcommands
		{
			get
			{
				List<string> lhelpList = new List<string>();
				
				// Enabled also requires the project load to have finished, and it runs Initialize,
				// so _fdt may be set by this point.
				if (Enabled && _fdt != null)
				{
					if (_fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
					{
						_dtmFunctions.Clear();
						// If the DTM instance can't be locked, both the stored list and the labels
						// stay empty, so no entries are offered.
						if (DtmInstanceController.LockDtmInstanceForCommand(_objectGuid))
						{
							DTMFunctionXml dtmFunctions = _fdt.GetDtmFunctionXml(_nProjectHandle, _objectGuid);
							if (dtmFunctions != null)
							{
								foreach (DTMFunction dtmFunction in dtmFunctions.Functions)
								{
									if (dtmFunction.Status != null)
									{
										// Only functions that have a status, are enabled and are
										// not hidden are kept; e.g. three functions where the
										// second is hidden give two labels, at indices 0 and 1.
										if (dtmFunction.Status.IsEnabled && !dtmFunction.Status.IsHidden)
										{
											_dtmFunctions.Add(dtmFunction);
											lhelpList.Add(dtmFunction.Label);
										}
									}
								}
							}
						}
					}
				}
				return lhelpList.ToArray();
			}
		}

		public string[] CreateBatchArguments(int nIndex)
		{
			return CreateBatchArguments(nIndex, false);
		}
		#endregion
		#region ICommand Member

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		public System.Guid Category { get { return FdtConstants.GUID_FDTCOMMANDCATEGORY; } }

		public string Name { get { return Strings.CommandDtmFunctions_Name; } }

		public string Description { get { return Strings.CommandDtmFunctions_Name; } }

		public string ToolTipText { get { return Name; } }

		public System.Drawing.Icon SmallIcon { get { return null; } }

		public System.Drawing.Icon LargeIcon { get { return null; } }

		public bool Enabled
		{
			get
			{
				Initialize();
				if (_fdt == null)
				{
					return false;
				}
				else
				{
					if (_fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu)
			{
				Initialize();
				if(_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
				{
					return SystemInstances.Engine.Frame != null && SystemInstances.Engine.Frame.ActiveView as INavigatorControl != null;
				}
			}
		   
			return false;
		}
		#endregion
		private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "dtmfunctions" };
		public string[] BatchCommand { get { return BATCH_COMMAND; } }
		public void ExecuteBatch(string[] arguments)
		{
			Initialize();
			// Index from CreateBatchArguments; Convert.ToInt16 throws on non-numeric text, and the
			// list indexer throws on an index past the last stored function.
			DTMFunction function = _dtmFunctions[System.Convert.ToInt16(arguments[0])];
			_fdt.ExecuteDtmFunction(function, function.HasGUI, _nProjectHandle, _objectGuid);
		}
		private void Initialize()
		{
			if (_fdt == null)
			{
				_fdt = FdtHelper.GetFdtIntegration();
			}  
		}
	}
}
