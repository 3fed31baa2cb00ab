/*
 * Builds language-model XML text for one object, with subclasses supplying the inner content. The
 * constructor finds the GUID of the owning IApplicationObject and, when DUT entry members are
 * given, indexes them by variable name for GetDutEntryMember. Subclasses implement
 * GenerateLanguageModel and can use the prefix, path and attribute properties while building their
 * text. Callers get the finished string from GetLanguageModel. Most properties return text only
 * when CompilerVersions.GE_V35_1 holds, and an empty string otherwise.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    internal abstract class AbstractDataSourceLanguageModelProvider : OriginalDataSourceTypeGenerator
    {
        /// <summary>
        /// The object whose MetaObject GUID becomes the object-id attribute and the value of the
        /// DataSourceLanguageModelProvider attribute.
        /// </summary>
        private IObject _obj;
        /// <summary>
        /// GUID of the owning IApplicationObject found at construction; GetLanguageModel writes it
        /// as application-id.
        /// </summary>
        private Guid _gdApplicationObject;
        /// <summary>
        /// A null or empty prefix means the code is not generated for a data source; see
        /// CodegenerationForDataSource.
        /// </summary>
        private string _stPrefix;
        private string _stAppPath;
        /// <summary>
        /// Stays null when no members were passed, and GetDutEntryMember then finds nothing; keys
        /// compare without regard to case.
        /// </summary>
        Dictionary<string, IDutEntryMember> _dutMembers = null;

        /// <summary>
        /// GetLanguageModel inserts the result unescaped, so it must already be valid XML text.
        /// </summary>
        protected abstract string GenerateLanguageModel(List<List<string>> codeTables);

        protected AbstractDataSourceLanguageModelProvider(string stPrefix, string stAppPath, IObject obj, ICollection<IDutEntryMember> dutMembers)
        {
            _stPrefix = stPrefix;
            _stAppPath = stAppPath;
            // A null path becomes empty, so ApplicationPathForDataServer never returns null.
            if (_stAppPath == null)
            {
                _stAppPath = string.Empty;
            }
            _obj = obj;
            // Finds the IApplicationObject that owns obj in its project; the next line reads its
            // ObjectGuid directly.
            IMetaObjectStub appObject = AlarmCommon.ObjectManagerUtilities.FindOwningObject(obj.MetaObject.ProjectHandle, obj.MetaObject.ObjectGuid, typeof(IApplicationObject));
            _gdApplicationObject = appObject.ObjectGuid;
            if (dutMembers != null)
            {
                _dutMembers = new Dictionary<string, IDutEntryMember>(StringComparer.OrdinalIgnoreCase);
                foreach (IDutEntryMember dutMember in dutMembers)
                {
                    // Add throws on a repeated key, and because the comparer ignores case, names
                    // such as Alarm1 and ALARM1 count as the same key.
                    _dutMembers.Add(dutMember.GetVariable(), dutMember);
                }
            }
        }

        protected IDutEntryMember GetDutEntryMember(string stVariableName)
        {
            IDutEntryMember result = null;
            if (_dutMembers != null)
            {
                // TryGetValue leaves result null when the name is absent.
                _dutMembers.TryGetValue(stVariableName, out result);
            }
            return result;
        }

        protected bool CodegenerationForDataSource
        {
            // Depends only on the prefix, while the prefix properties below also need
            // CompilerVersions.GE_V35_1.
            get { return (false == String.IsNullOrEmpty(_stPrefix)); }
        }

        protected string PrefixForDataSource
        {
            get
            {
                string stDataSourcePath = string.Empty;
                if (CompilerVersions.GE_V35_1 && (false == String.IsNullOrEmpty(_stPrefix)))
                {
                    // Example: prefix DS1 gives DS1_; with an older compiler or an empty prefix
                    // the result is empty.
                    stDataSourcePath = string.Format("{0}_", _stPrefix); 
                }
                return stDataSourcePath;
            }
        }

        protected string Prefix
        {
            get
            {
                string stParentDataSourcePath = string.Empty;
                if (CompilerVersions.GE_V35_1 && (false == String.IsNullOrEmpty(_stPrefix)))
                {
                    stParentDataSourcePath = _stPrefix;
                }
                return stParentDataSourcePath;
            }
        }

        protected string ApplicationPathForDataServer
        {
            get
            {
                if (CompilerVersions.GE_V35_1)
                {
                    return _stAppPath;
                }
                return string.Empty;
            }
        }

        protected string AttributeDataSourceLanguageModelProvider
        {
            get
            {
                string stDataSourceLanguageModelProvider = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    string stLanguageModelProviderObjectGuid = _obj.MetaObject.ObjectGuid.ToString().Replace("{", string.Empty).Replace("}", string.Empty);
                    // The doubled braces in the format string are literal braces, so the result is
                    // {attribute 'DataSourceLanguageModelProvider' := '<object GUID>'}.
                    stDataSourceLanguageModelProvider = string.Format("{{attribute '{0}' := '{1}'}}", "DataSourceLanguageModelProvider", stLanguageModelProviderObjectGuid);
                }
                return stDataSourceLanguageModelProvider;
            }           
        }

        protected string AttributeDataSourceIgnoreParent
        {
            get
            {
                string stDataSourceIgnoreParent = string.Empty;
                if (CompilerVersions.GE_V35_1)
                {
                    stDataSourceIgnoreParent = string.Format("{{attribute '{0}'}}", "DataSourceIgnoreParent");
                }
                return stDataSourceIgnoreParent;
            }
        }

        internal string GetLanguageModel(List<List<string>> codeTables)
        {
			StringWriter sw = null;
			XmlTextWriter xmlWriter = null;
			try
			{
				sw = new StringWriter();
				xmlWriter = new XmlTextWriter(sw);

                // The language-model element is written unless the code is generated for a data
                // source with compiler 3.5.1 or later; in that case the subclass text is returned
                // without a wrapper.
                if ((false == CodegenerationForDataSource) || (CompilerVersions.LT_V35_1))
                {
                    xmlWriter.WriteStartElement("language-model");
                    xmlWriter.WriteAttributeString("application-id", _gdApplicationObject.ToString());
                    xmlWriter.WriteAttributeString("object-id", _obj.MetaObject.ObjectGuid.ToString());
                }

				// WriteRaw copies the subclass text as it is, without escaping.
				xmlWriter.WriteRaw(this.GenerateLanguageModel(codeTables));

                // Uses the same condition as the opening check, so the element is closed only when
                // it was opened.
                if ((false == CodegenerationForDataSource) || (CompilerVersions.LT_V35_1))
                {
                    xmlWriter.WriteEndElement();
                }
			}
			finally
			{
				// Closing the XML writer first pushes its buffered output into sw, and only then
				// is the string read.
				if (xmlWriter != null)
					xmlWriter.Close();
				if (sw != null)
					sw.Close();
			}
			return sw.ToString();
		}
    }
}
