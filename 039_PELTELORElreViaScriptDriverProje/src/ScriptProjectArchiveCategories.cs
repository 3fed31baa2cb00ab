/*
 * Exposes the project archive categories found in the plug-in cache as a read-only list, with
 * lookups by guid, name and index, plus named shortcuts to specific categories. The category list
 * is built once, on first use, by creating an instance of every type registered for the archive
 * category interface and wrapping each one with its type guid. The default subset and the guid and
 * name dictionaries are each derived from that same list on their own first use.
 * CreateArchiveItems turns a chosen set of categories into archive items for a project handle.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    /// <summary>
    /// All state is static, so every instance, including the lazily created Instance, reads the
    /// same lists; every member that would change the list throws NotSupportedException.
    /// </summary>
    public class ScriptProjectArchiveCategories : IScriptProjectArchiveCategories, IList<IScriptProjectArchiveCategory>
    {
        /// <summary>
        /// Lazy with no factory creates the instance through the parameterless constructor on the
        /// first read of Value.
        /// </summary>
        internal static readonly Lazy<ScriptProjectArchiveCategories> S_INSTANCE =
            new Lazy<ScriptProjectArchiveCategories>();

        internal static ScriptProjectArchiveCategories Instance { get { return S_INSTANCE.Value; } }

        /// <summary>
        /// The list keeps the order in which the plug-in cache returns type guids, and this[int],
        /// IndexOf and CopyTo all follow that order.
        /// </summary>
        private static readonly Lazy<List<IScriptProjectArchiveCategory>> _categories =
            new Lazy<List<IScriptProjectArchiveCategory>>(CreateCategories);

        private static readonly Lazy<List<IScriptProjectArchiveCategory>> _default =
            new Lazy<List<IScriptProjectArchiveCategory>>(CreateDefaultCategories);

        private static readonly Lazy<Dictionary<Guid, IScriptProjectArchiveCategory>> _byGuid =
            new Lazy<Dictionary<Guid, IScriptProjectArchiveCategory>>(CreateByGuidDictionary);

        private static readonly Lazy<Dictionary<string, IScriptProjectArchiveCategory>> _byName =
            new Lazy<Dictionary<string, IScriptProjectArchiveCategory>>(CreateByNameDictionary);

        private static List<IScriptProjectArchiveCategory> CreateCategories()
        {
            List<IScriptProjectArchiveCategory> categories = new List<IScriptProjectArchiveCategory>();

            // Each registered type is instantiated once here, and the wrappers hold those
            // instances in static state from then on.
            foreach (Guid typeGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IProjectArchiveCategory).FullName, (VersionConstraint)null))
            {
                IProjectArchiveCategory rawCategory =
                    (IProjectArchiveCategory)ComponentManager.Singleton.CreateInstance(typeGuid);
                ScriptProjectArchiveCategory category =
                    new ScriptProjectArchiveCategory(rawCategory, typeGuid);

                categories.Add(category);
            }

            return categories;
        }

        /// <summary>
        /// CreateArchiveItems recognises this shared empty array by reference, so a separate empty
        /// sequence is treated as "defaults" rather than "none".
        /// </summary>
        private static readonly IScriptProjectArchiveCategory[] s_none = new IScriptProjectArchiveCategory[0];

        private static List<IScriptProjectArchiveCategory> CreateDefaultCategories()
        {
            // Filters on each wrapper's default-selection flag, which is read from the plug-in
            // when this list is first built.
            return _categories.Value.Where(x => x.selected_by_default).ToList();
        }

        private static Dictionary<Guid, IScriptProjectArchiveCategory> CreateByGuidDictionary()
        {
            var all = _categories.Value;
            // ToDictionary throws ArgumentException on the first guid lookup if two entries share
            // a guid.
            return all.ToDictionary(x => x.guid);
        }

        private static Dictionary<string, IScriptProjectArchiveCategory> CreateByNameDictionary()
        {
            // Names come from the plug-ins, so a duplicate name makes ToDictionary throw on first
            // use; lookups use the default case-sensitive string comparer.
            return _categories.Value.ToDictionary(x => x.name);
        }

        internal static List<IScriptProjectArchiveCategory> Default { get { return _default.Value; } }

        /// <summary>
        /// Each of these fields resolves its fixed guid through the guid dictionary only when first
        /// read, so a category absent from the plug-in cache raises KeyNotFoundException at that
        /// read, not when the type loads.
        /// </summary>
        private static readonly ByGuid _compileInfo =
            new ByGuid("{B0B53F83-AF78-49aa-8133-0063F476BD7C}");

        private static readonly ByGuid _libraries =
            new ByGuid("{E179EBB1-79B1-40b1-8583-9F7105500317}");

        private static readonly ByGuid _devices =
            new ByGuid("{0C63867F-2B92-4c54-9F06-A94C6A675069}");

        private static readonly ByGuid _options =
            new ByGuid("{9A035D59-E636-4a81-AF5D-B193334740A9}");

        private static readonly ByGuid _fdt =
            new ByGuid("{1B515979-B1F3-4fd2-AECB-4A48C67DEA6F}");

        private static readonly ByGuid _images =
            new ByGuid("{E6139DF3-05EF-461d-9AD9-7CFDAC73F1B2}");

        private static readonly ByGuid _bootproject =
            new ByGuid("{BC06F52F-4558-4bab-8387-553A311C9CE9}");

        private static readonly ByGuid _libraryprofile =
            new ByGuid("{AC6D1E35-07F7-433f-83E9-CC687D41A74D}");

        private static readonly ByGuid _visualstyles =
            new ByGuid("{594BD7CF-AEC4-4635-8CAB-D5EA34891332}");

        private static readonly ByGuid _visuextensions =
            new ByGuid("{A232FB49-D4E0-4e3a-B21B-08A5526A6688}");

        private static readonly ByGuid _visualprofile =
            new ByGuid("{56038349-74C1-4c08-A43A-78A2533B3E5E}");

        /// <summary>
        /// Both keyed indexers throw KeyNotFoundException for an unknown key.
        /// </summary>
        public IScriptProjectArchiveCategory this[Guid guid] { get { return _byGuid.Value[guid]; } }
        public IScriptProjectArchiveCategory this[string name] { get { return _byName.Value[name]; } }

        public void Add(IScriptProjectArchiveCategory item)
        {
            throw new NotSupportedException("Read-Only Collection");
        }

        public void Clear()
        {
            throw new NotSupportedException("Read-Only Collection");
        }

        public bool Contains(IScriptProjectArchiveCategory item)
        {
            // Inherits IndexOf's rule that only ScriptProjectArchiveCategory instances can match.
            return IndexOf(item) >= 0;
        }

        public void CopyTo(IScriptProjectArchiveCategory[] array,
            int arrayIndex)
        {
            // Example: with 3 categories and arrayIndex 2, an array of length 4 is rejected
            // because 2 + 3 > 4, while length 5 fills slots 2 to 4.
            if ((arrayIndex + Count) > array.Length)
            {
                throw new ArgumentException("arrayIndex");
            }

            foreach (IScriptProjectArchiveCategory category in _categories.Value)
            {
                array[arrayIndex] = category;
                arrayIndex++;
            }
        }

        public int Count { get { return _categories.Value.Count; } }

        public bool IsReadOnly { get { return true; } }

        public bool Remove(IScriptProjectArchiveCategory item)
        {
            throw new NotSupportedException("Read-Only Collection");
        }

        public IEnumerator<IScriptProjectArchiveCategory> GetEnumerator()
        {
            return _categories.Value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _categories.Value.GetEnumerator();
        }

        public int IndexOf(IScriptProjectArchiveCategory item)
        {
            // The as cast turns an item of any other implementing type into null, which gives -1
            // because the list holds only non-null wrappers.
            return _categories.Value.IndexOf(item as ScriptProjectArchiveCategory);
        }

        public void Insert(int index, IScriptProjectArchiveCategory item)
        {
            throw new NotSupportedException("Read-Only Collection");
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException("Read-Only Collection");
        }

        public IScriptProjectArchiveCategory this[int index]
        {
            get { return _categories.Value[index]; }
            set { throw new NotSupportedException("Read-Only Collection"); }
        }

        /// <summary>
        /// Items are yielded lazily: nothing runs until enumeration, and each category's plug-in is
        /// asked for item ids only when the loop reaches it.
        /// </summary>
        internal static IEnumerable<IProjectArchiveItem> CreateArchiveItems(int nProjectHandle, IEnumerable<IScriptProjectArchiveCategory> categories)
        {
            // Both null and the shared none array mean "archive no categories".
            if (categories == null || ReferenceEquals(categories, s_none))
                yield break;

            // An empty but distinct sequence, such as an empty user list, selects every category
            // whose selected_by_default is true.
            if (!categories.Any())
                categories = _default.Value;

            // Cast throws InvalidCastException for any element that is not this wrapper type,
            // because the raw plug-in category is needed below.
            foreach (ScriptProjectArchiveCategory category in categories.Cast<ScriptProjectArchiveCategory>())
            {
                foreach (string itemId in category.RawCategory.GetArchiveItemIds(nProjectHandle))
                {
                    // Each id becomes one item, paired with the raw plug-in category it came from.
                    ProjectArchiveItem item = new ProjectArchiveItem(category.RawCategory, itemId);
                    yield return item;
                }
            }
        }

        public IList<IScriptProjectArchiveCategory> @default { get { return _default.Value; } }
        /// <summary>
        /// Returning the shared array gives callers the exact reference that CreateArchiveItems
        /// checks for.
        /// </summary>
        public IList<IScriptProjectArchiveCategory> none { get { return s_none; } }
        public IList<IScriptProjectArchiveCategory> all { get { return this; } }

        public IScriptProjectArchiveCategory compileinfo { get { return _compileInfo.Value; } }
        public IScriptProjectArchiveCategory libraries { get { return _libraries.Value; } }
        public IScriptProjectArchiveCategory devices { get { return _devices.Value; } }
        public IScriptProjectArchiveCategory options { get { return _options.Value; } }
        public IScriptProjectArchiveCategory fdt { get { return _fdt.Value; } }
        public IScriptProjectArchiveCategory images { get { return _images.Value; } }
        public IScriptProjectArchiveCategory bootproject { get { return _bootproject.Value; } }
        public IScriptProjectArchiveCategory libraryprofile { get { return _libraryprofile.Value; } }
        public IScriptProjectArchiveCategory visualstyles { get { return _visualstyles.Value; } }
        public IScriptProjectArchiveCategory visuextensions { get { return _visuextensions.Value; } }
        public IScriptProjectArchiveCategory visualprofile { get { return _visualprofile.Value; } }

        /// <summary>
        /// The factory parses the guid string and looks it up, so both the parse and the lookup
        /// happen on the first read of Value.
        /// </summary>
        private class ByGuid : Lazy<IScriptProjectArchiveCategory>
        {
            public ByGuid(string stGuid)
                : base(() => _byGuid.Value[new Guid(stGuid)])
            { }
        }
    }
}
