/*
 * Holds a sequential function chart as a tree of segments, elements and items, keeps an id-to-item
 * index of that tree current, and turns the tree into declaration and implementation text for code
 * generation. Element events from the tree reach the Handle methods, which update the index and
 * the enum templates before raising this object's own events to outside subscribers. Code
 * generation calls GetDeclarationSnippet before GetImplementationSnippet: the first checks for
 * errors, may build a repaired clone, and caches results in fields that the second consumes.
 * Static handlers on the object manager add SFC properties to new objects, run a step-name changer
 * over actions in imported projects, and seed project options from stored defaults. The owner
 * object must be assigned before ids, properties, POU lookups or libraries can be resolved.
 */
namespace PELTELOR.ElreVia.SFCObject
{
  using System;

  using System.Collections;
  using System.Diagnostics;
  using System.Windows.Forms;
  using System.Text;
  using System.Collections.Generic;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.ActionObject;
  using PELTELOR.ElreVia.TransitionObject;
  using PELTELOR.ElreVia.POUObject;
  using PELTELOR.ElreVia.VarDeclObject;
  using PELTELOR.ElreVia.WorkspaceObject;
  using PELTELOR.ElreVia.LibManObject;
  using PELTELOR.ElreVia.ProjectCompare;
  using PELTELOR.ElreVia.ApplicationObject;
  using PELTELOR.ElreVia.CommonUtility.GenericValue;

  using PELTELOR.ElreVia.ImplementationObject;
  using PELTELOR.ElreVia.ProjectInfoObject;
  using PELTELOR.ElreVia.Utilities;
  using PELTELOR.ElreVia.Core.Options;
  using PELTELOR.ElreVia.LanguageModelUtilities;
  using PELTELOR.ElreVia.InputAssistant;
  using PELTELOR.ElreVia.Refactoring;


  /// <summary>
  /// SFC implementation persisted with its root segment, attribute categories, attribute
  /// descriptions and enum templates, each stored under its own serialization name.
  /// </summary>
  [TypeGuidAttribute("{74F81948-1328-492c-B6C1-A9EA72048B28}")]
  [StorageVersionAttribute("3.3.0.0")]
  public class SFCImplementationObject : GenericObject2, ISFCImplementationObject2
  {

    /// <summary>
    /// A new object starts with an empty root segment, which is hooked to events and scanned for
    /// templates; no ids are assigned yet because the id generator only arrives with OwnerObject.
    /// </summary>
    public SFCImplementationObject()
    {
      TheRoot = new SFCSegment();
    }



    //
    //
    // ISFCImplementationObject implementation
    //
    //




    #region ISFCImplementationObject Members

    public ISFCSegment Root
    {
      // Always the stored root, even when a repaired copy exists; code generation walks
      // RootAlternative instead.
      get { return TheRoot; }
    }


