/*
 * Stores a type code and an array copy of its items.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class JokerBlock
    {
        public JokerBlock(long lType, System.Collections.ArrayList alItems)
        {
            _lType = lType;
            items = new JokerBlockItem[alItems.Count];
            // Any element not castable to JokerBlockItem makes this copy throw.
            alItems.CopyTo(items);
        }

        long _lType;
        JokerBlockItem[] items;
    }
}
