/*
 * Supplies PROFIBUS bus timing defaults for one chosen baud rate, along with static helpers that
 * parse and format parameter values. GsdDefaultsUtility is filled in one of two ways. It can come
 * from a GsdFile, or from a master parameter set that holds per-baudrate tables, a poll timeout,
 * master parameters and auto clear. Setting Baudrate picks the slot time, Ttr and retry limit from
 * a fixed table. Each per-baudrate getter then looks up its table under that rate and returns -1
 * or a fixed fallback when there is no entry, so Baudrate must be set before they are read.
 * ParameterUtil reads integers, booleans and brace-delimited byte lists with the language model
 * scanner, and builds IEC string literals, byte list strings and big-endian byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Text;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
  /// <summary>
  /// Holds per-baudrate timing tables and scalar master defaults. Only Baudrate can be changed
  /// after construction; every other value is fixed by whichever constructor ran.
  /// </summary>
  internal class GsdDefaultsUtility
  {

    /// <summary>
    /// Changes only inside SetBaudrate, so it only ever holds one of the eleven rates accepted
    /// there. Until Baudrate is first set it keeps the enum's default value.
    /// </summary>
    private BaudrateType _baudrate;
    /// <summary>
    /// Stays -1 until Baudrate is set, as do _ttr and _maxretrylimit, because SetBaudrate is the
    /// only place that assigns them.
    /// </summary>
    private Int32 _slottime = -1;
    private Int32 _ttr = -1;
    private Int32 _maxretrylimit = -1;
    /// <summary>
    /// Stays -1 when the parameter set has no DefaultPollTime parameter or that parameter's default
    /// value is empty.
    /// </summary>
    private Int32 _polltimeout = -1;
    private bool _bAutoClearSupported = true;
    /// <summary>
    /// Each table is keyed by baud rate. A missing key makes its getter return -1, and an entry
    /// read from an empty parameter value also holds -1.
    /// </summary>
    private Dictionary<BaudrateType, Int32> _maxTsdr = new Dictionary<BaudrateType, Int32>();
    private Dictionary<BaudrateType, Int32> _Tqui = new Dictionary<BaudrateType, Int32>();
    private Dictionary<BaudrateType, Int32> _Trdy = new Dictionary<BaudrateType, Int32>();
    private Dictionary<BaudrateType, Int32> _Tsdi = new Dictionary<BaudrateType, Int32>();
    private Dictionary<BaudrateType, Int32> _Tset = new Dictionary<BaudrateType, Int32>();
    /// <summary>
    /// Only the parameter-set constructor fills this table and the next one. For an instance built
    /// from a GsdFile they stay empty, so DataControlTime always gives 1200 and Ttr always gives
    /// the value set by SetBaudrate.
    /// </summary>
    private Dictionary<BaudrateType, Int32> _defaultDataControlTimes = new Dictionary<BaudrateType, int>();
    private Dictionary<BaudrateType, Int32> _defaultTargetRotationTimes = new Dictionary<BaudrateType, int>();
    /// <summary>
    /// The three field initializers below are fallbacks. They are kept when MasterPrmSet or one of
    /// its named sub elements is absent, and always kept for an instance built from a GsdFile.
    /// </summary>
    private Int32 _minTsdr = 11;
    private Int32 _minSlaveInterval = 10;
    private Int32 _gapUpdateFactor = 10;

    public GsdDefaultsUtility(GsdFile gsdfile)
    {
      // Baudrates is read from the GsdFile type itself, while the values come from the given
      // instance. Every listed rate gets an entry in all five tables. An element that is not a
      // BaudrateType makes the foreach cast throw.
      IList baudrates = GsdFile.Baudrates;
      foreach (BaudrateType baudrate in baudrates)
      {
        _maxTsdr[baudrate] = gsdfile.GetMaxTsdr(baudrate);
        _Tqui[baudrate] = gsdfile.GetTqui(baudrate);
        _Trdy[baudrate] = gsdfile.GetTrdy(baudrate);
        _Tsdi[baudrate] = gsdfile.GetTsdi(baudrate);
        _Tset[baudrate] = gsdfile.GetTset(baudrate);
      }
      // Auto clear keeps its initial true on this path.
      _polltimeout = gsdfile.MinPollTimeout;
    }

    /// <summary>
    /// Turns each sub element into one table entry, keyed by the baud rate decoded from its
    /// identifier. For example, an identifier of the prefix plus "5" with value "1200" gives
    /// result[(BaudrateType)5] = 1200. A null parameter, or one without sub elements, yields an
    /// empty dictionary and never null. Identifiers that do not parse all map to Invalid, so the
    /// last such entry wins.
    /// </summary>
    internal static Dictionary<BaudrateType, Int32> GetBaudrateDefaults(IParameter parameter)
    {
      Dictionary<BaudrateType, Int32> result = new Dictionary<BaudrateType, Int32>();
      if (parameter != null)
      {
        if (parameter.HasSubElements)
        {
          IDataElementCollection datas = parameter.SubElements;
          foreach (IDataElement data in datas)
          {
            BaudrateType baudrateType = ExtractBaudrate(data.Identifier);
            int iTime = -1;
            // An empty value is stored as -1 rather than skipped, so the key exists and the
            // getters return -1 for it.
            if (data.Value.Length > 0)
            {
              iTime = (int)ParameterUtil.GetNumeric(data.Value);
            }
            result[baudrateType] = iTime;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Accepts a null parameterSet. GetParameter then returns null for every id, so all tables stay
    /// empty, the scalar fields keep their initializers and auto clear is decided by the OEM
    /// customization branch.
    /// </summary>
    public GsdDefaultsUtility(IParameterSet parameterSet)
    {
      //Get default maxtsdr values
      IParameter parameter = GetParameter(parameterSet, MasterParams.DefaultsMaxTsdr.Id);
      // Replaces the field initializer's dictionary. Because GetBaudrateDefaults never returns
      // null, the getters always have a dictionary to query.
      _maxTsdr = GetBaudrateDefaults(parameter);

      //Get default Tqui values
      parameter = GetParameter(parameterSet, MasterParams.DefaultsTqui.Id);
      _Tqui = GetBaudrateDefaults(parameter);

      //Get default Trdy values
      parameter = GetParameter(parameterSet, MasterParams.DefaultsTrdy.Id);
      _Trdy = GetBaudrateDefaults(parameter);

      //Get default Tsdi values
      parameter = GetParameter(parameterSet, MasterParams.DefaultsTsdi.Id);
      _Tsdi = GetBaudrateDefaults(parameter);

      //Get default Tset values
      parameter = GetParameter(parameterSet, MasterParams.DefaultsTset.Id);
      _Tset = GetBaudrateDefaults(parameter);

      //Get default data control times
      IParameter defaultDataControlTime = GetParameter(parameterSet, MasterParams.DefaultDataControlTime.Id);
      _defaultDataControlTimes = GetBaudrateDefaults(defaultDataControlTime);

      //Get default target rotation times
      IParameter defaultTargetRotationTime = GetParameter(parameterSet, MasterParams.DefaultTargetRotationTime.Id);
      _defaultTargetRotationTimes = GetBaudrateDefaults(defaultTargetRotationTime);

      //Get default polltime
      parameter = GetParameter(parameterSet, MasterParams.DefaultPollTime.Id);
      // Reads DefaultValue here, whereas auto clear below reads Value.
      if (parameter != null)
      {
        if (parameter.DefaultValue.Length > 0)
        {
          _polltimeout = (int)ParameterUtil.GetNumeric(parameter.DefaultValue);
        }
      }

      //Get default master parameter values
      parameter = GetParameter(parameterSet, MasterParams.MasterPrmSet.Id);
      // Each sub element is looked up by name on its own. Any that is missing leaves its field at
      // 10, 10 or 11.
      if (parameter != null && parameter.HasSubElements)
      {
        IDataElement subParam = parameter.SubElements[MasterPrmComponents.minSlaveInterval.Name];
        if (subParam != null)
        {
          _minSlaveInterval = (int)ParameterUtil.GetNumeric(subParam.DefaultValue);
        }
        subParam = parameter.SubElements[MasterPrmComponents.g.Name];
        if (subParam != null)
        {
          _gapUpdateFactor = (int)ParameterUtil.GetNumeric(subParam.DefaultValue);
        }
        subParam = parameter.SubElements[MasterPrmComponents.minTsdr.Name];
        if (subParam != null)
        {
          _minTsdr = (int)ParameterUtil.GetNumeric(subParam.DefaultValue);
        }
      }

      //Get AutoClear
      parameter = GetParameter(parameterSet, MasterParams.AutoClearSupported.Id);
      // A parameter that is present but has an empty Value leaves the initial true.
      if (parameter != null)
      {
        if (parameter.Value.Length > 0)
        {
          _bAutoClearSupported = ParameterUtil.GetBool(parameter.Value);
        }
      }
      else
      {
        // Used only when the parameter set has no AutoClearSupported parameter at all. An engine
        // that is not IEngine3, or has no such customization entry, gives true.
        if (SystemInstances.Engine is IEngine3)
        {
          if (((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("DeviceEditorProfibus","AutoClearSupported"))
          {
            _bAutoClearSupported = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetBoolValue("DeviceEditorProfibus","AutoClearSupported");
          }
          else
          {
            _bAutoClearSupported = true;
          }
        }
        else
        {
          _bAutoClearSupported = true;
        }
      }
    }

    /// <summary>
    /// Null-safe lookup that casts the id to uint for the parameter set.
    /// </summary>
    private IParameter GetParameter(IParameterSet parameterSet, int id)
    {
      IParameter result = null;
      if(parameterSet != null)
      {
        result = parameterSet.GetParameter((uint)id);
      }
      return result;
    }

    /// <summary>
    /// Strips the prefix by length without checking its text. Substring runs outside the try, so an
    /// identifier shorter than the prefix throws instead of giving Invalid.
    /// </summary>
    private static BaudrateType ExtractBaudrate(string identifier)
    {
      string baudrateStringValue = identifier.Substring(MasterParams.PREFIX_BAUDRATE.Length);
      try
      {
        // NumberStyles.Integer allows surrounding whitespace and a sign. The parsed number is cast
        // without checking that it is a defined member, so the prefix plus "12" becomes
        // (BaudrateType)12. Any parse failure falls to Invalid.
        BaudrateType result = (BaudrateType)int.Parse(baudrateStringValue, System.Globalization.NumberStyles.Integer);
        return result;
      }
      catch (Exception)
      {
        return BaudrateType.Invalid; 
      }
    }

    /// <summary>
    /// Fills slot time, Ttr and retry limit from a fixed table. The six rates up to k187_5 share
    /// 100/2994/1, and the values rise from k500_0 up to 1000/6647/4 at m12_0.
    /// </summary>
    private void SetBaudrate(BaudrateType baudrate)
    {
      switch (baudrate)
      {
        case BaudrateType.k009_6:
          _slottime = 100;
          _ttr = 2994;
          _maxretrylimit = 1;
          break;

        case BaudrateType.k019_2:
          _slottime = 100;
          _ttr = 2994;
          _maxretrylimit = 1;
          break;

        case BaudrateType.k031_25:
          _slottime = 100;
          _ttr = 2994;
          _maxretrylimit = 1;
          break;

        case BaudrateType.k045_45:
          _slottime = 100;
          _ttr = 2994;
          _maxretrylimit = 1;
          break;

        case BaudrateType.k093_75:
          _slottime = 100;
          _ttr = 2994;
          _maxretrylimit = 1;
          break;

        case BaudrateType.k187_5:
          _slottime = 100;
          _ttr = 2994;
          _maxretrylimit = 1;
          break;

        case BaudrateType.k500_0:
          _slottime = 200;
          _ttr = 3416;
          _maxretrylimit = 1;
          break;

        case BaudrateType.m01_5:
          _slottime = 400;
          _ttr = 4449;
          _maxretrylimit = 2;
          break;

        case BaudrateType.m03_0:
          _slottime = 400;
          _ttr = 4449;
          _maxretrylimit = 2;
          break;

        case BaudrateType.m06_0:
          _slottime = 600;
          _ttr = 5143;
          _maxretrylimit = 3;
          break;

        case BaudrateType.m12_0:
          _slottime = 1000;
          _ttr = 6647;
          _maxretrylimit = 4;
          break;

        default:
          // Throws before _baudrate is assigned, so a rejected value leaves the previous rate and
          // its timings untouched.
          throw new ArgumentOutOfRangeException("baudrate", baudrate, "Value has to be a valid enumeration of type BaudrateType");
      }
      _baudrate = baudrate;
    }

    /// <summary>
    /// The setter goes through SetBaudrate, so it validates the value and refreshes slot time, Ttr
    /// and retry limit together.
    /// </summary>
    public BaudrateType Baudrate
    {
      get
      {
        return _baudrate;
      }
      set
      {
        SetBaudrate(value);
      }
    }

    public Int32 SlotTime
    {
      get
      {
        return _slottime;
      }
    }

    public Int32 PollTimeout
    {
      get
      {
        return _polltimeout;
      }
    }

    public bool AutoClearSupported
    {
      get
      {
        return _bAutoClearSupported;
      }
    }

    /// <summary>
    /// Prefers the parameter-set default for the current rate. With no entry it uses the table
    /// value, for example 6647 at m12_0. An entry stored as -1 is returned as -1.
    /// </summary>
    public Int32 Ttr
    {
      get
      {
        int iTargetRotationTime = 0;
        if(_defaultTargetRotationTimes.TryGetValue(this.Baudrate, out iTargetRotationTime))
        {
          return iTargetRotationTime;
        }
        return _ttr;
      }
    }

    public Int32 MaxRetryLimit
    {
      get
      {
        return _maxretrylimit;
      }
    }

    /// <summary>
    /// With no entry for the current rate it returns 1200 whatever the baud rate is. This is always
    /// the case for an instance built from a GsdFile.
    /// </summary>
    public Int32 DataControlTime
    {
      get
      {
        int iDataControlTime = 0;
        if (_defaultDataControlTimes.TryGetValue(this.Baudrate, out iDataControlTime))
        {
          return iDataControlTime;
        }
        return 1200;  //Recommedation from profibus specification
      }
    }

    /// <summary>
    /// Returns the table entry for the current rate, or -1 when the rate is not a key. Tqui, Tsdi,
    /// Trdy and Tset below follow the same rule on their own tables.
    /// </summary>
    public Int32 MaxTsdr
    {
      get
      {
        if (_maxTsdr.ContainsKey(this.Baudrate))
        {
          return _maxTsdr[this.Baudrate];
        }
        else
        {
          return -1;
        }
      }
    }

    public Int32 MinTsdr
    {
      get
      {
        return _minTsdr;
      }
    }

    public Int32 MinSlaveInterval
    {
      get
      {
        return _minSlaveInterval;
      }
    }

    public Int32 GapUpdateFactor
    {
      get
      {
        return _gapUpdateFactor;
      }
    }

    public Int32 Tqui
    {
      get
      {
        if (_Tqui.ContainsKey(this.Baudrate))
        {
          return _Tqui[this.Baudrate];
        }
        else
        {
          return -1;
        }
      }
    }

    public Int32 Tsdi
    {
      get
      {
        if (_Tsdi.ContainsKey(this.Baudrate))
        {
          return _Tsdi[this.Baudrate];
        }
        else
        {
          return -1;
        }
      }
    }

    public Int32 Trdy
    {
      get
      {
        if (_Trdy.ContainsKey(this.Baudrate))
        {
          return _Trdy[this.Baudrate];
        }
        else
        {
          return -1;
        }
      }
    }

    public Int32 Tset
    {
      get
      {
        if (_Tset.ContainsKey(this.Baudrate))
        {
          return _Tset[this.Baudrate];
        }
        else
        {
          return -1;
        }
      }
    }

    /// <summary>
    /// Maps a rate to its byte code. The codes do not rise with the rate: k031_25 and k045_45 get
    /// 10 and 11, while k093_75 gets 2, and no rate maps to 5. Invalid and any other unlisted value
    /// throw ArgumentException.
    /// </summary>
    internal static byte GetBaudrateData(BaudrateType baudrate)
    {
      switch (baudrate)
      {
        case BaudrateType.k009_6:
          return 0;

        case BaudrateType.k019_2:
          return 1;

        case BaudrateType.k031_25:
          return 10;

        case BaudrateType.k045_45:
          return 11;

        case BaudrateType.k093_75:
          return 2;

        case BaudrateType.k187_5:
          return 3;

        case BaudrateType.k500_0:
          return 4;

        case BaudrateType.m01_5:
          return 6;

        case BaudrateType.m03_0:
          return 7;

        case BaudrateType.m06_0:
          return 8;

        case BaudrateType.m12_0:
          return 9;

        default:
          throw new ArgumentException("Invalid baudrate value");
      }
    }

    /// <summary>
    /// Indices 0 to 10 follow the same rate order as the cases above, so index i gives the same
    /// byte as the i-th rate there. For example, index 2 matches k031_25 and gives 10.
    /// </summary>
    internal static byte GetBaudrateData(Int32 iIdx)
    {
      switch (iIdx)
      {
        case 0:
          return 0;

        case 1:
          return 1;

        case 2:
          return 10;

        case 3:
          return 11;

        case 4:
          return 2;

        case 5:
          return 3;

        case 6:
          return 4;

        case 7:
          return 6;

        case 8:
          return 7;

        case 9:
          return 8;

        case 10:
          return 9;

        default:
          throw new ArgumentException("Invalid baudrate index");
      }
    }

    /// <summary>
    /// Returns the rate's position from 0 to 10 in ascending rate order. For example, a value whose
    /// low byte equals BAUD_12000 gives 10. Any value that matches no member throws.
    /// </summary>
    internal static Int32 GetBaudrateIndex(Int32 baudratedata)
    {
      // In the default unchecked context the byte cast keeps only the low 8 bits, so a value and
      // that value plus 256 give the same index.
      switch ((BaudrateData)(byte)baudratedata)
      {
        case BaudrateData.BAUD_9_6:
          return 0;

        case BaudrateData.BAUD_19_2:
          return 1;
    
        case BaudrateData.BAUD_31_25:
          return 2;

        case BaudrateData.BAUD_45_45:
          return 3;

        case BaudrateData.BAUD_93_75:
          return 4;

        case BaudrateData.BAUD_187_5:
          return 5;

        case BaudrateData.BAUD_500:
          return 6;

        case BaudrateData.BAUD_1500:
          return 7;

        case BaudrateData.BAUD_3000:
          return 8;

        case BaudrateData.BAUD_6000:
          return 9;

        case BaudrateData.BAUD_12000:
          return 10;

        default:
          throw new ArgumentException("Invalid baudratedata value");
      }
    }

    /// <summary>
    /// Any BaudrateData outside the eleven listed members throws instead of returning Invalid.
    /// </summary>
    internal static BaudrateType ConvertBaudrateData(BaudrateData baudrateData) 
    {
      switch (baudrateData)
      {
	      case BaudrateData.BAUD_9_6:	              return BaudrateType.k009_6;
	      case BaudrateData.BAUD_19_2:	              return BaudrateType.k019_2;
	      case BaudrateData.BAUD_31_25:	            return BaudrateType.k031_25;
	      case BaudrateData.BAUD_45_45:	            return BaudrateType.k045_45;
	      case BaudrateData.BAUD_93_75:	            return BaudrateType.k093_75;
	      case BaudrateData.BAUD_187_5:	            return BaudrateType.k187_5;
	      case BaudrateData.BAUD_500:	              return BaudrateType.k500_0;
	      case BaudrateData.BAUD_1500:	            return BaudrateType.m01_5;
	      case BaudrateData.BAUD_3000:	            return BaudrateType.m03_0;
	      case BaudrateData.BAUD_6000:	            return BaudrateType.m06_0;
	      case BaudrateData.BAUD_12000:	            return BaudrateType.m12_0;
        default:                                  throw new ArgumentException("Invalid baudratedata value");
      }
    }
  }

  /// <summary>
  /// Declared abstract and has only static members, so it is used through the type name alone.
  /// Every parser creates its own scanner from SystemInstances.LanguageModelMgr.
  /// </summary>
  internal abstract class ParameterUtil
  {

    /// <summary>
    /// Returns the bytes only when an OpenBrace is followed by integers separated by commas and
    /// ended by CloseBrace. Every other shape returns null, including a missing opening brace, a
    /// non-comma operator or an empty list.
    /// </summary>
    public static byte[] GetByteArray(String value)
    {
      ArrayList al = new ArrayList();

      ulong li = 0;
      bool fSigned = false;
      Operator ops = Operator.None;
      bool fDoubleP = false;

      IScanner scanr = SystemInstances.LanguageModelMgr.CreateScanner(value, false, false, false, false);

      IToken token = null;
      scanr.GetNext(out token);

      if (token.Type == TokenType.Operator && scanr.GetOperator(token) == Operator.OpenBrace)
      {
        while (scanr.GetNext(out token) == TokenType.Integer)
        {
          scanr.GetInteger(token, out li, out fSigned, out ops, out fDoubleP);
          // Keeps the low byte of each integer, so 300 is stored as 44.
          al.Add((byte)li);
          if (scanr.GetNext(out token) == TokenType.Operator)
          {
            if (scanr.GetOperator(token) == Operator.CloseBrace)
            {
              return(byte[])al.ToArray(typeof(byte));
            }
            else if (scanr.GetOperator(token) != Operator.Comma)
            {
              break;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Writes the parsed values into dest in place and returns that same array. A CloseBrace before
    /// dest is full leaves the remaining elements unchanged, and values beyond dest.Length are
    /// never read. Without a leading OpenBrace, dest comes back untouched. The assert checks only
    /// in debug builds.
    /// </summary>
    public static byte[] FillByteArray(byte[] dest, String value)
    {
      Debug.Assert(dest != null);

      ulong li = 0;
      bool fSigned = false;
      Operator ops = Operator.None;
      bool fDoubleP = false;

      IScanner scanr = SystemInstances.LanguageModelMgr.CreateScanner(value, false, false, false, false);

      IToken token = null;
      scanr.GetNext(out token);

      if (token.Type == TokenType.Operator && scanr.GetOperator(token) == Operator.OpenBrace)
      {
        for (int n = 0; n < dest.Length; n++)
        {
          if (scanr.GetNext(out token) != TokenType.Integer)
          {
            throw new ArgumentException("The array value contains invalid characters", "value");
          }                        
          scanr.GetInteger(token, out li, out fSigned, out ops, out fDoubleP);
          dest[n] = (byte)li;
          if (scanr.GetNext(out token) == TokenType.Operator)
          {
            if (scanr.GetOperator(token) == Operator.CloseBrace)
            {
              break;
            }
            else if (scanr.GetOperator(token) != Operator.Comma)
            {
              throw new ArgumentException("The array value contains invalid characters", "value");
            }
          }          
        }
      }
      return dest;
    }

    //returns an integer or unsigned integer value as a signed or unsigned integer
    public static Int64 GetNumeric(String stvalue)
    {
      // Only a first token of type Integer is read, so any other first token yields 0. The
      // overload below is the one that handles a leading Minus operator.
      IToken token = null;
      ulong uli = 0;
      bool fSigned = false;
      Operator ops = Operator.None;

      bool fDoubleP = false;

      IScanner scanr = SystemInstances.LanguageModelMgr.CreateScanner(stvalue, false, false, false, false);
      scanr.GetNext(out token);
      if (token.Type == TokenType.Integer)
      {
        scanr.GetInteger(token, out uli, out fSigned, out ops, out fDoubleP);
      }
      // For example, a signed token holding 0xFFFFFFFF is cast to Int32 and becomes -1, while the
      // same bits unsigned return 4294967295.
      if (fSigned) //an unsigned value out of bounds will be unsigned, else signed!
      {
        return (Int32)uli;
      }
      else
      {
        return (Int64)uli;
      }
    }

    //returns value as a signed value
    public static Int64 GetNumeric(String stvalue, bool bSigned)
    {
      // The sign comes only from a leading Minus operator before the integer, so "-12" yields -12.
      // A string whose integer token is missing yields 0.
      IToken token = null;
      ulong uli = 0;
      bool fSigned = false;
      Operator ops = Operator.None;
      bool bNegative = false;
      bool fDoubleP = false;

      IScanner scanr = SystemInstances.LanguageModelMgr.CreateScanner(stvalue, false, false, false, false);
      scanr.GetNext(out token);
      if (token.Type == TokenType.Operator && scanr.GetOperator(token) == Operator.Minus)
      {
        bNegative = true;
        scanr.GetNext(out token);
      }
      if (token.Type == TokenType.Integer)
      {
        scanr.GetInteger(token, out uli, out fSigned, out ops, out fDoubleP);
      }
      if (bNegative)
      {
        return -(Int64)uli;
      }
      else
      {
        return (Int64)uli;
      }
    }

    public static bool GetBool(String stvalue)
    {
      // Any first token that is not of type Bool gives false, so unrecognized text reads as false.
      IToken token = null;

      bool bool_value = false;

      IScanner scanr = SystemInstances.LanguageModelMgr.CreateScanner(stvalue, false, false, false, false);
      scanr.GetNext(out token);
      if (token.Type == TokenType.Bool)
      {
         bool_value = scanr.GetBoolean(token);
      }
      return bool_value;
    }

    public static string BuildIECString(string st)
    {
      // Builds a single-quoted IEC string literal with $ escapes. For example, a'b followed by a
      // newline becomes 'a$'b$N'. Characters from 32 up are copied unchanged. A null st throws
      // when its Length is read.
      StringBuilder sb = new StringBuilder();
      sb.Append("'");
      for (int i = 0; i < st.Length; i++)
      {
        char c = st[i];
        switch (c)
        {
          case '\t':
            sb.Append("$T");
            break;
          case '\f':
            sb.Append("$P");
            break;
          case '\n':
            sb.Append("$N");
            break;
          case '\r':
            sb.Append("$R");
            break;
          case '\'':
            sb.Append("$'");
            break;
          case '$':
            sb.Append("$$");
            break;
          // Codes 9, 10, 12 and 13 are handled above, so every character below 32 gets an escape.
          // These get two hex digits, for example 27 becomes $1B.
          case (char)0:
          case (char)1:
          case (char)2:
          case (char)3:
          case (char)4:
          case (char)5:
          case (char)6:
          case (char)7:
          case (char)8:
          case (char)11:
          case (char)14:
          case (char)15:
          case (char)16:
          case (char)17:
          case (char)18:
          case (char)19:
          case (char)20:
          case (char)21:
          case (char)22:
          case (char)23:
          case (char)24:
          case (char)25:
          case (char)26:
          case (char)27:
          case (char)28:
          case (char)29:
          case (char)30:
          case (char)31:
            sb.AppendFormat("${0:X2}", (int)c);
            break;
          default:
            sb.Append(c);
            break;
        }
      }
      sb.Append("'");
      return sb.ToString();
    }

    /// <summary>
    /// Writes decimal values inside square brackets with no spaces, for example {1,2,255} becomes
    /// "[1,2,255]". An empty array gives "[]".
    /// </summary>
    public static string ByteArrayToByteString(byte[] array)
    {
      StringBuilder sb = new StringBuilder(array.Length * 3);
      sb.Append("[");
      for (int i = 0; i < array.Length; i++)
      {
        if (i > 0)
        {
          sb.Append(',');
        }
        sb.Append(array[i].ToString());
      }
      sb.Append("]");
      return sb.ToString();
    }

    /// <summary>
    /// Has no brackets, so {0x01, 0xAB} becomes "0x01,0xAB" and an empty array gives "".
    /// </summary>
    public static string ByteArrayToHexString(byte[] array)
    {
      StringBuilder sb = new StringBuilder(array.Length * 3);
      for (int i = 0; i < array.Length; i++)
      {
        if (i > 0)
        {
          sb.Append(',');
        }
        sb.Append(String.Format("0x{0:X2}", array[i]));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Big-endian: the least significant byte goes into the last slot. For example, 0x1234 with
    /// size 3 gives {0x00,0x12,0x34}, and with size 1 the high byte is dropped, giving {0x34}. The
    /// shift is arithmetic, so -1 with size 2 gives {0xFF,0xFF}.
    /// </summary>
    public static byte[] BuildMotorolaValue(long lData, int nSize)
    {
      byte[] resData = new byte[nSize];
      for (int i = 0; i < nSize; i++)
      {
        resData[nSize - i - 1] = (byte)(lData & 0xff);
        lData >>= 8;
      }
      return resData;
    }

    /// <summary>
    /// Rounds up to whole bytes: 0 gives 0, 1 to 8 give 1, and 9 gives 2. The int cast applies to
    /// the sum before the division.
    /// </summary>
    public static int ByteSizeFromBitSize(long lBitSize)
    {
      return (int)(lBitSize + 7) / 8;
    }

  }
}
