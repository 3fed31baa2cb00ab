/*
 * Holds the settings of one task: its kind, priority, watchdog, interval, event names, parameter
 * lists and the list of POUs it calls. A static constructor hooks the object manager's paste and
 * drag-drop interception, so that programs or task POU call nodes dropped or pasted onto a task
 * become new TaskPOUCallObject children. Find/replace support joins the POU names and task
 * settings into one searchable text block tagged with position ids. GetContentString and Replace
 * map a position back to its field, using the same KindOf tests. _idGen supplies the ids of POUs
 * and parameter instances, and AfterDeserialize hands out fresh ones after every load.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.NavigatorControl;

namespace PELTELOR.ElreVia.TaskObject
{
  /// <summary>
  /// The TypeGuid attribute on this class is what the static TypeGuid property reads back through
  /// reflection.
  /// </summary>
  [TypeGuid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}")]
  [StorageVersion("3.3.0.0")]
  public class TaskObject : GenericObject2, ITaskObject2
  {
    /// <summary>
    /// Persisted under the name "Implicit" and exposed through the Implicit property; nothing else
    /// in this class reads it.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.Default), StorageVersion("3.3.0.0"), DefaultSerialization("Implicit")]
    private bool _bImplicit = false;
    /// <summary>
    /// Carries no serialization attribute and is set only through the MetaObject setter. Name,
    /// ObjectsToUpdate and TaskConfigObject dereference it, so they need a meta object to have been
    /// assigned first.
    /// </summary>
    private IMetaObject _metaObject = null;

    /// <summary>
    /// Returned unchanged by the Namespace property.
    /// </summary>
    static readonly private Guid GUID_NAMESPACE = new Guid("{75385B7C-A270-4b54-9E3F-C7FB8FCE1761}");
    /// <summary>
    /// Component id that LoadNavigatorDragData passes to ComponentManager to create the binary
    /// archive reader.
    /// </summary>
    static readonly private Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
    static readonly private Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");

    #region <attributes>

    #region <KindOf>
    /// <summary>
    /// Defaults to Cyclic. KindOf decides whether Interval, Event or ExternalEvent takes part in
    /// search and replace.
    /// </summary>
    [DefaultSerialization("Kindoftask"), DefaultDuplication(DuplicationMethod.Default), StorageVersion("3.3.0.0")]
    private KindOfTask _kindOfTask = KindOfTask.Cyclic;
    #endregion

    #region <CustomParameters>
    /// <summary>
    /// Like the other four parameter lists, its entries get new ids from _idGen in
    /// AfterDeserialize.
    /// </summary>
    [DefaultSerialization("CustomParameters"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private IParamInstanceList _customParameters = new ParamInstanceList();
    #endregion

    #region <IntervalParameters>
    [DefaultSerialization("IntervalParameters"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private IParamInstanceList _intervalParameters = new ParamInstanceList();
    #endregion

    #region <EventParameters>
    [DefaultSerialization("EventParameters"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private IParamInstanceList _eventParameters = new ParamInstanceList();
    #endregion

    #region <ExternalEventParameters>
    [DefaultSerialization("ExternalEventParameters"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private IParamInstanceList _externalEventParameters = new ParamInstanceList();
    #endregion

    #region <FreewheelingParameters>
    [DefaultSerialization("FreewheelingParameters"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private IParamInstanceList _freewheelingParameters = new ParamInstanceList();
    #endregion

    #region <Priority>
    /// <summary>
    /// Priority is kept as text, not as a number, so search and replace can edit it like any other
    /// string; the setter turns null into "".
    /// </summary>
    [DefaultSerialization("Priority"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Default)]
    private string _priority = "0";
    #endregion

    #region <Watchdog>
    /// <summary>
    /// The watchdog's Time and Sensitivity strings are always part of the searchable text, whatever
    /// KindOf is.
    /// </summary>
    [DefaultSerialization("Watchdog"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Default)]
    private Watchdog _watchdog = new Watchdog();
    #endregion

    #region <Interval>
    /// <summary>
    /// Holds both the time text and the unit, exposed separately through Interval and IntervalUnit.
    /// </summary>
    [DefaultSerialization("Interval"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private IECTime _interval = new IECTime();
    #endregion

    #region <Event>
    /// <summary>
    /// Shared by the Event and Freewheeling kinds; both expose it to search under
    /// PositionInfo.Event.
    /// </summary>
    [DefaultSerialization("Event"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Default)]
    private string _event = "";
    #endregion

    #region <ExternalEvent>
    [DefaultSerialization("ExternalEvent"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Default)]
    private string _externalEvent = "";
    #endregion

    /// <summary>
    /// Given a new value for every constructed instance; no other code in this class reads it.
    /// </summary>
    [DefaultSerialization("TaskGuid"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Default)]
    private Guid _taskGuid = Guid.NewGuid();

    #region <EventPOUGuid>
    /// <summary>
    /// OnSVNodesPastingInterception assigns a new value when a task is pasted, so the pasted copy
    /// does not keep the source task's value.
    /// </summary>
    [DefaultSerialization("EventPOUGuid"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Default)]
    private Guid _eventPOUGuid = Guid.NewGuid();
    #endregion

    #region <PouList>
    /// <summary>
    /// Reached through the POUs property, which sets the list's Task back-reference on every
    /// access.
    /// </summary>
    [DefaultSerialization("PouList"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private IPouObjectList _pouObjectList = new PouObjectList();
    #endregion

    #region <WithinSPSTimeSlicing>
    [DefaultSerialization("WithinSPSTimeSlicing"), StorageVersion("3.3.0.0"), DefaultDuplication(DuplicationMethod.Default)]
    private bool _bWithinSPSTimeSlicing = true;
    #endregion

    /// <summary>
    /// Single source of ids for POUs and for parameter instances of every list, so these ids are
    /// distinct within one task.
    /// </summary>
    [DefaultDuplication(DuplicationMethod.DoNotDuplicate)]
    private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
    #endregion

    #region <constructor>
    public TaskObject()
      : base()
    {
      // Passes 0x8000 to the generator's Use before any id is handed out by CreatePOU or
      // AfterDeserialize.
      _idGen.Use(0x8000);
    }
    #endregion

    #region <overrides>
    /// <summary>
    /// Runs once, before the type is first used. It subscribes only when the object manager
    /// implements ISVInterceptionProvider3. The handlers are static, so they act on paste and drop
    /// operations in any project, not on one task instance.
    /// </summary>
    static TaskObject()
    {
      ISVInterceptionProvider3 provider = SystemInstances.ObjectMgr as ISVInterceptionProvider3;
      if (provider != null)
      {
        provider.SVNodesPastingInterception += new SVNodesPastingInterceptionHandler(OnSVNodesPastingInterception);
        provider.SVNodesDragDropInterception += new SVNodesDragDropInterceptionHandler(OnSVNodesDragDropInterception);
      }
    }

    /// <summary>
    /// Rebuilds the navigator drag payload from its serialized bytes. It returns null when the
    /// loaded object is not an INavigatorDragData, and the stream is disposed once Load returns.
    /// </summary>
    static private INavigatorDragData LoadNavigatorDragData(byte[] data)
    {
      using (MemoryStream stream = new MemoryStream(data))
      {
        IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEREADER);
        System.Diagnostics.Debug.Assert(reader != null);
        reader.Initialize(stream);
        return reader.Load() as INavigatorDragData;
      }
    }

    /// <summary>
    /// Changes the drop effect only when the target node is a task or a task POU call. It returns
    /// early, leaving the effect untouched, for an empty or unknown destination, a missing payload
    /// or any dragged guid without a stub.
    /// </summary>
    static private void OnSVNodesDragDropInterception(object sender, SVNodesDragDropEventArgs e)
    {
      // Target must be a valid SVDB object
      if (e.DestinationGuid == Guid.Empty)
        return;
      IMetaObjectStub msDestination = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.DestinationGuid);
      if (msDestination == null)
        return;

      // Get drag data
      INavigatorDragData dragData = null;
      IDataObject data = e.DataObject;
      if (data != null && data.GetDataPresent("NavigatorDragData"))
      {
        byte[] bytes = (byte[])data.GetData("NavigatorDragData");
        dragData = LoadNavigatorDragData(bytes);
      }
      if (dragData==null)
        return;

      // Dropping POUs onto tasks is always "copy"
      if (typeof(TaskObject).IsAssignableFrom(msDestination.ObjectType) || typeof(TaskPOUCallObject).IsAssignableFrom(msDestination.ObjectType))
      {
        // Stays true only when every dragged object is a TaskPOUCallObject. Dragging two call
        // nodes returns with the default effect, while a program plus a call node yields Copy. An
        // empty ObjectGuids list also returns without a change.
        bool bHasPOU = true;
        foreach (Guid objectGuid in dragData.ObjectGuids)
        {
          IMetaObjectStub ms = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, objectGuid);
          if (ms == null)
            return;
          if (!typeof(TaskPOUCallObject).IsAssignableFrom(ms.ObjectType))
            bHasPOU = false;
        }
        if (bHasPOU)
          return;
        e.Effects = DragDropEffects.Copy;
      }
    }

    /// <summary>
    /// Before pasting
    /// </summary>
    static private void OnSVNodesPastingInterception(object sender, SVNodesPastingEventArgs e)
    {
      // Intercepts a paste before the framework inserts anything, and it can change or empty
      // ObjectsToPaste.
      if (e.SelectedNodeGuid == Guid.Empty || e.ObjectsToPaste == null)
        return;

      try
      {
        // First pass: mark whether any task is being pasted, and prepare pasted tasks and call
        // objects.
        bool hasTaskObject = false;
        foreach (IPastedObject2 iPasted in e.ObjectsToPaste)
        {
          if (typeof(TaskObject).IsAssignableFrom(iPasted.Object.GetType()))
          {
            TaskObject taskObject = iPasted.Object as TaskObject;
            // A pasted task gets a new EventPOUGuid instead of sharing the source's value.
            taskObject.EventPOUGuid = Guid.NewGuid();
            hasTaskObject = true;
          }
          else if (typeof(TaskPOUCallObject).IsAssignableFrom(iPasted.Object.GetType()))
          {
            TaskPOUCallObject taskPOUCallObject = iPasted.Object as TaskPOUCallObject;
            // Sets the pasted call object's Id to -1 before it is inserted.
            taskPOUCallObject.Id = -1;
          }
        }

        // When the set contains a task, its call objects are dropped and the rest is pasted by the
        // framework as is. The loop runs backwards so that RemoveAt does not shift elements it has
        // not yet visited.
        if (hasTaskObject)
        {
          for (int i = e.ObjectsToPaste.Count - 1; i >= 0; i--)
          {
            IPastedObject2 iPasted = e.ObjectsToPaste[i] as IPastedObject2;
            if (typeof(TaskPOUCallObject).IsAssignableFrom(iPasted.Object.GetType()))
              e.ObjectsToPaste.RemoveAt(i);
          }
          return;
        }

        // The selection is resolved only when no task is pasted; an unknown selection leaves the
        // paste list unchanged.
        IMetaObjectStub selectedMetaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.SelectedNodeGuid);
        if (selectedMetaObject == null)
          return;

        // Pasting onto a task or a call node replaces each call object or program with a new
        // TaskPOUCallObject added directly. The list is then cleared, so the framework inserts
        // nothing itself, and pasted objects of any other type are dropped as well.
        if (typeof(TaskObject).IsAssignableFrom(selectedMetaObject.ObjectType) || typeof(TaskPOUCallObject).IsAssignableFrom(selectedMetaObject.ObjectType))
        {
          foreach (IPastedObject2 iPasted in e.ObjectsToPaste)
          {
            if (typeof(TaskPOUCallObject).IsAssignableFrom(iPasted.Object.GetType()))
            {
              if (typeof(TaskObject).IsAssignableFrom(selectedMetaObject.ObjectType))
              {
                IMetaObject msTaskObject = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.SelectedNodeGuid);
                TaskPOUCallObject taskPOUCallObject = new TaskPOUCallObject();
                // Adds the new call under the selected task with -1 as its position, while the
                // call-node branch passes the selected node's index.
                SystemInstances.ObjectMgr.AddObject(msTaskObject.ProjectHandle, msTaskObject.ObjectGuid, Guid.NewGuid(), taskPOUCallObject, iPasted.Name, -1);
                // Points the pasted entry back at its source parent and index.
                iPasted.ParentSVNodeGuid = iPasted.SrcParentSVNodeGuid;
                iPasted.PastePosition = iPasted.SrcChildIndex;
              }
              else if (typeof(TaskPOUCallObject).IsAssignableFrom(selectedMetaObject.ObjectType))
              {
                // The selected node is an object of type TaskPOUCall. The pasted object has to be
                // added before this object
                IMetaObject msTasksList = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, selectedMetaObject.ParentObjectGuid);
                IOrderedSubObjects tasksList = msTasksList.Object as IOrderedSubObjects;
                if (tasksList != null)
                {
                  // Looks up the selected call node's index under its parent, which becomes the
                  // position of the new call.
                  int nIndex = tasksList.GetChildIndex(selectedMetaObject.ObjectGuid);
                  TaskPOUCallObject taskPOUCallObject = new TaskPOUCallObject();
                  SystemInstances.ObjectMgr.AddObject(msTasksList.ProjectHandle, msTasksList.ObjectGuid, Guid.NewGuid(), taskPOUCallObject, iPasted.Name, nIndex);
                  iPasted.ParentSVNodeGuid = iPasted.SrcParentSVNodeGuid;
                  iPasted.PastePosition = iPasted.SrcChildIndex;
                }
              }
            }
            // pasting a program to TaskObjectsList
            else if (typeof(IPOUObject).IsAssignableFrom(iPasted.Object.GetType()) && IsProgram(iPasted.Object as IPOUObject))
            {
              if (typeof(TaskObject).IsAssignableFrom(selectedMetaObject.ObjectType))
              {
                IMetaObject msTaskObject = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.SelectedNodeGuid);
                TaskPOUCallObject taskPOUCallObject = new TaskPOUCallObject();
                SystemInstances.ObjectMgr.AddObject(msTaskObject.ProjectHandle, msTaskObject.ObjectGuid, Guid.NewGuid(), taskPOUCallObject, iPasted.Name, -1);
                iPasted.ParentSVNodeGuid = iPasted.SrcParentSVNodeGuid;
                iPasted.PastePosition = iPasted.SrcChildIndex;
              }
              else if (typeof(TaskPOUCallObject).IsAssignableFrom(selectedMetaObject.ObjectType))
              {
                // The selected node is an object of type TaskPOUCall. The pasted object has to be
                // added before this object
                IMetaObject msTasksList = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, selectedMetaObject.ParentObjectGuid);
                IOrderedSubObjects tasksList = msTasksList.Object as IOrderedSubObjects;
                if (tasksList != null)
                {
                  int nIndex = tasksList.GetChildIndex(selectedMetaObject.ObjectGuid);
                  TaskPOUCallObject taskPOUCallObject = new TaskPOUCallObject();
                  SystemInstances.ObjectMgr.AddObject(msTasksList.ProjectHandle, msTasksList.ObjectGuid, Guid.NewGuid(), taskPOUCallObject, iPasted.Name, nIndex);
                  iPasted.ParentSVNodeGuid = iPasted.SrcParentSVNodeGuid;
                  iPasted.PastePosition = iPasted.SrcChildIndex;
                }
              }
            }
          }
          // Clearing the list leaves the added call objects as the only result of this paste.
          e.ObjectsToPaste.Clear();
        }
      }
      catch (Exception ex)
      {
        // Any exception empties the paste list, so nothing more is inserted, and its message is
        // shown through the message service.
        e.ObjectsToPaste.Clear();
        SystemInstances.Engine.MessageService.Error(ex.Message);
      }
    }

    /// <summary>
    /// Scans the declaration snippet and stops at the first token of type Operator; only
    /// Operator.Program returns true. A null snippet, a snippet with no operator token before end
    /// of stream, or one whose first operator is some other keyword returns false.
    /// </summary>
    static private bool IsProgram(IPOUObject pou)
    {
      string stDecl = ((ILanguageModelSnippetProvider)pou.Interface).GetDeclarationSnippet();

      if (stDecl != null)
      {
        IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stDecl, false, false, false, false);
        Debug.Assert(scanner != null);
        Operator foundKeyWord = Operator.Nothing;
        IToken token = null;
        while (scanner.GetNext(ref token) != TokenType.EOS)
        {
          if (token.Type == TokenType.Operator)
          {
            foundKeyWord = scanner.GetOperator(token);
            break;
          }
        }
        if (foundKeyWord == Operator.Program)
          return true;
      }

      return false;

    }

    #endregion

    #region IGenericObject Members

    /// <summary>
    /// Reads the sub-object and matches its Id against the Ids in POUs, returning the index in POUs
    /// rather than a tree position, or -1 when no entry matches.
    /// </summary>
    public int GetChildIndex(Guid subObjectGuid)
    {
      IMetaObject ms = SystemInstances.ObjectMgr.GetObjectToRead(this.MetaObject.ProjectHandle, subObjectGuid);
      TaskPOUCallObject taskPOUCallObject = ms.Object as TaskPOUCallObject;
      for (int i = 0; i < this.POUs.Count; i++)
      {
        if (this.POUs[i].Id == taskPOUCallObject.Id)
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Compares types with ==, so only TaskPOUCallObject itself is accepted, not a subclass; nIndex
    /// is not consulted.
    /// </summary>
    public bool AcceptsChildObject(Type childObjectType, int nIndex)
    {
      if (childObjectType == typeof(TaskPOUCallObject))
      {
        return true;
      }

      return false;
    }

    public void AddChild(Guid subObjectGuid, int nIndex)
    {
    }

    public void RemoveChild(IMetaObject moRemoved)
    {
    }

    public IMetaObject MetaObject
    {
      get
      {
        return _metaObject;
      }
      set
      {
        _metaObject = value;
      }
    }

    /// <summary>
    /// Callers receive null, not an empty array.
    /// </summary>
    public IEmbeddedObject[] EmbeddedObjects
    {
      get
      {
        return null;
      }
    }

    #endregion

    #region IHierarchicalObject
    /// <summary>
    /// Same exact-type test as the overload that takes an index.
    /// </summary>
    public bool AcceptsChildObject(Type childObjectType)
    {
      if (childObjectType == typeof(TaskPOUCallObject))
      {
        return true;
      }

      return false;
    }
    /// <summary>
    /// Accepts task object as parent object
    /// </summary>
    /// <param name="parentObject">The metaobject</param>
    /// <returns>true if parent accepted</returns>
    public bool AcceptsParentObject(IObject parentObject)
    {
      // The parent is matched by the interface's full name through ReflectionHelper, and a null
      // parent is rejected.
      return (parentObject != null && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskConfigObject).FullName));

    }

    /// <summary>
    /// Check if task object in task config object
    /// </summary>
    /// <param name="parentObject"></param>
    /// <param name="childObjects"></param>
    /// <returns></returns>
    public int CheckRelationships(IObject parentObject, IObject[] childObjects)
    {
      // Returns 0 for a task-config parent or a null parent, and -1 for any other parent;
      // childObjects is not examined.
      if (parentObject != null)
      {          // check parent of POU
        if (ReflectionHelper.CheckImplementsInterface(parentObject, typeof(ITaskConfigObject).FullName))
        {
          return 0;                             // O.K.
        }
      }
      else
      {          // should never happen
        return 0;
      }

      return -1;    // no parent accepted at all
    }
    #endregion

    #region INamedObject members

    public bool CanRename { get { return true; } }

    public void HandleRenamed()
    {
    }

    /// <summary>
    /// A name is valid exactly when CheckIdentifier accepts it.
    /// </summary>
    public bool CheckName(string stName)
    {
      if (!CheckIdentifier(stName))
        return false;
      return true;	
    }

    /// <summary>
    /// Lists a single guid, the parent's, read from the meta object.
    /// </summary>
    public Guid[] ObjectsToUpdate
    {
      get
      {
        Guid[] gObjects = new Guid[1];
        gObjects[0] = this._metaObject.ParentObjectGuid;
        return gObjects; 
      }
    }
    #endregion

    #region <IFindReplace>
    /// <summary>
    /// Splits the position into an id and an offset. A POU id returns that POU's full name;
    /// otherwise the id is read as a PositionInfo value, and the field is returned only when KindOf
    /// matches the test GetSearchableTextBlocks used. nPosition, nLength and bWord are left
    /// unchanged.
    /// </summary>
    public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
    {
      string stName = string.Empty;
      long id;
      short offset;
      PositionHelper.SplitPosition(nPosition, out id, out offset);
      // POU ids are checked first, so a POU whose id equals a PositionInfo value is returned as
      // that POU.
      foreach (IPouObject pou in this.POUs)
      {
        if (pou.Id == id)
        {
          stName = pou.Name;
          return stName;
        }
      }

      // Only the low 16 bits of the id survive the short cast.
      PositionInfo pi = (PositionInfo)((short)id);

      if (pi == PositionInfo.Priority)
        return this.Priority;

      if (pi == PositionInfo.KindOfTask)
        return this.KindOf.ToString();

      if (this.KindOf== KindOfTask.Cyclic && pi == PositionInfo.Interval)
        return this.Interval;

      if (pi == PositionInfo.Time)
        return this.Watchdog.Time;

      if (pi == PositionInfo.Sensitivity)
        return this.Watchdog.Sensitivity;

      if (this.KindOf == KindOfTask.Event && pi == PositionInfo.Event)
        return _event; 

      if (this.KindOf == KindOfTask.Freewheeling && pi == PositionInfo.Event)
        return _event;

      if (this.KindOf == KindOfTask.External && pi == PositionInfo.ExternalEvent)
        return _externalEvent ;
        
      return string.Empty;
    }

    /// <summary>
    /// Always null, whatever the position.
    /// </summary>
    public string GetPositionText(long nPosition)
    {
      return null;
    }

    #region <ISource>
    public Guid Namespace
    {
      get
      {
        return GUID_NAMESPACE;
      }
    }
    #endregion

    public IUniqueIdGenerator UniqueIdGenerator
    {
      get
      {
        return _idGen;
      }
    }
    #endregion

    #region <properties>

    /// <summary>
    /// Reads the TypeGuid attribute on this class; index 0 exists because the attribute is declared
    /// above.
    /// </summary>
    static public Guid TypeGuid
    {
      get
      {
        return ((TypeGuidAttribute)typeof(TaskObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
      }
    }

    /// <remarks>implements the <see cref="PELTELOR.ElreVia.TaskConfig.ITaskObject"/> interface</remarks>
    public Guid EventPOUGuid
    {
      get
      {
        return _eventPOUGuid;
      }
      set
      {
        _eventPOUGuid = value;
      }
    }

    /// <summary>
    /// Runs base deserialization first, then gives every POU and every parameter instance a new id
    /// in a fixed order: POUs, then custom, event, external event, freewheeling and interval
    /// parameters. With two POUs and one custom parameter this makes three GetNext calls, in that
    /// order.
    /// </summary>
    public override void AfterDeserialize()
    {
      base.AfterDeserialize();
      foreach (IPouObject pouObject in this.POUs)
      {
        pouObject.Id = _idGen.GetNext(true);
      }
      foreach (ParamInstance paramInstance in this.CustomParameters)
      {
        paramInstance.Id = _idGen.GetNext(true);
      }
      foreach (ParamInstance paramInstance in this.EventParameters)
      {
        paramInstance.Id = _idGen.GetNext(true);
      }
      foreach (ParamInstance paramInstance in this.ExternalEventParameters)
      {
        paramInstance.Id = _idGen.GetNext(true);
      }
      foreach (ParamInstance paramInstance in this.FreewheelingParameters)
      {
        paramInstance.Id = _idGen.GetNext(true);
      }
      foreach (ParamInstance paramInstance in this.IntervalParameters)
      {
        paramInstance.Id = _idGen.GetNext(true);
      }
    }

    /// <summary>
    /// Concatenates the searchable values and records, for each, its position id and its start
    /// offset. For POUs "Main" and "Aux", priority "5", kind Cyclic and interval "T#10ms", the text
    /// begins "MainAux5CyclicT#10ms" with offsets 0, 4, 7, 8, 14. The watchdog's Time and
    /// Sensitivity follow.
    /// </summary>
    public SearchableTextBlock[] GetSearchableTextBlocks()
    {
      ArrayList idList = new ArrayList();
      ArrayList offsetList = new ArrayList();
      SearchableTextBlock stb = new SearchableTextBlock();

      // Always holds the start of the next segment, because it is reset to the text length after
      // each append.
      int offset = 0;
      foreach (IPouObject pou in this.POUs)
      {
        stb.Text += pou.Name;
        idList.Add((long)pou.Id);
        offsetList.Add(offset);
        offset = stb.Text.Length;
      }

      stb.Text += this.Priority;
      idList.Add((long)PositionInfo.Priority);
      offsetList.Add(offset);
      offset = stb.Text.Length;

      stb.Text += this.KindOf.ToString() ;
      idList.Add((long)PositionInfo.KindOfTask);
      offsetList.Add(offset);
      offset = stb.Text.Length;

      // The conditional blocks here must stay aligned with the KindOf tests in GetContentString
      // and Replace, or positions would map to the wrong field.
      if (this.KindOf== KindOfTask.Cyclic )
      {
        stb.Text += this.Interval;
        idList.Add((long)PositionInfo.Interval);
        offsetList.Add(offset);
        offset = stb.Text.Length;
      }

      stb.Text += this.Watchdog.Time;
      idList.Add((long)PositionInfo.Time);
      offsetList.Add(offset);
      offset = stb.Text.Length;

      stb.Text += this.Watchdog.Sensitivity;
      idList.Add((long)PositionInfo.Sensitivity);
      offsetList.Add(offset);
      offset = stb.Text.Length;

      if (this.KindOf == KindOfTask.Event || this.KindOf == KindOfTask.Freewheeling)
      {
        stb.Text += _event;
        idList.Add((long)PositionInfo.Event);
        offsetList.Add(offset);
        offset = stb.Text.Length;
      }

      if (this.KindOf == KindOfTask.External)
      {
        stb.Text += _externalEvent ;
        idList.Add((long)PositionInfo.ExternalEvent);
        offsetList.Add(offset);
        offset = stb.Text.Length;
      }

      // ArrayList.ToArray with an element type needs boxed values of exactly that type, which is
      // why ids are cast to long and offsets stay int.
      stb.PositionIds = (long[])idList.ToArray(typeof(long));
      stb.PositionOffsets = (int[])offsetList.ToArray(typeof(int));
      return new SearchableTextBlock[] { stb };
    }

    /// <summary>
    /// Splices stReplacement into the field that the position names, with the offset relative to
    /// the start of that field. Remove throws when offset plus length runs past the field's end.
    /// KindOfTask positions are ignored, so the kind is never changed by replace.
    /// </summary>
    public void Replace(long nPosition, int nLength, string stReplacement)
    {
      long lId;
      short nOffset;
      PositionHelper.SplitPosition(nPosition, out lId, out nOffset);
      foreach (IPouObject pouObject in this.POUs)
      {
        if (pouObject.Id == lId)
        {
          string stNewName = pouObject.Name;
          // For the name "MainTask", offset 4, length 4 and replacement "Job", this gives
          // "MainJob".
          stNewName = stNewName.Remove(nOffset, nLength);
          stNewName = stNewName.Insert(nOffset, stReplacement);
          pouObject.Name = stNewName;
          return;
        }
      }

      // Truncated to 16 bits, as in GetContentString.
      PositionInfo  pi = (PositionInfo )((short)lId);
      if (pi == PositionInfo.Priority)
      {
        string stNewPriority = this.Priority ;
        stNewPriority = stNewPriority.Remove(nOffset, nLength);
        stNewPriority = stNewPriority.Insert(nOffset, stReplacement);
        this.Priority = stNewPriority;
        return;
      }

      if (pi == PositionInfo.KindOfTask)
      {
        return;
      }

      if (this.KindOf== KindOfTask.Cyclic && pi == PositionInfo.Interval)
      {
        string stNewInterval= this.Interval;
        stNewInterval = stNewInterval.Remove(nOffset, nLength);
        stNewInterval = stNewInterval.Insert(nOffset, stReplacement);
        this.Interval = stNewInterval;
        return;
      }
 
      if (pi == PositionInfo.Time)
      {
        string stNew = this.Watchdog.Time;
        stNew = stNew.Remove(nOffset, nLength);
        stNew= stNew.Insert(nOffset, stReplacement);
        this.Watchdog.Time = stNew;
        return;
      }      

      if (pi == PositionInfo.Sensitivity)
      {
        string stNew = this.Watchdog.Sensitivity;
        stNew = stNew.Remove(nOffset, nLength);
        stNew = stNew.Insert(nOffset, stReplacement);
        this.Watchdog.Sensitivity= stNew;
        return;
      }     

      // The event cases have no early return and fall through to the final return.
      if (this.KindOf == KindOfTask.Event || this.KindOf == KindOfTask.Freewheeling)
      {
        if (pi == PositionInfo.Event)
        {
          string stNewEvent = this._event;
          stNewEvent = stNewEvent.Remove(nOffset, nLength);
          stNewEvent = stNewEvent.Insert(nOffset, stReplacement);
          this._event = stNewEvent ;
        }
      }

      if (this.KindOf == KindOfTask.External)
      {
        if (pi == PositionInfo.ExternalEvent)
        {
          string stNewSensitivity = this._externalEvent ;
          stNewSensitivity = stNewSensitivity.Remove(nOffset, nLength);
          stNewSensitivity = stNewSensitivity.Insert(nOffset, stReplacement);
          // Writes through the ExternalEvent setter, whereas the event case above assigns _event
          // directly.
          this.ExternalEvent = stNewSensitivity;
        }
      }
      return;
    }  
    #endregion

    #region <ITaskObject Properties>

    public KindOfTask KindOf 
    {
      get
      {
        return _kindOfTask;
      }
      set
      {
        _kindOfTask = value;
      }
    }

    /// <summary>
    /// Name of the task
    /// </summary>
    public string Name
    {
      get
      {
        return this._metaObject.Name;
      }
    }

    public IParamInstanceList CustomParameters
    {
      get
      {
        return _customParameters;
      }
    }

    public IParamInstanceList IntervalParameters
    {
      get
      {
        return _intervalParameters;
      }
    }

    public IParamInstanceList EventParameters
    {
      get
      {
        return _eventParameters;
      }
    }

    public IParamInstanceList ExternalEventParameters
    {
      get
      {
        return _externalEventParameters;
      }
    }

    public IParamInstanceList FreewheelingParameters
    {
      get
      {
        return _freewheelingParameters;
      }
    }

    public string Priority 
    {
      get
      {
        return _priority;
      }
      set
      {
        // A null priority is stored as "", so the string operations in Replace and
        // GetSearchableTextBlocks get a non-null value.
        _priority = value!=null?value:"";
      }
    }

    public IWatchdog Watchdog 
    { 
      get
      {
        return _watchdog;
      }
    }

    public string Interval 
    { 
      get
      {
        return _interval.Time;
      }
      set
      {
        // Interval and IntervalUnit both write into the same IECTime instance and map null to "".
        _interval.Time = value != null? value: "";
      }
    }
    
    public string IntervalUnit 
    {
      get
      {
        return _interval.Unit;
      }
      set
      {
        _interval.Unit = value != null? value: "";
      }
    }

    public string Event 
    {
      get
      {
        return _event;
      }
      set
      {
        _event = value != null? value: "";
      }
    }

    public string ExternalEvent
    {
      get
      {
        return _externalEvent ;
      }
      set
      {
        _externalEvent = value != null? value: "";
      }
    }
   
    /// <summary>
    /// List with programms
    /// </summary>
    public IPouObjectList POUs
    {
      // Sets the list's Task back-reference before returning it, so code that reaches the list
      // through this property finds it pointing at this task.
      get
      {
        (_pouObjectList as PouObjectList).Task = this;
        return _pouObjectList;
      }
    }

    public bool Implicit
    {
      get
      {
        return _bImplicit;
      }
      set
      {
        _bImplicit = value;
      }
    }
    
    public bool WithinSPSTimeSlicing
    {
      get
      {
        return _bWithinSPSTimeSlicing;
      }
      set
      {
        _bWithinSPSTimeSlicing = value;
      }
    }

    /// <summary>
    /// Builds a PouObject bound to this task with a fresh id from _idGen, but does not add it to
    /// POUs; the caller has to add it.
    /// </summary>
    public IPouObject CreatePOU(string stPOUName)
    {
      PouObject poudef = new PouObject();
      poudef.Task = this;
      poudef.Name = stPOUName;
      poudef.Id = _idGen.GetNext(true);
      return poudef;
    }

    /// <summary>
    /// access the object via the meta object
    /// </summary>
    internal ITaskConfigObject TaskConfigObject
    {
      // Resolves the parent through the object manager and casts it, so a parent that is not an
      // ITaskConfigObject throws InvalidCastException.
      get
      {
        IMetaObject ms = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
        return (ITaskConfigObject)ms.Object;
      }
    }
    #endregion

    #region <helpers>
    public static bool CheckIdentifier(string stText)
    {
      // Accepts the text when the scanner matches an Id token and Match returns a value greater
      // than zero.
      IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
      Debug.Assert(scanner != null);
      IToken token = null;
      return scanner.Match(TokenType.Id, true, out token) > 0;
    }
    #endregion
  }
}
