/*
 * Base for all model listeners: the model can enable or disable the whole editor.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    internal interface IAlarmObjectEditorModelListener
    {
        void SetEnabled( bool bEnabled );
    }
}
