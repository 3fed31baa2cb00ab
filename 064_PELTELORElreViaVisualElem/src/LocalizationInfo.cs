/*
 * Bundles a library id with optional display-text and description ids and a use-parent-description
 * flag, taken either from a variable's attributes by the static factory or passed straight to a
 * constructor; the properties only expose these values.
 */
namespace PELTELOR.ElreVia.VisualElem
{
  public class LocalizationInfo
  {
    /// <summary>
    /// Creates localization info from a given variable (node).
    /// </summary>
    /// <param name="var">Pass null if node does not have localization info.</param>
    public static LocalizationInfo CreateFromVariable(string libId,
      PELTELOR.ElreVia.Core.LanguageModel.IVariable var)
    {
      // Both ids stay null when var is null or lacks the attribute, so callers must expect null
      // ids.
      string stTextId = null, stDescId = null;
      bool bUseParentDesc = false;

      if (var != null)
      {
        if (var.HasAttribute("DisplayTextId"))
          stTextId = var.GetAttributeValue("DisplayTextId");

        if (var.HasAttribute("DescriptionTextId"))
          stDescId = var.GetAttributeValue("DescriptionTextId");

        // Only the attribute's presence counts; its value is never read.
        if (var.HasAttribute("DescriptionUseFromParent"))
          bUseParentDesc = true;
      }

      LocalizationInfo li =
        new LocalizationInfo(libId, stTextId, stDescId, bUseParentDesc);

      return li;
    }

    public LocalizationInfo(string libId, string textId, string descId, bool useParentDesc)
    {
      _libId = libId;
      _textId = textId;
      _descId = descId;
      _useParentDesc = useParentDesc;
    }

    /// <summary>
    /// Leaves both text ids null and UseParentDescription false.
    /// </summary>
    public LocalizationInfo(string libId)
    {
      _libId = libId;
    }

    public string LibraryId { get { return _libId; } }
    public string DisplayTextId { get { return _textId; } }
    public string DescriptionTextId { get { return _descId; } }
    public bool UseParentDescription { get { return _useParentDesc; } }

    private string _libId;
    private string _textId;
    private string _descId;
    bool _useParentDesc;
  }
}
