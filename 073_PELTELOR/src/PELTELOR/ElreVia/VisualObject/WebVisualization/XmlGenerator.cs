/*
 * Builds the XML text that a web visualization server reads, in three entry points that share
 * instance state. The first GetXmlDump writes a manager-level document that lists visualizations
 * and dialogs, library namespaces, text lists, the download data id, special settings and optional
 * style entries. The second GetXmlDump writes one visualization's configuration. To do so it walks
 * every visual element recursively through Export and ExportAssignment, and gathers variables and
 * expressions in an RPNGenerator, which then writes a separate var list document. The third
 * GetXmlDump rebuilds only that var list from the tab-separated variable and expression lists the
 * second one returned. The fields _iProjectHandle, _gdApplication, _gdVisualObject, _rpnGenerator
 * and _visualizationParameters are set at the start of a dump, so the public members (GetRPN,
 * AddNormalizedComplexVariable, DetermineResultType) only give meaningful results during or after
 * one.
 */
namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
  using System;
  using System.IO;
  using System.Xml;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Drawing;

  using Core = PELTELOR.ElreVia.Core;
  using Components = PELTELOR.ElreVia.Core.Components;
  using LangModel = PELTELOR.ElreVia.Core.LanguageModel;
  using Messages = PELTELOR.ElreVia.Core.Messages;
  using Objects = PELTELOR.ElreVia.Core.Objects;
  using OnlineExpressionInterpreter = PELTELOR.ElreVia.OnlineExpressionInterpreter;
  using SystemInstances = PELTELOR.ElreVia.Core.SystemInstances;
  using TextListObject = PELTELOR.ElreVia.TextList;
  using VisualElem = PELTELOR.ElreVia.VisualElem;
  using VisualElemRepository = PELTELOR.ElreVia.VisualElemRepository;
  using VisuGenerated = PELTELOR.ElreVia.VisuGenerated;
  using VuGen = PELTELOR.ElreVia.VisuGenerated;
  using VisualStyles = PELTELOR.ElreVia.VisualStyles;


  /// <summary>
  /// the XmlGenerator exports a visualization (including the underlaying libaries) into an xml-format which is expected by the web-server.
  /// </summary>
  internal sealed class XmlGenerator
    : VisualElem.IWebVisualizationXmlGenerator2, VisualElem.IWebVisualizationXmlGenerator {
    //--------------------------------------------------------------------------
    #region static properties

    /// <summary>
    /// Gets the <see cref="PELTELOR.ElreVia.Core.Messages.IMessageCategory" /> for visualisation messages.
    /// </summary>
    /// <value>
    /// The <see cref="PELTELOR.ElreVia.Core.Messages.IMessageCategory" /> for visualisation messages.
    /// </value>
    internal static PELTELOR.ElreVia.Core.Messages.IMessageCategory MessageCategory {
      // The category is created lazily on the first call, under a lock on the type object, so
      // concurrent first callers create it only once. Every later call returns the cached
      // instance.
      get {
        lock (typeof(XmlGenerator)) {
          if (s_MessageCategory == null)
            s_MessageCategory =
              (Messages.IMessageCategory) Components.ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
        }
        return s_MessageCategory;
      }
    }

    /// <summary>
    /// Gets the java type for the CSharp type <c>obj</c>[obj.GetType()] (for example System.String =&gt; String and int =&gt; int).
    /// </summary>
    /// <param name="obj">The object, whose java type should be returned.</param>
    /// <returns>Returns the java type of <c>obj</c> object, or if no mapping is available, the CSharp type of the <c>obj</c>.</returns>
    internal static string GetJavaTypeForCSharpType(
      object obj) {
      // The lookup uses the full runtime type name, so an Int32 gives "System.Int32" and maps to
      // "int". An unmapped type such as a Decimal returns its own full name, "System.Decimal". A
      // null obj throws NullReferenceException here.
      string stType = obj.GetType().ToString();
      string stJavaType = null;

      if (!s_javaTypesForCSharpTypes.TryGetValue(stType, out stJavaType))
        stJavaType = stType;

      return stJavaType;
    }

    #endregion

    //--------------------------------------------------------------------------
    #region GetXmlDump

    /// <summary>
    /// Gets the XML dump.
    /// </summary>
    /// <param name="visusToExport">All visus to export.</param>
    /// <param name="visualManagerViewSettings">The visual manager view settings.</param>
    /// <param name="nProjectHandle">The n project handle of the primary project.</param>
    /// <param name="gdVisuSearchApplication">The gd visu search application.</param>
    /// <param name="namespaces">The namespaces used during search of textlists.</param>
    /// <param name="textlistsFromAlarmGroups">Textlists that are only used within alarm groups</param>
    /// <param name="stVisualizationStyle">The style of this visualization.</param>
    /// <returns>The XML configuration dump as a string.</returns>
    internal string GetXmlDump(
      ICollection<VisuRegistrationObject> visusToExport,
      IVisualManagerViewSettings visualManagerViewSettings,
      int nProjectHandle,
      Guid gdVisuSearchApplication,
      Dictionary<string, string> namespaces,
      ICollection<TextListObject.ITextListObject> textlistsFromAlarmGroups,
      string stVisualizationStyle) {
      // Debug.Assert only runs in debug builds; release builds go on with whatever was passed.
      System.Diagnostics.Debug.Assert(visusToExport != null);
      // These fields are read later by StyleXmlWriter when it reports an unknown style, and by the
      // lazily created AlarmElementsCollector, so they must be set before either is used.
      _gdApplication = gdVisuSearchApplication;
      _iProjectHandle = nProjectHandle;

      System.IO.StringWriter outputWriter = new System.IO.StringWriter();
      // The XmlTextWriter writes straight into the StringWriter with default settings. Unlike the
      // per-visualization dump, no XML declaration is written here.
      XmlTextWriter xmlwriter = new XmlTextWriter(outputWriter);
      // The root element stays open until the final WriteEndElement at the end of this method;
      // every block below is a direct child of it.
      xmlwriter.WriteStartElement("WebVisualization");
      xmlwriter.WriteStartElement("IVisualManagerObject");

      xmlwriter.WriteStartElement("Setting");
      xmlwriter.WriteAttributeString("Name", "PaintBufferSize");
      // XmlConvert gives culture-independent text, and for the boolean setting below the lowercase
      // "true"/"false" the Type attribute "boolean" expects.
      xmlwriter.WriteAttributeString("Value", XmlConvert.ToString(visualManagerViewSettings.PaintBufferSize));
      xmlwriter.WriteAttributeString("Type", "int");
      xmlwriter.WriteEndElement();

      xmlwriter.WriteStartElement("Setting");
      xmlwriter.WriteAttributeString("Name", "UseUnicodeStrings");
      xmlwriter.WriteAttributeString("Value", XmlConvert.ToString(VisualOptionsWatcher.Singleton.UseUnicodeStrings));
      xmlwriter.WriteAttributeString("Type", "boolean");
      xmlwriter.WriteEndElement();

      xmlwriter.WriteEndElement();

      // This element holds two child lists, "Visualizations" and "Dialogs", written by two calls
      // to GenerateVisualizationsMetaInformation.
      xmlwriter.WriteStartElement("IVisualizationCollector");

      // One search-algorithms instance is shared by both metadata passes and by the textlist path
      // qualification further down.
      IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2 = (IVisualObjectSearchAlgorithms2) Components.ComponentManager.Singleton.CreateInstance(Guids.VisualObjectSearchAlgorithms);

      ICollection<VisuRegistrationObject> visus, dialogs;
      // The visus and dialogs keep the input order within each list, so the XML lists them in the
      // order of visusToExport.
      this.SeparateVisusAndDialogs(visusToExport, out visus, out dialogs);

      System.Diagnostics.Debug.Assert(visus != null);
      this.GenerateVisualizationsMetaInformation(xmlwriter, visus, "Visualizations", gdVisuSearchApplication, visualObjectSearchAlgorithms2);

      System.Diagnostics.Debug.Assert(dialogs != null);
      this.GenerateVisualizationsMetaInformation(xmlwriter, dialogs, "Dialogs", gdVisuSearchApplication, visualObjectSearchAlgorithms2);

      xmlwriter.WriteEndElement();

      // namespaces must not be null. When it is empty, the whole Namespaces element is left out
      // instead of being written empty.
      if (0 < namespaces.Count) {
        xmlwriter.WriteStartElement("Namespaces");

        foreach (KeyValuePair<string, string> entry in namespaces) {
          xmlwriter.WriteStartElement("Mapping");
          xmlwriter.WriteAttributeString("LibraryId", entry.Key);
          xmlwriter.WriteAttributeString("Namespace", entry.Value);
          xmlwriter.WriteEndElement();
        }

        xmlwriter.WriteEndElement();
      }

      VisuGenerated.ITextlistCollector textlistCollector = (VisuGenerated.ITextlistCollector)
        Components.ComponentManager.Singleton.CreateInstance(Guids.TextListCollector);

      // The textlists come from the engine's primary project handle, not from the nProjectHandle
      // parameter.
      TextListObject.ITextListObject[] allTextLists = textlistCollector.GetTextlistsInSearchOrder(SystemInstances.Engine.Projects.PrimaryProject.Handle);
      // The Textlists element, and with it every alarm-group textlist, is written only when the
      // collector returns at least one textlist. With none, textlistsFromAlarmGroups is not
      // written at all.
      if (allTextLists != null && 0 < allTextLists.Length) {
        // The table records each textlist written by the search-order loop, so the alarm-group
        // loop below skips those and writes no duplicates.
        Hashtable tabAlreadyGenerated = new Hashtable();

        xmlwriter.WriteStartElement("Textlists");
        for (int i = 0; i < allTextLists.Length; ++i) {
          TextListObject.ITextListObjectProperty textListObjectProperty =
            allTextLists[i].MetaObject.GetProperty(Guids.TextListObjectProperty) as TextListObject.ITextListObjectProperty;
          // A textlist without the property object is downloaded by default; one with the property
          // is written only if DownloadForVisu is true.
          if (textListObjectProperty == null || textListObjectProperty.DownloadForVisu) {
            xmlwriter.WriteStartElement("Textlist");
            string stIdName = allTextLists[i].MetaObject.Name;
            //at least cds35 version 4 includes the visu managers path as well
            //therefore check for the lib of the textlist and extract the path to make the corresponding textlist qualified with namespace    
            if (CodeGeneration.CompilerVersions.GE_V35) {
              string stLibPath = String.Empty;
              IVisualObjectSearchAlgorithms3 valgos = visualObjectSearchAlgorithms2 as IVisualObjectSearchAlgorithms3;
              if (valgos != null) {
                string stObjPathWithContext = valgos.GetObjectPathWithContext(allTextLists[i].MetaObject.ProjectHandle, allTextLists[i].MetaObject.ObjectGuid, nProjectHandle, gdVisuSearchApplication);
                // The path is cut at its last dot to get the library part. For example, a context
                // path "LibA.Sub.TL" gives "LibA.Sub", and a name "TL" then becomes "LibA.Sub.TL".
                // A path with no dot, or whose only dot is at position 0, leaves the name
                // unqualified.
                if (stObjPathWithContext.IndexOf('.') > 0)
                  stLibPath = stObjPathWithContext.Substring(0, stObjPathWithContext.LastIndexOf('.'));
              }
              if (!string.IsNullOrEmpty(stLibPath))
                stIdName = string.Format("{0}.{1}", stLibPath, stIdName);
            }
            xmlwriter.WriteAttributeString("Name", stIdName);
            xmlwriter.WriteEndElement();

            // Hashtable.Add throws ArgumentException when the same key is added twice, so each
            // textlist is expected only once in the search order.
            tabAlreadyGenerated.Add(allTextLists[i], null);
          }
        }

        // Alarm-group textlists are written with their plain MetaObject.Name, without the
        // library-path qualification applied above.
        foreach(var tl in textlistsFromAlarmGroups) {
          if(!tabAlreadyGenerated.ContainsKey(tl)) {
            xmlwriter.WriteStartElement("Textlist");
            xmlwriter.WriteAttributeString("Name", tl.MetaObject.Name);
            xmlwriter.WriteEndElement();
          }
        }
        
        xmlwriter.WriteEndElement();
      }

      Guid gdDownloadApplicationId = Guid.Empty;
      {
        Guid gdOfflineApplicationId = Guid.Empty;
        // GetDownloadIds fills both ids through ref parameters. Only the download id goes into the
        // XML, in the default "D" Guid format without braces.
        SystemInstances.LanguageModelMgr.GetDownloadIds(gdVisuSearchApplication, ref gdOfflineApplicationId, ref gdDownloadApplicationId);
        xmlwriter.WriteElementString("DataId", gdDownloadApplicationId.ToString());
      }

      xmlwriter.WriteStartElement("SpecialSettings");
      // The component is optional. If it cannot be created, or does not implement
      // ITableComplexElementDelegate3, SpecialSettings is written as an empty element.
      var ver3_4_4_0 = Components.ComponentManager.Singleton.CreateInstance(new Guid("{7BCF1132-711F-4482-B2EE-8362AFE0CA49}"))
        as VisualElem.ITableComplexElementDelegate3;
      if (ver3_4_4_0 != null) {
          xmlwriter.WriteStartElement("SpecialSetting");
          xmlwriter.WriteAttributeString("Key", "ITableComplexElementDelegate3.IsGEV3_4_4_0");
          xmlwriter.WriteAttributeString("Value", XmlConvert.ToString(ver3_4_4_0.IsGEV3_4_4_0()));
          xmlwriter.WriteEndElement();
      }
      xmlwriter.WriteEndElement();

      // The style writer looks up the style in its constructor, so an unknown style name produces
      // a warning even though no StyleInformation element follows.
      StyleXmlWriter styleWriter = new StyleXmlWriter(xmlwriter, this, stVisualizationStyle);
      styleWriter.WriteStyleTagIfNecessary();

      // This closes the WebVisualization root; the string is read from the StringWriter after
      // that.
      xmlwriter.WriteEndElement();

      return outputWriter.ToString();
    }

    /// <summary>
    /// Generates xml in the writer for all visualizations (and dialogs).
    /// </summary>
    /// <param name="xmlwriter">The xmlwriter, where the xml is written to.</param>
    /// <param name="visus">The visualizations that have to be written.</param>
    /// <param name="stTag">The XML tag that should be written before each visualization information.</param>
    /// <param name="gdVisuSearchApplication">The gd visu search application.</param>
    private void GenerateVisualizationsMetaInformation(
      XmlTextWriter xmlwriter,
      ICollection<VisuRegistrationObject> visus,
      string stTag, Guid gdVisuSearchApplication, IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2) {
      // The primary project handle decides which visualizations get the application guid. Only
      // those in the primary project are searched with gdVisuSearchApplication.
      System.Diagnostics.Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
      int iPrimaryProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

      xmlwriter.WriteStartElement(stTag);

      foreach (VisuRegistrationObject visu in visus) {
        // Library visualizations get Guid.Empty, so their element counts are computed without an
        // application context.
        Guid gdApplication = iPrimaryProjectHandle == visu.ProjectHandle ? gdVisuSearchApplication : Guid.Empty;

        ICollection<VisualElem.IXmlSnippet> snippets = this.GetVisualObjectXmlSnippet(visu.ProjectHandle, visu.ObjectGuid, gdApplication, visu.VisualizationName, visu.XmlFileName, visualObjectSearchAlgorithms2);
        foreach (VisualElem.IXmlSnippet snippet in snippets) {
          // Each snippet writes one piece (start element, attribute or end element), so together
          // they form one IVisualObjectId element per visualization.
          snippet.AppendXmlSnippet(xmlwriter);
        }
      }

      xmlwriter.WriteEndElement();
    }

    /// <summary>
    /// Seperates the given visualisations into itself and dialogs.
    /// </summary>
    /// <param name="allVisus">All visualisations, which should be seperated.</param>
    /// <param name="visus">The visus that should be returned.</param>
    /// <param name="dialogs">The dialogues that should be returned.</param>
    private void SeparateVisusAndDialogs(ICollection<VisuRegistrationObject> allVisus,
      out ICollection<VisuRegistrationObject> visus, out ICollection<VisuRegistrationObject> dialogs) {
      // Any usage other than VisualUsageType.Visualization counts as a dialog; both output lists
      // are always non-null, possibly empty.
      visus = new List<VisuRegistrationObject>();
      dialogs = new List<VisuRegistrationObject>();

      foreach (VisuRegistrationObject visu in allVisus) {
        if (visu.Usage == VisualUsageType.Visualization) { // visu
          visus.Add(visu);
        }
        else { // dialog
          dialogs.Add(visu);
        }
      }
    }

    /// <summary>
    /// Gets the XML snippet which describes the given visualizations.
    /// </summary>
    /// <param name="iProjectHandle">The i project handle.</param>
    /// <param name="gdVisualObject">The gd visual object.</param>
    /// <param name="gdVisuSearchApplication">The gd visu search application.</param>
    /// <param name="stVisualizationName">Name of the Visualization.</param>
    /// <param name="stXmlFileName">Name of the xml file.</param>
    /// <param name="visualObjectSearchAlgorithms2">The VisualObjectSearchAlgorithms2.</param>
    /// <returns>The according xml snippet.</returns>
    private ICollection<VisualElem.IXmlSnippet> GetVisualObjectXmlSnippet(int iProjectHandle,
      Guid gdVisualObject, Guid gdVisuSearchApplication, string stVisualizationName, string stXmlFileName, IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2) {
      Core.IProject prj = SystemInstances.Engine.Projects.GetProjectByHandle(iProjectHandle);
      string stLibraryId = string.Empty;
      // Only library projects give a LibraryId. Visualizations of a normal project write an empty
      // LibraryId attribute.
      if (prj.Library)
        stLibraryId = prj.Id;

      IVisualObjectWrapper visualObjectWrapper =
         (IVisualObjectWrapper) Components.ComponentManager.Singleton.CreateInstance(Guids.VisualObjectWrapper);
      // The wrapper must be initialized with the project, object and application before
      // GetElementCount can count the elements.
      visualObjectWrapper.Initialize(iProjectHandle, gdVisualObject, gdVisuSearchApplication);

      int elementCount = visualObjectWrapper.GetElementCount(visualObjectSearchAlgorithms2);

      // The snippets form one empty element. The doubled braces in "{{{0}}}" print the Guid inside
      // literal braces, so the VisualObject attribute looks like
      // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
      return new List<VisualElem.IXmlSnippet>(
        new VisualElem.IXmlSnippet[] {
        new Xml.StartElementSnippet("IVisualObjectId"),
        new Xml.AttributeStringSnippet("LibraryId", stLibraryId),
        new Xml.AttributeStringSnippet("VisualObject", string.Format("{{{0}}}", gdVisualObject)),
        new Xml.AttributeStringSnippet("Name", stVisualizationName),
        new Xml.AttributeStringSnippet("ElementCount", XmlConvert.ToString(elementCount)),
        new Xml.AttributeStringSnippet("FileName", stXmlFileName),
        new Xml.EndElementSnippet()
        });
    }

    #endregion

    //--------------------------------------------------------------------------
    #region GetXmlDump (2)

    /// <summary>
    /// Exports the xml dump (configuration xml and varlist xml).
    /// </summary>
    /// <param name="iProjectHandle">The handle of the library or the primary project.</param>
    /// <param name="gdVisualObject">The globally unique identifier of the visualization.</param>
    /// <param name="gdApplication">The globally unique identifier of the online application.</param>
    /// <param name="stVarListFileName">Name of the varlist file.</param>
    /// <param name="stVisualizationConfig">The visualization configuration.</param>
    /// <param name="stVarListXml">The variable list in Xml format.</param>
    /// <param name="stVarList">The list of all variables used in the visualization.</param>
    /// <param name="stExpressionList">The list of all expressions in the visualization.</param>
    internal void GetXmlDump(
      int iProjectHandle,
      Guid gdVisualObject,
      Guid gdApplication,
      string stVarListFileName,
      out string stVisualizationConfig,
      out string stVarListXml,
      out string stVarList,
      out string stExpressionList) {
      // These fields are read later by ExportAssignment, DetermineAdditionalElementPlaceholders,
      // AlarmElementsCollector and the public interface members, so they are set before any export
      // work starts.
      _iProjectHandle = iProjectHandle;
      _gdVisualObject = gdVisualObject;
      _gdApplication = gdApplication;

      // If the object turns out not to be an IVisualObject, both out lists stay empty strings and
      // only the empty Visualization element is returned.
      stVarList = string.Empty;
      stExpressionList = string.Empty;
      // Trace exporters and alarm elements from an earlier dump are discarded so they do not reach
      // this visualization's var list or XML.
      _traceExporter.Clear();
      AlarmElementsCollector.OnNewVisualization();

      System.IO.StringWriter outputWriterVisu = new System.IO.StringWriter();
      System.IO.StringWriter outputWriterVarList = new System.IO.StringWriter();
      XmlTextWriter xmlwriterVisu = new XmlTextWriter(outputWriterVisu);
      XmlTextWriter xmlwriterVarList = new XmlTextWriter(outputWriterVarList);

      // The declaration names ISO-8859-1 as text only; the content goes into an in-memory
      // StringWriter and is returned as a .NET string.
      xmlwriterVisu.WriteProcessingInstruction("xml", "version='1.0' encoding='ISO-8859-1'");
      xmlwriterVisu.WriteStartElement("Visualization");
      Objects.IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, gdVisualObject);
      if (metaObject.Object is IVisualObject) {
        // A new RPNGenerator per dump starts the variable and expression collection from scratch
        // for this visualization.
        _rpnGenerator = new RPNGenerator(gdApplication);

        IVisualObject visual = (IVisualObject) metaObject.Object;

        xmlwriterVisu.WriteStartElement("IVisualObject");
        xmlwriterVisu.WriteElementString("VarList", stVarListFileName);
        xmlwriterVisu.WriteStartElement("Size");
        xmlwriterVisu.WriteAttributeString("Width", XmlConvert.ToString(visual.Size.Width));
        xmlwriterVisu.WriteAttributeString("Height", XmlConvert.ToString(visual.Size.Height));
        xmlwriterVisu.WriteEndElement();

        // s_visualInterfaceService is static and shared by all generators, so Initialize
        // reconfigures it for this visual before GetVariables is read.
        s_visualInterfaceService.Initialize(visual);
        IVisualInterfaceVariable[] aVariables = s_visualInterfaceService.GetVariables(GetVariablesRequest.Parameter);
        // The case-insensitive comparer makes parameter lookup ignore case. Two parameters whose
        // names differ only in case would make Add throw.
        Dictionary<string, IVisualInterfaceVariable> variablesToBeConvertible = new Dictionary<string, IVisualInterfaceVariable>(StringComparer.OrdinalIgnoreCase);
        if (0 < aVariables.Length) {
          xmlwriterVisu.WriteStartElement("Parameters");
          for (int i = 0; i < aVariables.Length; ++i) {
            string stType = aVariables[i].Type;
            // A known IEC type maps directly, for example INT to "short". An unmapped type with no
            // enum mapping keeps its IEC name as JavaType.
            string stJavaType = this.GetJavaTypeForIECType(stType, gdApplication);
            if (stJavaType == null)
              stJavaType = stType;

            //prefix with ENUM (only the webserver exporter is allowed to declare 'readAsEnum' and such stuff)
            if (!string.IsNullOrEmpty(GetJavaEnumType(stType, gdApplication)))
              stType = "ENUM";
            
            // The element name is the VariableType value's ToString, so each parameter kind gets
            // its own tag inside Parameters.
            xmlwriterVisu.WriteStartElement(aVariables[i].VariableType.ToString());
            xmlwriterVisu.WriteAttributeString("Parameter", aVariables[i].Name);
            xmlwriterVisu.WriteAttributeString("IECType", stType);
            xmlwriterVisu.WriteAttributeString("JavaType", stJavaType);
            xmlwriterVisu.WriteEndElement();

            variablesToBeConvertible.Add(aVariables[i].Name, aVariables[i]);
          }
          xmlwriterVisu.WriteEndElement();
        }

        // The parameters object covers every visualization parameter and is handed to the
        // RPNGenerator below, so expressions that use parameters can be resolved.
        _visualizationParameters = VisualizationParameters.CreateInstance(metaObject.Name, variablesToBeConvertible);

        xmlwriterVisu.WriteStartElement("VisualElemList");

        // Background settings are written only when the element list implements IVisualElemList3.
        // The bitmap id and colour attributes are written only when their Use flag is set.
        VisualElem.IVisualElemList3 elemList3Interface = visual.VisualElemList as VisualElem.IVisualElemList3;
        if (elemList3Interface != null) {
          VisualElem.IBackgroundSettings bgs = elemList3Interface.Background;
          xmlwriterVisu.WriteStartElement("IBackgroundSettings");
          xmlwriterVisu.WriteAttributeString("UseBackgroundBitmap", XmlConvert.ToString(bgs.UseBackgroundBitmap));
          xmlwriterVisu.WriteAttributeString("UseBackgroundColor", XmlConvert.ToString(bgs.UseBackgroundColor));
          if (bgs.UseBackgroundBitmap)
            xmlwriterVisu.WriteAttributeString("BackgroundBitmapId", bgs.BackgroundBitmapId);
          if (bgs.UseBackgroundColor) {
            int nBGColor = bgs.BackgroundColor;
            // The colour is written as the plain integer the settings hold, not as a hex string.
            xmlwriterVisu.WriteAttributeString("BackgroundColor", XmlConvert.ToString(nBGColor));
          }
          xmlwriterVisu.WriteEndElement();
        }

        VisuGenerated.ITypeNodeCollector3 typeNodeCollector =
          (VisuGenerated.ITypeNodeCollector3) Components.ComponentManager.Singleton.CreateInstance(Guids.TypeNodeCollector);

        VisuGenerated.IVisualisationFactoryCreateArgumentsBuilder visualisationFactoryCreateArgumentsBuilder =
          (VisuGenerated.IVisualisationFactoryCreateArgumentsBuilder) Components.ComponentManager.Singleton.CreateInstance(Guids.VisualizationFactoryCreateArgumentsBuilder);
        // The create arguments tie project, visualization and application together. The factory,
        // the type node collector and the online var ref factory all read from them.
        VisuGenerated.IVisualisationFactoryCreateArguments createArguments =
          visualisationFactoryCreateArgumentsBuilder.CreateInstance(iProjectHandle, gdVisualObject, gdApplication);

        IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms =
          (IVisualObjectSearchAlgorithms2) Components.ComponentManager.Singleton.CreateInstance(Guids.VisualObjectSearchAlgorithms);

        VisuGenerated.IVisualisationFactory visualisationFactory =
          (VisuGenerated.IVisualisationFactory) Components.ComponentManager.Singleton.CreateInstance(Guids.VisualizationFactory);
        // Creating the IEC visualization object fills createArguments.VisualizationInstance, whose
        // data then supplies the online var ref factory that DetermineResultType uses.
        VisuGenerated.IVisualisationIEC visu = visualisationFactory.CreateVisualization(createArguments);
        VisuGenerated.IVisualizationData3 visulizationData3 = createArguments.VisualizationInstance.VisualizationData as VisuGenerated.IVisualizationData3;
        if (visulizationData3 != null)
          _onlineVarRefCreateArgumentsFactory = visulizationData3.GetOnlineVarRefCreateArgumentsFactory();

        // determine visualization parameters, if required
        if (visu is VisuGenerated.IVisualisationIECParameterAccess3) {
          // The parameter access object is kept for DetermineResultType, which needs it to replace
          // visu-local variables.
          _visualisationIECParameterAccess3 = (VisuGenerated.IVisualisationIECParameterAccess3) visu;
          _visualisationIECParameterAccess3.DetermineVisualizationParameters();
        }

        // The parameters must reach the RPNGenerator before typeNodeCollector.Initialize, because
        // the VisualizationNodeXmlBuilder is built around that same generator.
        _rpnGenerator.VisualizationParameters = _visualizationParameters;

        typeNodeCollector.Initialize(createArguments, visualObjectSearchAlgorithms, visu,
                                     new PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider.DynamicArrayXmlBuilder(),
                                     new PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider.VisualizationNodeXmlBuilder(_rpnGenerator),
                                     new PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider.ComplexElementCallXmlBuilder());

        // Each top-level element passes its list index as the top-level position, asks for its
        // placeholders to be determined, and has no owning element name.
        for (int iVisualElemIndex = 0; iVisualElemIndex < visual.VisualElemList.Count; ++iVisualElemIndex)
          Export(
            visual.VisualElemList[iVisualElemIndex],
            null,
            typeNodeCollector,
            iVisualElemIndex,
            xmlwriterVisu,
            true,
            string.Empty);

        // This closes VisualElemList; the var list is written only after every element has
        // registered its variables.
        xmlwriterVisu.WriteEndElement();

        // handling of comm buffer trace
        foreach (TraceExporter traceExporter in _traceExporter) {
          // Traces and alarm elements found during Export add their variables to the generator
          // here, before AppendVarList reads the collected set.
          traceExporter.DetermineVarList(_rpnGenerator, gdApplication);
        }
        AlarmElementsCollector.DetermineVarList(_rpnGenerator, gdVisualObject);

        
        xmlwriterVarList.WriteStartElement("Program");
        // The two returned strings are the tab/newline-separated lists that the third GetXmlDump
        // overload accepts later to rebuild the var list.
        stVarList = _rpnGenerator.AppendVarList(xmlwriterVarList, this);
        stExpressionList = _rpnGenerator.AppendExpressionList(xmlwriterVarList, this);

        xmlwriterVarList.WriteEndElement();
        // This closes IVisualObject, so the trace exports below become siblings of it inside
        // Visualization.
        xmlwriterVisu.WriteEndElement();
      }
      //the trace exporters are exported here, because the complete xml parsing is done in the visualization class before the starting the trace
      foreach (TraceExporter traceExporter in _traceExporter) {
        // If the object was not an IVisualObject, this loop writes nothing, because _traceExporter
        // was cleared at the start.
        traceExporter.Export(xmlwriterVisu, gdApplication);
      }


      xmlwriterVisu.WriteEndElement();
      // Closing flushes both XmlTextWriters into their StringWriters, so the ToString calls below
      // see the complete text.
      xmlwriterVisu.Close();
      xmlwriterVarList.Close();

      stVisualizationConfig = outputWriterVisu.ToString();
      stVarListXml = outputWriterVarList.ToString();
    }

    /// <summary>
    /// Exports the rpn-varlist.
    /// </summary>
    /// <param name="iProjectHandle">The i project handle.</param>
    /// <param name="gdVisualObject">The gd visual object.</param>
    /// <param name="gdApplication">The gd application.</param>
    /// <param name="stVarList">The st var list.</param>
    /// <param name="stExpressionList">The st expression list.</param>
    /// <returns>A xml with the rpn info of all var list entries.</returns>
    internal string GetXmlDump(
      int iProjectHandle,
      Guid gdVisualObject,
      Guid gdApplication,
      string stVarList,
      string stExpressionList) {
      // This overload produces only the var list document. It reuses _rpnGenerator but, unlike the
      // other dump, does not update _iProjectHandle, _gdVisualObject or _gdApplication.
      System.IO.StringWriter outputWriterVarList = new System.IO.StringWriter();
      XmlTextWriter xmlwriterVarList = new XmlTextWriter(outputWriterVarList);

      Objects.IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, gdVisualObject);
      if (metaObject.Object is IVisualObject) {
        _rpnGenerator = new RPNGenerator(gdApplication);

        IVisualObject visual = (IVisualObject) metaObject.Object;

        s_visualInterfaceService.Initialize(visual);
        IVisualInterfaceVariable[] aVariables = s_visualInterfaceService.GetVariables(GetVariablesRequest.Parameter);
        // As in the full dump, the names are matched case-insensitively, and Add throws for two
        // parameters that differ only in case.
        Dictionary<string, IVisualInterfaceVariable> variablesToBeConvertible = new Dictionary<string, IVisualInterfaceVariable>(StringComparer.OrdinalIgnoreCase);
        int i;
        if (0 < aVariables.Length) {
          for (i = 0; i < aVariables.Length; ++i) {
            variablesToBeConvertible.Add(aVariables[i].Name, aVariables[i]);
          }
        }

        VisualizationParameters visualizationParameters = VisualizationParameters.CreateInstance(metaObject.Name, variablesToBeConvertible);
        _rpnGenerator.VisualizationParameters = visualizationParameters;

        // Expressions are fed to the generator before variables; an empty or null list simply
        // skips its step.
        if (!string.IsNullOrEmpty(stExpressionList))
          this.ProcessExpressions(iProjectHandle, gdVisualObject, stExpressionList, visualizationParameters);

        if (!string.IsNullOrEmpty(stVarList))
          this.ProcessVariables(iProjectHandle, gdVisualObject, stVarList, visualizationParameters);

        xmlwriterVarList.WriteStartElement("Program");
        // The returned list strings are not needed here, because the caller already holds them.
        _rpnGenerator.AppendVarList(xmlwriterVarList, this);
        _rpnGenerator.AppendExpressionList(xmlwriterVarList, this);
        xmlwriterVarList.WriteEndElement();
      }
      xmlwriterVarList.Close();

      // When the object is not an IVisualObject, nothing was written and the result is an empty
      // string.
      return outputWriterVarList.ToString();
    }

    /// <summary>
    /// Adds mapping entries from the expression list for each expression.
    /// The handling of local variables is determined and the additional element handled placeholders are set.
    /// </summary>
    /// <param name="iProjectHandle">The handle of the library or the Projects.PrimaryProject.</param>
    /// <param name="gdVisualObject">The globally unique identifier of the visualization.</param>
    /// <param name="stExpressionList">The expression list, lexems are separated by \t (tab) \r\n (new line) </param>
    /// <param name="visualizationParameters">The visualization parameters.</param>
    private void ProcessExpressions(int iProjectHandle, Guid gdVisualObject, string stExpressionList, VisualizationParameters visualizationParameters) {
      // Splitting on both '\r' and '\n' and dropping empty entries lets "\r\n" line ends work.
      // Each line is an expression, optionally followed by a tab and its placeholder text.
      string[] aExpressions = stExpressionList.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

      string stPrevAdditionalElementPlaceholders = null;
      string stCurrAdditionalElementPlaceholders = null;

      for (int iExpression = 0; iExpression < aExpressions.Length; ++iExpression) {
        string[] aElements = aExpressions[iExpression].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // For example, "A+B\tPos,INT" gives expression "A+B" with placeholders "Pos,INT", while a
        // line "A+B" alone clears the placeholders.
        if (1 == aElements.Length)
          stCurrAdditionalElementPlaceholders = null;
        else
          stCurrAdditionalElementPlaceholders = aElements[1];
        this.SetAdditionalElementHandledPlaceholders(visualizationParameters, stCurrAdditionalElementPlaceholders, ref stPrevAdditionalElementPlaceholders);

        ICollection<VisualElem.IXmlSnippet> expressionSnippets = null;
        ICollection<VisualElem.IXmlSnippet> occurrenceSnippets = null;
        // All expressions use source position 0. The snippets are discarded, because the call is
        // only made to register the expression in _rpnGenerator.
        _rpnGenerator.DetermineRPN(aElements[0], visualizationParameters, 0, gdVisualObject, iProjectHandle, out expressionSnippets, out occurrenceSnippets);
      }
    }

    /// <summary>
    /// Adds mapping entries from the var list for each variable.
    /// The handling of local variables is determined and the additional element handled placeholders are set.
    /// </summary>
    /// <param name="iProjectHandle">The handle of the library or the Projects.PrimaryProject.</param>
    /// <param name="gdVisualObject">The globally unique identifier of the visualization.</param>
    /// <param name="stVarList">The variable list, lexems are separated by \t (tab) \r\n (new line)</param>
    /// <param name="visualizationParameters">The visualization parameters.</param>
    private void ProcessVariables(int iProjectHandle, Guid gdVisualObject, string stVarList, VisualizationParameters visualizationParameters) {
      // Each line is expected to have two or three tab-separated fields; the optional third field
      // holds the placeholder text.
      string[] aVars = stVarList.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
      string stPrevAdditionalElementPlaceholders = null;
      string stCurrAdditionalElementPlaceholders = null;

      for (int iVar = 0; iVar < aVars.Length; ++iVar) {
        string[] aElements = aVars[iVar].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // For example, "x\tINT" has no placeholders, while "x\tINT\tPos,INT" sets placeholders
        // "Pos,INT" before the first two fields go to CollectVariable.
        if (2 == aElements.Length)
          stCurrAdditionalElementPlaceholders = null;
        else
          stCurrAdditionalElementPlaceholders = aElements[2];
        this.SetAdditionalElementHandledPlaceholders(visualizationParameters, stCurrAdditionalElementPlaceholders, ref stPrevAdditionalElementPlaceholders);

        _rpnGenerator.CollectVariable(aElements[0], aElements[1]);
      }
    }

    /// <summary>
    /// Sets the additional element handled placeholders.
    /// </summary>
    /// <param name="visualizationParameters">The visualization parameters.</param>
    /// <param name="stCurrAdditionalElementPlaceholders">The placeholders of the current var/expression list entry.</param>
    /// <param name="stPrevAdditionalElementPlaceholders">The placeholders of the previuos var/expression list entry.</param>
    private void SetAdditionalElementHandledPlaceholders(VisualizationParameters visualizationParameters, string stCurrAdditionalElementPlaceholders, ref string stPrevAdditionalElementPlaceholders) {
      // Placeholders are parsed again only when they change between consecutive lines. For
      // example, the sequence null, "P,INT", "P,INT", null creates them once, keeps them for the
      // second line and clears them on the fourth. Two equal consecutive values, or two nulls,
      // leave visualizationParameters untouched.
      if (stPrevAdditionalElementPlaceholders == null && stCurrAdditionalElementPlaceholders != null)
        visualizationParameters.AdditionalElementPlaceholders = ElementHandledPlaceholder.CreateElementHandledPlaceholder(stCurrAdditionalElementPlaceholders);
      else if (stPrevAdditionalElementPlaceholders != null && stCurrAdditionalElementPlaceholders == null)
        visualizationParameters.AdditionalElementPlaceholders = null;
      else if (stPrevAdditionalElementPlaceholders != null && stCurrAdditionalElementPlaceholders != null && !stPrevAdditionalElementPlaceholders.Equals(stCurrAdditionalElementPlaceholders))
        visualizationParameters.AdditionalElementPlaceholders = ElementHandledPlaceholder.CreateElementHandledPlaceholder(stCurrAdditionalElementPlaceholders);

      // The caller's previous value is updated through ref, so the next line is compared against
      // this one.
      stPrevAdditionalElementPlaceholders = stCurrAdditionalElementPlaceholders;
    }

    #endregion

    //--------------------------------------------------------------------------
    #region Protected methods

    /// <summary>
    /// Exports the given assignment as ITypeNode xml representation.
    /// </summary>
    /// <param name="assignment">The assignment which should be exported.</param>
    /// <param name="xmlwriter">The assignment's xml representation.</param>
    private void ExportAssignment(
      VisuGenerated.IAssignment assignment, XmlTextWriter xmlwriter) {
      // Only assignments implementing IAssignment2 can be exported; any other kind only adds an
      // error message and writes nothing.
      if (assignment is VisuGenerated.IAssignment2) {
        VisuGenerated.IAssignment2 ass2 = (VisuGenerated.IAssignment2) assignment;

        string stValue = null;

        // usually assignment is a VisuGenerated.Assignment
        if (assignment.Value != null) {
          // An online variable reference is written by its variable name, not by its object text.
          if (assignment.Value is OnlineExpressionInterpreter.IOnlineVarRefCreateArguments) {
            OnlineExpressionInterpreter.IOnlineVarRefCreateArguments onlineVarRef =
              (OnlineExpressionInterpreter.IOnlineVarRefCreateArguments) assignment.Value;
            stValue = onlineVarRef.GetVariableName();
          }
          else {
            // InvariantInfo keeps numbers culture-independent, for example 1.5 stays "1.5" and is
            // never written as "1,5". Every "&&" is then collapsed to "&", so "A&&B" becomes
            // "A&B".
            stValue = string.Format(NumberFormatInfo.InvariantInfo, "{0}", assignment.Value);
            stValue = stValue.Replace("&&", "&");
          }
        }
        // empty constants should occur only to tell the control something about an unset but allowed binding
        if (!string.IsNullOrEmpty(stValue)) {
          // Update assignments are written as IPointerTypeNode; all others are written as
          // IBasicTypeNode.
          string stTypeNode = "IBasicTypeNode";
          if (assignment is VisuGenerated.IUpdateAssignment)
            stTypeNode = "IPointerTypeNode";

          xmlwriter.WriteStartElement("ITypeNode");
          xmlwriter.WriteAttributeString("Id", XmlConvert.ToString(assignment.Id));
          VisuGenerated.IAssignment3 ass3 = assignment as VisuGenerated.IAssignment3;
          if (ass3 != null) {
            // A Path attribute is written only for the table paths listed in s_tableCompletePaths;
            // every other node is identified by Id alone.
            if (ass3.CompletePath != null && s_tableCompletePaths.ContainsKey(ass3.CompletePath))
              xmlwriter.WriteAttributeString("Path", ass3.CompletePath);
            if (!string.IsNullOrEmpty(ass3.ExactType))
              xmlwriter.WriteAttributeString("ExactType", ass3.ExactType);
          }

          // When expressions are allowed, the value is compiled by the RPNGenerator, and its
          // snippets become the node's content. The Type attribute is left out when the IEC type
          // has no Java mapping.
          if (ass2.ExpressionAllowed) {
            xmlwriter.WriteAttributeString("TypeNode", stTypeNode);
            string stIecType = ass2.Type;
            string stJavaType = this.GetJavaTypeForIECType(stIecType, _gdApplication);
            if (!string.IsNullOrEmpty(stJavaType))
              xmlwriter.WriteAttributeString("Type", stJavaType);

            ICollection<VisualElem.IXmlSnippet> expressionSnippets = null;
            ICollection<VisualElem.IXmlSnippet> occurrenceSnippets = null;
            _rpnGenerator.DetermineRPN(stValue, _visualizationParameters, ass2.SourcePosition, _gdVisualObject, _iProjectHandle, out expressionSnippets, out occurrenceSnippets);
            foreach (VisualElem.IXmlSnippet snippet in expressionSnippets) {
              snippet.AppendXmlSnippet(xmlwriter);
            }
          }
          else if (assignment.Value is XmlSnippetProvider.IXmlSnippetProvider) {
            // The provider writes its attributes before its content, because an XmlWriter accepts
            // attributes only before any child content of the element.
            XmlSnippetProvider.IXmlSnippetProvider snippetProvider = (XmlSnippetProvider.IXmlSnippetProvider) assignment.Value;
            snippetProvider.AppendXmlAttributes(xmlwriter);
            snippetProvider.AppendXmlSnippet(xmlwriter);
          }
          else {
            // A literal value gets its Type from the runtime type of Value, for example an Int32
            // gives "int". An online var ref that reaches this branch gets its class's full type
            // name as Type.
            xmlwriter.WriteAttributeString("TypeNode", stTypeNode);
            xmlwriter.WriteAttributeString("Value", stValue);
            xmlwriter.WriteAttributeString("Type", GetJavaTypeForCSharpType(assignment.Value));
          }

          xmlwriter.WriteEndElement();
        }
      }
      else {
        this.AddError(Strings.WebVisu_NoIAssignment2_Error);
      }
    }

    /// <summary>
    /// Exports the configuration for the given visualization element.
    /// </summary>
    /// <param name="visualElem">The visualization element.</param>
    /// <param name="configurationContainingNode">The type node containing the configuration for the visualization element.</param>
    /// <param name="typeNodeCollector">The type node collector.</param>
    /// <param name="iTopLevelPosition">The position of the top level visualization element in its visualization element list.</param>
    /// <param name="xmlwriter">The Xml writer.</param>
    /// <param name="bDetermineAdditionalElementPlaceholders">True, if the additional element placeholders should be determined; otherwise false.</param>
    /// <param name="stOwningElementName">The name of the visu element that owns this visuelem (aka parentelement)</param>
    private void Export(
      VisualElem.IVisualElem visualElem,
      VisualElem.ITypeNode configurationContainingNode,
      VuGen.ITypeNodeCollector3 typeNodeCollector,
      int iTopLevelPosition,
      XmlTextWriter xmlwriter,
      bool bDetermineAdditionalElementPlaceholders,
      string stOwningElementName) {
      // The IVisualElem8 view supplies the Id, the nested elements and the sub-elements further
      // down.
      VisualElem.IVisualElem8 visualElem8 = visualElem as VisualElem.IVisualElem8;

      xmlwriter.WriteStartElement("IVisualElem");

      // Top-level and nested elements get fresh placeholders. Sub-elements are exported with false
      // and keep the placeholders their parent set.
      if (bDetermineAdditionalElementPlaceholders)
        _visualizationParameters.AdditionalElementPlaceholders =
          this.DetermineAdditionalElementPlaceholders(visualElem, _gdVisualObject);

      xmlwriter.WriteElementString("TypeName", visualElem.TypeName);
      xmlwriter.WriteElementString("ElementName", visualElem.ElementName);
      xmlwriter.WriteElementString("Identification", visualElem.Identification.ToString());
      xmlwriter.WriteElementString("InstanceName", visualElem.InstanceName);
      xmlwriter.WriteElementString("Id", XmlConvert.ToString(visualElem8.Id));

      // The table check uses the ElementName, and it drives both the FirstRowIndex node and the
      // template mapping for sub-elements.
      bool bIsTable = "Table".Equals(visualElem.ElementName);

      VisualElem.ITypeNodeTree descriptionTree = visualElem.DescriptionTree;
      VisuGenerated.IAssignment[] assignments = null;
      VisuGenerated.IUpdateAssignment[] updateAssignments = null;
      // Without a containing node, assignments come from the element's own description tree. A
      // table template sub-element instead reads its assignments from the template node and then
      // gets its Ids adjusted by AdjustCRCId.
      if (configurationContainingNode == null) {
        typeNodeCollector.CollectAssignments(descriptionTree, iTopLevelPosition, out assignments, out updateAssignments, this);
      }
      else {
        //expanded position needs accurate determination; otherwise the replacing numbers are missing in rpn translation
        typeNodeCollector.CollectAssignments(configurationContainingNode, iTopLevelPosition, out assignments, out updateAssignments);

        AdjustCRCId(assignments);
        AdjustCRCId(updateAssignments);
      }

      // The ITypeNodeTree block, including the table, trace, alarm and dynamic array handling
      // inside it, runs only when the element has at least one assignment or update assignment.
      if ((assignments != null && 0 < assignments.Length) ||
        (updateAssignments != null && 0 < updateAssignments.Length)) {
        xmlwriter.WriteStartElement("ITypeNodeTree");
        if (assignments != null && 0 < assignments.Length) {
          // The table records the Ids already written so that the column-count default below is
          // added only if no assignment supplied it.
          Hashtable tabAlreadyGeneratedIDs = new Hashtable();

          foreach (VuGen.IAssignment assignment in assignments) {
            ExportAssignment(assignment, xmlwriter);

            try {
              // Hashtable.Add throws on a duplicate key. The empty catch lets an Id that repeats
              // be written again without stopping the export.
              tabAlreadyGeneratedIDs.Add(assignment.Id, null);
            }
            catch {

            }

          }

          // This applies to sub-elements whose owner is named "Table". If none of their
          // assignments carried s_ColumnCountID, a node with that Id and the string value "%s" is
          // added.
          if ("Table".Equals(stOwningElementName)) {
            const long s_ColumnCountID = 390574330;
            if (!tabAlreadyGeneratedIDs.ContainsKey(s_ColumnCountID)) {
              xmlwriter.WriteStartElement("ITypeNode");
              xmlwriter.WriteAttributeString("Id", XmlConvert.ToString(s_ColumnCountID));
              xmlwriter.WriteAttributeString("TypeNode", "IBasicTypeNode");
              xmlwriter.WriteAttributeString("Value", "%s");
              xmlwriter.WriteAttributeString("Type", "String");
              xmlwriter.WriteEndElement();
            }
          }
        }

        if (bIsTable) {
          // FirstRowIndex does not exist in DescriptionTree, but is needed for the Plugin
          s_tableComplexElementDelegate.Initialize(visualElem);
          // FirstRowIndex is read from the element member with default 0. Its Id is the CRC of
          // "m_iFirstRowIndex" as computed by the table delegate.
          int nFirstRowIndex = s_tableComplexElementDelegate.GetVisualElemMemberIntValue("FirstRowIndex", 0);
          long nFirstRowIndexID = s_tableComplexElementDelegate.CalculateCRCId("m_iFirstRowIndex");
          xmlwriter.WriteStartElement("ITypeNode");
          xmlwriter.WriteAttributeString("Id", XmlConvert.ToString(nFirstRowIndexID));

          // no other description tree info available then the id to store the configuration value

          xmlwriter.WriteAttributeString("Path", "FirstRowIndex");
          xmlwriter.WriteAttributeString("TypeNode", "IBasicTypeNode");
          xmlwriter.WriteAttributeString("Value", XmlConvert.ToString(nFirstRowIndex));
          xmlwriter.WriteAttributeString("Type", "short");
          xmlwriter.WriteEndElement();
        }

        if ("Trace".Equals(visualElem.ElementName)) {
          // A trace element writes its trace object's Guid as a node with Id "0". A TraceExporter
          // is also queued, which adds the trace variables and the trace XML after the element
          // walk.
          VisualElem.IVisualElemMember memberTrace = visualElem.GetVisualElemMember("Trace");
          if (memberTrace != null && memberTrace.Value != null && memberTrace.Value is VisualElem.INameGuidObject) {
            VisualElem.INameGuidObject traceObject = (VisualElem.INameGuidObject)memberTrace.Value;
            xmlwriter.WriteStartElement("ITypeNode");
            xmlwriter.WriteAttributeString("Id", "0");
            xmlwriter.WriteAttributeString("Path", "ITraceObject");
            xmlwriter.WriteAttributeString("TypeNode", "IBasicTypeNode");
            xmlwriter.WriteAttributeString("Value", traceObject.Guid.ToString());
            xmlwriter.WriteAttributeString("Type", "INameGuidObject");
            xmlwriter.WriteEndElement(); // ITypeNode
            _traceExporter.Add(new TraceExporter(traceObject, _iProjectHandle));
          }
        }
        else if ("AlarmTable".Equals(visualElem.ElementName) || "AlarmBanner".Equals(visualElem.ElementName)) {
          // Alarm tables and banners are collected so that their variables can be added to the var
          // list after all elements are exported.
          AlarmElementsCollector.AddVisualElem(visualElem);
        }

        // handle dynamic arrays
        bool bIsArray = false;
        // An element counts as a dynamic array if any top-level node of its description tree has a
        // CreateArrayInfo attribute.
        foreach (var node in descriptionTree.TypeNodes) {
          if (node.Attributes.HasAttribute("CreateArrayInfo"))
            bIsArray = true;
        }
        if (bIsArray && visualElem is VisualElem.IVisualElem5) {
          bool bHandlingOK = true;

          VisualElem.IVisualElem5 visuElem5 = (VisualElem.IVisualElem5)visualElem;

          int iStartIndex = 0;
          int iEndIndex = 0;

          // The start index, end index and base name are each required; if one is absent, the
          // steps after it are skipped and no array entries are registered.
          VisualElem.IVisualElemMember memberStart = visuElem5.GetVisualElemMember("m_DataArrayType.iStartIndex");
          bHandlingOK = bHandlingOK && (memberStart != null);
          if (bHandlingOK) {
            iStartIndex = (int)memberStart.Value;
          }

          VisualElem.IVisualElemMember memberEnd = visuElem5.GetVisualElemMember("m_DataArrayType.iEndIndex");
          bHandlingOK = bHandlingOK && (memberEnd != null);
          if (bHandlingOK) {
            iEndIndex = (int)memberEnd.Value;
          }

          VisualElem.IVisualElemMember memberBase = visuElem5.GetVisualElemMember("m_DataArrayVarName");
          bHandlingOK = bHandlingOK && (memberBase != null);
          if (bHandlingOK) {
            // Every index from start to end inclusive is registered, so start 2, end 4 and base
            // "arr" give "arr[2]", "arr[3]" and "arr[4]". A start above the end registers nothing.
            for (int iIndex = iStartIndex; iIndex <= iEndIndex; ++iIndex) {
              _rpnGenerator.GetRPN(memberBase.Value + "[" + iIndex + "]", 0, _gdVisualObject, _iProjectHandle);
            }
          }
        }

        // Update assignments come last in ITypeNodeTree and are exported as pointer nodes by
        // ExportAssignment.
        if (updateAssignments != null && 0 < updateAssignments.Length) {
          foreach (VuGen.IAssignment assignment in updateAssignments) {
            ExportAssignment(assignment, xmlwriter);
          }
        }

        xmlwriter.WriteEndElement();
      }

      VisualElem.IVisualFrameInfo frameInfo = visualElem.FrameInformation;
      // Each visualization a frame element can show is listed by name; frames with an empty list
      // write no IVisualFrameInfo.
      if (frameInfo != null && 0 < frameInfo.ContainedVisualizations.Length) {
        xmlwriter.WriteStartElement("IVisualFrameInfo");
        foreach (string stVisuName in frameInfo.ContainedVisualizations) {
          xmlwriter.WriteElementString("Visualization", stVisuName);
        }
        xmlwriter.WriteEndElement();
      }

      VisualElem.IVisualElem[] aNestedElems = visualElem8.NestedElements;
      if (aNestedElems != null && 0 < aNestedElems.Length) {
        xmlwriter.WriteStartElement("NestedElements");
        foreach (VisualElem.IVisualElem element in aNestedElems)
          Export(element, null, typeNodeCollector, iTopLevelPosition, xmlwriter, true, string.Empty);
        xmlwriter.WriteEndElement();
      }

      VisualElem.IVisualElemList subElemList = visualElem8.GetSubElements();
      if (subElemList != null && 0 < subElemList.Count) {
        Dictionary<string, VisualElem.ITypeNode> templateMapping = new Dictionary<string, VisualElem.ITypeNode>();
        // For a table, the Columns member must hold a type node with exactly two children. Each
        // child of its first child is turned into a template node by the delegate and stored by
        // CompletePath. Dictionary.Add throws if two template nodes share a path.
        if (bIsTable) {
          /** 
           * the table may have columns and templates now that may bind something.
           * e.g. a button to a variable.
           * as templates and columns are no visele id that can be used by the plugin, we need to egt thier visu complextype id from this place
           * this is an evil hack - it is quite common to use a reference (actually pointer) to an embedded elem to determine its id...
           * */

          VisualElem.IVisualElemMember columnsMember = visualElem.GetVisualElemMember("Columns");
          VisualElem.ITypeNode columnsNode = columnsMember.Value as VisualElem.ITypeNode;
          if (columnsNode != null) {
            if (2 == columnsNode.ChildCount) {
              //node(0) are the columns, node(1) are the templates
              VisualElem.ITypeNode templateNodeKids = columnsNode.GetChild(0);
              for (int i = 0; i < templateNodeKids.ChildCount; ++i) {
                VisualElem.ITypeNode nodeChildsKid = templateNodeKids.GetChild(i);
                VisualElem.ITypeNode templateChildsKidChild = s_tableComplexElementDelegate.GetTemplateNode(nodeChildsKid);
                //the complete path of the columns childrens template node, is equal to the elementname of the table column/template/field that will be exported
                templateMapping.Add(templateChildsKidChild.CompletePath, templateChildsKidChild);
              }
            }
          }
        }
        xmlwriter.WriteStartElement("SubElements");
        xmlwriter.WriteStartElement("VisualElemList");
        foreach (VisualElem.IVisualElem subElem in subElemList) {
          VisualElem.ITypeNode templateConfigContainer = null;
          // Sub-elements are matched to template nodes by InstanceName. A sub-element with no
          // match gets null and collects assignments from its own description tree.
          templateMapping.TryGetValue(subElem.InstanceName, out templateConfigContainer);
          // The parent's ElementName is passed as owner, which is what triggers the column-count
          // default for the children of a Table.
          Export(subElem, templateConfigContainer, typeNodeCollector, iTopLevelPosition, xmlwriter, false, visualElem.ElementName);
        }
        xmlwriter.WriteEndElement();
        xmlwriter.WriteEndElement();
      }

      VisualElem.IInputConfiguration inputConfiguration = null;
      // An IVisualElem4 builds its input configuration from the description tree; any other
      // element uses its InputConfiguration property.
      if (visualElem is VisualElem.IVisualElem4) {
        inputConfiguration =
          ((VisualElem.IVisualElem4) visualElem).GetInputConfiguration(descriptionTree);
      }
      else {
        inputConfiguration = visualElem.InputConfiguration;
      }

      // InputConfiguration is written when either array is non-null, so two empty arrays still
      // produce an empty element.
      if (inputConfiguration != null &&
        (inputConfiguration.InputEvents != null || inputConfiguration.ComplexInputs != null)) {
        xmlwriter.WriteStartElement("InputConfiguration");

        VisualElem.IInputEvent[] inputEvents = inputConfiguration.InputEvents;
        if (inputEvents != null && 0 < inputEvents.Length) {
          for (int i = 0; i < inputEvents.Length; ++i) {
            xmlwriter.WriteStartElement("IInputEvent");
            xmlwriter.WriteElementString("MethodName", inputEvents[i].MethodName);
            if (inputEvents[i].Actions != null && 0 < inputEvents[i].Actions.Length) {
              for (int j = 0; j < inputEvents[i].Actions.Length; ++j) {
                // Only IInputAction3 actions can write their own configuration. Other actions are
                // skipped, and their event gets a MethodName but no IInputAction.
                if (inputEvents[i].Actions[j] is VisualElem.IInputAction3) {
                  VisualElem.IInputAction3 action3 = (VisualElem.IInputAction3) inputEvents[i].Actions[j];
                  xmlwriter.WriteStartElement("IInputAction");
                  // The Name attribute is the action's runtime class name, without namespace.
                  xmlwriter.WriteAttributeString("Name", action3.GetType().Name);
                  action3.AppendConfigurationXmlSnippet(visualElem, this, xmlwriter);
                  xmlwriter.WriteEndElement();
                }
              }
            }
            xmlwriter.WriteEndElement();
          }
        }

        VisualElem.IComplexInput[] complexInputs = inputConfiguration.ComplexInputs;
        if (complexInputs != null && 0 < complexInputs.Length) {
          for (int i = 0; i < complexInputs.Length; ++i) {
            xmlwriter.WriteStartElement("IComplexInput");
            xmlwriter.WriteElementString("ImplementationName", complexInputs[i].ImplementationName);
            // Complex inputs reuse the same collector and top-level position. Only their plain
            // assignments are written, and a non-null empty array still writes an empty
            // ITypeNodeTree.
            typeNodeCollector.CollectAssignments(complexInputs[i].DescriptionTree, iTopLevelPosition, out assignments, out updateAssignments, this);
            if (assignments != null) {
              xmlwriter.WriteStartElement("ITypeNodeTree");
              for (int j = 0; j < assignments.Length; ++j) {
                ExportAssignment(assignments[j], xmlwriter);
              }
              xmlwriter.WriteEndElement();
            }
            xmlwriter.WriteEndElement();
          }
        }
        xmlwriter.WriteEndElement();
      }

      // This closes the IVisualElem element opened at the start, after frame info, nested and
      // sub-elements and input configuration.
      xmlwriter.WriteEndElement();
    }

    private Alarms.AlarmElementsCollector AlarmElementsCollector {
      get {
        // The collector is created on first access with the _gdApplication and _iProjectHandle
        // current at that time, and later dumps reuse the same instance.
        if(_alarmElementsCollector == null) {
          _alarmElementsCollector = new PELTELOR.ElreVia.VisualObject.WebVisualization.Alarms.AlarmElementsCollector(_gdApplication, _iProjectHandle, this);
        }
        return _alarmElementsCollector;
      }
    }

    /// <summary>
    /// Adjust the IDs (CRC ID). This adjustment manages elements that are in "configuration containing nodes" of complex types (e.g. BOOTSTRAP)
    /// </summary>
    /// <param name="assignments">The assignments.</param>
    private void AdjustCRCId(VuGen.IAssignment[] assignments) {
      // Assignments read from a template node have paths such as
      // "Columns[0].Template.Button.Text". The part after the first "].Template.", here
      // "Button.Text", is hashed again to give the Id the instance uses. A path where the marker
      // is absent or sits at index 0 keeps its Id.
      if (assignments != null) {
        int templateSubstringLength = TEMPLATE_SUBSTRING.Length;
        for (int i = 0; i < assignments.Length; ++i) {
          int firstPartIndex = assignments[i].CompletePath.IndexOf(TEMPLATE_SUBSTRING);
          if (0 < firstPartIndex) {
            string restString = assignments[i].CompletePath.Substring(firstPartIndex + templateSubstringLength);
            assignments[i].Id = s_tableComplexElementDelegate.CalculateCRCId(restString);
          }
        }
      }
    }

    /// <summary>
    /// The placeholders are cached per element TypeName, ignoring case. A type without the
    /// attribute caches null, so the repository is asked only once per type.
    /// </summary>
    private ElementHandledPlaceholder[] DetermineAdditionalElementPlaceholders(VisualElem.IVisualElem visualElem, Guid gdApplication) {
      ElementHandledPlaceholder[] aElementPlaceholders = null;
      string stVisuElemName = visualElem.TypeName;

      if (!_additionalElementPlaceholders.TryGetValue(stVisuElemName, out aElementPlaceholders)) {
        VisualElemRepository.IVisualElementIdentification5 installedVisualElement =
          _visualElementRepository.FindInstalledElement(stVisuElemName) as VisualElemRepository.IVisualElementIdentification5;

        if (installedVisualElement != null &&
          installedVisualElement.HasAttribute(XmlGenerator.ATTRIBUTE_ADDITIONAL_PLACEHOLDER)) {
          string stAttributeValue = installedVisualElement.GetAttributeValue(XmlGenerator.ATTRIBUTE_ADDITIONAL_PLACEHOLDER);

          // The attribute value has the form "Name,TYPE;Name2,TYPE2". For example
          // "Pos,INT;Flag,BOOL" gives two placeholders, Pos of INT and Flag of BOOL.
          string[] aAdditionalPlaceHolders = stAttributeValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
          int iNumberOfAdditionalElementPlaceholders = aAdditionalPlaceHolders.Length;
          aElementPlaceholders = new ElementHandledPlaceholder[iNumberOfAdditionalElementPlaceholders];
          for (int i = 0; i < iNumberOfAdditionalElementPlaceholders; ++i) {
            string[] aPlaceHolder = aAdditionalPlaceHolders[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // An entry without exactly two comma-separated parts adds a warning and leaves its
            // array slot null. An unknown IEC type only adds a warning, and the placeholder is
            // still created.
            if (2 == aPlaceHolder.Length) {
              string stName = aPlaceHolder[0];
              string stIECType = aPlaceHolder[1];

              string stJavaType = this.GetJavaTypeForIECType(stIECType, gdApplication);
              if (stJavaType == null) {
                string stWarning = string.Format(Strings.WebVisu_InvalidAdditionalPlaceholderType_Warning, XmlGenerator.ATTRIBUTE_ADDITIONAL_PLACEHOLDER, stVisuElemName, aPlaceHolder[1]);
                this.AddWarning(stWarning);
              }

              aElementPlaceholders[i] = new ElementHandledPlaceholder(stName, stIECType);
            }
            else {
              string stWarning = string.Format(Strings.WebVisu_InvalidAdditionalPlaceholderValue_Warning, XmlGenerator.ATTRIBUTE_ADDITIONAL_PLACEHOLDER, stVisuElemName, stAttributeValue);
              this.AddWarning(stWarning);
            }
          }
        }
        _additionalElementPlaceholders.Add(stVisuElemName, aElementPlaceholders);
      }
      return aElementPlaceholders;
    }

    #endregion

    //--------------------------------------------------------------------------
    #region IWebVisualizationXmlGenerator Members

    /// <summary>
    /// Gets the globally unique identifier of the online application.
    /// </summary>
    public Guid OnlineApplication {
      get { return _gdApplication; }
    }

    /// <summary>
    /// The expression is compiled with the current _rpnGenerator and parameters at source position
    /// 0. Only the expression snippets are returned, so this needs a dump that has already created
    /// the generator.
    /// </summary>
    public ICollection<VisualElem.IXmlSnippet> GetRPN(string stExpression) {
      ICollection<VisualElem.IXmlSnippet> expressionSnippets = null;
      ICollection<VisualElem.IXmlSnippet> occurrenceSnippets = null;
      _rpnGenerator.DetermineRPN(stExpression, _visualizationParameters, 0, _gdVisualObject, _iProjectHandle, out expressionSnippets, out occurrenceSnippets);
      return expressionSnippets;
    }

    public void AddError(string stMsg) {
      // Errors carry no object or position, so they are stored under MessageCategory without a
      // source location.
      WebVisuMessage message = new WebVisuMessage(stMsg, PELTELOR.ElreVia.Core.Messages.Severity.Error, Guid.Empty, 0, 0);
      SystemInstances.MessageStorage.AddMessage(MessageCategory, message);
    }

    public void AddWarning(string stMsg) {
      AddWarning(stMsg, Guid.Empty, 0, 0);
    }

    public void AddWarning(string stMsg, Guid gdObject, int nProjectHandle, long lPos) {
      // Warnings may point to an object, project and position. The short overload passes
      // Guid.Empty and zeros.
      WebVisuMessage message = new WebVisuMessage(stMsg, PELTELOR.ElreVia.Core.Messages.Severity.Warning, gdObject, nProjectHandle, lPos);
      SystemInstances.MessageStorage.AddMessage(MessageCategory, message);
    }

    /// <summary>
    /// determines the iec-type of the expression's result value. 
    /// </summary>
    /// <param name="stExpression">the iec expression whose result value type is requested</param>
    /// <returns>null, if no IVisualisationIECParameterAccess3 was determined during xml generation process.</returns>
    public LangModel.ICompiledType DetermineResultType(string stExpression) {
      LangModel.ICompiledType compiledType = null;
      // Both parts come from the second GetXmlDump. When either is absent, the result is null.
      if (_visualisationIECParameterAccess3 != null && _onlineVarRefCreateArgumentsFactory != null) {
        VuGen.IVisualisationParameters3 visuParams = _visualisationIECParameterAccess3.VisualisationParameters;
        OnlineExpressionInterpreter.IOnlineVarRefCreateArguments onlineVariableRef = _onlineVarRefCreateArgumentsFactory.CreateInstance(stExpression);

        bool bReplacedVisuLocal = false;
        onlineVariableRef = visuParams.ReplaceVisuLocalVariables(onlineVariableRef, out bReplacedVisuLocal);
        // A type is worked out only when at least one visu-local variable was replaced. An
        // expression without one returns null even if it is otherwise valid.
        if (bReplacedVisuLocal) {
          // The expression interpreter is fetched as a system instance by its interface's full
          // name and must implement IOnlineExpressionInterpreter2.
          OnlineExpressionInterpreter.IOnlineExpressionInterpreter2 onlineExpressionInterpreter =
            (OnlineExpressionInterpreter.IOnlineExpressionInterpreter2)
            Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(OnlineExpressionInterpreter.IOnlineExpressionInterpreter).FullName);
          stExpression = onlineVariableRef.GetVariableName();
          OnlineExpressionInterpreter.OnlineExpressionException onlineParsingError = null;
          OnlineExpressionInterpreter.IOnlineExpression onlineExpression =
            onlineExpressionInterpreter.Parse(
            _gdApplication,
            stExpression,
            LangModel.TypeClass.Any,
            _visualisationIECParameterAccess3 as OnlineExpressionInterpreter.IOnlineVarRefProvider2,
            out onlineParsingError);
          // A parse error, or an expression without a type, leaves the result null.
          if (onlineParsingError == null && onlineExpression.Expression != null && onlineExpression.Expression.Type != null) {
            compiledType = onlineExpression.Expression.Type;
          }
        }
      }
      return compiledType;
    }

    /// <summary>
    /// If there is an atomic/complex expression in e.g. [Variable1 - Marker[Variable2+1] + 1],
    /// we search this atomic/complex expression in the visuelement structure, to replace Template by the instance structure. 
    /// e.g. if Variable2 is used then take __index__ instead of Template.
    /// If the expression is not found, then normalize just this expression, use this normalized expression to generate the variable, and use this variable instead.
    /// </summary>
    /// <param name="stVariable">the variable/expression to normalize</param>
    /// <returns>the normalized variable/expression</returns>
    public string AddNormalizedComplexVariable(string stVariable) {
      ICollection<VisualElem.IXmlSnippet> expressionSnippets = null;
      ICollection<VisualElem.IXmlSnippet> occurrenceSnippets = null;
      _rpnGenerator.DetermineRPN(stVariable, _visualizationParameters, 0, _gdVisualObject, _iProjectHandle, out expressionSnippets, out occurrenceSnippets);
      // The occurrence snippets are copied to an array so that the first ElementStringSnippet can
      // be found by index.
      VisualElem.IXmlSnippet[] occurrenceSnippetArray = new VisualElem.IXmlSnippet[occurrenceSnippets.Count];
      occurrenceSnippets.CopyTo(occurrenceSnippetArray, 0);

      bool bFoundElementStringSnippet = false;
      int i = 0;
      while (!bFoundElementStringSnippet && i < occurrenceSnippetArray.Length) {
        if (occurrenceSnippetArray[i] is Xml.ElementStringSnippet)
          bFoundElementStringSnippet = true;
        else
          ++i;
      }
      // If an ElementStringSnippet is found, its Value is normalized instead of the input;
      // otherwise the input itself is normalized.
      if (bFoundElementStringSnippet) {
        Xml.ElementStringSnippet elementSnippet = (Xml.ElementStringSnippet) occurrenceSnippetArray[i];
        return NormalizeComplexVariableExpression(elementSnippet.Value);
      }
      else {
        return NormalizeComplexVariableExpression(stVariable);
      }
    }

    /// <summary>
    /// Normalizes the complex variable expression.
    /// </summary>
    /// <param name="stVariable">The variable to be normalized.</param>
    /// <returns>the normalized expression</returns>
    internal static string NormalizeComplexVariableExpression(string stVariable) {
      // __INDEX__ is wrapped in quotes so the scanner reads it as a string literal, and the
      // expression is printed again through its parsed form. The quotes are then removed, so
      // "a[__INDEX__]" keeps __INDEX__ while the rest gets the parser's spelling. Only the
      // upper-case spelling is treated this way.
      stVariable = stVariable.Replace("__INDEX__", "'__INDEX__'");
      LangModel.IScanner stringscanner = SystemInstances.LanguageModelMgr.CreateScanner(stVariable, false, false, false, false);
      LangModel.IParser2 stringparser = SystemInstances.LanguageModelMgr.CreateParser(stringscanner) as LangModel.IParser2;
      LangModel.IExpression expr = stringparser.ParseExpression();
      stVariable = expr.ToString();
      stVariable = stVariable.Replace("'__INDEX__'", "__INDEX__");
      return stVariable;
    }
    #endregion //IWebVisualizationXmlGenerator Members

    //--------------------------------------------------------------------------
    #region GetJavaType


    /// <summary>
    /// Determines the <i>java type</i> of the base type of the given enumeration <c>iecType</c>.
    /// </summary>
    /// <param name="stIecType">The name of the iecType, which shall be converted.</param>
    /// <param name="gdApplication">The guid of the application.</param>
    /// <returns>
    /// Returns the <i>java</i> type name of the enumeration's base type,
    /// null, if <c>iecType</c> is no enumeration or its base type has no mapping.
    /// </returns>
    private string GetJavaEnumType(
      string stIecType, Guid gdApplication) {
      // The type name is parsed as an expression and looked up in the application's global scope.
      // The result is null unless there is exactly one signature with the LocalVarType_IsAnonymous
      // flag whose first local has a typed initial value.
      string stJavaType = null;
      LangModel.IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stIecType, false, false, false, false);
      LangModel.IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as LangModel.IParser2;
      LangModel.IExpression expr = parser.ParseExpression();
      LangModel.ICompileContext compilecontext = SystemInstances.LanguageModelMgr.GetCompileContext(gdApplication);
      LangModel.IScope2 globscope = compilecontext.CreateGlobalIScope() as LangModel.IScope2;
      if (globscope == null) {
        this.AddError(Strings.WebVisu_NoIScope2_Error);
      }
      else {
        LangModel.ISignature[] sigarr = globscope.FindSignature(expr);
        if (sigarr != null && 1 == sigarr.Length && sigarr[0].GetFlag(LangModel.SignatureFlag.LocalVarType_IsAnonymous) && sigarr[0].Locals != null && 0 < sigarr[0].Locals.Length
          && (sigarr[0].Locals[0].Initial != null) && (sigarr[0].Locals[0].Initial.Type != null)) {
          string stValueType = sigarr[0].Locals[0].Initial.Type.ToString() as string;
          // The initial value's type name is mapped through the IEC table, so an initial value of
          // type INT gives "short". An unmapped base type leaves the result null.
          s_javaTypesForIECTypes.TryGetValue(stValueType, out stJavaType);
        }
      }
      return stJavaType;
    }

    /// <summary>
    /// Determines the <i>java type</i> for the given <i>CSharp</i> <c>iecType</c>.
    /// If the <c>iecType</c> is <c>BOOL</c>, then it will be converted to <c>boolean</c>, otherwise the <c>iecType</c> does not change.
    /// </summary>
    /// <param name="stIecType">The name of the iecType, which shall be converted.</param>
    /// <param name="gdApplication">The guid of the application.</param>
    /// <returns>
    /// Returns the converted <i>java</i> value type name for the given <i>CSharp</i>  
    /// Null, if the reading of SearchOrderEntires failed.
    /// </returns>
    public string GetJavaTypeForIECType(
      string stIecType, Guid gdApplication) {
      // The table lookup ignores case, so "int" and "INT" both give "short". "STRING(80)" or
      // "WSTRING(10)" give "String", and that prefix check is case-sensitive. Any other name falls
      // back to the enum lookup and may return null.
      string stJavaType = null;
      if (!s_javaTypesForIECTypes.TryGetValue(stIecType, out stJavaType)) {
        if (stIecType.StartsWith("STRING(") || stIecType.StartsWith("WSTRING("))
          stJavaType = "String";
        else {
          stJavaType = this.GetJavaEnumType(stIecType, gdApplication);
        }
      }
      return stJavaType;
    }



    #endregion

    //--------------------------------------------------------------------------
    #region Members

    /// <summary>
    /// the message category.
    /// </summary>
    private static Messages.IMessageCategory s_MessageCategory = null;

    /// <summary>
    /// the visual interface service.
    /// </summary>
    private static IVisualInterfaceService s_visualInterfaceService = (IVisualInterfaceService) Components.ComponentManager.Singleton.CreateInstance(Guids.VisualInterfaceVariableService);

    /// <summary>
    /// the table complex element delegate.
    /// </summary>
    private static VisualElem.ITableComplexElementDelegate s_tableComplexElementDelegate = (VisualElem.ITableComplexElementDelegate) Components.ComponentManager.Singleton.CreateInstance(Guids.TableComplexElemDelegate);

    /// <summary>
    /// Dictionary saving java types for csharp types.
    /// </summary>
    private static Dictionary<string, string> s_javaTypesForCSharpTypes = new Dictionary<string, string>();

    /// <summary>
    /// Dictionary saving java types for iec types.
    /// </summary>
    private static Dictionary<string, string> s_javaTypesForIECTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Dictionary saving all path's that point to a table's inner arrays.
    /// </summary>
    private static Dictionary<string, object> s_tableCompletePaths = new Dictionary<string, object>();

    /// <summary>
    /// the i project handle.
    /// </summary>
    private int _iProjectHandle;

    /// <summary>
    /// the gd visual object.
    /// </summary>
    private Guid _gdVisualObject;

    /// <summary>
    /// the gd application.
    /// </summary>
    private Guid _gdApplication;

    /// <summary>
    /// This field is set during the second GetXmlDump and read by DetermineResultType.
    /// </summary>
    VuGen.IVisualisationIECParameterAccess3 _visualisationIECParameterAccess3;

    /// <summary>
    /// The parameters of the current visualization, shared with the RPNGenerator and changed by the
    /// placeholder logic during Export.
    /// </summary>
    VisualizationParameters _visualizationParameters;

    OnlineExpressionInterpreter.IOnlineVarRefCreateArgumentsFactory _onlineVarRefCreateArgumentsFactory;

    VisualElemRepository.IVisualElementRepository _visualElementRepository =
      (VisualElemRepository.IVisualElementRepository) Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(VisualElemRepository.IVisualElementRepository).FullName);

    /// <summary>
    /// This cache belongs to the instance, so placeholders found for one dump are reused by later
    /// dumps of the same generator.
    /// </summary>
    Dictionary<string, ElementHandledPlaceholder[]> _additionalElementPlaceholders = new Dictionary<string, ElementHandledPlaceholder[]>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The list is filled by Export for each trace element and cleared at the start of every full
    /// dump.
    /// </summary>
    List<TraceExporter> _traceExporter = new List<TraceExporter>();

    RPNGenerator _rpnGenerator;


    Alarms.AlarmElementsCollector _alarmElementsCollector;

    // the attribute, that can be used to define additional element handled placeholders
    internal const string ATTRIBUTE_ADDITIONAL_PLACEHOLDER = "AdditionalPlaceholder";

    // the substring that should be removed during handling complexvar paths
    private const string TEMPLATE_SUBSTRING = "].Template.";

    #endregion //members

    //--------------------------------------------------------------------------
    #region Construction


    /// <summary>
    /// Initializes static members.
    /// </summary>
    static XmlGenerator() {

      // C# => Java
      s_javaTypesForCSharpTypes.Add("System.String", "String");
      // Unsigned types map to the next wider signed Java type where one exists, so UInt16 gives
      // "int" and UInt32 gives "long". UInt64 also gives "long".
      s_javaTypesForCSharpTypes.Add("System.Int16", "short");
      s_javaTypesForCSharpTypes.Add("System.Int32", "int");
      s_javaTypesForCSharpTypes.Add("System.Int64", "long");
      s_javaTypesForCSharpTypes.Add("System.UInt16", "int");
      s_javaTypesForCSharpTypes.Add("System.UInt32", "long");
      s_javaTypesForCSharpTypes.Add("System.UInt64", "long");
      s_javaTypesForCSharpTypes.Add("System.Boolean", "boolean");
      s_javaTypesForCSharpTypes.Add("System.Single", "float");
      s_javaTypesForCSharpTypes.Add("System.Double", "double");
      s_javaTypesForCSharpTypes.Add("System.Char[]", "char[]");

      // IEC => Java
      s_javaTypesForIECTypes.Add("BYTE", "short");
      // As with the C# table, unsigned IEC types are widened, so BYTE gives "short" and WORD gives
      // "int". All date and time types map to "long".
      s_javaTypesForIECTypes.Add("WORD", "int");
      s_javaTypesForIECTypes.Add("DWORD", "long");
      s_javaTypesForIECTypes.Add("LWORD", "long");
      s_javaTypesForIECTypes.Add("SINT", "byte");
      s_javaTypesForIECTypes.Add("USINT", "short");
      s_javaTypesForIECTypes.Add("INT", "short");
      s_javaTypesForIECTypes.Add("UINT", "int");
      s_javaTypesForIECTypes.Add("DINT", "int");
      s_javaTypesForIECTypes.Add("UDINT", "long");
      s_javaTypesForIECTypes.Add("LINT", "long");
      s_javaTypesForIECTypes.Add("ULINT", "long");
      s_javaTypesForIECTypes.Add("REAL", "float");
      s_javaTypesForIECTypes.Add("LREAL", "double");
      s_javaTypesForIECTypes.Add("DATE", "long");
      s_javaTypesForIECTypes.Add("TIME", "long");
      s_javaTypesForIECTypes.Add("LTIME", "long");
      s_javaTypesForIECTypes.Add("TOD", "long");
      s_javaTypesForIECTypes.Add("TIME_OF_DAY", "long");
      s_javaTypesForIECTypes.Add("DT", "long");
      s_javaTypesForIECTypes.Add("DATE_AND_TIME", "long");
      s_javaTypesForIECTypes.Add("BOOL", "boolean");
      s_javaTypesForIECTypes.Add("STRING", "String");
      s_javaTypesForIECTypes.Add("WSTRING", "String");

      // Complex Table related Exceptions
      //find it here, b/c the webserver is in charge of table construction
      s_tableCompletePaths.Add("Columns.iColumnCount", null);
      // These paths are the only table paths that ExportAssignment writes as a Path attribute.
      s_tableCompletePaths.Add("Columns.Column", null);
      s_tableCompletePaths.Add("RowHeight", null);
      s_tableCompletePaths.Add("m_StaticPosition.iHeight", null);
      s_tableCompletePaths.Add("ShowColumnHeader", null);
      s_tableCompletePaths.Add("FirstRowIndex", null);
    }

    #endregion

    /// <summary>
    /// Writes the optional StyleInformation block for the first GetXmlDump. The constructor
    /// resolves the style name once and reports unknown names; WriteStyleTagIfNecessary then writes
    /// one StyleEntry per exportable entry. Each entry gets a type name from GetStyleEntryType and
    /// a value string from GetStyleEntryValue.
    /// </summary>
    sealed class StyleXmlWriter
    {
      public StyleXmlWriter(XmlWriter writer, XmlGenerator xmlgenerator, string stVisualizationStyle)
      {
        System.Diagnostics.Debug.Assert(writer != null, "writer != null");
        System.Diagnostics.Debug.Assert(xmlgenerator != null, "xmlgenerator != null");

        _writer = writer;

        // A null style name means no style at all. A name that the repository does not know adds a
        // warning, and both cases leave _style null so nothing is written.
        if (stVisualizationStyle != null)
        {
          _style = Common.VisualStylesRepository.FindStyle(stVisualizationStyle);

          if (_style == null)
          {
            VisualSourcePosition pos = new VisualSourcePosition();
            pos.IsVisuManagerGeneralPosition = true;
            pos.VisuManagerGeneralPosition = (ushort)VisualSourcePosition.VisuManagerPositionEnum.StyleProperty;

            Objects.IMetaObjectStub stub = Utilities.FindAccordingVisualManagerStub(xmlgenerator._iProjectHandle, xmlgenerator._gdApplication);
            // The warning points to the visual manager's general StyleProperty position. If no
            // manager stub is found, Guid.Empty and project 0 are used.
            xmlgenerator.AddWarning(String.Format(Strings.VisualStyleNotInstalled, stVisualizationStyle), stub == null ? System.Guid.Empty : stub.ObjectGuid, stub == null ? 0 : stub.ProjectHandle, pos.Position);
          }
        }
      }

      public void WriteStyleTagIfNecessary()
      {
        // StyleInformation is written only for a found style, and one StyleEntry per entry that
        // passes the type filter.
        if (_style != null)
        {
          _writer.WriteStartElement("StyleInformation");

          foreach (VisualStyles.IVisualizationStyleEntry entry in _style.StyleEntries)
          {
            WriteStyleEntry(entry);
          }

          _writer.WriteEndElement();
        }
      }

      private void WriteStyleEntry(VisualStyles.IVisualizationStyleEntry entry)
      {
        System.Diagnostics.Debug.Assert(entry != null, "entry != null");

        // Entries whose type is not one of the five handled types are skipped before any element
        // is started.
        if (!IsStyleEntryTypeToExport(entry.Type))
        { // ignore types for color scheme that are not supported by JAVA HMI
          return;
        }

        _writer.WriteStartElement("StyleEntry");

        _writer.WriteAttributeString("name", entry.Key);
        _writer.WriteAttributeString("type", GetStyleEntryType(entry.Type));

        string stStyleEntry = this.GetStyleEntryValue(entry);

        _writer.WriteString(stStyleEntry);

        _writer.WriteEndElement();
      }

      private string GetStyleEntryValue(VisualStyles.IVisualizationStyleEntry entry)
      {
        System.Diagnostics.Debug.Assert(entry != null, "entry != null");

        switch (entry.Type)
        {
          case VisualStyles.VisualizationStyleEntryType.Color:
            // The ARGB value is printed as unsigned upper-case hex without leading zeros, so
            // opaque red gives "0xFFFF0000" and fully transparent black gives "0x0".
            return string.Format("0x{0:X}", (uint)((Color)entry.Value).ToArgb());
          case VisualStyles.VisualizationStyleEntryType.DInt:
            // DInt and UDInt values are printed as plain decimal integers.
            return ((int)entry.Value).ToString();
          case VisualStyles.VisualizationStyleEntryType.Font:
            return GetFormattedFont((VisualStyles.IVisualizationStyleFont)entry.Value);
          case VisualStyles.VisualizationStyleEntryType.String:
            return (string)entry.Value;
          case VisualStyles.VisualizationStyleEntryType.UDInt:
            return ((uint)entry.Value).ToString();
          default:
            System.Diagnostics.Debug.Fail("Unsupported type of styleentry");
            throw new InvalidOperationException("Unsupported type of styleentry: " + entry.Type.ToString());
        }
      }

      private string GetFormattedFont(VisualStyles.IVisualizationStyleFont font)
      {
        // A font becomes "Name|Size|Style", with the style as the integer that ConvertFontStyle
        // returns. The size is formatted with the current culture, so a fractional size may use a
        // comma.
        return String.Format("{0}|{1}|{2}",
          font.Name,
          font.Size,
          (int)Utilities.ConvertFontStyle(font.Style));
      }

      private string GetStyleEntryType(VisualStyles.VisualizationStyleEntryType type)
      {
        // The type names are written in lower case, and each matches a case in GetStyleEntryValue.
        switch (type)
        {
          case VisualStyles.VisualizationStyleEntryType.Color:
            return "color";
          case VisualStyles.VisualizationStyleEntryType.DInt:
            return "dint";
          case VisualStyles.VisualizationStyleEntryType.Font:
            return "font";
          case VisualStyles.VisualizationStyleEntryType.String:
            return "string";
          case VisualStyles.VisualizationStyleEntryType.UDInt:
            return "udint";
          default:
            System.Diagnostics.Debug.Fail("Unsupported type of styleentry");
            throw new InvalidOperationException("Unsupported type of styleentry: " + type.ToString());
        }
      }

      private bool IsStyleEntryTypeToExport(VisualStyles.VisualizationStyleEntryType type)
      {
        // The same five types are handled by both switches, so their default branches are not
        // reached from WriteStyleEntry.
        return type == VisualStyles.VisualizationStyleEntryType.Color ||
               type == VisualStyles.VisualizationStyleEntryType.DInt ||
               type == VisualStyles.VisualizationStyleEntryType.Font ||
               type == VisualStyles.VisualizationStyleEntryType.String ||
               type == VisualStyles.VisualizationStyleEntryType.UDInt;
      }

      /// <summary>
      /// The writer belongs to the outer generator's document; this class only appends to it and
      /// never closes it.
      /// </summary>
      private XmlWriter _writer;
      private VisualStyles.IVisualizationStyle _style;
    }
  }
}
