using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject.ActionTable;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	internal class ComplexElementInitialization_Textual : ComplexElementInitialization_Base
	{
		public string[] ErrorMessages
		{
			get
			{
				// Each error's key is the message and its value the position, giving {p
				// position}{error 'message' show_compile}.
				return Fun.ToArr(Fun.Map<KeyValuePair<string, long>, string>((error) => String.Format(
					"{{p {0}}}{{error '{1}' show_compile}}",
					error.Value, error.Key),
					_errors));
			}
		}

		public void GetLanguageModel(XmlWriter writer, IVisualObject vo)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			CheckFilled();
			foreach (KeyValuePair<Guid, ProviderEntry> kvp in _elemGuid2Provider)
			{
				FillLanguageModelXml(writer, (VisualObject)vo, kvp.Value);
			}
		}

		private void FillLanguageModelXml(XmlWriter writer, VisualObject vo, ProviderEntry entry)
		{
			Debug.Assert(writer != null);
			Debug.Assert(entry != null);
			Debug.Assert(vo != null);

			IComplexElementInitializationProvider provider = entry.Provider;
			string stFb = entry.FbName;

			Debug.Assert(provider != null, "provider != null");
			Debug.Assert(stFb != null, "stFb != null");

			// The entry is initialized before its provider is asked for any code below.
			entry.AssureInitialized(vo.MetaObject, true);
			VisualSourcePosition source = VisualSourcePosition.GetCompilePositionForElement(entry.ElementIndexOrID);
            source.VisuInitMethod = true;

			string stMessageGuidListInitImplicit = string.Empty;

			string decl = source.PositionPragma + stMessageGuidListInitImplicit + provider.GenerateInitFbDeclaration();

			// The dialog flag is computed from the meta object only when
			// CompilerVersions.GE_V33_2_0 is set; otherwise false is passed. A returned interface
			// info appends its redirection interface text to the FB declaration.
			VisualizationInterfaceInfo viinfo = CompilerVersions.GE_V33_2_0
				? VisualizationInterfaceInfo.CreateIfNeeded(vo.Interface.Text, Utilities.IsDialogVisualization(vo.MetaObject))
				: VisualizationInterfaceInfo.CreateIfNeeded(vo.Interface.Text, false);

			if (viinfo != null)
				decl += "\r\n" + viinfo.InterfaceForInterfaceRedirection;

			string InternalInit = source.PositionPragma + provider.GenerateInitFbInitializeDeclaration("ElementCall", false);
			string method = source.PositionPragma + provider.GenerateInitFbInitializeImplementation("ElementCall", false);
			Guid lmGuidFb, lmGuidFbMethod;
			entry.GetLMGuids(out lmGuidFb, out lmGuidFbMethod);

			// True only for an element named exactly Trace; the flag is handed to the method
			// generator.
			bool isTrace = (entry.VisuElem.ElementName == "Trace");

			// The POU is written before its method, which is tied to it through lmGuidFb.
			TextualLanguageModelUtils.GeneratePouLanguagemodel(
				writer,
				stFb,
				lmGuidFb,
				decl,
				null,
				vo.MessageGuidPragma);

			TextualLanguageModelUtils.GenerateMethodLanguageModel(
				writer,
				"ElementCall",
				lmGuidFb,
				lmGuidFbMethod,
				InternalInit,
				method,
				vo.MessageGuidPragma,
				isTrace);
		}
	}
}