    /// <summary>
    /// Backing property for duplication and serialization under "Root". The setter rejects null and
    /// any segment whose IdParent is not IDVOID, i.e. one already placed under a parent. It
    /// detaches handlers from the old root, then treats the new root as an added element so it is
    /// hooked up, indexed and announced.
    /// </summary>
    [StorageVersionAttribute("3.3.0.0")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    [DefaultSerialization("Root")]
    SFCSegment TheRoot
    {
      get { return this._root; }
      set
      {
        if (value == null)
          throw new ArgumentNullException();

        if (value.IdParent != value.IDVOID)
          throw new ArgumentException("The list is already owned by another object.");

        if (_root != null)
          DetachFromEvents(_root);

        _root = value;
        HandleElementAdded(this, new SFCElementEventArgs(_root));
      }
    }

    /// <summary>
    /// Root that code generation walks: the repaired clone's root after GetErrorsAndWarnings built
    /// one, otherwise this object's own root.
    /// </summary>
    ISFCSegment RootAlternative
    {
      get
      {
        if (_sfcImplObjCorrected != null)
          return _sfcImplObjCorrected.Root;
        else
          return Root;
      }
    }

    /// <summary>
    /// Object handed to the declaration collector; it matches RootAlternative, so ids resolve
    /// against the same tree that is being walked.
    /// </summary>
    ISFCImplementationObject ThisAlternative
    {
      get
      {
        if (_sfcImplObjCorrected == null)
          return this;
        else
          return _sfcImplObjCorrected;
      }
    }


    /// <summary>
    /// A clone's copied index does not match its copied tree, so the id map is emptied and rebuilt
    /// by walking the tree with the hash processor in indexing mode (flag false).
    /// </summary>
    public override void AfterClone()
    {
      base.AfterClone();

      _idToItem.Clear();
      SFCHashProcessor hashProcessor = new SFCHashProcessor(this, false);
      _root.Accept(hashProcessor);
    }


    /// <summary>
    /// Same index rebuild as after cloning. Then categories and descriptions are registered again
    /// from the current factories, and each persisted enum template is handed back to the generic
    /// value factory so attribute values can find their templates.
    /// </summary>
    public override void AfterDeserialize()
    {
      base.AfterDeserialize();

      _idToItem.Clear();
      SFCHashProcessor hashProcessor = new SFCHashProcessor(this, false);
      _root.Accept(hashProcessor);

      this.AddCategoriesAndAttributes();

      IGenericValueFactory genValFact = Core.Components.ComponentManager.Singleton.CreateInstance(SFCAttributeFactory.GUID_FACTORY_VALUE) as IGenericValueFactory;
      foreach (IEnumValueTemplate template in _enumTemplates.Values)
      {
        genValFact.AddEnumValueTemplate(template);
      }
    }


    /// <summary>
    /// Read from a throwaway SFCItem on every access, so this sentinel always equals whatever
    /// SFCItem defines.
    /// </summary>
    public long IDVOID
    {
      get
      {
        SFCItem dummyItem = new SFCItem();
        return dummyItem.IDVOID;
      }
    }


    /// <summary>
    /// Only ids registered through AddItem are found; an unknown id gives null.
    /// </summary>
    public ISFCItem FindItem(long nId)
    {
      ISFCItem item;
      if (_idToItem.TryGetValue(nId, out item))
        return item;
      else
        return null;
    }

    /// <summary>
    /// Builds the macro path by climbing parents and recursing at each enclosing macro. Example: an
    /// element in macro M2, which sits in macro M1, with an empty start path and "." as divider
    /// first yields "M2", then the call from M2 yields "M1.M2". Elements with no macro above them
    /// return stPath unchanged.
    /// </summary>
    public string GetElementPath(ISFCElement element, string stPath, string stDevider)
    {
      if (element.IdParent != this.IDVOID)
      {
        for (ISFCElement parent = this.GetElement(this.FindItem(element.IdParent)); parent != null; parent = this.GetElement(this.FindItem(parent.IdParent)))
        {
          ISFCMacro parentMacro = parent as ISFCMacro;
          if (parentMacro != null)
          {
            // The divider only goes between names, so a path that starts empty gets no leading
            // divider.
            if (stPath != string.Empty)
              stPath = stPath.Insert(0, stDevider);
            stPath = stPath.Insert(0, parentMacro.Name.Value.Value);
            // Returning here ends the upward loop; the recursive call continues the climb from the
            // macro itself.
            return GetElementPath(parentMacro, stPath, stDevider);
          }
        }
      }

      return stPath;
    }





    /// <summary>
    /// Drops only the index entry; the item stays in the tree.
    /// </summary>
    public void RemoveItem(long nId)
    {
      _idToItem.Remove(nId);
    }

    /// <summary>
    /// Items still carrying the void id are not indexed; an existing entry with the same id is
    /// overwritten.
    /// </summary>
    public void AddItem(ISFCItem item)
    {
      if (item.Id != item.IDVOID)
        _idToItem[item.Id] = item;
    }



    //Returns null if there's no connection to a visible element (e. g. hidden parallels branches)
    public ISFCElement GetElement(ISFCItem item)
    {
      // Items with no element of their own resolve to the nearest ancestor that has one, following
      // IdParent through the index; the walk ends with null once an id is not in the index.
      if (item == null)
        return null;

      if (item.Element != null)
        return item.Element;

      Debug.Assert(item.IdParent != item.Id);
      return GetElement(FindItem(item.IdParent));
    }

    //Returns null if there's no connection to a visible element (e. g. hidden parallels branches)
    public ISFCElement GetElement(long id)
    {
      // An id missing from the index gives null.
      return GetElement(FindItem(id));
    }



    /// <summary>
    /// Produces text such as "&lt;class name&gt; M1.S3" for a combined position; the index half of
    /// the position is not used. For an action association the owning step's name is appended after
    /// " / ". Null comes back for IDVOID, an unindexed id, an item with no visible element, or an
    /// element the factory gives no class name for.
    /// </summary>
    public string GetPositionText(long nPosition)
    {
      if (nPosition != this.IDVOID)
      {
        long nId;
        short nIndex;
        PositionHelper.SplitPosition(nPosition, out nId, out nIndex);
        ISFCItem item = FindItem(nId);
        if (item != null)
        {
          ISFCElement element = this.GetElement(item);
          if (element != null)
          {
            string stPath = this.GetElementPath(element, "", ".");
            // The divider is added only after a non-empty macro path, so an element outside any
            // macro shows just its name.
            if (stPath.Length > 0)
              stPath += ".";
            stPath += element.Name.Value.Value;

            SFCElementFactory factory = new SFCElementFactory();
            string stElementClassName = factory.GetElementClassName(element);

            if (element is ISFCActionAssociation)
            {
              ISFCActionAssociation actionAssoc = element as ISFCActionAssociation;
              // The association's parent is expected to be a step; if the lookup gives anything
              // else, the path stays without the step name.
              ISFCStep parentStep = this.GetElement(actionAssoc.IdParent) as ISFCStep;
              if(parentStep != null)
                stPath = stPath + " / " + parentStep.Name.Value.Value;
            }


            if (stElementClassName != null)
              return string.Format("{0} {1}", stElementClassName, stPath);
          }
        }
      }

      return null;
    }


    #endregion // ISFCImplementationObject Members


    #region IImplementationObject Members

    /// <summary>
    /// Setting an owner takes over its id generator and walks the whole tree twice, first in
    /// InitIdGenerator mode and then in AddIds mode, so the generator is set up before ids are
    /// added. Setting null leaves the previous generator in place. GetSFCProperty, GetPOUObject,
    /// IsPOUImplementation and library insertion all dereference the owner, so they need it set.
    /// </summary>
    public IObject OwnerObject
    {
      get { return _ownerObject; }
      set
      {
        this._ownerObject = value;
        if (this._ownerObject != null)
        {
          this._idGenerator = this._ownerObject.UniqueIdGenerator;
          SFCIdProcessor sfcInitIdGenProc = new SFCIdProcessor(this, this._idGenerator, SFCIdProcessorMode.InitIdGenerator);
          Root.Accept(sfcInitIdGenProc);
          SFCIdProcessor sfcIdProc = new SFCIdProcessor(this, this._idGenerator, SFCIdProcessorMode.AddIds);
          Root.Accept(sfcIdProc);

        }
      }
    }

    #endregion

    #region IEmbeddedObject Members


    /// <summary>
    /// Runs once, before the type is first used, and hooks static handlers onto the global object
    /// manager, so every project object is watched rather than just instances of this class.
    /// Project import is observed only when the projects collection implements IProjects2.
    /// </summary>
    static SFCImplementationObject()
    {
      SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
      SystemInstances.ObjectMgr.ObjectAdding += new ObjectAddingEventHandler(OnObjectAdding);
      SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);
      SystemInstances.ObjectMgr.ProjectClosed += new ProjectClosedEventHandler(OnProjectClosed);
      if (SystemInstances.Engine.Projects is IProjects2)
        ((IProjects2)SystemInstances.Engine.Projects).ProjectImported += new ProjectImportedEventHandler(OnProjectImported);
    }
    static readonly string POSITION= Strings.GetString("Position");

    /// <summary>
    /// Guids that OnObjectAdded is currently modifying; while a guid is listed, a nested
    /// ObjectAdded for it returns at once instead of adding a second property.
    /// </summary>
    static LDictionary<System.Guid, IMetaObject> s_MetaObjects = new LDictionary<Guid, IMetaObject>();
    /// <summary>
    /// Current-user options subkey once project SFC options are in place; null means
    /// OnObjectModified still has to set them up. OnProjectClosed resets it for the primary
    /// project.
    /// </summary>
    static IOptionKey s_projectOptionsKey = null;

    /// <summary>
    /// Gives a new object that embeds an ISFCImplementationObject2 an SFCProperty with the current
    /// defaults and UseDefaults set, unless its stub already has one.
    /// </summary>
    static void OnObjectAdded(object sender, ObjectEventArgs e)
    {
      int nProjectHandle = e.ProjectHandle;
      System.Guid guidObject = e.ObjectGuid;

      if (s_MetaObjects.ContainsKey(guidObject))
        return;

      IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
      Type[] embeddedObjects = metaObjStub.EmbeddedObjectTypes;
      bool bHasSfcObject = false;

      for (int i = 0; i < embeddedObjects.Length; i++)
      {
        if (typeof(ISFCImplementationObject2).IsAssignableFrom(embeddedObjects[i]))
        {
          bHasSfcObject = true;
          break;
        }
      }

      if (bHasSfcObject)
      {
        if (!(metaObjStub.GetProperty(SFCProperty.Guid) is SFCProperty))
        { // no SFCProperty-object has been added yet
          IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidObject);
          if (metaObj != null)
          { // add SFC-Properties object
            // The finally block commits the object with SetObject even if adding the property
            // throws, and always removes the re-entry marker.
            try
            {
              s_MetaObjects.Add(guidObject, metaObj);
              SFCProperty sfcProperty = new SFCProperty();
              sfcProperty.SetToCurrentDefaults();
              sfcProperty.UseDefaults = true;
              metaObj.AddProperty(sfcProperty);
            }
            finally
            {
              SystemInstances.ObjectMgr.SetObject(metaObj, true, null);
              s_MetaObjects.Remove(guidObject);
            }
          }
        }
      }
    }

