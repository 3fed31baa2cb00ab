/*
 * Builds a property-view tree from a tree of type nodes by visiting each node kind, giving every
 * visible node a property item whose type, data object, editor and renderer come from the node's
 * attributes. A stack of property-view parents decides where new nodes go: the constructor pushes
 * the root, and container visits push the node they created before visiting children and pop it
 * afterwards. Style colors and fonts are derived once in the constructor, filtered by the target
 * constraints, and later feed the color, font and gradient wrappers. Each created node is recorded
 * in two caller-supplied hashtables. Items that need the owning element read the caller set
 * through SetCaller, so it has to be set before visiting.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.VisualElem.RendererEditor;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Object;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Application;
using PELTELOR.ElreVia.VisualElem.RendererEditor.AttachedElementInstance;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Time;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Trace;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;

#endregion

namespace PELTELOR.ElreVia.VisualElem
{
  /// <summary>Generates objects for all TypeNodes.<BR></BR> 
  ///</summary>
  public class PropertyTreeGeneratorVisitor: ITypeNodeVisitor
  {

    /// <summary>Constructs an instance to build the property tree with.<BR></BR> 
    ///</summary>
    ///<param name="pnRoot">Root node of the property treee to build from.</param>
    ///<param name="htPropertyViewItem2TypeNodeId">Hashtable to store mapping information.</param>
    ///<param name="htObject2PropertyNode">Hashtable to store mapping information.</param>
    public PropertyTreeGeneratorVisitor(IPropertyViewNode pnRoot, ITypeNodeTree DescriptionTree, Hashtable htPropertyViewItem2TypeNodeId, Hashtable htObject2PropertyNode, int nProjectHandle, Guid owningObjectGuid, IVisualElemTargetConstraint[] targetConstraints, IVisualizationStyle style, string stElementName, IVisualElementIdentification5 veIdent)
    {
      // The recursive info is built from the constraints and the element identification;
      // NodeIsVisible asks it for hidden names, and container visits push and pop it around their
      // children.
      _recursiveInfo = new RecursivePropertyTreeGenerationInfo(targetConstraints, veIdent);
      _targetConstraints = targetConstraints;
      
      _owningObjectGuid = owningObjectGuid;
      _nProjectHandle = nProjectHandle;
      _style = style;

      // FillStyleInfo reads _style and _targetConstraints, so both must already be assigned when
      // it runs.
      FillStyleInfo();

      _stElementName = stElementName;
      _descriptionTree = DescriptionTree;

      // The root is the bottom of the parent stack; every visit peeks this stack to find where to
      // append its node.
      m_ParentStack.Push(pnRoot);

      // Both tables are required because CreatePropertyNode writes into them without checking for
      // null.
      Debug.Assert(htPropertyViewItem2TypeNodeId != null);
      Debug.Assert(htObject2PropertyNode != null);
      m_htPropertyViewItem2TypeNodeId = htPropertyViewItem2TypeNodeId;
      m_htTypeNodeId2PropertyNode = htObject2PropertyNode;

      // A handle of -1 means there is no project context: every editor factory stays null, so
      // string items get no input-assistant editor, and the target-visu-light flag stays false.
      if (nProjectHandle != -1)
      {
        // The text editor factory exists only when a standard text file is configured; without it,
        // MultiLineString items fall back to MultiLineVariableOnly.
        if (!String.IsNullOrEmpty(OptionHelper.StandardTextFile))
        {
          _textIntellisenseEditorFactory = new TextIntellisenseEditorFactory(nProjectHandle, owningObjectGuid, OptionHelper.StandardTextFile);
        }
        // The plain and the unit-conversion input-assistant factories each receive the expression
        // categories for this project and owning object.
        _inputAssistantEditorFactory = new InputAssistantTextBoxEditorFactory(nProjectHandle, owningObjectGuid, CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(nProjectHandle, owningObjectGuid));
        _inputAssistantEditorWithUnitConversionFactory = new InputAssistantTextBoxAndUnitConversionEditorFactory(nProjectHandle, owningObjectGuid, CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(nProjectHandle, owningObjectGuid));
        _traceEditorFactory = new InputAssistantTraceEditorFactory(nProjectHandle, owningObjectGuid);
        _trace2EditorFactory = new PELTELOR.ElreVia.VisualElem.RendererEditor.Trace.TraceEditorFactory(nProjectHandle, owningObjectGuid);
        _activeXEditorFactory = new InputAssistantActiveXEditorFactory(nProjectHandle, owningObjectGuid);
        _imagePoolEditorFactory = new InputAssistantImagePoolEditorFactory(nProjectHandle, owningObjectGuid);
        _imagePoolWithDefaultEditorFactory = new InputAssistantImagePoolWithDefaultEditorFactory(nProjectHandle, owningObjectGuid, DescriptionTree);
        _applicationEditorFactory = new InputAssistantApplicationEditorFactory(nProjectHandle, owningObjectGuid);

        // The light-target flag is later passed to enum wrappers and to VisibleIf evaluation; it
        // stays false when no such service is available.
        ITargetVisuLight targetVisuLight = Utilities.TargetVisuLight;
        if (targetVisuLight != null)
        {
          targetVisuLight.Initialize(nProjectHandle, owningObjectGuid);
          _bTargetVisuLight = targetVisuLight.IsTargetVisuLight();
        }
      }
      else
      {
        _textIntellisenseEditorFactory = null;
        _inputAssistantEditorFactory = null;
        _inputAssistantEditorWithUnitConversionFactory = null;
        _traceEditorFactory = null;
        _trace2EditorFactory = null;
        _activeXEditorFactory = null;
        _imagePoolEditorFactory = null;
        _imagePoolWithDefaultEditorFactory = null;
        _applicationEditorFactory = null;
      }
    }

    /// <summary>
    /// Runs only when a style exists. It derives _namedColors and _namedFonts from the style's
    /// color and font entries, narrowed by the TargetColors and TargetFonts constraints when these
    /// are present. Without a style both stay null, and callers then use plain uint colors and
    /// array-list fonts.
    /// </summary>
    private void FillStyleInfo()
    {
      if (_style != null)
      {
        IVisualElemTargetConstraint colorConstraint = FindTargetConstraint("TargetColors");
        _namedColors = this.DeriveNamedColors(Common.StyleUtilities.FilterStyleEntries(_style, VisualizationStyleEntryType.Color), colorConstraint);

        IVisualElemTargetConstraint fontConstraint = FindTargetConstraint("TargetFonts");
        _namedFonts = this.DeriveNamedFonts(Common.StyleUtilities.FilterStyleEntries(_style, VisualizationStyleEntryType.Font), fontConstraint);
      }
    }

    /// <summary>
    /// Skips entries marked "hide". It keeps an entry when no font constraint exists or when
    /// ContainsTargetFont accepts it, and wraps each kept entry as a NamedStyleFont.
    /// </summary>
    private ICollection<INamedFontDescription> DeriveNamedFonts(ICollection<IVisualizationStyleEntry> fonts, IVisualElemTargetConstraint optFontConstraint)
    {
      List<INamedFontDescription> resultFonts = new List<INamedFontDescription>();
      // The constraint's Tag is expected to carry the allowed target fonts.
      IVisualTargetFonts constraintFonts = optFontConstraint != null ? optFontConstraint.Tag as IVisualTargetFonts : null;
      foreach (IVisualizationStyleEntry styleFontEntry in fonts)
      {
        Debug.Assert(styleFontEntry.Type == VisualizationStyleEntryType.Font, "styleFontEntry.Type == VisualizationStyleEntryType.Font");
        if (styleFontEntry.HasAttribute("hide"))
        {
          continue;
        }

        IVisualizationStyleFont styleFontData = (IVisualizationStyleFont)styleFontEntry.Value;
        if (optFontConstraint == null || this.ContainsTargetFont(constraintFonts, styleFontData))
          resultFonts.Add(new NamedStyleFont(styleFontEntry));
      }
      // An empty result is returned as null, so callers only need to test for null to choose
      // named-font mode.
      return resultFonts.Count == 0 ? null : resultFonts;
    }

    /// <summary>
    /// Accepts every font when the constraint lists no target fonts. Otherwise some target font
    /// must match the name ignoring case, list the size in its pipe-separated Sizes, and list the
    /// style keyword in its pipe-separated Styles. Example: Arial, size 12, Bold matches a target
    /// "arial" with Sizes "10|12" and Styles "regular|bold".
    /// </summary>
    private bool ContainsTargetFont(IVisualTargetFonts constraintFonts, IVisualizationStyleFont styleFont)
    {
      Debug.Assert(constraintFonts != null, "constraintFonts != null");
      Debug.Assert(styleFont != null, "styleFontData != null");

      if (constraintFonts.TargetFonts == null)
      {
        return true;
      }

      return Array.FindIndex(constraintFonts.TargetFonts, delegate(IVisualTargetFont targetFont)
      {
        if (!targetFont.FontName.Equals(styleFont.Name, StringComparison.OrdinalIgnoreCase))
        {
          return false;
        }

        // The size is compared as the exact text of its ToString form, so the entries in Sizes
        // must be written the same way.
        string size = styleFont.Size.ToString();
        string[] targetSizes = targetFont.Sizes.Split(new char[] { '|' });
        if (Array.IndexOf(targetSizes, size) == -1)
        {
          return false;
        }

        // Only exactly Bold, Italic or Bold|Italic map to their keywords; any other FontStyle
        // value, including combinations with Underline or Strikeout, counts as "regular".
        string styleStyle = "regular";
        if (styleFont.Style == FontStyle.Bold)
        {
          styleStyle = "bold";
        }
        else if (styleFont.Style == FontStyle.Italic)
        {
          styleStyle = "italic";
        }
        else if (styleFont.Style == (FontStyle.Bold | FontStyle.Italic))
        {
          styleStyle = "bold_italic";
        }

        string[] targetStyles = targetFont.Styles.Split(new char[] { '|' });

        return Array.IndexOf(targetStyles, styleStyle) >= 0;
      }) >= 0;
    }

    /// <summary>
    /// Skips entries marked "hide". It keeps a color when no constraint exists or when the
    /// constraint's Color array holds an equal color, and turns each kept entry into a row through
    /// NamedColorHelper built from the color, its key and its localized key. An empty result
    /// becomes null.
    /// </summary>
    private Object[][] DeriveNamedColors(ICollection<IVisualizationStyleEntry> colors, IVisualElemTargetConstraint optColorConstraints)
    {
      List<Object[]> resultColors = new List<Object[]>();
      Color[] constraintColors = optColorConstraints != null ? optColorConstraints.Tag as Color[] : null;
      foreach (IVisualizationStyleEntry color in colors)
      {
        Debug.Assert(color.Type == VisualizationStyleEntryType.Color, "color.Type == VisualizationStyleEntryType.Color");
        if (color.HasAttribute("hide"))
        {
          continue;
        }

        Color colorData = (Color)color.Value;
        // System.Drawing Color equality also compares how a color was created, so a named color
        // and an ARGB color with the same components are not equal here.
        if (optColorConstraints == null || Array.FindIndex(constraintColors, delegate(Color cConstraint) { return cConstraint == colorData; }) >= 0)
          resultColors.Add(NamedColorHelper.CreateNamedColor(colorData, color.Key, color.LocalizedKey));

      }
      return resultColors.Count == 0 ? null : resultColors.ToArray();
    }

    /// <summary>
    /// The caller is passed to apply actions, trace bundles, dynamic-array buttons and the
    /// multi-selection helper, and its TypeName sets the index placeholder option.
    /// </summary>
    internal void SetCaller(GenericVisualElem caller)
    {
      this._caller = caller;
    }

    /// <summary>
    /// Matches the constraint name exactly and case-sensitively, returns the first match, and
    /// returns null when there are no constraints or no match.
    /// </summary>
    private IVisualElemTargetConstraint FindTargetConstraint(string stConstaint)
    {
      if (_targetConstraints != null)
      {
        foreach (IVisualElemTargetConstraint constraint in _targetConstraints)
        {
          if (constraint.Name.Equals(stConstaint))
          {
            return constraint;
          }
        }
      }
      return null;
    }

    #region Properties

    /// <summary>Gets / sets a value to set in all created nodes as a tag.<BR></BR> 
    ///</summary>
    public object TagToSetInAllCreatedNodes
    {
      get
      {
        return _tagToSet;
      }

      // When this is non-null, CreatePropertyNode copies it into item.Tag early on; later steps
      // for color, font, IntValueRange, StyleOrOwnValue and named fonts can still overwrite that
      // Tag.
      set
      {
        _tagToSet = value;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Builds a one-element list in the form the color wrappers expect: a raw uint when no named
    /// colors exist, or a NamedStyleColor when they do. A null value becomes a fixed uint default,
    /// or the first named color when named colors exist; a value of any other type yields an empty
    /// list.
    /// </summary>
    private ArrayList DeriveColorArrayListValue(object configuredValue, object[][] namedColors)
    {
      Debug.Assert(namedColors == null || namedColors.Length > 0, "namedColors == null || namedColors.Length > 0");

      ArrayList newConfiguration = new ArrayList();
      if (configuredValue == null)
      {
        if (namedColors == null)
        {
          newConfiguration.Add(16777215u);
        }
        else
        {
          newConfiguration.Add(new NamedStyleColor(NamedColorHelper.GetColor(namedColors[0]), NamedColorHelper.GetCanonicalName(namedColors[0])));
        }
      }
      else if (configuredValue is uint)
      {
        newConfiguration.Add(configuredValue);
      }
      else if (configuredValue is NamedStyleColor)
      {
        if (namedColors == null)
        {
          // Without named colors, a NamedStyleColor is reduced to its original color's ARGB value;
          // the cast to uint keeps the bit pattern of the signed int.
          Color originalColor = ((NamedStyleColor)configuredValue).OriginalColor;
          newConfiguration.Add((uint)originalColor.ToArgb());
        }
        else
        {
          newConfiguration.Add(configuredValue);
        }
      }

      return newConfiguration;
    }

    /// <summary>
    /// An IFontDescription already stored on the node takes priority over the values of the child
    /// nodes. The named-font decision reads the field _namedFonts; the only caller passes that same
    /// field as namedFonts.
    /// </summary>
    private ArrayList DeriveFontArrayListValue(ArrayList explictFontConfiguration, IFontDescription newFontConfiguration, ICollection<INamedFontDescription> namedFonts)
    {
      Debug.Assert(namedFonts == null || namedFonts.Count > 0, "namedFonts == null || namedFonts.Length > 0");

      ArrayList newConfiguration = new ArrayList();
      if (newFontConfiguration != null)
      {
        if (_namedFonts != null)
        {
          newConfiguration.Add(newFontConfiguration);
        }
        else
        {
          // Without named fonts, the stored description is turned into the array-list font form.
          newConfiguration = FontArrayListHelper.CreateArrayListFont(newFontConfiguration);
        }  
        return newConfiguration;
      }   
      
      if (_namedFonts != null)
      {
        // In named-font mode, child values that form an array-list font configuration are turned
        // into a description; anything else falls back to the default font.
        if (FontArrayListHelper.IsArrayListFontConfiguration(explictFontConfiguration))
        {
          newConfiguration.Add(FontArrayListHelper.CreateFontDescription(explictFontConfiguration));
        }
        else
        {
          newConfiguration.Add(FontDescription.DefaultFont);
        }
        return newConfiguration;
      }
      
      // Without named fonts and without a stored description, the child values are returned
      // unchanged.
      return explictFontConfiguration;
    }

    /// <summary>
    /// Chooses a wrapper from the editor type name: "Color" needs a basic node, while "Font" and
    /// "GradientColor" need a structured node. It also sets item.Type and, in some cases, item.Tag.
    /// For any other name, or when the node is not the required kind, it returns null and the item
    /// gets no wrapper.
    /// </summary>
    private IPropertyViewObjectWrapper GetPropertyViewObjectWrapperFromName(ITypeNode node, IPropertyViewItem item, string stName)
    {
      if (stName.Equals("Color"))
      {
        IBasicTypeNode basicNode = node as IBasicTypeNode;
        if (basicNode != null)
        {
          item.Type = PropertyViewType.Color;
          // In named mode the Tag holds the named color table so the view can offer color names.
          ArrayList newConfiguration = DeriveColorArrayListValue(basicNode.Value, _namedColors);
          if (_namedColors != null)
          {
            Debug.Assert(_style != null, "_style != null");
            item.Tag = _namedColors;
            return new NamedColorPropertyWrapper(newConfiguration, _style);
          }

          // Without named colors, the Tag holds the TargetColors constraint's tag, if there is
          // such a constraint.
          IVisualElemTargetConstraint colorConstraint = FindTargetConstraint("TargetColors");
          if (colorConstraint != null)
          {
            item.Tag = colorConstraint.Tag;
          }

          return new ColorPropertyWrapper(newConfiguration);
        }
      }
      else if (stName.Equals("Font"))
      {
        IStructuredTypeNode structTypeNode = node as IStructuredTypeNode;
        if (structTypeNode != null)
        {
          // Collects the values of the basic children in child order, using the type's default
          // object when a value is null; children that are not basic nodes are skipped.
          ArrayList explictFontConfiguration = new ArrayList();
          foreach (ITypeNode child in node)
          {
            if (child is BasicTypeNode)
            {
              IBasicTypeNode basicChildNode = child as IBasicTypeNode;
              if (basicChildNode.Value != null)
              {
                explictFontConfiguration.Add(basicChildNode.Value);
              }
              else
              {
                explictFontConfiguration.Add(IECTypeConverter.GetObjectFromIECType(basicChildNode.Type.Class));
              }
            }
          }

          item.Type = PropertyViewType.ColorFont;
          IStructuredTypeNodeHasValue typeNodeHasValue = node as IStructuredTypeNodeHasValue;
          // The current font is the first element of the node's value list, but only when that
          // element is an IFontDescription.
          ArrayList currentValue = typeNodeHasValue != null ? typeNodeHasValue.Value as ArrayList : null;
          IFontDescription fontDescription = currentValue != null && currentValue.Count >= 1 ? currentValue[0] as IFontDescription : null;
          ArrayList newConfiguration = this.DeriveFontArrayListValue(explictFontConfiguration, fontDescription, _namedFonts);
          if (_namedFonts != null)
          {
            Debug.Assert(_style != null, "_style != null");
            item.Tag = _namedFonts;
            return new NamedFontPropertyWrapper(newConfiguration, _style);
          }

          IVisualElemTargetConstraint fontConstraint = FindTargetConstraint("TargetFonts");
          IVisualElemTargetConstraint colorConstraint = FindTargetConstraint("TargetColors");
          if (fontConstraint != null)
          {
            // The Tag becomes a list holding the font constraint's tag, followed by the color
            // constraint's tag when one exists; the wrapper receives only the font tag.
            ArrayList tagsForFont = new ArrayList();
            tagsForFont.Add(fontConstraint.Tag);
            if (colorConstraint != null)
            {
              tagsForFont.Add(colorConstraint.Tag);
            }

            item.Tag = tagsForFont;
            return new ColorFontPropertyWrapper(newConfiguration, fontConstraint.Tag);
          }

          return new ColorFontPropertyWrapper(newConfiguration, null);
        }
      }
      else if (stName.Equals("GradientColor"))
      {
        IStructuredTypeNode structTypeNode = node as IStructuredTypeNode;
        if (structTypeNode != null)
        {
          // Gradient children are collected in order. The three color members are normalized the
          // same way as a single color, and the remaining children use their value or the type
          // default.
          ArrayList configuration = new ArrayList();
          foreach (ITypeNode child in node)
          {
            if (child is BasicTypeNode)
            {
              IBasicTypeNode basicChildNode = child as IBasicTypeNode;
              if (basicChildNode.Name.Equals("m_Color_1") || basicChildNode.Name.Equals("m_Color_2") || basicChildNode.Name.Equals("m_Color_Bright"))
              {
                if (basicChildNode != null)
                {
                  if (basicChildNode.Value == null)
                  {
                    // A color member whose value is neither null, a uint nor a NamedStyleColor
                    // adds nothing to the list.
                    configuration.Add(IECTypeConverter.GetObjectFromIECType(basicChildNode.Type.Class));
                  }
                  else if (basicChildNode.Value is uint)
                  {
                    configuration.Add(basicChildNode.Value);
                  }
                  else if (basicChildNode.Value is NamedStyleColor)
                  {
                    if (_namedColors == null)
                    {
                      Color originalColor = ((NamedStyleColor)basicChildNode.Value).OriginalColor;
                      configuration.Add((uint)originalColor.ToArgb());
                    }
                    else
                    {
                      configuration.Add(basicChildNode.Value);
                    }
                  }
                }
              }
              else if (basicChildNode.Value != null)
              {
                configuration.Add(basicChildNode.Value);
              }
              else
              {
                configuration.Add(IECTypeConverter.GetObjectFromIECType(basicChildNode.Type.Class));
              }
            }
          }

          item.Type = PropertyViewType.GradientColour;
          // The gradient wrapper receives the named colors, which may be null, together with the
          // style.
          return new GradientColourPropertyWrapper(configuration, _namedColors, _style);
        }
      }

      return null;
    }

    /// <summary>
    /// The ComplexEditor attribute holds a GUID string, and the component manager creates the
    /// instance for it. If that instance is not an editor factory, an error message is shown and
    /// null is returned. new Guid throws a FormatException when the text is not a valid GUID.
    /// </summary>
    private IPropertyViewEditorFactory GetComplexEditor(ITypeNode typeNode)
    {
      IPropertyViewEditorFactory editorFactory = null;

      if (typeNode.Attributes.HasAttribute("ComplexEditor"))
      {
        string guid = typeNode.Attributes.GetAttributeValue("ComplexEditor");
        Guid compGuid = new Guid(guid);

        object o = ComponentManager.Singleton.CreateInstance(compGuid);

        if (o is IPropertyViewEditorFactory)
        {
          editorFactory = (IPropertyViewEditorFactory)o;
        }
        else
        {
          String message = String.Format(Strings.NoIPropertyViewEditorFactory_Message, guid);
          SystemInstances.Engine.MessageService.Error(message);
        }
      }
      return editorFactory;
    }

    /// <summary>
    /// Works like GetComplexEditor, but for the ComplexRenderer attribute and renderer factories.
    /// </summary>
    private IPropertyViewRendererFactory GetComplexRenderer(ITypeNode typeNode)
    {
      IPropertyViewRendererFactory rendererFactory = null;
      if (typeNode.Attributes.HasAttribute("ComplexRenderer"))
      {
        string guid = typeNode.Attributes.GetAttributeValue("ComplexRenderer");
        Guid compGuid = new Guid(guid);

        object o = ComponentManager.Singleton.CreateInstance(compGuid);

        if (o is IPropertyViewRendererFactory)
        {
          rendererFactory = (IPropertyViewRendererFactory)o;
        }
        else
        {
          String message = String.Format(Strings.NoIPropertyViewRendererFactory_Message, guid);
          SystemInstances.Engine.MessageService.Error(message);
        }
      }
      return rendererFactory;
    }

    /// <summary>
    /// Walks up from tn's parent and tries to localize the key in each ancestor's library. It
    /// returns the first translation found and returns null at the root or at the first ancestor
    /// that is not an ITypeNode3. tn's own library is not tried here, because DeriveCategory has
    /// already tried it.
    /// </summary>
    private string TrytoDeriveRecursiveCategory(ITypeNode3 tn, string stSingleCategoryKey)
    {
      Debug.Assert(tn != null, "tn != null");
      Debug.Assert(stSingleCategoryKey != null, "stSingleCategoryKey != null");

      ITypeNode3 parent = tn.Parent as ITypeNode3;
      if (parent != null)
      {
        if (parent.LibraryId != null)
        {
            string stLocalized = LocalizedProperties.Singleton.GetLocalizedName(parent.LibraryId, stSingleCategoryKey);
            if (stLocalized != null)
            {
                return stLocalized;
            }
        }

        return TrytoDeriveRecursiveCategory(parent, stSingleCategoryKey);
      }
      return null;
    }

    /// <summary>
    /// A Category attribute holds keys separated by '|'. Each key is localized through the node's
    /// library, then through its ancestors, and otherwise kept as written. The joined result is
    /// used only if at least one key was translated: "Pos|Extra" with only Pos translated to
    /// "Position" gives "Position|Extra", while no translations give back the raw attribute.
    /// Without a Category, the parent item's category is inherited, or an empty string is used when
    /// there is no parent.
    /// </summary>
    private string DeriveCategory(ITypeNode node, IPropertyViewNode parentNode)
    {
      string configuredCategoryId = null;
      if (node.Attributes.HasAttribute("Category"))
      {
        configuredCategoryId = node.Attributes.GetAttributeValue("Category");
      }

      if (!String.IsNullOrEmpty(configuredCategoryId) )
      {
        ITypeNode3 typeNode3 = node as ITypeNode3;
        if (typeNode3 != null && typeNode3.LibraryId != null
          && !node.Attributes.HasAttribute("NoLocalization"))
        {
          // RemoveEmptyEntries drops empty keys from the translated result, but the raw attribute
          // returned when nothing is translated keeps them.
          string[] stArCategoryKeys = configuredCategoryId.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
          List<string> lstCategories = new List<string>();
          bool bDidRealTranslation = false;

          foreach (string stSingleCategoryKey in stArCategoryKeys)
          {
              string stLocalized = LocalizedProperties.Singleton.GetLocalizedName(typeNode3.LibraryId, stSingleCategoryKey);
              if (stLocalized != null)
              {
                  bDidRealTranslation = true;
                  lstCategories.Add(stLocalized);
              }
              else
              {
                  // try to derive the recursive nodes
                  stLocalized = TrytoDeriveRecursiveCategory(typeNode3, stSingleCategoryKey);
                  if (stLocalized != null)
                  {
                      bDidRealTranslation = true;
                      lstCategories.Add(stLocalized);
                  }
                  else
                  {
                      lstCategories.Add(stSingleCategoryKey);
                  }
              }
          }

          if (lstCategories.Count > 0)
          {
             if (bDidRealTranslation)
             {
                 return String.Join("|", lstCategories.ToArray());   
             }
          }
        }
        return configuredCategoryId;
      }

      if (parentNode == null)
      {
        return String.Empty;
      }

      return parentNode.Item.Category;
    } 

    /// <summary>
    /// Clears the lowest bit (value 1) of the flags that CreatePropertyNode later stores as the
    /// node's AdditionalFlag.
    /// </summary>
    private static void RemoveCallOnChangeOnlyFlag(ref int flags)
    {
      flags = flags & ~1;
    }

    /// <summary>
    /// Builds one property item and node in stages, and each later stage may override an earlier
    /// one. The stages run in this order: base fields, node-kind type, apply buttons, EditorType
    /// dispatch, MultiLineString, multi-selection editor, enum detection, string editors, basic
    /// values, ConfigurationType booleans, complex editor and renderer, button attributes, node id
    /// and sort flag, append and registration, and finally an optional font-color sibling.
    /// </summary>
    private IPropertyViewNode CreatePropertyNode(ITypeNode node, IPropertyViewNode parentNode, IPropertyViewNode childNode, string stName)
    {           
      // Flags start with bit value 1 set. Trace2, DataArray and Application clear that bit, and
      // variable-with-conversion items add bit value 2.
      int iAdditionalFlags = 1;

      IPropertyViewNodeItemFactory itemNodeFactory = (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory);
      IPropertyViewItem item = itemNodeFactory.CreatePropertyViewItem();

      item.Name = stName;

      // A description override from the recursive info takes precedence over the localized
      // description.
      string recOverrideDesc = _recursiveInfo.GetOverrideDescriptionIf(node);
      if (recOverrideDesc == null)
      {
        item.Description = LocalizedProperties.Singleton.GetDescription(node);
      }
      else
      {
        item.Description = recOverrideDesc;
      }
      // The default data object and type come from the IEC type class; later steps often replace
      // both.
      item.DataObject = IECTypeConverter.GetObjectFromIECType(node.Type.Class);
      item.Type = IECTypeConverter.GetPropertyViewTypeFromIECType(node.Type.Class);

      if (_tagToSet != null)
      {
        item.Tag = _tagToSet;
      }

      // Write access requires an Editable attribute equal to "True", ignoring case.
      if (NodeIsEditable(node))
      {
        item.Access = PropertyViewAccess.Write;
      }
      else
      {
        item.Access = PropertyViewAccess.Read;
      }

      item.Category = DeriveCategory(node, parentNode);

      if (node is IBasicTypeNode)
      {
        IBasicTypeNode basicNode = node as IBasicTypeNode;
        // Basic nodes that accept expressions are edited as strings, whatever their IEC type.
        if (basicNode.AcceptsExpression)
        {
          item.Type = PropertyViewType.String;
        }
      }

      // Structured nodes become categories, unless they carry a BOOL ConfigurationType with a
      // parsable default; those become checkboxes preset to that default.
      if (node is IStructuredTypeNode)
      {
        item.Type = PropertyViewType.Category;
        if (node.Attributes.HasAttribute("ConfigurationType"))
        {
          object defValue = GetDefaultBoolValue(node);
          if (defValue != null && defValue is bool)
          {
            item.Type = PropertyViewType.Boolean;
            item.DataObject = (bool)defValue;
          }
        }
      }
      else if (node is IArrayTypeNode)
      {
        // Arrays are shown as strings when editable and as categories otherwise.
        if (NodeIsEditable(node))
        {
          item.Type = PropertyViewType.String;
        }
        else
        {
          item.Type = PropertyViewType.Category;
        }
      }

      // ExpressionAllowed must equal "True" exactly, including case, unlike the case-insensitive
      // Editable check.
      bool exprAllowed = node.Attributes.HasAttribute("ExpressionAllowed") ? node.Attributes.GetAttributeValue("ExpressionAllowed").Equals("True") : false;
      // The source and target nodes are kept in fields across calls. An Apply node receives
      // whichever ApplySource and ApplyTarget nodes were seen most recently in visiting order, or
      // null if none has been seen yet.
      if (node.Attributes.HasAttribute("ApplySource"))
      {
        _applySourceNode = node;
      }

      if (node.Attributes.HasAttribute("ApplyTarget"))
      {
        _applyTargetNode = node;
      }

      if (node.Attributes.HasAttribute("Apply"))
      {
        item.Type = PropertyViewType.Button;
        item.DataObject = new TypeNodeAction(_applySourceNode, this._applyTargetNode, this._caller);
      }

      // editorType is kept for the later checks even when the dispatch below is skipped.
      String editorType = String.Empty;
      if (node.Attributes.HasAttribute("EditorType"))
      {
        editorType = node.Attributes.GetAttributeValue("EditorType");
        // The dispatch is skipped only for a Color editor on a node that allows expressions, so
        // such a node keeps its string-like type.
        if (!exprAllowed || !editorType.Equals("Color"))
        {
          if (editorType.Equals("DynamicTextList")
            || editorType.Equals("Trace")
            || editorType.Equals("Trace2")
            || editorType.Equals("Time")
            || editorType.Equals("AttachedElementInstance")
            || editorType.Equals("DataArray")
            || editorType.Equals("ActiveX")
            || editorType.Equals("Image")
            || editorType.Equals("ImageWithDefaultValue")
            || editorType.Equals("IntValueRange")
            || editorType.Equals("Application")
            || editorType.Equals("DynamicImageList")
            || editorType.Equals("StyleOrOwnValue"))
          {
            // Every branch except Time and AttachedElementInstance reads basicNode.Value, so nodes
            // with those editor types are expected to be basic nodes.
            IBasicTypeNode basicNode = node as IBasicTypeNode;
            if (editorType.Equals("DynamicTextList"))
            {
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = IECTypeConverter.GetObjectFromIECType(node.Type.Class);
              }
              item.Type = PropertyViewType.DynamicTextList;
            }
            else if (editorType.Equals("DynamicImageList"))
            {
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = IECTypeConverter.GetObjectFromIECType(node.Type.Class);
              }
              item.Type = PropertyViewType.DynamicImageList;
            }
            else if (editorType.Equals("Trace"))
            {
              // configurable trace
              item.Type = PropertyViewType.Button;
              // A stored value is used as is; an empty trace starts as a new NameGuidObject.
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = new NameGuidObject();
              }
              item.EditorFactory = _traceEditorFactory;
            }
            else if (editorType.Equals("Time"))
            {
              // time
              ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(_descriptionTree, "Resolution");
              bool isMicrosec = false;
              if (nodes != null
                && 0 < nodes.Length
                && (nodes[0] is IBasicTypeNode))
              {
                IBasicTypeNode basicRes = (IBasicTypeNode)nodes[0];
                if (basicRes.Value != null && basicRes.Value is String)
                {
                  String sRes = (String)basicRes.Value;
                  isMicrosec = "MICROSECONDS".Equals(sRes);
                }
              }
              item.EditorFactory =
                    new TimeEditorFactory(isMicrosec);
              item.RendererFactory =
                    new TimeRendererFactory(isMicrosec);
            }
            else if (editorType.Equals("AttachedElementInstance"))
            {
              // element instance
              String type = node.Attributes.GetAttributeValue("AttachedInstanceType");
                              // The editor and the renderer both receive the AttachedInstanceType
                              // attribute along with the project context.
                              item.EditorFactory =
                                    new InputAssistantAttachedElementInstanceEditorFactory(_nProjectHandle, _owningObjectGuid, type);
              item.RendererFactory =
                  new AttachedElementInstanceRendererFactory(_nProjectHandle, _owningObjectGuid, type);
            }
            else if (editorType.Equals("Trace2"))
            {
              // visualization trace
              RemoveCallOnChangeOnlyFlag(ref iAdditionalFlags);
              item.Type = PropertyViewType.Button;
              // An empty value gets a new bundle around a fresh trace packet. A stored value is
              // used only if it is an ElementPacketBundle; otherwise the data object becomes null
              // and no element is set.
              ElementPacketBundle traceBndl = null;
              if (basicNode.Value == null)
              {
                traceBndl = new ElementPacketBundle(PELTELOR.ElreVia.VisualElem.Trace.Objects.TraceMgrPacket.CreateInstance());
              }
              else
              {
                traceBndl = basicNode.Value as ElementPacketBundle;
              }
              item.DataObject = traceBndl;
              if (traceBndl != null)
              {
                // The bundle keeps a reference to the calling element, so the trace editor can
                // reach it.
                traceBndl.Element = _caller;
              }
              item.EditorFactory = _trace2EditorFactory;
              item.RendererFactory = new TraceRendererFactory();
            }
            else if (editorType.Equals("DataArray"))
            {
              // data array
              RemoveCallOnChangeOnlyFlag(ref iAdditionalFlags);
              item.Type = PropertyViewType.Button;
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = String.Empty;
              }
              // Data arrays are edited through the general input-assistant factory, shown behind a
              // button.
              item.EditorFactory = _inputAssistantEditorFactory;
            }
            else if (editorType.Equals("ActiveX"))
            {
              item.Type = PropertyViewType.Button;
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = String.Empty;
              }
              item.EditorFactory = _activeXEditorFactory;
            }
            else if (editorType.Equals("Image"))
            {
              item.Type = PropertyViewType.Button;
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = String.Empty;
              }
              item.EditorFactory = _imagePoolEditorFactory;
            }
            else if (editorType.Equals("ImageWithDefaultValue"))
            {
              item.Type = PropertyViewType.Button;
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = String.Empty;
              }
              item.EditorFactory = _imagePoolWithDefaultEditorFactory;
            }
            else if (editorType.Equals("Application"))
            {
              RemoveCallOnChangeOnlyFlag(ref iAdditionalFlags);
              item.Type = PropertyViewType.Button;
              if (basicNode.Value == null)
              {
                item.DataObject = new NameGuidObject();
              }
              else
              {
                item.DataObject = basicNode.Value;
              }
              item.EditorFactory = _applicationEditorFactory;
              // The application renderer is created with the same project handle and owning object
              // as the editor factory.
              item.RendererFactory = new ApplicationRendererFactory(_nProjectHandle, _owningObjectGuid);
            }
            else if (editorType.Equals("IntValueRange"))
            {
              item.Type = PropertyViewType.IntValueRange;
              if (node.Attributes.HasAttribute("SetValueRange"))
              {
                // The range text from SetValueRange travels in the Tag; an empty value is shown as
                // an empty string.
                item.Tag = node.Attributes.GetAttributeValue("SetValueRange");
              }
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = String.Empty;
              }
            }
            else if (editorType.Equals("StyleOrOwnValue"))
            {
              item.Type = PropertyViewType.StyleNamedValue;
              if (node.Attributes.HasAttribute("StyleDefaultValue"))
              {
                // The style default value name from StyleDefaultValue travels in the Tag.
                item.Tag = node.Attributes.GetAttributeValue("StyleDefaultValue");
              }
              if (basicNode.Value != null)
              {
                item.DataObject = basicNode.Value;
              }
              else
              {
                item.DataObject = String.Empty;
              }
            }
          }
          else
          {
            // Color, Font, GradientColor and unknown editor types go through the wrapper lookup;
            // unknown names leave ObjectWrapper null.
            item.ObjectWrapper = GetPropertyViewObjectWrapperFromName(node, item, editorType);
          }
        }
        // Multi-line strings use the text editor dialog when that factory exists, and otherwise a
        // variable-only multi-line type.
        if (editorType.Equals("MultiLineString"))
        {
          if (_textIntellisenseEditorFactory == null)
          {
            item.Type = PropertyViewType.MultiLineVariableOnly;
          }
          else
          {
            item.EditorFactory = _textIntellisenseEditorFactory;
            item.Type = PropertyViewType.Dialog;
          }

        }
        IPropertyViewEditorFactory typeSpecificMultiValueFactory = null;
        IPropertyViewRendererFactory typeSpecificRendererFactory = null;
        // The multi-selection check runs for every editor type after the dispatch above, so when
        // it applies it overrides the editor, the renderer and the type.
        if (MultiSelectionDialogHelper.HasMultiSelectionDialogEditor(editorType, node, _nProjectHandle, _owningObjectGuid, _caller, out typeSpecificMultiValueFactory, out typeSpecificRendererFactory))
        {
          item.EditorFactory = typeSpecificMultiValueFactory;
          item.Type = PropertyViewType.Dialog;
          item.RendererFactory = typeSpecificRendererFactory;
        }
      }

      // Enum detection runs after the editor dispatch; when it finds an enum, it replaces both the
      // type and the ObjectWrapper chosen before.
      CheckForEnumNode(node, item, _bTargetVisuLight);

      if (item.Type == PropertyViewType.String)
      {
        // The placeholder option lives on the single factory shared by every string item of this
        // visitor; it is true only when the caller's type name is "VisuFbElemTable".
        if (_inputAssistantEditorFactory != null && _caller != null && _inputAssistantEditorFactory is InputAssistantTextBoxEditorFactory)
        {
          ((InputAssistantTextBoxEditorFactory)_inputAssistantEditorFactory).SupportIndexPlaceholder = "VisuFbElemTable".Equals(_caller.TypeName);
        }

        if (_inputAssistantEditorWithUnitConversionFactory != null)
        {
          // Searches all ancestors for an EditorType of VariableWithConversion; ancestors with
          // other editor types do not stop the search.
          ITypeNode parent = node.Parent;
          bool withConversion = false;
          string parentEditorType = String.Empty;
          while (parent != null)
          {
            if (parent.Attributes.HasAttribute("EditorType"))
            {
              parentEditorType = parent.Attributes.GetAttributeValue("EditorType");
              if (parentEditorType.Equals("VariableWithConversion"))
              {
                withConversion = true;
                break;
              }
            }
            parent = parent.Parent;
          }

          if (withConversion)
          {
            // Bit value 2 marks conversion items; CreateAdditionalNodeForVariableConversion sets
            // the same bit on its extra node.
            iAdditionalFlags |= 2;
            item.EditorFactory = _inputAssistantEditorWithUnitConversionFactory;
            item.RendererFactory = new VariableWithConversionRendererFactory();            
          }
          else if (_inputAssistantEditorFactory != null)
          {
            item.EditorFactory = _inputAssistantEditorFactory;
          }
        }
        else if (_inputAssistantEditorFactory != null)
        {
          item.EditorFactory = _inputAssistantEditorFactory;
        }
      }

      // Basic nodes take their stored value as the data object, except for editor types that built
      // their own object above; a null value on an expression node becomes an empty string.
      if (node is BasicTypeNode && !editorType.Equals("DynamicTextList")
        && !editorType.Equals("Trace")
        && !editorType.Equals("Trace2")
        && !editorType.Equals("DataArray"))
      {
        IBasicTypeNode basicNode = node as IBasicTypeNode;
        if (basicNode.Value != null)
        {
          item.DataObject = basicNode.Value;
        }
        else if (basicNode.AcceptsExpression)
        {
          item.DataObject = String.Empty;
        }

        // Below a BOOL ConfigurationType node whose property item holds false, the child becomes
        // read-only; for example, an unchecked option locks its settings.
        if (node.Parent != null && node.Parent.Attributes.HasAttribute("ConfigurationType")
          && parentNode.Item.DataObject != null && parentNode.Item.DataObject is bool)
        {
          bool itemRO = (bool)parentNode.Item.DataObject;
          if (!itemRO)
          {
            item.Access = PropertyViewAccess.Read;
          }
        }
      }

      if (node.Attributes.HasAttribute("ConfigurationType"))
      {
        // Exactly one node carrying AssignDest must be found from this node; the checkbox starts
        // at the parsed default, and a bool value stored on that target replaces the default.
        ITypeNode[] targets = Utilities.FindTypeNodesByAttribute(node, "AssignDest");
        object defValue = GetDefaultBoolValue(node);
        if (defValue != null && defValue is bool
          && targets != null
          && targets.Length == 1)
        {
          item.DataObject = (bool)defValue;
          item.Type = PropertyViewType.Boolean;
          if (targets[0] is IBasicTypeNode)
          {
            Object basicValue = ((IBasicTypeNode)targets[0]).Value;
            if (basicValue is bool)
            {
              item.DataObject = (bool)basicValue;
            }
          }
        }
      }

      // A ComplexEditor or ComplexRenderer attribute overrides any editor or renderer chosen
      // earlier.
      IPropertyViewEditorFactory complexEditorFactory = GetComplexEditor(node);
      if (complexEditorFactory != null)
      {
        item.EditorFactory = complexEditorFactory;
      }


      IPropertyViewRendererFactory complexRendererFactory = GetComplexRenderer(node);
      if (complexRendererFactory != null)
      {
        item.RendererFactory = complexRendererFactory;
      }
      
      if (node.Attributes.HasAttribute("DynamicArray"))
      {
        if (item.DataObject is string)
        {
          // The clone needs the node to be a TypeNode that is also a GenericObject2, otherwise the
          // casts throw. The parent is set on the clone so it keeps its place in the tree.
          TypeNode storedNode = (TypeNode)((GenericObject2)(TypeNode)node).Clone();
          storedNode.Parent = node.Parent;
          item.DataObject = storedNode;
        }
        
        if (node.Attributes.HasAttribute("ProvideInsertButton"))
        {
          item.Type = PropertyViewType.Button;
          // One factory serves as both renderer and editor for the insert button, and the button
          // is always writable.
          InsertDynamicArrayNodeButtonRendererEditorFactory dynFactory = new InsertDynamicArrayNodeButtonRendererEditorFactory(this._caller);
          item.RendererFactory = dynFactory;
          item.EditorFactory = dynFactory;
          item.Access = PropertyViewAccess.Write;
        }
      }

      if (node.Attributes.HasAttribute("DisplayFrameReferencesConfiguration"))
      {
        item.Type = PropertyViewType.Button;
        FrameReferenceRendererEditorFactory frFactory = new FrameReferenceRendererEditorFactory();
        item.RendererFactory = frFactory;
        item.EditorFactory = frFactory;
        item.Access = PropertyViewAccess.Write;
      }

      if (node.Attributes.HasAttribute("StoreTypeNode"))
      {
        if (item.DataObject is string)
        {
          // StoreTypeNode keeps a clone of the node as the data object, without restoring its
          // parent.
          item.DataObject = ((GenericObject2)(TypeNode)node).Clone();
        }
      }

      if (node.Attributes.HasAttribute("ProvideDeleteButton") 
        && node.Parent != null
        && node.Parent is IDynamicArrayNode)
      {
        item.Type = PropertyViewType.Button;
        // Delete buttons exist only directly under a dynamic array node; the factory receives the
        // CRC id of that array's parent.
        DeleteDynamicArrayNodeButtonRendererEditorFactory dynFactory = new DeleteDynamicArrayNodeButtonRendererEditorFactory(this._caller, node.Parent.Parent.CRCIdNumber);
        item.RendererFactory = dynFactory;
        item.EditorFactory = dynFactory;
        if (item.DataObject is string)
        {
          item.DataObject = ((GenericObject2)(TypeNode)node).Clone();
        }
      }

      // The new node's id is the type node's complete path, set through IPropertyViewNode3 and,
      // when available, again through the generic SetId function.
      childNode = itemNodeFactory.CreatePropertyViewNode();
      if (childNode is IPropertyViewNode3)
      {
          ((IPropertyViewNode3)childNode).SetId(node.CompletePath);
      }
      if (childNode is IPropertyViewNode4)
      {
        ((IPropertyViewNode4)childNode).AdditionalFlag = iAdditionalFlags;
      }
      childNode.Item = item;

      IPropertyViewNode3 node3 = childNode as IPropertyViewNode3;
      if (node3 != null)
      {
        if (node.Attributes.HasAttribute("SortFlag"))
        {
          // The node's own SortFlag wins. Otherwise the nearest ancestor with both a SortFlag and
          // Visible "false" (ignoring case) supplies it, so children of a hidden container inherit
          // its order. int.Parse throws on text that is not numeric.
          node3.SortFlag = int.Parse(node.Attributes.GetAttributeValue("SortFlag"));
        }
        else
        {
          for (ITypeNode parent = node.Parent; parent != null; parent = parent.Parent)
          {
            if (parent.Attributes.HasAttribute("SortFlag") && parent.Attributes.HasAttribute("Visible") &&
              parent.Attributes.GetAttributeValue("Visible").ToLowerInvariant().Equals("false"))
            {
              node3.SortFlag = int.Parse(parent.Attributes.GetAttributeValue("SortFlag"));
              break;
            }
          }
        }
      }

      if (childNode is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)childNode).IsFunctionAvailable("SetId"))
      {
        // The SetId call receives an XML payload of the form Input/Value whose text is the
        // complete path.
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.AppendChild(doc.CreateElement("Input"));
        doc.DocumentElement.AppendChild(doc.CreateElement("Value"));
        doc.DocumentElement["Value"].InnerText = node.CompletePath;

        ((IGenericInterfaceExtensionProvider)childNode).CallFunction("SetId", doc);
      }

      // The node is appended to its parent before it is registered in the tables.
      parentNode.AppendChild(childNode);


      // Hashtable indexer assignment overwrites existing keys, so a repeated CRC id or item maps
      // to the node created last.
      m_htPropertyViewItem2TypeNodeId[childNode.Item] = node.CRCIdNumber;
      m_htTypeNodeId2PropertyNode[node.CRCIdNumber] = childNode;
      m_htTypeNodeId2PropertyNode[node] = childNode;

      // A font-color sibling is added only in named mode with both named fonts and named colors,
      // and only if the item still ends up with a NamedFontPropertyWrapper after enum detection.
      if (editorType == "Font" && _namedFonts != null && _namedColors != null && childNode.Item.ObjectWrapper is NamedFontPropertyWrapper)
      {
        IPropertyViewItem fontColorItem = (IPropertyViewItem)item.Clone();
        fontColorItem.Name = Strings.Fontcolor;
        fontColorItem.Type = PropertyViewType.Color;
        fontColorItem.Tag = _namedColors;
        fontColorItem.Description = Strings.FontColorDescription;
        NamedFontPropertyWrapper namedFontWrapper = (NamedFontPropertyWrapper)childNode.Item.ObjectWrapper;
        // The color wrapper is built over the font wrapper's ArrayListObject, the font
        // configuration list it edits.
        fontColorItem.ObjectWrapper = new FontDescriptionNamedColorPropertyWrapper(namedFontWrapper.ArrayListObject, _style);
        IPropertyViewNode fontColorNode = itemNodeFactory.CreatePropertyViewNode();
        fontColorNode.Item = fontColorItem;        
        IPropertyViewNode3 fontColorNode3 = fontColorNode as IPropertyViewNode3;
        if (fontColorNode3 != null && node3 != null)
        { 
          if (node3.SortFlag > 0)
          {
            // The sibling sorts 10 after the font node when the font has a positive sort flag (30
            // gives 40), and its id is the font node's id followed by "fontcolor".
            fontColorNode3.SortFlag = node3.SortFlag + 10;
          }
          string parentId = node3.GetId();
          if (!String.IsNullOrEmpty(parentId))
          {
            fontColorNode3.SetId(parentId + "fontcolor");
          }
        }
        parentNode.AppendChild(fontColorNode);

        m_htPropertyViewItem2TypeNodeId[fontColorNode.Item] = node.CRCIdNumber;
        // The font-color node itself is also used as a key, mapping to the type node object.
        m_htPropertyViewItem2TypeNodeId[fontColorNode] = node;
      }
      
      return childNode;
    }
    
    /// <summary>
    /// Adds a writable child under the variable's node that holds the IVariableWithConversion value
    /// and carries flag bit 2. It takes the same id as that parent node, and it is not registered
    /// in the lookup tables.
    /// </summary>
    private IPropertyViewNode CreateAdditionalNodeForVariableConversion(ITypeNode node, IPropertyViewNode parentNode, string stName, IVariableWithConversion Value)
    {
      IPropertyViewNodeItemFactory itemNodeFactory = (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory);
      IPropertyViewItem item = itemNodeFactory.CreatePropertyViewItem();

      item.Name = stName;

      item.Description = Strings.ConversionNodeDesc;
      item.DataObject = Value;
      item.Type = PropertyViewType.String;
      item.Access = PropertyViewAccess.Write;

      item.Category = DeriveCategory(node, parentNode);

      item.RendererFactory = new ConversionOfVariableRendererFactory();
      item.EditorFactory = new ConversionForVariableEditorFactory(_nProjectHandle, _owningObjectGuid);

      // The id stays null when the parent is not an IPropertyViewNode3, and SetId then receives
      // null.
      string guidString = null;

      //copy the propertyview id        
      if (parentNode is IPropertyViewNode3)
      {
        IPropertyViewNode3 parentNode3 = parentNode as IPropertyViewNode3;
        guidString = parentNode3.GetId();
      }

      IPropertyViewNode childNode = itemNodeFactory.CreatePropertyViewNode();
      if (childNode is IPropertyViewNode3)
      {
        ((IPropertyViewNode3)childNode).SetId(guidString);
      }

      IPropertyViewNode4 node4 = childNode as IPropertyViewNode4;
      if (node4 != null)
      {
        node4.AdditionalFlag |= 2;
      }

      childNode.Item = item;

      parentNode.AppendChild(childNode);

      return childNode;
    }

    /// <summary>
    /// Looks up a string style entry named "&lt;key&gt;-&lt;element&gt;-Types" and splits it at
    /// '|'. Each part becomes an enum value prefixed with "&lt;key&gt;-&lt;element&gt;-". The
    /// display texts come from the style's localization of the whole string when it finds one, and
    /// otherwise from the raw parts. Example: key "K", element "E" and entry "A|B" give "K-E-A" and
    /// "K-E-B". Returns false, with both outputs null, when there is no style or no such string
    /// entry.
    /// </summary>
    private bool FindStyleTypes(string stKey, out string[] stlOriginalEnumValues, out string[] stlLocalizedEnumValues)
    {
      stlOriginalEnumValues = null;
      stlLocalizedEnumValues = null;

      string stLocalizedValue = String.Empty;
      string styleTypesKey = String.Format("{0}-{1}-Types", stKey, _stElementName);
      if (_style != null)
      {
        IVisualizationStyleEntry entry = null;
        if (_style.TryGetEntry(styleTypesKey, out entry) && entry.Type == VisualizationStyleEntryType.String)
        {
          string stValue = (string)entry.Value;
          stlOriginalEnumValues = stValue.Split(new char[] { '|' });

          for (int i = 0; i < stlOriginalEnumValues.Length; i++)
          {
            stlOriginalEnumValues[i] = stlOriginalEnumValues[i].Insert(0, String.Format("{0}-{1}-", stKey, _stElementName));
          }

          bool resultFromStyle = false;
          String localized = _style.Localization.GetLocalizedText(stValue, out resultFromStyle);
          if (resultFromStyle)
          {
            stlLocalizedEnumValues = localized.Split(new char[] { '|' });
          }
          else
          {
            stlLocalizedEnumValues = stValue.Split(new char[] { '|' });
          }

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Checks enum sources in order: EnumInfo on IBasicTypeNode3 nodes, then StyleTypes on the
    /// parent, then EnumValues for basic nodes that are not IBasicTypeNode3. A parent with
    /// StyleTypes and exactly three children only turns those children into enums that carry their
    /// own StyleTypes attribute.
    /// </summary>
    private void CheckForEnumNode(ITypeNode node, IPropertyViewItem item, bool bTargetVisuLight)
    {
      IBasicTypeNode basicNode = node as IBasicTypeNode;
      IBasicTypeNode3 basic3Node = node as IBasicTypeNode3;
      if (basicNode != null)
      {
        EnumPropertyWrapper propWrapper = null;
        if (basic3Node != null)
        {
          if (basic3Node.EnumInfo != null)
          {
            propWrapper = new EnumPropertyWrapper(basic3Node.EnumInfo, bTargetVisuLight);
          }
          else if (node.Parent != null && node.Parent.Attributes.HasAttribute("StyleTypes")
            && (node.Parent.ChildCount != 3 || node.Attributes.HasAttribute("StyleTypes")))
          {
            string[] stlOriginalEnumValues = null;
            string[] stlLocalizedEnumValues = null;
            if (this.FindStyleTypes(node.Parent.Attributes.GetAttributeValue("StyleTypes"), out stlOriginalEnumValues, out stlLocalizedEnumValues))
            {
              propWrapper = new EnumPropertyWrapper(stlOriginalEnumValues, stlLocalizedEnumValues);
            }
          }
        }
        else if (basicNode != null && basicNode.EnumValues.Length > 0)
        {
          propWrapper = new EnumPropertyWrapper(basicNode.EnumValues);
        }

        if (propWrapper != null)
        {
          item.Type = PropertyViewType.Enum;
          item.ObjectWrapper = propWrapper;
          // The node's current value becomes the preselected enum entry.
          if (basicNode.Value != null)
          {
            item.ObjectWrapper.StandardObject = basicNode.Value;
          }
        }
      }
    }
    #endregion

    #region ITypeNodeVisitor Member

    /// <summary>Interface Method.<BR></BR> 
    ///</summary>
    ///<param name="node">Current visited node.</param>
    public void visit(IBasicTypeNode node)
    {
      // Basic nodes are leaves, so they never push onto the parent stack. Their name can be
      // replaced by the grandparent-based override, and a conversion child is added when both the
      // variable and the conversion text are set.
      bool bHideCompleteSubTree;
      if (this.NodeIsVisible(node, out bHideCompleteSubTree))
      {
        string stName = LocalizedProperties.Singleton.GetName(node);
        ITypeNode parent = ((ITypeNode)node).Parent;
        if (parent != null)
        {
          string recordedName = this.GetDisplayNameOverride(parent);
          if (!string.IsNullOrEmpty(recordedName))
          {
            stName = recordedName;
          }
        }

        IPropertyViewNode parentNode = (IPropertyViewNode)m_ParentStack.Peek();
        IPropertyViewNode childNode = parentNode.GetChild(stName);
        IPropertyViewNode newNode = CreatePropertyNode(node, parentNode, childNode, stName);

        if (node.Value is IVariableWithConversion)
        {
          IVariableWithConversion varWithConversion = node.Value as IVariableWithConversion;
          if (!string.IsNullOrEmpty(varWithConversion.Variable) && !string.IsNullOrEmpty(varWithConversion.Conversion))
          {
            // The flat copy serves as the node for the conversion child's category lookup.
            ITypeNode fc = ((ITypeNode)node).FlatCopy;
            this.CreateAdditionalNodeForVariableConversion(fc, newNode, Strings.Conversion, varWithConversion);
          }
        }
      }
    }

    /// <summary>
    /// Uses the grandparent's DisplayNameId, localized through its library. Failing that, it uses
    /// the grandparent's DisplayName, but only when the parent carries VisuFbAnalyzeNumVar. Returns
    /// null when neither applies.
    /// </summary>
    private string GetDisplayNameOverride(ITypeNode parent)
    {
      ITypeNode pp = parent.Parent;
      string nameOverride = null;
      ITypeNode3 node3 = pp as ITypeNode3;
      if (node3 != null && node3.LibraryId != null && pp.Attributes.HasAttribute("DisplayNameId"))
      {
        nameOverride = LocalizedProperties.Singleton.GetLocalizedName(node3.LibraryId, pp.Attributes.GetAttributeValue("DisplayNameId"));
      }
      if (String.IsNullOrEmpty(nameOverride) && pp != null && parent.Attributes.HasAttribute("VisuFbAnalyzeNumVar") && pp.Attributes.HasAttribute("DisplayName"))
      {
        nameOverride = pp.Attributes.GetAttributeValue("DisplayName");
      }
      return nameOverride;
    }

    /// <summary>Interface Method.<BR></BR> 
    ///</summary>
    ///<param name="node">Current visited node.</param>
    public void visit(IPointerTypeNode node)
    {
      // A visible node gets its own property node. Children are visited when the subtree is not
      // hidden and VisibleChildren is "True". When this node is invisible, its children attach to
      // the current parent instead, which flattens the tree.
      bool bHideCompleteSubTree;
      IPropertyViewNode newNode = null;
      if (this.NodeIsVisible(node, out bHideCompleteSubTree))
      {
        string stName = LocalizedProperties.Singleton.GetName(node);
        IPropertyViewNode parentNode = (IPropertyViewNode)m_ParentStack.Peek();
        newNode = this.CreatePropertyNode(node, parentNode, newNode, stName);
      }

      if (!bHideCompleteSubTree)
      {
        if (this.NodeHasVisibleChilds(node))
        {
          if (newNode != null)
          {
            m_ParentStack.Push(newNode);
          }
          // Recursive info is pushed and popped around the children, so hiding rules match names
          // within this subtree.
          this._recursiveInfo.PushIfNeeded(node);
          foreach (ITypeNode child in node)
          {
            child.Accept(this);
          }
          this._recursiveInfo.PopIfNeeded(node);
          if (newNode != null)
          {
            m_ParentStack.Pop();
          }
        }
      }
    }

    /// <summary>Interface Method.<BR></BR> 
    ///</summary>
    ///<param name="node">Current visited node.</param>
    public void visit(IArrayTypeNode node)
    {
      // Follows the same visibility, flattening and push-pop pattern as pointer nodes.
      bool bHideCompleteSubTree;
      IPropertyViewNode newNode = null;
      if (this.NodeIsVisible(node, out bHideCompleteSubTree))
      {
        string stName = LocalizedProperties.Singleton.GetName(node);
        IPropertyViewNode parentNode = (IPropertyViewNode)m_ParentStack.Peek();
        newNode = this.CreatePropertyNode(node, parentNode, newNode, stName);
      }

      if (!bHideCompleteSubTree)
      {
        if (this.NodeHasVisibleChilds(node))
        {
          if (newNode != null)
          {
            m_ParentStack.Push(newNode);
          }
          this._recursiveInfo.PushIfNeeded(node);
          foreach (ITypeNode child in node)
          {
            child.Accept(this);
          }
          this._recursiveInfo.PopIfNeeded(node);
          if (newNode != null)
          {
            m_ParentStack.Pop();
          }
        }
      }
    }

    /// <summary>
    /// Uses the node's own DisplayNameId when the node has a library, otherwise its DisplayName. If
    /// DisplayNameId exists but has no translation, the result is null and DisplayName is not
    /// tried.
    /// </summary>
    private string GetDisplayNameNodeOverride(ITypeNode node)
    {
      ITypeNode3 node3 = node as ITypeNode3;
      if (node3 != null && node3.LibraryId != null && node.Attributes.HasAttribute("DisplayNameId"))
      {
        return LocalizedProperties.Singleton.GetLocalizedName(node3.LibraryId, node.Attributes.GetAttributeValue("DisplayNameId"));
      }
      else if (node.Attributes.HasAttribute("DisplayName"))
      {
        return node.Attributes.GetAttributeValue("DisplayName");
      }
      return null;
    }
    /// <summary>Interface Method.<BR></BR> 
    ///</summary>
    ///<param name="node">Current visited node.</param>
    public void visit(IStructuredTypeNode node)
    {
      // A structured node creates a property node only when its resolved name is non-empty;
      // unnamed structs are transparent, and their children attach to the current parent.
      bool bHideCompleteSubTree;
      IPropertyViewNode newNode = null;
      if (this.NodeIsVisible(node, out bHideCompleteSubTree))
      {
        string stName = LocalizedProperties.Singleton.GetName(node);

        string nodeOverrideDisplay = GetDisplayNameNodeOverride(node);
        if (!String.IsNullOrEmpty(nodeOverrideDisplay))
        {
          stName = nodeOverrideDisplay;
        }

        bool bCategory = ((stName != null) && (stName.Length > 0));

        if (bCategory == true)
        {
          IPropertyViewNode parentNode = (IPropertyViewNode)m_ParentStack.Peek();
          newNode = this.CreatePropertyNode(node, parentNode, newNode, stName);
        }
      }

      if (!bHideCompleteSubTree)
      {
        if (this.NodeHasVisibleChilds(node))
        {
          if (newNode != null)
          {
            m_ParentStack.Push(newNode);
          }
          this._recursiveInfo.PushIfNeeded(node);
          foreach (ITypeNode child in node)
          {
            child.Accept(this);
          }
          this._recursiveInfo.PopIfNeeded(node);
          if (newNode != null)
          {
            m_ParentStack.Pop();
          }
        }
      }
    }

    /// <summary>
    /// A visible dynamic array always visits its children under its new node, without the
    /// VisibleChildren check or recursive-info push. An invisible one visits its children under the
    /// current parent with recursive info, unless its whole subtree is hidden.
    /// </summary>
    public void visit(IDynamicArrayNode node)
    {
      bool bHideCompleteSubTree;
      if (this.NodeIsVisible(node, out bHideCompleteSubTree))
      {
        string stName = LocalizedProperties.Singleton.GetName(node);
        IPropertyViewNode parentNode = (IPropertyViewNode)m_ParentStack.Peek();
        IPropertyViewNode childNode = parentNode.GetChild(stName);
        IPropertyViewNode newNode = this.CreatePropertyNode(node, parentNode, childNode, stName);

        m_ParentStack.Push(newNode);
        foreach (ITypeNode child in node)
        {
          child.Accept(this);
        }
        m_ParentStack.Pop();
      }
      else
      {
        if (!bHideCompleteSubTree)
        {
          this._recursiveInfo.PushIfNeeded(node);
          foreach (ITypeNode child in node)
          {
            child.Accept(this);
          }
          this._recursiveInfo.PopIfNeeded(node);
        }
      }
    }

    /// <summary>
    /// The referenced visualization name becomes the category name. Children are visited only when
    /// this node is visible, and they attach to a new node only when that name is non-empty.
    /// </summary>
    public void visit(IVisualizationNode node)
    {
      bool bHideCompleteSubTree;
      if (this.NodeIsVisible(node, out bHideCompleteSubTree))
      {
        String stName = node.ReferencedVisualization;
        bool bCategory = (stName != null) && (stName.Length > 0);
        IPropertyViewNode newNode = null;
        if (bCategory)
        {
          IPropertyViewNode parentNode = (IPropertyViewNode)m_ParentStack.Peek();
          newNode = this.CreatePropertyNode(node, parentNode, newNode, stName);
          m_ParentStack.Push(newNode);
        }
        foreach (ITypeNode child in node)
        {
          child.Accept(this);
        }
        if (bCategory)
        {
          m_ParentStack.Pop();
        }
      }
    }

    #endregion

    #region Helper

    /// <summary>
    /// Returns a boxed bool only for a ConfigurationType of exactly "BOOL" whose
    /// ConfigurationDefault parses as a Boolean; a missing or unparsable default gives null.
    /// </summary>
    private object GetDefaultBoolValue(ITypeNode node)
    {
      object defaultBoolValue = null;
      if (node.Attributes.HasAttribute("ConfigurationType")
        && node != null
        && node.Attributes.HasAttribute("ConfigurationType")
        && "BOOL".Equals(node.Attributes.GetAttributeValue("ConfigurationType")))
      {
        string bdef = node.Attributes.GetAttributeValue("ConfigurationDefault");
        if (bdef != null && bdef.Length > 0)
        {
          try
          {
            defaultBoolValue = Boolean.Parse(bdef.ToLowerInvariant());
          }
          catch
            { }
        }
      }
      return defaultBoolValue;
    }

    /// <summary>
    /// True only when Editable equals "True", ignoring case.
    /// </summary>
    private bool NodeIsEditable(ITypeNode node)
    {
      return node.Attributes.HasAttribute("Editable") && String.Compare(node.Attributes.GetAttributeValue("Editable"), "True", StringComparison.OrdinalIgnoreCase) == 0;
    }

    private bool NodeHasEditableChilds(ITypeNode node)
    {
      return node.Attributes.HasAttribute("EditableChildren") && String.Compare(node.Attributes.GetAttributeValue("EditableChildren"), "True", StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Recursive-info hiding is checked first and can also request hiding of the whole subtree.
    /// CheckSupportGradientFill, when present, decides on its own: visible if the node's value is
    /// true or any active constraint is named in its pipe list. Otherwise the result is Visible
    /// equal to "True" (ignoring case) and VisibleIf; for example, Visible "true" with a false
    /// VisibleIf is hidden.
    /// </summary>
    private bool NodeIsVisible(ITypeNode node, out bool bHideCompleteSubTree)
    {
      bHideCompleteSubTree = false;
      bool bVisible = node.Attributes.HasAttribute("Visible") && String.Compare(node.Attributes.GetAttributeValue("Visible"), "True", StringComparison.OrdinalIgnoreCase) == 0;

      if (!_recursiveInfo.Empty && _recursiveInfo.IsHidden(node.Name, out bHideCompleteSubTree))
      {
        return false;
      }

      if (node.Attributes.HasAttribute("CheckSupportGradientFill"))
      {
        if ((node is IBasicTypeNode) && (((IBasicTypeNode)node).Value != null) && (bool)((IBasicTypeNode)node).Value)
        {
          return true;
        }

        string stConstraintlist = node.Attributes.GetAttributeValue("CheckSupportGradientFill");
        if (String.IsNullOrEmpty(stConstraintlist))
        {
          return false;

        }
        string[] stArConstraintnames = stConstraintlist.Split(new char[] { '|' });
        if (_targetConstraints != null)
        {
          foreach (string stConstraintname in stArConstraintnames)
          {
            foreach (IVisualElemTargetConstraint constraint in _targetConstraints)
            {
              if (constraint.Active && stConstraintname.Equals(constraint.Name))
              {
                return true;
              }
            }
          }
        }
        return false;
      }

      bool bVisibleIf = true;
      if (node.Attributes.HasAttribute("VisibleIf"))
      {
        VisibilityConditionEvaluator evaluator = new VisibilityConditionEvaluator(node.Attributes.GetAttributeValue("VisibleIf"), node, _descriptionTree, _bTargetVisuLight);
        bVisibleIf = evaluator.IsVisible(out bHideCompleteSubTree);
      }

      return bVisible && bVisibleIf;
    }

    private bool NodeHasVisibleChilds(ITypeNode node)
    {
      // Children are visited only when VisibleChildren equals "True", ignoring case.
      return node.Attributes.HasAttribute("VisibleChildren") && String.Compare(node.Attributes.GetAttributeValue("VisibleChildren"), "True", StringComparison.OrdinalIgnoreCase) == 0;
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Maps each created item to its type node's CRC id; the font-color node is also added as a key
    /// mapping to the type node.
    /// </summary>
    private Hashtable m_htPropertyViewItem2TypeNodeId;
    /// <summary>
    /// Keys are both CRC ids and type node objects, both mapping to the created property node.
    /// </summary>
    private Hashtable m_htTypeNodeId2PropertyNode;
    /// <summary>
    /// Holds IPropertyViewNode parents; each container visit pops exactly what it pushed.
    /// </summary>
    private Stack m_ParentStack = new Stack();
    private object _tagToSet;
    private IPropertyViewEditorFactory _textIntellisenseEditorFactory;
    private IPropertyViewEditorFactory _inputAssistantEditorFactory;
    private IPropertyViewEditorFactory _inputAssistantEditorWithUnitConversionFactory;
    private IPropertyViewEditorFactory _traceEditorFactory;
    private IPropertyViewEditorFactory _trace2EditorFactory;
    private IPropertyViewEditorFactory _activeXEditorFactory;
    private IPropertyViewEditorFactory _imagePoolEditorFactory;
    private IPropertyViewEditorFactory _imagePoolWithDefaultEditorFactory;
    private InputAssistantApplicationEditorFactory _applicationEditorFactory;

    /// <summary>
    /// The ApplyTarget and ApplySource nodes seen most recently, read when an Apply node is
    /// created.
    /// </summary>
    private ITypeNode _applyTargetNode;
    private ITypeNode _applySourceNode;
    private GenericVisualElem _caller;

    private IVisualElemTargetConstraint[] _targetConstraints;

    private IVisualizationStyle _style;

    /// <summary>
    /// Named color rows from the style; null means colors are handled as plain uint values.
    /// </summary>
    private object[][] _namedColors;
    /// <summary>
    /// Named style fonts; null means fonts use the array-list form.
    /// </summary>
    private ICollection<INamedFontDescription> _namedFonts;
    
    private Guid _owningObjectGuid;
    private int _nProjectHandle;
    private String _stElementName;
    /// <summary>
    /// Shared across the whole visit; push and pop calls keep it in step with the current subtree.
    /// </summary>
    private RecursivePropertyTreeGenerationInfo _recursiveInfo;
    private ITypeNodeTree _descriptionTree;
    private Boolean _bTargetVisuLight;
    #endregion
  }
}
