/*
 * Produces the identifier strings that name recipe library types, globals and version symbols,
 * either bare or prefixed with a namespace. CreateLibraryIdentifiers chooses the bare set when
 * CompilerVersions.LT_32_1_1 is true. Otherwise it uses a prefixed set, taking the namespace from
 * an OEM customization value or from a built-in fallback. Each result is remembered in a static
 * field, and when a later result compares unequal, LibraryIdentifersChanged is raised.
 * PublishSymbolsLibraryIdentifiers supplies the bare names, and
 * NamespacePrefixedLibraryIdentifiers prepends a normalized prefix to each of them. Both types
 * override equality so that a change can be detected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public static class LibraryIdentifiersFactory
    {
        /// <summary>
        /// This is the set returned by the previous call. It is null until the first call, which is
        /// why the first call never raises the change event.
        /// </summary>
        private static ILibraryIdentifiers s_lastIdentifiers;
        
        /// <summary>
        /// A new identifier set is built on every call, and only the comparison with
        /// s_lastIdentifiers decides whether subscribers are notified. Example: a first call giving
        /// prefix "Recipe_Management." raises nothing. If the customization value later becomes
        /// "MyLib", the next call gives prefix "MyLib.", compares unequal and raises the event
        /// once.
        /// </summary>
        public static ILibraryIdentifiers CreateLibraryIdentifiers(IMetaObject mo)
        {
            ILibraryIdentifiers identifiersCurrent;
            // When this flag is true, the names are used without any namespace prefix.
            if (CompilerVersions.LT_32_1_1)
            {
                identifiersCurrent = new PublishSymbolsLibraryIdentifiers();
            }
            else
            {
                // If the engine does not implement IEngine3, the as-cast yields null and the
                // fallback namespace is used.
                IEngine3 engine = SystemInstances.Engine as IEngine3;
                const string RECIPE_NAMESPACE = "Recipe_Management.";
                if (null != engine)
                {
                    IOEMCustomization customization = engine.OEMCustomization;
                    // The OEM value under section RecipeManager, key LibraryNamespace, overrides
                    // the fallback. The constructor normalizes it, so "MyLib" and "MyLib." give
                    // the same prefix, while a whitespace-only value gives an empty prefix.
                    if (customization.HasValue("RecipeManager", "LibraryNamespace"))
                    {
                        identifiersCurrent = new NamespacePrefixedLibraryIdentifiers(customization.GetStringValue("RecipeManager", "LibraryNamespace"));
                    }
                    else
                    {
                        identifiersCurrent = new NamespacePrefixedLibraryIdentifiers(RECIPE_NAMESPACE);
                    }
                }
                else
                {
                    identifiersCurrent = new NamespacePrefixedLibraryIdentifiers(RECIPE_NAMESPACE);
                }
            }

            // Equality depends on the concrete type and, for prefixed sets, on the prefix ignoring
            // case. Recreating an equivalent set therefore does not raise the event.
            if (null != s_lastIdentifiers && !identifiersCurrent.Equals(s_lastIdentifiers))
            {
				// The new set is stored before the event is raised. While the configuration stays
				// the same, a handler that calls back into this method finds the set already
				// remembered and does not raise the event again.
				s_lastIdentifiers = identifiersCurrent;
                RaiseLibraryIdentifersChanged();
            }
            s_lastIdentifiers = identifiersCurrent;
            return identifiersCurrent;
        }

        /// <summary>
        /// Occurs if library namespace was changed by customization.
        /// </summary>
        public static event EventHandler LibraryIdentifersChanged
        {
            // Handlers are kept in a WeakMulticastDelegate instead of a plain delegate field.
            // Adding and removing go through its CombineUnique and Remove helpers, which return
            // the updated instance.
            add { s_ehLibraryIdentifiersChanged = WeakMulticastDelegate.CombineUnique(s_ehLibraryIdentifiersChanged, value); }
            remove { s_ehLibraryIdentifiersChanged = WeakMulticastDelegate.Remove(s_ehLibraryIdentifiersChanged, value); }
        }

		private static WeakMulticastDelegate s_ehLibraryIdentifiersChanged;

		/// <summary>
		/// The event is raised with a null sender and EventArgs.Empty, because it belongs to a
		/// static class. Nothing happens when no handler is registered.
		/// </summary>
		private static void RaiseLibraryIdentifersChanged()
		{
			if (s_ehLibraryIdentifiersChanged != null)
				s_ehLibraryIdentifiersChanged.Invoke(new object[] { null, EventArgs.Empty });
		}

    }

    /// <summary>
    /// This is the bare identifier set. Each property returns a fixed name, except that
    /// G_RecipeStore returns a name that does not follow its property's name.
    /// </summary>
    class PublishSymbolsLibraryIdentifiers : ILibraryIdentifiers
    {
        public string IRecipeManager { get { return "IRecipeManager"; } }
        public string IRecipeFactory { get { return "IRecipeFactory"; } }
        public string IRecipe { get { return "IRecipe"; } }
        public string IRecipeDefinition { get { return "IRecipeDefinition"; } }
        public string IRecipeSelection { get { return "IRecipeSelection"; } }
        public string IPersistentRecipeHelper { get { return "IPersistentRecipeHelper"; } }
        public string RecipeManager { get { return "RecipeManager"; } }
        public string RecipeDescription { get { return "RecipeDescription"; } }
        public string RecipeCollection { get { return "RecipeCollection"; } }
        public string RecipeVariableDescription { get { return "RecipeVariableDescription"; } }
        public string RecipeDefinition { get { return "RecipeDefinition"; } }
        public string RecipeRemoteVariable { get { return "RecipeRemoteVariable"; } }
        public string RecipeRemoteVariables { get { return "RecipeRemoteVariables"; } }
        public string RecipeDoDataServerExchange { get { return "RecipeDoDataServerExchange"; } }
        public string TxtManyFilesPersistantRecipeHelper { get { return "TxtManyFilesPersistantRecipeHelper"; } }
        public string BinaryManyFilesPersistantRecipeHelper { get { return "BinaryManyFilesPersistantRecipeHelper"; } }
        public string RecipeDataValue { get { return "RecipeDataValue"; } }
        public string IEC_DataType { get { return "IEC_DataType"; } }
        public string Visu_RecipeCommands { get { return "Visu_RecipeCommands"; } }
        public string RecipePStrnCpy { get { return "RecipePStrnCpy"; } }

        public string G_RecipeManager { get { return "g_RecipeManager"; } }
        public string G_RecipeManagerHelp { get { return "g_RecipeManagerHelp"; } }
        public string G_RecipeFactory { get { return "g_RecipeFactory"; } }
        public string G_RecipeManagerDataServerReference { get { return "g_RecipeManagerDataServerReference"; } }
        public string G_RecipeStore { get { return "g__storedRecipes"; } }

        /// <summary>
        /// Symbol could be used to determine if version is at least 3.2.0.0
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_2_0_0 { get { return "RECIPEMANAGER_VERSION_ATLEAST_3_2_0_0"; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.2.0.1
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_2_0_1 { get { return "RECIPEMANAGER_VERSION_ATLEAST_3_2_0_1"; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.2.0.2
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_2_0_2 { get { return "RECIPEMANAGER_VERSION_ATLEAST_3_2_0_2"; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.3.0.0
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_3_0_0 { get { return "RECIPEMANAGER_VERSION_ATLEAST_3_3_0_0"; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.3.0.10
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_3_0_10 { get { return "RECIPEMANAGER_VERSION_ATLEAST_3_3_0_10"; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.3.0.20
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_3_0_20 { get { return "RECIPEMANAGER_VERSION_ATLEAST_3_3_0_20"; } }

        /// <summary>
        /// Any two instances are equal because the type carries no state. GetHashCode uses the
        /// type's hash, so equal instances hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            PublishSymbolsLibraryIdentifiers other = obj as PublishSymbolsLibraryIdentifiers;
            if (other == null)
            {
                return false;
            }
            return true;
        }
        public override int GetHashCode()
        {
            return typeof(PublishSymbolsLibraryIdentifiers).GetHashCode();
        }
    }

    /// <summary>
    /// Adds a namespace prefix to the default identifications
    /// </summary>
    class NamespacePrefixedLibraryIdentifiers : ILibraryIdentifiers
    {
        /// <summary>
        /// This is the normalized prefix. It is either empty or the trimmed input ending in a dot.
        /// </summary>
        private string _stPrefix;
        private string _stDefaultNamespace;
        
        /// <summary>
        /// Supplies the bare names that each property below prefixes.
        /// </summary>
        private ILibraryIdentifiers _base = new PublishSymbolsLibraryIdentifiers();
        /// <summary>
        /// A null prefix is rejected. An empty or whitespace prefix is allowed and yields the bare
        /// names, yet the instance still compares unequal to a PublishSymbolsLibraryIdentifiers
        /// instance.
        /// </summary>
        public NamespacePrefixedLibraryIdentifiers(string stDefaultPrefix)
        {
            if (stDefaultPrefix == null)
            {
                throw new ArgumentNullException("stDefaultPrefix");
            }
            _stPrefix = GetNamespaceAndPrefix(stDefaultPrefix, out _stDefaultNamespace);
        }

        /// <summary>
        /// Trims the input and appends a dot unless the result is empty or already ends with one.
        /// The namespace is the prefix minus its last character. Example: " Recipe_Management "
        /// gives prefix "Recipe_Management." and namespace "Recipe_Management". "A.B." stays as it
        /// is, with namespace "A.B", and "" gives "" for both.
        /// </summary>
        private static string GetNamespaceAndPrefix(string stOrg, out string stNamespace)
        {
            Debug.Assert(stOrg != null);
            string stPrefix = stOrg.Trim();
            if (stPrefix.Length > 0 && !stPrefix.EndsWith("."))
            {
                stPrefix += ".";
            }
            stNamespace = stPrefix.Length > 0 ? stPrefix.Substring(0, stPrefix.Length - 1) : string.Empty;
            return stPrefix;
        }


        /// <summary>
        /// Each property concatenates the prefix with the bare name, for example
        /// "Recipe_Management." plus "IRecipeManager".
        /// </summary>
        public string IRecipeManager { get { return _stPrefix + _base.IRecipeManager; } }
        public string IRecipeFactory { get { return _stPrefix + _base.IRecipeFactory;  } }
        public string IRecipe { get { return _stPrefix + _base.IRecipe; } }
        public string IRecipeDefinition { get { return _stPrefix + _base.IRecipeDefinition; } }
        public string IRecipeSelection { get { return _stPrefix + _base.IRecipeSelection; } }
        public string IPersistentRecipeHelper { get { return _stPrefix + _base.IPersistentRecipeHelper; } }
        public string RecipeManager { get {return _stPrefix + _base.RecipeManager; }}
        public string RecipeDescription { get { return _stPrefix + _base.RecipeDescription ; } }
        public string RecipeCollection { get { return _stPrefix + _base.RecipeCollection; } }
        public string RecipeVariableDescription { get { return _stPrefix + _base.RecipeVariableDescription; } }
        public string RecipeDefinition { get { return _stPrefix + _base.RecipeDefinition; } }
        public string RecipeRemoteVariable { get { return _stPrefix + _base.RecipeRemoteVariable; } }
        public string RecipeRemoteVariables { get { return _stPrefix + _base.RecipeRemoteVariables; } }
        public string RecipeDoDataServerExchange { get {return _stPrefix +  _base.RecipeDoDataServerExchange; } }
        public string TxtManyFilesPersistantRecipeHelper { get { return _stPrefix + _base.TxtManyFilesPersistantRecipeHelper; } }
        public string BinaryManyFilesPersistantRecipeHelper { get { return _stPrefix + _base.BinaryManyFilesPersistantRecipeHelper; } }
        public string RecipeDataValue { get { return _stPrefix + _base.RecipeDataValue; } }
        public string IEC_DataType { get { return _stPrefix + _base.IEC_DataType; } }
        public string Visu_RecipeCommands { get { return _stPrefix + _base.Visu_RecipeCommands; } }
        public string RecipePStrnCpy { get { return _stPrefix + _base.RecipePStrnCpy; } }

        public string G_RecipeManager { get { return _stPrefix + _base.G_RecipeManager; } }
        public string G_RecipeManagerHelp { get { return _stPrefix + _base.G_RecipeManagerHelp; } }
        public string G_RecipeFactory { get { return _stPrefix + _base.G_RecipeFactory; } }
        public string G_RecipeManagerDataServerReference { get { return _stPrefix + _base.G_RecipeManagerDataServerReference; } }
        public string G_RecipeStore { get { return _stPrefix + _base.G_RecipeStore; } }

        /// <summary>
        /// Symbol could be used to determine if version is at least 3.2.0.0
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_2_0_0 { get { return _stPrefix + _base.RecipeManager_Version_AtLeast_3_2_0_0; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.2.0.1
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_2_0_1 { get { return _stPrefix + _base.RecipeManager_Version_AtLeast_3_2_0_1; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.2.0.2
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_2_0_2 { get { return _stPrefix + _base.RecipeManager_Version_AtLeast_3_2_0_2; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.3.0.0
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_3_0_0 { get { return _stPrefix + _base.RecipeManager_Version_AtLeast_3_3_0_0; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.3.0.10
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_3_0_10 { get { return _stPrefix + _base.RecipeManager_Version_AtLeast_3_3_0_10; } }
        /// <summary>
        /// Symbol could be used to determine if version is at least 3.3.0.20
        /// </summary>
        public string RecipeManager_Version_AtLeast_3_3_0_20 { get { return _stPrefix + _base.RecipeManager_Version_AtLeast_3_3_0_20; } }

        /// <summary>
        /// Only the prefix is compared, ordinally and ignoring case, so "MyLib." equals "mylib.".
        /// An instance of any other type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            NamespacePrefixedLibraryIdentifiers other = obj as NamespacePrefixedLibraryIdentifiers;
            if (other == null)
            {
                return false;
            }
            return string.Compare(_stPrefix, other._stPrefix, StringComparison.OrdinalIgnoreCase) == 0;
        }
        public override int GetHashCode()
        {
            // The prefix is upper-cased with the invariant culture before hashing, so prefixes
            // that differ only in case get the same hash, in line with Equals.
            return _stPrefix.ToUpperInvariant().GetHashCode();
        }

    }

}
