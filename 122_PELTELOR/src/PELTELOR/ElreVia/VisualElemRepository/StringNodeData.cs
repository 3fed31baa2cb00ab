/*
 * Persisted holder for a variable name and a list of StringNode objects. It also exposes two
 * serialized string properties that hold no data.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region StringNodeData Class Declaration (C#)
    
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{D69B4C87-8F76-4834-BD40-73715B88AE57}")]
    internal sealed class StringNodeData : GenericObject2
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("VariableName")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private string _stVarName;

        /// <summary>
        /// Has no initializer, so it is null on a new object until assigned or loaded.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("StringNodes")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private ArrayList _alStringNodes;//List of Object<StringNode>

        /// <summary>
        /// The getter always returns string.Empty and the setter discards its value. A value loaded
        /// under the key "Text" is therefore dropped, and reading the property afterwards yields an
        /// empty string.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Text")]
        internal string TextNodePath
        {
            get { return string.Empty; }
            set { }//for compatibility with 3.3
        }

        /// <summary>
        /// Behaves like TextNodePath under the key "Tooltip": the getter returns an empty string
        /// and the setter keeps nothing.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Tooltip")]
        internal string TooltipNodePath
        {
            get { return string.Empty; }
            set { }//for compatibility with 3.3
        }
    }
    #endregion
}
