/*
 * Static helpers for building diagnosis visualizations. They find visualization objects by path or
 * through input-assistant categories, and copy them through an in-memory binary archive. They
 * place frames that embed another visualization and bind its interface variable to an instance.
 * They also add line elements with unique names and ids. All of them act on the objects passed in;
 * the only shared state is read-only GUID and name constants.
 */
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TextDocument;
using SWF = System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ApplicationComposerDeviceDiagnosis
{
	public static class VH
	{

		/* Categories listened for*/
		public static readonly Guid GUID_IA_CAT_AVAILABLE_VISUS_PROJECT =
			new Guid("{B981DCD0-21EC-4768-9C1A-317F4AD7CD6C}");
		public static readonly Guid GUID_IA_CAT_AVAILABLE_VISUS_LIBS =
			new Guid("{0CA12F01-4BE6-4D03-92DA-A403EF548192}");

		public static readonly Guid GUID_VISU_SEARCH_ALOGRITHMS = new Guid("{A27D413D-C3A5-4A98-8CD6-CAD2D059DA44}");
		public static readonly Guid GUID_NEWBINARYARCHIVEREADER = new Guid("{786C81E3-E4AF-43b8-A8E3-C458229C1E85}");
		public static readonly Guid GUID_NEWBINARYARCHIVEWRITER = new Guid("{0AC4FA61-B0F0-45ad-AC61-149FAA314427}");
		public static readonly Guid GUID_ELEMFACTORY = new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}");
		public static readonly Guid GUID_VISUINTERFACESERVICE = new Guid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}");

		public static readonly string ELEM_VISUBOX = "DDGBox";
		public static readonly string ELEM_VISULINE = "DDGLine";
		public static readonly string VISUINTERFACE_DDI = "ddi";


		/// <summary>
		/// Returns null when the searcher finds nothing; otherwise resolves the project handle and
		/// object guid it found.
		/// </summary>
		public static IVisualObject FindVisu(DDGArgs args, int nProj, Guid gdApp, string stPath) 
		{
			int nprjHandle;
			Guid objGuid;
			if(args.VisuSearcher.FindVisualization(stPath,nProj,gdApp,out nprjHandle,out objGuid))
				return GH.Resolve<IVisualObject>(nprjHandle,objGuid);
			return null;
		}

		/// <summary>
		/// Searches with the given application first, then retries with Guid.Empty in place of the
		/// application when that yields null.
		/// </summary>
		public static IVisualObject FindVisuInAppOrPool(DDGArgs args, int nProj, Guid gdApp, string stPath) 
		{
			IVisualObject vo = FindVisu(args,nProj,gdApp,stPath);
			if(vo==null) vo = FindVisu(args,nProj,Guid.Empty,stPath);
			return vo;
		}

		/// <summary>
		/// Lazy iterator, so nothing is queried until enumeration. Each item of the two top-level
		/// categories is itself used as a category, and its items become the results; every item
		/// must be a DeviceVisu or the foreach cast throws.
		/// </summary>
		public static IEnumerable<Tuple<string,IVisualObject>> GetAvailableVisualizations(DDGArgs args, int nProj, Guid gdApp)
		{
			IInputAssistantCategory iac = args.CreateInputAssistantCache().FindCategory(new Guid[]{
				VH.GUID_IA_CAT_AVAILABLE_VISUS_PROJECT,VH.GUID_IA_CAT_AVAILABLE_VISUS_LIBS
			});
			IInputAssistantItem[] iiai = args.GetInputAssistantItemsFromCategory(iac);
			foreach(DeviceVisu dvIter in iiai)
			{
				IInputAssistantCategory iacIter = args.CreateInputAssistantCache().FindCategory(new Guid[]{dvIter.Guid});
				IInputAssistantItem[] iiaiIter = args.GetInputAssistantItemsFromCategory(iacIter);
				foreach(DeviceVisu dvIter2 in iiaiIter)
				{
					string stName;
					Guid guObj;
					// The project handle comes from the outer item's provider, so every result
					// under one outer item shares it.
					int nPrjHandle = ((ILMRedirect)dvIter.ObjectProvider).RedirectHandle;
					// Device-package items get their name and object guid from a lookup and are
					// skipped when it returns null; others use the library item's name and their
					// own guid.
					if (dvIter2.IataRegisterInfo == IataRegisterInfo.DevicePackage) {
						Tuple<string,Guid> t = GH.GetDevicePackage(nPrjHandle, dvIter2.Guid);
						if(t==null) continue;
						stName = t.Item1;
						guObj = t.Item2;
					} else {
						stName = ((ILibManItem)dvIter2.ObjectProvider).Name;
						guObj = dvIter2.Guid;
					}
					yield return Tuple.Create(stName,(IVisualObject)args.QueryISystem<IRepository2>().GetObject(nPrjHandle, guObj, false, ObjectMode.Shadow, null));
				}
			}
		}

		/// <summary>
		/// Saves the object into a memory stream and loads it back, returning a separate object
		/// built from the archive.
		/// </summary>
		public static IVisualObject CopyVisuObj(IVisualObject vo) {
			using (System.IO.MemoryStream mstr = new System.IO.MemoryStream()) {
				IArchiveWriter arcWri = GH.CreateInstance<IArchiveWriter>(GUID_NEWBINARYARCHIVEWRITER);
				arcWri.Initialize(mstr, Encoding.UTF8);
				arcWri.Save(vo);
				mstr.Flush();
				// Rewinds so the reader starts at the saved data rather than at the end of the
				// stream.
				mstr.Seek(0,System.IO.SeekOrigin.Begin);
				IArchiveReader arcReader = GH.CreateInstance<IArchiveReader>(GUID_NEWBINARYARCHIVEREADER);
				arcReader.Initialize(mstr);
				return (IVisualObject)arcReader.Load();
			}
		}

		public static IVisualElem15 FindElemByName(IVisualObject vo, string stName)
		{
			// An element with the matching name that lacks IVisualElem15 is passed over and the
			// search goes on.
			foreach(IVisualElem ve in vo.VisualElemList){
				if(GH.StrEqIC(ve.InstanceName,stName))
					if(ve is IVisualElem15) return (IVisualElem15)ve;
			}
			return null;
		}

		public static IFrameCreator2 CreateFrameCreator(DDGArgs args, System.Drawing.Rectangle rect) {
			IFrameCreator2 fr = (IFrameCreator2)args.VisuFactory.CreateInstance("VisuFbFrame");
			fr.Position = rect;
			// Midpoint with integer division: rect (10,20,100,50) gives center (60,45).
			fr.Center = new System.Drawing.Point(rect.X+rect.Width/2,rect.Y+rect.Height/2);
			fr.VerticalAlignment = VisuEnumVerticalAlignment.Middle;
			fr.HorizontalAlignment = VisuEnumHorizontalAlignment.Center;
			fr.ScaleType = VisuEnumIsotropicType.Fit;
			fr.ShowFrame = false;
			fr.Clipping = false;
			return fr;
		}

		/// <summary>
		/// Returns true only when the path is non-empty and the visualization has an interface
		/// variable named stItfName; the contained visualization is still set on the frame when
		/// that variable is missing.
		/// </summary>
		public static bool SetFrameContainedVisu(DDGArgs args, IFrameCreator fr, IVisualObject vo, string stItfName, string stInst) {
			DPath p = GetVisuPath(args,vo);
			if(p.NumComponents>0) {
				fr.SetContainedVisualizations(Fun.ToArr<string>(Fun.Tuple<string>(new []{p.ToString()})),args.ProjectHandle,args.AppGuid);
				IVisualInterfaceVariable2 ivi = Fun.Find<IVisualInterfaceVariable2>(v => GH.StrEqIC(stItfName,v.Name), VisuInterfaceVars(vo));
				if(ivi!=null) {
					// Binds the variable by its OrgName, while the match above uses Name.
					fr.SetVisualizationParameter(p.ToString(), ivi.OrgName, stInst);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The path is the namespaces of the items gathered into the stack, in stack order with the
		/// last pushed first, followed by the object's name.
		/// </summary>
		public static DPath GetVisuPath(DDGArgs args, IVisualObject vo) {
			Stack<ILibManItem> lmitems = new Stack<ILibManItem>();
			args.GetItemPathFromProjectRec(lmitems,GH.GetProjectFromHandle(args.ProjectHandle),args.AppGuid,GH.GetProjectFromHandle(vo.MetaObject.ProjectHandle));
			DPath p = new DPath(Fun.Map<ILibManItem,string>(lmi => lmi.Namespace, lmitems));
			p+= vo.MetaObject.Name;
			return p;
		}

		public static IEnumerable<IVisualInterfaceVariable2> VisuInterfaceVars(IVisualObject vo) {
			IVisualInterfaceService3 iif3 = GH.CreateInstance<IVisualInterfaceService3>(GUID_VISUINTERFACESERVICE);
			iif3.Initialize(vo);
			// ToList reads the variables at once, so the service is queried here rather than when
			// the caller enumerates.
			return Fun.Cast<IVisualInterfaceVariable2>(iif3.GetVariables(GetVariablesRequest.NoRecursion).ToList());
		}

		public static void PlaceLine(IVisualElem5 ve, int x1, int y1, int x2, int y2) {
			// The offset goes to the top-left corner of the bounding box, whichever endpoint it
			// comes from.
			ve.Offset((x1<x2)?x1:x2,(y1<y2)?y1:y2);
			int numSet = 0;
			// Endpoints are written unchanged into the members with matching ids; the loop stops
			// once four are set, and a member whose id is absent keeps its value.
			foreach(IVisualElemMember m in ve.MemberList) {
				switch(m.Id)
				{
					case 1357360684L:
						m.Value = x1;
						numSet++;
						break;
					case 669032122L:
						m.Value = y1;
						numSet++;
						break;
					case 1837598620L:
						m.Value = x2;
						numSet++;
						break;
					case 444643082L:
						m.Value = y2;
						numSet++;
						break;
					default:
						break;
				}
				if(numSet>=4) break;
			}
			// Example: (50,10) to (20,40) gives origin (20,10), width 30 and height 30.
			ve.SetRect((x1<x2)?x1:x2,(y1<y2)?y1:y2,(x2>x1)?x2-x1:x1-x2,(y2>y1)?y2-y1:y1-y2);
			ve.UpdateCenter();
		}

		public static void CreateLine(VisuTemplates vt, IVisualObject vo, int x1, int y1, int x2, int y2) {
			// The Cast throws if any existing element lacks IVisualElem15.
			string stName = GH.UniqueName("Line",Fun.ToList<string>(Fun.Map<IVisualElem,string>(vetemp => vetemp.InstanceName, vo.VisualElemList.Cast<IVisualElem15>())));
			IVisualElem15 ve = vt.CreateLine(stName);
			ve.Identification = Guid.NewGuid();
			((IVisualElem6)ve).Id = GetVisualElemId(vo);
			vo.VisualElemList.Add(ve);
			PlaceLine((IVisualElem5)ve,x1,y1,x2,y2);
		}

		/// <summary>
		/// Returns the first unused id, counting up from the id of the last IVisualElem6 in list
		/// order and wrapping from int.MaxValue to int.MinValue. For ids 3,5,4 it tries 5, which is
		/// taken, then returns 6. With no such elements it returns 1, and 0 only if the whole range
		/// is taken.
		/// </summary>
		public static int GetVisualElemId(IVisualObject vo)
		{
			var ved = new Dictionary<int, IVisualElem6>();
			int inter = 0;
			foreach(IVisualElem ve in vo.VisualElemList)
			{
				IVisualElem6 ve6 = ve as IVisualElem6;
				if(ve6!=null)
				{
					ved[ve6.Id] = ve6;
					inter = ve6.Id;
				}
			}
			for(int first = inter<int.MaxValue?inter:int.MinValue, i = first + 1; i != first; i = i<int.MaxValue?i + 1:int.MinValue)
			{
				if(!ved.ContainsKey(i)) return i;
			}
			return 0;
		}
		
		/// <summary>
		/// Tries stName, then stName_1, stName_2 and so on, with one try per element. With Box and
		/// Box_1 present, Box collides, Box_1 collides, and Box_2 is returned. An empty list
		/// returns stName unchanged.
		/// </summary>
		public static string MakeVisuElementNameUnique(string stName, IVisualObject vo)
		{
			string stResultName = stName;
			string stSeed = stName;
			for(int i=0;i<vo.VisualElemList.Count;i++)
			{
				bool bBreak = true;
				for(int j=0;j<vo.VisualElemList.Count;j++)
				{
					if(GH.StrEqIC(stResultName,vo.VisualElemList[j].InstanceName))
					{
						stResultName = stSeed + "_" + (i+1).ToString();
						bBreak = false;
						break;
					}
				}
				if(bBreak) break;
			}
			return stResultName;
		}
	}
}
