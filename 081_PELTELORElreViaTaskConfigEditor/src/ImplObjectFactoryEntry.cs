using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
    /// <summary>
    /// Wrapper class for IImpelmentationObjectFactory interface
    /// </summary>
    class ImplObjectFactoryEntry
    {
        private IImplementationObjectFactory _factory;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="factory">the factory</param>
        public ImplObjectFactoryEntry( IImplementationObjectFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// the factory interface
        /// </summary>
        public IImplementationObjectFactory Factory
        {
            get { return _factory; }
        }

        /// <summary>
        /// Override the function to get name of the factory
        /// </summary>
        public override string ToString()
        {
            // The combobox shows this text, so entries appear under the factory's Name.
            return _factory.Name;
        }

        public string TypeGuidString
        {
            // Guid.ToString() gives lowercase hex with hyphens and no braces, and HasLanguage
            // compares ordinally. Callers must therefore pass that exact form; braced or uppercase
            // strings never match.
            get { return TypeGuid(_factory.GetType()).ToString(); }
        }

        public bool HasLanguage( string stLanguageGuid)
        {
            return TypeGuidString == stLanguageGuid;
        }

        /// <summary>
        /// Find the language Index by its type GUID
        /// </summary>
        /// <param name="combo">the combobox where the languages are contained</param>
        /// <param name="stLanguageGuid">the type GUID</param>
        /// <returns>the index of found language</returns>
        public static int FindLanguage( ComboBox combo, string stLanguageGuid)
        {
            // Returns -1 for a null GUID, an empty list or no match. Items of other types are
            // skipped, and the first matching index wins.
            if (stLanguageGuid != null)
            {
                if (combo.Items.Count > 0)
                {
                    for (int i = 0; i < combo.Items.Count; i++)
                    {
                        ImplObjectFactoryEntry entry = combo.Items[i] as ImplObjectFactoryEntry;
                        if (entry != null)
                        {
                            if (entry.HasLanguage( stLanguageGuid))
                            {
                                return i;
                            }
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Get the type GUID of an language factory
        /// </summary>
        /// <param name="type">the factory type</param>
        /// <returns></returns>
        public static Guid TypeGuid(Type type)
        {
            // inherit is false, so only an attribute declared on the exact type counts. A type
            // without one yields Guid.Empty.
            object[] attrs_tguid = type.GetCustomAttributes(typeof(TypeGuidAttribute), false);
            if (attrs_tguid != null && attrs_tguid.Length > 0)
            {
                return ((TypeGuidAttribute)attrs_tguid[0]).Guid;
            }

            return Guid.Empty;
        }
    }
}
