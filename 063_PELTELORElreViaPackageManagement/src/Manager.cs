using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>What the items ask of the package designer's presenter.</summary>
    internal interface IPackageDesignerViewPresenter
    {
        string CreateFilePath(object sender, string stFilename, IPath oldPath, PackageDesignerFileOptions opt);
        string GetItemPath(object obj);
        string[] GetParentPathStrings(object obj);
    }

    /// <summary>
    /// What the package designer works on: its package, design context, presenter and the engine,
    /// set by the designer view and its presenter, read by the items and tables that it edits.
    /// </summary>
    internal static class Manager
    {
        internal static Package Package { get; set; }

        internal static PackageDesignContext PackageDesignContext { get; set; }

        /// <summary>The presenter of the open designer view (its file paths of the items).</summary>
        internal static IPackageDesignerViewPresenter PackageDesignerViewPresenter { get; set; }

        /// <summary>The package engine of the running program.</summary>
        internal static PackageEngine PackageEngine
        {
            get { return (PackageEngine)PELTELOR.ElreVia.Core.SystemInstances.Get("PELTELOR.ElreVia.PackageManagement.IPackageEngine"); }
        }

        /// <summary>False with a message naming the first id that the list holds twice (or an empty one).</summary>
        internal static bool CheckDuplicateStringId(List<string> ids, out string stError)
        {
            HashSet<string> seen = new HashSet<string>();
            foreach (string stId in ids)
            {
                if (string.IsNullOrEmpty(stId) || !seen.Add(stId))
                {
                    stError = string.Format(Properties.Resources.DuplicateStringTableEntries, stId);
                    return false;
                }
            }
            stError = null;
            return true;
        }

        /// <summary>The node of the tree (searched depth first) whose tag is the object, or null.</summary>
        internal static TreeNode GetNodeByTag(object tag, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag == tag)
                    return node;
                TreeNode found = GetNodeByTag(tag, node.Nodes);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal static void SaveStreamToFile(Stream stream, string stPath)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(stPath));
            using (Stream file = File.Create(stPath))
                stream.CopyTo(file);
        }
    }
}
