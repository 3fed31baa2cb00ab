/*
 * Holds an element's rectangle and writes it to the four static position members when it was set;
 * Fill can load it back from an existing element. Both methods are virtual, so derived creators
 * can extend them.
 */
namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    class SimpleRectangularElementCreator: ISimpleRectangularElementCreator, ICreatorFillingFromElement
    {
        private System.Drawing.Rectangle _position;
        private bool _bPositionSet;

        internal virtual void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            if (_bPositionSet)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iX", _position.X);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iY", _position.Y);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iWidth", _position.Width);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iHeight", _position.Height);
            }
        }
        #region ISimpleRectangularElementCreator Members
        public System.Drawing.Rectangle Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                _bPositionSet = true;
            }
        }
        #endregion
        #region ICreatorFillingFromElement Members

        public virtual void Fill(GenericVisualElem genericVisualElem)
        {
            // Missing members read as 0, so filling from an element without a static position
            // yields an empty rectangle at the origin.
            _position.X = AbstractVisualElemCreator.GetNumericVisualElementMemberValueAsInt(genericVisualElem, "m_StaticPosition.iX");
            _position.Y = AbstractVisualElemCreator.GetNumericVisualElementMemberValueAsInt(genericVisualElem, "m_StaticPosition.iY");
            _position.Width = AbstractVisualElemCreator.GetNumericVisualElementMemberValueAsInt(genericVisualElem, "m_StaticPosition.iWidth");
            _position.Height = AbstractVisualElemCreator.GetNumericVisualElementMemberValueAsInt(genericVisualElem, "m_StaticPosition.iHeight");
            // The flag is raised after filling, so a creator filled from an element writes the
            // position back on the next creation even if Position was never set.
            _bPositionSet = true;
        }
        #endregion
    }
}
