namespace PELTELOR.ElreVia.NavigatorControl {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.NavigatorControl.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adds a new folder in the selected directory.
        /// </summary>
        internal static string AddFolderCommand_Description {
            get {
                return ResourceManager.GetString("AddFolderCommand_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add a new folder.
        /// </summary>
        internal static string AddFolderCommand_Name {
            get {
                return ResourceManager.GetString("AddFolderCommand_Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ({0} libraries).
        /// </summary>
        internal static string DelayedLibraries {
            get {
                return ResourceManager.GetString("DelayedLibraries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Documentation not yet available (object has to be compiled).
        /// </summary>
        internal static string DocumentationNotYetAvailable {
            get {
                return ResourceManager.GetString("DocumentationNotYetAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon FindObjectIcon {
            get {
                object obj = ResourceManager.GetObject("FindObjectIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Find declaration.
        /// </summary>
        internal static string FindObjectText {
            get {
                return ResourceManager.GetString("FindObjectText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading project objects... {0} % completed.
        /// </summary>
        internal static string LazyLoadProgress {
            get {
                return ResourceManager.GetString("LazyLoadProgress", resourceCulture);
            }
        }

		/// <summary>
		///   Looks up a localized string similar to Name.
		/// </summary>
		internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New folder.
        /// </summary>
        internal static string NewFolderBaseName {
            get {
                return ResourceManager.GetString("NewFolderBaseName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon Options {
            get {
                object obj = ResourceManager.GetObject("Options", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

		/// <summary>
		///   Looks up a localized string similar to Path.
		/// </summary>
		internal static string Path {
            get {
                return ResourceManager.GetString("Path", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        internal static System.Drawing.Icon PerformActionIcon {
            get {
                object obj = ResourceManager.GetObject("PerformActionIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perform action.
        /// </summary>
        internal static string PerformActionText {
            get {
                return ResourceManager.GetString("PerformActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object not found in projects configuration; delete anyway?.
        /// </summary>
        internal static string PromptDeleteUnknownObject {
            get {
                return ResourceManager.GetString("PromptDeleteUnknownObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} result(s).
        /// </summary>
        internal static string ResultCount {
            get {
                return ResourceManager.GetString("ResultCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ascending.
        /// </summary>
        internal static string SortAscending {
            get {
                return ResourceManager.GetString("SortAscending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort by name.
        /// </summary>
        internal static string SortByName {
            get {
                return ResourceManager.GetString("SortByName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort by type.
        /// </summary>
        internal static string SortByType {
            get {
                return ResourceManager.GetString("SortByType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Descending.
        /// </summary>
        internal static string SortDescending {
            get {
                return ResourceManager.GetString("SortDescending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Always show active editor.
        /// </summary>
        internal static string TrackActiveEditor {
            get {
                return ResourceManager.GetString("TrackActiveEditor", resourceCulture);
            }
        }
    }
}
