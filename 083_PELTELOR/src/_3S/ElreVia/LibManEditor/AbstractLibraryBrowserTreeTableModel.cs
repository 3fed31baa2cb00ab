/*
 * Base for the library-browser tree-table models. The constructor sets up the two columns that
 * every derived model shares, and the primary column uses a renderer that can highlight text. The
 * owning control drives derived models through SetHighlightText, HandleTimerTick and Cancel.
 * Models can wrap long work in BeginUpdate/EndUpdate, which run callbacks supplied by that
 * control. GetFilteredLibrarySet gives models the installed libraries after filtering, reduced to
 * one entry per title and company.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
    abstract class AbstractLibraryBrowserTreeTableModel : AbstractTreeTableModel
    {
        /// <summary>
        /// GetFilteredLibrarySet applies this with Advanced as its second argument. A null callback
        /// lets every library through.
        /// </summary>
        protected LibraryBrowserControl2.FilterCallback FilterCallback { get; private set; }
        protected bool Advanced { get; private set; }

        private Action _beginUpdateAction;
        private Action _endUpdateAction;

        protected AbstractLibraryBrowserTreeTableModel(string primaryColumnHeaderText, string secondaryColumnHeaderText, LibraryBrowserControl2.FilterCallback filterCallback, bool advanced, Action beginUpdateAction, Action endUpdateAction)
        {
            // Column 0 must keep this renderer type. SetHighlightText finds it by casting the
            // column 0 renderer and does nothing if the cast fails.
            UnderlyingModel.AddColumn(primaryColumnHeaderText, HorizontalAlignment.Left, LibraryBrowserPrimaryNodeDataRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(secondaryColumnHeaderText, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

            Advanced = advanced;
            FilterCallback = filterCallback;
            _beginUpdateAction = beginUpdateAction;
            _endUpdateAction = endUpdateAction;
        }

        /// <summary>
        /// Both callbacks are optional, and a null action makes BeginUpdate or EndUpdate a no-op.
        /// </summary>
        protected void BeginUpdate()
        {
            if (_beginUpdateAction != null) _beginUpdateAction();
        }

        protected void EndUpdate()
        {
            if (_endUpdateAction != null) _endUpdateAction();
        }

        internal void SetHighlightText(string text)
        {
            LibraryBrowserPrimaryNodeDataRenderer dataRenderer = UnderlyingModel.GetColumnRenderer(0) as LibraryBrowserPrimaryNodeDataRenderer;
            if (dataRenderer != null)
            {
                dataRenderer.HighlightText = text;
            }
        }

        internal abstract void HandleTimerTick();

        internal abstract void Cancel();

        protected IEnumerable<IManagedLibrary> GetFilteredLibrarySet()
        {
            LDictionary<string, IManagedLibrary> ret = new LDictionary<string, IManagedLibrary>();

            foreach (IManagedLibrary library in Common.ManagedLibraryMgr.GetAllLibraries(true))
            {
                string title;
                AbstractVersion version;
                string company;

                if (FilterCallback == null || FilterCallback(library, Advanced))
                {
                    // Libraries whose display name cannot be parsed into title, version and
                    // company are skipped.
                    if (Common.ParseDisplayName(library.DisplayName, out title, out version, out company))
                    {
                        //build the canonical representation of the library
                        string libCanonical = string.Format("{0}, * ({1})", title, company);

                        //Add it to the set (if not done yet). Return the actual instance we can work with
                        if (!ret.ContainsKey(libCanonical))
                        {
                            IManagedLibraryRepository dummy;
                            // Every version of one title and company maps to the same key: title
                            // Util with company Vendor gives "Util, * (Vendor)". The stored
                            // instance is whatever FindLibrary resolves for that starred name, not
                            // the library being iterated. If FindLibrary returns null, nothing is
                            // stored, so the lookup is repeated for the next version of the same
                            // pair.
                            IManagedLibrary canonicalLib = Common.ManagedLibraryMgr.FindLibrary(libCanonical, out dummy);
                            if (canonicalLib != null)
                            {
                                ret[libCanonical] = canonicalLib;
                            }
                        }
                    }
                }
            }

            return ret.Values;
        }
    }
}
