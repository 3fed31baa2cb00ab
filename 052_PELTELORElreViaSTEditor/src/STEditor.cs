/*
 * Joins a component editor and an IEC text editor into one editor object. Identity and object
 * access (ObjectGuid, ProjectHandle, GetObjectToRead, GetObjectToModify) are forwarded to the
 * component editor given to the constructor. Reload, SetObject and Save go to the text editor
 * supplied later through Initialize. Generic events are forwarded to a provider component created
 * at construction, and an "UndoableReplace" function is offered both as a direct method and
 * through the XML function interface. The constructor runs first and Initialize second; the
 * text-editor methods throw until both have run.
 */
using System;
using System.Diagnostics;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.STEditor
{
	internal class STEditor : IEditor, IGenericInterfaceExtensionProvider, IEditorBasedFindReplace
	{
		/// <summary>
		/// Component GUID of the generic event provider that RaiseEvent, AttachToEvent and
		/// DetachFromEvent delegate to.
		/// </summary>
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

		private IEditor _editor;
		private IIECTextEditor _textEditor;
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

		public STEditor(IEditor editor)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");

			_editor = editor;

            // Any failure to create or cast the provider is swallowed, so construction still
            // succeeds. The field then stays null, and the three event methods throw
            // NotImplementedException instead.
            try
            {
                _baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
            }
            catch
            {
            }
		}

		public void Initialize(IIECTextEditor textEditor)
		{
			if (textEditor == null)
				throw new ArgumentNullException("textEditor");

			_textEditor = textEditor;
		}

		#region IEditor Members

		public IMetaObject GetObjectToRead()
		{
			Debug.Assert(_editor != null);
			return _editor.GetObjectToRead();
		}

		/// <summary>
		/// Reload, SetObject and Save all require Initialize to have run first; otherwise they
		/// throw ApplicationException.
		/// </summary>
		public void Reload()
		{
			if (_textEditor == null)
				throw new ApplicationException("This editor has not been initialized yet.");

			_textEditor.Reload();
		}

		public Guid ObjectGuid
		{
			get
			{
                Debug.Assert(_editor != null);
                return _editor.ObjectGuid;
			}
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			if (_textEditor == null)
				throw new ApplicationException("This editor has not been initialized yet.");

			_textEditor.SetObject(nProjectHandle, objectGuid);
		}

		public int ProjectHandle
		{
			get
			{
				Debug.Assert(_editor != null);
                return _editor.ProjectHandle;
			}
		}

		public void Save(bool bCommit)
		{
			if (_textEditor == null)
				throw new ApplicationException("This editor has not been initialized yet.");

			_textEditor.Save(bCommit);
		}

		public IMetaObject GetObjectToModify()
		{
			Debug.Assert(_editor != null);
			return _editor.GetObjectToModify();
		}

		#endregion

		#region IGenericInterfaceExtensionProvider Members

		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
            else
            	throw new NotImplementedException();
        }

		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
            else
            	throw new NotImplementedException();
        }

		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
            else
            	throw new NotImplementedException();
        }

		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			// Only the exact, case-sensitive name "UndoableReplace" is reported as available;
			// every other name gives false.
			switch (stFunction)
			{
				case "UndoableReplace":
					return true;
				default:
					return false;
			}
		}

		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			if (functionData == null)
				throw new ArgumentNullException("functionData");

			// The reply always has an "Output" root. For any function name other than
			// "UndoableReplace", that root comes back empty.
			XmlDocument output = new XmlDocument();
			output.AppendChild(output.CreateElement("Output"));

			long nPosition;
			int nLength;
			string stReplacement;
			switch (stFunction)
			{
				case "UndoableReplace":
					// The input needs child elements nPosition, nLength and stReplacement under
					// its root. If one is missing, the indexer returns null and the access throws
					// NullReferenceException; non-numeric text throws FormatException.
					nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
					nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
					stReplacement = functionData.DocumentElement["stReplacement"].InnerText;

					// XmlConvert writes the result as "true" or "false".
					output.DocumentElement.InnerText = XmlConvert.ToString(UndoableReplace(nPosition, nLength, stReplacement));
					break;
			}

			return output;
		}

		#endregion

		#region IEditorBasedFindReplace Members

		/// <summary>
		/// Replaces a specified part of the document by a given string in a way that it can be undone by the user.
		/// </summary>
		/// <param name="nPosition">The position of the first character to replace.</param>
		/// <param name="nLength">The number of characters to replace.</param>
		/// <param name="stReplacement">The string that is inserted instead of the replaced characters.</param>
		public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
		{
			if (_textEditor != null)
			{
				// The direct interface is tried first. If the text editor lacks it or it returns
				// false, the XML function route below is still attempted.
				if (_textEditor is IEditorBasedFindReplace && ((IEditorBasedFindReplace)_textEditor).UndoableReplace(nPosition, nLength, stReplacement))
					return true;

				if (_textEditor is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)_textEditor).IsFunctionAvailable("UndoableReplace"))
				{
					// For example, position 10, length 3 and replacement "abc" build an Input root
					// with children nPosition "10", nLength "3" and stReplacement "abc". These are
					// the same element names CallFunction above reads.
					XmlDocument input = new XmlDocument();
					input.AppendChild(input.CreateElement("Input"));
					input.DocumentElement.AppendChild(input.CreateElement("nPosition"));
					input.DocumentElement["nPosition"].InnerText = nPosition.ToString();
					input.DocumentElement.AppendChild(input.CreateElement("nLength"));
					input.DocumentElement["nLength"].InnerText = nLength.ToString();
					input.DocumentElement.AppendChild(input.CreateElement("stReplacement"));
					input.DocumentElement["stReplacement"].InnerText = stReplacement;
					XmlDocument output = ((IGenericInterfaceExtensionProvider)_textEditor).CallFunction("UndoableReplace", input);

					// bool.Parse reads the "true"/"false" text that XmlConvert produces; a null
					// reply counts as failure.
					if (output != null && bool.Parse(output.DocumentElement.InnerText))
						return true;
				}
			}

			// Reached when Initialize has not run or when neither route reported success.
			return false;
		}

		#endregion
	}
}
