// Part of the stand-in for the platform: an object whose language model a data source asks for with
// a prefix, the application path and the members of its type (PELTELOR.ElreVia.DataSourceObject).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public interface ITextualDataSourceLanguageModelProvider
    {
        string GetLanguageModel(string stPrefix, string stAppPath, ICollection<IDutEntryMember> dutMembers);
    }
}
