/*
 * Wraps a PlotLib instance behind the IPlotLib interface so callers only ever see interface types.
 * Initialize builds the PlotLib from a hashtable and must run before any getter, because every
 * getter dereferences the field it sets. Axis and graph queries return freshly built wrapper
 * arrays. Each wrapper keeps the object it was given, and its GetProperties call wraps the
 * returned configuration in another wrapper, down to subdivision settings. The configuration
 * wrappers pass values through as read, without conversion or copying.
 */
using System;
using System.Drawing;
using System.Collections;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia._PlotLib;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Obsolete
{
    /// <summary>
    /// The (only) implementation of the PlotLib interface.
    /// </summary>
    [TypeGuidAttribute("{E18B8A7C-A226-4818-8776-C974A197E1D0}")]
    internal class Plotlib : IPlotLib
    {
        /// <summary>
        /// Null until Initialize runs. Each later Initialize call replaces it with a new PlotLib
        /// built from the given hashtable.
        /// </summary>
        private PlotLib _plPlotLib;
        #region IPlotLib Members

        public void Initialize(Hashtable htPlotLib)
        {
            _plPlotLib = new PlotLib(htPlotLib, 0);
        }

        public bool GetBindAllXAxis()
        {
            return _plPlotLib.BindAllXAxis;
        }

        public Color GetBackColor()
        {
            // BackColor is read through the Control base type, so this cast needs PlotLib to
            // derive from System.Windows.Forms.Control, or it throws InvalidCastException.
            return ((System.Windows.Forms.Control)_plPlotLib).BackColor;
        }

        public Color GetBackColorOnSelection()
        {
            return _plPlotLib.BackColorOnSelection;
        }

        public bool GetVisibleEx()
        {
            return _plPlotLib.VisibleEx;
        }

        public string GetAppearanceName()
        {
            return _plPlotLib.AppearanceName;
        }

        /// <summary>
        /// Returns an array of x-axes and y-axes.
        /// </summary>
        /// <returns></returns>
        public IAxisSystemInterface[] GetAxis()
        {
            // A new wrapper array is built on every call, with one wrapper per axis in the same
            // order, and an empty source gives an empty array. Repeated calls therefore return
            // distinct wrapper objects even when the underlying axes are the same.
            AxisSystemInterface[] origArray = _plPlotLib.GetAxis();
            AxisSystemInterfaceImpl[] destArray = new AxisSystemInterfaceImpl[origArray.Length];
            for (int i = 0; i < origArray.Length; i++)
			{
                destArray[i] = new AxisSystemInterfaceImpl(origArray[i]);
			}
            // The runtime type of the array is AxisSystemInterfaceImpl[]. Because of array
            // covariance, storing any other IAxisSystemInterface implementation into it throws
            // ArrayTypeMismatchException.
            return destArray;
        }

        /// <summary>
        /// Returns an array of graphs.
        /// </summary>
        /// <returns></returns>
        public IGraphInterface[] GetGraph()
        {
            // Follows the same pattern as GetAxis: one GraphInterfaceImpl per graph, rebuilt on
            // each call. The covariant array rejects stores of other IGraphInterface types.
            GraphInterface[] origArray = _plPlotLib.GetGraph();
            GraphInterfaceImpl[] destArray = new GraphInterfaceImpl[origArray.Length];
            for (int i = 0; i < origArray.Length; i++)
            {
                destArray[i] = new GraphInterfaceImpl(origArray[i]);
            }
            return destArray;
        }

        #endregion

        /// <summary>
        /// Exposes one graph. Each GetProperties call asks the wrapped graph for its configuration
        /// again and wraps the result anew.
        /// </summary>
        private class GraphInterfaceImpl : IGraphInterface
        {
            private GraphInterface _gi;
            #region IGraphInterface Members

            internal GraphInterfaceImpl(GraphInterface gi)
            {
                _gi = gi;
            }

            public IGraphTypeConfigClass GetProperties()
            {
                return new GraphTypeConfigClassImpl(_gi.GetProperties());
            }
            #endregion
        }

        private class AxisSystemInterfaceImpl : IAxisSystemInterface
        {
            private AxisSystemInterface _axis;
            #region IAxisSystemInterface Members

            internal AxisSystemInterfaceImpl(AxisSystemInterface axis)
			{
                _axis = axis;
			}

            public IAxisSystemConfigClass GetProperties()
            {
                // The configuration is fetched from the wrapped axis on each call and is not
                // cached here.
                AxisSystemConfigClass ascc = _axis.GetProperties();
                return new AxisSystemConfigClassImpl(ascc);
            }
            #endregion
        }

        /// <summary>
        /// Passes axis configuration through unchanged. Only the subdivision arrays are converted
        /// into wrappers; every other value is returned as read.
        /// </summary>
        private class AxisSystemConfigClassImpl : IAxisSystemConfigClass
        {
            private AxisSystemConfigClass _ascc;
            internal AxisSystemConfigClassImpl(AxisSystemConfigClass ascc)
            {
                _ascc = ascc;
            }

            /// <summary>
            /// Builds one wrapper per subdivision in index order, so index i of the result matches
            /// index i of the source. A zero-length source gives a zero-length result.
            /// </summary>
            private SubDivisionConfigClassImpl[] CreateWrapperArray(SubDivisionConfigClass[] sdcc)
            {
                SubDivisionConfigClassImpl[] sdccImpl = 
                    new SubDivisionConfigClassImpl[sdcc.Length];
                for (int ccdIndex = 0; ccdIndex < sdcc.Length; ccdIndex++)
                {
                    sdccImpl[ccdIndex] = new SubDivisionConfigClassImpl(sdcc[ccdIndex]);

                }
                return sdccImpl;
            }

            #region IAxisSystemConfigClass Members

            /// <summary>
            /// The X and Y subdivisions share CreateWrapperArray, so each call returns a new
            /// wrapper array over the current psubX or psubY contents.
            /// </summary>
            public ISubDivisionConfigClass[] GetPsubX()
            {
                return CreateWrapperArray (_ascc.psubX);
            }

            public ISubDivisionConfigClass[] GetPsubY()
            {
                return CreateWrapperArray(_ascc.psubY);
            }

            public string GetDescriptionXText()
            {
                return _ascc.stDescriptionXText;
            }

            public Pen GetPen()
            {
                // No copy is made here. A caller that disposes or alters the returned Pen acts on
                // whatever object the configuration handed back.
                return _ascc.pPen;
            }

            public Point GetDirection()
            {
                return _ascc.pDirection;
            }

            public Point GetPosition()
            {
                return _ascc.pPosition;
            }

            public object[] GetXFrontiers()
            {
                // The frontier arrays are returned without copying in this wrapper. They are typed
                // as object, so callers must know the element types they hold.
                return _ascc.XFrontiers;
            }

            public object[] GetYFrontiers()
            {
                return _ascc.YFrontiers;
            }

            public int GetPaintArrow()
            {
                return _ascc.nPaintArrow;
            }

            public int GetArrowSize()
            {
                return _ascc.nArrowSize;
            }

            public int GetDescriptionXStyle()
            {
                return _ascc.nDescriptionXStyle;
            }

            public int GetDescriptionYStyle()
            {
                return _ascc.nDescriptionYStyle;
            }

            public int GetForceFrontiers()
            {
                return _ascc.nForceFrontiers;
            }
            #endregion
        }

        /// <summary>
        /// Passes graph configuration through. Pens and warning limits are returned as the
        /// configuration holds them, and the warning limits are typed as object.
        /// </summary>
        private class GraphTypeConfigClassImpl : IGraphTypeConfigClass
        {
            private GraphTypeConfigClass _gtcc;
            internal GraphTypeConfigClassImpl(GraphTypeConfigClass gtcc)
            {
                _gtcc = gtcc;
            }
            #region IGraphTypeConfigClass Members

            public Pen GetPen()
            {
                return _gtcc.pPen;
            }

            public Pen GetMaximumWarningPen()
            {
                return _gtcc.pMaximumWarningPen;
            }

            public object GetMaximumWarning()
            {
                return _gtcc.oMaximumWarning;
            }

            public object GetMinimumWarning()
            {
                return _gtcc.oMinimumWarning;
            }

            public string GetTypeName()
            {
                return _gtcc.stTypeName;
            }

            public int GetLabeled()
            {
                return _gtcc.nLabeled;
            }

            public int GetNType()
            {
                return _gtcc.nType;
            }

            #endregion
        }

        /// <summary>
        /// Passes subdivision settings through. Point values come back as copies because Point is a
        /// struct, while Pen, Font and SolidBrush references are returned without copying here.
        /// </summary>
        private class SubDivisionConfigClassImpl : ISubDivisionConfigClass
        {
            private SubDivisionConfigClass _sdcc;
            internal SubDivisionConfigClassImpl(SubDivisionConfigClass sdcc)
            {
                _sdcc = sdcc;
            }
            #region ISubDivisionConfigClass Members

            public float GetDistance()
            {
                return _sdcc.fDistance;
            }

            public float GetDivision()
            {
                return _sdcc.fDivision;
            }

            public int GetSize()
            {
                return _sdcc.nSize;
            }

            public int GetLabelAlignmentType()
            {
                return _sdcc.nLabelAlignmentType;
            }

            public int GetTypeOfLabel()
            {
                return _sdcc.nTypeOfLabel;
            }

            public bool GetGrid()
            {
                return _sdcc.bGrid;
            }

            public Point GetDirection()
            {
                return _sdcc.pDirection;
            }

            public Pen GetGridPen()
            {
                return _sdcc.pGridPen;
            }

            public Pen GetPen()
            {
                return _sdcc.pPen;
            }

            public Font GetLabelFont()
            {
                return _sdcc.fLabelFont;
            }

            public SolidBrush GetLabelColor()
            {
                return _sdcc.bLabelColor;
            }
            #endregion
        }
    }
}
