/*
 * Wraps one dictionary entry so the debugger lists it with the key as row name and the value as
 * its shown text.
 */
using System.Collections;
using System.Diagnostics;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    [DebuggerDisplay("{value}", Name = "{key}")]
    class KeyValuePairs
    {
        IDictionary dictionary;
        object key;
        object value;

        public KeyValuePairs(IDictionary dictionary, object key, object value)
        {
            this.value = value;
            this.key = key;
            this.dictionary = dictionary;
        }
    }
}
