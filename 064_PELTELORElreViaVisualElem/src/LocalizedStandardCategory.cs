/*
 * Finds the localized name of the standard category for a type node tree and keeps it in a static
 * cache until the effective culture changes. A visitor walks the tree and, for each node that
 * names a library, asks LocalizedProperties.Singleton to localize the text ID "Standard" in that
 * library; it stops at the first non-empty answer. When the tree is null or no text is found, the
 * unlocalized "Standard" is returned but not cached, so later calls search again.
 */
namespace PELTELOR.ElreVia.VisualElem
{
  using Core;
  using Core.Components;

  internal static class LocalizedStandardCategory
  {
    const string FALLBACK_CATEGORY = "Standard";
    static string s_StandardCategory;
    /// <summary>
    /// Subscribes once, when the class is first used, so that every later culture change clears the
    /// cached category.
    /// </summary>
    static LocalizedStandardCategory()
    {
      ComponentManager cm = ComponentManager.Singleton;
      cm.EffectiveCultureChanged += OnCultureChanged;
    }
    internal static string GetStandardCategory(ITypeNodeTree tnt)
    {
      if (s_StandardCategory != null)
        return s_StandardCategory;
      if (tnt == null)
        return LocalizedStandardCategory.FALLBACK_CATEGORY;
      LocalizedStandardCategory.HelpVisitor hv = new LocalizedStandardCategory.HelpVisitor();
      tnt.Accept(hv);
      if (hv.Result != null)
      {
        s_StandardCategory = hv.Result;
        return s_StandardCategory;
      }
      else
        return LocalizedStandardCategory.FALLBACK_CATEGORY;
    }
    private class HelpVisitor: ITypeNodeVisitor
    {
      private string _result;
      public string Result
      {
        get { return _result; }
      }
      /// <summary>
      /// Walks depth-first: the node itself is tried before its children, and once _result is set
      /// no further nodes are visited. This relies on LocalizedProperties.Singleton having already
      /// been constructed.
      /// </summary>
      private void visitBase(ITypeNode node)
      {
        if (_result == null)
        {
          ITypeNode3 tn3 = node as ITypeNode3;
          if (tn3 != null && !string.IsNullOrEmpty(tn3.LibraryId))
          {
            string stLocalizedStandard = LocalizedProperties.Singleton.GetLocalizedName
              (
                tn3.LibraryId,
                FALLBACK_CATEGORY
              );
            if (!string.IsNullOrEmpty(stLocalizedStandard))
              _result = stLocalizedStandard;
          }
          if (_result == null)
          {
            foreach (ITypeNode itn in node)
            {
              itn.Accept(this);
            }
          }
        }
      }
      public void visit(IStructuredTypeNode node)
      {
        visitBase(node);
      }
      public void visit(IArrayTypeNode node)
      {
        visitBase(node);
      }
      public void visit(IPointerTypeNode node)
      {
        visitBase(node);
      }
      public void visit(IBasicTypeNode node)
      {
        visitBase(node);
      }
      public void visit(IDynamicArrayNode node)
      {
        visitBase(node);
      }
      public void visit(IVisualizationNode node)
      {
        visitBase(node);
      }
    }
    private static void OnCultureChanged(object sender, System.EventArgs e)
    {
      // Clearing the cache makes the next GetStandardCategory call walk the tree again under the
      // new culture.
      s_StandardCategory = null;
    }
  }
} // PELTELOR.ElreVia.VisualElem
