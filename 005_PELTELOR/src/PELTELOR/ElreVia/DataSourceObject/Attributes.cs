/*
 * Holds two attribute-name constants and a helper that merges attributes into a data source item
 * from a signature, a variable or another item. Each copy walks the source's attribute names,
 * reads each value and adds it to the target only when the target lacks that name.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject
{
    class Attributes
    {
        /// <summary>
        /// The attribut "DataServerImage".
        /// </summary>
        public const string DataServerImage = "DataServerImage";
        /// <summary>
        /// The attribut "DataServerInstance".
        /// </summary>
        public const string DataServerInstance = "DataServerInstance";
    }

    internal static class AttributesTransferrer
    {
        internal static void CopyAttributes(DataSourceItemBase itemTarget, ISignature signSource)
        {
            String[] attributes = signSource.Attributes;
            // A source with no attribute array leaves the target unchanged.
            if (null != attributes)
            {
                foreach (string attrName in attributes)
                {
                    string value = signSource.GetAttributeValue(attrName);
                    // Names the target already has are skipped, so existing target values always
                    // win over the source's.
                    if (itemTarget.HasAttribute(attrName))
                        continue;
                    itemTarget.AddAttribute(attrName, value);
                }
            }
        }

        internal static void CopyAttributes(DataSourceItemBase itemTarget, IVariable varSource)
        {
            String[] attributes = varSource.Attributes;
            if (null != attributes)
            {
                foreach (string attrName in attributes)
                {
                    string value = varSource.GetAttributeValue(attrName);
                    if (itemTarget.HasAttribute(attrName))
                        continue;
                    itemTarget.AddAttribute(attrName, value);
                }
            }
        }

        internal static void CopyAttributes(DataSourceItemBase itemTarget, DataSourceItemBase itemSource)
        {
            foreach (object obj in itemSource.Attributes)
            {
                // Entries of the source item's attribute collection that are not strings are
                // ignored.
                string attrName = obj as string;
                if (null == attrName)
                    continue;
                string value = itemSource.GetAttributeValue(attrName);
                if (itemTarget.HasAttribute(attrName))
                    continue;
                itemTarget.AddAttribute(attrName, value);
            }
        }
    }
}
