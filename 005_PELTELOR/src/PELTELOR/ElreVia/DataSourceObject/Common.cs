/*
 * Static helpers for data server and data source objects: finding the application or visualization
 * an object belongs to, building a tree of visualizations with their frame contents, and turning
 * an application's compile context into a tree of data source items for programs, function blocks
 * and their variables. GetItems builds the symbol tree: it creates a device node and an
 * application node, runs WalkSignature on each program and function block, which calls
 * WalkVariable, WalkArrayItem and CreateVariableOrConstItem for each variable, while AddTypes
 * gathers user-defined types into a GeneratedTypeList. CreateFrameTable builds the visualization
 * tree through CreateFrameCalltreeNode and the recursive CreateFrameVisus. Many branches depend on
 * the compiler version in use. The only static state is three caches filled on first use: two
 * library display names and one scanner.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TaskConfigUtilities;
using PELTELOR.ElreVia.PlcLogicObject;

using System.Collections.Generic;
using PELTELOR.ElreVia.RepositoryElementsResolver;
using System.Linq;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>
	/// Utility Class
	/// </summary>
	public abstract class Common
	{
		#region Constants

		/// <summary>
		/// Member name that ExtractVisualizationNodesBefore343 reads from a frame element to reach
		/// its contained visualization nodes.
		/// </summary>
		public const string FRAME_REFERENCES = "m_References";

		public const string DriverLibraryPlaceholder = "StandardMonitoringDataServer";
		public const string DataserverLibraryPlaceholder = "DataServer";

		#endregion

		/// <summary>
		/// Backing field for the Scanner property. It is created on first access and then shared by
		/// every later call.
		/// </summary>
		private static IScanner s_scanner;
		/// <summary>
		/// Caches for the two library display names. Null means not yet resolved; once set, they
		/// are never reset for the life of the process.
		/// </summary>
		private static string s_DataserverLibraryToUse;
		private static string s_DataserverDriverLibraryToUse;

		public static string DataServerLibraryToUse
		{
			get
			{
				// After the first successful or fallback assignment, every later call returns the
				// cached name without asking the resolver again.
				if (s_DataserverLibraryToUse != null)
				{
					return s_DataserverLibraryToUse;
				} 
				try
				{
					// Any exception from the resolver is caught, and the fixed display name below
					// is cached in place of the resolved one.
					s_DataserverLibraryToUse = ResolverInstances.LibraryResolver.GetLibraryDisplayName("PELTELOR.ElreVia.DataSourceObject.DataServerLibrary");
				}
				catch
				{
					// can happen in tests where collect-directory-references destination directory is not available (and only local compiled snapshot libraries are available)
					s_DataserverLibraryToUse = "Data Server, 3.3.0.0 (System)";
				}
				return s_DataserverLibraryToUse;
			}
		}

		public static string DriverLibraryToUse
		{
			get
			{
				// Same caching pattern as DataServerLibraryToUse: the first call resolves or falls
				// back, and later calls return the stored value.
				if (s_DataserverDriverLibraryToUse != null)
				{
					return s_DataserverDriverLibraryToUse;
				}
				try
				{
					s_DataserverDriverLibraryToUse = ResolverInstances.LibraryResolver.GetLibraryDisplayName("PELTELOR.ElreVia.DataSourceObject.StandardDriverLibrary");
				}
				catch
				{
					// can happen in tests where collect-directory-references destination directory is not available (and only local compiled snapshot libraries are available)
					s_DataserverDriverLibraryToUse = "Standard Monitoring Data Server Driver, 3.3.0.0 (System)";
				}
				return s_DataserverDriverLibraryToUse;
			}
		}

		public static ICompilerVersionManager CompilerVersionManager
		{
			get
			{
				// Not cached: the system instance is looked up from the component manager on every
				// access.
				return (ICompilerVersionManager)
					ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
						typeof(ICompilerVersionManager).FullName);
			}
		}

		/// <summary>
		/// Strict form of the application lookup. It throws InvalidOperationException both for a
		/// null meta object and when no ancestor is an application. ApplicationGuidMos is the
		/// tolerant form that returns Guid.Empty.
		/// </summary>
		public static Guid ApplicationGuid(IMetaObject metaObject)
		{
			if (metaObject == null)
				throw new InvalidOperationException("This object does not belong to a meta object.");

			// GetApplicationGuid also accepts the object itself, so an application object returns
			// its own guid.
			Guid ret = Common.GetApplicationGuid(metaObject.ProjectHandle, metaObject.ObjectGuid);

			if(ret == Guid.Empty)
				throw new InvalidOperationException("DataSource.ApplicationGuid, Application not found");

			return ret;
		}

		/// <summary>
		/// Both arguments are required. When the algorithms object also implements
		/// IVisualObjectSearchAlgorithms2, the context-aware lookup is used, and it is given the
		/// application's project handle and guid. Otherwise only the visualization's own project
		/// handle and guid are passed.
		/// </summary>
		public static string GetVisualizationPath(
			IMetaObject metaObject, int nProjectHandleApp, Guid gdApp, IVisualObjectSearchAlgorithms algorithms)
		{
			if (metaObject == null) throw new ArgumentNullException("metaObject");
			if (algorithms == null) throw new ArgumentNullException("algorithms");
			IVisualObjectSearchAlgorithms2 a2 = (algorithms as IVisualObjectSearchAlgorithms2);
			if (a2 != null)
			{
				return a2.GetVisualizationPathWithContext(metaObject.ProjectHandle, metaObject.ObjectGuid, nProjectHandleApp, gdApp);
			}
			return algorithms.GetVisualizationPath(metaObject.ProjectHandle, metaObject.ObjectGuid);
		}

		/// <summary>
		/// Builds a dotted path by walking from the object up through its parents and prepending
		/// each name. PLC logic objects are left out, and the walk stops after the first device has
		/// been added. Example: a chain Visu, App, Plc Logic, Device gives "Device.App.Visu".
		/// </summary>
		public static string GetVisualizationPathOld(IMetaObject metaObject)
		{
			if (metaObject == null) throw new ArgumentNullException("metaObject");
			string stResult = String.Empty;
			for (IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(
				metaObject.ProjectHandle,
				metaObject.ObjectGuid);
				mosChild != null;
				mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(
					metaObject.ProjectHandle,
					mosChild.ParentObjectGuid
				)
				)
			{
				if (!typeof(IPlcLogicObject).IsAssignableFrom(mosChild.ObjectType))
				{
					// The first name is used without a separator, so the result never starts with
					// a dot.
					if (stResult == String.Empty)
						stResult = mosChild.Name;
					else
						stResult = mosChild.Name + "." + stResult;
				}
				// The device check comes after the name is added, so the device name is the
				// leftmost segment of the path.
				if (typeof(IDeviceObject).IsAssignableFrom(mosChild.ObjectType))
					break;
			}

			return stResult;
		}

		/// <summary>
		/// Every failure, including a null stub or the exception thrown for a missing application,
		/// is turned into Guid.Empty. Callers therefore test for Guid.Empty rather than catching.
		/// </summary>
		public static Guid ApplicationGuidMos(IMetaObjectStub metaObjectStub)
		{		
			try
			{
				if(metaObjectStub == null)
					throw new InvalidOperationException("This object does not belong to a meta object stub.");						
				Guid ret = Common.GetApplicationGuid(
					metaObjectStub.ProjectHandle,
					metaObjectStub.ObjectGuid);

				if(ret == Guid.Empty)
					throw new InvalidOperationException("ApplicationGuid, Application not found");

				return ret;
			}
			catch
			{
				return Guid.Empty;
			}
		}		

		/// <summary>
		/// Passes the same selection array to every node. An empty node array does nothing.
		/// </summary>
		public static void UpdateFrameTableForDataServerItems(IVisualCallTreeNode[] nodes, IDataSourceSelection[] dataSourceSelections)
		{
			foreach (IVisualCallTreeNode node in nodes)
			{
				node.Update(dataSourceSelections);
			}
		}
		
		/// <summary>
		/// Scans every object in the data server's project, keeps the visualizations that belong to
		/// the same application as the data server, and makes one top-level node for each. Each
		/// frame element inside those visualizations gets a child frame node, which
		/// CreateFrameVisus expands recursively. ApplicationGuid throws before the loop if the data
		/// server has no application ancestor.
		/// </summary>
		public static IVisualCallTreeNode[] CreateFrameTable(IMetaObject metaObjectDataServer, IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2)
		{
			IObjectManager objMgr = SystemInstances.ObjectMgr;;

			// GetAllObjects covers the whole project, so visualizations of other applications are
			// collected here and filtered out inside the loop.
			Guid[] guids = objMgr.GetAllObjects(
				metaObjectDataServer.ProjectHandle);

			// find all visualisations
			System.Guid guidApp = ApplicationGuid(metaObjectDataServer);
			ArrayList visuMetaObjectStubs = new ArrayList();
			foreach (Guid gd in guids)
			{
				IMetaObjectStub mos = objMgr.GetMetaObjectStub(metaObjectDataServer.ProjectHandle, gd);
				if (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
					visuMetaObjectStubs.Add(mos);
			}

			// copy
			IMetaObjectStub[] mosVisus = new IMetaObjectStub[visuMetaObjectStubs.Count];
			visuMetaObjectStubs.CopyTo(mosVisus);

			// caller tree nodes for visualizations
			ArrayList al = new ArrayList();

			// Compilers older than the version checked here get their node names from the
			// parent-chain walk in GetVisualizationPathOld. Newer ones ask the search algorithms
			// for the path.
			bool bOldVisuPathGetter = (CompilerVersionManager.CompilerVersionToUse() < new Version(3, 3, 0, 0));

			foreach (IMetaObjectStub mosVisu in mosVisus)
			{
                // Each visualization is handled in its own try block. A failure drops only that
                // visualization and whatever part of its subtree was not yet built, and the rest
                // of the table is still produced.
                try
                {
                    // check if the visu is part of the same application!
                    Guid guidVisuApplication = ApplicationGuidMos(mosVisu);
                    // Visualizations whose application cannot be found return Guid.Empty from
                    // ApplicationGuidMos and are skipped.
                    if (guidVisuApplication != Guid.Empty && guidVisuApplication == guidApp)
                    {
                        IMetaObject moVisu = objMgr.GetObjectToRead(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                        if (moVisu != null)
                        {
                            string stNameVisu;
                            if (bOldVisuPathGetter)
                            {
                                stNameVisu = GetVisualizationPathOld(moVisu);
                            }
                            else
                            {
                                stNameVisu = GetVisualizationPath(moVisu, metaObjectDataServer.ProjectHandle, guidApp, visualObjectSearchAlgorithms2);
                            }

                            // The node is named after the computed path. The IVisualObject is
                            // needed only to enumerate its elements below.
                            IVisualObject visu = (IVisualObject)moVisu.Object;
                            IVisualCallTreeNode visuNode = new VisuVisualCallTreeNode(
                                      stNameVisu
                                );
                            al.Add(visuNode);

                            // scan all visu elements inside the visu
                            foreach (IVisualElem elem in GetVisuElems(visu))
                            {
                                if (elem.IsFrame)
                                {// Frame element internally uses other visualizations
                                    IVisualFrameInfo visuFrameInfo = elem.FrameInformation;

                                    IVisualCallTreeNode frameNode = CreateFrameCalltreeNode(visuNode, elem);
                                    string[] frameVisus = visuFrameInfo.ContainedVisualizations;

                                    // recursively scan frame for used visualizations
                                    CreateFrameVisus(
                                        frameNode,
                                        frameVisus,
                                        mosVisus,
										visu.MetaObject.ProjectHandle,
										guidApp,
                                        visualObjectSearchAlgorithms2);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // exception must not break assignment generation!
                }
			}

			// Converts the untyped list into the array callers expect. If no visualization
			// matches, the array is empty.
			IVisualCallTreeNode[] ivtna = new IVisualCallTreeNode[al.Count];
			al.CopyTo(ivtna);
			return ivtna;

		}

		/// <summary>
		/// Creates a frame node named after the element's instance name and attaches it to
		/// nodeParent. The node carries the visualization nodes taken from the element's data. The
		/// assertions only run in debug builds, so release callers must already pass a non-null
		/// parent and a frame element.
		/// </summary>
		static IVisualCallTreeNode CreateFrameCalltreeNode(IVisualCallTreeNode nodeParent, IVisualElem elem)
		{
			Debug.Assert(nodeParent != null, "nodeParent != null");
			Debug.Assert(elem.IsFrame, "elem.IsFrame");

			List<IVisualizationNode> replacementList = new List<IVisualizationNode>();

            // depending on the compiler version this has to be done differently
            //  - before 3.4.3.0 we had a "references" child that contained the new nodes
            //  - since V3.4.3.0 all the elements of the frame have been replaced
			if (CompilerVersions.GE_V34_3)
			{
				ExtractVisualizationNodes(elem, replacementList);
			}
			else
			{
				ExtractVisualizationNodesBefore343(elem, replacementList);
			}

			IVisualCallTreeNode node = new FrameVisualCallTreeNode(
				elem.InstanceName, replacementList
				);
			nodeParent.AddNode(node);

			return node;
		}

		/// <summary>
		/// Collects visualization nodes from the element's description tree after refreshing the
		/// element's structure. Results are appended to replacementList, which callers pass in
		/// empty.
		/// </summary>
		private static void ExtractVisualizationNodes(IVisualElem elem, List<IVisualizationNode> replacementList)
		{
			Debug.Assert(elem != null, "elem != null");
			Debug.Assert(replacementList != null, "replacementList != null");
			// get new set of visu data
			// The structure update runs before the description tree is read.
			elem.Update(VisualUpdateFlags.VisualElemStructureUpdate);
			ITypeNodeTree desc = elem.DescriptionTree;
			foreach (ITypeNode inst in desc.TypeNodes)
			{
				ExtractVisualizationNodesRecursive(inst, replacementList);
			}
		}

		/// <summary>
		/// Depth-first and pre-order. A node is added before its children, and the children of a
		/// matching node are searched as well, so nested visualization nodes are all collected.
		/// </summary>
		private static void ExtractVisualizationNodesRecursive(ITypeNode current, List<IVisualizationNode> replacementList)
		{
			IVisualizationNode iVisNode = current as IVisualizationNode;

			if (iVisNode != null)
			{
				replacementList.Add(iVisNode);
			}

			foreach (ITypeNode child in current)
			{
				ExtractVisualizationNodesRecursive(child, replacementList);
			}
		}

		/// <summary>
		/// Pre-343 layout: the "m_References" member holds a type node whose children are scanned.
		/// Only children that are dynamic arrays are used, and every element of those arrays is
		/// taken as a visualization node. If the member is missing, the list stays empty.
		/// </summary>
		private static void ExtractVisualizationNodesBefore343(IVisualElem elem, List<IVisualizationNode> replacementList)
		{
			Debug.Assert(elem != null, "elem != null");
			Debug.Assert(replacementList != null, "replacementList != null");
			IVisualElemMember member = elem.GetVisualElemMember(FRAME_REFERENCES);
			if (member != null)
			{
				ITypeNode containedInternalVisusTypeNode = (ITypeNode)member.Value;

				foreach (ITypeNode node in containedInternalVisusTypeNode)
				{
					if (node is IDynamicArrayNode)
					{
						IDynamicArrayNode danode = (IDynamicArrayNode)node;
						foreach (ITypeNode intvisu in danode)
						{
							// The cast throws InvalidCastException if an array element is not a
							// visualization node. In CreateFrameTable that exception is absorbed
							// by the per-visualization catch.
							replacementList.Add((IVisualizationNode)intvisu);
						}
					}
				}
			}
		}

		/// <summary>
		/// The out values start as copies of the inputs. They keep those values, and the method
		/// returns null, when the handle is negative or no search algorithms are given. When
		/// FindVisualization runs, the outs hold whatever it reports, and a stub is read only if it
		/// returns true.
		/// </summary>
		public static IMetaObjectStub FindMetaObjectStubInAllProjectsByFullname(string stObjectName, int nSearchingProjectHandle, Guid gdVisuSearchApplication, IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2, out int iProjHandle, out Guid gdObj)
		{
			iProjHandle = nSearchingProjectHandle;
			gdObj = gdVisuSearchApplication;
			IMetaObjectStub mos = null;
			if (nSearchingProjectHandle >= 0 && visualObjectSearchAlgorithms2 != null && 
				visualObjectSearchAlgorithms2.FindVisualization(stObjectName, nSearchingProjectHandle, gdVisuSearchApplication, out iProjHandle, out gdObj))
			{
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjHandle, gdObj);				
			}
			return mos;
		}
		

		/// <summary>
		/// Newer compilers enumerate through a flat visual element list component. Older ones
		/// enumerate the element list directly, cast to IVisualElem.
		/// </summary>
		private static IEnumerable<IVisualElem> GetVisuElems(IVisualObject vo)
		{
			Debug.Assert(vo != null, "vo != null");

			if (CompilerVersions.GE_V35_1)
			{
				return GetVisuElemsFlat(vo.VisualElemList);
			}
			else
			{
				return vo.VisualElemList.Cast<IVisualElem>();
			}
		}

		private static IEnumerable<IVisualElem> GetVisuElemsFlat(IVisualElemList elems)
		{
			Debug.Assert(elems != null, "elems != null");

			// The flat list is created by component guid and must be initialized with the element
			// list before it is enumerated.
			IFlatVisualElementList list = (IFlatVisualElementList)
				ComponentManager.Singleton.CreateInstance(Guids.FlatVisualElemList);
			list.Initialize(elems);

			return list;
		}
				
		
		/// <summary>
		/// Resolves each contained visualization name, adds a node for it under parent, and
		/// recurses into that visualization's frame elements. Names that cannot be resolved or read
		/// are skipped without error. The recursion ends only when a visualization has no frame
		/// elements.
		/// </summary>
		public static void CreateFrameVisus(
			IVisualCallTreeNode parent,
			string[] frameVisus,
			IMetaObjectStub[] mosVisus,
			int nSearchingProjectHandle, Guid gdVisuSearchApplication,
			IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2
			)
		{
			// Unique names apply only among the siblings handled by this call. Each recursive call
			// starts with its own empty table, so the same name can appear again at another level.
			CaseInsensitiveHashtable visuIdents = new CaseInsensitiveHashtable();

			foreach (string frameVisuStub in frameVisus)
			{
				int iProjHandle = -1;
				Guid gdObj = Guid.Empty;
				IMetaObjectStub mosFrame = Common.FindMetaObjectStubInAllProjectsByFullname(frameVisuStub, nSearchingProjectHandle, gdVisuSearchApplication, visualObjectSearchAlgorithms2, out iProjHandle, out gdObj);
				if (mosFrame != null)
				{
					IMetaObject moFrame = SystemInstances.ObjectMgr.GetObjectToRead(
						mosFrame.ProjectHandle,
						mosFrame.ObjectGuid);
					if (moFrame != null)
					{
						IVisualObject visu = (IVisualObject)moFrame.Object;
						string name = moFrame.Name;

						// get more unique name
						int counter = 1;
						while (visuIdents.Contains(name))
							name = moFrame.Name + "_" + counter++;
						visuIdents.Add(name, null);

						IVisualCallTreeNode visuNode = new VisuVisualCallTreeNode(
							name
							);
						parent.AddNode(visuNode);

						foreach (IVisualElem elem in GetVisuElems(visu))
						{
							if (elem.IsFrame)
							{
								IVisualFrameInfo visuFrameInfo = elem.FrameInformation;

								IVisualCallTreeNode frameNode = CreateFrameCalltreeNode(visuNode, elem);
								string[] allFrames = visuFrameInfo.ContainedVisualizations;

								// recursively find all visu elements
								CreateFrameVisus(
									frameNode,
									allFrames,
									mosVisus,
									iProjHandle,
									gdVisuSearchApplication,
									visualObjectSearchAlgorithms2);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first stub whose name matches visu, ignoring case, or null when none matches
		/// or the array is empty.
		/// </summary>
		public static IMetaObjectStub FindMos(
			string visu,
			IMetaObjectStub[] mosVisus
			)
		{
			foreach (IMetaObjectStub mos in mosVisus)
			{
				if (String.Compare(mos.Name, visu, StringComparison.OrdinalIgnoreCase) == 0)
					return mos;
			}
			return null;
		}
		


		/// <summary>
		/// True for the elementary numeric, bit, string, time and date classes and for Enum.
		/// Userdef, Array, Pointer, Reference and every other class give false.
		/// CreateVariableOrConstItem relies on this to accept only constants of these types.
		/// </summary>
		public static bool IsBaseType(TypeClass tc)
		{
			if (tc == TypeClass.Bool ||
				tc == TypeClass.Bit ||
				tc == TypeClass.Byte ||
				tc == TypeClass.Word ||
				tc == TypeClass.DWord ||
				tc == TypeClass.LWord ||
				tc == TypeClass.SInt ||
				tc == TypeClass.Int ||
				tc == TypeClass.DInt ||
				tc == TypeClass.LInt ||
				tc == TypeClass.USInt ||
				tc == TypeClass.UInt ||
				tc == TypeClass.UDInt ||
				tc == TypeClass.ULInt ||
				tc == TypeClass.Real ||
				tc == TypeClass.LReal ||
				tc == TypeClass.String ||
				tc == TypeClass.WString ||
				tc == TypeClass.Time ||
				tc == TypeClass.LTime ||
				tc == TypeClass.Date ||
				tc == TypeClass.DateAndTime ||
				tc == TypeClass.TimeOfDay ||
				tc == TypeClass.Enum)
				return true;
			return false;
		}

		#region Device Application

		/// <summary>
		/// Looks only in the primary project, so guidApp must exist there; the stub is dereferenced
		/// without a null check. Returns true only when guidApp is an application and its nearest
		/// device ancestor has the name stDevice, ignoring case. stDevice is never changed.
		/// stApplication receives the application name even when the result is false.
		/// </summary>
		public static bool IsDeviceApplication(Guid guidApp, ref string stDevice, out string stApplication)
		{
			Guid guid = guidApp;
			int iProj = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProj, guid);
			Debug.Assert(mos != null);

			String stD = null;
			stApplication = null;
			if(typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
			{
				stApplication = mos.Name;
				// Walks up the parent chain until a device is found or a stub reports an empty
				// parent guid. The application itself is tested first, but it is an application
				// rather than a device, so the first match is an ancestor.
				while(mos != null)
				{
					if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
					{
						stD = mos.Name;
						break;
					}
					if (mos.ParentObjectGuid != Guid.Empty)
					{
						mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProj, mos.ParentObjectGuid);
						Debug.Assert(mos != null);
					}
					else
					{
						mos = null;
					}
				}
			}
			if (stD == null || stApplication == null)
				return false;

			if (String.Compare(stD, stDevice, StringComparison.OrdinalIgnoreCase) != 0)
				return false;

			return true;
		}

		#endregion

		#region Generic code for data source and data server alsp to get the texts
		/// <summary>
		/// Parses signature.Name with the language scanner. It returns the first identifier, or,
		/// when that identifier is followed by a comma and another identifier, the second one.
		/// Example: "a, b" gives "b". It returns null when the first token is not an identifier.
		/// </summary>
		private static string GetName(ISignature signature)
		{
			string stResult = null;
			IToken wdt = null;
			IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(
				signature.Name, false, false, false, false
				);
			sc.GetNext(out wdt);
			if (wdt.Type == TokenType.Identifier) // button
			{
				stResult = sc.GetIdentifier(wdt);
				// test for button+icon
				sc.GetNext(out wdt);
				if (wdt.Type == TokenType.Operator &&
					sc.GetOperator(wdt) == Operator.Comma)
				{
					sc.GetNext(out wdt);
					if (wdt.Type == TokenType.Identifier)
					{
						stResult = sc.GetIdentifier(wdt);
					}
				}
			}
			return stResult;
		}

		/// <summary>
		/// Returns either the structured tree (a single device node holding the application node,
		/// the signature nodes and a type root) or, when bStructuredView is false, the flat list of
		/// scalar variable items gathered by WalkVariable. Array and structure variable items go
		/// into the tree only, never into the flat list. An empty array is returned when the
		/// extended language model manager or the owning device is missing.
		/// </summary>
		public static IDataSourceItem[] GetItems(Guid gdApp, Guid gdDataServerApplication, bool bStructuredView, bool bAbsoluteAddrInfoFromRefContext)
		{
			ArrayList alItems = new ArrayList();
			ArrayList alVolatileItems = new ArrayList();

			ILanguageModelManager2 lmgr2 = SystemInstances.LanguageModelMgr as ILanguageModelManager2;

			if(lmgr2 == null)
				return new IDataSourceItem[]{};

			ICompileContext cc = null;
			// With reference-context addressing, items get address info from the reference
			// context. Otherwise they are built from the plain compile context as volatile items.
			// If the chosen context is null, the tree stays empty.
			if(bAbsoluteAddrInfoFromRefContext)
				cc = (ICompileContext)lmgr2.GetReferenceContextIfAvailable(gdApp);
			else
				cc = lmgr2.GetCompileContext(gdApp);
		
			IMetaObjectStub mosDevice = Utilities.GetOwningDevice(
				SystemInstances.Engine.Projects.PrimaryProject.Handle, gdApp
				);
			if (mosDevice == null)
				return new IDataSourceItem[]{};

			if(cc != null)
			{
				try
				{
					// Devicenode
					NamespacePathItem appNode =
						new NamespacePathItem(
							mosDevice.Name,
							mosDevice.Name,
							mosDevice.ObjectGuid);
					alItems.Add(appNode);

					// Applicationnode
					IMetaObjectStub moApp = SystemInstances.ObjectMgr.GetMetaObjectStub(
						SystemInstances.Engine.Projects.PrimaryProject.Handle, 
						gdApp);
					string stAppName = moApp.Name;
					// The qualified name joins device and application with a dot, for example
					// "Dev.App". CombinePaths builds the child names from this node's qualified
					// name.
					NamespacePathItem nodeApp = new NamespacePathItem(
						stAppName,
						mosDevice.Name + "." +  stAppName,
						moApp.ObjectGuid);
					appNode.AddItem(nodeApp);

					// The data server's application guid is passed as both guid arguments of the
					// walk info. Write-protection checks later in the walk compare against its
					// UsingApplication.
					WalkCompileContextInfo walkInfo = new WalkCompileContextInfo(cc, gdDataServerApplication, gdDataServerApplication);

					GeneratedTypeList gtl = new GeneratedTypeList();
					SymbolPathItem pt = new NamespacePathItem();
					pt.Parent = null;


					// traverse programs and function blocks, don't use LibraryTypes enumeration, as there
					// the functionblocks of e.g. the current application are missing
					ISignature[] allSigs = cc.AllSignatures;
					bool bNeedType;
					if(allSigs != null)
					{
						// Only programs and function blocks start a walk. A failure in one
						// signature is swallowed, and the rest are still walked.
						foreach(ISignature sign in allSigs)
						{
							try
							{
								if(sign.POUType != Operator.PROGRAM && sign.POUType != Operator.FUNCTION_BLOCK)
									continue;

								//git for every program or functionblock the attributes of the node
								bNeedType = WalkSignature(walkInfo, sign, nodeApp, alVolatileItems, null, null, bAbsoluteAddrInfoFromRefContext, true, true, null, false);
								// True means the signature node was kept with child items, so the
								// types of its variables are added to the shared type list.
								if (bNeedType)
								{
									AddTypes(sign, null, walkInfo, gtl, false);										
								}
							}
							catch
							{
								// continue
							}
						}
						// Only user-defined types are shown under the type root. Elementary types
						// may be in the list but are not added as nodes.
						SymbolTypeRootDataSourceItem rootnode = new SymbolTypeRootDataSourceItem();
						appNode.AddItem(rootnode);
						foreach (SymbolTypeItem tmp in gtl)
						{
							if(tmp.TypeClass == TypeClass.Userdef)
								rootnode.AddItem(tmp);
						}
					}
					// Sorting happens after all signature and type nodes are attached. An
					// exception anywhere in this block leaves whatever was added so far.
					appNode.SortItems();
				}
				catch
				{
				}
			}
			if(bStructuredView)
			{
				IDataSourceItem[] idsi = new IDataSourceItem[alItems.Count];
				alItems.CopyTo(idsi);
				return idsi;
			}
			else
			{
				IDataSourceItem[] idsi = new IDataSourceItem[alVolatileItems.Count];
				alVolatileItems.CopyTo(idsi);
				return idsi;
			}
		}

		/// <summary>
		/// The comparison is exact and case-sensitive: "read" gives ReadOnly, "readwrite" gives
		/// ReadWrite, and any other text, such as "Read" or "write", gives WriteOnly. A null
		/// argument throws.
		/// </summary>
		public static DataSourceAccessRights GetAccessRight(string stAccessRight)
		{
			if(stAccessRight.Equals("read"))
				return DataSourceAccessRights.ReadOnly;
			else if(stAccessRight.Equals("readwrite"))
				return DataSourceAccessRights.ReadWrite;
			else
				return DataSourceAccessRights.WriteOnly;
		}

		/// <summary>
		/// Rebuilds the children of itemOrg by walking signature again. When bDataSource is false,
		/// the new signature node is walked under a copy of itemOrg's parent, only the variables
		/// whose names already exist under itemOrg are kept (they inherit the old access right),
		/// and itemOrg's children are then replaced by them. When bDataSource is true, the walk
		/// appends its node under itemOrg itself and nothing is filtered or copied back. Always
		/// returns true.
		/// </summary>
		public static bool UpdateDataSourceItems(
			IDataSourceItem itemOrg,
			WalkCompileContextInfo walkInfo,
			ISignature signature,
			bool bAbsoluteAddrInfoFromRefContext,
			ArrayList alAddedItems,
			bool bDataSource)
		{
			// The child count is read from the item the walk goes into, before the walk. The
			// signature item that WalkSignature appends is then read back at that index. For a
			// data source, the walk goes into itemOrg itself, so the new item is its last child.
			DataSourceItemBase block = (DataSourceItemBase) itemOrg.Parent.Duplicate();
			int iBlockOrgCount = bDataSource ? itemOrg.ChildCount : block.ChildCount;
			// The copy is attached to the grandparent, so the qualified names built during the
			// walk continue from the same path as the original parent.
			block.Parent = itemOrg.Parent.Parent;
			if(bDataSource)
			{
				block = (DataSourceItemBase)itemOrg;
			}

			ArrayList alItems = new ArrayList();

			WalkSignature(walkInfo, signature, block, alItems, null, null, bAbsoluteAddrInfoFromRefContext, true, true, alAddedItems, bDataSource);
		
			// The cast assumes the walk kept its signature node. If the walk dropped it, the index
			// points past the children or at another item.
			SignaturePathItem signOrg = (SignaturePathItem) block.GetChild(iBlockOrgCount);

			// remove new entries from found part
			foreach(IDataSourceItem itemVol in signOrg.GetItems())
			{
				VariablePathItemBase item = (VariablePathItemBase)itemVol;
				if(!bDataSource)
				{
					bool bFound = false;;
					foreach(IDataSourceItem itemVarOrg in itemOrg.GetItems())
					{
						VariablePathItemBase itemOrgVar = (VariablePathItemBase)itemVarOrg;
						// Names are matched ignoring case, and the access right is copied from the
						// original item, so the user's earlier settings survive the rebuild.
						if(String.Compare(item.Name, itemOrgVar.Name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							bFound = true;
							item.AccessRight = itemOrgVar.AccessRight;
						}
					}
					if(!bFound)
						signOrg.RemoveItem(item);
				}
			}

			// copy rest
			if(!bDataSource)
			{
				// Only the filtered variables remain under itemOrg. Items that exist only in the
				// old tree are dropped.
				itemOrg.RemoveAllItems();
				foreach(IDataSourceItem itemVol in signOrg.GetItems())
				{
					VariablePathItemBase item = (VariablePathItemBase)itemVol;
					itemOrg.AddItem(item);
				}
			}

			return true;
		}

		/// <summary>
		/// returns false if this signature contains only constants
		/// returns true for some structured views, where leaves are cut off
		/// </summary>
		static bool WalkSignature(
			WalkCompileContextInfo walkInfo,
			ISignature signature,
			DataSourceItemBase parentItem,
			ArrayList itemsToFill,
			IVariable variable,
			string stNameOuter,
			bool bAbsoluteAddrInfoFromRefContext,
			bool canwrite,
			bool bTopLevel,
			ArrayList alAddedItems,
			bool bDataSource
			)
		{
			Debug.Assert(signature != null);
			Debug.Assert(walkInfo != null);
			Debug.Assert(parentItem != null);
			Debug.Assert(itemsToFill != null);

			// An outer call (no variable and no outer name) only accepts programs and function
			// blocks.
			if(variable == null &&
				stNameOuter == null &&
				signature.POUType != Operator.PROGRAM &&
				signature.POUType != Operator.FUNCTION_BLOCK)
			{
				return false;
			}

			// Signatures whose name contains "__" are hidden unless they carry
			// DataSourceForceSignature. Signatures marked "hide" or "conditionalshow" are always
			// hidden.
			if (signature.OrgName.IndexOf("__") >= 0 &&
				!signature.HasAttribute("DataSourceForceSignature"))
				return false;			

			if (signature.HasAttribute("hide") || signature.HasAttribute("conditionalshow"))
				return false;			

			string stNodeName;
			string stNodeQualName;
			Guid gdObject;
			// The top-level case names the node after the signature and keeps its object guid. A
			// nested struct variable is named after the variable or the outer name, and it has no
			// object guid.
			if(variable == null && stNameOuter == null)
			{
				stNodeName = signature.OrgName;
				stNodeQualName = Common.CombinePaths(parentItem, signature.OrgName);
				gdObject = signature.ObjectGuid;
			}
			else
			{
				if(stNameOuter == null)
					stNodeName = variable.OrgName;
				else
					stNodeName = stNameOuter;
				stNodeQualName = Common.CombinePaths(parentItem, stNodeName);
				gdObject = Guid.Empty;
			}
			SymbolPathItem itemCurrent = null;

			// Only top-level calls create a signature node and go on to walk its variables. The
			// nested branch creates a single item for the struct variable and returns true without
			// descending into its members.
			if(bTopLevel)
			{
				itemCurrent =
					new SignaturePathItem(
						signature,
						stNodeName,
						stNodeQualName,
						gdObject
					);
				
				parentItem.AddItem(
					itemCurrent
					);
				CheckForSpecialAttributes(signature, alAddedItems, bDataSource, false, itemCurrent);
			}
			else
			{
				if (bAbsoluteAddrInfoFromRefContext)
				{
					// With reference-context addressing, a struct variable that has neither
					// address nor constant gives null, and then nothing is added.
					itemCurrent = CreateVariableOrConstItem(walkInfo,
						signature,
						variable,
						stNodeQualName);
					if (itemCurrent == null)
						return false;
				}
				else
				{
					itemCurrent = new VolatileVariablePathItem(
						walkInfo,
						signature,
						variable,
						variable.OrgName, stNodeQualName, true);
				}
				if(!canwrite)
					Utilities.ItemSetReadonly(itemCurrent);
				parentItem.AddItem(
					itemCurrent
					);
				// The lower-case attribute name is passed for nested items, and the original
				// spelling for the top-level signature node.
				CheckForSpecialAttributes(signature, alAddedItems, bDataSource, true, itemCurrent);
				return true;
			}

			// Write permission can only narrow as the walk goes deeper. Once false, it stays false
			// for every variable under this signature.
			canwrite = canwrite && !Utilities.SignatureIsWriteOnlyByOtherApplication(
												signature,
												walkInfo.UsingApplication
												);
			// Variables inherited from base signatures are included, so an extending function
			// block shows its inherited members too.
			IVariable[] varlist = Utilities.GetAllVariablesInclBase(signature, walkInfo.CompileContext);
			foreach(IVariable curvar in varlist)
			{
				try
				{
					// Each variable is walked in its own try block, so one failing variable does
					// not drop its siblings.
					WalkVariable(walkInfo, signature, curvar, itemCurrent, itemsToFill, bAbsoluteAddrInfoFromRefContext,
						canwrite, alAddedItems, bDataSource);
				}
				catch
				{
				}
			}

			// We don't want outcommented sections, that are empty
			if(itemCurrent.ChildCount == 0 || FromLibAndOnlyConstants(itemCurrent, signature))
			
			// see FB with libtype and empty FancyWalkCompInfo
				parentItem.RemoveItem(
					itemCurrent
				);
			else if(bTopLevel == true){
				// there are subvariables:
				// tell the caller, not to consider elementary type
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only for a signature from a library (non-empty LibraryPath) whose node holds
		/// nothing but constant items. WalkSignature then removes such a node. A node with no
		/// children also returns true here, but WalkSignature already removes empty nodes.
		/// </summary>
		private static bool FromLibAndOnlyConstants(IDataSourceItem item, ISignature signature)
		{
			Debug.Assert(item != null, "item != null");
			Debug.Assert(signature != null, "signature != null");
			if (String.IsNullOrEmpty(signature.LibraryPath))
				return false;
			
			// if child item is not a constant, then we need to consider it
			foreach (IDataSourceItem child in item.GetItems())
			{
				if(!(child is ConstantVariablePathItem))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the item for a variable from its reference-context lookup. It returns null (and
		/// the caller adds nothing) when the lookup fails or throws, when the variable has neither
		/// address info nor a constant value, or when it is a constant the code cannot show.
		/// Constants become ConstantVariablePathItem, and addressed variables become
		/// VolatileVariablePathItem with that address info.
		/// </summary>
		static SymbolPathItem CreateVariableOrConstItem(
			WalkCompileContextInfo walkInfo,
			ISignature signDecl,
			IVariable variable,
			string qualifiedName)
		{

			IVarRef varref = null;
			try
			{
				// search for the variable
				// (also finds constants defined in constant pools with address
				//  or in POU's)
				varref = SystemInstances.LanguageModelMgr.GetVarReference(qualifiedName);
			}
			catch
			{
			}

			if(varref == null)
				return null; // up to now about 2 functions, which should be skipped.
			
			// if no Addrinfo and no constant avail,
			// then it's useless to add it
			if(varref.AddressInfo == null &&
				varref.ConstantValue == null)
				return null;

			// The constant check comes first, so a reference with both a constant value and
			// address info never reaches the addressed branch.
			if(varref.ConstantValue != null)
			{
				if (CompilerVersions.GE_V35_1)
				{
					// exists only since 35.1
					if (varref.WatchExpression == null ||
						varref.WatchExpression.Type == null ||
						IsBaseType(varref.WatchExpression.Type.Class) == false)
						return null;

					// The constant is turned into its IEC literal text for display, using the type
					// class of the watch expression.
					string literalText = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Plc)
						.GetLiteralText(varref.ConstantValue, varref.WatchExpression.Type.Class);
					return new ConstantVariablePathItem(
						walkInfo, signDecl, variable,
						literalText, variable.OrgName,
						qualifiedName);
				}
				return null;
			}

			// finally create volatile var with AddressInfo
			return new VolatileVariablePathItem(
				walkInfo, signDecl, variable,
				variable.OrgName, qualifiedName,
				varref.AddressInfo);
		}

		/// <summary>
		/// evaluates constant value of an expression
		/// </summary>
		/// <param name="walkInfo">contains information about reference context</param>
		/// <param name="signatureId">signature id to use for normal compile context, if walkinfo is not available</param>
		/// <param name="expr">expression to evaluate</param>
		/// <returns>the literal of the expression or null if the expression cannot be evaluated</returns>
		public static string EvaluateConstantExpression(WalkCompileContextInfo walkInfo, int signatureId, IExpression expr)
		{
			if (walkInfo == null || expr == null)
				return null;

			ILanguageModelManager9 lmm9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
			IExpressionTypifier2 typifier
				= (lmm9 != null)
					? lmm9.CreateTypifier(walkInfo.CompileContext.ApplicationGuid, signatureId, false, false) as IExpressionTypifier2
					: null;
			if (typifier == null)
				return null;

			typifier.TypifyExpression(expr);
			if (expr.Type == null)
				return null;

			ILiteralValue litval = expr.Literal(walkInfo.CompileContext.CreateIScope(signatureId));
			object obj = (litval != null)
							? GetLiteralValue(litval)
							: null;
			if (obj == null)
				return null;

			return SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Plc)
				.GetLiteralText(obj, expr.Type.Class);
		}

		/// <summary>
		/// Reads the literal with the getter that matches its kind. A literal kind not covered by
		/// the switch, or a getter that reports failure, gives null.
		/// </summary>
		private static object GetLiteralValue(ILiteralValue litval)
		{
			Debug.Assert(litval != null, "litval != null");

			bool bSuccess = false;

			object value = null;
			switch (litval.KindOf)
			{
				case KindOfLiteral.literalBool:
					value = litval.GetBoolV(out bSuccess);
					break;
				case KindOfLiteral.literalFloat:
					value = litval.GetFloat(out bSuccess);
					break;
				case KindOfLiteral.literalSigned:
					value = litval.GetSignedLong(out bSuccess);
					break;
				case KindOfLiteral.literalUnsigned:
					value = litval.GetUnsignedLong(out bSuccess);
					break;
				case KindOfLiteral.literalString:
					value = litval.GetString(out bSuccess);
					break;
			}

			if(!bSuccess)
				value = null;

			return value;
		}

		/// <summary>
		/// When the signature carries the DataSource attribute, it is copied onto the item. Nested
		/// items look for the lower-case name "datasource" and top-level items for "DataSource".
		/// When bDataSource is true, the item is also recorded in alAddedItems, so that list may be
		/// null only when bDataSource is false. All signature attributes are then copied in every
		/// case.
		/// </summary>
		private static void CheckForSpecialAttributes(
			ISignature signature,
			ArrayList alAddedItems,
			bool bDataSource,
			bool bLowerCase,
			SymbolPathItem item)
		{
			string stDataSourceAttrib = "DataSource";
			if(bLowerCase) stDataSourceAttrib = "DataSource".ToLowerInvariant();

			if(signature.HasAttribute(stDataSourceAttrib))
			{
				item.AddAttribute("DataSource", signature.GetAttributeValue("DataSource"));
				// This re-adds the item's own DataSourceShowInEditor value, which keeps it in
				// place when the DataSource attribute is added.
				if(item.HasAttribute("DataSourceShowInEditor"))
					item.AddAttribute("DataSourceShowInEditor", item.GetAttributeValue("DataSourceShowInEditor"));
				if(bDataSource)
					alAddedItems.Add(item);
			}

			AttributesTransferrer.CopyAttributes(item, signature);
		}

		/// <summary>
		/// Adds the types of the variables of the specified signature to the specified GeneratedTypeList
		/// and copies the variables' attributes.  If accordingItem != null only the types of the children
		/// of accordingItem are added.
		/// </summary>
		internal static void AddTypes(
			ISignature signature,
			SignaturePathItem accordingItem,
			WalkCompileContextInfo walkInfo,
			GeneratedTypeList gtl,
			bool bLookInside)
		{
			// Every variable of the signature is considered, not only those that WalkSignature
			// showed.
			IVariable[] vars = signature.All;
			foreach (IVariable var in vars)
			{
				// With accordingItem set, a variable goes on only if a child of accordingItem has
				// the same name, ignoring case. Despite its name, bFound stays true exactly when
				// no child matched, and then the variable is skipped.
				if (accordingItem != null)
				{
					// if accordingItem != null, only search the fitting variables
					bool bFound = true;
					for (int i = 0; i < accordingItem.ChildCount; i++)
					{
						if (String.Compare(var.Name, accordingItem.GetChild(i).Name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							bFound = false;
							break;
						}
					}
					if (bFound)
						continue;
				}

				if (CompilerVersions.GE_V35_1 && Utilities.IsVariableToIgnore(var, walkInfo.CompileContext))
					continue;

				string stTypeName = SymbolTypeItem.GetTypeVariableName(var.CompiledType, signature, var, walkInfo);

				// already processed, nothing to do
				if (!bLookInside && gtl.Contains(stTypeName))
					continue;

				SymbolTypeItem item = gtl[stTypeName];

				// An existing entry is reused only while it is selected; otherwise a fresh item is
				// built. AddTypeIfNew below adds the item only if the list does not already hold
				// that name.
				if (item == null || !item.Selection)
				{
					// not yet processed, create new item
					item = new SymbolTypeItem();
				}

				AttributesTransferrer.CopyAttributes(item, var);
				item.SetTypeData(var.CompiledType, signature, var, walkInfo);
				item.AddTypeNodes(walkInfo, gtl, bLookInside);

				// For user-defined types, attributes of the type's own signature are copied onto
				// the item after those of the variable.
				if (var.CompiledType is IUserdefType)
				{
					int nTypeSignatureId = ((IUserdefType)var.CompiledType).SignatureId;
					ISignature signType = walkInfo.Scope[nTypeSignatureId];
					AttributesTransferrer.CopyAttributes(item, signType);
					if (signType.HasAttribute("OriginalDataSourceType"))
					{
						string stOriginalType = signType.GetAttributeValue("OriginalDataSourceType");
						item.AddAttribute("OriginalDataSourceType", stOriginalType);
						// For this original type the item gets a function block declaration
						// header, for example "FUNCTION_BLOCK MyFb EXTENDS BaseFb". Newer
						// compilers take the base from the base expression, older ones from the
						// base signature.
						if (stOriginalType.Equals("duplicate_tracefb"))
						{
							string stDeclaration = "FUNCTION_BLOCK " + item.Type;
							ISignature2 signType2 = signType as ISignature2;
							if (CompilerVersions.GE_V34_1 && signType2 != null)
							{
								if (signType2.BaseExpression != null)
									stDeclaration = stDeclaration + " EXTENDS " + signType2.BaseExpression.ToString();
							}
							else if (signType.BaseSignature != null)
							{
								stDeclaration = stDeclaration + " EXTENDS " + signType.BaseSignature.ToString();
							}
							item.Declaration = stDeclaration;
						}
					}
				}

				gtl.AddTypeIfNew(stTypeName, item);
			}
		}

		/// <summary>
		/// walk variable information
		/// 
		/// if the name of the variable contains '__' then this variable will be ignored
		///
		/// </summary>
		/// <param name="walkInfo">current ws context</param>
		/// <param name="signDecl">the declaring signature for the variable</param>
		/// <param name="variable">the variable to walk</param>
		/// <param name="parentItem"></param>
		/// <param name="itemsToFill"></param>
		/// <param name="bAbsoluteAddrInfoFromRefContext"></param>
		static void WalkVariable(WalkCompileContextInfo walkInfo, ISignature signDecl, IVariable variable, DataSourceItemBase parentItem,
			ArrayList itemsToFill, bool bAbsoluteAddrInfoFromRefContext,
			bool canwrite, ArrayList alAddedItems, bool bDataSource)
		{
			Debug.Assert(variable != null);
			Debug.Assert(parentItem != null);
            
			// Compiler-generated, hidden, local, implicit and access-only variables produce no
			// item. DataSourceIgnore is honoured only on newer compilers.
			if(variable.OrgName.IndexOf("__") >= 0)
				return;

			if(variable.HasAttribute("hide"))
				return;

			if(variable.GetFlag(VarFlag.DULocal))
					return;

			if (variable.GetFlag(VarFlag.DUExternalLocal))
					return;

			if(variable.GetFlag(VarFlag.POUAccess))
				return;

			if(variable.GetFlag(VarFlag.TaskSupervisedExternal))
				return;

			if(variable.GetFlag(VarFlag.MethodLocal))
				return;

			if(variable.GetFlag(VarFlag.Implicit))
				return;

			if(variable.HasAttribute("DataSourceIgnore"))
			{
				if (CompilerVersions.GE_V35_1)
					return;
			}
			// Example: under a parent whose qualified name is "Dev.App.PLC_PRG", variable x is
			// named "Dev.App.PLC_PRG.x". CreateVariableOrConstItem uses this name for the
			// reference lookup.
			string stVarQualName = parentItem.QualifiedName + "." + variable.OrgName;
			canwrite = canwrite && !Utilities.VariableIsWriteOnlyByOtherApplication(variable, walkInfo.UsingApplication);
			// Struct instances and arrays take their own path and return early. Pointers and
			// references are left out. Only the remaining scalar classes reach the item creation
			// below.
			switch(variable.Type.Class)
			{
				case TypeClass.Userdef:
					IUserdefType uat = variable.CompiledType as IUserdefType;
					if(uat == null)
						return;
					ISignature signstruct = walkInfo.CompileContext.GetSignatureById(uat.SignatureId);
					// because it has to be eliminated as type and needs a complete new walk!
					WalkSignature(walkInfo, signstruct, parentItem,
						itemsToFill, variable, null, bAbsoluteAddrInfoFromRefContext,
						canwrite, false, alAddedItems, bDataSource);
					return;
				case TypeClass.Array:
					IArrayType at = variable.CompiledType as IArrayType;
					if (at == null)
						return;

					WalkArrayItem(walkInfo, signDecl, variable, parentItem, itemsToFill,
                                    bAbsoluteAddrInfoFromRefContext, canwrite);
					return;
				case TypeClass.Pointer:
				case TypeClass.Reference:
					// pointers and references are not walked
					return;
			}

			DataSourceItemBase itemCurrent = null;

			if (bAbsoluteAddrInfoFromRefContext)
			{
				itemCurrent = CreateVariableOrConstItem(walkInfo, signDecl, variable,
					stVarQualName);

				if (itemCurrent == null)
					return;
			}
			else
			{
				itemCurrent = new VolatileVariablePathItem(
					walkInfo, signDecl, variable,
					variable.OrgName, stVarQualName, true);
			}
			if(!canwrite)
				Utilities.ItemSetReadonly(itemCurrent);
			// Scalar items go both into the flat list and into the tree. This is the only place
			// the flat list returned by GetItems is filled.
			itemsToFill.Add(itemCurrent);
			parentItem.AddItem(itemCurrent);
			if(bDataSource)
			{				
				VariablePathItemBase vpitem = itemCurrent as VariablePathItemBase;
				// Access right precedence: the variable's own DataSource attribute, then the
				// parent item's, then "readwrite". The chosen text is stored as the item's
				// DataSource attribute as well.
				string stRight = "readwrite";
				if (vpitem != null)
				{
					if (variable.HasAttribute("DataSource"))
						stRight = variable.GetAttributeValue("DataSource").ToString();
					else if (parentItem.HasAttribute("DataSource"))
						stRight = parentItem.GetAttributeValue("DataSource").ToString();
					vpitem.AccessRight = GetAccessRight(stRight);
				}
				itemCurrent.AddAttribute("DataSource", stRight);
				AttributesTransferrer.CopyAttributes(vpitem, parentItem);
				alAddedItems.Add(itemCurrent);

			}
		}

		/// <summary>
		/// Adds one item for the whole array, not one per element. Arrays of pointers or
		/// references, and arrays of struct types whose name contains "__", are skipped. With
		/// reference-context addressing the array must have address info; unlike scalars, a
		/// constant value is never enough.
		/// </summary>
		private static void WalkArrayItem(WalkCompileContextInfo walkInfo, ISignature signDecl,
			IVariable variable, DataSourceItemBase parentItem, ArrayList itemsToFill,
            bool bAbsoluteAddrInfoFromRefContext, bool canwrite)
		{
			Debug.Assert(walkInfo != null);
			Debug.Assert(signDecl != null);
			Debug.Assert(variable != null && variable.CompiledType is IArrayType);
			Debug.Assert(parentItem != null);
			Debug.Assert(itemsToFill != null);

			IArrayType aType = (IArrayType)variable.CompiledType;

			switch(aType.Base.Class)
			{
				case TypeClass.Reference:
				case TypeClass.Pointer:
					// pointers and references are not walked
					return;
			}

			IUserdefType udt;
			ISignature signature;
			int[] iLo, iUp;
			if(aType.Base.Class == TypeClass.Userdef)
			{
				udt = (IUserdefType)aType.Base;
				signature = walkInfo.CompileContext.GetSignatureById(udt.SignatureId);
				if(signature != null && signature.Name.Contains("__"))
					return;
			}

			// The bounds are resolved in the declaring signature's scope, so limits given by named
			// constants can be evaluated.
			GetArrayDimensions(aType, walkInfo.CompileContext, signDecl, out iLo, out iUp);
			string stVarQualName = parentItem.QualifiedName + "." + variable.OrgName;
			string stIcon = Utilities.GetIconFromVariable(variable);
			try
			{
				Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Utilities), stIcon);
			}
			catch
			{
			}


			VolatileVariablePathItem varItem = null;
			if(bAbsoluteAddrInfoFromRefContext)
			{
				IVarRef varref = null;
				try
				{
					// search for the variable
					// (also finds constants defined in constant pools with address
					//  or in POU's)
					varref = SystemInstances.LanguageModelMgr.GetVarReference(stVarQualName);
				}
				catch
				{
				}
				
				// if no Addrinfo, then it's useless to add it, since addr info is what we need
				if(varref == null || varref.AddressInfo == null)
					return;

				varItem = new VolatileVariablePathItem(
					walkInfo, signDecl, variable,
					variable.OrgName, stVarQualName, varref.AddressInfo);
			}
			else
			{
				varItem = new VolatileVariablePathItem(
					walkInfo, signDecl, variable,
					variable.OrgName, stVarQualName, true);
			}

			if(!canwrite)
				Utilities.ItemSetReadonly(varItem);

			parentItem.AddItem(varItem);
		}

		/// <summary>
		/// find the node, where all 
		/// parentitems have normally KEPServerobjects bound to it
		/// </summary>
		/// <param name="childNode"></param>
		/// <returns></returns>
		private static NamespacePathItem FindParentDevice(DataSourceItemBase childNode)
		{
			for(DataSourceItemBase node = childNode; node != null; node = (DataSourceItemBase)node.Parent)
			{
				if(node is NamespacePathItem)
					return (NamespacePathItem)node;
			}

			// this function is supposed to get called for data server items
			return null;
		}

		/// <summary>
		/// Same upward walk as FindParentDevice, looking for the nearest ParentPathItem.
		/// </summary>
		private static ParentPathItem FindParentApplication(DataSourceItemBase childNode)
		{
			for(DataSourceItemBase node = childNode; node != null; node = (DataSourceItemBase)node.Parent)
			{
				if(node is ParentPathItem)
					return (ParentPathItem)node;
			}

			// this function is supposed to get called for data server items
			return null;
		}


		/// <summary>
		/// Array parents are joined without a separator, so the name supplies its own delimiter:
		/// "a" and "[2]" give "a[2]". Every other parent is joined with a dot, as in "App" and "x"
		/// giving "App.x".
		/// </summary>
		public static string CombinePaths(IDataSourceItem parentItem, string stName)
		{
			Debug.Assert(parentItem != null);
			Debug.Assert(stName != null);

			if(parentItem is IArrayDataSourceItem)
				return parentItem.QualifiedName + stName;
			else if(parentItem is IStructuralDataSourceItem)
				return parentItem.QualifiedName + "." + stName;
			else
				// for ATOMARY data source items:
				return parentItem.QualifiedName + "." + stName;
		}

		/// <summary>
		/// Returns 0 only when the parent is an application holding exactly one data server, and -1
		/// otherwise, including for a null parent. childObjects is not consulted.
		/// </summary>
		public static int CheckRelationShipDataServer(IObject parentObject, IObject[] childObjects)
		{
			if (parentObject != null)
			{
				if (!ReflectionHelper.CheckImplementsInterface(
						parentObject, typeof(IApplicationObject).FullName)
						|| GetDataServerCount(parentObject) != 1)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns 0 when the parent implements the data server interface, and -1 otherwise or for
		/// a null parent.
		/// </summary>
		public static int CheckRelationShipDataSource(IObject parentObject, IObject[] childObjects)
		{
			if (parentObject != null)
			{
				// Object must be a data server
				if (!ReflectionHelper.CheckImplementsInterface(
						parentObject, typeof(IDataServerObject).FullName))
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// New data servers are refused when the feature setting is off, while existing ones skip
		/// that check. Otherwise the parent must be an application with no data server yet, and the
		/// target settings of its owning device must report support.
		/// </summary>
		public static bool AcceptsParentObjectDataServer(IObject parentObject, bool bObjectIsAlreadyExisting)
		{
			if (!bObjectIsAlreadyExisting && !SupportsDataServer)
				return false;

			if (parentObject != null && typeof(IApplicationObject).IsAssignableFrom(parentObject.GetType()))
			{
				if (GetDataServerCount(parentObject) == 0)
				{
					Debug.Assert(parentObject.MetaObject != null, "parentObject.MetaObject != null");
					IMetaObjectStub device = Utilities.GetOwningDevice(
						parentObject.MetaObject.ProjectHandle,
						parentObject.MetaObject.ObjectGuid);

					Targetsettings ts = new Targetsettings(device);
					return ts.SupportedByPlc;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The feature check applies only to new objects. Existing and new data sources both
		/// require a data server parent.
		/// </summary>
		public static bool AcceptsParentObjectDataSource(IObject parentObject, bool bObjectIsAlreadyExisting)
		{
			if (!bObjectIsAlreadyExisting && !SupportsDataServer)
				return false;

			return parentObject != null && typeof(IDataServerObject).IsAssignableFrom(parentObject.GetType());			
		}

		/// <summary>
		/// Counts only direct children whose type is a data server. Nested objects deeper down are
		/// not counted. The parent and its meta object must be non-null.
		/// </summary>
		public static int GetDataServerCount(IObject parentObject)
		{
			Debug.Assert(parentObject != null && parentObject.MetaObject != null);
			int iDataServerCount = 0;

			// find out if there is another dataserver already:
			Guid[] subguids = parentObject.MetaObject.SubObjectGuids;
			foreach (Guid childGuid in subguids)
			{
				IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(
					parentObject.MetaObject.ProjectHandle,
					childGuid);
				if (typeof(IDataServerObject).IsAssignableFrom(mosChild.ObjectType))
					iDataServerCount++;
			}
			return iDataServerCount;
		}

		#endregion

		#region Identifier, Search utilities
		
		/// <summary>
		/// True when the scanner matches an identifier token at the start of st, i.e. when Match
		/// returns a positive value.
		/// </summary>
		public static bool IsValidIdentifier(string st)
		{
			IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(
				st, true, true, true, true);
			Debug.Assert(sc != null);
			IToken wdt;

			int iRes = sc.Match(TokenType.Identifier, true, out wdt);
		
			return iRes > 0;
		}
		
		[Obsolete("Do not use this function as it does not work for compiled libraries for example.")]
		public static string FindTextDeclOfSign(ISignature sign)
		{
			IMetaObjectStub mos = FindMetaObjectStubInAllProjects(sign);
			if (mos != null)
			{
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(
					mos.ProjectHandle, mos.ObjectGuid);
				if (mo != null)
				{
					if (mo.Object is IPOUObject || mo.Object is IDUTObject)
					{
						IVarDeclObject varDecl = null;
						if (mo.Object is IPOUObject)
							varDecl = ((IPOUObject)mo.Object).Interface;
						else if (mo.Object is IDUTObject)
							varDecl = ((IDUTObject)mo.Object).Interface;

						ITextVarDeclObject tvdo = (ITextVarDeclObject)varDecl;
						return tvdo.TextDocument.Text;
					}
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Signatures without a library path are looked up in the primary project first. Otherwise,
		/// or when the object is not there, the project whose Id equals the library path (ignoring
		/// case) is searched. Null is returned when neither holds the object.
		/// </summary>
		static IMetaObjectStub FindMetaObjectStubInAllProjects(ISignature sign)
		{
			IObjectManager om = SystemInstances.ObjectMgr;
			IProjects prjs = SystemInstances.Engine.Projects;

			if (String.IsNullOrEmpty(sign.LibraryPath) &&
				om.ExistsObject(prjs.PrimaryProject.Handle, sign.ObjectGuid))
			{
				return om.GetMetaObjectStub(prjs.PrimaryProject.Handle, sign.ObjectGuid);
			}

			foreach (IProject prj in prjs.Projects)
			{
				if (String.Compare(prj.Id, sign.LibraryPath, StringComparison.OrdinalIgnoreCase) == 0 &&
					om.ExistsObject(prj.Handle, sign.ObjectGuid))
				{
					return om.GetMetaObjectStub(prj.Handle, sign.ObjectGuid);
				}
			}
			return null;
		}

		/// <summary>
		/// Walks up the parent chain from the object, the object itself included, and returns the
		/// first application's guid, or Guid.Empty when the chain ends without one.
		/// </summary>
		public static Guid GetApplicationGuid(int nProjectHandle, Guid guidObject)
		{
			// Searching device
			for (IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
				mos != null; 
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid))
			{
				if(typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				{
					return mos.ObjectGuid;
				}
			}
			return System.Guid.Empty;
		}

		/// <summary>
		/// Linear search of all precompiled signatures for the first one with the given id. Returns
		/// null when there is none or when the list is null.
		/// </summary>
		public static ISignature GetSignature(int nSignatureId)
		{
			// FB or Program
			ISignature[] pous = SystemInstances.LanguageModelMgr.AllPrecompiledSignatures(true, true);
			if (pous != null)
			{
				foreach (ISignature sign in pous)
				{
					if (sign.Id == nSignatureId)
					{
						return sign;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Runs the same precompiled-signature search as GetSignature and returns the same result
		/// for the same id.
		/// </summary>
		public static ISignature GetCompiledSignature(int nSignatureId)
		{
			// FB or Program
			ISignature[] pous = SystemInstances.LanguageModelMgr.AllPrecompiledSignatures(true, true);
			if (pous != null)
			{
				foreach (ISignature sign in pous)
				{
					if (sign.Id == nSignatureId)
					{
						return sign;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The scanner is created on an empty string and is used here only to turn operator values
		/// into text.
		/// </summary>
		static IScanner Scanner
		{
			get
			{
				if (s_scanner == null)
				{
					s_scanner = SystemInstances.LanguageModelMgr.CreateScanner(
						String.Empty, false, false, false, false);
				}
				return s_scanner;
			}
		}

		/// <summary>
		/// Returns null when the object does not exist or any call throws. If the first icon
		/// request returns null, it is retried with the second flag set to true.
		/// </summary>
		public static Icon GetIcon(int nProjectHandle, Guid objectGuid)
		{
			try
			{
				if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(
						nProjectHandle, objectGuid);
					Debug.Assert(mos != null);

					Icon ret = SystemInstances.Engine.Frame.GetIconForObject(mos, false);
					if(ret == null)
						ret = SystemInstances.Engine.Frame.GetIconForObject(mos, true);
					
					return ret;
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// A non-empty signature name is returned as is. Unnamed signatures fall back to the text
		/// of their POU type operator. A null signature throws ArgumentNullException.
		/// </summary>
		public static string GetPOUTypeString(ISignature signature)
		{
			if(signature == null)
				throw new ArgumentNullException("signature");

			if(signature.Name != null && signature.Name.Length > 0)
			{
				return signature.Name;
			}
			else
			{
				return Scanner.GetOperatorText(signature.POUType);
			}
		}

		#endregion

		#region ARRAY
		
		/// <summary>
		/// Fills one lower and one upper bound per array dimension, evaluated in the declaring
		/// signature's scope. All three inputs are required and throw ArgumentNullException when
		/// null.
		/// </summary>
		public static void GetArrayDimensions(IArrayType type, ICompileContext comcon, 
			ISignature signDeclaring,
			out int[] lowerBounds, out int[] upperBounds)
		{
			if(type == null)
				throw new ArgumentNullException("type");
			if(comcon == null)
				throw new ArgumentNullException("comcon");
			if(signDeclaring == null)
				throw new ArgumentNullException("signDeclaring");

			IScope scope = comcon.CreateIScope(signDeclaring.Id);
			IArrayDimension[] dims = type.Dimensions;
			lowerBounds = new int[dims.Length];
			upperBounds = new int[dims.Length];
			bool bSuccess = false;
			for( int i = 0; i < dims.Length; ++i )
			{
				lowerBounds[i] = dims[i].LowerBorderInt(ref bSuccess, scope);
				upperBounds[i] = dims[i].UpperBorderInt(ref bSuccess, scope);
			}
		}

		#endregion

		/// <summary>
		/// Shorthand for the four-argument overload with dots left unchanged.
		/// </summary>
		public static string GetFunctionBlockName(string stObjectName, string stFunctionalityName, bool bImplicit)
		{
			return GetFunctionBlockName(stObjectName, stFunctionalityName, bImplicit, false);
		}

		/// <summary>
		/// Example: ("Srv", "A.B", true, true) gives "__Srv_A_B", and with bImplicit false it gives
		/// "Srv_A_B". The "__" prefix matches the marker that WalkSignature and WalkVariable use to
		/// hide names.
		/// </summary>
		public static string GetFunctionBlockName(string stObjectName, string stFunctionalityName, bool bImplicit, bool bReplaceDotsWithUnderscore)
		{
			string stFTName = stFunctionalityName;
			if (bReplaceDotsWithUnderscore)
				stFTName = stFTName.Replace('.', '_');

			if(bImplicit)
				return String.Format("__{0}_{1}", stObjectName, stFTName);
			else 
				return String.Format("{0}_{1}", stObjectName, stFTName);
		}

		/// <summary>
		/// Newer compilers include the object name: ("Srv", "Base") gives "__DataServer_Srv_Base".
		/// Older compilers, or bForceOld, give "__DataServer_Base".
		/// </summary>
		public static string Get2ndLevelFunctionBlockName(string stObjectName, string stBaseName, bool bForceOld)
		{
			bool bOldName = bForceOld || CompilerVersionManager.CompilerVersionToUse() < new Version(3, 3, 0, 0);
			if(!bOldName)
				return String.Format("__DataServer_{0}_{1}", stObjectName, stBaseName);
			else
				return String.Format("__DataServer_{0}", stBaseName);
		}

		/// <summary>
		/// Original types keep their base name with dots replaced by underscores. Other named types
		/// get "Obj_Base". With no base name, numbered names are made from the counter, which is
		/// then incremented: for "Obj" with counter 0, the result is "__Obj___DataSourceDUT_0" and
		/// the counter becomes 1.
		/// </summary>
		public static string GetNextDUTName(string objectName, string baseName, bool originalType, ref int dutCounter)
		{
			if (originalType)
				return baseName.Replace('.', '_');

			if (baseName != null && baseName.Length > 0)
				return GetFunctionBlockName(objectName, baseName, false, true);
			else
				return GetFunctionBlockName(objectName, "__DataSourceDUT", true, true) + "_" + dutCounter++;
		}

		/// <summary>
		/// When no feature settings manager is registered, data servers are treated as supported.
		/// Otherwise the "data-server" setting under "create-object" decides, and it defaults to
		/// true.
		/// </summary>
		private static bool SupportsDataServer
		{
			get
			{
				if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(
					typeof(IFeatureSettingsManager).FullName))
				{
					return true;
				}
				IFeatureSettingsManager fsm = (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
					typeof(IFeatureSettingsManager).FullName);
				return fsm.GetFeatureSettingValue("create-object", "data-server", true);
			}
		}
	}
}
