/*
 * Base for display option actions that set a color. The constructor turns the edited cell value
 * into the new nullable color and enables undo/redo only for a Color value. Subclasses capture the
 * old color themselves.
 */
using System.Drawing;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions
{

    internal abstract class AbstractColorTreeTableNodeAction : AbstractDisplayOptionsTreeTableNodeAction
    {
        #region Methods

        internal AbstractColorTreeTableNodeAction(DisplayOptionsTreeTableNode node,
            int iRow,
            int iCol,
            object value,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(node, iRow, iCol, value, alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            // Any value that is not a Color leaves _bUndoRedoPossible false, as the base
            // constructor set it. Subclass Undo and Redo then change nothing and only return the
            // editor position.
            if (value is Color)
            {
                // An empty Color means no color. It is stored as a null _newColor, not as a
                // nullable color object.
                if (((Color)value).IsEmpty)
                {
                    _newColor = null;
                }
                else
                {
                    _newColor = (INullableColor)ComponentManager.Singleton.CreateInstance(Guids.NULLABLE_COLOR);
                    _newColor.Color = (Color)value;
                }
                _bUndoRedoPossible = true;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Filled by the subclass constructor from the stored display options.
        /// </summary>
        protected INullableColor _oldColor;
        /// <summary>
        /// Null when the value was an empty Color or was not a Color at all.
        /// </summary>
        protected INullableColor _newColor;
        #endregion

    }

}
