/*
 * Creates legend displayer elements. The rectangle goes through a SimpleRectangularElementCreator,
 * which is also what Fill loads from an existing element, while the row and column limits are
 * written directly.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
    sealed class LegendDisplayerCreator: AbstractVisualElemCreator, ILegendDisplayerCreator
    {
        #region ILegendDisplayerCreator Members
        public Rectangle Position
        {
            get
            {
                return _simpleRectangularElementCreator.Position;
            }
            set
            {
                _simpleRectangularElementCreator.Position = value;
            }
        }

        public ushort MaxNumberOfRows
        {
            get
            {
                return _usMaxNumberOfRows;
            }
            set
            {
                _usMaxNumberOfRows = value;
            }
        }

        public ushort MaxNumberOfColumns
        {
            get
            {
                return _usMaxNumberOfColumns;
            }
            set
            {
                _usMaxNumberOfColumns = value;
            }
        }
        #endregion

        #region Local members
        SimpleRectangularElementCreator _simpleRectangularElementCreator = new SimpleRectangularElementCreator();
        /// <summary>
        /// Defaults are 1 row and 2 columns. Unlike the position, both limits are written on every
        /// creation, so an element copied from a template gets these values unless they were
        /// changed here.
        /// </summary>
        ushort _usMaxNumberOfRows = 1;
        ushort _usMaxNumberOfColumns = 2;
        #endregion
        #region Underlying members definitions
        protected override string TypeName
        {
            get { return "VisuFbElemLegendDisplayer"; }
        }

        protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // The position is written first, and only if it was set or filled.
            _simpleRectangularElementCreator.SetVisualElementMembers(genericVisualElem);
            // The ushort values are boxed and so never null, which means these two writes always
            // happen.
            SetVisualElementMember(genericVisualElem, "m_Layout.m_uiMaxRowCount", _usMaxNumberOfRows);
            SetVisualElementMember(genericVisualElem, "m_Layout.m_uiMaxColCount", _usMaxNumberOfColumns);
        }

        protected override IEnumerable<object> GetUnderlyingCreators()
        {
            yield return _simpleRectangularElementCreator;
        }
        #endregion
    }
}
