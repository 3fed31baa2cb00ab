/*
 * Ensures a visualization manager exists under the HMI's container object and a target
 * visualization exists under that manager, then copies settings from the HMI object into whichever
 * of the two the analyzer marks for update. Existing objects are reused, and their guids overwrite
 * the ones held in the analyzer's info records, so later lookups and configuration address the
 * real objects. The create and update flags in VisuManagerInfo and TargetVisuInfo steer each step,
 * and the target visualization is searched only after the manager's guid is settled.
 */
namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System;
    using System.Diagnostics;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Objects;

    /// <summary>
    /// Creates and configures the visualization manager and the target visualization.
    /// </summary>
    class HMIVisualizationManagerAndClientsBuilder
    {
        /// <summary>
        /// instance containing the structure of the project and the HMIs
        /// </summary>
        HMIProjectAnalyzer _analyzer;

        /// <summary>
        /// the parent guid (container: either device or application(if there is not device))
        /// </summary>
        private Guid _gdHMIApplication;
        
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="analyzer">instance containing the structure of the project and the HMIs (Must not be null)</param>
        /// <param name="gdHMIApplication">the parent guid (container: either device or application(if there is not device))</param>
        public HMIVisualizationManagerAndClientsBuilder(HMIProjectAnalyzer analyzer, Guid gdHMIApplication)
        {
            Debug.Assert(analyzer != null, "analyzer != null");
            _analyzer = analyzer;
            _gdHMIApplication = gdHMIApplication;
        }
        
        /// <summary>
        /// Creates and configures the visualization manager and the target visualization.
        /// </summary>
        /// <param name="hmiObject">a HMI object</param>
        public void CreateAndConfigure(IHMIVisualizationObject hmiObject)
        {
            Debug.Assert(hmiObject != null, "hmiObject != null");
            int nProjectHandle = hmiObject.MetaObject.ProjectHandle;
            // Only the first visualization manager child under the container is considered; its
            // presence decides between creating a new manager and reusing it.
            IMetaObjectStub mosManager = Utilities.FindFirstChildObjectStub<IVisualManagerObject>(nProjectHandle, _gdHMIApplication);
            if (mosManager == null)
            {
                VisualManagerObjectFactory factory = new VisualManagerObjectFactory();
                // Creation uses the guid the analyzer already holds, so VisuManagerInfo.ObjectGuid
                // is valid in both branches; ObjectCreated follows AddObject with the same handle
                // and guid.
                SystemInstances.ObjectMgr.AddObject(nProjectHandle,
                             _gdHMIApplication,
                             _analyzer.VisuManagerInfo.ObjectGuid,
                             factory.Create(), "VisualizationManager", -1);
                factory.ObjectCreated(nProjectHandle, _analyzer.VisuManagerInfo.ObjectGuid);
                Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, _analyzer.VisuManagerInfo.ObjectGuid), "SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, _analyzer.VisuManagerInfo.ObjectGuid");
            }
            else
            {
                // The existing manager's guid replaces the analyzer's guid; the target
                // visualization search below and ConfigureVisualizationManager both read it.
                _analyzer.VisuManagerInfo.ObjectGuid = mosManager.ObjectGuid;
            }
            if (_analyzer.VisuManagerInfo.HaveToCreate)
            {
                // When the manager info asks for creation, an existing target visualization under
                // the manager is adopted instead of a second one being added.
                IMetaObjectStub mosTargetVisu = Utilities.FindFirstChildObjectStub<ITargetVisualizationObject>(nProjectHandle, _analyzer.VisuManagerInfo.ObjectGuid);
                if (mosTargetVisu != null)
                {
                    _analyzer.TargetVisuInfo.ObjectGuid = mosTargetVisu.ObjectGuid;
                    // Marking it for update and clearing its create flag skips the creation block
                    // below while still configuring it.
                    _analyzer.TargetVisuInfo.ToUpdate();
                    _analyzer.TargetVisuInfo.ResetToCreate();
                }
            }
            if (_analyzer.TargetVisuInfo.HaveToCreate)
            {
                try
                {
                    TargetVisualizationObjectFactory factory = new TargetVisualizationObjectFactory();
                    SystemInstances.ObjectMgr.AddObject(nProjectHandle,
                                 _analyzer.VisuManagerInfo.ObjectGuid,
                                 _analyzer.TargetVisuInfo.ObjectGuid,
                                 factory.Create(), "Targetvisualization", -1);
                    factory.ObjectCreated(nProjectHandle, _analyzer.TargetVisuInfo.ObjectGuid);
                    // A newly created target visualization is always configured below.
                    _analyzer.TargetVisuInfo.ToUpdate();
                }
                catch
                {
                    throw new HMIBuildException(HMIMessages.TargetVisuNotSupportedByHMIDevice);
                }
            }

            if (_analyzer.TargetVisuInfo.HaveToUpdate)
            {
                ConfigureTargetvisuObject(hmiObject);
            }
            if (_analyzer.VisuManagerInfo.HaveToUpdate)
            {
                ConfigureVisualizationManager(hmiObject);
            }
        }

        /// <summary>
        /// Configures the visualization manager object.
        /// </summary>
        /// <param name="hmiObject">a hmi object</param>
        private void ConfigureVisualizationManager(IHMIVisualizationObject hmiObject)
        {
            HMIUtilities.HelpModification<IVisualManagerObject>(
                hmiObject.MetaObject.ProjectHandle,
                _analyzer.VisuManagerInfo.ObjectGuid,
                vmo =>
                {
                    // VisualizationStyle is copied only when the HMI object implements
                    // IHMIVisualizationObject2 and the manager's view settings implement
                    // IVisualManagerViewSettings5; otherwise the manager keeps its style, while
                    // user management is set up in either case.
                    IHMIVisualizationObject2 hmi2 = hmiObject as IHMIVisualizationObject2;
                    IVisualManagerViewSettings5 vvs5 = vmo.ViewSettings as IVisualManagerViewSettings5;
                    if (hmi2 != null && vvs5 != null)
                    {
                        vvs5.VisualizationStyle = hmi2.VisualizationStyle;
                    }
                    _analyzer.DoSetVisuUserMgmt(vmo.MetaObject);
                });
        }

        /// <summary>
        /// Configures the target visualization object.
        /// </summary>
        /// <param name="hmiObject">a hmi object</param>
        private void ConfigureTargetvisuObject(IHMIVisualizationObject hmiObject)
        {
            HMIUtilities.HelpModification<ITargetVisualizationObject>(
                hmiObject.MetaObject.ProjectHandle,
                _analyzer.TargetVisuInfo.ObjectGuid,
                targetVisu =>
                {
                    // The HMI object must implement IVisualizationClientObject2, because the
                    // direct cast throws InvalidCastException otherwise; StartVisu is copied
                    // without further checks.
                    targetVisu.ViewSettings.StartVisu = ((IVisualizationClientObject2)hmiObject).CommonViewSettings.StartVisu;
                    ICommonVisualizationClientViewSettings3 cvcvs3 = ((IVisualizationClientObject2)hmiObject).CommonViewSettings as ICommonVisualizationClientViewSettings3;
                    ICommonVisualizationClientViewSettings3 cvcvs3targetvisu = targetVisu.ViewSettings as ICommonVisualizationClientViewSettings3;
                    // AntiAliasing and BestFit are copied only when both settings objects
                    // implement ICommonVisualizationClientViewSettings3.
                    if (cvcvs3 != null &&
                        cvcvs3targetvisu != null)
                    {
                        cvcvs3targetvisu.AntiAliasing = cvcvs3.AntiAliasing;
                        cvcvs3targetvisu.BestFit = cvcvs3.BestFit;
                    }
                });
        }
    }
}
