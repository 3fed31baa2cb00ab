/*
 * Holds three separate failure flags set while building a data source's language model; when
 * AnyError is true, provider and selection output is skipped and only the error block is written.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject.Obsolete;

namespace PELTELOR.ElreVia.DataSourceObject
{
    internal struct FatalErrors
    {
        public bool ObjectNotFound;
        public bool CompileInfoNotFound;
        public bool DataserverNotSupported;
        public bool AnyError { get { return ObjectNotFound || CompileInfoNotFound || DataserverNotSupported; } }
    }
}
