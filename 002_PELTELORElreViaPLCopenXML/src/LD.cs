/*
 * Converts ladder diagram bodies between PLCopen XML and the network model of an implementation
 * object. The import constructor turns each child element of an LD element into a graphical object
 * registered by local id. Build then walks those objects from the left power rail to create
 * networks in an implementation object, and trims box parameter lists afterwards. The export
 * constructor goes the other way: it emits a left power rail, then comment, label and title
 * objects for each network, visits each network tree, and closes with a right power rail wired to
 * open branches, after which Dump writes the objects. All objects sit in one list that the lazily
 * created UniqueIdGenerator receives by reference.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.Linq;
  using System.Xml;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.NWLObject;
  using PELTELOR.ElreVia.PLCopenXML.Ladder;
  using PELTELOR.ElreVia.PLCopenXML.Ladder.Export;
  using PELTELOR.ElreVia.PLCopenXML.Ladder.Import;
  using PELTELOR.ElreVia.PLCopenXML.Properties;
  using PELTELOR.ElreVia.Utilities;

  using LDCommon = PELTELOR.ElreVia.PLCopenXML.Ladder.Common;

  /// <summary>
  /// Holds the graphical objects of one ladder body and answers IGraphicalLanguage queries about
  /// boolean operands and wired boxes through a cache keyed by Id.
  /// </summary>
  internal class LD : IGraphicalLanguage
  {
    #region Fields and Properties
    
    /// <summary>
    /// Assigned only by the export constructor, so it stays null for an LD built from XML.
    /// </summary>
    public INWLImplementationObject _implObj;
    UniqueIdGenerator uniqueIdGenerator;
    NetworkSorter networkSorter;
    /// <summary>
    /// Dump writes objects in the order of this list and Build searches it for the left power rail;
    /// the same list is handed by reference to the UniqueIdGenerator.
    /// </summary>
    internal List<GraphicalObjectBase> _objects = new List<GraphicalObjectBase>();
    internal List<ulong> reservedLocalIdList = new List<ulong>();
    INWLTypeProvider _typeProvider;
    /// <summary>
    /// IsBoolean and IsWired fill this one cache alike, keyed by operand or box Id; an Id of -1 is
    /// never stored.
    /// </summary>
    LDictionary<long, bool> _booleanOrWired;
    
    #endregion Fields and Properties

    #region Constructors and Destructors
    
    /// <summary>
    ///   initialize RLL from XmlElement "LD"
    /// </summary>
    /// <param name="element"> "LD" from PLCopenXML </param>
    /// <param name = "reporter"></param>
    internal LD(XmlElement element, IPLCopenXMLImportReporter reporter)
    {
      if (element == null)
      {
        throw new ArgumentNullException(nameof(element)); // C# 6.0
      }

      if (reporter == null)
      {
        throw new ArgumentNullException(nameof(reporter)); // C# 6.0
      }

      _booleanOrWired = new LDictionary<long, bool>();
      this._typeProvider = (INWLTypeProvider)ComponentManager.Singleton.CreateInstance
        (LDCommon.GUID_TYPEPROVIDER);
      // Only element nodes become objects; text, whitespace and XML comment nodes are skipped
      // without a report.
      foreach (XmlNode node in element.ChildNodes)
      {
        if (node.NodeType == XmlNodeType.Element)
        {
          GraphicalObjectBase gob = null;
          var subElement = (XmlElement)node;
          // Names are matched case-sensitively. An unknown name is reported and leaves gob null,
          // so nothing is registered for it and reading goes on with the next node.
          switch (node.Name)
          {
            case "comment":
              gob = new Comment(subElement, reporter, false);
              break;

            case "error":
              gob = new Error(subElement, reporter, false);
              break;

            case "connector":
              gob = new Connector(subElement, reporter, false);
              break;

            case "continuation":
              gob = new Continuation(subElement, reporter, false);
              break;

            case "actionBlock":
              gob = new ActionBlock(subElement, reporter, false);
              break;

            case "vendorElement":
              gob = new VendorElement(subElement, reporter, false);
              break;

            case "block":
              gob = new Block(subElement, reporter, false);
              break;

            case "inVariable":
              gob = new InVariable(subElement, reporter, false);
              break;

            case "outVariable":
              gob = new OutVariable(subElement, reporter, false);
              break;

            case "inOutVariable":
              gob = new InOutVariable(subElement, reporter, false);
              break;

            case "label":
              gob = new Label(subElement, reporter, false);
              break;

            case "jump":
              gob = new Jump(subElement, reporter, false);
              break;

            case "return":
              gob = new Return(subElement, reporter, false);
              break;

            case "coil":
              gob = new Coil(subElement, reporter, false);
              break;

            case "contact":
              gob = new Contact(subElement, reporter, false);
              break;

            case "leftPowerRail":
              gob = new LeftPowerRail(subElement, reporter, false);
              break;

            case "rightPowerRail":
              gob = new RightPowerRail(subElement, reporter, false);
              break;

            default:
              reporter.ReportError(string.Format(Resources.LD_LD_Unknown__LD__element____0, node.Name));
              break;
          }

          if (gob != null)
          {
            // A local id may be used only once. If two contacts both carry localId 5, the first is
            // registered and the second is reported and dropped.
            if (!UniqueIdGenerator.ContainsKey(gob.LocalId))
            {
                UniqueIdGenerator.AddGob(gob);
            }
            else
            {
              reporter.ReportError(string.Format(Resources.ImportError_LocalIdNotUnique,
                gob.LocalId));
            }
          }
        }
      }
    }

    /// <summary>
    ///   initialize ladder from ST
    /// </summary>
    /// <param name = "implObj">implementation object</param>
    /// <param name = "reporter"></param>
    internal LD(INWLImplementationObject implObj, IPLCopenXMLExportReporter reporter)
    {
      if (implObj == null)
      {
        throw new ArgumentNullException(nameof(implObj)); // C# 6.0
      }

      if (reporter == null)
      {
        throw new ArgumentNullException(nameof(reporter)); // C# 6.0
      }

      _implObj = implObj;
      // The left power rail is registered before any network content. This first call through the
      // UniqueIdGenerator property is also what creates the generator.
      AddLeftPowerRail(_implObj.OwnerObject.MetaObject.ProjectHandle, _implObj.OwnerObject.MetaObject.ObjectGuid, reporter);

      // The type provider comes from the component manager and may be null; IsBoolean and IsWired
      // then answer false.
      _booleanOrWired = new LDictionary<long, bool>();
      this._typeProvider = (INWLTypeProvider)ComponentManager.Singleton.CreateInstance
        (LDCommon.GUID_TYPEPROVIDER);
      if (this._typeProvider != null)
      {
        this._typeProvider.Initialize(_implObj.OwnerObject.MetaObject.ProjectHandle,
          _implObj.OwnerObject.MetaObject.ObjectGuid);
      }

      //process NetworkList..
      var visitor = new ExportVisitor(this, reporter);
      if (implObj.NetworkList != null)
      {
        foreach (var network in implObj.NetworkList)
        {
          // Initialize runs for every network, including out-commented ones, which are then
          // skipped entirely.
          visitor.Initialize();
          if (!network.OutCommented)
          {
            // Every exported network gets a comment object. A null or empty Comment still yields
            // one whose text is string.Empty.
            if (!string.IsNullOrEmpty(network.Comment))
            {
              //comment
              var localId = this.UniqueIdGenerator.GetNextLocalId();
              var addData = GetAddData(network.Comment, null, "comment",
                implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
              var comment = new Comment(null /*position*/, addData,
                null /* execution order */, localId, 0, 0, null, network.Comment);
              UniqueIdGenerator.AddGob(comment);
            }
            else
            {
              var localId = this.UniqueIdGenerator.GetNextLocalId();
              var addData = GetAddData(network.Comment, null, "comment",
                implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
              var comment = new Comment(null /*position*/, addData,
                null /*execution order */, localId, 0, 0, null, string.Empty);
              UniqueIdGenerator.AddGob(comment);
            }

            //label
            if (!string.IsNullOrEmpty(network.Label))
            {
              var label = this.UniqueIdGenerator.GetNextLocalId();
              var addData = GetAddData(network.Label, null, "label",
                implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
              var labelGob = new Label(null /*position*/, addData,
                null /*execution order */, label, 0, 0, null, 0 /*connectionPointIn*/, network.Label);
              UniqueIdGenerator.AddGob(labelGob);
            }

            //Vendor Element for Title
            string networkTitle = network.Title;
            // A null title becomes string.Empty, so the title vendor element is emitted for every
            // exported network.
            if (string.IsNullOrEmpty(network.Title))
            {
              networkTitle = string.Empty;
            }
            // The vendor element is marked by an ElementType document whose content is
            // networktitle, stored under the element-type key. GetAddData then appends provider
            // entries to the same dictionary.
            LDictionary<string, XmlDocument> addDataObj = new LDictionary<string, XmlDocument>();
            XmlDocument xd = new XmlDocument();
            xd.AppendChild(xd.CreateElement("ElementType"));
            xd.DocumentElement.InnerXml = "networktitle";
            addDataObj["http://www.3s-software.com/plcopenxml/fbdelementtype"] = xd;
            var titleAddData = GetAddData(networkTitle, addDataObj, "vendorElement",
              implObj.OwnerObject.MetaObject.ProjectHandle, implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
            var titleVendorElement = new VendorElement(null /*position*/, titleAddData,
              networkTitle, 
              this.uniqueIdGenerator.GetNextLocalId() /*local id*/,
              0, 0, null /* execution order */,
              0 /*connectionPointIn*/,
              null /*inputVariables*/,
              null /*inOutVariables*/, null /*outputVariables*/);
            this.UniqueIdGenerator.AddGob(titleVendorElement);

            // Trees are visited in index order, with the top level reset before each one.
            for (var idx = 0; idx < network.NetworkItemCount; idx++)
            {
              var tree = network.GetTree(idx);
              visitor.ResetTopLevel();
              tree.Visit(visitor);
            }
          }
        }
        // The right rail comes last because it scans every object registered so far for open
        // branches. With a null NetworkList, only the left rail is emitted.
        AddRightPowerRail(_implObj.OwnerObject.MetaObject.ProjectHandle, _implObj.OwnerObject.MetaObject.ObjectGuid, reporter);
      }
    }

    /// <summary>
    ///   Ignore Branches that would connect against the Right Power rail
    ///   PLCOpen requires a connection to present when the RightPowerRail is used
    /// </summary>
    /// <param name = "nProjectHandle"></param>
    /// <param name = "objectGuid"></param>
    /// <param name = "reporter"></param>
    void AddRightPowerRail(int nProjectHandle, Guid objectGuid, IPLCopenXMLExportReporter reporter)
    {
      var connections = new List<Connection>();
      foreach (var gob in _objects)
      {
        // Only terminal objects that are none of these six kinds are connected, and only when
        // their branch id is positive. A terminal contact on branch 2 adds one connection that
        // refers to its local id and carries BranchId 2; branch id 0 adds none.
        if (gob.IsTerminal(this) && !(gob is Coil) && !(gob is Jump) && !(gob is Return)
          && !(gob is OutVariable) && !(gob is Comment) && !(gob is Label))
        {
          var branchId = UniqueIdGenerator.GetBranchId(gob);
          if (branchId > 0)
          {
            var connection = CreateRightPowerRailConnectionEntry(gob.LocalId, (ulong)branchId);
            connections.Add(connection);
          }
        }
      }
      // The list may be empty, and the rail still gets a ConnectionPointIn that holds an empty
      // Connections.
      var connectionList = new Connections(connections);
      var conPointIn = new ConnectionPointIn(null /* Position position */,
        connectionList, null /* AddData addData */, null /* string executionOrderId */);

      var addData2 = GetAddData("rightPowerRail", null, "rightPowerRail", nProjectHandle, objectGuid, reporter);
      var rightPowerRail = new RightPowerRail(null /* Position position */,
        addData2, null /* string executionOrderId */,
        LDCommon.ReservedIdRightPowerRail, 0 /* double posX */,
        0 /* double posY */, null /* string comments */,
        conPointIn);
      this.uniqueIdGenerator.AddGob(rightPowerRail);
    }

    /// <summary>
    ///   LeftPowerRail is always set in export
    /// </summary>
    /// <param name = "nProjectHandle"></param>
    /// <param name = "objectGuid"></param>
    /// <param name = "reporter"></param>
    void AddLeftPowerRail(int nProjectHandle, Guid objectGuid, IPLCopenXMLExportReporter reporter)
    {
      // The left rail gets the reserved left-rail id, no input connection (refLocalId 0 and a null
      // ConnectionPointIn) and a single ConnectionPointOut.
      var addData = GetAddData("leftPowerRail", null, "leftPowerRail", nProjectHandle, objectGuid, reporter);
      var leftPowerRail = new LeftPowerRail(null /*position*/, addData,
        null /* string executionOrderId */,
        LDCommon.ReservedIdLeftPowerRail /* localId */,
        0 /* double posX */,
        0 /* double posY */, null /* string comments */,
        0 /* ulong refLocalId */, null /* ConnectionPointIn connectionPointIn */,
        new ConnectionPointOut(null /*position*/, null /* string executionOrderId */,
         null /*addData*/,  null /*executionOrderId*/,  "none",  false));

      UniqueIdGenerator.AddGob(leftPowerRail);
    }

    /// <summary>
    /// Builds AddData from the given dictionary, or from an empty one when it is null. Each
    /// registered export add-data provider then adds entries for the element kind stElement and the
    /// item text stItem. Providers that return null are skipped, and entries with null Content are
    /// dropped.
    /// </summary>
    AddData GetAddData(string stItem, LDictionary<string, XmlDocument> addData,
      string stElement, int nProjectHandle, Guid objGuid, IPLCopenXMLExportReporter reporter)
    {
      AddData addDataObj;
      if (addData == null)
      {
        addDataObj = new AddData(new LDictionary<string, XmlDocument>());
      }
      else
      {
        addDataObj = new AddData(addData);
      }
      foreach (IPLCopenXMLAddDataProvider addDataProvider in
        PLCopenXMLExportService.AddDataProviders)
      {
        var addDataLdArr = addDataProvider.GetAddDataObjectLDBody(stElement,
          nProjectHandle, objGuid, stItem, reporter);
        if (addDataLdArr != null)
        {
          foreach (var data in addDataLdArr)
          {
            if (data.Content != null)
            {
              addDataObj.AddNewData(data.Name, data.HandleUnknown, data.Content);
            }
          }
        }
      }
      return addDataObj;
    }

    /// <summary>
    /// Wraps the branch id in a BranchId XML document stored under DataNameBranchId. Invariant
    /// culture keeps the text locale-independent, so branch 12 gives the content 12. The connection
    /// refers to refLocalId and its text GUID is empty.
    /// </summary>
    Connection CreateRightPowerRailConnectionEntry(ulong refLocalId, ulong branchId)
    {
      var addDataObj = new Dictionary<string, XmlDocument>();
      var xd = new XmlDocument();
      xd.AppendChild(xd.CreateElement("BranchId"));
      xd.DocumentElement.InnerXml = branchId.ToString(CultureInfo.InvariantCulture);
      addDataObj[Ladder.Common.DataNameBranchId] = xd;
      var connection = new Connection(null /* IList<Position> position */,
        new AddData(addDataObj), null /* string executionOrderId */,
        refLocalId, string.Empty /* GUID of text */);
      return connection;
    }

    #endregion Constructors and Destructors

    #region Public Methods and Operators

    /// <summary>
    /// Fills implObj with networks built from the imported objects. It needs the reserved left
    /// power rail in _objects; First throws InvalidOperationException when the rail is missing.
    /// </summary>
    internal void Build(INWLImplementationObject implObj, IPLCopenXMLImportReporter reporter)
    {
      if (implObj == null)
      {
        throw new ArgumentNullException(nameof(implObj)); // C# 6.0
      }

      if (reporter == null)
      {
        throw new ArgumentNullException(nameof(reporter)); // C# 6.0
      }

      implObj.DefaultViewMode = "Ld";
      var visitor = new ImportVisitor(implObj, this);

      var leftPowerRail = _objects.Where(x => x.LocalId == LDCommon.ReservedIdLeftPowerRail).First();
      int unProcessedGOBs;
      ulong localId;
      // Each pass reserves a new local id and builds one network from the left power rail. Passes
      // repeat while the unprocessed count keeps falling. With 10 unprocessed objects, a pass that
      // leaves 6 triggers another; a pass that again leaves 6 ends the loop, so the last pass
      // still calls GetNextLocalId and CreateNetwork without processing anything.
      do
      {
        //cnt: number of unprocessed before building actual network
        localId = UniqueIdGenerator.GetNextLocalId();
        unProcessedGOBs = visitor.GetUnProcessedElements(_objects).Count;

        Ladder.GOBHelper.CreateNetwork(this, localId, visitor, leftPowerRail, false);

      } while (visitor.GetUnProcessedElements(_objects).Count < unProcessedGOBs);

      //process not yet processed ones
      var unprocessedItem = visitor.GetUnProcessedElements(_objects);
      var blocksWithPowerRail = unprocessedItem.Where(x => x is Block).ToList();
      foreach (var block in blocksWithPowerRail)
      {
        if (Ladder.GOBHelper.IsStartingGob(this, block))
        {
          localId = UniqueIdGenerator.GetNextLocalId();
          Ladder.GOBHelper.CreateNetwork(this, localId, visitor, block, true);
          var idx = Ladder.GOBHelper.CalculateNetworkInsertionIndex(this, implObj, localId);
          Ladder.GOBHelper.MoveNetworkToIndex(implObj, idx, localId);
        }
      }

      var allCoils = unprocessedItem.Where(x => x is OutVariable).ToList();
      foreach (var item in allCoils)
      {
        localId = uniqueIdGenerator.GetNextLocalId();
        Ladder.GOBHelper.CreateNetwork(this, localId, visitor, item, true);
        var idx = Ladder.GOBHelper.CalculateNetworkInsertionIndex(this, implObj, localId);
        Ladder.GOBHelper.MoveNetworkToIndex(implObj, idx, localId);
      }

      // Comments, titles and labels are applied only after every network exists.
      Ladder.GOBHelper.SetCommentTitleAndLabel(this, implObj);
      Ladder.GOBHelper.SetLabel(this, implObj);

      // Each network gets a new trimming visitor over all of its non-null trees.
      for (var netIdx = 0; netIdx < implObj.NetworkList.Length; netIdx++)
      {
        var visitor2 = new RemoveUnnecessaryParameterNamesVisitor();
        var net = implObj.GetNetwork(netIdx);
        for (int idx = 0; idx < net.NetworkItemCount; idx++)
        {
          IBoxTree tree = net.GetTree(idx);
          if (tree != null)
          {
            tree.Visit(visitor2);
          }
        }
        // The edited network is removed and inserted back at netIdx, so the count and order of
        // networks stay the same.
        implObj.RemoveNetwork(netIdx);
        implObj.InsertNetwork(netIdx, net);
      }
    }

    /// <summary>
    ///   Helper function first checks the property in IBoxTree.En
    ///   if not available - tests the first inputparameter name ("EN")
    /// </summary>
    /// <param name = "ibtb"></param>
    /// <returns></returns>
    internal static bool GetEnByPropertyOrParam(IBoxTreeBox ibtb)
    {
      // An explicit En value wins even if the parameter names disagree. Otherwise only an exact,
      // case-sensitive first name EN counts: inputs EN, IN1 give true, while en, IN1 or no inputs
      // give false.
      if (ibtb is IBoxTreeBox5 && (ibtb as IBoxTreeBox5).En.HasValue)
      {
        return (ibtb as IBoxTreeBox5).En.Value;
      }
      var names = ibtb.InputParams.Names;
      return names.Length >= 1 && names[0] == "EN";
    }

    /// <summary>
    ///   Helper function first checks the property in IBoxTree.Eno
    ///   if not available - tests the first inputparameter name ("ENO")
    /// </summary>
    /// <param name = "ibtb"></param>
    /// <returns></returns>
    internal static bool GetEnoByPropertyOrParam(IBoxTreeBox ibtb)
    {
      // Works like the EN check, but on output names: ENO first gives true, and an empty output
      // list gives false.
      if (ibtb is IBoxTreeBox5 && (ibtb as IBoxTreeBox5).Eno.HasValue)
      {
        return (ibtb as IBoxTreeBox5).Eno.Value;
      }
      var names = ibtb.OutputParams.Names;
      return names.Length >= 1 && names[0] == "ENO";
    }

    internal void Dump(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException(nameof(writer)); // C# 6.0
      }

      writer.WriteStartElement("LD");

      UniqueIdGenerator.GetNextLocalId();

      // Objects are written in the order of _objects, so the left rail comes before any exported
      // network content.
      foreach (var gob in _objects)
      {
        gob.Dump(writer);
      }

      writer.WriteEndElement(); // LD
    }

    #endregion Public Methods and Operators

    #region Properties

    /// <summary>
    /// </summary>
    /// <param name="nLocalId">2^64-1 is the lowest possible id</param>
    public GraphicalObjectBase this[ulong nLocalId]
    {
      get
      {
        // Looks the object up by local id through the UniqueIdGenerator.
        return UniqueIdGenerator.GetGob(nLocalId);
      }
    }

    public UniqueIdGenerator UniqueIdGenerator
    {
      get
      {
        // Created on first access, including from inside the constructors. The field initializer
        // has already created _objects before any constructor body runs, so the generator gets the
        // live list by reference.
        if (uniqueIdGenerator == null)
        {
          //this co create serious problems as it is called from constructor as well
          uniqueIdGenerator = new UniqueIdGenerator(ref _objects);
        }
        return uniqueIdGenerator;
      }
    }

    public NetworkSorter NetworkSorter
    {
      get
      {
        // Created on first access and then reused.
        if (networkSorter == null)
        {
          networkSorter = new NetworkSorter();
        }
        return networkSorter;
      }
    }

    #endregion

    #region IGraphicalLanguage Members

    public IEnumerable<GraphicalObjectBase> GetAllObjects()
    {
      return this.UniqueIdGenerator.GetAllObjects();
    }

    public bool IsBoolean(IOperand operand, TypeHandlingMode mode)
    {
      Debug.Assert(operand != null);
      bool isBoolean = false;
      // On a cache hit the stored value is returned without asking the provider. On a miss with no
      // provider the answer is false. Because IsWired writes to the same dictionary, an operand
      // and a box that share an Id get the same cached answer.
      if (!this._booleanOrWired.TryGetValue(operand.Id, out isBoolean))
      {
        if (this._typeProvider != null)
        {
          isBoolean = this._typeProvider.IsBoolean(operand, mode);
        }
        if (operand.Id != -1)
        {
          this._booleanOrWired[operand.Id] = isBoolean;
        }
      }
      return isBoolean;
    }

    public bool IsWired(IBoxTreeBox ibtb, TypeHandlingMode mode)
    {
      Debug.Assert(ibtb != null);
      bool isWired = false;
      if (!this._booleanOrWired.TryGetValue(ibtb.Id, out isWired))
      {
        if (this._typeProvider != null)
        {
          // Asks the provider in IEC 61131-3 display mode; the answer is cached under the box Id
          // unless that Id is -1.
          isWired = this._typeProvider.Wired(ibtb, NWLDisplayMode.IEC61131_3, mode, true, null);
        }
        if (ibtb.Id != -1)
        {
          this._booleanOrWired[ibtb.Id] = isWired;
        }
      }
      return isWired;
    }

    public bool IsWiredOr(IBoxTreeBox ibtb, TypeHandlingMode mode)
    {
      Debug.Assert(ibtb != null);
      if (IsWired(ibtb, mode))
      {
        // The box type is trimmed and upper-cased invariantly, so " or " and "Or" both match; an
        // OR box that is not wired returns false.
        if (ibtb.BoxType.ToUpperInvariant().Trim() == "OR")
        {
          return true;
        }
      }
      return false;
    }

    public bool IsWiredAnd(IBoxTreeBox ibtb, TypeHandlingMode mode)
    {
      Debug.Assert(ibtb != null);
      if (IsWired(ibtb, mode))
      {
        // Matching works as in IsWiredOr, but against AND.
        if (ibtb.BoxType.ToUpperInvariant().Trim() == "AND")
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Walks a box tree after import and shrinks box parameter lists in place. Demux inputs,
    /// assignment right-hand sides and box input items are visited recursively, while mux and
    /// operand nodes end the walk.
    /// </summary>
    private class RemoveUnnecessaryParameterNamesVisitor : IBoxTreeVisitor2
    {
      #region Implementation of IBoxTreeVisitor2

      public void VisitDemux(IBoxTreeDemux ibtdm)
      {
        if (ibtdm.Input != null)
        {
          ibtdm.Input.Visit(this);
        }
      }

      public void VisitMux(IBoxTreeMux ibtm)
      {
      }

      public void VisitOperand(IBoxTreeOperand ibto)
      {
      }

      /// <summary>
      /// EN and ENO presence is read before any edit, because the edits below change the parameter
      /// names that the fallback checks.
      /// </summary>
      public void VisitBox(IBoxTreeBox ibtb)
      {
        //Removing unnecessary inputs and outputs
        var hasEN = FBD.GetEnByPropertyOrParam(ibtb);
        var hasENO = FBD.GetEnoByPropertyOrParam(ibtb);

        if (ibtb.BoxType != null)
        {
          // For initialized-timing and variable-declaration calls the output count stays the same:
          // the first output is replaced by an empty entry, so outputs Q, ET become an empty entry
          // followed by ET.
          if (ibtb.CallType == Operator.OpInitializedTiming ||
            ibtb.CallType == Operator.OpFidVariableDecl)
          {
            if (ibtb.OutputParams != null)
            {
              if (ibtb.OutputParams.Names != null)
              {
                if (ibtb.OutputParams.Names.Length > 0)
                {
                  ibtb.OutputParams.RemoveParam(0);
                  ibtb.OutputParams.InsertParam(0, string.Empty, string.Empty);
                }
              }
            }
          }
          else
          {
            // For other boxes whose type text scans as an identifier, every input after EN (or
            // every input when there is no EN) and every output after ENO are removed, then one
            // empty output is appended. Inputs EN, IN1, IN2 with hasEN become EN; outputs ENO, Q
            // with hasENO become ENO plus an empty entry.
            var sc = SystemInstances.LanguageModelMgr.CreateScanner(ibtb.BoxType, false,
              false, false, false);
            IToken tok;
            if (sc.Match(TokenType.Identifier, false, out tok) > 0)
            {
              if (ibtb.InputParams != null)
              {
                while (ibtb.InputParams.Names.Length > (hasEN ? 1 : 0))
                {
                  ibtb.InputParams.RemoveParam(hasEN ? 1 : 0);
                }
              }
              if (ibtb.OutputParams != null)
              {
                while (ibtb.OutputParams.Names.Length > (hasENO ? 1 : 0))
                {
                  ibtb.OutputParams.RemoveParam(hasENO ? 1 : 0);
                }
                ibtb.OutputParams.AppendParam(string.Empty, string.Empty);
              }
            }
          }
        }
        // Input items are visited whether or not BoxType is null, and null entries are skipped.
        if (ibtb.InputItemList != null)
        {
          foreach (var inp in ibtb.InputItemList)
          {
            if (inp != null)
            {
              inp.Visit(this);
            }
          }
        }
      }

      public void VisitAssign(IBoxTreeAssign ibta)
      {
        if (ibta.RValue != null)
        {
          ibta.RValue.Visit(this);
        }
      }

      #endregion
    }
  }

  /// <summary>
  /// Pairs a box tree with the existing network it connects to; both values are fixed at
  /// construction.
  /// </summary>
  internal class LDImplementationPart
  {
    #region Constructors and Destructors

    internal LDImplementationPart(IBoxTree boxTree, INetwork connectedToExistingNetwork)
    {
      this.BoxTree = boxTree;
      this.ConnectedToExistingNetwork = connectedToExistingNetwork;
    }

    #endregion Constructors and Destructors

    #region Fields

    internal readonly IBoxTree BoxTree;
    internal readonly INetwork ConnectedToExistingNetwork;

    #endregion Fields
  }
}
