/*
 * Repairs the upper array borders of visual elements whose description tree has a type node with
 * the CreateArrayInfo attribute, and reports each repair as an information message. IsToUpdate and
 * Update walk the same element sequence from AllRelevantElems. Both ask the same array-info
 * updater component whether an element has wrong borders; IsToUpdate stops at the first hit, while
 * Update fixes every hit. The updater is created fresh through the component manager on each call,
 * and the start, end and profile hooks do nothing.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Messages;


namespace PELTELOR.ElreVia.VisualElemRepository.Profiles.FixingUpdates
{
    /// <summary>
    /// Fixes wrong upper array borders of elements that create array infos
    /// </summary>
    class HistogramWrongArrayDimensionUpdater : IOneTimeProfileSwitchUpdater
    {
        #region IUpdater Members

		public void StartCheckForUpdate(int projectHandle)
		{
		}

		public void EndCheckForUpdate()
		{
		}

		/// <summary>
		/// Each element is checked against the object's project handle and object GUID before it is
		/// rewritten, so elements whose borders are already right are left untouched and get no
		/// message.
		/// </summary>
		public void Update(IVisualObject vo)
        {
            IArrayInfoUpdater ainfoUpdater = CreateUpdater();
            Debug.Assert(ainfoUpdater != null, "updater != null");

            foreach (var pair in AllRelevantElems(vo))
            {
                IVisualElem elem = pair.Item1;
                IVisualElemMemberProvider memberProvider = elem as IVisualElemMemberProvider;

                // The type test matches the as-cast above, so memberProvider is non-null whenever
                // the updater is consulted.
                if (elem is IVisualElemMemberProvider && 
                    ainfoUpdater.IsToUpdateForWrongBorders(
                        memberProvider,
                        vo.MetaObject.ProjectHandle, vo.MetaObject.ObjectGuid))
                {
                    ainfoUpdater.UpdateArrayVarInfo(
                        memberProvider,
                        vo.MetaObject.ProjectHandle, vo.MetaObject.ObjectGuid);

                    AddMessageForElement(elem, vo, Strings.AutomaticallyFixedWrongArrayUpperBorder);
                }
            }
        }

        /// <summary>
        /// Builds a source position from the element's Id, narrowed to short, and files an
        /// information-level message under the repository's message category for the object being
        /// updated.
        /// </summary>
        private void AddMessageForElement(IVisualElem elem, IVisualObject vo, string msgText)
        {
            IVisualSourcePosition2 msgPos = (IVisualSourcePosition2) ComponentManager.Singleton.CreateInstance(Guids.VisualSourcePosition);
            msgPos.SetElementNumber((short) ((IVisualElem6) elem).Id);

            IMessage msg = new VisualElementRepositoryMessage(
                msgText, Severity.Information,
                vo.MetaObject.ProjectHandle, vo.MetaObject.ObjectGuid,
                msgPos.Position,
                0, 0);

            SystemInstances.MessageStorage.AddMessage(
                VisualElementRepositoryMessageCategory.Singleton, msg);
        }
        /// <summary>
        /// Returns false when the array-info updater component is not available, so the fix is
        /// skipped rather than attempted; otherwise it returns true as soon as one element needs
        /// fixing.
        /// </summary>
        public bool IsToUpdate(IVisualObject vo)
        {
            Debug.Assert(vo != null, "vo != null");

            IArrayInfoUpdater ainfoUpdater = CreateUpdater();
            if (ainfoUpdater == null)
            {
                return false;
            }

            foreach (var pair in AllRelevantElems(vo))
            {
                IVisualElem elem = pair.Item1;
                IVisualElemMemberProvider memberProvider = elem as IVisualElemMemberProvider;

                if (elem is IVisualElemMemberProvider && 
                    ainfoUpdater.IsToUpdateForWrongBorders(
                        memberProvider,
                        vo.MetaObject.ProjectHandle, vo.MetaObject.ObjectGuid))
                {
                    return true;
                }
            }
            return false;
        }

        public int Ordinal
        {
            get { return 1000; }
        }
		public void SetProfiles(VisualizationProfile oldProfile, VisualizationProfile newProfile)
		{
			// nothing to do here
		}

		#endregion

        /// <summary>
        /// A missing updater type becomes null instead of an exception; any other exception from
        /// the component manager still propagates to the caller.
        /// </summary>
        private IArrayInfoUpdater CreateUpdater()
        {
            try
            {
                return (IArrayInfoUpdater)
                       ComponentManager.Singleton.CreateInstance(Guids.ArrayVarInfoUpdater);
            }
            catch (TypeNotFoundException)
            {
                return null;
            }
        }

        // collect elements which should be updated using the usual update mechanism, i.e.
        // having an attribute "CreateArrayInfo" in the (inner-most) TypeNode
        private IEnumerable<Tuple<IVisualElem, ITypeNode>> AllRelevantElems(IVisualObject vo)
        {
            Debug.Assert(vo != null, "vo != null");

            IFlatVisualElementList fvel =
                (IFlatVisualElementList)ComponentManager.Singleton.CreateInstance(Guids.FlatVisualElemList);
            fvel.Initialize(vo.VisualElemList);

            foreach (IVisualElem temp in fvel)
            {
                foreach (ITypeNode tn in FindTypeNodesByAttribute(temp, "CreateArrayInfo"))
                {
                    yield return new Tuple<IVisualElem, ITypeNode>(temp, tn);
                    // The break yields each element at most once, paired with the first matching
                    // type node in pre-order, even when several nodes in its tree carry the
                    // attribute.
                    break;
                }
            }
        }

        private static IEnumerable<ITypeNode> FindTypeNodesByAttribute(IVisualElem elem, string stAttr)
        {
            Debug.Assert(elem != null, "elem != null");

            // An element without a description tree yields nothing.
            if (elem.DescriptionTree != null)
            {
                foreach (ITypeNode tn in elem.DescriptionTree.TypeNodes)
                {
                    foreach (ITypeNode temp in FindTypeNodesByAttribute(tn, stAttr))
                    {
                        yield return temp;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first pre-order: a node carrying the attribute is yielded before any matching
        /// descendants, and the search still continues into its children instead of stopping at the
        /// match.
        /// </summary>
        private static IEnumerable<ITypeNode> FindTypeNodesByAttribute(ITypeNode tn, string stAttr)
        {
            Debug.Assert(tn != null, "tn != null");
            Debug.Assert(stAttr != null, "stAttr != null");

            if (tn.Attributes.HasAttribute(stAttr))
            {
                yield return tn;
            }
            foreach (ITypeNode tnChild in tn)
            {
                foreach (ITypeNode tnInner in FindTypeNodesByAttribute(tnChild, stAttr))
                {
                    yield return tnInner;
                }
            }
        }
    }
}
