/*
 * Renders the target column, replacing the "$ignore$" marker with the localized ignore label and
 * showing any other target as its own text.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManObject
{
    internal class TargetLibaryLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// Loaded once, when the class is first used.
        /// </summary>
        private static string IGNORE = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Ignore");
        
        public TargetLibaryLabelTreeTableViewRenderer()
            : base(false)
        { }

        protected override string ConvertToString(object value)
        {
            if ((string)value == "$ignore$")
            {
                return IGNORE;
            }
            else
            {
                return value.ToString();
            }
        }
    }
}