    /// <summary>
    /// Tries to rename the SFCImplementationObject, which has been inserted by copy'n paste action object by importing the project
    /// </summary>
    /// <param name="project"></param>
    static void OnProjectImported(IProject project)
    {
      if (project != null)
      {
        foreach (Guid guidObject in SystemInstances.ObjectMgr.GetAllObjects(project.Handle))
        {
          IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, guidObject);
          // Only action objects whose first embedded object is an SFC implementation are touched.
          // Each is opened for modification, its tree walked by a step-name changer built from the
          // action's name, and then committed.
          if (typeof(IActionObject).IsAssignableFrom(metaObjStub.ObjectType) &&
            metaObjStub.EmbeddedObjectTypes.Length > 0 &&
            typeof(ISFCImplementationObject).IsAssignableFrom(metaObjStub.EmbeddedObjectTypes[0]))
          {
            IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToModify(metaObjStub.ProjectHandle, metaObjStub.ObjectGuid);
            ISFCImplementationObject sfcImplObj = metaObj.Object.EmbeddedObjects[0] as ISFCImplementationObject;
            SFCStepNameChanger stepNameChanger = new SFCStepNameChanger(metaObjStub.Name);
            sfcImplObj.Root.Accept(stepNameChanger);
            SystemInstances.ObjectMgr.SetObject(metaObj, true, null);
          }
        }
      }
    }

    static void OnObjectAdding(object sender, ObjectAddingEventArgs e)
    {
    }


    /// <summary>
    /// Seeds the current user's SFC options once per primary project. Nothing happens once the key
    /// is cached, and an existing current-user subkey is simply opened. Otherwise an SFC
    /// implementation whose property uses defaults triggers a copy of every stored default into a
    /// new current-user subkey. The options are then saved into the project's workspace object.
    /// </summary>
    static void OnObjectModified(object sender, ObjectModifiedEventArgs e)
    {
      if (s_projectOptionsKey != null) // project options initialized
        return;

      IOptionKey optionKey = SystemInstances.OptionStorage.GetRootKey(OptionRoot.CurrentUser);
      if (optionKey.HasSubKey(OptionsHelper.SUB_KEY))
      { // if project options are already stored
        s_projectOptionsKey = optionKey.OpenSubKey(OptionsHelper.SUB_KEY); // mainly important if project is reloaded
        return;
      }

      IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
      if (metaObjStub != null)
      {
        string stName = metaObjStub.Name;
        System.Type[] embeddedObjects = metaObjStub.EmbeddedObjectTypes;
        if (embeddedObjects != null)
        {
          // Embedded types are checked from last to first. The loop ends at the first SFC
          // implementation whose defaults were copied and otherwise moves on.
          for (int i = embeddedObjects.Length - 1; i >= 0; i--)
          {
            if (typeof(ISFCImplementationObject).IsAssignableFrom(embeddedObjects[i]))
            {
              IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(metaObjStub.ProjectHandle, metaObjStub.ObjectGuid);
              if (metaObj != null)
              {
                SFCProperty sfcProperty = metaObj.GetProperty(SFCProperty.Guid) as SFCProperty;
                Debug.Assert(sfcProperty != null); // if embedded SFC-implementation exists, SFC-properties already have been created
                // With UseDefaults off or no default subkey stored, nothing is copied and the key
                // stays null, so the next modification tries again.
                if (sfcProperty.UseDefaults)
                {
                  IOptionKey subOptionKey = SystemInstances.OptionStorage.GetRootKey(OptionRoot.Default).OpenSubKey(OptionsHelper.SUB_KEY);
                  if (subOptionKey != null)
                  { // if some defaults have been stored for new objects
                    s_projectOptionsKey = SystemInstances.OptionStorage.GetRootKey(OptionRoot.CurrentUser).CreateSubKey(OptionsHelper.SUB_KEY);
                    foreach (string stName2 in subOptionKey.ValueNames)
                      s_projectOptionsKey[stName2] = subOptionKey[stName2];

                    // add some deprecated defaults if not already specified
                    if (subOptionKey.HasValue(OptionsHelper.LIBRARY_TITLE, typeof(string)))
                      s_projectOptionsKey[OptionsHelper.LIBRARY_TITLE] = (string)subOptionKey[OptionsHelper.LIBRARY_TITLE];
                    if (subOptionKey.HasValue(OptionsHelper.LIBRARY_COMPANY, typeof(string)))
                      s_projectOptionsKey[OptionsHelper.LIBRARY_COMPANY] = (string)subOptionKey[OptionsHelper.LIBRARY_COMPANY];
                    if (subOptionKey.HasValue(OptionsHelper.LIBRARY_VERSION, typeof(string)))
                      s_projectOptionsKey[OptionsHelper.LIBRARY_VERSION] = (string)subOptionKey[OptionsHelper.LIBRARY_VERSION];
                    if (subOptionKey.HasValue(OptionsHelper.LIBRARY_NAMESPACE, typeof(string)))
                      s_projectOptionsKey[OptionsHelper.LIBRARY_NAMESPACE] = (string)subOptionKey[OptionsHelper.LIBRARY_NAMESPACE];
                    if (subOptionKey.HasValue(OptionsHelper.CALCACTIVETRANSONLY, typeof(bool)))
                      s_projectOptionsKey[OptionsHelper.CALCACTIVETRANSONLY] = (bool)subOptionKey[OptionsHelper.CALCACTIVETRANSONLY];

                    // save project options
                    IMetaObject projectoptionsMetaObj = null;
                    // Failures while saving are swallowed; the finally block still hands the
                    // options object back through SetObject whenever one was obtained.
                    try
                    {
                      projectoptionsMetaObj = OptionsHelper.GetOptionsObjectToModify(SystemInstances.Engine.Projects.PrimaryProject.Handle);
                      if ((projectoptionsMetaObj != null) && projectoptionsMetaObj.IsToModify)
                      {
                        IWorkspaceObject workspaceObj = projectoptionsMetaObj.Object as IWorkspaceObject;
                        Debug.Assert(workspaceObj != null);
                        using (ChunkedMemoryStream optionStream = new ChunkedMemoryStream())
                        {
                          // The whole current-user option tree is serialized into OptionData, not
                          // only the SFC subkey.
                          SystemInstances.OptionStorage.Save(OptionRoot.CurrentUser, optionStream);
                          workspaceObj.OptionData = optionStream.ToArray();
                        }
                      }
                    }
                    catch(Exception)
                    {
                    }
                    finally
                    {
                      if (projectoptionsMetaObj != null)
                        SystemInstances.ObjectMgr.SetObject(projectoptionsMetaObj, true, null);
                    }
                    break;
                  }
                }
              }
            }
          }
        }
      }

    }

    /// <summary>
    /// Only closing the primary project clears the cached key, so a later modification sets up or
    /// reopens the options again.
    /// </summary>
    static void OnProjectClosed(object sender, ProjectClosedEventArgs e)
    {
      IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
      if (primaryProject != null && e.ProjectHandle == primaryProject.Handle)
      {
        s_projectOptionsKey = null;
      }
    }

    



    #endregion // IEmbeddedObject Members




    //
    //
    // ISFCImplementationObject2 implementation
    //
    //



    #region ISFCImplementationObject2 Members

    /// <summary>
    /// declare local variables as name_inst for FBs named name
    /// </summary>
    /// <returns></returns>
    public string GetDeclarationSnippet()
    {
      // One-shot cache: a result stored by an earlier call, or by GetImplementationSnippet, is
      // returned once and cleared, so the following call regenerates.
      if (_stDeclarationSnippet != null)
      {
        string stResult = _stDeclarationSnippet;
        _stDeclarationSnippet = null;
        return stResult;
      }
      // Refreshes the error and warning snippets and possibly the repaired clone before anything
      // is collected.
      GetErrorsAndWarnings();

      string stDeclarations;
      string stLibNamespace = null;
      SFCProperty sfcProperty = GetSFCProperty();
      if (sfcProperty != null)
        stLibNamespace = sfcProperty.LibNamespace;
      // Three outcomes. With no errors at all, full declarations and branch labels are produced.
      // Errors from the transition-variable check give only the flag declarations. Errors from the
      // error collector give the flag declarations plus the surrogate declaration. Branch labels
      // are null in both error cases; GetImplementationSnippet does not read them then, because it
      // takes its error path.
      if (_stErrorSnippet.Length == 0)
      {
        SFCTransitionVars transitionVars = new SFCTransitionVars();
        RootAlternative.Accept(transitionVars);
        // A non-empty snippet here replaces the empty error snippet, so GetImplementationSnippet
        // emits it and takes its surrogate path.
        _stErrorSnippet = transitionVars.ErrorSnippet;
        if (_stErrorSnippet.Length == 0)
        {
          SFCDeclarationsCollector declarationsCollector =
            new SFCDeclarationsCollector(ThisAlternative, stLibNamespace, sfcProperty);
          RootAlternative.Accept(declarationsCollector);

          stDeclarations = declarationsCollector.Declarations;
          _branchLabels = declarationsCollector.BranchLabels;
        }
        else
        {
          SFCDeclarationsCollector declarationsCollector =
            new SFCDeclarationsCollector(ThisAlternative, stLibNamespace, sfcProperty);
          stDeclarations =
            declarationsCollector.FlagDeclarations;
          _branchLabels = null;
        }
      }
      else
      {
        SFCDeclarationsCollector declarationsCollector =
          new SFCDeclarationsCollector(ThisAlternative, stLibNamespace, sfcProperty);
        stDeclarations = declarationsCollector.FlagDeclarations;
        stDeclarations +=
          SFCSurrogateImplementationsCollector.SurrogateDeclaration;
        _branchLabels = null;
      }

      // Cached so that a following GetImplementationSnippet can consume it without regenerating.
      _stDeclarationSnippet = stDeclarations;
      return stDeclarations;
    }

    /// <summary>
    /// generates the implementation using the allocated variable names
    /// </summary>
    /// <returns></returns>
    public string GetImplementationSnippet()
    {
      // If no declaration run is pending, one is done now to fill the error, warning and
      // branch-label fields, and its result stays cached for the next GetDeclarationSnippet. If
      // one is pending, it is consumed here, so the next declaration request regenerates.
      if (_stDeclarationSnippet == null)
        GetDeclarationSnippet();
      else
        _stDeclarationSnippet = null;

      // Output shape: warnings, a "{nobp}" line, the body, then a "{bp}" line, each ending in
      // CRLF.
      LStringBuilder stImplementations = new LStringBuilder(_stWarningSnippet);
      stImplementations.Append("{nobp}\r\n");
      if (_stErrorSnippet.Length == 0)
      {
        string stLibNamespace = null;
        SFCProperty sfcProperty = GetSFCProperty();
        if (sfcProperty != null)
          stLibNamespace = sfcProperty.LibNamespace;
        string stPOUName = null;
        IMetaObjectStub ownerObject = this.GetPOUObject();
        if (ownerObject != null)
          stPOUName = ownerObject.Name;
        SFCImplementationsCollector implementationsCollector =
          new SFCImplementationsCollector(_branchLabels, stLibNamespace, stPOUName, sfcProperty, ownerObject);
        // Walks the repaired tree when one exists, using the branch labels from the same
        // declaration run.
        RootAlternative.Accept(implementationsCollector);
        stImplementations.Append(implementationsCollector.Implementations);
      }
      else // compiler error always occurs
      {
        // The error text is followed by surrogate implementations collected from the original
        // Root, not the repaired copy.
        stImplementations.Append(_stErrorSnippet);
        SFCSurrogateImplementationsCollector surrogateCollector =
          new SFCSurrogateImplementationsCollector();
        Root.Accept(surrogateCollector);
        stImplementations.Append(surrogateCollector.SurrogateImplementation);
      }
      stImplementations.Append("{bp}\r\n");
      return stImplementations.ToString();
    }


    /// <summary>
    /// Registers categories and attribute descriptions from every ISFCAttributeFactory held by the
    /// manager; an entry whose id is already present is replaced. A category gets the producing
    /// factory's type guid only when its own factory guid is empty, while a description is always
    /// stamped with it.
    /// </summary>
    public void AddCategoriesAndAttributes()
    {
      IList factories = SFCAttributeFactoryManager.Singleton.Factories;
      foreach (object objFactory in factories)
      {
        ISFCAttributeFactory factory = objFactory as ISFCAttributeFactory;
        if (factory != null)
        {
          ISFCAttributeCategory[] categories = factory.CreateCategories();
          if (categories != null)
          {
            foreach (ISFCAttributeCategory category in categories)
            {
              Debug.Assert(category is SFCAttributeCategory);
              ISFCAttributeCategory attribCategory = AddCategory(category);
              if ((attribCategory != null) && (attribCategory.Factory == Guid.Empty))
                attribCategory.Factory = SFCImplementationObjectFactory.TypeGuid(factory.GetType());
            }
          }

          ISFCAttributeDescription[] attributeDescs = factory.CreateAttributeDescriptions();
          if (attributeDescs != null)
          {
            foreach (ISFCAttributeDescription attribute in attributeDescs)
            {
              Debug.Assert(attribute is SFCAttributeDescription);
              ISFCAttributeDescription desc = attribute;
              if (desc != null)
                desc.Factory = SFCImplementationObjectFactory.TypeGuid(factory.GetType());
              this.AddAttribute(desc);
            }
          }
        }
      }
    }


    /// <summary>
    /// Null for an unknown category id; GetAttributeDescription behaves the same for descriptions.
    /// </summary>
    public ISFCAttributeCategory GetCategory(Guid guidCategory)
    {
      ISFCAttributeCategory category = null;
      if (this._categories.TryGetValue(guidCategory, out category))
        return category;
      else
        return null;
    }

    public ISFCAttributeDescription GetAttributeDescription(Guid attribute)
    {
      ISFCAttributeDescription attributeDesc = null;
      if (this._attributes.TryGetValue(attribute, out attributeDesc))
        return attributeDesc;
      else
        return null;
    }


    /// <summary>
    /// Replaces any category with the same id and returns the argument itself, not a previously
    /// stored entry.
    /// </summary>
    public ISFCAttributeCategory AddCategory(ISFCAttributeCategory category)
    {
      Debug.Assert(category.Id != Guid.Empty);
      this._categories[category.Id] = category;
      return category;
    }

    public ISFCAttributeDescription AddAttribute(ISFCAttributeDescription attribute)
    {
      Debug.Assert(attribute.Id != Guid.Empty);
      this._attributes[attribute.Id] = attribute;
      return attribute;
    }


    /// <summary>
    /// Gets the content of the item specified by 'nPosition'
    /// </summary>
    /// <param name="nPosition">contains Id and index, returns remaining index by ref</param>
    /// <param name="nLength">0, returns length of content</param>
    /// <param name="bWord">windows control should always set this
    /// to true; true gives you words, false gives
    /// control elements</param>
    /// <returns>null if there was no item available</returns>
    public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
    {
      long nId;
      short nIndex;
      // The position packs an item id and a character index. The item may change the index, and
      // the position is rebuilt from the same id and that index; nPosition is left unchanged when
      // the id is unknown.
      PositionHelper.SplitPosition(nPosition, out nId, out nIndex);
      ISFCItem item = FindItem(nId);
      if (item != null)
      {
        string stResult = item.GetContentString(ref nIndex, ref nLength, bWord);
        nPosition = PositionHelper.CombinePosition(nId, nIndex);
        return stResult;
      }

      return null;
    }


    #endregion

    #region ILanguageModelContent Members

    public SearchableTextBlock[] GetSearchableTextBlocks()
    {
      // Collects text blocks from the stored root, not from the repaired copy.
      SFCTextsCollector textsCollector = new SFCTextsCollector(this);
      this.Root.Accept(textsCollector);

      SearchableTextBlock[] textBlocks = textsCollector.TextBlocks;
      Debug.Assert(textBlocks != null);
      return textBlocks;
    }


    /// <summary>
    /// Only attribute items are edited; positions on other items or unknown ids are ignored.
    /// Example: value "StepA", index 4, length 1, replacement "B": Remove gives "Step", then Insert
    /// gives "StepB". An index or length beyond the value makes string.Remove throw.
    /// </summary>
    public void Replace(long nPosition, int nLength, String stReplacement)
    {
      long nId;
      short nIndex;
      PositionHelper.SplitPosition(nPosition, out nId, out nIndex);
      ISFCItem item = this.FindItem(nId);
      ISFCAttribute attrib = item as ISFCAttribute;
      if (attrib != null)
      {
        string stValue = attrib.Value.Value;
        stValue = stValue.Remove(nIndex, nLength);
        stValue = stValue.Insert(nIndex, stReplacement);
        attrib.Value.Value = stValue;
      }
    }


    #endregion


    #region notification event processing functionality



    /// <summary>
    /// Attribute categories by id, deep-copied on clone and persisted under "Categories"; filled
    /// through AddCategory, mainly by AddCategoriesAndAttributes after loading.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Deep)]
    [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
    [DefaultSerialization("Categories")]
    [StorageVersion("3.3.0.0")]
    LDictionary<Guid, ISFCAttributeCategory> _categories = new LDictionary<Guid, ISFCAttributeCategory>();

    /// <summary>
    /// Attribute descriptions by id, with the same duplication and storage rules as the categories.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Deep)]
    [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
    [DefaultSerialization("Attributes")]
    [StorageVersion("3.3.0.0")]
    LDictionary<Guid, ISFCAttributeDescription> _attributes = new LDictionary<Guid, ISFCAttributeDescription>();

    /// <summary>
    /// Enum templates met in attribute values, keeping the first one per template guid; persisted
    /// so AfterDeserialize can register them with the value factory again.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Deep)]
    [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
    [DefaultSerialization("EnumTemplates")]
    [StorageVersion("3.3.0.0")]
    LDictionary<Guid, IEnumValueTemplate> _enumTemplates = new LDictionary<Guid, IEnumValueTemplate>();



    /// <summary>
    /// Subscriptions are kept in weak multicast delegates and combined with CombineUnique; all four
    /// events follow this pattern.
    /// </summary>
    public event SFCElementEventHandler ElementAdded
    {
      add { this._ehElementAdded = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(_ehElementAdded, value); }
      remove { this._ehElementAdded = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(this._ehElementAdded, value); }
    }

    public event SFCElementEventHandler ElementRemoved
    {
      add { this._ehElementRemoved = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(this._ehElementRemoved, value); }
      remove { this._ehElementRemoved = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(this._ehElementRemoved, value); }
    }

    public event SFCItemIdChangedEventHandler ItemIdChanged
    {
      add { this._ehItemIdChanged = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(this._ehItemIdChanged, value); }
      remove { this._ehItemIdChanged = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(this._ehItemIdChanged, value); }
    }

    public event SFCAttributeValueChangedEventHandler AttributeValueChanged
    {
      add { this._ehAttributeValueChanged = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(this._ehAttributeValueChanged, value); }
      remove { this._ehAttributeValueChanged = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(this._ehAttributeValueChanged, value); }
    }



    /// <summary>
    /// Handlers receive this implementation object as sender, not the element that raised the inner
    /// event; the argument array matches the (sender, args) delegate shape.
    /// </summary>
    protected virtual void OnElementAdded(SFCElementEventArgs e)
    {
      if (this._ehElementAdded != null)
        _ehElementAdded.Invoke(new object[] { this, e });
    }

    protected virtual void OnElementRemoved(SFCElementEventArgs e)
    {
      if (this._ehElementRemoved != null)
        _ehElementRemoved.Invoke(new object[] { this, e });
    }

    protected virtual void OnItemIdChanged(SFCItemIdChangedEventArgs e)
    {
      if (this._ehItemIdChanged != null)
        _ehItemIdChanged.Invoke(new object[] { this, e });
    }

    protected virtual void OnAttributeValueChanged(SFCAttributeValueChangedEventArgs e)
    {
      if (this._ehAttributeValueChanged != null)
        _ehAttributeValueChanged.Invoke(new object[] { this, e });
    }




    /// <summary>
    /// Templates, event hooks and, when an id generator exists, new ids and index entries are set
    /// up before subscribers are told, so a handler can already look the element up by id.
    /// </summary>
    void HandleElementAdded(object sender, SFCElementEventArgs e)
    {
      StoreEnumTemplates(e.Element);

      AttachToEvents(e.Element);
      AddIds(e.Element);

      OnElementAdded(e);
    }

    /// <summary>
    /// Subscribers hear of the removal first, while the element is still indexed and hooked; only
    /// then are handlers detached and its items dropped from the index.
    /// </summary>
    void HandleElementRemoved(object sender, SFCElementEventArgs e)
    {
      OnElementRemoved(e);

      DetachFromEvents(e.Element);
      RemoveIds(e.Element);
    }

    /// <summary>
    /// The item is stored under its new id; the entry under its old id is not removed here.
    /// </summary>
    void HandleItemIdChanged(object sender, SFCItemIdChangedEventArgs e)
    {
      AddItem(e.Item);

      OnItemIdChanged(e);
    }

    /// <summary>
    /// An added attribute is not hooked to events, only scanned for enum templates and given ids.
    /// </summary>
    void HandleAttributeAdded(object sender, SFCAttributeEventArgs e)
    {
      StoreEnumTemplates(e.Element);
      AddIds(e.Element);
    }

    void HandleAttributeValueChanged(object sender, SFCAttributeValueChangedEventArgs e)
    {
      OnAttributeValueChanged(e);
    }


    /// <summary>
    /// Walks the element's whole subtree and hooks these five handlers; the final true selects
    /// attaching.
    /// </summary>
    void AttachToEvents(ISFCElement element)
    {
      Debug.Assert(element != null);
      SFCEventProcessor eventAttacherDetacher =
        new SFCEventProcessor(new SFCElementEventHandler(HandleElementAdded),
                              new SFCElementEventHandler(HandleElementRemoved),
                              new SFCItemIdChangedEventHandler(HandleItemIdChanged),
                              new SFCAttributeEventHandler(HandleAttributeAdded),
                              new SFCAttributeValueChangedEventHandler(HandleAttributeValueChanged),
                              true);

      element.Accept(eventAttacherDetacher);
    }

    /// <summary>
    /// Builds delegates to the same instance methods with false, so removal matches what
    /// AttachToEvents added; delegates to the same method and target compare equal.
    /// </summary>
    void DetachFromEvents(ISFCElement element)
    {
      Debug.Assert(element != null);
      SFCEventProcessor eventAttacherDetacher =
        new SFCEventProcessor(new SFCElementEventHandler(HandleElementAdded),
                              new SFCElementEventHandler(HandleElementRemoved),
                              new SFCItemIdChangedEventHandler(HandleItemIdChanged),
                              new SFCAttributeEventHandler(HandleAttributeAdded),
                              new SFCAttributeValueChangedEventHandler(HandleAttributeValueChanged),
                              false);

      element.Accept(eventAttacherDetacher);
    }

    /// <summary>
    /// Without an id generator, i.e. before OwnerObject is set, nothing is assigned or indexed, and
    /// the OwnerObject setter later covers the whole tree. New ids are assigned before hashing so
    /// the index holds the final ids.
    /// </summary>
    void AddIds(ISFCElement element)
    {
      Debug.Assert(element != null);
      if (this._idGenerator != null)
      {
        SFCIdProcessor idProc = new SFCIdProcessor(this, this._idGenerator, SFCIdProcessorMode.AddNewIds);
        element.Accept(idProc);
        SFCHashProcessor hashProcessor = new SFCHashProcessor(this, false);
        element.Accept(hashProcessor);
      }
    }

    /// <summary>
    /// The hash processor with its flag true, as opposed to false when indexing, takes the
    /// subtree's items out of the index.
    /// </summary>
    void RemoveIds(ISFCElement element)
    {
      SFCHashProcessor hashProcessor = new SFCHashProcessor(this, true);
      element.Accept(hashProcessor);
    }




    void StoreEnumTemplates(ISFCElement element)
    {
      // Only the attributes listed directly on this element are scanned.
      ISFCAttribute[] attribs = element.Attributes;
      foreach (ISFCAttribute attrib in attribs)
      {
        IEnumValue enumValue = attrib.Value as IEnumValue;
        if (enumValue != null)
          AddEnumTemplate(enumValue.Template);
      }
    }

    /// <summary>
    /// The first template per guid is kept; later templates with the same guid are ignored.
    /// </summary>
    void AddEnumTemplate(IEnumValueTemplate template)
    {
      if (!_enumTemplates.ContainsKey(template.TemplateGuid))
        _enumTemplates[template.TemplateGuid] = template;
    }

    /// <summary>
    /// collects all errors and warnings by aid of SFCErrorCollector
    /// </summary>
    void GetErrorsAndWarnings()
    {
      // Library setup runs before every error check, so the SFC and analysis libraries are put in
      // place each time code is generated.
      TryToInsertSfcLibrary();

      string stPOUName = null;
      IMetaObjectStub ownerObject = this.GetPOUObject();
      if (ownerObject != null)
        stPOUName = ownerObject.Name;

      // The owner's meta object is passed only for POU implementations; for other owners null is
      // passed.
      SFCErrorCollector errorCollector = new SFCErrorCollector(this, stPOUName, IsPOUImplementation ? this._ownerObject.MetaObject : null);
      Root.Accept(errorCollector);

      errorCollector.CheckForGlobalErrors();

      _stErrorSnippet = errorCollector.Errors;
      _stWarningSnippet = errorCollector.Warnings;
      // Any repaired copy from an earlier run is discarded; it is rebuilt below only if repairs
      // are still needed.
      _sfcImplObjCorrected = null;

      // remove all references of transition to objects
      SFCTransitionReferencesRemover transReferencesRemover = new SFCTransitionReferencesRemover();
      this.Root.Accept(transReferencesRemover);
      if ((Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.4.0")) ||
        ((Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.4.5.90")) &&
          (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.5.0.0"))))
      {
        if ((errorCollector.ReparableTransitions.Length > 0) || (errorCollector.ReparableSteps.Length > 0))
        { // there's a bug in the ElreVia-Compiler; the code generation process needs the transitions to be in the active branch
          // to not change the original SFC-implementation, an SFC-object-copied is corrected in case of an error is detected
          _sfcImplObjCorrected = this.Clone() as ISFCImplementationObject;
          // Each repairable transition is found in the clone by id, removed from its segment and
          // appended to the first segment of the branch directly before it. The asserts state that
          // the transition is not first in its segment and that its predecessor is a branch with
          // at least two segments.
          for (int i = 0; i < errorCollector.ReparableTransitions.Length; i++)
          {
            ISFCTransition transition = errorCollector.ReparableTransitions[i];
            Debug.Assert(transition != null);
            ISFCTransition transitionToRepair = _sfcImplObjCorrected.GetElement(transition.Id) as ISFCTransition;
            Debug.Assert(transitionToRepair != null);
            ISFCSegment transitionsSegment = _sfcImplObjCorrected.GetElement(transitionToRepair.IdParent) as ISFCSegment;
            Debug.Assert(transitionsSegment != null);
            int nTransitionIndex = transitionsSegment.Find(_sfcImplObjCorrected.GetElement(transitionToRepair.Id));
            Debug.Assert(nTransitionIndex > 0);
            ISFCBranch sfcBranch = transitionsSegment.GetElement(nTransitionIndex - 1) as ISFCBranch;
            Debug.Assert(sfcBranch != null);
            Debug.Assert(sfcBranch.SegmentCount > 1);
            transitionsSegment.Remove(nTransitionIndex);
            sfcBranch.GetSegment(0).AppendElement(transitionToRepair);
          }

          // Each repairable step is removed from its branch segment and appended to the end of the
          // segment that holds that branch.
          for (int i = 0; i < errorCollector.ReparableSteps.Length; i++)
          {
            ISFCStep step = errorCollector.ReparableSteps[i];
            Debug.Assert(step != null);
            ISFCStep stepToRepair = _sfcImplObjCorrected.GetElement(step.Id) as ISFCStep;
            Debug.Assert(stepToRepair != null);
            ISFCSegment stepsSegment = _sfcImplObjCorrected.GetElement(stepToRepair.IdParent) as ISFCSegment;
            Debug.Assert(stepsSegment != null);
            int nStepIndex = stepsSegment.Find(_sfcImplObjCorrected.GetElement(stepToRepair.Id));
            Debug.Assert(nStepIndex > 0);
            ISFCBranch sfcBranch = _sfcImplObjCorrected.GetElement(stepsSegment.IdParent) as ISFCBranch;
            Debug.Assert(sfcBranch != null);
            ISFCSegment parentSegment = _sfcImplObjCorrected.GetElement(sfcBranch.IdParent) as ISFCSegment;
            Debug.Assert(parentSegment != null);
            stepsSegment.Remove(nStepIndex);
            parentSegment.AppendElement(stepToRepair);
          }

          // The error check is repeated on the repaired copy, and its errors and warnings replace
          // those found on the original.
          _stDeclarationSnippet = null;
          errorCollector = new SFCErrorCollector(_sfcImplObjCorrected, stPOUName, IsPOUImplementation ? this._ownerObject.MetaObject : null);
          RootAlternative.Accept(errorCollector);
          errorCollector.CheckForGlobalErrors();
          _stErrorSnippet = errorCollector.Errors;
          _stWarningSnippet = errorCollector.Warnings;

          ((SFCImplementationObject)_sfcImplObjCorrected).ClearAllItems();
          SFCHashProcessor hashProcessor1 = new SFCHashProcessor((SFCImplementationObject)_sfcImplObjCorrected, false);
          RootAlternative.Accept(hashProcessor1);
          SFCTransitionReferencesSetter transReferencesSetter = new SFCTransitionReferencesSetter(((SFCImplementationObject)_sfcImplObjCorrected).AllItems);
          this.Root.Accept(transReferencesSetter);
        }
      }
    }

    /// <summary>
    /// #31128: Placeholder and default library for SFC lib is inserted during code generation
    /// </summary>
    void TryToInsertSfcLibrary()
    {
      // Runs only for objects in the primary project.
      int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
      if (nProjectHandle != this._ownerObject.MetaObject.ProjectHandle)
        return;

      Guid guidParent = this._ownerObject.MetaObject.ParentObjectGuid;
      // Climbs to the enclosing application. guidParent ends as its guid, or as Guid.Empty when no
      // application is above, in which case the top-level library manager is used instead of the
      // application's.
      while (guidParent != Guid.Empty)
      {
        IMetaObjectStub parentMetaObjStev = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidParent);
        if (typeof(IApplicationObject).IsAssignableFrom(parentMetaObjStev.ObjectType)) // application
          break;
        guidParent = parentMetaObjStev.ParentObjectGuid;
      }

      ILibraryLoader libLoader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);

      string stSfcLibraryName = "IecSfc";
      string stSfcDefaultLibraryDisplayName =
        OptionsHelper.DEFAULT_LIBTITLE + ", " + OptionsHelper.DEFAULT_LIBVERSION + " (" + OptionsHelper.DEFAULT_LIBCOMPANY + ")";
      // OEM-customizations
      if (SystemInstances.Engine is IEngine3)
      {
        IEngine3 engine = SystemInstances.Engine as IEngine3;
        // A customization can replace the placeholder library name, and only then also the default
        // library display name.
        if (engine.OEMCustomization.HasValue("SFC", "IecSfcPlaceholderLibrary"))
        {
          stSfcLibraryName = engine.OEMCustomization.GetStringValue("SFC", "IecSfcPlaceholderLibrary");
          if(engine.OEMCustomization.HasValue("SFC", "IecSfcDefaultLibrary"))
            stSfcDefaultLibraryDisplayName = engine.OEMCustomization.GetStringValue("SFC", "IecSfcDefaultLibrary");
        }
      }

      // With simple library handling the placeholder is loaded. Using the title and company from
      // the display name it returns, matching managed libraries are removed from each library
      // manager under the application, or from the top-level one.
      if (Common.UseSimpleLibraryHandling)
      {
        if (libLoader is ILibraryLoader6)
        {
          ILibraryLoader6 libLoader6 = (ILibraryLoader6)libLoader;
          string stLibMan = libLoader6.LoadPlaceholderLibrary(stSfcLibraryName, stSfcDefaultLibraryDisplayName, nProjectHandle, guidParent, Guid.Empty, true);

          if (!string.IsNullOrEmpty(stLibMan))
          {
            string stTitle = null;
            string stVersion = null;
            string stCompany = null;
            libLoader6.ParseDisplayName(stLibMan, out stTitle, out stVersion, out stCompany);

            if (guidParent != Guid.Empty)
            {
              IMetaObjectStub parentMetaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidParent);
              Debug.Assert(parentMetaObj != null);
              foreach (Guid guidChild in parentMetaObj.SubObjectGuids)
              {
                IMetaObjectStub childMetaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidChild);
                Debug.Assert(childMetaObj != null);
                if (typeof(ILibManObject).IsAssignableFrom(childMetaObj.ObjectType))
                {
                  RemoveLibs(nProjectHandle, guidChild, libLoader6, stTitle, stCompany);
                }
              }
            }
            else
            {
              Guid guidLibMan = GetTopLevelLibMan(nProjectHandle);
              RemoveLibs(nProjectHandle, guidLibMan, libLoader6, stTitle, stCompany);
            }
          }
        }
      }
      else
      {
        // find the first SFC object that belongs to this SFC implementation
        SFCProperty sfcProperty = this.GetSFCProperty();
        // Otherwise the library named by the SFC property is loaded as a system library and the
        // placeholder is unloaded. Example: title T, version 1.0 and company C give "T, 1.0 (C)",
        // or "T, 1.0" without a company. Nothing happens when the title or version is empty.
        if ((sfcProperty != null) &&
            !string.IsNullOrEmpty(sfcProperty.LibTitle) &&
            !string.IsNullOrEmpty(sfcProperty.LibVersion))
        {
          LStringBuilder stLibName = new LStringBuilder();
          stLibName.AppendFormat("{0}, {1}", sfcProperty.LibTitle, sfcProperty.LibVersion);
          string stCompany = sfcProperty.LibCompany;
          if (!string.IsNullOrEmpty(stCompany))
            stLibName.AppendFormat(" ({0})", stCompany);

          TryToInsertLibrary(nProjectHandle, guidParent, stLibName.ToString(), true);

          if (libLoader is ILibraryLoader6)
          {
            ILibraryLoader6 libLoader6 = (ILibraryLoader6)libLoader;

            libLoader6.UnloadSystemPlaceholderLibrary(stSfcLibraryName, nProjectHandle, guidParent, Guid.Empty);
          }
        }
      }

      if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.2.0"))
      {
        string stLibManCategory = "Analyzation";
        string stLibArea = "Analyzation";
        string stLibCompany = "System";
        string stLibVersion = "3.5.2.0";
        string stLibManNameDefault = stLibArea + ", " + stLibVersion + " (" + stLibCompany + ")"; 
        if (libLoader is ILibraryLoader6)
        {
          ILibraryLoader6 libLoader6 = (ILibraryLoader6)libLoader;
          libLoader6.LoadPlaceholderLibrary(stLibManCategory, stLibManNameDefault, nProjectHandle, guidParent, Guid.Empty, true);
        }
      }
    }

    /// <summary>
    /// Reads the library manager first and opens it for modification only if something matched.
    /// Managed items match when title and company equal the given ones, ignoring case; versions are
    /// not compared.
    /// </summary>
    void RemoveLibs(int nProjectHandle, Guid guidLibMan, ILibraryLoader6 libLoader6, string stTitle, string stCompany)
    {
      // first step: find sub-child that uses optionally same library with same name
      ILibManObject libMan = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidLibMan).Object as ILibManObject;
      List<long> lstIdsToRemove = new List<long>();
      string stTitle2 = null;
      string stVersion = null;
      string stCompany2 = null;
      if (libMan != null)
      {
        foreach (ILibManItem libObj in libMan.GetAllLibraries(false))
        {
          if (!(libObj is IManagedLibManItem))
            continue;

          libLoader6.ParseDisplayName(libObj.Name, out stTitle2, out stVersion, out stCompany2);
          if (string.Equals(stTitle, stTitle2, StringComparison.OrdinalIgnoreCase)
            && string.Equals(stCompany, stCompany2, StringComparison.OrdinalIgnoreCase))
          {
            lstIdsToRemove.Add(libObj.Id);
          }
        }
      }
      // second step: remove loaded sub-items found before
      if (lstIdsToRemove.Count > 0)
      {
        IMetaObject metaObj = null;
        // Removal errors are swallowed; the finally block still hands the object back with
        // SetObject.
        try
        {
          metaObj = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidLibMan);
          Debug.Assert(metaObj != null);
          ILibManObject libMan2 = metaObj.Object as ILibManObject;
          if (libMan2 != null)
          {
            foreach (long nId in lstIdsToRemove)
            {
              libMan2.Remove(nId);
            }
          }
        }
        catch
        {
        }
        finally
        {
          if (metaObj != null)
            SystemInstances.ObjectMgr.SetObject(metaObj, true, null);
        }
      }
    }



    void TryToInsertLibrary(int nProjectHandle, Guid objectGuid, string stLibrary, bool bSystemLibrary)
    {
      // Any failure to load is swallowed, so library insertion does not stop code generation.
      try
      {
        ILibraryLoader libLoader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
        Debug.Assert(libLoader != null);
        libLoader.LoadLibrary(stLibrary, nProjectHandle, objectGuid, bSystemLibrary);
      }
      catch
      {
      }
    }

    /// <summary>
    /// First root-level library manager in the project, or Guid.Empty if there is none.
    /// </summary>
    static Guid GetTopLevelLibMan(int nProjectHandle)
    {
      Guid[] objects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
      Debug.Assert(objects != null);
      foreach (Guid guidObject in objects)
      {
        IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
        Debug.Assert(metaObjStub != null);
        if (metaObjStub.ParentObjectGuid == Guid.Empty)
        {
          if (typeof(ILibManObject).IsAssignableFrom(metaObjStub.ObjectType))
          {
            return guidObject;
          }
        }
      }
      return Guid.Empty;
    }

    /// <summary>
    /// Find and return SFC-Property-object in POU or action where an SFC-object to this implementation belongs
    /// From this place, use default properties, if use-default is true, otherwise
    /// use own default properties
    /// </summary>
    /// <returns></returns>
    public SFCProperty GetSFCProperty()
    {
      // The climb stops at the first POU or action at or above the owner, or at an id no longer in
      // the project. A fresh SFCProperty is returned when none is found, so the result is never
      // null.
      int nProjectHandle = this._ownerObject.MetaObject.ProjectHandle;
      Guid guidObject = this._ownerObject.MetaObject.ObjectGuid;
      SFCProperty sfcProperty = null;
      while (guidObject != Guid.Empty)
      {
        if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guidObject))
          break;
        IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
        if (typeof(IPOUObject).IsAssignableFrom(metaObjStub.ObjectType) || // POU
          (typeof(IActionObject).IsAssignableFrom(metaObjStub.ObjectType)))
        {
          sfcProperty = metaObjStub.GetProperty(SFCProperty.Guid) as SFCProperty;
          break;
        }
        guidObject = metaObjStub.ParentObjectGuid;
      }
      if (sfcProperty == null)
        sfcProperty = new SFCProperty();
      return sfcProperty;
    }


    /// <summary>
    /// Find and return metaObject for POU in which this SFCImplementation belongs
    /// </summary>
    /// <returns></returns>
    public IMetaObjectStub GetPOUObject()
    {
      // Nearest POU at or above the owner; null when there is none or the project handle is no
      // longer valid.
      int nProjectHandle = this._ownerObject.MetaObject.ProjectHandle;
      Guid guidObject = this._ownerObject.MetaObject.ObjectGuid;

      try
      {
        while (guidObject != Guid.Empty)
        {
          IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
          if (typeof(IPOUObject).IsAssignableFrom(metaObjStub.ObjectType))
            return metaObjStub;
          guidObject = metaObjStub.ParentObjectGuid;
        }
      }
      catch (InvalidProjectHandleException)
      {
        return null;
      }
      return null;
    }

    public bool IsPOUImplementation
    {
      get
      {
        // True only when the owner object itself implements IPOUObject.
        if (typeof(IPOUObject).IsAssignableFrom(this._ownerObject.GetType()))
          return true;
        return false;
      }
    }

    public bool CalcActiveTransOnly
    {
      get
      {
        SFCProperty sfcProperty = GetSFCProperty();
        return ((sfcProperty != null) && (sfcProperty.CalcActiveTransOnly));
      }
    }

    /// <summary>
    /// Exposed so a repaired copy's index can be cleared, rebuilt and handed to the
    /// transition-reference setter.
    /// </summary>
    LDictionary<long, ISFCItem> AllItems
    {
      get { return this._idToItem; }
    }

    void ClearAllItems()
    {
      this._idToItem.Clear();
    }

    #endregion





    //
    //
    // IRefactoring implementation
    //
    //
    public bool Supports(Type operation)
    {
      // Only rename operations, including types derived from that interface, are supported.
      if (typeof(IRefactoringRenameOperation).IsAssignableFrom(operation))
        return true;

      return false;
    }
    public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, ICrossRefCollection crossReferences)
    {
      // Cross references are grouped by position id so the renamer can match them to items while
      // walking the stored root; the result tells whether anything changed.
      IDictionary<long, ICrossRefCollection> dictionary = crossReferences.SplitByPositionId();
      SFCRefactorRenamer refactor = new SFCRefactorRenamer(dictionary);
      this._root.Accept(refactor);

      return refactor.Modified;
    }


    #region data members

    /// <summary>
    /// Index from item id to item for the whole tree; rebuilt after clone and deserialize and kept
    /// current by the element and id-change handlers.
    /// </summary>
    LDictionary<long, ISFCItem> _idToItem = new PELTELOR.ElreVia.Utilities.LDictionary<long, ISFCItem>();

    SFCSegment _root;
    /// <summary>
    /// Branch labels from the last full declaration run; null after a run with errors.
    /// </summary>
    LDictionaryCI<IList> _branchLabels;
    IUniqueIdGenerator _idGenerator;
    IObject _ownerObject;
    /// <summary>
    /// Declaration result waiting to be consumed; see GetDeclarationSnippet.
    /// </summary>
    string _stDeclarationSnippet;
    string _stErrorSnippet;
    string _stWarningSnippet;
    /// <summary>
    /// Repaired clone used for code generation, or null when no repair was needed.
    /// </summary>
    ISFCImplementationObject _sfcImplObjCorrected;
    WeakMulticastDelegate _ehElementAdded;
    WeakMulticastDelegate _ehElementRemoved;
    WeakMulticastDelegate _ehItemIdChanged;
    WeakMulticastDelegate _ehAttributeValueChanged;

    #endregion


  }
}
