/*
 * Static gateway that hands out the visualization components this assembly needs. Most properties
 * ask the component manager singleton to create an instance for a fixed type GUID, then cast it to
 * the expected interface. The element repository is instead fetched as a system instance by
 * interface name. The text list collector, element counter and complex input collector are
 * constructed directly. Every read of a property repeats the lookup or construction.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisuGenerated.Visualisation.VisualObject;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated.I18N;
using PELTELOR.ElreVia.VisuGenerated.Input;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.VisuGenerated.PluginAccess
{
    /// <summary>
    /// Wrapper accessor for the <see cref="ComponentManager"/>.
    /// </summary>
    internal sealed class ComponentManagerAccess
    {
        /// <summary>
        /// The private constructor prevents instances; all members are static.
        /// </summary>
        private ComponentManagerAccess()
        {
        }

        internal static ITypeNodeCollector3 TypeNodeCollector
        {
            get
            {
                // The direct cast throws InvalidCastException if the returned component does not
                // implement ITypeNodeCollector3. The other GUID-based properties cast to their own
                // interfaces in the same way.
                return (ITypeNodeCollector3)ComponentManager.Singleton.CreateInstance(TYPENODE_COLLECTOR);
            }
        }
        internal static IVisualObjectWrapper VisualObjectWrapper
        {
            get
            {
                return (IVisualObjectWrapper)ComponentManager.Singleton.CreateInstance(VISUAL_OBJECT_WRAPPER);
            }
        }

        internal static IVisualInterfaceService VisualInterfaceService
        {
            get
            {
                return (IVisualInterfaceService)ComponentManager.Singleton.CreateInstance(VISUAL_INTERFACE_VARIABLE_SERVICE);
            }
        }

        internal static IVisualInterfaceService3 VisualInterfaceService3
        {
            get
            {
                // The 'as' cast returns null when the service does not implement version 3, so
                // callers must check for null. Each read also goes through VisualInterfaceService,
                // which calls CreateInstance again.
                return VisualInterfaceService as IVisualInterfaceService3;
            }
        }
        
        internal static IVisualSourcePosition2 VisualSourcePosition2
        {
            get
            {
                return (IVisualSourcePosition2)ComponentManager.Singleton.CreateInstance(VISUAL_SOURCE_POSITION);
            }
        }
        
        internal static IMessageCategory MessageCategory
        {
            get
            {
                return (IMessageCategory)ComponentManager.Singleton.CreateInstance(MESSAGE_CATEGORY);
            }
        }

        internal static IVisualElementRepository VisualElementRepository
        {
            get
            {
                // This system instance is looked up by the full name of the
                // IVisualElementRepository interface rather than by a GUID.
                return (IVisualElementRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualElementRepository).FullName);
            }
        }

        internal static IValidFlagHelper ValidFlagHelper
        {
            get
            {
                return (IValidFlagHelper)ComponentManager.Singleton.CreateInstance(VALID_FLAG_HELPER);
            }
        }

        internal static IVisualObjectSearchAlgorithms3 CachingVisualObjectSearchAlgorithms3
        {
            get
            {
                return (IVisualObjectSearchAlgorithms3)ComponentManager.Singleton.CreateInstance(CACHING_VISUAL_OBJECT_SEACH_ALGORITHMS);
            }
        }

        internal static IImagePoolSearcher ImagePoolSearcher
        {
            get
            {
                return (IImagePoolSearcher)ComponentManager.Singleton.CreateInstance(IMAGE_POOL_SEARCHER);
            }
        }

        internal static IVisualisationParameters3 VisualisationParameters3
        {
            get
            {
                return (IVisualisationParameters3)ComponentManager.Singleton.CreateInstance(VISUALIZATION_PARAMETERS);
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="ITextlistCollector"/>.
        /// </summary>
        internal static ITextlistCollector TextlistCollector
        {
            get
            {
                // Built with new instead of through the component manager, so each read returns a
                // distinct collector object.
                return new TextlistCollector();
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="IElementCounter"/>.
        /// </summary>
        internal static IElementCounter ElementCounter
        {
            get
            {
                return new ElementCountUtilities();
            }
        }

        internal static IComplexInputVariableCollector ComplexInputVariableCollector
        {
            get
            {
                return new ComplexInputVariableCollector();
            }
        }
        
        /// <summary>
        /// Type GUIDs the component manager uses to find the registered implementations. Changing
        /// one makes the matching property resolve a different registration.
        /// </summary>
        static readonly Guid VISUAL_SOURCE_POSITION = new Guid("{9396B9A4-7FBE-41C6-A8AA-ACA7F0FDC04F}");
        static readonly Guid MESSAGE_CATEGORY = new Guid("{8287E7E9-1EBD-4310-B0F8-4E70247E8C0E}");
        static readonly Guid IMAGE_POOL_SEARCHER = new Guid("{9FA073FA-1519-4c3e-9695-624712FC4C88}");
        static readonly Guid VALID_FLAG_HELPER = new Guid("{58734E85-F1D9-471e-BFA2-52E1E055FEDC}");
        static readonly Guid CACHING_VISUAL_OBJECT_SEACH_ALGORITHMS = new Guid("{BDF35711-9D78-4929-A9B3-FBEA729D6915}");
        static readonly Guid VISUAL_INTERFACE_VARIABLE_SERVICE = new Guid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}");
        static readonly Guid VISUAL_OBJECT_WRAPPER = new Guid("{67EAB42D-DE50-4124-9CAC-CDF1E1765924}");
        static readonly Guid TYPENODE_COLLECTOR = new Guid("{A7420CE9-92D6-4820-9FFB-7546130B34A7}");
        static readonly Guid VISUALIZATION_PARAMETERS = new Guid("{D6845C7C-3068-4761-BB51-E53B068F3BE0}");
        static readonly Guid ELEMENT_COUNTER = new Guid("{E4CFE700-B8C8-4436-8E84-4B2681441747}");
        /// <summary>
        /// Equal to the TypeGuid attribute on ComplexInputVariableCollector.
        /// </summary>
        static readonly Guid COMPLEX_INPUT_VARIABLE_COLLECTOR = new Guid("{B51654B2-DC08-4012-B5C8-411A6279ED9A}");
    }
}
