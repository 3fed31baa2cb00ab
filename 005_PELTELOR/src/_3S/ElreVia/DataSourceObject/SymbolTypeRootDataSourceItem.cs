/*
 * Fixed root item named "DataTypes" with a shared icon. It returns null for both documentation and
 * type. Duplication builds a fresh instance and lets DuplicateBase fill in the base-class state.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject
{
    [DebuggerDisplay("SymbolTypeRootDataSourceItem: {Name}")]
    [TypeGuid("{E6331672-D102-4af8-949C-A4ADCC005BE3}"), StorageVersion("3.3.0.0")]
    public class SymbolTypeRootDataSourceItem : DataSourceItemBase
    {
        #region Konstruktoren

        public SymbolTypeRootDataSourceItem()
        {
            _stName = "DataTypes";
            _icon = SYMBOL_TYPE_ROOT_ICON;
        }

        #endregion  Konstruktoren

        #region Methoden
        #region Public

        public override IDataSourceItem Duplicate()
        {
            SymbolTypeRootDataSourceItem copy = new SymbolTypeRootDataSourceItem();
            // The new instance already has its name and icon from the constructor; DuplicateBase
            // then adds the base-class state.
            DuplicateBase(copy);
            return copy;
        }

        #endregion
        #endregion Methoden

        /// <summary>
        /// Loaded once, when the type is initialized, through SystemInstances.Engine, so the
        /// engine's resource manager must be reachable before this class is first used.
        /// </summary>
        internal static readonly System.Drawing.Icon SYMBOL_TYPE_ROOT_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(SymbolTypeRootDataSourceItem), "PELTELOR.ElreVia.DataSourceObject.Resources.DUTSmall.ico");

        #region IDataSourceItem Members

        public override string HtmlDocumentation
        {
            get
            {
                return null;
            }
        }

        public override string Type
        {
            get
            {
                return null;
            }
        }

        #endregion
    }
}
