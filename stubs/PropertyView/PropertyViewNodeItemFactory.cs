// Part of the stand-in for the platform: the property view's node and item factory ({2464F36C-...}) that the SFC
// and CAM editors create by GUID for their property models. Part 046 holds the real one; it needs the
// visualization parts 064 and 073 and is not built yet, so this plain one stands until it joins.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PropertyView
{
    [TypeGuid("{2464F36C-FAA7-4680-AB6D-44DA67CA9035}")]
    public class PropertyViewNodeItemFactory : IPropertyViewNodeItemFactory
    {
        internal class Node : IPropertyViewNode4
        {
            public readonly List<IPropertyViewNode> Children = new List<IPropertyViewNode>();

            public IPropertyViewItem Item { get; set; }

            public int AdditionalFlag { get; set; }

            public int SortFlag { get; set; }

            private string _stId;

            public string GetId()
            {
                return _stId;
            }

            public void SetId(string stId)
            {
                _stId = stId;
            }

            public void AppendChild(IPropertyViewNode child)
            {
                Children.Add(child);
            }

            public IPropertyViewNode ParentNode { get; set; }

            public int ChildCount
            {
                get { return Children.Count; }
            }

            public IPropertyViewNode GetChild(int iIndex)
            {
                return Children[iIndex];
            }

            public IPropertyViewNode GetChild(string stName)
            {
                return Children.Find(child => child.Item != null && child.Item.Name == stName);
            }

            public void RemoveAllChilds()
            {
                Children.Clear();
            }
        }

        private class Item : IPropertyViewItem
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Category { get; set; }
            public PropertyViewAccess Access { get; set; }
            public PropertyViewType Type { get; set; }
            public IPropertyViewEditorFactory EditorFactory { get; set; }
            public object DataObject { get; set; }
            public IPropertyViewObjectWrapper ObjectWrapper { get; set; }
            public object Tag { get; set; }
            public System.Guid EditorGuid { get; set; }
            public System.Guid RendererGuid { get; set; }
            public IPropertyViewRendererFactory RendererFactory { get; set; }

            public object Clone()
            {
                return MemberwiseClone();
            }
        }

        public IPropertyViewNode CreatePropertyViewNode()
        {
            return new Node();
        }

        public IPropertyViewItem CreatePropertyViewItem()
        {
            return new Item();
        }
    }
}
