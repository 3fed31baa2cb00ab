namespace PELTELOR.ElreVia.VisualElemRepository {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Messages;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.VisualElemRepository.Profiles;
	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.VisualStyles;

	using Path = System.IO.Path;
	using PELTELOR.ElreVia.Utilities;

	/// <summary>
	/// Class that contains commonly used strings, functions, 
	/// constants, enumerations, images, icons
	/// </summary>
	public abstract class Common
	{
		/// <summary>
		///	Generic Icons.
		/// </summary>
		public abstract class Icons
		{
			/// <summary>
			///	Protected constructor to prevent instantiation.
			/// </summary>
			protected Icons()
			{
			}

			/// <summary>
			///	The library icon, 16x16.
			/// </summary>
			public static readonly Icon LibrarySmall = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VisualElementNode), "PELTELOR.ElreVia.VisualElemRepository.Resources.LibrarySmall.ico");
			
			/// <summary>
			///	The visu element icon, 16x16.
			/// </summary>
			public static readonly Icon VisualElemSmall = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VisualElementNode), "PELTELOR.ElreVia.VisualElemRepository.Resources.VisualElemSmall.ico");
			
			/// <summary>
			///	The visu element icon, 32x32.
			/// </summary>
			public static readonly Icon VisualElemLarge = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VisualElementNode), "PELTELOR.ElreVia.VisualElemRepository.Resources.VisualElemLarge.ico");
		}

		/// <summary>
		///	Generic Images.
		/// </summary>
		public abstract class Images
		{
			/// <summary>
			///	Protected constructor to prevent instantiation.
			/// </summary>
			protected Images()
			{
			}

			/// <summary>
			///	The library image, 16x16.
			/// </summary>
			public static readonly Image LibrarySmall = Bitmap.FromHicon(Icons.LibrarySmall.Handle);
			
			/// <summary>
			///	The visu element image, 16x16.
			/// </summary>
			public static readonly Image VisualElemSmall = Bitmap.FromHicon(Icons.VisualElemSmall.Handle);
			
			/// <summary>
			///	The visu element image, 32x32.
			/// </summary>
			public static readonly Image VisualElemLarge = Bitmap.FromHicon(Icons.VisualElemLarge.Handle);
		}

		/// <summary>
		///	Returns a reference to the 'Build' Message Category.
		/// </summary>
		public static IMessageCategory CompilerMessageCategory
		{
			get
			{
				IMessageCategory[] cats = SystemInstances.MessageStorage.Categories;

				// try the conventional GUID
				foreach (IMessageCategory cat in cats)
				{
					Type tCat = cat.GetType();
					// Indexing [0] throws if a category type has no TypeGuidAttribute.
					TypeGuidAttribute tg = (TypeGuidAttribute)tCat.GetCustomAttributes(typeof(TypeGuidAttribute), false)[0];
					if (tg.Guid == new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}"))
					{
						return cat;
					}
				}

				// try well-known id
				foreach (IMessageCategory cat in cats)
				{
					// Fallback compares the category text exactly with "Build". The property
					// returns null when neither search matches.
					if (cat.Text == "Build")
					{
						return cat;
					}
				}

				return null;
			}
		}

		/// <summary>
		///	Returns the managed lib manager.
		/// </summary>
		public static IManagedLibraryManager ManagedLibraryManager
		{
			get
			{
				// Created on first access and cached in a static field for later calls.
				if (s_managedLibMan == null)
				{
					s_managedLibMan = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(Guids.ManagedLibraryManager);
				}
				return s_managedLibMan;
			}
		}

		/// <summary>
		///	Returns the repository component.
		/// </summary>
		public static VisualElementRepository VisualElementRepository
		{
			get
			{
				return (VisualElementRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualElementRepository).FullName);
			}
		}

		/// <summary>
		///	Returns the reference compile context service.
		/// </summary>
		public static IReferenceCompileContextService ReferenceCompileContextService
		{
			get
			{
				// Not cached. Each access calls CreateInstance again, and so do
				// TypeNodeTreeGenerator and StyleUtilities.
				return (IReferenceCompileContextService)ComponentManager.Singleton.CreateInstance(Guids.ReferenceCompileContextService);
			}
		}

		/// <summary>
		///	Returns the visualization element tree generator component.
		/// </summary>
		public static ITypeNodeTreeGenerator TypeNodeTreeGenerator
		{
			get
			{
				return (ITypeNodeTreeGenerator)ComponentManager.Singleton.CreateInstance(Guids.TypeNodeTreeGenerator);
			}
		}

		/// <summary>
		///	Returns the library loader component.
		/// </summary>
		public static ILibraryLoader LibraryLoader
		{
			get
			{
				return (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
			}
		}

		/// <summary>
		///	Returns the library loader component.
		/// </summary>
		public static ILibraryLoader3 LibraryLoader3
		{
			get
			{
				// Null when the loader does not implement the newer interface. The same applies to
				// LibraryLoader5 and CompilerVersionManager2.
				return LibraryLoader as ILibraryLoader3;
			}
		}

		/// <summary>
		///	Returns the library loader component.
		/// </summary>
		public static ILibraryLoader5 LibraryLoader5
		{
			get
			{
				return LibraryLoader as ILibraryLoader5;
			}
		}

		/// <summary>
		///	Returns the compiler version manager component.
		/// </summary>
		public static ICompilerVersionManager CompilerVersionManager
		{
			get
			{
				return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
			}
		}

		/// <summary>
		///	Returns the compiler version manager component 2 interface.
		/// </summary>
		public static ICompilerVersionManager2 CompilerVersionManager2
		{
			get
			{
				return CompilerVersionManager as ICompilerVersionManager2;
			}
		}

		/// <summary>
		/// Returns the style utilities component.
		/// </summary>
		public static IStyleUtilities StyleUtilities
		{
			get
			{
				return (IStyleUtilities)ComponentManager.Singleton.CreateInstance(Guids.StyleUtilities);
			}
		}

		/// <summary>
		///	Protected constructor to prevent instantiation.
		/// </summary>
		protected Common()
		{
		}
		
		/// <summary>
		///	The name, that indicates the legacy profile.
		/// </summary>
		public const string LegacyProfileName = "__legacy__";

		//---------------------------------------------------------------//
		// Variables

		private static IManagedLibraryManager s_managedLibMan;
	}
}
