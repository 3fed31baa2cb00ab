// Part of the stand-in for the platform: the change event of a generic value (its value or default),
// carrying the text before the change.
using System;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
    public delegate void GenericValueChangedEventHandler(object sender, GenericValueChangedEventArgs e);

    public class GenericValueChangedEventArgs : EventArgs
    {
        private readonly IGenericValue _value;
        private readonly string _stOldValue;

        public GenericValueChangedEventArgs(IGenericValue value, string stOldValue)
        {
            _value = value;
            _stOldValue = stOldValue;
        }

        public IGenericValue GenericValue
        {
            get { return _value; }
        }

        public string OldValue
        {
            get { return _stOldValue; }
        }
    }
}
