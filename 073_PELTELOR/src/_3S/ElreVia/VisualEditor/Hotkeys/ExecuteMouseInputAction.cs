using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{
    /// <summary>
    /// Implementation of the hotkey action that simulates the click of a 
    /// mouse button
    /// </summary>
    [TypeGuid("{744FDB92-7753-4408-8C43-9BC1FFE34981}")]
    [StorageVersion("3.3.1.0")]
    public class ExecuteMouseInputAction : GenericObject2, IExecuteMouseAction
    {
        /// <summary>
        /// This member carries no serialization attributes, so only the action's type is persisted.
        /// </summary>
        private Object _codeGenerationHelp;

        /// <summary>
        /// internal codegen help member
        /// </summary>
        internal Object CodeGenerationHelp
        {
            get { return _codeGenerationHelp; }
            set { _codeGenerationHelp = value; }
        }
    }
}
