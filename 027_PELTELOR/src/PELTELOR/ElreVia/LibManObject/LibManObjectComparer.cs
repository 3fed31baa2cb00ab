/*
 * Decides whether two library-manager objects reference the same set of libraries with the same
 * settings. AcceptsObjectType limits it to ILibManObject types that have no embedded object types.
 * CheckEquality gathers each side's libraries into a name-keyed dictionary through CollectItems,
 * compares the counts and keys, and hands each matching pair to ItemEquals. ItemEquals reads seven
 * attributes of each item through GetItemInfo, then compares parameter expressions by their text.
 * The whitespace, comment and property flags passed to CheckEquality are not consulted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LibManObject
{
    [TypeGuid("{17EA3C00-15DB-4df1-9632-381427672BAB}")]
    public class LibManObjectComparer : IObjectComparer
    {
        #region IObjectComparer Members

        /// <summary>
        /// True only when the type is non-null and assignable to ILibManObject, and the embedded
        /// type array is null or empty. So a library-manager type that carries embedded types is
        /// rejected.
        /// </summary>
        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            return objectType != null && typeof(ILibManObject).IsAssignableFrom(objectType) &&
                (null == embeddedObjectTypes || 0 == embeddedObjectTypes.Length);
        }

        public bool CheckEquality(PELTELOR.ElreVia.Core.Objects.IObject leftObject, PELTELOR.ElreVia.Core.Objects.IObject rightObject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties)
        {
            // When the left side is not an ILibManObject, the result is true only if the right
            // side isn't one either; two nulls count as equal.
            if (!(leftObject is ILibManObject))
                // Only return true if right isn't a ILibManObject either.
                return rightObject as ILibManObject == null;

            if (!(rightObject is ILibManObject))
                // leftObject is a ILibManObject, but rightObject is not
                return false;

            ILibManObject lmoLeft = leftObject as ILibManObject;
            ILibManObject lmoRight = rightObject as ILibManObject;

            Debug.Assert(null != lmoLeft);
            Debug.Assert(null != lmoRight);

            // Both sides are reduced to name-keyed dictionaries so that libraries are matched by
            // name, not by their order in the object.
            IDictionary<string, ILibManItem> dictLeft = CollectItems(lmoLeft);
            IDictionary<string, ILibManItem> dictRight = CollectItems(lmoRight);

            // Differing counts reject early. Once the counts match and every left key is found on
            // the right, the key sets are identical.
            if (dictLeft.Count != dictRight.Count)
                return false;

            foreach (KeyValuePair<string, ILibManItem> kvp in dictLeft)
            {
                if (!dictRight.ContainsKey(kvp.Key))
                    return false;

                ILibManItem lmiLeft = kvp.Value;
                ILibManItem lmiRight = dictRight[kvp.Key];
                
                if (!ItemEquals(lmiLeft, lmiRight))
                    return false;
            }

            foreach (KeyValuePair<string, ILibManItem> kvp in dictRight)
                if (!dictLeft.ContainsKey(kvp.Key))
                    return false;

            return true;
        }

        /// <summary>
        /// Keys each library by its Name. If a name occurs twice, the later item overwrites the
        /// earlier one, so duplicates count once toward the size check in CheckEquality.
        /// </summary>
        private static IDictionary<string, ILibManItem> CollectItems(ILibManObject lmo)
        {
            Debug.Assert(null != lmo);

            LDictionary<string, ILibManItem> dict = new LDictionary<string, ILibManItem>();

            foreach (ILibManItem lmi in lmo.GetAllLibraries(false))
                dict[lmi.Name] = lmi;

            return dict;
        }

        /// <summary>
        /// Compares the name, then the six scalar attributes from GetItemInfo, then the parameter
        /// dictionaries. The first difference returns false.
        /// </summary>
        private static bool ItemEquals(ILibManItem lmiLeft, ILibManItem lmiRight)
        {
            Debug.Assert(null != lmiLeft);
            Debug.Assert(null != lmiRight);

            if (lmiLeft.Name != lmiRight.Name) return false;

            string stLeftNamespace;
            Dictionary<string, PELTELOR.ElreVia.Core.LanguageModel.IExpression> parameterValuesLeft;
            bool bLeftHideWhenReferencedAsDependency;
            bool bLeftPublishSymbolsInContainer;
            bool bLeftQualifiedOnly;
            bool bLeftSystemLibrary;
            string stLeftDefaultResolution;
            GetItemInfo(lmiLeft, out stLeftNamespace, out parameterValuesLeft, out bLeftHideWhenReferencedAsDependency, 
                out bLeftPublishSymbolsInContainer, out bLeftQualifiedOnly, out bLeftSystemLibrary, out stLeftDefaultResolution);

            string stRightNamespace;
            Dictionary<string, PELTELOR.ElreVia.Core.LanguageModel.IExpression> parameterValuesRight;
            bool bRightHideWhenReferencedAsDependency;
            bool bRightPublishSymbolsInContainer;
            bool bRightQualifiedOnly;
            bool bRightSystemLibrary;
            string stRightDefaultResolution;
            GetItemInfo(lmiRight, out stRightNamespace, out parameterValuesRight, out bRightHideWhenReferencedAsDependency, 
                out bRightPublishSymbolsInContainer, out bRightQualifiedOnly, out bRightSystemLibrary, out stRightDefaultResolution);
            
            // The strings are compared with ==, which is ordinal and case-sensitive. A null
            // namespace does not equal an empty one.
            if (stLeftNamespace != stRightNamespace) return false;
            if (bLeftHideWhenReferencedAsDependency != bRightHideWhenReferencedAsDependency) return false;
            if (bLeftPublishSymbolsInContainer != bRightPublishSymbolsInContainer) return false;
            if (bLeftQualifiedOnly != bRightQualifiedOnly) return false;
            if (bLeftSystemLibrary != bRightSystemLibrary) return false;
            if (stLeftDefaultResolution != stRightDefaultResolution) return false;

            // A null parameter dictionary matches an empty one. For example, left null and right
            // {} gives true, while left {"a": x} and right null gives false.
            if (null != parameterValuesLeft)
            {
                // Every other attribute has already matched, so this return is the final result
                // for a null right side.
                if (null == parameterValuesRight)
                    return parameterValuesLeft.Count == 0;

                foreach (KeyValuePair<string, PELTELOR.ElreVia.Core.LanguageModel.IExpression> kvp in parameterValuesLeft)
                {
                    if (!parameterValuesRight.ContainsKey(kvp.Key))
                        return false;
                    PELTELOR.ElreVia.Core.LanguageModel.IExpression exprLeft = kvp.Value;
                    PELTELOR.ElreVia.Core.LanguageModel.IExpression exprRight = parameterValuesRight[kvp.Key];
                    // Expressions are equal when their ToString text matches, so differently built
                    // expressions that print the same count as equal. A null expression equals
                    // only another null.
                    if (null != exprLeft)
                    {
                        if (null == exprRight)
                            return false;
                        if (exprLeft.ToString() != exprRight.ToString())
                            return false;
                    }
                    else if (null != exprRight)
                        return false;
                }
                foreach (KeyValuePair<string, PELTELOR.ElreVia.Core.LanguageModel.IExpression> kvp in parameterValuesRight)
                    if (!parameterValuesLeft.ContainsKey(kvp.Key))
                        return false;
            }
            else if (null != parameterValuesRight)
            {
                if (parameterValuesRight.Count > 0)
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Where an item lacks an optional interface, it gets the default: an empty dictionary,
        /// false, or string.Empty. So an item that is not a placeholder compares equal to a
        /// placeholder whose DefaultResolution is empty.
        /// </summary>
        private static void GetItemInfo(ILibManItem lmi, out string stNamespace, out Dictionary<string, PELTELOR.ElreVia.Core.LanguageModel.IExpression> parameterValues, 
            out bool bHideWhenReferencedAsDependency, out bool bPublishSymbolsInContainer, out bool bQualifiedOnly, out bool bSystemLibrary,
            out string stDefaultResolution)
        {
            Debug.Assert(null != lmi);

            stNamespace = lmi.Namespace;
            parameterValues = lmi is ILibManItem3 ? ((ILibManItem3)lmi).GetParameterValues() : new Dictionary<string, PELTELOR.ElreVia.Core.LanguageModel.IExpression>();
            bHideWhenReferencedAsDependency = lmi is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)lmi).HideWhenReferencedAsDependency : false;
            bPublishSymbolsInContainer = lmi is IExtendedLibManItemAttributes ? ((IExtendedLibManItemAttributes)lmi).PublishSymbolsInContainer : false;
            bQualifiedOnly = lmi is IExtendedLibManItemAttributes4 ? ((IExtendedLibManItemAttributes4)lmi).QualifiedOnly : false;
            bSystemLibrary = lmi.SystemLibrary;
            stDefaultResolution = lmi is IPlaceholderLibManItem ? ((IPlaceholderLibManItem)lmi).DefaultResolution : string.Empty;
        }
        #endregion
    }

}
