/*
 * Context-menu list command that shows the selected DTM's online help, documents and printable
 * functions in one flat menu and runs the chosen item. Subcommands builds three groups, each
 * opened by a header label, and fills three stores so that, within each group, the store index
 * equals the label's offset from the group's first row, with the header at offset 0 in its store
 * too. ExecuteBatch gets the picked row's overall index back from CreateBatchArguments, subtracts
 * the sizes of earlier groups and acts on the matching store entry. The project handle and object
 * GUID come from the latest IsSelectedObjectDtmEnabled call.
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
	[TypeGuid("{18C3647E-10F6-4cd9-B91E-66A48758CB77}")]
	public class DtmRootElementDocumentation : IListCommand2
	{
		public System.Drawing.Icon[] SubcommandIcons { get { return null; } }
		string[] PELTELOR.ElreVia.Core.Commands.ICommand.CreateBatchArguments() { return new string[0]; }
		#region Variablen
		/// <summary>
		/// Document group store: entry 0 repeats the first document for the header row.
		/// </summary>
		private List<DTMDocument> _dtmDocumentList = new List<DTMDocument>();
		/// <summary>
		/// Help group store, same layout: entry 0 repeats the first help info for the header row.
		/// </summary>
		private List<HelpInfo> _dtmHelpInfos = new List<HelpInfo>();
		/// <summary>
		/// Printable group store: entry 0 is the header text, and later entries are function IDs as
		/// text.
		/// </summary>
		private List<string> _dtmPrintableFuncInfos = new List<string>();
		private FdtIntegration _fdt = null;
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
				Initialize();
				List<string> lhelpList = new List<string>();
				if (_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
				{
					bool bFirstEntry = false;
					if (DtmInstanceController.LockDtmInstanceForCommand(_objectGuid))
					{
						HelpInfo[] infos = _fdt.GetDtmHelpInfos(_nProjectHandle, _objectGuid);
						_dtmHelpInfos.Clear();
						if (infos != null)
						{
							foreach (HelpInfo info in infos)
							{
								if (!bFirstEntry)
								{
									bFirstEntry = true;
									_dtmHelpInfos.Add(info);
									lhelpList.Add(Strings.OnlineHelp);
								}
								_dtmHelpInfos.Add(info);
								lhelpList.Add("   - " + info.Label);
							}
						}

						DTMFunctionXml dtmDoc = _fdt.GetDtmFunctionXml(_nProjectHandle, _objectGuid);
						if (dtmDoc != null)
						{
							// The document and printable stores are cleared only when the function
							// XML was returned.
							_dtmDocumentList.Clear();
							bFirstEntry = false;
							foreach (DTMFunctionBaseElement rootElement in dtmDoc.RootElements)
							{
								DTMDocument document = rootElement as DTMDocument;
								if (document != null && document.Status != null)
								{
									if (document.Status.IsEnabled && !document.Status.IsHidden)
									{
										if (!bFirstEntry)
										{
											_dtmDocumentList.Add(document);
											lhelpList.Add(Strings.OnlineDocu);
											bFirstEntry = true;
										}
										_dtmDocumentList.Add(document);
										lhelpList.Add("   - " + document.Label);
									}
								}
							}
						}

						// Standard and ordinary printable functions share one group and one
						// header.
						bFirstEntry = false;
						if (dtmDoc != null)
						{
							_dtmPrintableFuncInfos.Clear();
							foreach (DTMStandardFunction function in dtmDoc.StandardFunctions)
							{
								if (function.IsPrintable)
								{
									if (!bFirstEntry)
									{
										_dtmPrintableFuncInfos.Add(Strings.PrintableFunction);
										lhelpList.Add(Strings.PrintableFunction);
										bFirstEntry = true;
									}
									_dtmPrintableFuncInfos.Add(function.FunctionID.ToString());
									lhelpList.Add("   - " + function.Label);
								}
							}
							foreach (DTMFunction function in dtmDoc.Functions)
							{
								if (function.IsPrintable)
								{
									if (!bFirstEntry)
									{
										_dtmPrintableFuncInfos.Add(Strings.PrintableFunction);
										lhelpList.Add(Strings.PrintableFunction);
										bFirstEntry = true;
									}
									_dtmPrintableFuncInfos.Add(function.FunctionID.ToString());
									lhelpList.Add("   - " + function.Label);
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

		public string Name { get { return Strings.CommandDtmRootElementDocument_Name; } }

		public string Description { get { return Strings.CommandDtmRootElementDocument_Name; } }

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
				if (_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
				{
					return SystemInstances.Engine.Frame != null && SystemInstances.Engine.Frame.ActiveView as INavigatorControl != null;
				}
			}
			return false;
		}
		#endregion
		private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "dtmrootelementdocumentation" };
		public string[] BatchCommand { get { return BATCH_COMMAND; } }
		public void ExecuteBatch(string[] arguments)
		{
			Initialize();
			int i = System.Convert.ToInt32(arguments[0]);
			// Offset 0 of each group is its header row and does nothing.
			if(i < _dtmHelpInfos.Count && i > 0)
			{
				_dtmHelpInfos[i].Run();
			}
			else if(i >= _dtmHelpInfos.Count && i < (_dtmHelpInfos.Count + _dtmDocumentList.Count))
			{
				// E.g. two help infos fill rows 0-2 (store count 3) and one document fills rows
				// 3-4 (store count 2); row 4 gives i = 4 - 3 = 1, the document.
				i -= _dtmHelpInfos.Count;
				if (i > 0)
				{
					_fdt.ExecuteDtmDocumentation(_dtmDocumentList[i]);
				}
			}
			else 
			{
				// Any row past the document group falls to the printable group; with the example
				// above, row 6 gives i = 6 - 5 = 1, the first printable function ID.
				i -= (_dtmHelpInfos.Count + _dtmDocumentList.Count);
				
				if(i > 0)
				{
					// Passes the DTM ID looked up from the stored project handle and GUID,
					// together with the function ID text.
					_fdt.OnDtmPrint(this, _fdt.GetDtmIDFromMetaObject(_nProjectHandle, _objectGuid), _dtmPrintableFuncInfos[i]);
				}
			}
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
