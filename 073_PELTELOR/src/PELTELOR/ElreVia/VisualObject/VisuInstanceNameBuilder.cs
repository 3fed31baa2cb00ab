using System;
using System.Text;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Computes the fully qualified name for the code generation for the given visualization.
    /// </summary>
    internal static class VisuInstanceNameBuilder
    {
        /// <summary>
        /// Computes the fully qualified name for the code generation for the given
        /// visualization.
        /// </summary>
        public static string BuildInstanceName(int nProjectHandle, string stVisuName)
        {
            if (stVisuName == null)
                throw new ArgumentNullException("stVisuName");

            // A library id is used only when a primary project exists, the handle belongs to
            // another project, and that project is a library. Otherwise the instance name has no
            // module part.
            string stLibId = null;
            if ((SystemInstances.Engine.Projects.PrimaryProject != null) && (nProjectHandle != SystemInstances.Engine.Projects.PrimaryProject.Handle))
            {
                // must be corresponding to code generation!
                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
                if (project != null && project.Library)
                    stLibId = project.Id;                
            }

            return BuildInstanceName(stLibId, stVisuName, false);
        }

        /// <summary>
        /// Must correspond to the logic of VisuGlobalVarListCompiler.GetVariablenameByVisuName
        /// </summary>
        /// <remarks>
        /// HowToFind: visu in application
        /// </remarks>
        public static string BuildInstanceNameWithPrefix(int nProjectHandle, Guid gdSearchApplication, string stQualifiedVisuName)
        {
            if (string.IsNullOrEmpty(stQualifiedVisuName))
                return string.Empty;

            string[] arr = stQualifiedVisuName.Split('.');

            // A name without dots is used as is with the prefix, and no lookup is done.
            if (arr.Length <= 1)
                return BuildInstanceName(null, stQualifiedVisuName, true);

            VisualizationAlgorithmHelper baseObj = new VisualizationAlgorithmHelper();
            int nProHandleOfObject;
            Guid gdVisu;
            string stProId = null;
            // If the visualization is not found or is not in a library, stProId stays null and
            // only the last name segment is used.
            if (baseObj.FindVisualization(stQualifiedVisuName, nProjectHandle, gdSearchApplication, out nProHandleOfObject, out gdVisu))
            {
                IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(nProHandleOfObject);
                if (proj != null && proj.Library)
                    stProId = proj.Id;                
            }

            return BuildInstanceName(stProId, arr[arr.Length - 1], true);

        }

        /// <summary>
        /// Modulname__Visualization
        /// """main project"" hat keine ProjetId, d.h. stLibId == null -> Modulname fehlt in Instanznamen
        /// </summary>
        private static string BuildInstanceName(string stLibId, string stVisuName, bool bWithPrefix)
        {
            // Example: lib id "My-Lib" with visu "Main" gives "inst__My_LibMain". With
            // bWithPrefix, the GVL instance path is put in front.
            string stTecVisuName = "inst__";

            if (bWithPrefix)
                stTecVisuName = @"__VisuInitInstantiation_Gvl.__VisuInitInstantiation_Instance." + stTecVisuName;

            if (stLibId != null)
                stTecVisuName += EscapeProjectId(stLibId) + stVisuName;
            else
            {
                stTecVisuName += stVisuName;
            }

            return stTecVisuName;
        }

        private static string EscapeProjectId(string stProId)
        {
            StringBuilder builder = new StringBuilder();
            // Each character that is not a letter or digit becomes '_', so the length stays the
            // same.
            foreach (char c in stProId)
            {
                if (char.IsLetterOrDigit(c))
                    builder.Append(c);
                else
                    builder.Append('_');
            }
            return builder.ToString();
        }

    }

}
