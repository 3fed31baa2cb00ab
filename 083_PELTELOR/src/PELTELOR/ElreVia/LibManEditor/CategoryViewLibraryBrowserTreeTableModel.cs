/*
 * Builds a category tree from the filtered libraries. Each category string is split on '|' into
 * levels, and levels that share a path reuse one node. Every library gets a leaf under each
 * category it lists. Top-level category nodes become roots only after the whole tree is built, and
 * then everything is sorted with LibraryBrowserNodeComparer.
 */
namespace PELTELOR.ElreVia.LibManEditor
{
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.Utilities;

	using System;
	using System.Collections.Generic;


	internal class CategoryViewLibraryBrowserTreeTableModel : AbstractLibraryBrowserTreeTableModel
	{
		internal CategoryViewLibraryBrowserTreeTableModel(LibraryBrowserControl2.FilterCallback filterCallback, bool advanced, Action beginUpdateAction, Action endUpdateAction)
			: base(Strings.ColumnLibrary, Strings.ColumnCompany, filterCallback, advanced, beginUpdateAction, endUpdateAction)
		{
			try
			{
				// The BeginUpdate here is paired with the EndUpdate in the finally block, so the
				// pair stays balanced even if parsing or a cast throws while the tree is being
				// built.
				this.BeginUpdate();

				IEnumerable<IManagedLibrary> libs = GetFilteredLibrarySet();

				LDictionary<string, LibraryBrowserCategoryTreeTableNode> categoryPaths = new LDictionary<string, LibraryBrowserCategoryTreeTableNode>();
				LList<ITreeTableNode> rootNodes = new LList<ITreeTableNode>();

				foreach (IManagedLibrary lib in libs)
				{
					// Only libraries that implement IManagedLibrary2 can supply categories; any
					// other library, or one with no categories, is filed under
					// Strings.Miscellaneous.
					ICollection<string> categories = (lib is IManagedLibrary2) ? Common.GetCategories((IManagedLibrary2)lib) : null;
					if (categories == null || categories.Count == 0)
						categories = new string[] { Strings.Miscellaneous };

					foreach (string category in categories)
					{
						// Split returns at least one element, so the loop below always runs and
						// lbctn ends up pointing at the deepest category node.
						string[] categoryParts = category.Split('|');
						string categoryPath = null;
						LibraryBrowserCategoryTreeTableNode lbctn = null;
						for (int i = 0; i < categoryParts.Length; i++)
						{
							// Joining with a null first element yields a leading separator, so
							// "Util|Text" gives the keys "|Util" and then "|Util|Text". Because
							// the keys are full paths, a "Text" level under a different parent
							// stays a separate node.
							categoryPath = string.Join("|", new string[] { categoryPath, categoryParts[i] });
							if (!categoryPaths.TryGetValue(categoryPath, out LibraryBrowserCategoryTreeTableNode childLbctn))
							{
								childLbctn = new LibraryBrowserCategoryTreeTableNode(lbctn, categoryParts[i]);
								if (lbctn == null)
									rootNodes.Add(childLbctn);
								else
									lbctn.Children.Add(childLbctn);

								categoryPaths[categoryPath] = childLbctn;
							}

							lbctn = childLbctn;
						}

						string libTitle;
						AbstractVersion libVersion;
						string libCompany;
						Common.ParseDisplayName(lib.DisplayName, out libTitle, out libVersion, out libCompany);

						// A library listed in several categories gets a separate leaf node under
						// each of them.
						LibraryBrowserLibraryTreeTableNode lbltn = new LibraryBrowserLibraryTreeTableNode(lbctn, libTitle,
							((ExactVersion)libVersion).ToVersion(), libCompany);
						if (lbctn != null)
							lbctn.Children.Add(lbltn);
					}
				}

				foreach (ITreeTableNode node in rootNodes)
					this.UnderlyingModel.AddRootNode(node);

				this.UnderlyingModel.Sort(null, true, LibraryBrowserNodeComparer.Singleton);
			}
			finally
			{
				this.EndUpdate();
			}
		}


		internal override void HandleTimerTick()
		{ }

		internal override void Cancel()
		{ }
	}
}
