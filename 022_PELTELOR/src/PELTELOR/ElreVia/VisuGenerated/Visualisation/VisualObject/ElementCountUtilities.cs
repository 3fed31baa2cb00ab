using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation.VisualObject
{
    /// <summary>
    /// This class provides algorithms for counting the maximum of visual elements, that have to be created
    /// in online dialog (panel) or visu presentation.
    /// </summary>
    [TypeGuid("{E4CFE700-B8C8-4436-8E84-4B2681441747}")]
    internal sealed class ElementCountUtilities : IElementCounter
    {
        private IVisualObjectSearchAlgorithms2 _visualObjectSearchAlgorithms2;

        /// <summary>
        /// Calculates the maximal element count that occurs in the debuggable IEC visualization.
        /// This calculation contains nested embedded visualizations.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="nSearchingProjectHandle"></param>
        /// <param name="gdVisuSearchApplication"></param>
        /// <returns></returns>
        private int CalculateMaximalElementCountInElement(IVisualElem elem, int nSearchingProjectHandle, Guid gdVisuSearchApplication, Stack objStack)
        {        // warning: recursive method! changes on this method must also applyed to VisualGenerator.plugin
            if (elem == null)
            {
                throw (new ArgumentNullException("elem"));
            }

            int nMaxCount = 0;
            IVisualElem6 visualElem6 = elem as IVisualElem6;
            IVisualElem5 visualElem5 = (IVisualElem5)visualElem6;

            if (elem.IsFrame)
            {         //get method content and count element in those objects
                System.Diagnostics.Debug.Assert(elem.FrameInformation != null &&
                    elem.FrameInformation.ContainedVisualizations != null);

                // Names that cannot be resolved are skipped and add nothing to the maximum.
                foreach (String stObjName in elem.FrameInformation.ContainedVisualizations)
                {
                    IMetaObjectStub mos = FindMetaObjectStubInAllProjectsByFullname(stObjName, nSearchingProjectHandle, gdVisuSearchApplication);
                    if (mos != null)
                    {
                        IMetaObject mo = ObjectManagerAccess.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                        IVisualObject visObj = (IVisualObject)mo.Object;
                        // While searching, the search continues from the project of the object
                        // just found. A negative handle is kept at -1, so nested lookups stay
                        // disabled.
                        int nSearchingPrjHandle = nSearchingProjectHandle >= 0 ? mo.ProjectHandle : -1;     // only on object itself or no search
                        nMaxCount = Math.Max(CalculateMaximalElementCountInObject(visObj, nSearchingPrjHandle, gdVisuSearchApplication, objStack), nMaxCount);
                    }
                }
                //except the frame 
                nMaxCount++;
            }
            else
            {           //count nested elements incl their own
                // Nested elements are counted recursively, whether or not the element is a frame
                // container.
                if (visualElem5 != null && visualElem5.NestedElements != null && visualElem5.NestedElements.Length > 0)
                {
                    nMaxCount = 1;      //also this element
                    for (int i = 0; i < visualElem5.NestedElements.Length; ++i)
                    {
                        nMaxCount += CalculateMaximalElementCountInElement(visualElem5.NestedElements[i], nSearchingProjectHandle, gdVisuSearchApplication, objStack);
                    }
                }
                else        //this element itself
                {
                    nMaxCount = 1;
                }
            }

            return nMaxCount;
        }

        /// <summary>
        /// objStack holds the Guids of the objects currently being counted. Meeting an object that
        /// is already on it means the visualizations embed each other in a cycle.
        /// </summary>
        private int CalculateMaximalElementCountInObject(IVisualObject visualObject, Int32 nSearchProjectHandle, Guid gdSearchApplication, Stack objStack)
        {
            if (visualObject == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (objStack == null)
            {
                objStack = new Stack();
            }
            else
            {
                if (objStack.Contains(visualObject.MetaObject.ObjectGuid))
                {
                    // Without this check, a visualization that embeds itself, directly or through
                    // others, would recurse until the stack overflows.
                    throw new InvalidOperationException("Recursion in embedded Visualizations");
                }
            }

            // Every push is matched by the pop below on the normal path. If an exception is
            // thrown, the stack is simply abandoned.
            objStack.Push(visualObject.MetaObject.ObjectGuid);


            int nTotalElementCounter = 0;

            FlatVisualElementList flatVisExecElemList = new FlatVisualElementList(visualObject.VisualElemList);
            // Walks the flattened list, which holds nested elements as well as their containers.
            for (int i = 0; i < flatVisExecElemList.Count; ++i)
            {
                IVisualElem visElem = flatVisExecElemList.GetEntry(i).Element;
                nTotalElementCounter += CalculateMaximalElementCountInElement(visElem, nSearchProjectHandle,
                    gdSearchApplication, objStack);
            }

            System.Diagnostics.Debug.Assert((Guid)objStack.Peek() == visualObject.MetaObject.ObjectGuid);

            objStack.Pop();

            return nTotalElementCounter;
        }

        /// <summary>
        /// Finds a MetaObjectStub with fullname.
        /// </summary>
        /// <param name="stObjectName"></param>
        /// <param name="nSearchingProjectHandle">Starting project handle for the projects to be looked for the first occurence
        /// of the object with the given name. If the argument is less then 0 there is no search, and null will be returned.</param>
        /// <param name="gdVisuSearchApplication">Target system identifier</param>
        /// <returns>The MetaObjectStub, if there is an object with that name, otherwise null.</returns>
        private IMetaObjectStub FindMetaObjectStubInAllProjectsByFullname(string stObjectName, int nSearchingProjectHandle, Guid gdVisuSearchApplication)
        {
            IMetaObjectStub metaObjectStub = null;

            // Returns null when searching is disabled by a negative handle, or when Initialize has
            // not supplied search algorithms. In that case frames count only themselves.
            if (nSearchingProjectHandle >= 0 && _visualObjectSearchAlgorithms2 != null)
            {       // find visualization only on search request and with a valid visual object search algorithms
                Guid gdSearchTargetObject = Guid.Empty;
                Int32 nSearchTargetObjectProjectHandle = -1;
                bool bVisuFound = _visualObjectSearchAlgorithms2.FindVisualization(stObjectName, nSearchingProjectHandle,
                    gdVisuSearchApplication, out nSearchTargetObjectProjectHandle, out gdSearchTargetObject);
                if (bVisuFound)
                {       // Get the metaObjectStub for the probably not loaded object
                    metaObjectStub = ObjectManagerAccess.GetMetaObjectStub(nSearchTargetObjectProjectHandle, gdSearchTargetObject);
                }
            }
            return metaObjectStub;
        }

        /// <summary>
        /// Must be called before counting, or no contained visualization can be found.
        /// </summary>
        public void Initialize(IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2)
        {
            if (visualObjectSearchAlgorithms2 == null)
            {
                throw new ArgumentNullException("visualObjectSearchAlgorithms2: instance of IVisualObjectSearchAlgorithms2 required for building an instance of " + GetType().Name);
            }

            _visualObjectSearchAlgorithms2 = visualObjectSearchAlgorithms2;
        }

        /// <summary>
        /// Starts a count with no objects on the recursion stack.
        /// </summary>
        public int CalculateMaximalElementCountInElement(IVisualElem elem, int nSearchingProjectHandle, Guid gdVisuSearchApplication)
        {
            return CalculateMaximalElementCountInElement(elem, nSearchingProjectHandle, gdVisuSearchApplication, null);
        }
    }          
}
