/*
 * Describes a font by name, size and style, and bases equality, hashing and ordering all on the
 * ToString text, e.g. "Arial, size 10, style 1". The comparer singleton sorts by that same text,
 * so sort order agrees with Equals.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGenerationAlarmTableDefinition
{
	internal sealed class AlarmFontDescription
  {
    private string _stFontName;
    private float  _fFontSize;
    private int    _iFontStyle; // From System.Drawing.FontStyle

    internal AlarmFontDescription(string stFontName, float fFontSize, int iFontStyle)
    {
      _stFontName = stFontName;
      _fFontSize  = fFontSize;
      _iFontStyle = iFontStyle;
    }

    public override int GetHashCode()
    {
      return ToString().GetHashCode();
    }

    public override bool Equals(object obj)
    {
      // Equal to any object, of any type, whose ToString gives the same text.
      return ToString().Equals(obj.ToString());
    }

    public override string ToString()
    {
      // The size uses the current culture's number format, so 10.5 may appear as "10.5" or "10,5".
      return string.Format("{0}, size {1}, style {2}", _stFontName, _fFontSize, _iFontStyle);
    }

    internal string Name  { get { return _stFontName; } }
    internal float  Size  { get { return _fFontSize;  } }
    internal int    Style { get { return _iFontStyle; } }
  }

  internal sealed class AlarmFontDescriptionComparer : System.Collections.Generic.IComparer<AlarmFontDescription>
  {
    private static AlarmFontDescriptionComparer s_Instance;

    private AlarmFontDescriptionComparer()
    {
    }

    internal static AlarmFontDescriptionComparer Instance
    {
      get
      {
        // Created lazily on first access.
        if(s_Instance == null)
        {
          s_Instance = new AlarmFontDescriptionComparer();
        }
        return s_Instance;
      }
    }

    #region IComparer implementation

    public int Compare(AlarmFontDescription x, AlarmFontDescription y)
    {
      return x.ToString().CompareTo(y.ToString());
    }

    #endregion
  }
}
