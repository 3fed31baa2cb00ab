// Part of the stand-in for the platform: the task usage of the device object's I/O channels (and of the
// devices below it), as the application's last build made its task mappings (LanguageModelManager.TaskMappings.cs);
// empty before a build.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject
    {
        public List<IIOTaskUsage> GetTaskMappings(Guid applicationGuid)
        {
            LanguageModelManager languageModelManager = SystemInstances.LanguageModelMgr as LanguageModelManager;
            if (languageModelManager == null || MetaObject == null)
                return new List<IIOTaskUsage>();
            return languageModelManager.GetTaskUsages(applicationGuid, MetaObject.ProjectHandle, MetaObject.ObjectGuid);
        }
    }
}
