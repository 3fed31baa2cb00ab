/*
 * Supplies a message category that has no icon and whose display text is the localized
 * "CrossReferences" string from CrossReferenceView.I18N.
 */
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    /// <summary>
    /// Summary description for CrossRefMessageCategory.
    /// </summary>
    [TypeGuid("{7F243287-38D0-4d66-BE14-03A65F221557}")]
    public class CrossRefMessageCategory : IMessageCategory
    {
        public Icon Icon
        {
            get
            {
                // Returns null on every call, so this category never supplies an icon.
                return null;
            }
        }

        public string Text
        {
            get
            {
                return CrossReferenceView.I18N("CrossReferences");
            }
        }
    }
}
