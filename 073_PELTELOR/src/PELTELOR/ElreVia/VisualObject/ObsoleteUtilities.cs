using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject
{
    internal static class ObsoleteUtilities
    {
        /// <summary>
        /// Starts with a fresh recursion stack and uses maximum mode, with bAdd false.
        /// </summary>
        public static int CalculateMaximalElementCountInElement(IVisualElem elem, int nProjectHandle)
        {
            return CalculateMaximalElementCountInElement(elem, nProjectHandle, null, false);
        }

        /// <summary>
        /// Rekursive Methode zum Suchen von darstellbaren Visualisierungen in allen in
        /// allen in dieser Visualisierung angezeigten Frame-Elementen.
        /// Da sich verschachtelte Frame-Elemente natuerlich aufeinander auswirken und
        /// sehr unuebersichtlich werden, wird nach der Methode Maximumsprinzip    
        /// vorgegangen, d.h. jedes Frame-Element uebernimmt von seinen verschachtelten      
        /// Frame-Elementen nur die Liste der Element Ids mit der
        /// hoechsten vorkommenden ID.
        /// Das entsprechende Frame-Element erhaelt dann das Len der Liste als
        /// neue Elementnummer in der Elemente-Liste der entsprechenden Darstellung.     
        /// Die Frame-Elemente, die nicht die verschachtelten Frame-Elemente
        /// mit den meisten Element Ids enthaelt, aber selber im Darstellung auftaucht
        /// erhaelt die Elementnummer, die zuvor fuer das verschachtelte Frame festgelegt
        /// wurde (immerhin wird jede Element Id nur einmal vergeben).
        /// Dabei wird fuer den Visuname der Kontainervisua nach den gleichen            
        /// Regeln vorgegangen wie glbl.MilbuvP_fnSearch_Visualization.        
        /// </summary>
        private static int CalculateMaximalElementCountInElement(IVisualElem elem, int nSearchingProjectHandle, Stack objStack, bool bAdd)
        {
            // A non-frame element counts 1. A frame counts 1 plus the counts of its contained
            // visualizations: their sum when bAdd is set, else their maximum. Example: contained
            // counts 3 and 5 give 6 in maximum mode and 9 in add mode.
            if (elem == null)
                throw new ArgumentNullException("elem");

            // --- search in all embedded visualizations --- //            
            if (elem.IsFrame)
            {
                int iElemCounterInVisu = 0;
                // 1) calculate Element count within the frame (pattern)
                System.Diagnostics.Debug.Assert(elem.FrameInformation != null && elem.FrameInformation.ContainedVisualizations != null);
                foreach (string stKontainerName in elem.FrameInformation.ContainedVisualizations)
                {
                    IMetaObjectStub mos = FindMetaObjectStubInAllProjectsByFullname(stKontainerName, nSearchingProjectHandle);
                    // Names that cannot be resolved are skipped and add nothing.
                    if(mos != null)
                    {
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                        VisualObject visuElem = (VisualObject) mo.Object;

                        // 2) get maximal count of frames in inner folders
                        if(bAdd)
                            iElemCounterInVisu += CalculateMaximalElementCountInObject(visuElem, nSearchingProjectHandle, objStack, bAdd);
                        else 
                            iElemCounterInVisu = Math.Max(CalculateMaximalElementCountInObject(visuElem, nSearchingProjectHandle, objStack, bAdd), iElemCounterInVisu);
                    }
                }

                //--- Das Frame-Element selbst benoetigt auch einen Eintrag --//
                iElemCounterInVisu++;
                return iElemCounterInVisu;
            }

            return 1; // every elem has one code sub-element
        }

        /// <summary>
        /// see CalculateMaximalElementCountInElement
        /// </summary>
        public static int CalculateMaximalElementCountInObject(IVisualObject obj, int nSearchProjectHandle, Stack objStack, bool bAdd)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (objStack == null)
                objStack = new Stack();
            if (objStack.Contains(obj.MetaObject.ObjectGuid))
                throw new InvalidOperationException("Recursion in embedded Visualizations");
            objStack.Push(obj.MetaObject.ObjectGuid);


            int iElemCount = 0;
            FlatVisualElementList elements = new FlatVisualElementList(obj.VisualElemList);

            for (int i = 0; i < elements.Count; i++)
            {
                IVisualElem elem = elements[i].Element;
                iElemCount += CalculateMaximalElementCountInElement(elem, nSearchProjectHandle, objStack, bAdd);
            }

            System.Diagnostics.Debug.Assert((Guid)objStack.Peek() == obj.MetaObject.ObjectGuid);
            objStack.Pop();

            return iElemCount;
        }

        /// <summary>
        /// Wir suchen erst am Anzeigeort, und dann an der entsprechenden Anwendung.
        /// </summary>
        private static IMetaObjectStub FindMetaObjectStubInAllProjectsByFullname(string stObjectName, int nSearchingProjectHandle)
        {
            // The project-aware search runs first, only for a non-negative handle and an algorithm
            // implementing IVisualObjectSearchAlgorithms2. Then the general search runs. The
            // result is null if both fail.
            IVisualObjectSearchAlgorithms alg = 
                VisualizationAlgorithmFactory.CreateAlgorithm();
            IVisualObjectSearchAlgorithms2 alg2 = alg as IVisualObjectSearchAlgorithms2;
            Guid gdFoundObject = Guid.Empty;
            int nFoundProjectHandle = 0;
            if (nSearchingProjectHandle >= 0 && alg2 != null &&
                alg2.FindVisualization(stObjectName, nSearchingProjectHandle, out nFoundProjectHandle, out gdFoundObject))
                return SystemInstances.ObjectMgr.GetMetaObjectStub(nFoundProjectHandle, gdFoundObject);
            if (alg.FindVisualization(stObjectName, out nFoundProjectHandle, out gdFoundObject))
                return SystemInstances.ObjectMgr.GetMetaObjectStub(nFoundProjectHandle, gdFoundObject);
            return null;
        }

    }
}
