/*
 * Supplies services to the package designer: fresh element ids, element factories found by
 * reflection, new packages in a wizard working directory, and placement of added files under the
 * designer item's folder. Package and path state come from the static Manager, so its package,
 * engine and view presenter must be available before these methods are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PackageManagement
{
	class PackageDesignContext : IPackageDesignContext
	{
		public PackageDesignContext()
		{
		}

		public int GetUniqueId()
		{
			// Ids of components and target directory definitions share one number space; for
			// example component ids 3 and 7 plus definition id 5 give 8, and with no ids at all
			// the result is 0.
			List<int> LiElementIDs = Manager.Package.GetComponentIdList();
			List<int> aniAllowedIDs = Manager.Package.GetTargetDirectoryDefinitionIds();
			LiElementIDs.AddRange(aniAllowedIDs);
			if (LiElementIDs.Count == 0)
			{
				return 0;
			}
			return LiElementIDs.Max() + 1;
		}

		public List<IElementFactory> CreateFactories()
		{
			List<IElementFactory> liElementFactories = new List<IElementFactory>();
			// Instantiates every type in this assembly that implements IElementFactory, each
			// through its public parameterless constructor.
			var factories = from type in Assembly.GetExecutingAssembly().GetTypes() where type.GetInterfaces().Contains(typeof(IElementFactory)) select type;
			foreach (Type type in factories)
			{
				liElementFactories.Add((IElementFactory)Activator.CreateInstance(type));
			}
			return liElementFactories;
		}

		public IPackage3 CreateNewPackage()
		{
			Package package = new Package();
			package.Id = Guid.NewGuid();
			package.BaseDirectory = ((IPackageEngine4)Manager.PackageEngine).CreatePackageWizardWorkingDir(Guid.NewGuid());
			return package;
		}
		public string CheckDirectory(object instance, string filename, PackageDesignerFileOptions option)
		{
			string fullname = null;
			if (string.IsNullOrEmpty(filename))
				return filename;
			DirectoryInfo di = null;
			string path = Manager.PackageDesignerViewPresenter.GetItemPath(instance);
			// Create directory if it does not exist.
			di = Directory.CreateDirectory(path);
			if (instance is IOnlineHelpFileItem)
			{
				//Setting the culture to subdirs
				var culture = ((IOnlineHelpFileItem)instance).Culture;
				if (culture != null)
				{
					path = System.IO.Path.Combine(di.FullName, culture.Name);
					if (!Directory.Exists(path))
						di = Directory.CreateDirectory(path);
				}
			}
			// Non-zip visualization style files keep their parent folder name; for example a
			// source file in a folder named Style1 is placed under path\Style1.
			if ((instance is IVisualizationStyleItem) == true && !filename.EndsWith(".zip"))
			{
                path = System.IO.Path.Combine(path, new FileInfo(filename).Directory.Name);

			}
			if (string.IsNullOrEmpty(fullname))
			{
				fullname = System.IO.Path.Combine(path, System.IO.Path.GetFileName(filename));
			}
			// When the file already sits at its computed place nothing is copied or moved;
			// otherwise an existing target file is deleted first so the move or copy does not
			// collide with it.
			if (fullname != filename)
			{
				if (DirectoryOperation.IsDirectory(filename))
				{
					DirectoryOperation.CopyFolder(filename, fullname);
				}
				else
				{
					DirectoryOperation.DeleteFile(fullname);
					if (option == PackageDesignerFileOptions.Move)
					{
						File.Move(filename, fullname);
						// After a move, removes the source's former folder if the move left it
						// with no files and no subfolders.
						DeleteDirectoryIfEmpty(filename);
					}
					else if (option == PackageDesignerFileOptions.Copy)
					{
						if (DirectoryOperation.CheckDirectoryExistsAndCreate(new FileInfo(fullname).Directory))
						{
							DirectoryOperation.FileCopy(filename, fullname);
						}
					}
				}
			}

			return fullname;
		}

		private void DeleteDirectoryIfEmpty(string filename)
		{
			DirectoryInfo subDi = new DirectoryInfo(filename);
			if (subDi.Parent.GetFiles().Count() == 0 && subDi.Parent.GetDirectories().Count() == 0)
			{
				Directory.Delete(subDi.Parent.FullName);
			}

		}

		public void MoveFile(string source, string target)
		{
			// File.Move throws when the target exists, so the old target is removed first.
			DirectoryOperation.DeleteFile(target);
			File.Move(source, target);
		}

		public bool CheckContraints(bool bShowValidMessage, System.Windows.Forms.TreeView packageTree)
		{
			Constraints constraints = new Constraints(packageTree);
			return constraints.CheckContraints(bShowValidMessage);
		}
	}
}
