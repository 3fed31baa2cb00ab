using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using XmlDocument = System.Xml.XmlDocument;
using Debug = System.Diagnostics.Debug;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    internal class DataSourceLanguageModel_Textual
    {
        private readonly XmlWriter _xmlWriter;
        private readonly DataSourceObject _dso;

        internal DataSourceLanguageModel_Textual(
                DataSourceObject dso, 
                XmlWriter xmlWriter)
        {
            Debug.Assert(dso != null, "dso != null");
            Debug.Assert(xmlWriter != null, "xmlWriter != null");
            _dso = dso;
            _xmlWriter = xmlWriter;
        }

        internal void WriteErrorPou(FatalErrors errors, List<string> lstErrors)
        {
            _xmlWriter.WriteStartElement("pou");
            _xmlWriter.WriteAttributeString("id", _dso.MetaObject.ObjectGuid.ToString());
            string stName = "__DATASOURCE__ERROR_" + _dso.MetaObject.Name;
            _xmlWriter.WriteAttributeString("name", stName);
            string st = string.Empty;

            // The signature flag attribute is added only when CompilerVersions.GE_V34_1 holds, and
            // carries the flag's numeric value.
            if (CompilerVersions.GE_V34_1)
                st = string.Format("{{attribute '{0}' := '{1}'}}", 
                    CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 
                    (long)SignatureFlag.ManuallyCreated);

            string stInterface = string.Format(
                "{{implicit}}{0}\nPROGRAM {1}\nVAR\nEND_VAR\n", 
                st, stName);
            _xmlWriter.WriteElementString("interface", stInterface);
            if (errors.AnyError || ((lstErrors != null) && (lstErrors.Count > 0)))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("{{messageguid '{0}'}}", _dso.MetaObject.ObjectGuid));
                if (errors.ObjectNotFound)
                    AppendError(sb, Strings.ConnectedApplicationNotExisting);
                if (errors.CompileInfoNotFound)
                    AppendError(sb, Strings.ConnectedApplicationNotCompiled);
                if (errors.DataserverNotSupported)
                    AppendError(sb, Strings.DataserverNotSupportedByPlc_Error);
                if (lstErrors != null)
                    foreach (string stErrorText in lstErrors)
                        AppendError(sb, stErrorText);
                _xmlWriter.WriteElementString("body", sb.ToString());
            }
            else
            {
                _xmlWriter.WriteElementString("body", ";");
            }
            _xmlWriter.WriteEndElement();
        }

        private void AppendError(StringBuilder sb, string stErrorText)
        {
            sb.AppendLine(string.Format("{{error '{0}'}}", stErrorText));
        }

    }

    public class NamespacesCache_Before_35_1 : INamespacesCache
    {
        #region INamespacesCache Members

        /// <summary>
        /// Results are cached under a case-insensitive key; a failed search logs the exception and
        /// caches an empty string, so that key is never searched again.
        /// </summary>
        public string GetNamespace(Guid gdApplication, string stProjectId)
        {
            if (stProjectId == null)
                throw new ArgumentNullException("stProjectId");
 
            string stKey = GetKey(gdApplication, stProjectId);
            string stNamespace;
            if (_dictProjectId2Namespace.TryGetValue(stKey, out stNamespace))
                return stNamespace;

            string stNs = string.Empty;
            try
            {
                stNs = NamespaceSearcher_Before35_1.GetNamespaceFromProject(gdApplication, stProjectId);
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception during determination of namespace: " + e.Message);
            }
            _dictProjectId2Namespace.Add(stKey, stNs);
            return stNs;
        }

        /// <summary>
        /// A Guid's default text always has 36 characters, so each concatenated key maps back to
        /// exactly one guid and project id pair.
        /// </summary>
        private string GetKey(Guid gdApp,  string stProjectId)
        {
            return string.Format("{0}{1}", gdApp, stProjectId);
        }
        #endregion

        private Dictionary<string, string> _dictProjectId2Namespace = 
                            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    }
}
