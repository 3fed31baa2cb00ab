/*
 * Sets the contract between the package designer's presenter and its view. The view raises events
 * for user commands: the file commands that carry FileEventArgs, the tree's copy, cut, paste and
 * delete, and install and uninstall. The presenter reads or replaces the view's controls, factory
 * list and button states.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// What the package designer's presenter needs of its view.
	/// </summary>
	internal interface IPackageDesignerView : IView
	{
		event EventHandler CheckPackage;
		event FileOperationEventHandler SavePackage;
		event FileOperationEventHandler SavePackageUnzipped;
		event EventHandler NewPackage;
		event EventHandler CreateFactories;
		event EventHandler DeleteNode;
		event EventHandler DisplayContextMenu;
		event EventHandler TreeViewNodeCopy;
		event EventHandler TreeViewNodePaste;
		event EventHandler TreeViewNodeCut;
		event EventHandler TreeViewNodeDelete;
		event FileOperationEventHandler OpenPackage;
		event EventHandler InstallPackage;
		event EventHandler UninstallPackage;
		event FileOperationEventHandler ArchiveToPackage;

		TableControl StringTableControl { get; set; }
		TableControl FileTableControl { get; set; }
		List<IElementFactory> Factories { get; set; }
		TreeNode TreeViewSelectedNode { get; }
		TreeView Tree { get; }
		PropertyGrid PropertyGrid { get; }
		bool InstallButtonEnabled { get; set; }
		bool UninstallButtonEnabled { get; set; }

		/// <summary>
		/// Lets the presenter ask the user through the view and act on the PromptResult that comes
		/// back.
		/// </summary>
		PromptResult ShowMessage(string stText, string stCaption, PromptChoice choice, PromptResult defaultResult);
	}
}
