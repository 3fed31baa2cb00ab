/*
 * Collects every visualization that an application's root visualizations, or one or more given
 * start visualizations, can reach by walking their elements. It follows input actions that name
 * visualizations, the contained visualizations of frame elements, and hotkey actions. The
 * non-default constructors and the Initialize overloads set _mosApp, _nProjectHandle and
 * _gdApplication before FillReferences runs, because the walk resolves names and finds children
 * through _mosApp. Results build up in two dictionaries, one for visualizations and one for
 * dialogs kept apart, plus an error list; the public properties only filter these by the reference
 * flags. A visited set shared by one walk stops repeated walks and cycles.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Core;
namespace PELTELOR.ElreVia.VisualObject
{
   /// <summary>The component which supports collecting visualizationss.</summary>
   [TypeGuid("{09191FF4-5789-4796-B0CC-722E42482299}")]
   public sealed class VisualizationCollector : IVisualizationCollector, IVisualizationReferenceSearcher2
   {
      #region static shared data

      /// <summary>
      /// Orders references by the referenced project's Id followed directly by the visualization
      /// name, compared ordinal and case-insensitive; for example Id "Lib" with name "Start" and Id
      /// "lib" with name "start" both give "LibStart"/"libstart" and compare as 0.
      /// </summary>
      private class VisualizationReferenceComparer : IComparer<VisualizationReference>
      {
         public int Compare (VisualizationReference x, VisualizationReference y)
         {
            // The handle is resolved through the engine's project list at each comparison, so
            // every reference being sorted must carry a handle that still maps to a loaded
            // project.
            string strLibXProject = Core.SystemInstances.Engine.Projects.GetProjectByHandle(x.ProjectHandle).Id + x.VisualizationName;
            string strLibYProject = Core.SystemInstances.Engine.Projects.GetProjectByHandle(y.ProjectHandle).Id + y.VisualizationName;
            return string.Compare(strLibXProject, strLibYProject, StringComparison.OrdinalIgnoreCase);
         }
      }

      /// <summary>
      /// One shared comparer instance, used only to sort UninstantiatedPoolOrLibVisualizations.
      /// </summary>
      private static VisualizationReferenceComparer _comparer = new VisualizationReferenceComparer();
      /// <summary>
      /// Key of the visited set: the object guid together with the project handle, so the same guid
      /// in two different projects counts as two separate nodes of the walk.
      /// </summary>
      private class VisuObjectId
      {
         public VisuObjectId(Guid gd, int nHandle) { _gd = gd; _nHandle = nHandle; }
         public VisuObjectId(IMetaObjectStub mos) : this (mos.ObjectGuid, mos.ProjectHandle) {}

         Guid _gd;
         int _nHandle;
         public override bool Equals(object obj)
         {
            if (obj == null)
               return false;
            if (!(obj is VisuObjectId))
               return false;
            VisuObjectId that = (VisuObjectId)obj;
            // Both the guid and the handle must match; an object of any other type, or null, is
            // never equal.
            return that._gd == this._gd && that._nHandle == this._nHandle;
         }
         public override int GetHashCode()
         {
            // XOR of both hashes; equal ids have equal parts and so equal hashes, as dictionary
            // lookup requires.
            return this._gd.GetHashCode() ^ this._nHandle.GetHashCode();
         }
      }
      #endregion

      #region construction and member variables
      // creation
      public VisualizationCollector() { }
      /// <summary>
      /// Passes false for both including instance references and collecting dialogs separately;
      /// bFillReferences decides whether the walk from all root visualizations runs at once.
      /// </summary>
      public VisualizationCollector(int nProjectHandle, Guid gdApplication, bool bFillReferences)
      {
         this.Initialize(nProjectHandle, gdApplication, false, false, bFillReferences);
      }
      /// <summary>
      /// Walks from one start visualization only; the handle and guid are not checked here, and the
      /// include, dialog and library flags keep their default of false.
      /// </summary>
      public VisualizationCollector (int nProjectHandle, Guid gdApplication, int nProjectHandleStartVisu, Guid gdStartVisu) 
      {
         this._mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandle, gdApplication);
         this._nProjectHandle = nProjectHandle;
         this._gdApplication = gdApplication;
         this.FillReferences (SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandleStartVisu, gdStartVisu));
      }
      /// <summary>
      /// The sequence is enumerated twice by FillReferences, once to register and once to walk, so
      /// it must give the same stubs on each enumeration.
      /// </summary>
      public VisualizationCollector (int nProjectHandle, Guid gdApplication, IEnumerable<IMetaObjectStub> topLevelVisus) 
      {
         this._mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandle, gdApplication);
         this._nProjectHandle = nProjectHandle;
         this._gdApplication = gdApplication;
         this.FillReferences (topLevelVisus);
      }

      /// <summary>
      /// Keeps the current values of _bIncludeReferences, _bCollectDialogsSeparately and
      /// _bIgnoreLibraries, which is why GetReferencedVisualizations sets them first; the
      /// dictionaries are not cleared, so a second call adds to earlier results.
      /// </summary>
      public void Initialize (int nProjectHandle, Guid gdApplication, int nProjectHandleStartVisu, Guid gdStartVisu)
      {
         this._mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandle, gdApplication);
         this._nProjectHandle = nProjectHandle;
         this._gdApplication = gdApplication;
         this.FillReferences (SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandleStartVisu, gdStartVisu));
      }
      /// <summary>
      /// Always fills references, starting from every root visualization of the application.
      /// </summary>
      public void Initialize (int nProjectHandle, Guid gdApplication, 
                              bool bIncludeReferences, bool bCollectDialogsSeparately)
      {
         this.Initialize (nProjectHandle, gdApplication, bIncludeReferences, bCollectDialogsSeparately, true);
      }


      /// <summary>
      /// The two flags are stored before any argument check, so they stay changed even when the
      /// check throws.
      /// </summary>
      private void Initialize (int nProjectHandle, Guid gdApplication, 
                               bool bIncludeReferences, bool bCollectDialogsSeparately, 
                               bool bFillReferences)
      {
         this._bIncludeReferences = bIncludeReferences;
         this._bCollectDialogsSeparately = bCollectDialogsSeparately;
         // A negative handle or an empty application guid throws ArgumentException before any
         // state the walk needs is set.
         if (nProjectHandle < 0)
            throw new ArgumentException ("nProjectHandle");
         this._nProjectHandle = nProjectHandle;
         if (gdApplication == Guid.Empty)
            throw new ArgumentException ("gdApplication");
         this._gdApplication = gdApplication;
         IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandle, gdApplication);
         this._mosApp = mosApp;
         // A null start stub makes FillReferences fall back to all visualization children of the
         // application.
         if (bFillReferences)
            this.FillReferences ((IMetaObjectStub)null);

      }

      // fields
      IMetaObjectStub _mosApp;
      /// <summary>
      /// When true, FillReferences also adds the visualizations named by root instance objects as
      /// directly referenced.
      /// </summary>
      bool _bIncludeReferences;
      /// <summary>
      /// When true, references whose usage type is not Visualization go to _lDialogs instead of
      /// _lReferencs.
      /// </summary>
      bool _bCollectDialogsSeparately;
      /// <summary>
      /// Passed to VisualizationAlgorithmFactory for every search helper; only the second
      /// GetReferencedVisualizations overload sets it.
      /// </summary>
      bool _bIgnoreLibraries;
      /// <summary>
      /// Set once any default-type input action is met during a walk and never reset;
      /// AddDefaultDialogReferences reads it.
      /// </summary>
      bool _anyVisuReferencesStandardDialogs;
      int _nProjectHandle;
      Guid _gdApplication;
      /// <summary>
      /// Key and value are the same instance; the code builds a fresh reference and uses
      /// TryGetValue to reach the stored one, whose flags it then changes in place.
      /// </summary>
      Dictionary<VisualizationReference, VisualizationReference> _lReferencs = new Dictionary<VisualizationReference, VisualizationReference>();
      Dictionary<VisualizationReference, VisualizationReference> _lDialogs = new Dictionary<VisualizationReference, VisualizationReference>();
      /// <summary>
      /// One entry for each visualization name in an input action that could not be resolved, with
      /// position -1.
      /// </summary>
      List<VisualizationReferenceError> _errors = new List<VisualizationReferenceError>();

      //public getter
      public bool AnyVisualizationReferencesStandardInputDialogs
      {
         get
         {
            return _anyVisuReferencesStandardDialogs;
         }
      }
      /// <summary>
      /// Copies only the keys of _lReferencs, in dictionary order; dialogs collected separately are
      /// not part of it.
      /// </summary>
      public VisualizationReference[] AllVisualizations
      {
         get
         {
            VisualizationReference[] result = new VisualizationReference[this._lReferencs.Keys.Count];
            this._lReferencs.Keys.CopyTo(result, 0);
            return result;
         }
      }
      /// <summary>
      /// Leaves out references reached only through frame elements, that is, those whose
      /// ReferencedByFrameOnly is still true.
      /// </summary>
      public ICollection<VisualizationReference> AllVisualizationsExceptFrameReferenced 
      {
         get
         {
            List<VisualizationReference> result = new List<VisualizationReference>();
            foreach (VisualizationReference vr in this._lReferencs.Keys)
            {
               if (vr.ReferencedByFrameOnly)
                  continue;
               result.Add(vr);
            }
            return result;
         }
      }
      /// <summary>
      /// The complement of AllVisualizationsExceptFrameReferenced over the same dictionary.
      /// </summary>
      public ICollection<IVisualObjectId> AllFrameReferencedVisualizations
      {
         get
         {
            List<IVisualObjectId> result = new List<IVisualObjectId>();
            foreach (VisualizationReference vr in this._lReferencs.Keys)
            {
               if (vr.ReferencedByFrameOnly)
                  result.Add(vr);
            }
            return result;
         }
      }
      /// <summary>
      /// Every entry of _lReferencs, typed as IVisualObjectId, whatever its flags.
      /// </summary>
      public IVisualObjectId[] AllReferencedVisualizations
      {
         get
         {
            List<IVisualObjectId> result = new List<IVisualObjectId>();
            foreach (VisualizationReference vr in this._lReferencs.Keys)
            {
               result.Add(vr);
            }
            return result.ToArray();
         }
      }
      /// <summary>
      /// Keeps a reference when it is direct, or when neither an instance nor only a frame reaches
      /// it; for example a visualization reached only through a frame (DirectlyReferenced false,
      /// ReferencedByFrameOnly true) is left out, while one reached by an input action and no
      /// instance is kept.
      /// </summary>
      public IVisualObjectId[] VisualizationsToInstantiate
      {
         get
         {
            List<IVisualObjectId> result = new List<IVisualObjectId>();
            foreach (VisualizationReference vr in this._lReferencs.Keys)
            {
               if (vr.DirectlyReferenced ||
                  (vr.ReferencedByInstance == false && vr.ReferencedByFrameOnly == false))
                  result.Add(vr);
            }
            return result.ToArray();
         }
      }
      /// <summary>
      /// The same filter as VisualizationsToInstantiate, applied to the separately collected
      /// dialogs.
      /// </summary>
      public IVisualObjectId[] DialogsToInstantiate
      {
         get
         {
            List<IVisualObjectId> result = new List<IVisualObjectId>();
            foreach (VisualizationReference vr in this._lDialogs.Keys)
            {
               if (vr.DirectlyReferenced ||
                  (vr.ReferencedByInstance == false && vr.ReferencedByFrameOnly == false))
                  result.Add(vr);
            }
            return result.ToArray();
         }
      }
      /// <summary>
      /// References that are neither direct, nor marked by an instance, nor frame-only; these are
      /// the non-direct ones that VisualizationsToInstantiate also returns.
      /// </summary>
      public VisualizationReference[] UninstantiatedPoolOrLibVisualizations
      {
         get
         {
            List<VisualizationReference> result = new List<VisualizationReference>();
            foreach (VisualizationReference vr in this._lReferencs.Keys)
            {
               if (vr.DirectlyReferenced ||
                  vr.ReferencedByInstance == true || 
                  vr.ReferencedByFrameOnly == true)
                  continue;
               result.Add(vr);
            }
            // Sorting by project Id and name happens only when this compiler-version switch is on;
            // otherwise the order is dictionary order.
            if (CompilerVersions.GE_V33_2_0)
            {
               result.Sort(_comparer);
            }
            return result.ToArray();
         }
      }
      /// <summary>
      /// Returns a copy, so callers cannot change the collector's error list.
      /// </summary>
      public VisualizationReferenceError[] Errors
      {
         get 
         {
            return this._errors.ToArray();
         }
      }
      #endregion construction and member variables

      /// <summary>
      /// Works apart from the collected dictionaries: starts a fresh frame-only walk from the given
      /// visualization and returns every visualization reached through chains of frames, each built
      /// as a frame reference for gdApplication.
      /// </summary>
      public VisualizationReference[] GetReferencedFrameVisualizations(IVisualObjectId visualization, int iBaseProjectHandle, Guid gdApplication)
      {
         IVisualObjectSearchAlgorithms algorithmHelper = VisualizationAlgorithmFactory.CreateAlgorithm(_bIgnoreLibraries);
         Dictionary<VisualizationReference, object> referencedVisualizations = new Dictionary<VisualizationReference, object>();
         // The start visualization itself appears in the result only if a frame chain leads back
         // to it.
         this.GetReferencedFrameVisualizations(visualization, iBaseProjectHandle, gdApplication, algorithmHelper, referencedVisualizations);

         VisualizationReference[] result = new VisualizationReference[referencedVisualizations.Count];
         int i = 0;
         foreach (VisualizationReference refResult in referencedVisualizations.Keys)
         {
            result[i] = refResult;
            ++i;
         }

         return result;
      }
      /// <summary>
      /// Recursive step; the dictionary is both the result and the visited set, and each entry is
      /// added before recursing so a frame cycle ends.
      /// </summary>
      void GetReferencedFrameVisualizations(IVisualObjectId visualization, int iBaseProjectHandle, Guid gdApplication, IVisualObjectSearchAlgorithms helper, Dictionary<VisualizationReference, object> referencedVisualizations)
      {
         IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(visualization.ProjectHandle, visualization.VisualObject);
         IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(visualization.ProjectHandle, visualization.VisualObject);
         // A target that is not a visual object contributes nothing and ends this branch.
         if (!(mo.Object is IVisualObject))
         {
            return;
         }
         IVisualObject visu = (IVisualObject)mo.Object;
         IVisualElemList elemList = visu.VisualElemList;
         // Only the elements directly in VisualElemList are checked here, not a flattened list as
         // AddReferencedVisualizations uses.
         foreach (IVisualElem elem in elemList)
         {
            IVisualFrameInfo frm = elem.FrameInformation;
            if (frm != null)
            {
               string[] containedVisus = frm.ContainedVisualizations;
               foreach (string s in containedVisus)
               {
                  int projectHandle = 0;
                  Guid gdVis = Guid.Empty;
                  // A name is resolved first against the base project and only then against the
                  // project of the visualization holding the frame; a name found in neither is
                  // skipped without an error.
                  if (FindVisualization(s, iBaseProjectHandle, out projectHandle, out gdVis, helper))
                  {
                     // Built with the same argument order AddOrUpdateReferencedVisualization uses
                     // for a frame reference.
                     VisualizationReference vi = new VisualizationReference(gdVis, projectHandle, false, true, gdApplication);
                     if (!referencedVisualizations.ContainsKey(vi))
                     {
                        referencedVisualizations.Add(vi, null);
                        GetReferencedFrameVisualizations(vi, iBaseProjectHandle, gdApplication, helper, referencedVisualizations);
                     }
                  }
                  else if (FindVisualization(s, visualization.ProjectHandle, out projectHandle, out gdVis, helper))
                  {
                     VisualizationReference vi = new VisualizationReference(gdVis, projectHandle, false, true, gdApplication);
                     if (!referencedVisualizations.ContainsKey(vi))
                     {
                        referencedVisualizations.Add(vi, null);
                        GetReferencedFrameVisualizations(vi, iBaseProjectHandle, gdApplication, helper, referencedVisualizations);
                     }
                  }
               }
            }
         }
      }


      /// <summary>
      /// A given start stub becomes the only root; otherwise all visualization children of the
      /// application are roots.
      /// </summary>
      void FillReferences (IMetaObjectStub mosOptionalStartVisu)
      {
         IMetaObjectStub[] roots = null;
         if (mosOptionalStartVisu != null)
            roots = new IMetaObjectStub[1] {mosOptionalStartVisu};
         else
            roots = GetRootVisualizations();
         this.FillReferences((IEnumerable<IMetaObjectStub>)roots);
      }

      /// <summary>
      /// Fills the collector with all visualizations which are referenced, either directly 
      /// of indirectly by the given starting visualization.
      /// </summary>
      /// <param name="rootVisus">The initial visualizaition visualizations.</param>
      /// <remarks>This function must not be called from the outside</remarks>
      void FillReferences (IEnumerable<IMetaObjectStub> rootVisus)
      {
         // One visited set for all passes of this call, so a visualization walked in an earlier
         // pass, such as a library visualization, is not walked again later.
         Dictionary<VisuObjectId, object> visited = new Dictionary<VisuObjectId, object>();
         IVisualObjectSearchAlgorithms algorithmHelper = VisualizationAlgorithmFactory.CreateAlgorithm(_bIgnoreLibraries);
         foreach (IMetaObjectStub mosVis in rootVisus)
         {
            // First pass only registers each root as directly referenced without walking it, so
            // later walks that reach a root update this entry instead of creating a non-direct
            // one.
            this.AddDirectVisualization(mosVis, visited);
         }
         if (CompilerVersions.GE_V33_2_0)
         {
            // Add visualizations from library placeholders first so that frame references are 
            // correctly set. Background: AddDirectVisualization first calls AddOrUpdateReferencedVisualization
            // which creates the VisualizationReference object. AddReferencedVisualizations then calls FillReferences
            // recursively. For visualizations from libraries, these references are not yet created when
            // AddReferencedVisualizations is called and the frame reference will be lost. By creating the references
            // in advance (first call with bAddVisu == false) we make sure that the Frame Reference is found.
            IEnumerable<IMetaObjectStub> libVisus = ObjectUtils.GetAllVisualizations(_mosApp.ProjectHandle, _mosApp.ObjectGuid, false, true);
            foreach (IMetaObjectStub mosVisu in libVisus)
            {
               this.AddReferencedVisualizations(mosVisu, visited, true, false, algorithmHelper);
            }
         }
         if (CompilerVersions.GE_V33_1_0)
         {
            // Hotkeys of the visualization manager are walked with no current visualization, so
            // they can set only the global standard-dialog flag.
            IHotkeysConfiguration cf = GetVisuManagerHotkeyConfigurationIfFound();
            if (cf != null)
               AddReferencedVisualizationsFromHotkeys(_mosApp.ProjectHandle, visited, cf, null);
         }
         // Second pass walks each root; with both flags false it only looks up the entry
         // registered in the first pass.
         foreach (IMetaObjectStub mosVis in rootVisus)
         {
            this.AddReferencedVisualizations(mosVis, visited, false, false, algorithmHelper);
         }
         // Visualizations behind root instance objects are added as direct references after the
         // walk, and their own references are not walked here.
         if (_bIncludeReferences)
         {
            IMetaObjectStub[] mosInstances = this.GetRootVisualizationInstances();
            if (mosInstances != null && mosInstances.Length > 0)
            {
               IMetaObject mo = null;
               IMetaObjectStub visuStub = null;
               IVisualInstanceObject visuInst = null;
               for (int i = 0; i < mosInstances.Length; i++)
               {
                  mo = SystemInstances.ObjectMgr.GetObjectToRead(mosInstances[i].ProjectHandle, mosInstances[i].ObjectGuid);
                  if (mo.Object is IVisualInstanceObject)
                  {
                     visuInst = (IVisualInstanceObject)mo.Object;
                     // An instance whose visualization no longer exists is skipped.
                     if (visuInst.ExistsVisualObject())
                     {
                        visuStub = visuInst.VisualObjectStub;
                        this.AddDirectVisualization(visuStub, visited);
                     }
                  }
               }
            }
         }

         // Runs after all references exist, because it can only mark entries that are already in
         // _lReferencs.
         IMetaObjectStub[] mosInstances2 = this.GetRootInstances();
         foreach (IMetaObjectStub instanceO in mosInstances2)
         {
            this.SetReferencedFlagInVisuReferences(instanceO);
         }

         //add default dialogs if any standard input actions were found
         AddDefaultDialogReferences(algorithmHelper);
      }

      /// <summary>
      /// Does nothing unless the version switch is on, a default-type action was found and the
      /// application has a visualization manager child; then it adds up to three dialog
      /// visualizations as direct references.
      /// </summary>
      private void AddDefaultDialogReferences(IVisualObjectSearchAlgorithms helper)
      {
         if(!CompilerVersions.GE_V35_4 || !_anyVisuReferencesStandardDialogs)
            return;

         IMetaObjectStub mosVisuManager = GetVisualManagerIfAvailable(_mosApp);
         if (mosVisuManager == null)
            return;

         IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(mosVisuManager.ProjectHandle, mosVisuManager.ObjectGuid);
         IVisualManagerObject vm = (IVisualManagerObject)obj.Object;
         IVisualManagerViewSettings8 settings = vm.ViewSettings as IVisualManagerViewSettings8;

         // An empty or null configured name falls back to the default name on the right, for each
         // of the three dialogs.
         string strNumLimit = !string.IsNullOrEmpty(settings.InputWithLimitsDialog) ? settings.InputWithLimitsDialog : @"VisuDialogs.TextinputWithLimits";
         string strPad = !string.IsNullOrEmpty(settings.KeypadDialog) ? settings.KeypadDialog : @"VisuDialogs.Keypad";
         string strNum = !string.IsNullOrEmpty(settings.NumpadDialog) ? settings.NumpadDialog : @"VisuDialogs.Numpad";

         int nProjectHandle;
         Guid gdVisu;

         // The boolean result is not used; an empty resolved guid is what decides whether the
         // dialog is added.
         FindVisualization(strNumLimit, mosVisuManager.ProjectHandle, out nProjectHandle, out gdVisu, helper);
         if (gdVisu != Guid.Empty)
            AddDirectVisualizationForDialogs(gdVisu, nProjectHandle);

         FindVisualization(strPad, mosVisuManager.ProjectHandle, out nProjectHandle, out gdVisu, helper);
         if (gdVisu != Guid.Empty)
            AddDirectVisualizationForDialogs(gdVisu, nProjectHandle);

         FindVisualization(strNum, mosVisuManager.ProjectHandle, out nProjectHandle, out gdVisu, helper);
         if (gdVisu != Guid.Empty)
            AddDirectVisualizationForDialogs(gdVisu, nProjectHandle);
      }

      /// <summary>
      /// Returns the first direct child of the application whose type implements
      /// IVisualManagerObject, or null when there is none.
      /// </summary>
      private IMetaObjectStub GetVisualManagerIfAvailable(IMetaObjectStub mosApp)
      {
         foreach(Guid currentSubObject in mosApp.SubObjectGuids)
         {
            IMetaObjectStub mosCurrentChild = SystemInstances.ObjectMgr.GetMetaObjectStub(mosApp.ProjectHandle, currentSubObject);
            if (typeof(IVisualManagerObject).IsAssignableFrom(mosCurrentChild.ObjectType))
            {
               return mosCurrentChild;
            }
         }
         return null;
      }

      /// <summary>
      /// Marks references that an instance object points to; only entries in _lReferencs that are
      /// not direct, not yet marked, and share the instance's object guid are considered.
      /// </summary>
      void SetReferencedFlagInVisuReferences(IMetaObjectStub mosInst)
      {
         IMetaObject moInst = SystemInstances.ObjectMgr.GetObjectToRead(mosInst.ProjectHandle, mosInst.ObjectGuid);
         IVisualInstanceObject instanceO = (IVisualInstanceObject)moInst.Object;
         IVisualObjectIdentification vo = instanceO.VisualizationIdentification;

         IVisualObjectSearchAlgorithms algorithmHelper = VisualizationAlgorithmFactory.CreateAlgorithm(_bIgnoreLibraries);
         foreach (VisualizationReference vr in this._lReferencs.Keys)
         {
            if (vr.DirectlyReferenced == true ||
                vr.ReferencedByInstance == true ||
                vr.ObjectGuid != vo.ObjectGuid)
               continue;
            // An entry in the primary project matches an instance whose library display name is
            // empty, with no library lookup.
            if (vr.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle &&
                vo.LibraryDisplayName == string.Empty)
            {
               vr.ReferencedByInstance = true;
               continue;
            }
            string strLibDisplayName = algorithmHelper.GetLibraryDisplayName(vr.ProjectHandle);
            // Otherwise the entry's project library display name must equal the instance's; since
            // only unmarked entries get here, a mismatch leaves the flag false.
            vr.ReferencedByInstance = (strLibDisplayName == vo.LibraryDisplayName);
         }
      }
      /// <summary>Returns the directly placed root visualizations</summary>
      /// <seealso cref="GetRootVisualizations"/>
      /// <returns>An array of stubs which are the directly referenced visualizations</returns>
      IMetaObjectStub[] GetRootVisualizations ()
      {
         // Needs _mosApp, so it is valid only after a constructor or Initialize set it; only
         // direct children of the application are checked.
         Debug.Assert (this._mosApp != null);
         List<IMetaObjectStub> lStub = new List<IMetaObjectStub> ();
         IMetaObjectStub mosChild;
         foreach (Guid gdChild in this._mosApp.SubObjectGuids)
         {
            mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub (this._mosApp.ProjectHandle, gdChild);
            if (typeof (IVisualObject).IsAssignableFrom (mosChild.ObjectType))
               lStub.Add (mosChild);
         }
         return lStub.ToArray();
      }
      IHotkeysConfiguration GetVisuManagerHotkeyConfigurationIfFound()
      {
         // Uses the first child implementing IVisualManagerObject2 and returns its Hotkeys, which
         // may be null; FillReferences checks for that.
         Debug.Assert (this._mosApp != null);
         IMetaObjectStub mosChild;
         foreach (Guid gdChild in this._mosApp.SubObjectGuids)
         {
            mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(this._mosApp.ProjectHandle, gdChild);
            if (typeof(IVisualManagerObject2).IsAssignableFrom(mosChild.ObjectType))
            {
               IVisualManagerObject2 visuMan = (IVisualManagerObject2)SystemInstances.ObjectMgr.GetObjectToRead(mosChild.ProjectHandle, mosChild.ObjectGuid).Object;
               return visuMan.Hotkeys;
            }
         }
         return null;
      }
      /// <summary>Returns the directly placed root instances of visualizations</summary>
      /// <see cref="GetRootVisualizationInstances"/>
      /// <returns>An array of stubs which are the directly referenced visualizations</returns>
      IMetaObjectStub[] GetRootVisualizationInstances ()
      {
         // Same scan as GetRootInstances, keeping children whose type implements
         // IVisualInstanceObject.
         Debug.Assert (this._mosApp != null);
         List<IMetaObjectStub> lStub = new List<IMetaObjectStub> ();
         IMetaObjectStub mosChild;
         foreach (Guid gdChild in this._mosApp.SubObjectGuids)
         {
            mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub (this._mosApp.ProjectHandle, gdChild);
            if (typeof (IVisualInstanceObject).IsAssignableFrom (mosChild.ObjectType))
               lStub.Add (mosChild);
         }
         return lStub.ToArray();
      }
      /// <summary>
      /// Adds a visualization visu to the list of visualization visus.
      /// </summary>
      /// <param name="mosVis">The visualization object</param>
      /// <param name="htVisited">A hashtable of already visited visualizations.</param>
      void AddDirectVisualization (IMetaObjectStub mosVis, Dictionary<VisuObjectId, object> htVisited)
      {
         // The reference is built as directly referenced and not frame-referenced, but it is
         // recorded only if the stub is an instantiatable visualization.
         Debug.Assert (mosVis != null);
         VisualizationReference vr = new VisualizationReference (mosVis.ObjectGuid, mosVis.ProjectHandle, true, false, _mosApp.ObjectGuid);
         if (!Utilities.IsInstantiatableVisualization(mosVis))
            return;

         // A Visualization usage type, or any type when dialogs are not kept apart, goes to
         // _lReferencs; other types go to _lDialogs.
         if (vr.UsageType == VisualUsageType.Visualization || !_bCollectDialogsSeparately)
         {
            //if known just update !
            VisualizationReference refExisting;
            if (!this._lReferencs.TryGetValue(vr, out refExisting))
            {
               this._lReferencs.Add(vr, vr);
            }
            else
            {
               // An existing entry keeps its other flags; only its frame-only flag may be cleared.
               CheckForExistingFrameReference(refExisting);
            }
         }
         else
         {
            // For dialogs the first entry stays, with no update.
            if (!this._lDialogs.ContainsKey(vr))
               this._lDialogs.Add(vr, vr);
         }
      }
      /// <summary>
      /// Unlike AddDirectVisualization, there is no instantiatable check and no usage-type check;
      /// only _bCollectDialogsSeparately picks the dictionary.
      /// </summary>
      void AddDirectVisualizationForDialogs(Guid ObjectGuid, int ProjectHandle)
      {
         VisualizationReference vr = new VisualizationReference(ObjectGuid, ProjectHandle, true, false, _mosApp.ObjectGuid);
         if (_bCollectDialogsSeparately == false)
         {
            //if known just update !
            VisualizationReference refExisting;
            if (!this._lReferencs.TryGetValue(vr, out refExisting))
            {
               this._lReferencs.Add(vr, vr);
            }
            else
            {
               CheckForExistingFrameReference(refExisting);
            }
         }
         else
         {
            if (!this._lDialogs.ContainsKey(vr))
               this._lDialogs.Add(vr, vr);
         }
      }
      void CheckForExistingFrameReference(VisualizationReference refExisting)
      {
         Debug.Assert(refExisting != null);
         // Under this version switch, a visualization reached by any path other than a frame stops
         // being frame-only; below it the flag is left as it was.
         if (CompilerVersions.GE_V34 == true)
         {
            // Prior to V3.4 the already referenced visualization could have been frame referenced.
            // This led to differing imlementations in the online systems. As there must not be a dependency 
            // from the IVisualElem interface to IVisualizationCollector (resulting in an dependency cycle
            // between assemblies), this piece of code had to be implemented here. The only sensible thing to do
            // is to remove the information that the element is frame referenced (GetAllVisualization 
            // works with all referenced visu when calling with the appropriate ctor-parameter).
            refExisting.ReferencedByFrameOnly = false;
         }
      }
      /// <summary>
      /// Adds all referenced visualization visus to the visualization list
      /// </summary>
      /// <param name="mosVis">The visualization object</param>
      /// <param name="htVisited">A hashtable of already visited visualizations</param>
      void AddReferencedVisualizations (IMetaObjectStub mosVis, Dictionary<VisuObjectId, object> htVisited, bool bAddVisu, bool bAddAsFrameReferenced, IVisualObjectSearchAlgorithms helper)
      {
         // Three modes: bAddVisu registers a non-frame reference, bAddAsFrameReferenced registers
         // a frame reference, and neither only looks up an existing entry, as the root pass does.
         Debug.Assert (mosVis != null);
         VisualizationReference currentVisu = null;
         if (bAddVisu)
            currentVisu = this.AddOrUpdateReferencedVisualization(mosVis.ProjectHandle, mosVis.ObjectGuid, false);
         else if (bAddAsFrameReferenced)
            currentVisu = this.AddOrUpdateReferencedVisualization(mosVis.ProjectHandle, mosVis.ObjectGuid, true);
         else
            currentVisu = TryGetCurrentVisualization(mosVis);

         // The entry is created or updated before this check, so a visualization reached again
         // still gets its flags updated, for example losing frame-only when an action later
         // reaches it, but is not walked twice.
         if (htVisited.ContainsKey(new VisuObjectId(mosVis)))
            return;
         // Marked visited before its elements are walked, so a cycle back to it stops here.
         htVisited.Add(new VisuObjectId(mosVis), null);
         IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosVis.ProjectHandle, mosVis.ObjectGuid);
         Debug.Assert (mo.Object is IVisualObject);
         IVisualObject visual = (IVisualObject)mo.Object;
         // The flat list includes elements nested inside other elements, so their actions and
         // frames are walked too.
         FlatVisualElementList	lstAllVEs = new FlatVisualElementList(visual.VisualElemList);
         foreach (IVisualElem elem in lstAllVEs.FlatElements)
            this.CollectReferencedVisualization (mo.ProjectHandle, elem, htVisited, helper, currentVisu);
         IVisualObject4 visu4 = visual as IVisualObject4;
         IHotkeysConfiguration hotkeys = visu4 != null ? visu4.Hotkeys : null;
         // Hotkeys of the visualization itself are walked only when it implements IVisualObject4
         // and the version switch is on.
         if (CompilerVersions.GE_V33_1_0 && hotkeys != null)
            AddReferencedVisualizationsFromHotkeys(mo.ProjectHandle, htVisited, hotkeys, currentVisu);
      }

      /// <summary>
      /// Only hotkeys whose action implements IExecuteStandardAction with a non-null inner action
      /// are used; each inner action goes through the same check as element actions.
      /// </summary>
      void AddReferencedVisualizationsFromHotkeys(int nBaseProjectHandle, Dictionary<VisuObjectId, object> htVisited, IHotkeysConfiguration hotkeys, VisualizationReference currentVisu)
      {
         IVisualObjectSearchAlgorithms helper = VisualizationAlgorithmFactory.CreateAlgorithm(_bIgnoreLibraries);
         foreach (IHotkeyInput hot in hotkeys.ConfiguredHotkeys)
         {
            IExecuteStandardAction inputAct = hot.InputAction as IExecuteStandardAction;
            if (inputAct != null && inputAct.InputAction != null)
               AddReferencedVisuIf(nBaseProjectHandle, htVisited, helper, inputAct.InputAction, currentVisu);
         }
      }

      /// <summary>
      /// Looks in _lReferencs first, then in _lDialogs; returns null when the stub was never
      /// registered, for example a root that is not instantiatable.
      /// </summary>
      private VisualizationReference TryGetCurrentVisualization(IMetaObjectStub mosVis)
      {
         VisualizationReference refCurrentVisu = new VisualizationReference(mosVis.ObjectGuid, mosVis.ProjectHandle, false, false, _mosApp.ObjectGuid);
         VisualizationReference vrExistingVisu;
         if (this._lReferencs.TryGetValue(refCurrentVisu, out vrExistingVisu))
         {
            return vrExistingVisu;
         }
         if (this._lDialogs.TryGetValue(refCurrentVisu, out vrExistingVisu))
         {
            return vrExistingVisu;
         }
         return null;
      }

      /// <summary>
      /// Returns the stored reference, new or existing, so callers can set flags on the instance
      /// that stays in the dictionary; null means it was not added.
      /// </summary>
      private VisualizationReference AddOrUpdateReferencedVisualization(int nHandle, Guid gdVis, bool bFrameReferenced)
      {
         // Non-frame references are checked for being instantiatable only when this Utilities
         // switch is on; frame references are never checked here.
         if (!bFrameReferenced && Utilities.InstantiationBugfix33301Included)
         {
            IMetaObjectStub mosVis = SystemInstances.ObjectMgr.GetMetaObjectStub(nHandle, gdVis);
            if (!Utilities.IsInstantiatableVisualization(mosVis))
               return null; //don't add to list if not instantiatable
         }

         VisualizationReference vr = new VisualizationReference(gdVis, nHandle, false, bFrameReferenced, _mosApp.ObjectGuid);
         VisualizationReference vrExistingVisu;
         if (vr.UsageType == VisualUsageType.Visualization || !_bCollectDialogsSeparately)
         {
            //if known just update !
            if (!this._lReferencs.TryGetValue(vr, out vrExistingVisu))
            {
               this._lReferencs.Add(vr, vr);
               vrExistingVisu = vr;
            }
            else if (!bFrameReferenced)
            {
               CheckForExistingFrameReference(vrExistingVisu);
            }
         }
         else
         {
            // Dialog entries are added once and not updated later.
            if (!this._lDialogs.TryGetValue(vr, out vrExistingVisu))
            {
               this._lDialogs.Add(vr, vr);
               vrExistingVisu = vr;
            }
         }
         return vrExistingVisu;
      }

      void CollectReferencedVisualization(int iBaseProjectHandle, IInputEvent[] inputEvents, Dictionary<VisuObjectId, object> htVisited, IVisualObjectSearchAlgorithms helper, VisualizationReference currentVisu)
      {
         // A null or empty event array contributes nothing; otherwise every action of every event
         // is checked.
         if (inputEvents != null && inputEvents.Length > 0)
         {
            foreach (IInputEvent evt in inputEvents)
            {
               foreach (IInputAction act in evt.Actions)
               {
                  this.AddReferencedVisuIf(iBaseProjectHandle, htVisited, helper, act, currentVisu);
               }
            }
         }
      }

      /// <summary>
      /// Two independent checks: an action may both name visualizations and be of the default type,
      /// and then both branches run.
      /// </summary>
      void AddReferencedVisuIf(int iBaseProjectHandle, Dictionary<VisuObjectId, object> htVisited, IVisualObjectSearchAlgorithms helper, IInputAction act, VisualizationReference currentVisu)
      {
         IInputActionReferencesVisualizations refactiontypes = act as IInputActionReferencesVisualizations;
         if (refactiontypes != null)
         {
            string[] actionRefVisus = refactiontypes.ReferencedVisuNames;
            int nProjectHandle;
            Guid gdVis;
            foreach (string visu in actionRefVisus)
            {
               // Each resolved name is registered as a non-frame reference and walked recursively
               // with the same visited set.
               if (this.FindVisualization(visu, iBaseProjectHandle, out nProjectHandle, out gdVis, helper))
               {
                  this.AddReferencedVisualizations(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdVis), htVisited, true, false, helper);
               }
               else
               {
                  // An unresolved name is not fatal; it is recorded as an error and the walk goes
                  // on with the next name.
                  string str = string.Format (Strings.VisualizationNotAvailable_Error, visu);
                  this._errors.Add (new VisualizationReferenceError(str, -1L));
               }
            }
         }
         IInputActionTypeDefault inputActionType = act as IInputActionTypeDefault;
         // A default-type action sets the global flag that later triggers
         // AddDefaultDialogReferences, and marks the visualization being walked.
         if (inputActionType != null && inputActionType.ActionTypeIsDefault)
         {
            _anyVisuReferencesStandardDialogs = true;
            if (currentVisu != null)
               currentVisu.ReferencesStandardInputDialogs = true;

            // The placeholder library is loaded into the application only when the application
            // guid is known; with no ILibraryLoader6 available nothing is loaded.
            if (this._gdApplication != Guid.Empty)
            {
               ILibraryLoader6 loader = Common.LibraryLoader as ILibraryLoader6;
               if (loader != null)
               {
                  string strLibQualifiedName = "VisuDialogs, * (System)";
                  loader.LoadPlaceholderLibrary("VisuDialogs", strLibQualifiedName, _nProjectHandle, _gdApplication, Guid.Empty, false);
               }
            }
         }
      }
      /// <summary>
      /// Collect the referenced visualization of an element
      /// </summary>
      /// <param name="iBaseProjectHandle"></param>
      /// <param name="elem">The visu element</param>
      /// <param name="htVisited">Already visited elements</param>
      void CollectReferencedVisualization (int iBaseProjectHandle, IVisualElem elem, Dictionary<VisuObjectId, object> htVisited, IVisualObjectSearchAlgorithms helper, VisualizationReference currentVisu)
      {
         // IVisualElem8 gives the events directly; other elements give them through
         // InputConfiguration.
         IInputEvent[] evt;
         IVisualElem8 elem8 = elem as IVisualElem8;
         if (elem8 != null)
            evt = elem8.InputEvents;
         else
            evt = elem.InputConfiguration.InputEvents;
        
         CollectReferencedVisualization(iBaseProjectHandle, evt, htVisited, helper, currentVisu);

         // Elements implementing IVisualElem5 also contribute their internal input events.
         if (elem is IVisualElem5)
         {
            IInputEvent[] evtInternal = ((IVisualElem5)elem).InternalInputEvents;
            CollectReferencedVisualization(iBaseProjectHandle, evtInternal, htVisited, helper, currentVisu);
         }

         if (elem.IsFrame)
         {
            IVisualFrameInfo frm = elem.FrameInformation;
            if (frm != null)
            {
               string[] containedVisus = frm.ContainedVisualizations;
               int nProjectHandle;
               Guid gdVis;
               foreach (string s in containedVisus)
               {
                  // Frame names are resolved only against the base project, and a name that cannot
                  // be found adds no error, unlike names from input actions.
                  if (this.FindVisualization(s, iBaseProjectHandle, out nProjectHandle, out gdVis, helper))
                  {
                     // Contained visualizations are walked as frame references, so they stay
                     // frame-only unless some other path reaches them.
                     this.AddReferencedVisualizations(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdVis), htVisited, false, true, helper);
                  }
               }
            }
         }
      }


      /// <summary>
      /// Picks the search scope: a helper without IVisualObjectSearchAlgorithms2 uses the older
      /// lookup; otherwise the version switches and base project decide the project and application
      /// guid used to search.
      /// </summary>
      bool FindVisualization(string stVisu, int iBaseProjectHandle, out int nResultingProject, out Guid gdVis, IVisualObjectSearchAlgorithms helper)
      {
         IVisualObjectSearchAlgorithms2 helper2 = helper as IVisualObjectSearchAlgorithms2;
         if (helper2 == null)
         {//this should never happen as all algorithms support this from V3.2
            return ObjectUtils.FindVisualObjectBefore33(stVisu, iBaseProjectHandle, out nResultingProject, out gdVis);
         }
         else
         {
            // From this version on, the search always uses the given base project together with
            // the application guid.
            if (CompilerVersions.GE_V35_1)
            {
               return helper2.FindVisualization(stVisu, iBaseProjectHandle, _mosApp.ObjectGuid, out nResultingProject, out gdVis);
            }
            else if (CompilerVersions.LT_V33_2_0 || _mosApp.ProjectHandle == iBaseProjectHandle)
            {
               return helper2.FindVisualization(stVisu, _mosApp.ProjectHandle, _mosApp.ObjectGuid, out nResultingProject, out gdVis);
            }
            else
            {
               // Otherwise, for example a visualization in library project 3 naming "X" while the
               // application is in project 1, the search runs in project 3 with Guid.Empty as
               // application.
               return helper2.FindVisualization(stVisu, iBaseProjectHandle, Guid.Empty, out nResultingProject, out gdVis);
            }
         }
      }




      /// <summary>Returns a list of the stubs which are the root instances of visualizations</summary>
      /// <returns></returns>
      IMetaObjectStub[] GetRootInstances ()
      {
         // Same scan as GetRootVisualizationInstances; both return the direct children whose type
         // implements IVisualInstanceObject.
         Debug.Assert (this._mosApp != null);
         List<IMetaObjectStub> lStub = new List<IMetaObjectStub> ();
         IMetaObjectStub mosChild;
         foreach (Guid gdChild in this._mosApp.SubObjectGuids)
         {
            mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub (this._mosApp.ProjectHandle, gdChild);
            if (typeof (IVisualInstanceObject).IsAssignableFrom (mosChild.ObjectType))
               lStub.Add(mosChild);
         }
         return lStub.ToArray();
      }

      /// <summary>
      /// Gets referenced visualizations.
      /// This function internally calls <see cref="Initialize(int,Guid,int,Guid)"/> and 
      /// <see cref="AllReferencedVisualizations"/>.
      /// </summary>
      /// <param name="nProjectHandle">The project handle for the application to search  in.</param>
      /// <param name="gdApplication">The application guid.</param>
      /// <param name="nProjectHandleStartVisu">The project handle for the id of the start visualization.</param>
      /// <param name="gdStartVisu">The guid for the start visualization.</param>
      /// <returns>
      /// An array of <see cref="IVisualObjectId"/> which contains all referenced visualization.
      /// </returns>
      public IVisualObjectId[] GetReferencedVisualizations(int nProjectHandle, Guid gdApplication, int nProjectHandleStartVisu, Guid gdStartVisu)
      {
         // Set before Initialize so the walk also adds visualizations behind root instances;
         // _bCollectDialogsSeparately keeps its current value, and the returned array leaves out
         // _lDialogs.
         this._bIncludeReferences = true;
         this.Initialize(nProjectHandle, gdApplication, nProjectHandleStartVisu, gdStartVisu);
         return this.AllReferencedVisualizations;
      }
      public IVisualObjectId[] GetReferencedVisualizations(int nProjectHandle, Guid gdApplication, int nProjectHandleStartVisu, Guid gdStartVisu, bool bIgnoreLibraries)
      {
         this._bIncludeReferences = true;
         // Also changes how every search helper in the following walk is created.
         this._bIgnoreLibraries = bIgnoreLibraries;
         this.Initialize(nProjectHandle, gdApplication, nProjectHandleStartVisu, gdStartVisu);
         return this.AllReferencedVisualizations;
      }
   }
}
