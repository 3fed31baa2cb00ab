/*
 * Writes the generated initialization code for a data source selection into an XML stream. The
 * stream receives one function block element and two method elements, whose interface and body
 * texts are IEC 61131-3 structured text built as strings. GenerateSelectionCode collects
 * declarations and init code from the type list and the sentinel into StringBuilders. It then
 * passes the declaration text to the nested LanguageModelHelper, which wraps it in the
 * FUNCTION_BLOCK header, and uses the collected init text as the body of Initialize. When nothing
 * is selected, GenerateNothingConfiguredFunctionblock emits the same three elements with empty
 * bodies and a compile-time warning.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
	internal class DataSourceSelectionCodeGeneration_Textual : DataSourceSelectionCodeGeneration_Base
	{
		/// <summary>
		/// Supplied by the caller. Every element and the raw DUT text are appended to it in call
		/// order, and this class never flushes or closes it.
		/// </summary>
		private readonly XmlWriter _xmlwriter = null;

		internal DataSourceSelectionCodeGeneration_Textual(DataSourceSelection selection, XmlWriter xmlWriter)
			: base(selection)
		{
			this._xmlwriter = xmlWriter;
		}

		protected override void GenerateNothingConfiguredFunctionblock()
		{
			string stName = Common.GetFunctionBlockName(this.MetaObject.Name, "InitSelection", true);
			string stWarning = string.Format(Strings.NoItemsSelected_Warning, MetaObject.Name);
			string stInterface = string.Format("{{implicit on}}\r\nFUNCTION_BLOCK {0}\r\nVAR\r\n{{warning '{1}' show_compile}}\r\nEND_VAR\r\n{{implicit off}}", stName, stWarning);
			this.CreateFunctionBlock(stName, stInterface, ";", MetaObject.ObjectGuid, SignatureFlag.TextualDeclaration);
						
			// The methods are tied to the function block through this pou-id, which must equal the
			// id CreateFunctionBlock writes for the pou element; if the two literals diverge, the
			// methods no longer point at the block.
			Guid gdPou = LMGuid("{0C68CD88-B665-4BE6-B607-22A3774EABEA}");						
			this.CreateMethod(gdPou, "Initialize", LanguageModelHelper.InitFbMyInitInterface, ";", MetaObject.ObjectGuid, SignatureFlag.TextualDeclaration);
			this.CreateMethod(gdPou, "InitializeDataSource", LanguageModelHelper.InitFbMyInitDataSourceInterface, ";", MetaObject.ObjectGuid, SignatureFlag.TextualDeclaration);			
		}

		protected override void GenerateDUTs(ChildTypesDutCollection duts)
		{
			Debug.Assert(duts != null, "duts != null");
			
			// WriteRaw inserts the text without escaping, so the declarations string must already
			// be valid XML at this point in the stream.
			this._xmlwriter.WriteRaw(duts.AllDutDeclarationsLmm(GetMessageGuidPragma(MetaObject.ObjectGuid)));
		}

		protected override void GenerateSelectionCode(GeneratedTypeList gtl, SymbolTypeRootDataSourceItem typesEntry)
		{
			Debug.Assert(gtl != null, "gtl != null");
			
			StringBuilder sbVarDeclrs = new StringBuilder();
			StringBuilder sbGloVarDeclrs = new StringBuilder();
			StringBuilder sbTypeVarDeclrs = new StringBuilder();
			StringBuilder sbTypeConstanDeclrs = new StringBuilder();
			StringBuilder sbInitBodyPreFix = new StringBuilder();
						
			// Opens the Initialize body; the matching {implicit off} is appended after the
			// sentinel's init code.
			sbInitBodyPreFix.Append("{implicit on}{nobp}\r\n");
			if (CompilerVersions.GE_V34_1)
			{
				sbInitBodyPreFix.AppendLine("{IF NOT defined(variable:__DATASERVER_VERSION_3_4_1_0)}");
				sbInitBodyPreFix.AppendLine(string.Format("{{error '{0}' show_compile}}", Strings.NewerDataserverVersionLib_341_Error));
				sbInitBodyPreFix.AppendLine("{ELSE}");
			}
			((NamespacePathItem)this.Sentinel).AddDeclarations(sbGloVarDeclrs, sbTypeVarDeclrs, "__");
			// Only non-POU types without the DataSourceIgnore attribute contribute constants and
			// init code.
			foreach (SymbolTypeItem ti in gtl)
			{
				if (ti.TypeClass != TypeClass.POUItem && !ti.HasAttribute("DataSourceIgnore"))
				{
					ti.AddDeclarations(sbTypeConstanDeclrs, null);
					ti.AddInitcode(sbInitBodyPreFix, null, this._selection.MetaObject.Name);
				}
			}
						
			// The append order fixes the order in the VAR block: sentinel globals first, then
			// sentinel type variables, then per-type constants.
			sbVarDeclrs.Append(sbGloVarDeclrs);
			sbVarDeclrs.Append(sbTypeVarDeclrs);
			sbVarDeclrs.Append(sbTypeConstanDeclrs);

			sbVarDeclrs.Append("\t");

			((NamespacePathItem)this.Sentinel).AddInitcode(sbInitBodyPreFix);
			if(CompilerVersions.GE_V34_1)
				sbInitBodyPreFix.AppendLine("{END_IF}");
			sbInitBodyPreFix.AppendFormat("{{implicit off}}\n");

	    
			// The types entry joins the sentinel only after the sentinel has written its
			// declarations and init code. It is therefore absent from that text, but present for
			// CollectUpdateByDefaultItems, which runs next.
			if(typesEntry != null)
				this.Sentinel.AddItem(typesEntry);
			
			IList<VolatileVariablePathItem> updateByDefaultItems = this.CollectUpdateByDefaultItems();
						
			LanguageModelHelper h;
			// Each update-by-default path gets a STRING constant sized exactly to its length, plus
			// one pointer array with upper bound Count-1. For example, paths "a.b" and "a.cd" give
			// STR0 : STRING(3), STR1 : STRING(4) and ARRAY[0..1]. With no items nothing is
			// declared, so no ARRAY[0..-1] is produced.
			if (updateByDefaultItems.Count > 0)
			{
				for (int i = 0; i < updateByDefaultItems.Count; i++)
				{
					string stVarName = updateByDefaultItems[i].Path;
					
					sbVarDeclrs.AppendLine(string.Format("DATASOURCE_UPDATEBYDEFAULT_STR{0} : STRING({1}) := '{2}';", i, stVarName.Length, stVarName));
				}
				
				sbVarDeclrs.AppendLine(string.Format("DATASOURCE_UPDATEBYDEFAULT_ARRAY : ARRAY[0..{0}] OF POINTER TO STRING;", updateByDefaultItems.Count - 1));
			}

			h = new LanguageModelHelper(_selection, this.MetaObject.Name);

			string stFbName = Common.GetFunctionBlockName(this.MetaObject.Name, "InitSelection", true);
			this.CreateFunctionBlock(stFbName, h.InitFbInterface(sbVarDeclrs.ToString()), h.InitFbBody, MetaObject.ObjectGuid, SignatureFlag.TextualDeclaration);

			Guid gdPou = LMGuid("{0C68CD88-B665-4BE6-B607-22A3774EABEA}");
			this.CreateMethod(gdPou, "Initialize", LanguageModelHelper.InitFbMyInitInterface, sbInitBodyPreFix.ToString(), MetaObject.ObjectGuid, SignatureFlag.TextualDeclaration);
			// The InitializeDataSource body is generated from the same list, so the indices it
			// assigns match the STRn constants declared above.
			this.CreateMethod(gdPou, "InitializeDataSource", LanguageModelHelper.InitFbMyInitDataSourceInterface, h.InitFbMyInitDataSourceBody(updateByDefaultItems), MetaObject.ObjectGuid, SignatureFlag.TextualDeclaration);			
		}

		private void CreateMethod(Guid gdPou, string stName, string stInterface, string stBody, Guid objectGuid, SignatureFlag sf)
		{
			this._xmlwriter.WriteStartElement("method");
			this._xmlwriter.WriteAttributeString("inhibit-online-change", XmlConvert.ToString(true));
			this._xmlwriter.WriteAttributeString("id", XmlConvert.ToString(LMGuid(stName)));
			this._xmlwriter.WriteAttributeString("pou-id", XmlConvert.ToString(gdPou));
			this._xmlwriter.WriteAttributeString("name", stName);
			this._xmlwriter.WriteElementString("interface", GetMessageGuidPragma(objectGuid) + Utilities.GetSignatureFlagAttribute(sf) + stInterface);
			this._xmlwriter.WriteElementString("body", GetMessageGuidPragma(objectGuid) + stBody);
			this._xmlwriter.WriteEndElement();
		}
		
		/// <summary>
		/// Same layout as CreateMethod, but written as a pou element carrying the fixed id that the
		/// methods reference through pou-id.
		/// </summary>
		private void CreateFunctionBlock(string stName, string stInterface, string stBody, Guid objectGuid, SignatureFlag sf)
		{
			this._xmlwriter.WriteStartElement("pou");
			this._xmlwriter.WriteAttributeString("inhibit-online-change", XmlConvert.ToString(true));
			this._xmlwriter.WriteAttributeString("id", XmlConvert.ToString(LMGuid("{0C68CD88-B665-4BE6-B607-22A3774EABEA}")));
			this._xmlwriter.WriteAttributeString("name", stName);
			this._xmlwriter.WriteElementString("interface", GetMessageGuidPragma(objectGuid) + Utilities.GetSignatureFlagAttribute(sf) + stInterface);
			this._xmlwriter.WriteElementString("body", GetMessageGuidPragma(objectGuid) + stBody);
			this._xmlwriter.WriteEndElement();			
		}

		/// <summary>
		/// Produces structured text fragments in one reusable StringBuilder. Each producer appends
		/// to _sbTemp and returns through GetReturnValue, which empties it, so consecutive calls
		/// don't leak text into each other. The hashtables map item paths to the array indices that
		/// the tree-walking routines share.
		/// </summary>
		private class LanguageModelHelper
		{
			/// <summary>
			/// With instance index 2 and array index 5, the write-copy helpers yield
			/// "__writeCopy_2[5]".
			/// </summary>
			private const string WriteCopiesBaseName = "__writeCopy";

			private DataSourceSelection _obj;
			private string _stObjectName;
			private IDataSourceItem _sentinel;
			/// <summary>
			/// Path of a leaf item mapped to its leaf index n, used in __DataItemLeafName{n},
			/// __DataItems[n] and __DataItemLeafNodes[n]. Filled by DeclareDataItems.
			/// </summary>
			private Hashtable _htVariableItems;
			/// <summary>
			/// Path of a branch item mapped to its branch index n, used in __DataItemBranchName{n},
			/// __DataItemChildrenArray{n} and __DataItemBranchNodes[n].
			/// </summary>
			private Hashtable _htItems;
			private Hashtable _htAddressInfo;

			private StringBuilder _sbTemp = new StringBuilder();

			/// <summary>
			/// The selection must return exactly one top-level item from GetItems(true). That item
			/// becomes the root for every tree walk below.
			/// </summary>
			public LanguageModelHelper(DataSourceSelection obj, string stObjectName)
			{
				Debug.Assert(obj != null);

				this._obj = obj;
				IDataSourceItem[] sentinels = this._obj.GetItems(true);
				Debug.Assert(sentinels.Length == 1);
				this._sentinel = sentinels[0];
				this._stObjectName = stObjectName;
				this._htVariableItems = new Hashtable();
				this._htItems = new Hashtable();
				this._htAddressInfo = new Hashtable();
			}

			/// <summary>
			/// The supplied declarations are placed verbatim between VAR and END_VAR.
			/// </summary>
			public string InitFbInterface(string stBody)
			{
				string stFbName = Common.GetFunctionBlockName(this._stObjectName, "InitSelection", true);
				
				this._sbTemp.Append("{implicit on}\r\n");
				this._sbTemp.AppendFormat("FUNCTION_BLOCK {0}\r\n", stFbName);
				this._sbTemp.Append("VAR\r\n");
				this._sbTemp.AppendFormat("{0}\r\n", stBody);
				this._sbTemp.Append("END_VAR\r\n");
				this._sbTemp.Append("{implicit off}\r\n");
				
				return this.GetReturnValue();
			}

			public string InitFbBody
			{
				get
				{
					return String.Empty;
				}
			}

			public static string InitFbMyInitInterface
			{
				get
				{
					return String.Format("METHOD {0}: BOOL\r\n", "Initialize");
				}
			}

			public string InitFbMyInitBody
			{
				get
				{
					try
					{
						return this.GetReturnValue();
					}
					catch (Exception)
					{
						return String.Empty;
					}					
				}
			}

			public static string InitFbMyInitDataSourceInterface
			{
				get
				{
					return String.Format("METHOD {0}: BOOL\r\nVAR_INPUT\r\n\tpDataSource: POINTER TO DataSource;\r\nEND_VAR\r\n", "InitializeDataSource");
				}
			}

			/// <summary>
			/// With a non-empty sentinel, the data source gets one top-level item (the address of
			/// __&lt;sentinel&gt;ITF__) and the name "&lt;sentinel&gt;.&lt;first child&gt;". For
			/// example, "App" with first child "Main" yields 'App.Main'. Without children, pointer
			/// and count are 0 and the name is empty. Any exception yields an empty body.
			/// </summary>
			public string InitFbMyInitDataSourceBody(IList<VolatileVariablePathItem> updateByDefaultItems)
			{
				try
				{
					this._sbTemp.Append("{implicit on}\r\n");
					
					if (_sentinel != null && _sentinel.ChildCount > 0)
					{
						IDataSourceItem itemPou = _sentinel.GetChild(0);
						this._sbTemp.AppendFormat("pDataSource^._allTopLevelItems := ADR(__{0}ITF__);\r\n", _sentinel.Name);
						this._sbTemp.AppendFormat("pDataSource^._allTopLevelCount := 1;\r\n");
						this._sbTemp.AppendFormat("pDataSource^._stName := '{0}.{1}';\r\n", this._sentinel.Name, itemPou.Name);
					}
					else
					{
						this._sbTemp.AppendFormat("pDataSource^._allTopLevelItems := 0;\r\n");
						this._sbTemp.AppendFormat("pDataSource^._allTopLevelCount := 0;\r\n");
						this._sbTemp.AppendFormat("pDataSource^._stName := '{0}';\r\n", String.Empty);
					}
					
					if (updateByDefaultItems.Count > 0)
					{
						this._sbTemp.Append("{IF defined(variable:__DATASERVER_VERSION_3_1_2_0)}");
						
						for (int i = 0; i < updateByDefaultItems.Count; i++)
						{
							this._sbTemp.AppendFormat("DATASOURCE_UPDATEBYDEFAULT_ARRAY[{0}] := ADR(DATASOURCE_UPDATEBYDEFAULT_STR{0});\r\n", i);
						}
						
						this._sbTemp.AppendFormat("pDataSource^._defaultUpdateItems.diUpdateItems := {0};\r\n", updateByDefaultItems.Count);
						this._sbTemp.AppendFormat("pDataSource^._defaultUpdateItems.ppItemStrings := ADR(DATASOURCE_UPDATEBYDEFAULT_ARRAY);\r\n", updateByDefaultItems.Count);
						
						this._sbTemp.Append("{END_IF}");
					}
					
					this._sbTemp.Append("{implicit off}\r\n");
					
					return this.GetReturnValue();
				}
				catch (Exception)
				{
					return String.Empty;
				}					
			}

			/// <summary>
			/// Returns the accumulated text and clears the shared buffer, so the next producer
			/// starts empty.
			/// </summary>
			private string GetReturnValue()
			{
				string stReturn = this._sbTemp.ToString();
				this._sbTemp.Remove(0, this._sbTemp.Length);

				return stReturn;
			}

			/// <summary>
			/// Depth-first, pre-order walk from the sentinel that hands out consecutive indices.
			/// Each IVariableDataSourceItem takes the next leaf index and a name constant. Every
			/// other item takes the next branch index, a name constant and a children array sized
			/// to its valid children. Invalid items and their subtrees consume no index. For
			/// example, root R with leaves a and b gives branch 0 = R, leaves 0 = a and 1 = b, and
			/// ARRAY[0..1].
			/// </summary>
			private void DeclareDataItems(StringBuilder sbTemp, ref int nBranchPos, ref int nLeafPos)
			{
				this.DeclareDataItems(this._sentinel, sbTemp, ref nBranchPos, ref nLeafPos);
			}

			private void DeclareDataItems(IDataSourceItem item, StringBuilder sbTemp, ref int nBranchPos, ref int nLeafPos)
			{
				if (item.HasAttribute(DataSourceItemAttributes.Invalid))
				{
					return;
				}

				int nLength = item.Name.Length;

				if (item is IVariableDataSourceItem)
				{
					this._htVariableItems[item.Path] = nLeafPos;

					sbTemp.AppendFormat("__DataItemLeafName{0} : STRING({1}) := '{2}';\r\n", nLeafPos, nLength, item.Name);

					nLeafPos++;
				}
				else
				{
					this._htItems[item.Path] = nBranchPos;

					int nValidChilds = 0;
					foreach (IDataSourceItem child in item.GetItems())
					{
						if (!child.HasAttribute(DataSourceItemAttributes.Invalid))
						{
							nValidChilds++;
						}
					}
					
					sbTemp.AppendFormat("__DataItemBranchName{0} : STRING({1}) := '{2}';\r\n", nBranchPos, nLength, item.Name);
					
					sbTemp.AppendFormat("__DataItemChildrenArray{0} : ARRAY[0..{1}] OF Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode;\r\n", nBranchPos, nValidChilds - 1);

					nBranchPos++;
				}
				
				foreach (IDataSourceItem child in item.GetItems())
				{
					DeclareDataItems(child, sbTemp, ref nBranchPos, ref nLeafPos);
				}
			}

			/// <summary>
			/// Maps a base type class to a PlcDataItemType member name. A non-base type throws
			/// ArgumentException, and a base type without a case maps to Iec_None.
			/// </summary>
			private static string GetPlcDataItemType(IVariableDataSourceItem item)
			{
				string stType = null;

				TypeClass tc = item.TypeClass;

				if (!Common.IsBaseType(tc))
					throw new System.ArgumentException("No basic type class for a variable data source item");

				switch (tc)
				{
					case TypeClass.Bool: stType = "Iec_Bool"; break;
					case TypeClass.Bit: stType = "Iec_Bit"; break;
					case TypeClass.Byte: stType = "Iec_Byte"; break;
					case TypeClass.Word: stType = "Iec_Word"; break;
					case TypeClass.DWord: stType = "Iec_Dword"; break; 
					case TypeClass.LWord: stType = "Iec_Lword"; break; 
					case TypeClass.SInt: stType = "Iec_Sint"; break;
					case TypeClass.Int: stType = "Iec_Int"; break;
					case TypeClass.DInt: stType = "Iec_Dint"; break;
					case TypeClass.LInt: stType = "Iec_Lint"; break;
					case TypeClass.USInt: stType = "Iec_Usint"; break;
					case TypeClass.UInt: stType = "Iec_Uint"; break;
					case TypeClass.UDInt: stType = "Iec_Udint"; break;
					case TypeClass.ULInt: stType = "Iec_Ulint"; break;
					case TypeClass.Real: stType = "Iec_Real"; break;
					case TypeClass.LReal: stType = "Iec_Lreal"; break;
					case TypeClass.String: stType = "Iec_String"; break;
					case TypeClass.WString: stType = "Iec_Wstring"; break;
					case TypeClass.Time: stType = "Iec_Time"; break;
					case TypeClass.Ltime: stType = "Iec_Ltime"; break;
					case TypeClass.Date: stType = "Iec_Date"; break;
					case TypeClass.DateAndTime: stType = "Iec_DataAndTime"; break;
					case TypeClass.TimeOfDay: stType = "Iec_TimeOfDay"; break;
					case TypeClass.Enum: stType = "Iec_Enum"; break;
					default: stType = "Iec_None"; break;
				}

				return stType;
			}
			
			/// <summary>
			/// Read and ReadWrite map to their own names; every other value maps to None.
			/// </summary>
			private static string GetAccessRight(IVariableDataSourceItem item)
			{
				string stAccessRight = null;

				switch (item.AccessRight)
				{
					case DataSourceAccessRights.Read: stAccessRight = "Read"; break;
					case DataSourceAccessRights.ReadWrite: stAccessRight = "ReadWrite"; break;
					default: stAccessRight = "None"; break;
				}
				
				return stAccessRight;
			}

			/// <summary>
			/// Absolute addresses fill area, offset, bit offset, info type and size in
			/// __DataItemsAbsoluteAdressInfo. All others fill only size and the OnlySize type in
			/// __DataItemsAdressInfo. The size is emitted as SIZEOF of the qualified name, so the
			/// PLC compiler computes it. The caller chooses the slot in the matching array.
			/// </summary>
			private void InitializeAddressInfo(IVariableDataSourceItem item, StringBuilder sbTemp, ref int nPos)
			{
				Debug.Assert(item.AddressInfo != null);

				if (item.AddressInfo is IAbsoluteAddressInfo)
				{
					IAbsoluteAddressInfo info = (IAbsoluteAddressInfo)(item.AddressInfo);

					sbTemp.AppendFormat("__DataItemsAbsoluteAdressInfo[{0}].Area := {1};\r\n", nPos, info.Area);
					sbTemp.AppendFormat("__DataItemsAbsoluteAdressInfo[{0}].Offset := {1};\r\n", nPos, info.Offset);
					sbTemp.AppendFormat("__DataItemsAbsoluteAdressInfo[{0}].BitOffset := {1};\r\n", nPos, info.BitOffset);
					sbTemp.AppendFormat("__DataItemsAbsoluteAdressInfo[{0}].InfoType := PlcAddressInfoType.Absolute;\r\n", nPos);
					sbTemp.AppendFormat("__DataItemsAbsoluteAdressInfo[{0}].Size := SIZEOF({1});\r\n", nPos, (item as IDataSourceItem).QualifiedName);
				}
				else
				{
					sbTemp.AppendFormat("__DataItemsAdressInfo[{0}].Size := SIZEOF({1});\r\n", nPos, (item as IDataSourceItem).QualifiedName);
					sbTemp.AppendFormat("__DataItemsAdressInfo[{0}].InfoType := PlcAddressInfoType.OnlySize;\r\n", nPos);
				}
			}

			/// <summary>
			/// Emits the __DataItems entry at the leaf index stored in _htVariableItems, so
			/// DeclareDataItems must have run first; the unboxing cast throws if the path is
			/// missing. Id comes from a running counter in traversal order and need not equal the
			/// leaf index.
			/// </summary>
			private void InitializeDataItem(IDataSourceItem itemInto, StringBuilder sbTemp, ref int nId, ref int nPosAbsoluteAddressInfo, ref int nPosAddressInfo, WriteCopyCollectionHelper writeCopiesHelper)
			{
				if (!(itemInto is IVariableDataSourceItem))
					throw new System.ArgumentException("No variable data source item");

				IVariableDataSourceItem item = (IVariableDataSourceItem)(itemInto);

				object nPosDataItem = this._htVariableItems[(item as IDataSourceItem).Path];
				int nPosKK = (int)(nPosDataItem);

				sbTemp.AppendFormat("__DataItems[{0}].SymbolicName := ADR(__DataItemLeafName{0});\r\n", nPosKK);
				sbTemp.AppendFormat("__DataItems[{0}].Id := {1};\r\n", nPosKK, nId++);
				sbTemp.AppendFormat("__DataItems[{0}].DataType := PlcDataItemType.{1};\r\n", nPosKK, GetPlcDataItemType(item));
				sbTemp.AppendFormat("__DataItems[{0}].Access := PlcDataItemAccess.{1};\r\n", nPosKK, GetAccessRight(item));

				// ReferenceCount is set to 1 only when MonitorByDefault equals "true", ignoring
				// case.
				if ((item as IDataSourceItem).HasAttribute("MonitorByDefault") &&
					String.Compare((item as IDataSourceItem).GetAttributeValue("MonitorByDefault"), "true", StringComparison.OrdinalIgnoreCase) == 0)
				{
					sbTemp.AppendFormat("__DataItems[{0}].ReferenceCount := 1;\r\n", nPosKK);
				}

				// Each leaf takes the next slot in whichever address array matches its kind. For
				// example, leaves that are absolute, relative, absolute get absolute slots 0 and 1
				// and relative slot 0.
				int nPosAdressInfoLocal;
				if (item.AddressInfo is IAbsoluteAddressInfo)
				{
					nPosAdressInfoLocal = nPosAbsoluteAddressInfo++;
					InitializeAddressInfo(item, sbTemp, ref nPosAdressInfoLocal);
					sbTemp.AppendFormat("__DataItems[{0}].AddressInfo := ADR(__DataItemsAbsoluteAdressInfo[{1}]);\r\n", nPosKK, nPosAdressInfoLocal);
				}
				else
				{
					nPosAdressInfoLocal = nPosAddressInfo++;
					InitializeAddressInfo(item, sbTemp, ref nPosAdressInfoLocal);
					sbTemp.AppendFormat("__DataItems[{0}].AddressInfo := ADR(__DataItemsAdressInfo[{1}]);\r\n", nPosKK, nPosAdressInfoLocal);
				}
				
				sbTemp.AppendFormat("__DataItems[{0}].ValueAddress := ADR({1});\r\n", nPosKK, (item as IDataSourceItem).QualifiedName);

				// The write-copy address combines a per-type array index with the next element
				// index in that array from the helper.
				int nTypeInstanceIndex = writeCopiesHelper.GetTypeInstanceIndex(item.Type);
				int nWriteCopyArrayIndex = writeCopiesHelper.GetNextTypeInstanceIndex(item.Type);

				sbTemp.AppendFormat("__DataItems[{0}].WriteCopyAddress := ADR({1});\r\n", nPosKK, this.GetWriteCopyInstance(nTypeInstanceIndex, nWriteCopyArrayIndex));
			}

			/// <summary>
			/// Links one node into the tree. A leaf gets its name pointer, a copy of its data item
			/// and a father link. A branch gets its node type (array or structured), name, children
			/// array pointer and valid child count, and its valid children fill consecutive slots.
			/// A branch without a parent gets father 0.
			/// </summary>
			private void InitializeDataItemNode(IDataSourceItem item, StringBuilder sbTemp)
			{
				if (item is IVariableDataSourceItem)
				{
					object nPosDataItem = this._htVariableItems[item.Path];
				
					Debug.Assert(nPosDataItem != null);

					sbTemp.AppendFormat("__DataItemLeafNodes[{0}]._pstName := ADR(__DataItemLeafName{0});\r\n", nPosDataItem);
					sbTemp.AppendFormat("__DataItemLeafNodes[{0}]._DataItem := __DataItems[{0}];\r\n", nPosDataItem);
					sbTemp.AppendFormat("{{IF defined(variable:__DATASERVER_VERSION_3_0_2_0)}}\t\r\n" +
					                    "\t__DataItems[{0}]._pNode := ADR(__DataItemLeafNodes[{0}]);\r\n" +
					                    "{{END_IF}}\r\n" +
					                    "", nPosDataItem);
					
					if (item.Parent != null)
					{
						object nPosBranch = this._htItems[item.Parent.Path];
						
						Debug.Assert(nPosBranch != null);
						
						sbTemp.AppendFormat("__DataItemLeafNodes[{0}]._Father := __DataItemBranchNodes[{1}];\r\n", nPosDataItem, nPosBranch);
					}
				}
				else
				{
					object nPosBranch = this._htItems[item.Path];
					
					if (item is IArrayDataSourceItem)
						sbTemp.AppendFormat("__DataItemBranchNodes[{0}]._type := Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.ArrayNode;\r\n", nPosBranch);
					else
						sbTemp.AppendFormat("__DataItemBranchNodes[{0}]._type := Data_Server.SymbolicVarsBase.Collections.InstancePathBuildingNodeType.StructuredNode;\r\n", nPosBranch);
					
					sbTemp.AppendFormat("__DataItemBranchNodes[{0}]._pstName := ADR(__DataItemBranchName{0});\r\n", nPosBranch);
					
					
					IDataSourceItem[] childs = item.GetItems();
					
					int nValidChilds = 0;
					foreach (IDataSourceItem child in childs)
					{
						if (!child.HasAttribute(DataSourceItemAttributes.Invalid))
						{
							nValidChilds++;
						}
					}

					sbTemp.AppendFormat("__DataItemBranchNodes[{0}]._pChildren := ADR(__DataItemChildrenArray{0});\r\n", nPosBranch);
					sbTemp.AppendFormat("__DataItemBranchNodes[{0}]._iChildCount := {1};\r\n", nPosBranch, nValidChilds);

					// nPos counts only valid children, so slots stay dense and agree with
					// _iChildCount and the array bound declared in DeclareDataItems.
					int nPos = 0;
					foreach (IDataSourceItem child in childs)
					{
						if (child.HasAttribute(DataSourceItemAttributes.Invalid))
						{
							continue;
						}
						
						if (child is IVariableDataSourceItem)
						{
							object nPosDataItem = this._htVariableItems[child.Path];
						
							sbTemp.AppendFormat("__DataItemChildrenArray{0}[{1}] := __DataItemLeafNodes[{2}];\r\n", nPosBranch, nPos, nPosDataItem);
						}
						else
						{
							object nPosBranchChild = this._htItems[child.Path];
						
							sbTemp.AppendFormat("__DataItemChildrenArray{0}[{1}] := __DataItemBranchNodes[{2}];\r\n", nPosBranch, nPos, nPosBranchChild);
						}
						
						nPos++;
					}
					
					if (item.Parent != null)
					{
						object nPosBranchParent = this._htItems[item.Parent.Path];
						
						sbTemp.AppendFormat("__DataItemBranchNodes[{0}]._Father := __DataItemBranchNodes[{1}];\r\n", nPosBranch, nPosBranchParent);
					}
					else
					{
						sbTemp.AppendFormat("__DataItemBranchNodes[{0}]._Father := 0;\r\n", nPosBranch);
					}
				}
			}

			private void InitializeDataItems(StringBuilder sbTemp, WriteCopyCollectionHelper writeCopiesHelper)
			{
				int nId = 0;
				int nPosAbsoluteAddressInfo = 0;
				int nPosAddressInfo = 0;

				this.InitializeDataItems(this._sentinel, sbTemp, ref nId, ref nPosAbsoluteAddressInfo, ref nPosAddressInfo, writeCopiesHelper);
			}

			/// <summary>
			/// Post-order walk: an item's children are handled before its own data item and node.
			/// Any item with no children goes to InitializeDataItem, so a non-variable item without
			/// children throws ArgumentException there.
			/// </summary>
			private void InitializeDataItems(IDataSourceItem item, StringBuilder sbTemp, ref int nId, ref int nPosAbsoluteAddressInfo, ref int nPosAddressInfo, WriteCopyCollectionHelper writeCopiesHelper)
			{
				if (item.HasAttribute(DataSourceItemAttributes.Invalid))
				{
					return;
				}
				
				if (item.ChildCount > 0)
				{
					IDataSourceItem[] childs = item.GetItems();
				
					foreach (IDataSourceItem child in childs)
					{
						this.InitializeDataItems(child, sbTemp, ref nId, ref nPosAbsoluteAddressInfo, ref nPosAddressInfo, writeCopiesHelper);
					}
				}
				
				if (item.ChildCount == 0)
				{
					this.InitializeDataItem(item, sbTemp, ref nId, ref nPosAbsoluteAddressInfo, ref nPosAddressInfo, writeCopiesHelper);
				}

				this.InitializeDataItemNode(item, sbTemp);
			}

			/// <summary>
			/// Creates a fresh write-copy helper and walks the tree from the sentinel, counting
			/// branches, leaves and leaves without absolute address info. Each leaf's type is
			/// registered on the helper.
			/// </summary>
			private void GetDataItemCount(ref int nBranches, ref int nLeafs, ref int nLeafsWithNoAbsoluteAddressInfo, out WriteCopyCollectionHelper writeCopiesHelper)
			{
				writeCopiesHelper = new WriteCopyCollectionHelper();
				this.GetDataItemCount(this._sentinel, ref nBranches, ref nLeafs, ref nLeafsWithNoAbsoluteAddressInfo, writeCopiesHelper);
			}
		
			private void GetDataItemCount(IDataSourceItem item, ref int nBranches, ref int nLeafs, ref int nLeafsWithNoAbsoluteAddressInfo, WriteCopyCollectionHelper writeCopiesHelper)
			{
				if (item.HasAttribute("Invalid"))
				{
					return;
				}

				if (item.ChildCount == 0)
				{
					writeCopiesHelper.AddInstance(item.Type);
					if (item is IVariableDataSourceItem)
					{
						IVariableDataSourceItem variable = (IVariableDataSourceItem)(item);
						if (!(variable.AddressInfo is IAbsoluteAddressInfo))
							nLeafsWithNoAbsoluteAddressInfo++;
					}
					nLeafs++;
				}
				else
				{
					nBranches++;
				}

				if (item.ChildCount > 0)
				{
					IDataSourceItem[] childs = item.GetItems();
				
						foreach (IDataSourceItem child in childs)
						{
							this.GetDataItemCount(child, ref nBranches, ref nLeafs, ref nLeafsWithNoAbsoluteAddressInfo, writeCopiesHelper);
						}
				}
			}
		
			/// <summary>
			/// Index 2 gives "__writeCopy_2".
			/// </summary>
			private string GetWriteCopyArray(int iInstanceIndex)
			{
				return string.Format("{0}_{1}",
				                     WriteCopiesBaseName,
				                     iInstanceIndex);
			}

			private string GetWriteCopyInstance(int iInstanceIndex, Int32 iArrayIndex)
			{
				return string.Format("{0}[{1}]",
				                     this.GetWriteCopyArray(iInstanceIndex),
				                     iArrayIndex);
			}
		}
	}
}
