/*
 * Collects the string identifiers read when trace, plot and trend code is generated, reached
 * through ILibraryIdentifiers.TraceIdentifiers. Members fall into the groups marked by the line
 * comments. Older and newer forms sit side by side, so an implementation has to supply both.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    public interface ILibraryTraceIdentifiers
    {
        // trace elems
        String VisuFbElemTrace              { get;  }
        String VisuFbElemRuntimeTrace       { get;  }
        // identifiers that should be accessed/read-only
        String VisuStructTraceVarInfo       { get; }
        // obsolete visu3.3.0.2
        String VisuStructElementCallParamTrace   { get; }
        // new visu3.3.0.2
        String VisuStructElementCallParamTrace2  { get;  }
        // identifiers that should be initialized by the element
        String ITraceMgrVariable            { get;  }
        // obsolete as of V3.3.0.2
        String VisuFbTraceMgrVariable       { get;  }
        String IGeneratedCodeCallback       { get; }
        /// <summary>
        /// IGeneratedCodeCallback3 stands beside IGeneratedCodeCallback, and both are required.
        /// </summary>
        String IGeneratedCodeCallback3      { get; }
        String VisuFbTraceMgrPacket         { get; }
        String VisuStructElementCallError   { get; }
        String ETriggerFlags                { get; }
        String EAddressFlags                { get; }

        // plot things
        String VisuFbPlotAxis               { get;  }
        String VisuFbPlotDiagram            { get;  }
        String VisuFbPlot                   { get;  }

        // callbacks
        String VisuFbTraceGeneratedCodeCallbackLocal    { get;  }
        String VisuFbTraceGeneratedCodeCallbackRemote   { get;  }
        /// <summary>
        /// ILibraryAlarmTableIdentifiers declares these two names as its own members too.
        /// </summary>
        String VisuFctGetStringApproxMeasurer           { get; }
        String VisuFctSetFontInformation                { get;  }

        // trend
        String VisuFbElemTrend                          { get; }
        /// <summary>
        /// The trend group has its own local and remote callback identifiers, apart from the trace
        /// callbacks above.
        /// </summary>
        String TrendFbTraceGeneratedCodeCallbackLocal   { get; }
        String TrendFbTraceGeneratedCodeCallbackRemote  { get; }
        String TrendStructElementCallParam              { get; }
    }
}
