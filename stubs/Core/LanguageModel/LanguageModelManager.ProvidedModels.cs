// Part of the stand-in for the platform: the language models with error pragmas that providers put into the
// language model manager (PutLanguageModel; a structured provider's structured model, else the text), kept by the ids of their POUs until removed (with their object); a compile of their application
// reports the error pragmas of their bodies ({messageguid '<object>'} {error '<text>' ...}) as errors, of the conditional pragmas' branches
// only those that apply; the declarations of the structured models count in the compile. An object that gives its code only as a structured model gives it as text (TextModelOf).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        private class ProvidedModel
        {
            internal Guid ApplicationGuid;
            internal string Body;
            internal IMetaObject MetaObject;
            internal DeclaredSignature[] Declarations = new DeclaredSignature[0];
        }

        /// <summary>The provided POUs by their ids.</summary>
        private readonly Dictionary<Guid, ProvidedModel> _providedModels = new Dictionary<Guid, ProvidedModel>();

        private static readonly Regex ERROR_PRAGMA = new Regex(@"(?:\{messageguid '([^']*)'\}\s*)?\{error '([^']*)'");

        private void KeepProvidedModel(ILanguageModelProvider languageModelProvider)
        {
            // The compiler (3.5.1.0 and newer) asks a structured provider for its structured model; the text where it gives none.
            IStructuredLanguageModelProvider structuredProvider = languageModelProvider as IStructuredLanguageModelProvider;
            StructuredLanguageModelBuilder builder = new StructuredLanguageModelBuilder();
            ILanguageModel structuredModel = structuredProvider != null ? structuredProvider.GetStructuredLanguageModel(builder) : null;
            if (structuredModel != null)
            {
                IMetaObject mo = languageModelProvider.MetaObject;
                Guid structuredApplicationGuid = mo != null ? ApplicationOf(mo.ProjectHandle, mo.ObjectGuid) : Guid.Empty;
                // The model replaces the one the object put before; its declarations (its global variable lists' too) count in the compile.
                if (mo != null)
                {
                    DropProvidedModel(mo.ObjectGuid);
                    _providedModels[Guid.NewGuid()] = new ProvidedModel { ApplicationGuid = structuredApplicationGuid, Body = string.Empty, MetaObject = mo,
                        Declarations = PreCompileContext.ReadLanguageModel(builder.TextModel(structuredModel, structuredApplicationGuid, mo.ObjectGuid), structuredApplicationGuid).ToArray() };
                }
                foreach (ILMPOU pou in structuredModel.Pous)
                {
                    string stBody = pou.Body != null ? pou.Body.ToString() : string.Empty;
                    if (stBody.Contains("{error '"))
                        _providedModels[pou.POUGuid] = new ProvidedModel { ApplicationGuid = structuredApplicationGuid, Body = stBody, MetaObject = mo };
                }
                return;
            }
            string stModel = languageModelProvider.GetLanguageModel();
            // Only the models with error pragmas are kept: they are all that the stand-in's compile reads.
            if (string.IsNullOrEmpty(stModel) || !stModel.Contains("{error '"))
                return;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(stModel);
            string stApplication = doc.DocumentElement.GetAttribute("application-id");
            Guid applicationGuid = string.IsNullOrEmpty(stApplication) ? Guid.Empty : XmlConvert.ToGuid(stApplication);
            foreach (XmlElement pou in doc.DocumentElement.SelectNodes("pou"))
            {
                XmlElement body = pou["body"];
                _providedModels[XmlConvert.ToGuid(pou.GetAttribute("id"))] = new ProvidedModel { ApplicationGuid = applicationGuid, Body = body != null ? body.InnerText : string.Empty, MetaObject = languageModelProvider.MetaObject };
            }
        }

        /// <summary>The object's language model as text; an object that gives its code only as a structured model (the
        /// unit conversions) gives that as text, so that it is compiled as text models are.</summary>
        internal static string TextModelOf(ILanguageModelProvider provider, int nProjectHandle, Guid objectGuid)
        {
            string stModel = provider.GetLanguageModel();
            IStructuredLanguageModelProvider structuredProvider = provider as IStructuredLanguageModelProvider;
            if (!string.IsNullOrEmpty(stModel) || structuredProvider == null)
                return stModel;
            StructuredLanguageModelBuilder builder = new StructuredLanguageModelBuilder();
            ILanguageModel model = structuredProvider.GetStructuredLanguageModel(builder);
            return model == null ? stModel : builder.TextModel(model, ApplicationOf(nProjectHandle, objectGuid), objectGuid);
        }

        /// <summary>The provided POUs of the object (by its id, or those that it put).</summary>
        private void DropProvidedModel(Guid objectGuid)
        {
            _providedModels.Remove(objectGuid);
            foreach (Guid pouGuid in _providedModels.Where(p => p.Value.MetaObject != null && p.Value.MetaObject.ObjectGuid == objectGuid).Select(p => p.Key).ToList())
                _providedModels.Remove(pouGuid);
        }

        /// <summary>The provided models of the application; the model of an object deleted since (or of a project closed since) is no part of it.</summary>
        private IEnumerable<ProvidedModel> ProvidedModels(Guid applicationGuid)
        {
            return _providedModels.Values.Where(m => m.ApplicationGuid == applicationGuid && (m.MetaObject == null || SystemInstances.ObjectMgr.ExistsObject(m.MetaObject.ProjectHandle, m.MetaObject.ObjectGuid))).ToList();
        }

        /// <summary>The errors of the error pragmas in the branches that apply in the application's context of the provided POUs of the application.</summary>
        private IEnumerable<IMessage> ProvidedModelErrors(Guid applicationGuid, PreCompileContext context)
        {
            List<IMessage> messages = new List<IMessage>();
            foreach (ProvidedModel model in ProvidedModels(applicationGuid))
            {
                IMetaObject mo = model.MetaObject;
                foreach (Match match in ERROR_PRAGMA.Matches(ConditionalPragmas.Apply(model.Body, stName => context.IsDefined(stName, mo != null ? mo.ProjectHandle : -1, mo != null ? mo.ObjectGuid : Guid.Empty))))
                {
                    Guid objectGuid = match.Groups[1].Success ? new Guid(match.Groups[1].Value) : Guid.Empty;
                    messages.Add(new CompilerMessage(match.Groups[2].Value, Severity.Error, -1, objectGuid, -1, -1, 0));
                }
            }
            return messages;
        }
    }
}
