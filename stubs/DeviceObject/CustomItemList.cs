// Part of the stand-in for the platform: the custom items of a parameter (kept in memory; the stand-in
// descriptions carry none).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class CustomItemList : ICustomItemList2
    {
        private readonly List<ICustomItem> _items = new List<ICustomItem>();

        public CustomItemList()
        {
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Add(string stXml, int nIndex)
        {
            ICustomItem item = new TextCustomItem(stXml);
            if (nIndex < 0 || nIndex > _items.Count)
                _items.Add(item);
            else
                _items.Insert(nIndex, item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void RemoveAt(int nIndex)
        {
            _items.RemoveAt(nIndex);
        }

        public int[] FindCustomItems(string stName)
        {
            List<int> positions = new List<int>();
            for (int i = 0; i < _items.Count; i++)
            {
                string stData = (_items[i].Data ?? "").TrimStart('<', ' ');
                int nEnd = stData.IndexOfAny(new char[] { ' ', '/', '>' });
                if ((nEnd < 0 ? stData : stData.Substring(0, nEnd)) == stName)
                    positions.Add(i);
            }
            return positions.ToArray();
        }

        private class TextCustomItem : ICustomItem
        {
            internal TextCustomItem(string stData)
            {
                Data = stData;
            }

            public string Data { get; private set; }

            public string Name
            {
                get
                {
                    string stData = Data.TrimStart().TrimStart('<');
                    int nEnd = stData.IndexOfAny(new char[] { ' ', '/', '>' });
                    return nEnd < 0 ? stData : stData.Substring(0, nEnd);
                }
            }
        }
    }
}
