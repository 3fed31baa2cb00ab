/*
 * Base for view listeners: commands identified by a Guid can be checked and run, and the view
 * reports its disposal.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    internal interface IAlarmObjectEditorViewListener
    {
        bool CanExecuteStandardCommand(Guid commandGuid);
        void ExecuteStandardCommand(Guid commandGuid);
        void PresentationLayerDisposed();

        string Description { get; }
        string Caption { get; }
    }
}
