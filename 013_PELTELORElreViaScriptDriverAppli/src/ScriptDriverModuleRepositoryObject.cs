/*
 * Registers a script driver that, when a script executor loads it, exposes the
 * ScriptModuleRepository singleton to scripts under the name "modulerepository", so every executor
 * receives the same instance.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ScriptEngine;

namespace PELTELOR.ElreVia.ScriptDriverApplicationComposer
{
    [TypeGuid("{C039F1E9-F989-4F62-A4C5-C1899EF38A20}")]
    public class ScriptDriverModuleRepositoryObject : IScriptDriver
    {
        public static readonly String SCRIPT_DRIVER_PREFIX = "acs";

        #region IScriptDriver Members

        public void OnDriverLoad(IScriptExecutor executor)
        {
            executor.ProvideObjectForScript(
                "modulerepository",
                ScriptModuleRepository.SINGLETON);
        }

        #endregion
    }
}
