using System;

namespace PELTELOR.ElreVia.FindReplace
{
    // An object type (the TypeGuid of its factory) in the types list of the search dialog
    internal class ObjectTypeItem
    {
        private Guid _guid;
        private string _stCaption;

        public ObjectTypeItem(Guid guid, string stCaption)
        {
            _guid = guid;
            _stCaption = stCaption;
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// The list shows the factory's name.
        /// </summary>
        public override string ToString()
        {
            return _stCaption;
        }
    }
}
