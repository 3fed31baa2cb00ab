/*
 * Builds a small provider tree, puts the editor control from the component factory into a shown
 * form, and clicks its add and remove buttons to check the resulting selection tree. Host acts as
 * both the parent editor and the item provider. Its SelectionTree answers GetUpdateTask by looking
 * up the copy of the item's parent path and reporting when parents are missing. Item links
 * children to their parent and builds the slash-joined paths that the assertions compare. Both
 * trees are refreshed before any button is clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ItemSelectionEditor;
using Xunit;

namespace Program.Tests
{
    // Part 119 ItemSelectionEditor: the dual-tree control, made by the factory that part 024 names; Add
    // copies a provider item into the selection with the parents it lacks, Remove takes it out again with
    // the parents it leaves empty.
    public class Part119_ItemSelectionEditor
    {
        /// <summary>
        /// Component id passed to CreateInstance; the instance is cast to
        /// IItemSelectionEditorFactory to create the control.
        /// </summary>
        static readonly Guid Factory = new Guid("{DBDCEEFC-47CC-4406-8DBF-2A90E78EC5DE}");

        [Fact]
        public void AddMovesAVariableWithItsParentsToTheSelectionAndRemoveTakesThemBack()
        {
            using (LanguageObjectProject project = new LanguageObjectProject())
            {
                Item provider = new Item(null);
                // Provider tree: sentinel, then Application, then GVL, which holds x and y.
                Item gvl = provider.Add("Application").Add("GVL");
                Item x = gvl.Add("x");
                gvl.Add("y");
                // The object to modify is read from the project only when the control calls
                // GetObjectToModify, not when Host is built.
                Host host = new Host(provider, () => project.Read(project.Application));
                IItemSelectionEditorControl3 control = ((IItemSelectionEditorFactory)ComponentManager.Singleton.InstanceFactory.CreateInstance(Factory)).Create(host);
                using (Form form = new Form())
                {
                    form.Controls.Add(control.Control);
                    form.Show();
                    control.DoRefresh(ItemLocation.Provider);
                    control.DoRefresh(ItemLocation.Selection);

                    control.SelectedProviderItem = x;
                    Button(control, "_btnAdd").PerformClick();
                    // Only x is expected, because Paths lists leaves alone and y was never
                    // selected; the Application and GVL copies show up only as the prefix of that
                    // path.
                    Assert.Equal(new[] { "Application/GVL/x" }, host.Selection.Paths());

                    // Walks Application, GVL and then x in the selection copy, so the item to
                    // remove is the copied x and not the provider one.
                    control.SelectedSelectionItem = host.Selection.Sentinel.GetChildAt(0).GetChildAt(0).GetChildAt(0);
                    Button(control, "_btnRemove").PerformClick();
                    // Empty only if the now childless GVL and Application copies are removed too,
                    // because Collect would otherwise report a childless non-sentinel item as a
                    // leaf path.
                    Assert.Empty(host.Selection.Paths());
                }
            }
        }

        static Button Button(IItemSelectionEditorControl control, string stName)
        {
            // Find searches nested controls by name, and Single throws if the name matches no
            // control or more than one.
            return (Button)control.Control.Controls.Find(stName, true).Single();
        }

        /// <summary>A named item; the sentinel is the item without parent.</summary>
        class Item : IItem
        {
            readonly List<IItem> _children = new List<IItem>();
            readonly string _stName;

            public Item(string stName) { _stName = stName; }

            public Item Add(string stName) { Item item = new Item(stName); AddChild(item); return item; }
            public Icon Icon { get { return null; } }
            public string Name { get { return _stName; } }
            public IItem Parent { get; private set; }
            public void AddChild(IItem item) { InsertChild(_children.Count, item); }
            /// <summary>
            /// Sets Parent before inserting; the cast means only Item instances can be children.
            /// RemoveChild and RemoveAt leave the removed item's Parent as it was.
            /// </summary>
            public void InsertChild(int iIndex, IItem item) { ((Item)item).Parent = this; _children.Insert(iIndex, item); }
            public void RemoveChild(IItem item) { _children.Remove(item); }
            public void RemoveAt(int iIndex) { _children.RemoveAt(iIndex); }
            public int ChildCount { get { return _children.Count; } }
            public IItem GetChildAt(int iIndex) { return _children[iIndex]; }
            public void ClearChildren() { _children.Clear(); }
            public IObjectArray AdditionalColumnValues { get { return null; } }
            public ItemFlags Flags { get { return ItemFlags.None; } }
            public IEnumerator GetEnumerator() { return _children.GetEnumerator(); }

            /// <summary>
            /// The copy keeps the name but has no Parent until it is inserted somewhere; with
            /// bWithChildren the whole subtree is copied recursively.
            /// </summary>
            public IItem Duplicate(bool bWithChildren)
            {
                Item copy = new Item(_stName);
                if (bWithChildren)
                    foreach (IItem child in _children)
                        copy.AddChild(child.Duplicate(true));
                return copy;
            }

            /// <summary>The names from the top item down to this one.</summary>
            public IEnumerable<string> Path()
            {
                // The sentinel yields nothing, so its name never appears; for x this gives
                // Application, GVL, x.
                return Parent == null ? Enumerable.Empty<string>() : ((Item)Parent).Path().Concat(new[] { _stName });
            }
        }

        /// <summary>The hosting editor: a fixed provider tree and a selection that places an item under the
        /// copy of its parent, or asks for the parents where the copy is missing.</summary>
        class Host : IItemSelectionParentEditor, IItemProvider
        {
            readonly Item _provider;
            readonly Func<IMetaObject> _objectToModify;

            public Host(Item provider, Func<IMetaObject> objectToModify) { _provider = provider; _objectToModify = objectToModify; Selection = new SelectionTree(); }

            public IItemProvider Provider { get { return this; } }
            public SelectionTree Selection { get; private set; }
            IItemSelection IItemSelectionParentEditor.Selection { get { return Selection; } }
            public IMetaObject GetObjectToModify() { return _objectToModify(); }
            public IItem Sentinel { get { return _provider; } }
            public void Refresh() { }
        }

        class SelectionTree : IItemSelection
        {
            readonly Item _selection = new Item(null);

            public IItem Sentinel { get { return _selection; } }
            /// <summary>
            /// The sentinel has no parent, so it can never be removed.
            /// </summary>
            public bool CanRemoveItem(IItem item) { return item.Parent != null; }

            public void GetUpdateTask(IItem item, ref IItem parent, ref int iIndex, ref UpdateTask updateTask, ref bool bNeedParents)
            {
                IItem copy = _selection;
                // Drops the last name to get the parent path, for x Application then GVL, and
                // follows the first child with each name from the selection sentinel; once one
                // step is missing, copy stays null.
                foreach (string stName in ((Item)item).Path().Reverse().Skip(1).Reverse())
                    copy = copy == null ? null : copy.Cast<IItem>().FirstOrDefault(child => child.Name == stName);
                // Missing parents are only reported; parent and iIndex keep the values the caller
                // passed in.
                bNeedParents = copy == null;
                updateTask = UpdateTask.InsertAfterWithChildren;
                if (copy != null)
                {
                    parent = copy;
                    // Index equal to the child count places the item after the existing siblings.
                    iIndex = copy.ChildCount;
                }
            }

            public string[] Paths()
            {
                List<string> paths = new List<string>();
                Collect(_selection, paths);
                return paths.ToArray();
            }

            static void Collect(IItem item, List<string> paths)
            {
                // A childless sentinel adds nothing, so an empty selection gives an empty array.
                if (item.ChildCount == 0 && item.Parent != null)
                    paths.Add(string.Join("/", ((Item)item).Path()));
                foreach (IItem child in item)
                    Collect(child, paths);
            }
        }
    }
}
