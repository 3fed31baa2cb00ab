using System;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// A <see cref="VisualizationInformationService"/> serves for informing us, if the VisualisationManager
	/// is currently in Internal or TargetClient Mode (in case, we are inside an application with visualisation)
	/// </summary>
    [TypeGuid("{7124FF99-556F-4800-8928-EDE4382006C8}")]
	public class VisualizationInformationService : IVisualInformationService
	{
        #region IVisualInformationService Members

        /// <summary>
        /// Checks, if integrated visualization is used or external communication (Visu Manager) is used.
        /// </summary>
        /// <param name="iProjectHandle">The project where the application resides in.</param>
        /// <param name="gdApplication">The application object for which to check.</param>
        /// <returns>True, if it uses Integrated Visualization, false, if external communication is used</returns>
        /// <exception cref="System.ArgumentException">If gdApplication does not belong to an application object or 
        /// gdApplication does not contain a visualization manager</exception>
        public bool UsesIntegratedVisualization(int iProjectHandle, Guid gdApplication)
        {
            // The type check runs before the visualization manager check. This way a
            // non-application Guid gets the more specific message.
            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdApplication);
            if (! typeof (IApplicationObject).IsAssignableFrom(mosApp.ObjectType))
                throw new ArgumentException("No reference to application object");
            if (! Utilities.IsApplicationWithVisuManager(iProjectHandle, gdApplication))
                throw new ArgumentException("No application with visualizations");

            // True means integrated mode and false means clients with a downloaded visualization
            // drive the mode.
            return VisualModeUtilities.IsVisualizationUsedInInternalMode(mosApp);
        }

        #endregion
    }
}
