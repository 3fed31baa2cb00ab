/*
 * Implements the generic visual element interface with members that do almost nothing, for use
 * where no element code is available. The constructor turns a Rectangle into a rectangle of two
 * Int16 corner points through the object factory. SetClientData stores client data, and Paint then
 * asks the global context proxy to draw the element-not-available output over that rectangle.
 * Every other member returns false, null or 0, or does nothing, so callers get no hit testing,
 * text, tooltip, input handling or update work.
 */
using System;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement
{
  /// <summary>
  /// Provides placeholder IECcode that implements the IVisualElementIECGenericAccess
  /// interface. It essentially represents a fallback mechanism for the case where the
  /// IEC-code for a visual element could not be generated.
  /// </summary>
  internal sealed class DummyVisualElementIec : IVisualElementIECGenericAccess
  {

    /// <summary>
    /// Built once in the constructor and read only by Paint; GetSurroundingRect does not return it.
    /// </summary>
    private IVisuStructSimpleRectangle _surroundingRect;
    /// <summary>
    /// Null until SetClientData is called, and Paint draws nothing while it is null.
    /// </summary>
    private IVisuStructClientData _pClientData;

    internal DummyVisualElementIec(Rectangle surroundingRect, IVisuGeneratedAssemblyObjectFactory objectFactory, IGlobalContext globalContext)
    {
      Int16 iTopLeft_x = (Int16)surroundingRect.X;
      Int16 iTopLeft_y = (Int16)surroundingRect.Y;
      IVisuStructPoint ptTopLeft = objectFactory.CreateIVisuStructPoint(iTopLeft_x, iTopLeft_y, globalContext);

      // The bottom-right corner is X+Width and Y+Height, so Rectangle(10, 20, 100, 50) yields
      // corners (10, 20) and (110, 70); all four values are narrowed to Int16.
      Int16 iBottomRight_x = (Int16)(surroundingRect.X +surroundingRect.Width);
      Int16 iBottomRight_y = (Int16)(surroundingRect.Y+surroundingRect.Height);
      IVisuStructPoint ptBottomRight = objectFactory.CreateIVisuStructPoint(iBottomRight_x, iBottomRight_y, globalContext);
      
      _surroundingRect = objectFactory.CreateIVisuStructSimpleRectangle(ptTopLeft, ptBottomRight, globalContext);
    }

    public IVisuStructClientData GetClientData(IGlobalContext globalContext)
    {
      return _pClientData;
    }

    public bool SetClientData(IVisuStructClientData pClientData, IGlobalContext globalContext)
    {
      // The data is kept even though false is returned.
      _pClientData = pClientData;
      return false;
    }

    public bool ContainsPoint(IVisuStructPoint pt, IGlobalContext globalContext)
    {
      return false;
    }

    public bool Paint(Int64 dwFlags, IGlobalContext globalContext)
    {
      // Drawing needs both a proxy-capable context and client data set earlier; otherwise nothing
      // is drawn, and false is still returned.
      if (globalContext is IVisuGlobalContextProxy && _pClientData != null)
      {
        // Fallback when no element drawing is available: draw the surrounding rectangle.
        IVisuGlobalContextProxy globalContextHandler = (IVisuGlobalContextProxy)globalContext;
        globalContextHandler.VisuFctDrawElementNotAvailable(_pClientData, _surroundingRect, globalContext);
      }
      return false; // nothing really done
    }

    public bool GetTextProperties(IVisuStructFont font, LongWrapper dwOptAlignment, LongWrapper dwFlags, IGlobalContext globalContext)
    {
      return false;
    }

    public IVisuStructSimpleRectangle GetSurroundingRect(IGlobalContext globalContext)
    {
      return null;
    }

    public Int16 ElementInfo(IVisu_StructElementInfo pData, IGlobalContext globalContext)
    {
      return 0;
    }

    public bool Destruct(IGlobalContext globalContext)
    {
      return false;
    }

    public bool Update(IGlobalContext globalContext)
    {
      return false;
    }

    public bool Initialize(IVisualisationIEC parentVisu, IGlobalContext globalContext)
    {
      return false;
    }

    public Char[] GetText(IGlobalContext globalContext)
    {
      return null;
    }

    public bool SetStaticState(IGlobalContext globalContext)
    {
      return false;
    }

    public bool GetUpdateRects(Int16 elemIndex, IGlobalContext globalContext)
    {
      return false;
    }

    public Char[] GetTooltip(IGlobalContext globalContext)
    {
      return null;
    }

    public bool HandleInput(IVisuStructEvent pEvent, IGlobalContext globalContext)
    {
      return false;
    }

    /// <summary>
    /// Animation and multiple-usage values are ignored, as are the error and value setters below.
    /// </summary>
    public void CreateAnimationInstances(Hashtable values, IGlobalContext globalContext)
    {
    }

    public void CreateMultipleUsageInstances(Hashtable values, IGlobalContext globalContext)
    {
    }

    #region IVisualElementIECGenericAccess Members

    public void SetErrorState(Int64 dwErrorCode)
    {
    }

    public void SetValuesGeneric(Hashtable values)
    {
    }

    #endregion

    public void SetErrorText(string stError)
    {
    }
  }

}
