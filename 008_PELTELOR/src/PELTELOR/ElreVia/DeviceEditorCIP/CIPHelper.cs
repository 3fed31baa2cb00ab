/*
 * Moves user parameters between a device connector's host parameter set and CIPParameter lists,
 * with helpers for sections, conversions and CIP paths. SectionHelper finds a parameter section by
 * name or adds one. CIPHelper converts IEC-style array strings to and from byte or bool arrays,
 * splits CSV lines, matches parameters, replaces bracketed names in CIP paths with EDS defaults,
 * and asks a device for its bus task cycle time. CIPDeviceBase opens the connector's EDS file when
 * constructed. Its read method rebuilds a list from three ids per index, and its write method
 * stores a list back, removing surplus slots and recreating entries that changed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	#region Helper classes for tools 
	
  public class SectionHelper
  {
    /// <summary>
    /// Linear search by exact, case-sensitive Name that returns the first match. It returns null
    /// when no section matches or the array is empty.
    /// </summary>
    static IParameterSection2 FindSection( IParameterSection2[] sections, string stName )
    {
      foreach ( IParameterSection2 section in sections )
      {
        if ( section.Name == stName )
          return section;
      }
      return null;
    }
	
    /// <summary>
    /// With subsection null, the search and the add work on the top level of param; otherwise they
    /// work among subsection's children. A section is added only when none matches and the set has
    /// a string table, so the result can be null and callers must check it.
    /// </summary>
    public static IParameterSection2 GetOrCreateSection( IParameterSet2 param, IParameterSection2 subsection, string stName, 
                                                    string stDescription )
    {
      IParameterSection2 foundSection = null;
      IParameterSection2[] sections;

      if ( subsection == null ) 
      {
        // The top-level array is converted element by element with an explicit cast, so any
        // element that doesn't implement IParameterSection2 throws InvalidCastException here.
        sections = Array.ConvertAll(param.GetTopLevelSections(), s => (IParameterSection2)s);
      }
      else
      {
        sections = subsection.SubSections;
      }

      foundSection = FindSection( sections, stName );
      
      if ( foundSection == null && param.StringTable != null )
      {
        IStringTable stringTable = param.StringTable;
        
        if ( subsection == null )
        {
          foundSection = (IParameterSection2)param.AddParameterSection( stringTable.CreateStringRef("", "", stName), 
                                  stringTable.CreateStringRef("", "", stDescription), -1 );
        }
        else
        {
          foundSection = subsection.AddSubSection( stringTable.CreateStringRef("", "", stName), 
                                  stringTable.CreateStringRef("", "", stDescription), -1 );
        }
      }
      
      return foundSection;
    }
  }
	#endregion

	#region Some CIP helper methods
	
  public abstract class CIPHelper
  {
    // get the base cycle time of the device to calculate the correct connection cycle multipliers
    internal static long GetBusTaskCycleTime( IDeviceObject2 device )
    {
      // The device is queried only when it implements IGenericInterfaceExtensionProvider and
      // reports the GetBusTaskCycleTime function. Every other device gets 0, the same value
      // returned for an unknown cycle time.
      if ( device is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)device).IsFunctionAvailable("GetBusTaskCycleTime") )
      {
        XmlDocument xmlInput = new XmlDocument();
        // The request is an XML document with an empty Input root. The reply's root text is parsed
        // with XmlConvert.ToInt32, so non-numeric or out-of-range text throws out of this method.
        xmlInput.AppendChild( xmlInput.CreateElement ("Input") );

        XmlDocument xmlTaskInfo = ((IGenericInterfaceExtensionProvider)device).CallFunction("GetBusTaskCycleTime", xmlInput);
        long lCycletime = XmlConvert.ToInt32((xmlTaskInfo.DocumentElement).InnerText);
        
        if ( lCycletime == -1 )
          return 0; // unknown cycletime
        return lCycletime;
      }
      return 0;
    }
	
    // some converter functions
    public static byte[] ConvertStringToArray( string stValue, int iNumber )
    {
      // Parses text such as "[10,0,0,1]" into exactly iNumber bytes. The brackets are removed, the
      // text is split at commas, each item goes through the IEC converter, and Convert.ToByte
      // narrows the result. Spaces are not removed, so items reach the converter as written.
      byte[] byAddress = null;

      IConverterFromIEC convFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

      stValue = stValue.Replace( "[","" ).Replace("]","" );
	  string[] stNumbers = stValue.Split( new char[] { ',' }) ;
      object oValue = null;
      TypeClass tcType = default(TypeClass); 
      
      // If the item count differs, no parsing happens; for example, "[1,2,3]" with iNumber 4
      // returns null. An item outside 0..255, or any conversion that throws, also returns null,
      // because the catch discards the partly filled array.
      if ( stNumbers.Length == iNumber )
      {
        byAddress = new byte[ iNumber ];
        int iIndex = 0;
        try
        {
          foreach ( string stInt in stNumbers )
          {
            convFromIEC.GetInteger( stInt, ref oValue, ref tcType );
            byAddress[iIndex] = Convert.ToByte(oValue);
            iIndex++;
          }
        }
        catch{ byAddress = null; }
      }
      return byAddress;
    }

    /// <summary>
    /// Writes each byte with the IEC converter in hexadecimal mode and joins the results with
    /// commas inside brackets. An empty array gives "[]", and a null array throws at Length.
    /// </summary>
    public static string ConvertArrayToString( byte[] byAddress )
    {
      string stReturn = "[";
      
      IConverterToIEC convToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal); 
      
      for ( int i=0; i < byAddress.Length; i++ )
      {
        stReturn += convToIEC.GetInteger( byAddress[i], TypeClass.Byte );
        if ( i < (byAddress.Length-1) )
          stReturn += ",";
      }

      stReturn += "]";
      return stReturn;
    }

    /// <summary>
    /// Removes the brackets and every space, splits at commas, and parses each item with
    /// bool.TryParse, which ignores case. Parsing stops at the first bad item, but the array keeps
    /// the full item count: "[true, x, true]" gives {true, false, false}. An empty string yields
    /// one false entry; a null string is caught and returns null.
    /// </summary>
    public static bool[] ConvertStringToArray( string stValue )
    {
      bool[] bArray = null;
      string [] splittedValues = null;
      int iNumber = 0;

      try
      {
        stValue = stValue.Replace( "[","" ).Replace("]","" ).Replace( " ","");
	      splittedValues = stValue.Split( new char[] { ',' }) ;
        bArray = new bool[splittedValues.Length];

        foreach( string strBool in splittedValues )
        {
          if ( !bool.TryParse ( strBool, out bArray[iNumber] ) )
            break;
          iNumber += 1;
        }
      }
      catch
      {}

      return bArray;
    }
    
    // split CSV lines into fields taking quotes into account (field may include comma within quotes)
    public static string[] SplitLine( string stLine )
    {
      // lookbehind assertion is necessary because ", '2' "dp' ... " contains ","
      string stPattern = "(?<=(?>(?:^|,)\"(?:[^\"]|\"\"|\\\\\")*?\"))," // lookbehind a fields containing complete set of opening/closing quotes preceeded by start or comma; stops at first comma behind complete field
                         + "|"
                         + "(?<!(?>(?:^|,)\"(?:[^\"]|\"\"|\\\\\")*?\"))" // lookbehind shouldn't be a fields containing complete set of opening/closing quotes preceeded by start or comma
                         + ",(?!(?:[^\"]|\"\"|\\\\\")*\"(?:,|$))" ; // look forward if there is no complete set of closing/opening quotes following comma
      // Every group in the pattern is non-capturing, so Regex.Split returns only the fields, with
      // their quote characters kept. If no comma qualifies, it returns a single-element array. For
      // example, a,"b,c",d splits into a, "b,c" and d, because the comma inside the quotes is
      // followed by text, a quote and a comma.
      var trimmer = new System.Text.RegularExpressions.Regex(
        stPattern,
        System.Text.RegularExpressions.RegexOptions.IgnoreCase 
        | System.Text.RegularExpressions.RegexOptions.Multiline 
        | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace
        );
      return trimmer.Split( stLine );
    }
	
    /// <summary>
    /// A parameter counts as present only when both its LinkPath equals an entry's and its name
    /// matches exactly. param.LinkPath is dereferenced for each entry, so it must not be null when
    /// the list is non-empty.
    /// </summary>
    public static bool IsParameterInList( List<CIPParameter> parameterconfiglist, CIPParameter param )
    {
      foreach ( CIPParameter cipparam in parameterconfiglist )
      {
        if ( param.LinkPath.Equals( cipparam.LinkPath ) && cipparam.stParameterName == param.stParameterName )
          return true;
      }
      return false;
    }
	
    /// <summary>
    /// Replaces each [Name] in stCIPPath with the default value of the EDS parameter Name. A
    /// default starting with "16#" is copied without that prefix. A decimal default that fits a
    /// byte becomes two uppercase hex digits. An unknown name or any other default drops the
    /// placeholder. For example, "20 04 [Asm]" with Asm default 100 becomes "20 04 64".
    /// </summary>
    public static bool ResolvePlaceholders( ref string stCIPPath, CIPEDSFile edsFile )
    {
      string stMerge = string.Empty;
      string stTemp = stCIPPath;
      
      int index = stTemp.IndexOf( '[', 0 );
      if ( index < 0 )
        return true;
        
      try
      {
        // Each pass appends the text before '[', cuts the remainder up to and including the '[',
        // reads the name up to ']', and cuts again past the ']'. Placeholders are therefore
        // resolved left to right in a single sweep.
        while ( index >= 0 )
        {
          string stConstName = string.Empty;
          stMerge += stTemp.Substring( 0, index );
          stTemp = stTemp.Remove( 0, index+1 );
          index = stTemp.IndexOf( ']', 0 );
          // A '[' with no later ']' leaves index at -1, so Substring throws. The catch then
          // returns false and leaves stCIPPath unchanged; a null edsFile ends the same way.
          stConstName = stTemp.Substring( 0, index );
          CIPParameter resolveParam = edsFile.GetParam( stConstName );

          if ( resolveParam != null && !string.IsNullOrEmpty(resolveParam.stDefault) )
          {
            if ( resolveParam.stDefault.StartsWith( "16#" ) )
            {
              stMerge += resolveParam.stDefault.Substring(3);
            }
            else 
            {
              byte byResolveValue = 0;
              if ( byte.TryParse( resolveParam.stDefault, out byResolveValue ) )
                stMerge += string.Format( "{0:X02}", byResolveValue );
            }
          }

          stTemp = stTemp.Remove( 0, index + 1 );
          index = stTemp.IndexOf( '[', 0 );
        }
        // The text after the last placeholder is appended before the merged string replaces the
        // ref argument.
        stMerge += stTemp;
     }
     catch 
     {
      return false;
     } // don't resolve the placeholders
   
     stCIPPath = stMerge;
     return true;
    }
  }
	#endregion

	#region EnumType definition
	
/// <summary>
/// Holds a ushort enum value together with its text; stEnumString starts empty rather than null.
/// </summary>
public class EnumType
{
   public EnumType()
   {}
   public ushort usEnumValue;
   public string stEnumString = string.Empty;
}
	#endregion
	
	#region CIPDeviceBase definition
	
  public class CIPDeviceBase
  {
	  #region constructor
    /// <summary>
    /// Creates the EDS file wrapper from the connector immediately. When no EDS file exists, the
    /// device is marked generic, and nothing in the class changes that flag afterwards.
    /// </summary>
    public CIPDeviceBase( PELTELOR.ElreVia.DeviceObject.IConnector con )
    {
      _con = con;
      _EDSFile = new CIPEDSFile(_con);
      if ( !_EDSFile.HasEDSFile )
        _bGenericDevice = true;
    }
		#endregion
		
		#region fields
    IConnector _con = null;
    bool _bGenericDevice = false;
    /// <summary>
    /// Only derived classes can set this protected field; otherwise it stays CIP_TYPE_UNDEFINED.
    /// </summary>
    protected CIPDeviceType _deviceType = CIPDeviceType.CIP_TYPE_UNDEFINED; 
    CIPEDSFile _EDSFile = null;
		#endregion
		
		#region read only properties
    public bool IsGenericDevice
    {
      get{ return _bGenericDevice; }
    }
    
    public CIPDeviceType DeviceType
    {
      get{ return _deviceType; }
    }
    
    public CIPEDSFile EDSFile
    {
      get{ return _EDSFile; }
    }
	#endregion

	#region methods
    // read all user parameters from the config
    public List<CIPParameter> ReadAllUserParameterFromConfig( IConnector con, bool bLoadAll )
    {
      // Parameters are read from the con argument, but they are completed with data from the EDS
      // file of the connector given to the constructor. A null connector, or a missing or
      // non-numeric count, yields an empty list.
      List<CIPParameter> datalist = new List<CIPParameter>();
      if ( con != null )
      {
        string stModules = string.Empty;
        uint uiNumberOfParameters = 0;
        datalist.Clear();

        if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_NUMBEROFPARAMETERS) )
        {
          stModules = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_NUMBEROFPARAMETERS).Value;
          uint.TryParse(stModules, out uiNumberOfParameters);
        }

        // Index i reads the ids base + i from the value, path and settings blocks. An entry is
        // added only when its settings parameter exists and has sub-elements, and then only if it
        // is writable or bLoadAll is set.
        for ( int i=0; i < uiNumberOfParameters; i++ )
        {
          CIPParameter param = new CIPParameter();
          param.LinkPath = new EPath( EPath.EPathType.PACKED );
          if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERVALUE + i) )
          {
            IParameter valParam = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERVALUE + i);
            if ( valParam != null )
            {
              param.stValue = valParam.Value;
              param.stDatatype = valParam.GetTypeString();
              // A value parameter with read access marks the entry read-only, which drops it from
              // the result unless bLoadAll is set.
              if ( valParam.GetAccessRight(false) == AccessRight.read )
                param.bReadOnly = true;
            }
          }

          if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERPATH + i) )
          {
            IParameter pathParam = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERPATH + i);
            if ( pathParam != null )
            {
              param.LinkPath.SetEPath(pathParam.Value, true);
            }
          }

          if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i) )
          {
            IParameter paramsetting = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i);
            if ( paramsetting != null && paramsetting.HasSubElements )
            {
              if ( paramsetting.SubElements.Contains(CIPConstants.CIP_PARAMETER_SIZE) )
              {
                stModules = paramsetting.SubElements[CIPConstants.CIP_PARAMETER_SIZE].Value;
                // A failed TryParse writes 0, so unparsable Size or Line text yields 0. The
                // boolean flags are true only for "true" in any letter case.
                byte.TryParse(stModules, out param.byDataSize);
              }
              if ( paramsetting.SubElements.Contains(CIPConstants.CIP_PARAMETER_JUMPTOLINE) )
              {
                stModules = paramsetting.SubElements[CIPConstants.CIP_PARAMETER_JUMPTOLINE].Value;
                param.bJumpLineWhenError = (string.Compare(stModules, "true", true ) == 0);
              }
              if ( paramsetting.SubElements.Contains(CIPConstants.CIP_PARAMETER_ABORTIFERROR) )
              {
                stModules = paramsetting.SubElements[CIPConstants.CIP_PARAMETER_ABORTIFERROR].Value;
                param.bAbortWhenError = (string.Compare(stModules, "true", true ) == 0);
              }
              if ( paramsetting.SubElements.Contains(CIPConstants.CIP_PARAMETER_LINE) )
              {
                stModules = paramsetting.SubElements[CIPConstants.CIP_PARAMETER_LINE].Value;
                uint.TryParse(stModules, out param.uiJumpLine);
              }
              
              // The name and comment come from the section that holds the settings parameter; the
              // save method creates that section for each parameter with those texts.
              param.stComment = paramsetting.Section.Description;
              param.stParameterName = paramsetting.Section.Name;
              
              // Any EDS parameter whose link path or name matches overwrites the EDS-side data and
              // the path. The loop doesn't stop at a match, so the last match wins.
              foreach ( CIPParameter cipparam in _EDSFile.GetAllParameters )
              {
                if ( cipparam.LinkPath != null && param.LinkPath != null )
                {
                  if ( cipparam.LinkPath.Equals(param.LinkPath) || cipparam.stParameterName == param.stParameterName )
                  {
                    param.CloneOnlyEDSData(cipparam);
                    param.LinkPath.Clone(cipparam.LinkPath);
                  }
                }
              }
              if (bLoadAll || !param.bReadOnly )
                datalist.Add( param );
            }
          }
        }
      }
      return datalist;
    }

    // write the changes in the parameter list to ElreVia
    public void SaveAllUserParameterToConfig( IConnector con, List<CIPParameter> configparamlist )
    {
      // Writes the list so that entry i owns ids base + i in the three parameter blocks, each
      // inside its own sub-section of the "Device parameters" section. The stored count, if
      // present, is replaced first, surplus slots from a longer earlier list are removed, and then
      // each entry is reused or recreated.
      if ( con != null )
      {
        IParameterSet2 param = null;
        IStringTable stTable = null;
        IParameterSection2 parentSection = null;

        // If the host parameter set isn't an IParameterSet2, the cast throws InvalidCastException,
        // which is swallowed here and leaves param null.
        try
        {
          param = (IParameterSet2)con.HostParameterSet;
          stTable = param.StringTable;
        }
        catch{}

        if ( param != null )
        {
          parentSection = SectionHelper.GetOrCreateSection( param, null, CIPConstants.ETHERNETIP_PARAMETER_SECTION_DESCRIPTION, string.Empty );
          if ( parentSection == null )
          {
            return;
          }
        }
        
        IStringRef stName;
        IStringRef stDescription;
        
        int iItems = 0;
        
        if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_NUMBEROFPARAMETERS) )
        {
          string stModules = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_NUMBEROFPARAMETERS).Value;
          int.TryParse(stModules, out iItems);
          // The old count is read before it is overwritten, so iItems holds how many slots the
          // previous save left.
          con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_NUMBEROFPARAMETERS).Value = configparamlist.Count.ToString();
        }

        if ( iItems > configparamlist.Count )
        {
          // For example, 5 stored slots and a 3-entry list remove indexes 3 and 4. For each, the
          // settings, value and path ids are removed, plus the sub-section that held the settings
          // parameter.
          for ( int i = configparamlist.Count; i < iItems; i++ )
          {
            IParameterSection section = null;
            IParameter paramsetting = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i);
            if ( paramsetting != null )
              section = paramsetting.Section;
              
            con.HostParameterSet.RemoveParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i);
            con.HostParameterSet.RemoveParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERVALUE+ i);
            con.HostParameterSet.RemoveParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERPATH + i);
          
            if ( section != null )
              parentSection.RemoveSubSection(section);
          }
        }

        for ( int i=0; i < configparamlist.Count; i++ )
        {
          CIPParameter dataSelected = configparamlist[i];

          IParameter val = null;
          IParameter actPath = null;
          IParameter settingParam = null;
          IParameterSection paramSection = null;

          uint uiPathSize = 0;
          string stPath = string.Empty;
          bool bSectionChanged = false;
          
          // GetIECArray returns the path as text and puts its byte length in uiPathSize. That
          // length sizes the path array type and is stored as PathSize.
          stPath = configparamlist[i].LinkPath.GetIECArray( out uiPathSize );
          
          if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i) )
          {
            settingParam = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i);
            paramSection = settingParam.Section;
            // param.Section is attached to parameter param and may have been used somewhere else
            if ( paramSection != null ) 
              if ( paramSection.Name != dataSelected.stParameterName || paramSection.Description != dataSelected.stComment )
              {
                // A changed name or comment removes the settings parameter and sets
                // bSectionChanged. That flag also forces the value parameter and the old
                // sub-section to be rebuilt below.
                param.RemoveParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i);
                settingParam = null;
                bSectionChanged = true;
              }
          }

          // use "value"
          if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERVALUE + i) )
          {
            val = con.HostParameterSet.GetParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERVALUE + i);
            bool bReadonly = val.GetAccessRight(false) == AccessRight.read;
            // The value parameter is kept only when its type string and read-only state still
            // match and the section is unchanged. Otherwise it is removed and recreated, and the
            // list's stValue is written in either case.
            if ( val.GetTypeString() != configparamlist[i].stDatatype || bReadonly != configparamlist[i].bReadOnly || bSectionChanged )
            {
              param.RemoveParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERVALUE + i);
              val = null;
            }
          }

          // use the "path"
          if ( con.HostParameterSet.Contains((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERPATH + i) )
          {
            // The path parameter is always removed and recreated, because its array type depends
            // on the current path length.
            param.RemoveParameter((int)CIPConstants.ETHERNETIP_FIRSTPARAMETERPATH + i);
            actPath = null;
          }
            
          // && binds tighter than ||, so the old sub-section is removed when all three parameters
          // are gone or when the section changed.
          if ( settingParam == null && val == null && actPath == null || bSectionChanged )
          {
            if ( paramSection != null )
            {
              parentSection.RemoveSubSection(paramSection);
              paramSection = null;
            }
          }
          
          if ( paramSection == null )
          {
            stName = stTable.CreateStringRef("", "", configparamlist[i].stParameterName );
            stDescription = stTable.CreateStringRef("", "", configparamlist[i].stComment );
            paramSection = parentSection.AddSubSection( stName, stDescription, -1 );
          }

          if ( val == null )
          {
            try
            {
              stName = stTable.CreateStringRef("", "", configparamlist[i].stParameterName);
              stDescription = stTable.CreateStringRef("", "", configparamlist[i].stComment);
              AccessRight acrights = AccessRight.read_write;
              if ( configparamlist[i].bReadOnly )
                acrights = AccessRight.read;
              // The value type is "std:" plus the entry's datatype string, with read or read_write
              // given for both access arguments. Exceptions from AddParameter are rethrown to the
              // caller.
              val = param.AddParameter( CIPConstants.ETHERNETIP_FIRSTPARAMETERVALUE + i, stName, stDescription, 
                                        acrights, acrights, ChannelType.None, 
                                        "std:" + configparamlist[i].stDatatype, paramSection );
            }
            catch{ throw; }
          }
          if ( val != null )
            val.Value = configparamlist[i].stValue;
            
          if ( actPath == null )
          {
            try
            {
              // The upper bound is the path length minus one; a 6-byte path gives "std:ARRAY[0..5]
              // OF BYTE".
              string stDatatype = "std:ARRAY[0..{0}] OF BYTE";
              string stnewType = string.Format(stDatatype, uiPathSize-1 );
              stName = stTable.CreateStringRef("", "", "Parameter Path");
              stDescription = stTable.CreateStringRef("", "", "" );
              actPath = param.AddParameter( CIPConstants.ETHERNETIP_FIRSTPARAMETERPATH + i, stName, stDescription, 
                                            AccessRight.read, AccessRight.read, 
                                            ChannelType.None, stnewType, paramSection );
            }
            catch{}
          }
          if ( actPath != null )
            actPath.Value = stPath;

          if ( settingParam == null )
          {
            try
            {
              stName = stTable.CreateStringRef("", "", "Parameter Settings");
              stDescription = stTable.CreateStringRef("", "", "" );
              // The settings use the local struct type StructCIPParameter. A creation failure is
              // swallowed, and that entry's settings are then not written.
              settingParam = param.AddParameter( (int)CIPConstants.ETHERNETIP_FIRSTPARAMETER + i, stName, stDescription, 
                                                 AccessRight.read, AccessRight.read, 
                                                 ChannelType.None, "localTypes:"+CIPConstants.STRUCTCIPPARAMETER, 
                                                 paramSection );
            }
            catch{}
          }
          
          // Only members present in the struct are written. The booleans go through
          // bool.ToString() as "True" or "False", which the reader's case-insensitive compare
          // accepts.
          if ( settingParam != null && settingParam.HasSubElements )
          {
            if ( settingParam.SubElements.Contains(CIPConstants.CIP_PARAMETER_SIZE) )
              settingParam.SubElements[CIPConstants.CIP_PARAMETER_SIZE].Value = configparamlist[i].byDataSize.ToString();
            if ( settingParam.SubElements.Contains(CIPConstants.CIP_PARAMETER_PATHSIZE) )
              settingParam.SubElements[CIPConstants.CIP_PARAMETER_PATHSIZE].Value = uiPathSize.ToString();
            if ( settingParam.SubElements.Contains(CIPConstants.CIP_PARAMETER_JUMPTOLINE) )
              settingParam.SubElements[CIPConstants.CIP_PARAMETER_JUMPTOLINE].Value = configparamlist[i].bJumpLineWhenError.ToString();
            if ( settingParam.SubElements.Contains(CIPConstants.CIP_PARAMETER_ABORTIFERROR) )
              settingParam.SubElements[CIPConstants.CIP_PARAMETER_ABORTIFERROR].Value = configparamlist[i].bAbortWhenError.ToString();
            if ( settingParam.SubElements.Contains(CIPConstants.CIP_PARAMETER_LINE) )
              settingParam.SubElements[CIPConstants.CIP_PARAMETER_LINE].Value = configparamlist[i].uiJumpLine.ToString();
            }
        }
      }
    }
    #endregion
  }
  #endregion
}
