/*
 * Builds visualization objects for the online runtime. Each create call first obtains a visual
 * object wrapper from the component manager, initialized with the project handle, visual object
 * and search application from the arguments. It then constructs the runtime object with that
 * wrapper and this factory. For dialogs it also reads the visualization's local interface
 * variables and, when any qualify, turns them into frame parameters attached to the dialog. A
 * dialog whose wrapper has no visual object, or that has no qualifying variables, gets no frame
 * parameters.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.Assignments;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
    /// <summary>
    /// Create instances of VisualisationIEC or VisualisationDialogIEC
    /// </summary>
    [TypeGuid("{2D9B075C-3559-46f3-A808-85B34D288459}")]
    public sealed class VisualisationFactory : IVisualisationFactory
    {
        public VisualisationFactory()
        {
        }

        /// <summary>
        /// Create a VisualObjectWrapper
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        private IVisualObjectWrapper CreateVisualObjectWrapper(IVisualisationFactoryCreateArguments arguments)
        {
            // The wrapper is fetched from the component manager and initialized here, so both
            // create methods receive it ready to use.
            IVisualObjectWrapper visObjWrapper = PluginAccess.ComponentManagerAccess.VisualObjectWrapper;
            visObjWrapper.Initialize(arguments.VisuContainingProjectHandle, arguments.VisualObject, 
                arguments.VisuSearchApplication);
            return visObjWrapper;
        }

        /// <summary>
        /// Create an IVisualisationIEC
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public IVisualisationIEC CreateVisualization(IVisualisationFactoryCreateArguments arguments)
        {
            IVisualObjectWrapper visObjWrapper = CreateVisualObjectWrapper(arguments);

            // The plain visualization gets no frame parameter setup, unlike the dialog path.
            return new VisualisationIec(arguments, visObjWrapper, this);
        }

        /// <summary>
        /// Create an IVisualisationDialogIEC
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public IVisualisationDialogIEC CreateVisualizationDialog(IVisualisationFactoryCreateArguments arguments)
        {
            IVisualObjectWrapper visObjWrapper = CreateVisualObjectWrapper(arguments);
            VisualizationDialogIec visDialogIec = new VisualizationDialogIec(arguments, visObjWrapper, this);
            // Frame parameters are derived only when the wrapper resolved a visual object.
            IVisualObject visObj = visObjWrapper.VisualObject;
            if(visObj != null)
            {
                IVisualInterfaceService visInterfaceService = PluginAccess.ComponentManagerAccess.VisualInterfaceService;
                // The interface service is initialized with the object held by the visual object's
                // meta object, reached through IObject, before its variables are queried.
                visInterfaceService.Initialize((IVisualObject)((IObject)visObj).MetaObject.Object);
                IVisualInterfaceVariable[] localVisVars = visInterfaceService.GetVariables(GetVariablesRequest.Local);
                if (localVisVars != null && localVisVars.Length > 0)
                {       // collect all variables from the variable interface mapped to the matching FrameParameter object
                    var vFrameParameters = new System.Collections.Generic.List<FrameParameterAssignment>();
                    // Only Input and InOut variables, and variables whose type has the numeric
                    // value 186, qualify; all others are ignored. Each parameter is created with
                    // no value, named after the variable and carrying its declared type.
                    for (int i = 0; i < localVisVars.Length; ++i )
                        if (localVisVars[i].VariableType == Operator.InOut || localVisVars[i].VariableType == Operator.Input
                            || 186 == (int)localVisVars[i].VariableType)
                        {
                            // A type value of 186 gives the expression flag, while Input and InOut
                            // give the value flag.
                            if (186 == (int)localVisVars[i].VariableType)
                                vFrameParameters.Add(new FrameParameterAssignment(localVisVars[i].Name, null, BasicTypeNodeFlags.IsExpression, localVisVars[i].Type));
                            else
                                vFrameParameters.Add(new FrameParameterAssignment(localVisVars[i].Name, null, BasicTypeNodeFlags.IsValue, localVisVars[i].Type));
                        }
                    if (0 < vFrameParameters.Count)
                    {       // there are FrameParameter assignments for the Dialog object
                        FrameParameterAssignment[] arrFrameParameters = vFrameParameters.ToArray();
                        // The as-cast yields null if the instance data is of another type, and the
                        // following assertion reports that case.
                        VisualizationData visVizData = arguments.VisualizationInstance.VisualizationData as VisualizationData;
                        PrereleaseChecks.Assert(null != visVizData, "VisualizationData is necessary for creation fo a dialog object");
                        IVisualisationParameters3 visParameters3 = (IVisualisationParameters3)PluginAccess.ComponentManagerAccess.VisualisationParameters3;
                        // The parameters object is initialized with the array, the message manager
                        // and the visualization data before it is attached through the dialog's
                        // parameter access interface.
                        visParameters3.Initialize(arrFrameParameters, arguments.VisuMessageManager, visVizData);
                        ((IVisualisationIECParameterAccess)visDialogIec).FrameParameters = (IVisualisationParameters)visParameters3;
                    }
                }
            }

            return visDialogIec;
        }
    }
}
