using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    /// <summary>
    /// Base of the textual data server language models: the data server, the writer of the
    /// language model and the message guid pragma of the data server's POUs.
    /// </summary>
    internal abstract class DataServerLanguageModelBase_Textual
    {
        protected readonly DataServerObject _dso;
        protected readonly XmlWriter _xmlWriter;

        protected DataServerLanguageModelBase_Textual(DataServerObject dso, XmlWriter xmlWriter)
        {
            if (dso == null)
                throw new ArgumentNullException("dso");
            if (xmlWriter == null)
                throw new ArgumentNullException("xmlWriter");
            _dso = dso;
            _xmlWriter = xmlWriter;
        }

        protected LanguageModelGuidHelper LMGuids
        {
            get { return _dso.LanguageModelGuids; }
        }

        /// <summary>Messages of the generated code go to the data server.</summary>
        protected string MessageGuidPragma
        {
            get { return string.Format("{{nobp}}{{messageguid '{0}'}}\n", _dso.MetaObject.ObjectGuid); }
        }
    }

    /// <summary>
    /// Base of the helpers that write the data server's POUs: the data sources below the data
    /// server (without duplicates, in the order of their guids) and their names.
    /// </summary>
    internal abstract class LanguageModelHelper_Base
    {
        protected readonly DataServerObject _obj;
        protected readonly DataSourceObject[] _dataSourceObjects;
        protected readonly string[] _stsDataSources;
        protected readonly StringBuilder _sbTemp = new StringBuilder();

        protected LanguageModelHelper_Base(DataServerObject dso)
        {
            if (dso == null)
                throw new ArgumentNullException("dso");
            _obj = dso;

            SortedSet<Guid> soGuids = new SortedSet<Guid>(dso.MetaObject.SubObjectGuids);
            List<DataSourceObject> sources = new List<DataSourceObject>();
            List<string> names = new List<string>();
            foreach (Guid gd in soGuids)
            {
                IMetaObject subObject = SystemInstances.ObjectMgr.GetObjectToRead(dso.MetaObject.ProjectHandle, gd);
                DataSourceObject source = subObject.Object as DataSourceObject;
                if (source != null)
                {
                    sources.Add(source);
                    names.Add(subObject.Name);
                }
            }
            _dataSourceObjects = sources.ToArray();
            _stsDataSources = names.ToArray();
        }

        protected bool HasDataSources
        {
            get { return _dataSourceObjects.Length > 0; }
        }

        /// <summary>The text collected so far; empties the collector for the next getter.</summary>
        protected string GetReturnValue()
        {
            string stReturn = _sbTemp.ToString();
            _sbTemp.Remove(0, _sbTemp.Length);
            return stReturn;
        }
    }
}
