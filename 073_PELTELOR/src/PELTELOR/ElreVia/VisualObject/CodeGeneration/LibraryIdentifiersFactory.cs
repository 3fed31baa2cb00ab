namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	using System;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Utilities;

    /// <summary>
    /// <para>Class that generates the library namespace symbols or the
    /// Library prefixes depending on the PLC compiler version /
    /// runtime version.</para>
    /// <para>As long as there are different styles of using the Visu library</para>
    /// </summary>
    public static class LibraryIdentifiersFactory
    {
        private static ILibraryIdentifiers s_lastIdentifiers;

        /// <summary>
        /// Depending on the CompilerVersions the correct library identifiers for the VisuLibrary are generated.</summary>
        /// <param name="mo">a MetaObject: currently not used: may become used, if version check is done on a per PLC-Project basis</param>
        /// <returns>LibraryIdentifier interface</returns>
        public static ILibraryIdentifiers CreateLibraryIdentifiers(Core.Objects.IMetaObject mo)
        {
            ILibraryIdentifiers idents;

            // Older compilers use published symbols; newer ones prefix library names with
            // "VisuElems.".
            if (CompilerVersions.LT_V32_1_20)
            {
                idents = new PublishSymbolsLibraryIdentifiers();
            }
            else
            {
                idents = new NamespacePrefixedLibraryIdentifiers("VisuElems.");
            }

            // Raises the event only when identifiers differ from a previous call, so the first
            // call never raises. The field is updated before raising, so handlers calling back get
            // an equal result and no second event.
            if (s_lastIdentifiers != null && !idents.Equals(s_lastIdentifiers))
            {
                s_lastIdentifiers = idents;
                RaiseLibraryIdentifersChanged();
            }
            s_lastIdentifiers = idents;

            return idents;
        }

        private static WeakMulticastDelegate _ehLibraryIdentifiersChanged;
        /// <summary>
        /// Is raised whenever the factory detects a change in the library identifiers
        /// in comparison to the last one generated.
        /// </summary>
        public static event EventHandler LibraryIdentifersChanged
        {
            add { _ehLibraryIdentifiersChanged = WeakMulticastDelegate.CombineUnique(_ehLibraryIdentifiersChanged, value); }
            remove { _ehLibraryIdentifiersChanged = WeakMulticastDelegate.Remove(_ehLibraryIdentifiersChanged, value); }
        }

        private static void RaiseLibraryIdentifersChanged()
        {
            // Handlers receive a null sender and EventArgs.Empty.
            if (_ehLibraryIdentifiersChanged != null) _ehLibraryIdentifiersChanged.Invoke(new object[] { null, EventArgs.Empty });
        }
    }
}
