// Part of the stand-in for the platform: the language model manager's ids of an application's generated code and data
// (those of the download info that the code generation gives).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        public void GetCompiledIds(Guid applicationGuid, ref Guid guidCode, ref Guid guidData)
        {
            IDownloadInfo info = GetDownloadInfo(applicationGuid, false, false);
            if (info == null)
                return;
            guidCode = info.CodeId;
            guidData = info.DataId;
        }
    }
}
