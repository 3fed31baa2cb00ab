// Part of the stand-in for the platform: the extensions that the projects script driver (part 039)
// gives script objects: project information and application, each with its marker.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    /// <summary>Says whether a script object is the project information object.</summary>
    public interface IScriptProjectInfoMarker
    {
        bool is_project_info { get; }
    }

    public interface IScriptProjectInfoObject : IScriptProjectInfoMarker
    {
        bool generate_accessors { get; }
        void change_accessor_generation(bool generate_accessors);
        string company { get; set; }
        string title { get; set; }
        object version { get; set; }
        bool released { get; set; }
        IList<ILibCategory> categories { get; }
        bool dongle_licencing_active { get; set; }
        int? dongle_licensing_firm_code { get; set; }
        int? dongle_licensing_product_code { get; set; }
        string dongle_licensing_activation_url { get; set; }
        string dongle_licensing_activation_mail { get; set; }
        string author { get; set; }
        string description { get; set; }
        string default_namespace { get; set; }
        IDictionary<string, object> values { get; }
    }

    /// <summary>Says whether a script object is an application.</summary>
    public interface IScriptApplicationMarker
    {
        bool is_application { get; }
    }

    public interface IScriptApplication : IScriptApplicationMarker
    {
        void build();
        void rebuild();
        void clean();
        void generate_code();
    }
}
