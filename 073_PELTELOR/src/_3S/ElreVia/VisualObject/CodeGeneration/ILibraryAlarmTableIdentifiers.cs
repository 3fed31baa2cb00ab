/*
 * Exposes get-only string identifiers for the alarm table items of the visualization library.
 * ILibraryIdentifiers hands out one instance through its AlarmTableIdentifiers property.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    public interface ILibraryAlarmTableIdentifiers
    {
        String VisuFbElemAlarmTabularElement { get; }
        String VisuStructAlarmTableElementCallParam3 { get;  }
        String Alarm                        { get; }
        String IGeneratedCodeCallback       { get; }
        String IAlarmMetaObjectStub3        { get; }
        String VisuFbAlarmMetaObjectStub    { get;  }
        String VisuFctSetFontInformation    { get; }
        String VisuFctGetStringApproxMeasurer   { get; }
    }
}
