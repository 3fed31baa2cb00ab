/*
 * Drives code generation for a data source selection, with derived classes supplying the actual
 * output. Generate reads the selection's sentinel item: its first child is the namespace root and
 * its optional second child holds the always-transferred symbol types. It builds a
 * GeneratedTypeList, either from the compile context's program and function block signatures or,
 * without a context, from the types cached on the selection. It then calls GenerateSelectionCode
 * and derives DUTs, which it hands to GenerateDUTs. When no sentinel is configured, it can emit a
 * minimal function block instead. The ICompileNameInfoProvider members supply DUT and function
 * block names during DUT creation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject
{
	internal abstract class DataSourceSelectionCodeGeneration_Base : ICompileNameInfoProvider
	{
		protected DataSourceSelection _selection;
		private int _dutNameCounter;

		protected abstract void GenerateNothingConfiguredFunctionblock();
		
		protected abstract void GenerateDUTs(ChildTypesDutCollection duts);

		protected abstract void GenerateSelectionCode(GeneratedTypeList gtl, SymbolTypeRootDataSourceItem typesEntry);
		
		internal DataSourceSelectionCodeGeneration_Base(DataSourceSelection selection)
		{
			Debug.Assert(selection != null, "selection != null");
			Debug.Assert(selection.MetaObject != null, "selection.MetaObject != null");
			_selection = selection;
		}

		/// <summary>
		/// Generate the selection code.
		/// </summary>
		/// <returns>true if all ok, false otherwise</returns>
		internal bool Generate()
		{
			// Generation proceeds only when the sentinel is a NamespacePathItem with at least one
			// child.
			if (Sentinel != null && Sentinel.ChildCount > 0 && Sentinel is NamespacePathItem)
			{
				if(!(Sentinel.GetChild(0) is NamespacePathItem))
					return false;

				NamespacePathItem beginItem = (NamespacePathItem)Sentinel.GetChild(0);
				SymbolTypeRootDataSourceItem typesEntry = (SymbolTypeRootDataSourceItem)Sentinel.GetChild(1);
				
				// The types entry is detached from the sentinel, so CreateDUTs does not meet it
				// while iterating the sentinel's items.
				if(typesEntry != null)
					Sentinel.RemoveItem(typesEntry);

				ICompileContext context = SystemInstances.LanguageModelMgr.GetCompileContext(beginItem.Guid);
				// optimization for performance problem with large datasource object
				// if no compile context is available, but we have some existing data server items for this datasource object
				// than abort generation
				// -> this code is executed when project has no symbol configuration or in case of FALSE in version info
				if (context == null && _selection.DataTypes == null)
					return false;
	
				GeneratedTypeList gtl = new GeneratedTypeList();
				// Collects items added during the signature walk; they are removed from beginItem
				// at the end of Generate.
				ArrayList alAdded = new ArrayList();

				// always transferred variables (selected symbol types)
				if(typesEntry != null && context != null)
				{
					// Each always-transferred symbol type is marked as selected and registered
					// under its variable name.
					foreach(IDataSourceItem idsi in typesEntry.GetItems())
					{
						SymbolTypeItem sti = (SymbolTypeItem)idsi;
						sti.Selection = true;
						sti.MovedInArrayList = false;
						gtl.AddType(sti.VariableName, sti);
					}
				}

				if (context != null)
				{
					WalkCompileContextInfo wcInfo = _selection.CreateWalkInfo(context, beginItem.Guid);

					ISignature[] sigs = context.AllSignatures;
					if (sigs != null)
					{
						// An exception in one signature is swallowed, so the remaining signatures
						// are still processed.
						foreach (ISignature sig in sigs)
						{
							try
							{
								// only POUs
								if (sig.POUType != Operator.PouProgram && sig.POUType != Operator.PouFunctionBlock)
									continue;

								DataSourceSelection.AddAlwaysTransferredSignatureIfNecessary(beginItem, alAdded, wcInfo, sig);

								foreach (IDataSourceItem idsi in beginItem.GetItems())
								{
									SignaturePathItem spi = (SignaturePathItem)idsi;
									if (spi.HasAttribute(DataSourceItemAttributes.Invalid) && spi.HasAttribute("DataSource"))
									{
										beginItem.RemoveItem(spi);
									}
									// Item and signature names are compared case-insensitively, so
									// an item "Main" matches a signature "MAIN".
									if (String.Compare(spi.Name, sig.Name, StringComparison.OrdinalIgnoreCase) == 0)
									{
										if (_selection.UpdateAddressInfo)
										{
											Common.UpdateDataSourceItems(spi, wcInfo, sig, true, alAdded, false);
										}
										Common.AddTypes(sig, spi, wcInfo, gtl, true);
									}
								}
							}
							catch
							{
							}
						}
						// The flag is cleared after a single pass, so addresses are updated only
						// in a run where UpdateAddressInfo was set beforehand.
						_selection.UpdateAddressInfo = false;																								   
					}
				}
				else
				{
					// Without a compile context, the types cached by an earlier run with a context
					// are reused.
					gtl.AddRangeIfNew(_selection.DataTypes);
				}

				GenerateSelectionCode(gtl, typesEntry);
				if (context != null)
				{
					// The types are cached only when they came from a live compile context.
					_selection.DataTypes = gtl.GetAsTypeArrayList();
				}

				ArrayList alAllAvailableTypes = gtl.GetAsTypeArrayList();

				// always add directly below datasource root
				foreach(IDataSourceItem idsi in beginItem.GetItems())
				{
					// Each direct child of the namespace root is also offered as a SymbolTypeItem,
					// carrying its name and copied attributes, so that DUT creation can consider
					// it.
					SymbolTypeItem tiForItem = new SymbolTypeItem();
					tiForItem.Name = idsi.Name;
					if (idsi.HasAttribute(DataSourceItemAttributes.OriginalDataSourceType))
					{
						tiForItem.AddAttribute(DataSourceItemAttributes.OriginalDataSourceType, idsi.GetAttributeValue(DataSourceItemAttributes.OriginalDataSourceType));
					}
					
					// copy relevant attributes from original item
					if (tiForItem != null)
					{
						if (idsi is DataSourceItemBase)
						{
							AttributesTransferrer.CopyAttributes(tiForItem, (DataSourceItemBase)idsi);
						}
					}

					alAllAvailableTypes.Add(tiForItem);
				}

				CreateDUTs(alAllAvailableTypes);

				// remove additional always coupled to avoid redundant source code lines
				foreach (IDataSourceItem idsi in beginItem.GetItems())
				{
					// Items from alAdded were needed only for type collection; removing them
					// avoids redundant source lines.
					if (alAdded.Contains(idsi))
					{
						beginItem.RemoveItem(idsi);
					}
				}

				return true;
			}
			// create the minimal version
			if(CompilerVersions.GE_V34_1)
				GenerateNothingConfiguredFunctionblock();

			return false;
		}

		protected IDataSourceItem Sentinel
		{
			get { return _selection._Sentinel; }
		}

		protected IMetaObject MetaObject
		{
			get { return _selection.MetaObject; }
		}

		protected Guid LMGuid(String name)
		{
			return _selection.GetLanguageModelGuid(name);
		}

		/// <summary>
		/// Returns, in depth-first order starting at the sentinel, all volatile variable items that
		/// are monitored by default.
		/// </summary>
		protected IList<VolatileVariablePathItem> CollectUpdateByDefaultItems()
		{
			List<VolatileVariablePathItem> lVars = new List<VolatileVariablePathItem>();
			CollectUpdateByDefaultItemsRec(Sentinel, lVars);

			return lVars;
		}

		private void CollectUpdateByDefaultItemsRec(IDataSourceItem currentItem, List<VolatileVariablePathItem> lVars)
		{
			if(currentItem is VolatileVariablePathItem)
			{
				// The value must equal "true" exactly; "True" does not qualify.
				if(currentItem.HasAttribute(DataSourceItemAttributes.MonitorByDefault) &&
					currentItem.GetAttributeValue(DataSourceItemAttributes.MonitorByDefault) == "true")
				{
					bool monitor = true;
					// From compiler V34_3 on, items carrying OriginalDataSourceType are excluded.
					if (CompilerVersions.GE_V34_3 &&
						currentItem.HasAttribute(DataSourceItemAttributes.OriginalDataSourceType))
						monitor = false;

					if (monitor)
						lVars.Add((VolatileVariablePathItem)currentItem);
				}
			}

			IDataSourceItem[] children = currentItem.GetItems();
			foreach(IDataSourceItem idsi in children)
			{
				// recursive call checks subItems 
				CollectUpdateByDefaultItemsRec((DataSourceItemBase) idsi, lVars);
			}
		}

		private void CreateDUTs(ArrayList alTypes)
		{
			ChildTypesDutCollection children = new ChildTypesDutCollection();

			foreach(IDataSourceItem idsi in Sentinel.GetItems())
			{
				// direkt von einem NameSpacePathItem per Doppelklick gewaehlt
				// ohne vorher auf "Owner" oder "Device" runtergeklappt worden zu sein
				// -> Variablen muessen intern als SymbolTypeItems modelliert werden
				if(!(idsi is IVariableDataSourceItem))
				{
					children.CreateDut(idsi, this, true, idsi.Type, MetaObject, alTypes, MetaObject.Name, Sentinel);
				}
			}

			foreach(SymbolTypeItem sti in alTypes)
			{
				if(!String.IsNullOrEmpty(sti.Type))
				{
					if(sti.TypeClass == TypeClass.STRUCT)
					{
						children.CreateDut(sti, this, false, sti.Type, MetaObject, alTypes, MetaObject.Name, Sentinel);
					}
					else if((sti.TypeClass == TypeClass.ENUM) && ((Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 0, 4)))
					{
						if(sti.ChildCount > 0)
							children.CreateEnum(sti, this, sti.Type, MetaObject, alTypes, MetaObject.Name);
					}
				}
			}

			GenerateDUTs(children);
		}

		#region utility
		protected static string GetMessageGuidPragma(Guid gdObject)
		{
			// Doubled braces are escapes in String.Format, so the output is {nobp}{messageguid
			// '<guid>'} followed by a newline.
			return String.Format("{{nobp}}{{messageguid '{0}'}}\n", gdObject);
		}
		#endregion

		#region IDutNameProvider implementation

		public string GetNextNormalName(string baseName, bool originalType)
		{
			// The counter is passed by ref, so the helper can update it; its value persists across
			// calls for the lifetime of this instance.
			return Common.GetNextDUTName(MetaObject.Name, baseName, originalType, ref _dutNameCounter);
		}

		public string Get2ndLevelName(string stObjectName, string stBaseName, bool bForceOld)
		{
			return Common.Get2ndLevelFunctionBlockName(stObjectName, stBaseName, bForceOld);
		}

		public Guid GetLanguageModelGuid(string stName)
		{
			return LMGuid(stName);
		}

		#endregion
	}
}
