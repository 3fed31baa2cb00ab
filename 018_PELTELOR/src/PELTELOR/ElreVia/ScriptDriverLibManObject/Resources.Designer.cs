namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
	#region Using Directives

	using System.Text;
	using System.ComponentModel;

	#endregion

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.ScriptDriverLibManObject.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string ExceptionInstallingLibrary
		{
			get
			{
				return ResourceManager.GetString("ExceptionInstallingLibrary", resourceCulture);
			}
		}

		internal static string IManagedLibrary2_needed
		{
			get
			{
				return ResourceManager.GetString("IManagedLibrary2_needed", resourceCulture);
			}
		}

		internal static string IManagedLibraryManager_needed
		{
			get
			{
				return ResourceManager.GetString("IManagedLibraryManager_needed", resourceCulture);
			}
		}

		internal static string IManagedLibraryManager2_needed
		{
			get
			{
				return ResourceManager.GetString("IManagedLibraryManager2_needed", resourceCulture);
			}
		}

		internal static string Invalid_Implementation
		{
			get
			{
				return ResourceManager.GetString("Invalid_Implementation", resourceCulture);
			}
		}

		internal static string LibManObjectDoesNotImplementILibManObject2
		{
			get
			{
				return ResourceManager.GetString("LibManObjectDoesNotImplementILibManObject2", resourceCulture);
			}
		}

		internal static string LibManObjectDoesNotImplementILibManObject3
		{
			get
			{
				return ResourceManager.GetString("LibManObjectDoesNotImplementILibManObject3", resourceCulture);
			}
		}

		internal static string LibraryX0WasNotFound
		{
			get
			{
				return ResourceManager.GetString("LibraryX0WasNotFound", resourceCulture);
			}
		}

		internal static string NameOrLocationMustBeGiven
		{
			get
			{
				return ResourceManager.GetString("NameOrLocationMustBeGiven", resourceCulture);
			}
		}

		internal static string NewLocationConsistencyCheckFailed
		{
			get
			{
				return ResourceManager.GetString("NewLocationConsistencyCheckFailed", resourceCulture);
			}
		}

		internal static string NewLocationConsistencyCheckFailedWithDetails
		{
			get
			{
				return ResourceManager.GetString("NewLocationConsistencyCheckFailedWithDetails", resourceCulture);
			}
		}

		internal static string NoLibManObjectFactoriesFound
		{
			get
			{
				return ResourceManager.GetString("NoLibManObjectFactoriesFound", resourceCulture);
			}
		}

		internal static string PathIsNoDirectory
		{
			get
			{
				return ResourceManager.GetString("PathIsNoDirectory", resourceCulture);
			}
		}

		internal static string PathIsNotAbsolute
		{
			get
			{
				return ResourceManager.GetString("PathIsNotAbsolute", resourceCulture);
			}
		}

		internal static string RepositoryLocationAlreadyExists
		{
			get
			{
				return ResourceManager.GetString("RepositoryLocationAlreadyExists", resourceCulture);
			}
		}

		internal static string RepositoryNameAlreadyExists
		{
			get
			{
				return ResourceManager.GetString("RepositoryNameAlreadyExists", resourceCulture);
			}
		}

		internal static string ScriptDriverProjectsPluginIsNotInstalled
		{
			get
			{
				return ResourceManager.GetString("ScriptDriverProjectsPluginIsNotInstalled", resourceCulture);
			}
		}
	}
}
