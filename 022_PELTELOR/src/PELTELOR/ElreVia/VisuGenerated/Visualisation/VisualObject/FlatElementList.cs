/*
 * Flattens a hierarchy of visual elements into one list, where each entry keeps the index of the
 * root element it came from. The constructor walks the root list. For each root, nested elements
 * are added recursively before the element itself, so children always precede their parent. The
 * result can be read by position, searched by reference, or viewed as bare elements.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation.VisualObject {
    /// <summary>
    /// Allows a linear (flat - no hierarchy) iteration through a list of visual elements.
    /// A (public) property regards like IVisualElemList
    /// </summary>
    internal sealed class FlatVisualElementList : List<FlatVisualElementEntry> {
        /// <summary>
        /// Element-only view, built on the first read of FlatElements and reused afterwards.
        /// </summary>
        private List<IVisualElem> _elementsOnly;

        public FlatVisualElementList(IVisualElemList elements) {
            if (elements == null) {
                throw new ArgumentNullException("elements");
            }

            // Example: roots [A, B], with A nesting [A1, A2], give the entries A1, A2, A, B with
            // root indices 0, 0, 0, 1.
            for (int i = 0; i < elements.Count; ++i) {
                AddElementRecursively(elements[i], i);
            }
        }

        public IEnumerable<IVisualElem> FlatElements {
            get {
                if (_elementsOnly == null) {
                    _elementsOnly = new List<IVisualElem>();
                    foreach (FlatVisualElementEntry entry in this) {
                        _elementsOnly.Add(entry.Element);
                    }
                }
                return _elementsOnly;
            }
        }

        public FlatVisualElementEntry FindElementEntry(IVisualElem elem) {
            foreach (FlatVisualElementEntry entry in this) {
                // Matches by reference, not by Equals. Returns the first entry holding that exact
                // instance, or null if there is none.
                if (Object.ReferenceEquals(entry.Element, elem)) {
                    return entry;
                }
            }
            return null;
        }

        private void AddElementsRecursively(IVisualElem[] elems, int iIndex) {
            System.Diagnostics.Debug.Assert(elems != null);

            foreach (IVisualElem elem in elems) {
                AddElementRecursively(elem, iIndex);
            }
        }

        private void AddElementRecursively(IVisualElem baseElem, int iIndex) {
            IVisualElem5 elemFrame = baseElem as IVisualElem5;
            // Elements that do not implement IVisualElem5, or have no nested array, are added as
            // leaves. A null element reaches the entry constructor and throws
            // ArgumentNullException.
            IVisualElem[] arrNested = elemFrame != null ? elemFrame.NestedElements : null;
            if (arrNested != null) {
                AddElementsRecursively(arrNested, iIndex);
            }

            Add(new FlatVisualElementEntry(baseElem, iIndex));
        }

        internal FlatVisualElementEntry GetEntry(Int32 iIndex) {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Count-1.
            return this[iIndex];
        }

    }

    /// <summary>
    /// Identifies a visual element by its index in the root element list.
    /// </summary>
    internal sealed class FlatVisualElementEntry {
        private IVisualElem _element;
        /// <summary>
        /// Index into the root list given to FlatVisualElementList, shared by a root and every
        /// element nested in it.
        /// </summary>
        private Int32 _iElemListIndex;

        public FlatVisualElementEntry(IVisualElem elem, Int32 iElemListIndex) {
            if (elem == null) {
                throw new ArgumentNullException("elem");
            }

            _element = elem;
            _iElemListIndex = iElemListIndex;
        }

        public IVisualElem Element {
            get {
                return _element;
            }
        }

        public Int32 RootElementListIndex {
            get {
                return _iElemListIndex;
            }
        }
    }
}
