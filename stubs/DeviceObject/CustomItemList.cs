// Part of the stand-in for the platform: the custom items of a parameter or of an element of it, kept with the
// device (in the device's values under the element's key, the items' XML one after another; the stand-in
// descriptions carry none).
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class CustomItemList : ICustomItemList2
    {
        private readonly DeviceObject _owner;
        private readonly string _stKey;

        internal CustomItemList(DeviceObject owner, string stElementKey)
        {
            _owner = owner;
            _stKey = stElementKey + "/custom";
        }

        /// <summary>The items that the device keeps, each its XML.</summary>
        private List<ICustomItem> Items()
        {
            List<ICustomItem> items = new List<ICustomItem>();
            XmlDocument document = new XmlDocument();
            document.LoadXml("<Items>" + _owner.GetValue(_stKey) + "</Items>");
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
                items.Add(new TextCustomItem(node.OuterXml));
            return items;
        }

        private void Store(List<ICustomItem> items)
        {
            _owner.SetValue(_stKey, string.Concat(items.ConvertAll(item => item.Data)));
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Items().GetEnumerator();
        }

        public void Add(string stXml, int nIndex)
        {
            List<ICustomItem> items = Items();
            ICustomItem item = new TextCustomItem(stXml);
            if (nIndex < 0 || nIndex > items.Count)
                items.Add(item);
            else
                items.Insert(nIndex, item);
            Store(items);
        }

        public void Clear()
        {
            Store(new List<ICustomItem>());
        }

        public void RemoveAt(int nIndex)
        {
            List<ICustomItem> items = Items();
            items.RemoveAt(nIndex);
            Store(items);
        }

        public int[] FindCustomItems(string stName)
        {
            List<ICustomItem> items = Items();
            List<int> positions = new List<int>();
            for (int i = 0; i < items.Count; i++)
            {
                string stData = (items[i].Data ?? "").TrimStart('<', ' ');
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
