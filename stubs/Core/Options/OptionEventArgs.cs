// Part of the stand-in for the platform: the arguments of the option storage's created, changed and deleted events.
using System;

namespace PELTELOR.ElreVia.Core.Options
{
    public delegate void OptionEventHandler(object sender, OptionEventArgs e);

    public class OptionEventArgs : EventArgs
    {
        private readonly IOptionKey _optionKey;
        private readonly string _stValue;

        public OptionEventArgs(IOptionKey optionKey, string stValue)
        {
            _optionKey = optionKey;
            _stValue = stValue;
        }

        public IOptionKey OptionKey
        {
            get { return _optionKey; }
        }

        /// <summary>The name of the value, or null for the key as a whole.</summary>
        public string Value
        {
            get { return _stValue; }
        }
    }
}
