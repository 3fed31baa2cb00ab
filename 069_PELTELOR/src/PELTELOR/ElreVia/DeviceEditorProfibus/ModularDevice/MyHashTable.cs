/*
 * A Hashtable whose debugger view is replaced by HashtableDebugView, which presents each entry as
 * a KeyValuePairs item. Keys is marked RootHidden, so those items appear directly under the table
 * instead of behind an array node. The two TestString constants show that the proxy's members are
 * displayed, not the table's own.
 */
using System.Collections;
using System.Diagnostics;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    [DebuggerTypeProxy(typeof(HashtableDebugView))]
    [DebuggerDisplay("Count = {Count}")]
    class MyHashtable : Hashtable
    {
        const string TestString = "This should not appear in the debug window.";

        internal class HashtableDebugView
        {
            public const string TestString = "This should appear in the debug window.";

            Hashtable hashtable;

            public HashtableDebugView(Hashtable hashtable)
            {
                this.hashtable = hashtable;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public KeyValuePairs[] Keys
            {
                get
                {
                    KeyValuePairs[] kvs = new KeyValuePairs[hashtable.Count];
                    int i = 0;
                    foreach (object key in hashtable.Keys)
                    {
                        kvs[i] = new KeyValuePairs(hashtable, key, hashtable[key]);
                        i++;
                    }
                    return kvs;
                }
            }
        }
    }
}
