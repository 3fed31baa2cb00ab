/*
 * Routes a device-description stream to the plugin converter that can read it, and builds the
 * combined file-dialog filter for that routing converter. Two static tables map file extensions
 * and XML root names or text values to converter type GUIDs. The first constructor fills them from
 * built-in entries and then from every registered plugin. Import first picks a converter by
 * extension. If the extension resolves to this class itself, it picks one by scanning the XML
 * instead. The chosen converter is then created, and every later call on this object is forwarded
 * to it.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
  /// <summary>
  /// Dispatcher converter: it only converts by delegating, so Import must run before
  /// DeviceDescriptionCount, GetDeviceDescription, CleanUp or Messages give a delegate's results.
  /// </summary>
  [TypeGuid("{4E7AFD9F-3DE8-4B38-B484-35762D0CCB97}")]
  public class AllDeviceDescriptionConverter : IDeviceDescriptionConverter2, IDeviceDescriptionConverterMessages, IFileDescriptionConverter
  {
    /// <summary>
    /// Set only by a successful lookup in Import; until then the count is 0, GetDeviceDescription
    /// returns an empty string and CleanUp does nothing.
    /// </summary>
    IDeviceDescriptionConverter       _converter;
    /// <summary>
    /// Holds only the unknown-file error written by Import; it is returned by Messages only while
    /// the delegate does not expose its own messages.
    /// </summary>
    List<ConverterMessage>            _liMessages = new List<ConverterMessage>();

    // Categorize file extensions as Xml or non-Xml attached with converter guid.
    // The data comes from other converters, which are retrieved by their Factory.
    internal static LDictionary<string, Guid> _liFileConverters = new LDictionary<string, Guid>();
    /// <summary>
    /// Shared by all instances and filled once; keys are matched against element names and text
    /// values in Import.
    /// </summary>
    internal static LDictionary<string, Guid> _liXmlConverters = new LDictionary<string, Guid>();

    public AllDeviceDescriptionConverter()
    {
      // Only the first constructor to see an empty table fills it; later instances reuse it.
      // Built-in entries go in first, so a plugin that lists the same root element overwrites
      // them.
      if (AllDeviceDescriptionConverter._liXmlConverters.Count == 0)
      {
        // Those file types need special treatments.
        AllDeviceDescriptionConverter._liXmlConverters["DeviceDescription"] = new Guid("{134D9BB0-6272-43d5-B377-D47899D6A0AB}");
        AllDeviceDescriptionConverter._liXmlConverters["EtherCATInfo"]      = new Guid("{C4AFD144-43DA-4046-8C57-EDD48E9BE8ED}");
        AllDeviceDescriptionConverter._liXmlConverters["EtherCATModule"]    = new Guid("{C4AFD144-43DA-4046-8C57-EDD48E9BE8ED}");
        AllDeviceDescriptionConverter._liXmlConverters["Device"]            = new Guid("{4847EC7B-9354-4187-A77C-C5E839BC8F38}");
        AllDeviceDescriptionConverter._liXmlConverters["PROFINET Device Profile"] = new Guid("{32AF40AC-EB08-4906-8A88-550476259782}");
        AllDeviceDescriptionConverter._liXmlConverters["IO-Link Device Profile"] = new Guid("{59A66A7A-BB9D-404A-A587-63B66DBEC605}");
        AllDeviceDescriptionConverter._liXmlConverters["IO Device Profile"] = new Guid("{59A66A7A-BB9D-404A-A587-63B66DBEC605}");
        
				// Read XML handler GUIDs from all registered XML converter plugins
				foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
					typeof(IXmlDescriptionConverter).FullName, null))
				{
					// A plugin that fails to instantiate or enumerate its root elements is skipped
					// silently, and the remaining plugins are still read.
					try
					{
						IXmlDescriptionConverter xml = (IXmlDescriptionConverter)ComponentManager.Singleton.CreateInstance(guid);
						foreach (string rootElement in xml.XmlRootElements)
              AllDeviceDescriptionConverter._liXmlConverters[rootElement] = guid;
					}
					catch {}
				}
      }

      if (AllDeviceDescriptionConverter._liFileConverters.Count == 0)
      {
        // Keys are lower-case extensions with a dot, matched as prefixes in Import; for example,
        // ".gsd" starts with ".gs" and so reaches the ".gs" converter.
        AllDeviceDescriptionConverter._liFileConverters[".eds"] = new Guid("{9D85D9DF-EDB2-4e13-A1B2-09E24D558CBB}");
        AllDeviceDescriptionConverter._liFileConverters[".dcf"] = new Guid("{9D85D9DF-EDB2-4e13-A1B2-09E24D558CBB}");
        AllDeviceDescriptionConverter._liFileConverters[".gs"] = new Guid("{C250D992-E487-4b8d-9B38-1CC94C504684}");

				// Read file extension converting GUIDs from all registered converter plugins               
				foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
					typeof(IFileDescriptionConverter).FullName, null))
        {
          try
          {
            IFileDescriptionConverter file =
              (IFileDescriptionConverter)ComponentManager.Singleton.CreateInstance(guid);
            foreach (string ext in file.FileExtensions)
              AllDeviceDescriptionConverter._liFileConverters[ext] = guid;
          }
          catch { }
        }
      }
    }

    #region IDeviceDescriptionConverter Members

    public bool Import(Stream stream, string stStreamName)
    {
      return Import(stream, stStreamName, null);
    }

    #endregion

    #region IDeviceDescriptionConverter2 Members

    /// <summary>
    /// Import picks the delegate converter, creates it, rewinds the stream and forwards the import
    /// to it. It returns false with an error message when no converter matches.
    /// </summary>
    public bool Import(Stream stream, string stStreamName, DeviceConverterNotificationHandler handler)
    {
      Guid converterGuid = Guid.Empty;

      // Categorize by simple matching of filename extension.
      string stExtension = Path.GetExtension(stStreamName).ToLowerInvariant();
      // The first key that prefixes the extension wins. A name without an extension gives "",
      // which matches no key, so converterGuid stays empty.
      foreach (KeyValuePair<string, Guid> pair in _liFileConverters)
      {
        if (stExtension.StartsWith(pair.Key))
        {
          converterGuid = pair.Value;
          break;
        }
      }

      // Try to categorize by root element stored in XML file.
      if (converterGuid == ((TypeGuidAttribute) GetType().
        GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid)
      {
        // This class returns ".xml" from FileExtensions, so when it is itself a registered
        // file-converter plugin, ".xml" maps to its own GUID. The GUID is cleared so that only the
        // XML content decides.
        converterGuid = Guid.Empty;

        // Don't use any validating features of XmlReader.
        // The file doesn't have to provide appropriated schemas in various versions.
        XmlTextReader reader = new XmlTextReader(stream);
        // With no resolver, referenced DTDs or external entities are not fetched while sniffing.
        reader.XmlResolver = null;
        reader.Read();
        // The scan ends at the first end tag or at end of input, so only content before the first
        // closing tag is examined. For example, a declaration is skipped, then a root element
        // named DeviceDescription matches at once.
        while (!(XmlNodeType.EndElement == reader.NodeType || XmlNodeType.None == reader.NodeType))
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              // On a miss, TryGetValue leaves converterGuid empty and the reader advances; on a
              // hit, the check below exits the loop.
              if (!_liXmlConverters.TryGetValue(reader.Name, out converterGuid))
                reader.Read();
              break;

            // Text content is matched as well, so an element whose text equals a key also selects
            // that converter.
            case XmlNodeType.Text:
              if (!_liXmlConverters.TryGetValue(reader.Value, out converterGuid))
                reader.Read();
              break;

            case XmlNodeType.Attribute:
            default:
              // Declarations, whitespace, comments and other node types are skipped without
              // lookup.
              reader.Skip();
              break;
          }

          if (Guid.Empty != converterGuid)
            break;
        }
      }

      if (Guid.Empty != converterGuid)
      {
        _converter = (IDeviceDescriptionConverter)ComponentManager.Singleton.CreateInstance(converterGuid);
        // Reset the stream's position, since the root element search may have read from it.
        stream.Position = 0;
        // The handler is forwarded only when one was given and the delegate supports the handler
        // overload; otherwise the plain Import is used.
        if (_converter is IDeviceDescriptionConverter2 && handler != null)
          return ((IDeviceDescriptionConverter2)_converter).Import(stream, stStreamName, handler);
        else
          return _converter.Import(stream, stStreamName);
      }

      // No extension or XML match: the error goes to the local list, and Messages returns it
      // because no delegate was created.
      _liMessages.Add(new ConverterMessage(DeviceDescriptionMessageSeverity.Error,
        Strings.ErrorUnknownFile, String.Empty));
      return false;
    }

    public void CleanUp()
    {
      // Delegates that do not support IDeviceDescriptionConverter2 have nothing to clean up here.
      if (_converter != null && _converter is IDeviceDescriptionConverter2)
        ((IDeviceDescriptionConverter2)_converter).CleanUp();
    }

    #endregion

    #region IDeviceDescriptionConverter Members

    public int DeviceDescriptionCount
    {
      get
      {
        if (_converter != null) 
          return _converter.DeviceDescriptionCount;
        return 0;
      }
    }

    public string GetDeviceDescription(int nIndex, Stream stream)
    {
      if (_converter != null)
        return _converter.GetDeviceDescription(nIndex, stream);

      return String.Empty;
    }

    #endregion

    #region IDeviceDescriptionConverterMessages Members

    public List<ConverterMessage> Messages
    {
      get
      {
        // A delegate's own message list replaces the local one, so the unknown-file error is
        // visible only when no delegate exists.
        if (_converter is IDeviceDescriptionConverterMessages)
          return ((IDeviceDescriptionConverterMessages)_converter).Messages;
        return _liMessages;
      }
    }

    #endregion

    #region IFileDescriptionConverter Members

    public string[] FileExtensions
    {
      // This entry is what lets the plugin scan in the constructor map ".xml" back to this class.
      get { return new string[] { ".xml" }; }
    }

    #endregion
  }


  [TypeGuid("{C633F245-876F-45E8-AAB4-3FBD994C08B8}")]
  public class AllDeviceDescriptionConverterFactory : IDeviceDescriptionConverterFactory
  {
    public static readonly string XMLFILEEXTENSION = "xml";

    /// <summary>
    /// Built once in the constructor; FileFilter returns it unchanged.
    /// </summary>
    private string _stFilter = string.Empty;

    public AllDeviceDescriptionConverterFactory()
    {
      // Starts the combined pattern with "*.xml"; the other factories' patterns are appended with
      // ';'.
      string xmlFilter = "*." + XMLFILEEXTENSION;
      // Get file filters from other converters.
      

      foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(
        typeof(IDeviceDescriptionConverterFactory).FullName, null))
      {
        try
        {
          // Skip this converter factory
          if (guid == ((TypeGuidAttribute)GetType().
            GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid) continue;
          IDeviceDescriptionConverterFactory fac = (IDeviceDescriptionConverterFactory)
            ComponentManager.Singleton.CreateInstance(guid);
          // Only the pattern of each factory's first description/pattern pair is used. For
          // example, "EDS (*.eds)|*.eds" turns "*.xml" into "*.xml;*.eds".
          string[] strarrFilter = fac.FileFilter.Split('|');
          // Patterns mentioning xml, or already present as a substring of the combined pattern,
          // are not appended again, which avoids duplicates.
          if (strarrFilter.Length >= 2 && !strarrFilter[1].ToLowerInvariant().Contains(XMLFILEEXTENSION) &&
            !xmlFilter.Contains(strarrFilter[1]))
            xmlFilter += ";" + strarrFilter[1];
        }
        catch {}
      }
      // The combined pattern is passed as both format arguments of the localized filter text.
      _stFilter = String.Format(Strings.AllDeviceDescriptionConverter_Filter, xmlFilter, xmlFilter);
    }

    #region IDeviceDescriptionConverterFactory Members

    public string Name
    {
      get { return Strings.AllDeviceDescriptionConverter_Name; }
    }

    public IDeviceDescriptionConverter Create()
    {
      return new AllDeviceDescriptionConverter();
    }

    public string FileFilter
    {
      get { return _stFilter; }
    }

#endregion
  }
}
