using System;
using System.Collections;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Represents the extracted data as read by the CachingLibraryReader.
	/// </summary>
	internal class LibraryElementsData
	{
		ArrayList _alElements = new ArrayList();
		IManagedLibrary _lib;
		string[] _stsAddLibs = new string[0];

		/// <summary>
		/// Sets up an instance by reading the given library.
		/// </summary>
		/// <param name="lib">The library.</param>
		/// <remarks>
		/// Assumes that the library is already loaded.
		/// </remarks>
		public LibraryElementsData(IManagedLibrary lib)
		{
			_lib = lib;
			ReadLibrary();
		}

		/// <summary>
		/// Returns the library.
		/// </summary>
		/// <value>The library.</value>
		public IManagedLibrary Library
		{
			get
			{
				return _lib;
			}
		}

		/// <summary>
		/// Returns the found elements.
		/// </summary>
		/// <value>An array of IVisualElementIdentification representing the found visual elements.</value>
		public IVisualElementIdentification[] FoundElements
		{
			get
			{
				// Returns a copy; the internal list cannot be changed from outside.
				IVisualElementIdentification[] result = new IVisualElementIdentification[_alElements.Count];
				_alElements.CopyTo(result);
				return result;
			}
		}

		/// <summary>
		/// Returns the additional libraries needed.
		/// </summary>
		/// <value>An array of strings giving the additional libraries.</value>
		public string[] AdditionalLibraries
		{
			get
			{
				return _stsAddLibs;
			}
		}

		/// <summary>
		/// Reads the data from the library.
		/// </summary>
		/// <remarks>Assumes the library is already loaded.</remarks>
		void ReadLibrary()
		{
			// Must run before the elements are added, because every VisualElementIdentification is
			// created with this dependency list.
			_stsAddLibs =
				LibrariesInformationUtil.GetDependantLibrariesFromLoadedLib(_lib.DisplayName);

			Core.LanguageModel.ISignature[] elements =
				Utilities.FindVisualElements(_lib.DisplayName);

			// Elements keep the order returned by FindVisualElements.
			foreach (Core.LanguageModel.ISignature element in elements)
			{
				AddElementInformation(element);
			}
		}

		/// <summary>
		/// Adds the element information to our internal structures.
		/// </summary>
		/// <param name="signElement">The signature of the visually displayable element.</param>
		void AddElementInformation(Core.LanguageModel.ISignature signElement)
		{
			VisualElementSignatureWrapper wrap = new VisualElementSignatureWrapper(signElement);
			// Signatures the wrapper rejects are left out, so FoundElements holds only valid
			// elements.
			if (!wrap.Valid)
			{
				// skip this one
				return;
			}

			VisualElementIdentification el =
				new VisualElementIdentification(signElement, _lib.DisplayName, _stsAddLibs);

			_alElements.Add(el);
		}

		/// <summary>
		/// Gets a value indicating whether the loaded library has the VisuElements attribute.
		/// </summary>
		/// <value>true if the library has the VisuElements attribute.</value>
		bool HasVisuElementAttribute
		{
			get
			{
				return _lib.ProjectInfo.ContainsValue("VisuElements");
			}
		}
	}
}
