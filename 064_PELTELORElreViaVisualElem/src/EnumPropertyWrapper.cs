using System;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
  /// <summary>
  /// Wraps an enumeration into a switched select list view object.
  /// </summary>
  public class EnumPropertyWrapper : IPropertyViewObjectWrapper, ILocalizablePropertyViewObjectWrapper
  {
    private int _nSelection = 0;
    private ArrayList _alOriginalEnumValues = new ArrayList();
    private ArrayList _alLocalizedEnumValues = new ArrayList();

    /// <summary>
    /// Create an EnumPropertyWrapper
    /// </summary>
    /// <param name="stlEnumValues">All possible values of the enumeration</param>
    public EnumPropertyWrapper(string[] stlEnumValues)
    {
      Debug.Assert (!(stlEnumValues == null));
      _alOriginalEnumValues.AddRange(stlEnumValues);
      _alLocalizedEnumValues.AddRange(stlEnumValues);
    }

    /// <summary>
    /// Create an EnumPropertyWrapper
    /// </summary>
    /// <param name="enumInfo">All possible values of the enumeration</param>
    /// <param name="bTargetVisuLight">false if the target visualization is able to draw/create complex widgets like bezier curves and round rectangles; 
    /// <b>true</b> if the target visualization can't draw/create these complex widgets</param>
    public EnumPropertyWrapper(IEnumValueInformation enumInfo, bool bTargetVisuLight)
    {
      Debug.Assert(!(enumInfo == null));

      foreach (IEnumValue enumValue in enumInfo.EnumValues)
      {
        string strLocalized = null;
        // Values are skipped only for a light target whose display text id is the round rectangle
        // or Bezier curve; every other value is kept. Skipping shifts the indices of later values.
        if (!bTargetVisuLight || enumValue.DisplayTextId == null || enumValue.DisplayTextId == null ||
           (((enumValue.DisplayTextId ==("TL_ElementProperties.RoundRectangle")) == false) && ((enumValue.DisplayTextId != "TL_ElementProperties.BeziersCurve")) == true))
        {

          if (enumInfo.LibraryId != null &&
              enumValue.DisplayTextId != null)
          {
            strLocalized = LocalizedProperties.Singleton.GetLocalizedName(
            enumInfo.LibraryId, enumValue.DisplayTextId);
          }

          // The value name is used when there is no library id, no text id, or no localized name.
          if (strLocalized == null)
          {
            strLocalized = enumValue.ValueName;
          }
          // Both lists are appended together so that one index names the same value in each.
          _alOriginalEnumValues.Add (enumValue.ValueName);
          _alLocalizedEnumValues.Add( strLocalized);
        }
      }
    }

	/// <summary>
	/// Create an EnumPropertyWrapper
	/// </summary>
	/// <param name="stlOriginalEnumValues">All possible (original) values of the enumeration</param>
	/// <param name="stlLocalizedEnumValues">All possible (localized) values of the enumeration</param>
    public EnumPropertyWrapper(string[] stlOriginalEnumValues, string[] stlLocalizedEnumValues)
    {
      Debug.Assert (!(stlOriginalEnumValues == null));
      Debug.Assert (!(stlLocalizedEnumValues == null));
      // Selections are indices shared by both lists, so the two arrays must line up entry for
      // entry; their lengths are not checked.
      _alOriginalEnumValues.AddRange(stlOriginalEnumValues);
      _alLocalizedEnumValues.AddRange(stlLocalizedEnumValues);
    }

    /// <summary>
    /// Converts the IPropertyViewObjectWrapper ArrayListObject into a specified
    /// standard dotnet standard object. 
    /// </summary>
    /// <param name="arrayObject">The ArrayList that should be converted into a standard object.</param>
    /// <returns>The converted standard object </returns>
    public object ConvertToStandardObject(ArrayList arrayObject)
    {
      // Only the first entry is used. An empty list throws ArgumentOutOfRangeException, and a null
      // entry throws NullReferenceException on GetType.
      object objValue = arrayObject[0];

      if (objValue.GetType() == typeof(string))
      {
        // Original names are searched before localized ones, so a string found in both lists
        // resolves to its original index. An unknown string gives 0.
        int nSz = _alOriginalEnumValues.IndexOf ((string)objValue);
        if (nSz >= 0)
        {
          return nSz;
        }
        nSz = _alLocalizedEnumValues.IndexOf ((string)objValue);
        if (nSz >= 0)
        {
          return nSz;
        }
      }
      else
      {
          // A non-string is taken as the index itself, with no range check against the value
          // lists.
          TypeSafeInteger tsi = new TypeSafeInteger (objValue);
          return tsi.AsInt;          
      }
      return 0;
    }

    /// <summary>
    /// Convert a standard object to an array list object.
    /// </summary>
    /// <param name="standardObject">The standardobject</param>
    /// <returns>The wrapped array list object</returns>
    public ArrayList ConvertToArrayObject(object standardObject)
    {
      return new ArrayList();
    }

    /// <summary>
    /// The underlaying ArrayList
    /// </summary>
    public ArrayList ArrayListObject
    {
      set
      {
        return;
      }
      get
      {
        return _alOriginalEnumValues;
      }
    }
    
    /// <summary>
    /// The local standard object
    /// </summary>
    public object StandardObject
    {
      set
      {
        string str = value as string;
        // An unknown string leaves the current selection unchanged, whereas
        // ConvertToStandardObject returns 0 for it.
        if (str != null)
        {
          int nSz = _alOriginalEnumValues.IndexOf (str);
          if (nSz >= 0)
          {
            _nSelection = nSz;
            return;
          }
          else
          {
            nSz = _alLocalizedEnumValues.IndexOf (str);
            if (nSz >= 0)
            {
              _nSelection = nSz;
              return;
            }
          }
        }
        else
        {
          TypeSafeInteger tsi = new TypeSafeInteger (value);
          _nSelection = tsi.AsInt;
        }        
      }
      get
      {
        // The selection is an index into both the original and the localized list.
        return _nSelection;
      }
    }
    /// <summary>
    /// The localized values of the enumeration
    /// </summary>
    public ArrayList LocalizedArrayListObject
    {
      get
      {
        return _alLocalizedEnumValues;
      }
    }
  }
}
