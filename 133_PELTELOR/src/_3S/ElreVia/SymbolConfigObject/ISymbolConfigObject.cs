using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	/// <summary>
	/// The SymbolConfigObject interface
	/// </summary>
	public interface ISymbolConfigObject : PELTELOR.ElreVia.Core.Objects.IObject, ILanguageModelProvider, Core.Online.IOnlineApplicationObject
	{
        /// <summary>
		/// Generate XML file.
		/// </summary>
		/// <param name="stPath">directory the XML file is copied to</param>
		void GenerateXML(string stPath);
        /// <summary>
		/// Create a new signature
		/// </summary>
		/// <param name="stName">name of the signature</param>
		/// <returns>the ISymbolConfigSignature instance </returns>
		ISymbolConfigSignature CreateSignature(string stName, String stLibraryId, Guid gdSignature);
		/// <summary>
		/// gets all selected signatures
		/// </summary>
		IList<ISymbolConfigSignature> SelectedSignatures
		{ get; }
		/// <summary>
		/// clone the selected signatures
		/// </summary>
		/// <param name="selectionSignaturesClone"></param>
		void CloneSelectedSignatures(out IList<ISymbolConfigSignature> selectionSignaturesClone);
		/// <summary>
		/// Write back the selected signatures
		/// </summary>
		/// <param name="selectionSignatures">the signatures</param>
		void WriteSelectedSignatures(IList<ISymbolConfigSignature> selectionSignatures);
		/// <summary>
		/// The data type signatures selected for access. In SymbolConfigObject this returns the
		/// stored list itself.
		/// </summary>
		IList<ISymbolConfigSignature> SelectedTypes
		{ get; }
		/// <summary>
		/// Fills a new list with the same signature references as SelectedTypes.
		/// </summary>
		void CloneSelectedTypeSignatures(out IList<ISymbolConfigSignature> selectionTypeSignaturesClone);
		/// <summary>
		/// Replaces the contents of SelectedTypes with the given signatures.
		/// </summary>
		void WriteSelectedTypeSignatures(IList<ISymbolConfigSignature> selectionTypeSignatures);
		/// <summary>
		/// SymbolConfigObject always returns true.
		/// </summary>
		bool SignatureChanged();
		/// <summary>
		/// Each entry returned in toplevelRoots is a signature which is compilable and has no damage and has at least one variable.
		/// Each this variable has a attribute which allows the ST compiler name this variable
		/// For each variable the datatype and the namespace is provided.
		/// The namespace is given as array of strings like {'Publish','Prefix'}.
		/// </summary>
		void DeriveEffectiveState([Core.Serializer.XmlArrayItemTypeAttribute(typeof(SymbolSignature))]out ISymbolConfigSignature[] toplevelSigns, [Core.Serializer.XmlArrayItemTypeAttribute(typeof(SymbolSignature))]out ISymbolConfigSignature[] datatypeSigns);
		/// <summary>
		/// Returns only programs and program instances that are not hidden.
		/// </summary>
		ISymbolConfigSignature[] GetAvailableTopLevelSignatures(bool bCompile);

        ISymbolConfigSignature[] GetAvailableDatatypeSignatures(bool bCompile);

        /// <summary>The namespace of the symbols of the library.</summary>
        string[] CalculateNamespace(string stLibraryId);

        /// <summary>
        /// Inserts the IecVarAccess library into the library manager of the given object
        /// </summary>
        /// <param name="nProjectHandle">Handle of project object</param>
        /// <param name="objectGuid">Guid of the application object</param>
        void TryToInsertIecVaraccessLibrary(int nProjectHandle, System.Guid objectGuid);

        bool ExportCommentsInXML { get; set; }
    }
}
