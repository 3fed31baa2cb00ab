/*
 * Helpers for the module structured view tree: finding nodes by object GUID, child index or name
 * path, building a node's name path, and removing, copying and pasting nodes through streams. The
 * copy helpers serialize nodes into an in-memory stream that PasteFromStream can then feed back to
 * the view under a target node. StdCommandsH holds fixed GUIDs for the standard edit commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    internal static class StdCommandsH
    {
        public static readonly Guid GUID_EDIT_UNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        public static readonly Guid GUID_EDIT_REDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
        public static readonly Guid GUID_EDIT_OBJECT = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
        public static readonly Guid GUID_EDIT_CUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
        public static readonly Guid GUID_EDIT_COPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        public static readonly Guid GUID_EDIT_PASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        public static readonly Guid GUID_EDIT_DELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
    }

    static public class MSESVH
    {

        /// <summary>
        /// Depth-first search: each node is compared before its children are searched, and ret
        /// stays null when nothing matches.
        /// </summary>
        static private void GetNodeFromGuidRecursive(Guid gdCmp, ISVNode[] isv, ref ISVNode ret)
        {
            foreach (ISVNode tnd in isv)
            {
                if (gdCmp == tnd.ObjectGuid)
                {
                    ret = tnd;
                    break;
                }
                else
                    GetNodeFromGuidRecursive(gdCmp, tnd.Children, ref ret);
            }
        }



        //Returns a node, which ObjectGuid matches to the passed one.
        static public ISVNode GetNodeFromGuid(Guid gdCmp, ISVNode[] isv)
        {
            ISVNode ret = null;
            GetNodeFromGuidRecursive(gdCmp, isv, ref ret);
            return ret;
        }

        /// <summary>
        /// Matches on the child's Index property rather than on its position in the Children array.
        /// </summary>
        static public ISVNode GetChildByIndex(ISVNode nd, int idx)
        {
            return Fun.Find<ISVNode>(ndChild => ndChild.Index == idx, nd.Children);
        }

        static public IStructuredView GetStructuredView()
        {
            // Always targets the primary project's structured view.
            return OH.OM.GetStructuredView(Common.PrimaryProject().Handle, MSEH.GUID_MODULE_STRUCTURED_VIEW);
        }

        static public void RemoveNode(ISVNode nd, IStructuredView sv)
        {
            ISVNode[] arrToRemove = { nd };
            sv.Remove(arrToRemove);
        }

        static public System.IO.Stream GetStreamForNode(ISVNode nd, IStructuredView sv)
        {
            ISVNode[] nds = { nd };
            return GetStreamForNodes(nds, sv);
        }

        /// <summary>
        /// The stream is rewound after copying so a reader starts at the first byte; the caller
        /// owns the stream and is responsible for disposing it.
        /// </summary>
        static public System.IO.Stream GetStreamForNodes(ISVNode[] nodes, IStructuredView sv)
        {
            System.IO.Stream memStream = new System.IO.MemoryStream();
            sv.CopyToStream(nodes, memStream, true);
            memStream.Seek(0, System.IO.SeekOrigin.Begin);
            return memStream;
        }

        static public void PasteFromStream(ISVNode ndTarget, System.IO.Stream memStream, IStructuredView sv)
        {
            sv.PasteFromStream(ndTarget, memStream, null, null);
        }

        /// <summary>
        /// Names are collected from the node up to the root and then reversed, so a node C under B
        /// under A yields the components A, B, C.
        /// </summary>
        static public DPath GetPathFromNode(ISVNode nd)
        {
            DPath pth = new DPath();
            while (nd != null)
            {
                pth += nd.Name;
                nd = nd.Parent;
            }

            return new DPath(Fun.Reversed<string>(pth.Components));
        }

        //Resolve a node from the path below the sv-node. The last component of the path is considered as a name.
        static public ISVNode GetNodeFromPath(DPath path, IStructuredView sv)
        {
            ISVNode[] cur_tnds = sv.Children;
            ISVNode nd = null;

            // Each component is matched case-insensitively among the current level's children; the
            // result is the match for the last component, or null if that component has no match.
            for (int i = 0; i < path.NumComponents; i++)
            {
                nd = Fun.Find<ISVNode>(tnd => MSEH.StrCmpIC(tnd.Name, path.Components[i]), cur_tnds);
                if (nd != null)
                    cur_tnds = nd.Children;
            }

            return nd;
        }
    }
}
