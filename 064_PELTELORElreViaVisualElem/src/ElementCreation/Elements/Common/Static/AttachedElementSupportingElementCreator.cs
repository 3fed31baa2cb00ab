
/*
 * Keeps the instance name of an attached element and writes it to a member path chosen by the
 * owning creator; Fill reads the name back from an existing element.
 */
namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    sealed class AttachedElementSupportingElementCreator: IAttachedElementSupportingElementCreator, ICreatorFillingFromElement
    {
        private string _stAttachedElementInstancePath;
        private string _stAttachedElementInstance;

        internal AttachedElementSupportingElementCreator(string stAttachedElementInstancePath)
        {
            // The path is fixed per instance at construction and is used both for writing and for
            // Fill.
            _stAttachedElementInstancePath = stAttachedElementInstancePath;
        }

        #region Internal methods
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // Null means not set, so nothing is written and the element keeps its own value.
            if (_stAttachedElementInstance != null)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stAttachedElementInstancePath, _stAttachedElementInstance);
            }
        }
        #endregion
        #region IAttachedElementSupportingElementCreator Members

        public string AttachedElementInstanceName
        {
            get
            {
                return _stAttachedElementInstance;
            }
            set
            {
                _stAttachedElementInstance = value;
            }
        }
        #endregion
        #region ICreatorFillingFromElement Members

        public void Fill(GenericVisualElem genericVisualElem)
        {
            IVisualElemMember member = genericVisualElem.GetVisualElemMember(_stAttachedElementInstancePath, false, null);
            // A missing member leaves the stored name unchanged; a present member whose value is
            // not a string sets it to null.
            if (member != null)
            {
                _stAttachedElementInstance = member.Value as string;
            }
        }
        #endregion
    }
}
