/*
 * Static helpers for a sequence editor of module instances. They classify instances as root,
 * branch or parallel steps through the module-step extension declaration, and they find modules
 * and module instances that fit slots. They also replace slot references with undo support, read
 * and write parameter values, IO mappings and per-instance comment data, and shorten text to fit a
 * pixel box. Many lookups resolve objects from the primary project through OH. SetReference runs
 * the actual add inside MSEEditWrapper, which raises the editor's MSEEdit flag only for that
 * scope, and then records the change as one compound undo step.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
  /// <summary>
  /// Summary description for Helpers.
  /// Provides static auxiliary methods for accessing recurrent functionalities / services in this module.
  /// </summary>
  public static
  class MSEH
  { // ..............................................................................................
    #region Fields

    public static readonly Guid GUID_UNDO_MANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");

    public static readonly Guid GUID_MSESUBEDITOR = new Guid("{5762785A-E63E-4CEF-BECA-B0007CFBC99E}");

    public static readonly Guid GUID_COMPOSER_CMD_CATEGORY         = new Guid("{42645D08-79C8-4c26-8194-D34A74605945}"); 

    public static readonly Guid GUID_MODULE_INSTANCE_EDITOR  = new Guid("{9BE8AF98-9240-4be7-B11C-416E6165AD23}"),
                                GUID_MODULE_STRUCTURED_VIEW  = new Guid("{1B602951-1910-457d-B59E-5453FF202F68}");

    #endregion // ...............................................................................................
    #region Private Fileds

    /// <summary>
    /// Holds the result of the most recent GetCompatibleModules(IModuleInstance, ...) call. It is
    /// shared by all callers and overwritten on every call, so it only reflects the last request.
    /// </summary>
    static IEnumerable<IModule> m_CompatibleModules = null;

    /// <summary>
    /// Initial value.
    /// </summary>
    public static bool
    AllRefsVisible = false;

    #endregion // ................................................................................................
    #region Methods

    // get ------------------------------------------------------
    
    /// <summary>
    /// Checks whether the selected cells in the modulestepeditor contain a root module step.
    /// </summary>
    /// <param name="selCells"> This collection cannot be null. </param>
    /// <returns></returns>
    public static bool ContainsRoot(IEnumerable<GfxCell> selCells)
    {
      // True when any cell is an IMSECell whose sequence instance IsRoot reports as a root step.
      // Other cell types are ignored, and an empty collection gives false.
      if(Fun.Exists(selCells, delegate(GfxCell gfxCell) 
      {
        if(gfxCell is IMSECell && IsRoot((gfxCell as IMSECell).Sequence.Instance))
          return true;
        return false;
      }))
        return true;
      return false;
    }

    public static int
    GetSummedCellHeightAfterParent(ISequenceStep mS, float Scale)
    {
      int iCurrentCellPosY = 0;
      // Despite the name, this keeps the lowest bottom edge (Location.Y + Height) among the
      // parents rather than a sum. With no parents the base stays 0.
      foreach(ISequenceStep ms in mS.Parents)
      {
        if(iCurrentCellPosY < ms.Cell.Location.Y + ms.Cell.Size.Height)
          iCurrentCellPosY = ms.Cell.Location.Y + ms.Cell.Size.Height;
      }
      // The bottom is divided by Scale to undo zoom, truncated, and the vertical tile gap is
      // added. Example: parent bottoms 40 and 90 at Scale 2 give 90 / 2 = 45, plus iTileVSpace.
      return (int)(iCurrentCellPosY / Scale) + MSECellConstants.iTileVSpace;
    }

    /// <summary>
    /// Fetches a collection of GfxCell instances from given collection coll and 
    /// returns IList<GfxCell> containing the fetched items.
    /// </summary>
    /// <param name="coll"></param>
    /// <returns></returns>
    public static IList<GfxCell>
    GetGfxCellList(GfxCellCollection coll)
    {
      // Copies the cells into a new list, so the caller gets an indexable list of its own instead
      // of the collection.
      IList<GfxCell> lstGfxCells = new List<GfxCell>();
      foreach(GfxCell gCell in coll)
      {
        lstGfxCells.Add(gCell);
      }
      return lstGfxCells;
    }

    // set ------------------------------------------------------

    public static
    void SetReference( 
      IMetaObjectStub mosParent, 
      IModuleSlotObject msoParent,
      IModuleInstanceObject mioRef,
      IModuleReferenceObject miOldRef,
      IModuleInstanceEditor MIE,
      IModuleStepEditor MSE
    )
    {
      // Does nothing unless the parent stub, the slot and the new instance are all given. miOldRef
      // may be null when the slot had no reference.
      if(mosParent != null && msoParent != null && mioRef != null)
      {
        Guid gdAdded = Guid.Empty;
        IUndoableAction uaBefore = null;
        if(miOldRef != null)
        {
          // The old reference is removed at once by running the generated action's Redo, which
          // frees the slot before the new reference is added. The action is kept so it can be
          // undone on failure or recorded in history.
          uaBefore = RemoveModuleAction.GenAction(miOldRef.MetaObject.ObjectGuid, MSE, false);
          uaBefore.Redo();
        }
        // Only compatible instances are added. Otherwise gdAdded stays Guid.Empty and the removal
        // above is rolled back further down.
        if(ModuleStepExtension.ComposerH.ModuleHelpers.IsCompatibleModuleInstance(/* bEditable */ true, msoParent, mioRef))
        {
          // The wrapper sets the editor's MSEEdit flag for the duration of the add and clears it
          // on Dispose, even if the add throws.
          using(new MSEEditWrapper(MSE))
          {
            gdAdded = SetRefInstance(mosParent, msoParent, mioRef, MIE);
          }
        }
        if(gdAdded != Guid.Empty) // reference has been set and added to the project
        {
          IUndoableAction uaGenRemove;
          // Undo of the add is expressed as a removal action for the newly added object's guid.
          uaGenRemove = RemoveModuleAction.GenAction(gdAdded, MSE, /* AddSourceToHistory */ true);
          // Grouping both actions lets one undo step revert the whole replacement. The removal of
          // the old reference is recorded first, then the removal of the new one.
          using(new CompoundUndoAction(MSE.UndoManager))
          {
            if(uaBefore != null) // if there was a reference before (the overwritten one)
            {
              MSE.UndoManager.AddAction(uaBefore); // remove the new reference again and add overwritten
            }
            MSE.UndoManager.AddAction(uaGenRemove);
          }
          return;
        }
        // Reached only when nothing was added. Undoing the earlier removal restores the old
        // reference, so a failed replace leaves the slot as it was.
        if(uaBefore != null) uaBefore.Undo();
      }
    }

    public static
    Guid SetRefInstance( 
      IMetaObjectStub mosParent, 
      IModuleSlotObject msoParent,
      IModuleInstanceObject mioRef,
      IModuleInstanceEditor MIE
    )
    {
      // Inserts the reference at the slot's own index. SetReference treats a Guid.Empty result as
      // a failed add.
      return ModuleStepExtension.ComposerH.ModuleHelpers.AddReferenceToModule(mioRef,
        msoParent.MetaObject.Index, msoParent, mosParent
      );
    }

    // other ----------------------------------------------------
    
    /// <summary>
    /// Retrieves a string based on text that will fit into a given space of iMaxPixelLength pixels. 
    /// Once the text does not fit anymore it is substituted by "...".
    /// In case of bPrinting == true a different "PageUnit" and a different "PageScale"
    /// of Dpi=1200 are set for the graphics object. 
    /// </summary>
    /// <param name="text"></param>
    /// <param name="iMaxPixelLength"></param>
    /// <param name="fFont"></param>
    /// <param name="sSize"></param>
    /// <param name="bPrinting"></param>
    /// <returns></returns>
    public static
    string FitString(string text, int iMaxPixelLength, Font fFont, out Size sSize, bool bPrinting)
    {
      // Derives the height limit as 1.2 times the font size, truncated. A 10-point font gives 12.
      return FitString(text, iMaxPixelLength, (int) (fFont.Size * 1.2f), fFont, out sSize, bPrinting);
    }
    
    /// <summary>
    /// Retrieves a string based on text that will fit into a given space of iMaxPixelLength pixels. 
    /// Once the text does not fit anymore it is substituted by "...".
    /// In case of bPrinting == true a different "PageUnit" and a different "PageScale"
    /// of Dpi=1200 are set for the graphics object. 
    /// </summary>
    /// <param name="text"></param>
    /// <param name="iMaxPixelLength"></param>
    /// <param name="fFont"></param>
    /// <param name="sSize"></param>
    /// <param name="bPrinting"></param>
    /// <returns></returns>
    public static
    string FitString(string text, int iMaxPixelLength, int iMaxPixelHeight, Font fFont, out Size sSize, bool bPrinting)
    {
      // Both counts stay 0 if measuring throws. The text is then returned unchanged.
      int iCharsFitBoard  = 0,
          iLinesFitVBoard = 0;

      // sizeFSize starts as the full box, so the out size falls back to the box when measuring
      // fails.
      SizeF   sizeFMaxSize = new SizeF(iMaxPixelLength, iMaxPixelHeight),
              sizeFSize    = new SizeF(iMaxPixelLength, iMaxPixelHeight);
      
      // The bitmap only supplies a Graphics object to measure with. Each dimension is clamped to
      // at least 1 because an empty string or a font under one unit would give zero, which Bitmap
      // rejects.
      using(Bitmap bMem = new Bitmap(Math.Max(1, (int) fFont.Size * text.Length), Math.Max(1, (int) fFont.Size)))
      {
        using(Graphics g = Graphics.FromImage(bMem))
        {
          if (bPrinting)
          {
            // With millimetre page units at scale 0.1, one world unit is a tenth of a millimetre,
            // so the box sizes are read in those units when printing.
            g.PageUnit  = GraphicsUnit.Millimeter;
            g.PageScale = 100f/1000f;
          }

          using(StringFormat strFormat = new StringFormat())
          {
            try{
              // MeasureString reports how many characters fit within the box. An ArgumentException
              // is swallowed and the defaults are kept.
              sizeFSize = g.MeasureString(text, fFont, sizeFMaxSize, strFormat, out iCharsFitBoard, out iLinesFitVBoard);
            }catch(ArgumentException){}
          }
        }
      }

      // SizeF.ToSize truncates each dimension to a whole number.
      sSize = sizeFSize.ToSize();

      // Text is shortened only when some of it is cut and more than three characters fit. The last
      // three fitting characters are replaced by "..." so the result keeps the fitted length.
      // Example: "Initialize" with 7 fitting gives "Init...". With three or fewer fitting, the
      // full text is returned.
      if(iCharsFitBoard < text.Length
      && iCharsFitBoard > 3)
        return text.Substring(0, iCharsFitBoard - 3) + "...";

      return text;      
    }

    public static
    bool StrCmpIC(string st1, string st2)
    {
      // Culture-invariant, case-insensitive equality. Two nulls compare equal, and null against
      // any string is unequal.
      return (string.Compare(st1, st2, StringComparison.InvariantCultureIgnoreCase) == 0);
    }

    /// <summary>
    /// Returns the counted version of repetitions of substr in str. (EnableRef, EnableRef, EnableRef,...,EnableRef -> 345x[EnableRef])
    /// </summary>
    /// <param name="str"></param>
    /// <param name="substr"></param>
    /// <returns></returns>
    public static string CombineSubstrings(string str, string substr)
    {
      // Every occurrence is removed, and the search restarts from the beginning after each
      // removal, so matches formed when text joins across a removed piece are also counted.
      // Example: "aabb" with "ab" gives 2 and an empty remainder.
      int iIndex = str.IndexOf(substr);
      int iSubs = 0;

      while(iIndex != -1)
      {
        iSubs++;
        str = str.Remove(iIndex, substr.Length);
        iIndex = str.IndexOf(substr);
      }

      // With two or more matches the count prefix is built and the remainder (separators, other
      // text) follows it. Otherwise substr is put in front of the remainder. Example: "A,A,A" with
      // "A" gives "3x[A],,".
      if(iSubs>1)
        return iSubs + "x[" + substr + "]" + str;
      else
        return substr + str;
    }

    /// <summary>
    /// Returns the uppermost parent module instance.
    /// </summary>
    /// <param name="nProj"></param>
    /// <param name="mi"></param>
    /// <returns></returns>
    public static Guid
    GetParentTopLevelApplicationGuid(int nProj, IModuleInstance mi)
    {
      // Walks Parent links up to the root. mi must not be null.
      while(mi.Parent != null) // get root
        mi = mi.Parent;
      var miTopLevel = OH.Resolve<IModuleInstanceObject>(nProj, mi.InstanceGuid);
      // The root's home location name is turned into an application guid. A root without a home
      // location gives Guid.Empty.
      if(miTopLevel.ToplevelInfo.HomeLocation == null)
        return Guid.Empty;
      return SystemInstances.LanguageModelMgr.GetApplicationGuidByName(miTopLevel.ToplevelInfo.HomeLocation);
    }

    public static DPath
    GetQualifiedModuleInstancePath(IModuleInstance mi)
    {
      // Names are collected from the instance up to the root, leaf first, then reversed so the
      // path reads from root to leaf. Example: C under B under A gives A, B, C. A null instance
      // gives an empty path.
      DPath path = new DPath();
      while(mi != null)
      {
        path += mi.InstanceName;
        mi = mi.Parent;
      }
      return new DPath(Fun.Reversed(path.Components));  
    }

    public static string GetCurrentIoMapping(IModuleInstanceObject mio, IModuleIoDecl midecl)
    {
      // Uses the first mapping whose DeclId matches the declaration Id, ignoring case. With no
      // mapping, a placeholder display string is returned instead of connection text.
      var mapping = Fun.Find(
        delegate(IIoMapping m) 
        { 
          return (string.Compare(m.DeclId, midecl.Id, StringComparison.InvariantCultureIgnoreCase) == 0); 
        },
        mio.IoMapping
      );

      return (mapping == null) ? MSEStrings.MI_IoMissing_Display : mapping.Connection.Display();
    }

    public static IIoConnection GetCurrentIoMappingConnection(IModuleInstanceObject mio, IModuleIoDecl midecl)
    {
      // Same lookup as GetCurrentIoMapping, but it returns the connection itself, or null when the
      // instance has no mapping for the declaration.
      var mapping = Fun.Find(
        delegate(IIoMapping m)
        {
          return string.Compare(m.DeclId, midecl.Id, StringComparison.InvariantCultureIgnoreCase) == 0;
        },
        mio.IoMapping
      );

      return (mapping == null) ? null : mapping.Connection;
    }

    public static string GetCurrentParamValue(IModuleInstanceObject mIO, IModuleParamDecl pdecl)
    {
      // Falls back to the declaration's initial value when the instance holds no value for it.
      IParamValue pV = Fun.Find(
        delegate(IParamValue p)
        {
          return (string.Compare(p.DeclId, pdecl.Id, StringComparison.InvariantCultureIgnoreCase) == 0);
        },
        mIO.ParameterValues
      );
      return (pV == null) ? pdecl.InitialValue : pV.Value;
    }

    public static Guid
    GetToplevelParent(int nProj, Guid gd)
    {
      // Follows ParentObjectGuid links until reaching a stub whose parent is Guid.Empty. Returns
      // gd itself when it already has no parent.
      IMetaObjectStub mosStep = OH.GetStub(nProj, gd);
      while(mosStep.ParentObjectGuid != Guid.Empty)
      {
        mosStep = OH.GetStub(nProj, mosStep.ParentObjectGuid);
      }
      return mosStep.ObjectGuid;
    }

    public static
    void SetCurrentParamValue(IModuleInstanceObject mIO, IModuleParamDecl pdecl, string Value)
    {
      IParamValue pV = Fun.Find(
        delegate(IParamValue p)
        {
          return (string.Compare(p.DeclId, pdecl.Id, StringComparison.InvariantCultureIgnoreCase) == 0);
        },
        mIO.ParameterValues
      );
      // Replacing is done as remove then set, so the instance keeps one value per declaration. The
      // old value is removed by its own stored DeclId, which may differ in case from pdecl.Id.
      if(pV != null)
      {
        mIO.RemoveParamValue(pV.DeclId); // no function Set/ReplaceParamValue
      }
      pV = new ParamValue(pdecl.Id, Value);
      mIO.SetParamValue(pV); // no function Set/ReplaceParamValue
    }

    public static void SetCurrentComment(
      IModuleInstanceObject mio, 
      int x, int y, string str)
    {
      // The comment and the cell position live in the instance's extension data, found by prefix
      // and data id. The cast expects that data to be IMSEInstanceData. All three fields are
      // written together.
      IMSEInstanceData idata = (IMSEInstanceData) mio.GetInstanceData(ModuleStepExtension.SPrefix, MSEInstanceDataFactory.m_sDataID);
      idata.SequenceStepComment = str;
      idata.XCellPosition       = x;
      idata.YCellPosition       = y;
    }

    public static string GetCurrentComment(IModuleInstanceObject mio)
    {
      // Reads only the comment from the same extension data that SetCurrentComment writes.
      IMSEInstanceData idata = (IMSEInstanceData) mio.GetInstanceData(ModuleStepExtension.SPrefix, MSEInstanceDataFactory.m_sDataID);
      return idata.SequenceStepComment;
    }


    #region std


    public static
    IEnumerable<IModuleInstance> CompatibleModuleInstances(ISlotInstance sI, IEnumerable<IModuleInstanceObject> mIList, IModuleInstanceEditor MIE)
    {
      // Each candidate is checked against the slot object resolved by the slot instance's guid, so
      // sI must also be an ISlotInstance2. Matches keep the order of mIList.
      IModuleSlotObject mso = OH.Resolve<IModuleSlotObject>(Common.PrimaryProject().Handle, (sI as ISlotInstance2).InstanceGuid);
      IList<IModuleInstance> lstModInst = new List<IModuleInstance>();
      foreach(IModuleInstanceObject mioConn in mIList)
      {
        if(ModuleStepExtension.ComposerH.ModuleHelpers.IsCompatibleModuleInstance(/* bEditable */ true, mso, mioConn))
          lstModInst.Add(mioConn);
      }
      return lstModInst;
    }

    public static IEnumerable<IModuleInstance> GetCompatibleModuleInstances(
      IEnumerable<ISlotInstance> mSOI,
      IModuleInstanceEditor MIE
    )
    {
      // All instances of the project are enumerated once and reused for every slot. The per-slot
      // results are then joined into one sequence.
      IEnumerable<IModuleInstanceObject> mIList = OH.EnumAllT<IModuleInstanceObject>(Common.PrimaryProject().Handle);
      return Fun.Join(
        Fun.Map(delegate(ISlotInstance sI) 
        {
          return CompatibleModuleInstances(sI, mIList, MIE);
        }, mSOI)
      );
    }

    public static IEnumerable<IModuleInstance> GetCompatibleModuleInstances(
      ISlotInstance mSOI,
      IModuleInstanceEditor MIE
    )
    {
      IEnumerable<IModuleInstanceObject> mIList = OH.EnumAllT<IModuleInstanceObject>(Common.PrimaryProject().Handle);
      return CompatibleModuleInstances(mSOI, mIList, MIE);
    }

    /// <summary>
    /// Adds a submodule to the given slot at the position following nIndex.
    /// </summary>
    /// <param name="md"></param>
    /// <param name="nIndex"></param>
    /// <returns></returns>
    public static Guid
    AddSubModule(IModule md, IModuleSlotObject mso, IMetaObjectStub mos, int nIndex)
    {
      IFrame iFrame = SystemInstances.Engine.Frame;
      // Adding requires a frame whose active view is a module instance editor. Otherwise
      // Guid.Empty is returned and nothing is added.
      if(iFrame == null) return Guid.Empty;                       // no active view
      IModuleInstanceEditor moduleInstanceEdit = iFrame.ActiveView as IModuleInstanceEditor;
      if(moduleInstanceEdit == null) return Guid.Empty;           // no module instance editor as active view

      // nIndex + 1 places the new submodule after the given position. Index 0 inserts at position
      // 1.
      return ModuleStepExtension.ComposerH.ModuleHelpers.AddSubModuleAtIndex(md.ModuleName, md, nIndex + 1, mso, mos);
    }

    public static IModuleSlotDecl FindSlot(IModule md, string stSlotId)
    {
      if(md == null)
        throw new ArgumentNullException("md");
      if(stSlotId == null)
        throw new ArgumentNullException("stSlotId");
      // Slot ids are matched ignoring case.
      return Fun.Find<IModuleSlotDecl>(
        sd => GenH.StrEqCI(stSlotId, sd.Id),
        md.Slots
      );
    }

    public static ISlotInstance
    GetCompatibleSlot(IModule md, IEnumerable<ISlotInstance> slots)
    {
      // Returns the first slot that accepts md. A slot object without a declaration ends the whole
      // search with null instead of moving on to the next slot.
      foreach(ISlotInstance sI in slots)
      {
        IModuleSlotObject mso = OH.Resolve<IModuleSlotObject>(Common.PrimaryProject().Handle, (sI as ISlotInstance2).InstanceGuid);
        if(mso.Declaration == null) return null;
        // In the condition below, && binds tighter than ||. It therefore reads as (no interface
        // and md is toplevel) or (interface and md is not toplevel and md implements it).
        ICompileInfo ci = ModuleStepExtension.ComposerH.CompileHelpers.GetCompileInfo();
        // retrieve the interface implemented by the slot
        IDecl t = (mso.Declaration.Type != null) ? DeclFromType(ci, mso.Declaration.Type) : null;
        // a slot without interface accepts toplevel modules, otherwise a submodule
        // has to implement the slot interface
        if(t == null && md.ToplevelInfo != null || t != null && md.ToplevelInfo == null
        && ci.ImplementsInterface(md.FBDeclaration, t))
          return sI;
      }
      return null;
    }

    public static IEnumerable<IModule>
    CompatibleModules(
      ICompileInfo ci, IModuleRepository mr, IModuleSlotObject mso, IIECUserDefType itfType)
    {
      // retrieve the interface implemented by the slot
      IDecl t = (itfType != null) ? DeclFromType(ci, itfType) : null;
      // add it to the list of modules that can be connected to the selected 
      List<IModule> m = new List<IModule>();
      // Only connectable slots that have a declaration get candidates. Every other case, including
      // a null slot, gives an empty list.
      if(mso == null || mso.Declaration == null)
        return m;
      if(mso.Declaration.SlotType != ESlotType.ConnectableSlot)
        return m;

      // Each repository module is tested with the same acceptance rule as GetCompatibleSlot.
      foreach(IModule md in mr.AllModules)
      {
        // a slot without interface accepts toplevel modules, otherwise a submodule
        // has to implement the slot interface
        if(t == null && md.ToplevelInfo != null || t != null && md.ToplevelInfo == null
        && ci.ImplementsInterface(md.FBDeclaration, t))
          m.Add(md);
      }
      return m;
    }

    public static IDecl DeclFromType(ICompileInfo ci, IIECUserDefType t)
    {
      // The type is resolved by its name within the project that its source position belongs to.
      return ci.FindDeclaration(
        t.Pos.ProjectHandle, Guid.Empty, t.Name
      );   
    }

    static IEnumerable<IModule> GetCompatibleModules(
      IModuleInstanceObject mIO,
      IModuleInstanceEditor MIE
    )
    {
      // An instance without a parent has no slot. mso and t then stay null, and CompatibleModules
      // returns an empty list.
      IModuleSlotObject mso = OH.HasParent(mIO) ? OH.GetSlot(mIO) : null;
      IIECUserDefType t     = (mso != null) ? mso.Declaration.Type : null;
      return CompatibleModules(ModuleStepExtension.ComposerH.CompileHelpers.GetCompileInfo(), 
        ModuleStepExtension.ComposerH.ModuleHelpers.GetModuleRepository(), mso, t);
    }

    static IEnumerable<IModule> GetCompatibleModules(
      IModuleInstanceObject mIO,
      IEnumerable<ISlotInstance> mSOI,
      IModuleInstanceEditor MIE
    )
    {
      // Without module metadata no slot declarations can be found, so the result is empty.
      IModule md = mIO.MetaData;                                    if(md == null) return new List<IModule>();
      return Fun.Join(
        Fun.Map(delegate(ISlotInstance sI) 
        {
          // The interface type comes from the module's slot declaration matched by SlotId, while
          // the slot object comes from the slot instance's guid.
          IIECUserDefType t = FindSlot(md, sI.SlotId).Type;
          IModuleSlotObject mso = OH.Resolve<IModuleSlotObject>(Common.PrimaryProject().Handle, (sI as ISlotInstance2).InstanceGuid);
          return CompatibleModules(ModuleStepExtension.ComposerH.CompileHelpers.GetCompileInfo(), 
            ModuleStepExtension.ComposerH.ModuleHelpers.GetModuleRepository(), mso, t);
        }, mSOI)
      );
    }

    public static IList<IModule> GetCompatibleModules(IModuleInstance mI,
      IModuleInstanceEditor MIE, bool bSequenceWise)
    {
      if(mI == null) return null;

      // Root, branch and parallel steps in sequence mode list modules for their own slots.
      // Children of a branch or parallel step list what fits the slot holding that parent. Every
      // other instance lists what fits the slot holding it.
      if((IsParallel(mI) || IsBranch(mI) || IsRoot(mI)) && bSequenceWise)
      {
        IModuleInstanceObject mIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, mI.InstanceGuid);
        m_CompatibleModules = GetCompatibleModules(mIO, mIO.Slots, MIE);
      }
      else if((IsBranch(mI.Parent) || IsParallel(mI.Parent)) && bSequenceWise)
      {
        IModuleInstanceObject mIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, mI.Parent.InstanceGuid);
        m_CompatibleModules = GetCompatibleModules(mIO, MIE);
      }
      else
      {
        IModuleInstanceObject mIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, mI.InstanceGuid);
        m_CompatibleModules = GetCompatibleModules(mIO, MIE);
      }

      // The as cast gives null instead of throwing when the cached sequence is not an
      // IList<IModule>.
      return m_CompatibleModules as IList<IModule>;
    }

    public static bool IsParallel(IModuleInstance mI)
    {
      // The three classifiers share one pattern: resolve the instance object, read the module-step
      // extension declaration, and test one flag. A null instance, missing metadata or a missing
      // extension all give false.
      if(mI == null) return false;
      IModuleInstanceObject mIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, mI.InstanceGuid);
      IModule md = mIO.MetaData;
      if(md == null) return false;
      IModuleStepDecl dClass = (IModuleStepDecl) md.GetExtensionDecl(ModuleStepDeclCreator.ID);
      return (dClass != null && dClass.IsParallel);
    }
    
    public static bool IsBranch(IModuleInstance mI)
    {
      if(mI == null) return false;
      IModuleInstanceObject mIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, mI.InstanceGuid);
      IModule md = mIO.MetaData;
      if(md == null) return false;
      IModuleStepDecl dClass = (IModuleStepDecl) md.GetExtensionDecl(ModuleStepDeclCreator.ID);
      return (dClass != null && dClass.IsBranch);
    }

    public static bool IsRoot(IModuleInstance mI)
    {
      if(mI == null) return false;
      IModuleInstanceObject mIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, mI.InstanceGuid);
      IModule md = mIO.MetaData;
      if(md == null) return false;
      IModuleStepDecl dClass = (IModuleStepDecl) md.GetExtensionDecl(ModuleStepDeclCreator.ID);
      return (dClass != null && dClass.IsRoot);
    }

    #endregion std

    public static IModuleInstanceEditor GetActiveModuleInstanceEditor()
    {
      // Null when there is no frame or when the active view is some other kind of view.
      IFrame iFrame = SystemInstances.Engine.Frame;
      if(iFrame != null)
        return iFrame.ActiveView as IModuleInstanceEditor;
      return null;
    }
    #endregion
  } // MSEH

  /// <summary>
  /// Scoped flag meant for a using block: construction sets MSEEdit on the editor and Dispose
  /// clears it. Dispose writes false rather than the earlier value, so with nested wrappers the
  /// flag is cleared as soon as the inner one ends.
  /// </summary>
  internal class MSEEditWrapper : IDisposable
  {
    IModuleStepEditor m_MSE = null;

    public MSEEditWrapper(IModuleStepEditor MSE)
    {
      if(MSE == null)
        throw new ArgumentNullException("MESEditWrapper");
      m_MSE = MSE;
      m_MSE.MSEEdit = true;
    }

    #region IDisposable Members

    public void Dispose()
    {
      m_MSE.MSEEdit = false;
    }

    #endregion
  }
}
