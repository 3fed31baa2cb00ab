using System.Text;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ObjectManager
{
    /// <summary>
    /// Implements the <see cref="IFeatureGroupProvider"/> interface for ObjectManager plug-in type.
    /// </summary>
    [TypeGuid("{9F8DD862-5ACD-45e3-BC9E-44A56F3A2C2B}")]
    public class ObjectTypeFeatureGroupProvider : IFeatureGroupProvider
    {
        #region IFeatureGroupProvider Members

        /// <summary>
        /// <para>Gets the ID of this feature group provider.</para>
        /// </summary>
        /// <value>
        /// <para>A string identifying a feature group.</para>
        /// </value>
        public string Id
        {
            // A fixed, non-localized key; unlike Name and Description it does not depend on the UI
            // language.
            get { return "create-object"; }
        }

        /// <summary>
        /// <para>Gets the name of this feature group provider.</para>
        /// </summary>
        /// <value>
        /// <para>A localized string identifying a feature group.</para>
        /// </value>
        /// <remarks>
        /// <para>This string should be displayed to the user.</para>
        /// </remarks>
        public string Name
        {
            get
            {
                // The resource is looked up on every access, so the text follows the current
                // resources instead of being cached.
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectTypeFeatureGroupProvider_Name");
            }
        }

        /// <summary>
        /// <para>Gets the description of this feature group provider.</para>
        /// </summary>
        /// <value>
        /// <para>A localized string describing a feature group.</para>
        /// </value>
        /// <remarks>
        /// <para>This string should be displayed to the user.</para>
        /// </remarks>
        public string Description
        {
            get
            {
                // Like Name, this is looked up on every access rather than stored.
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectTypeFeatureGroupProvider_Description");
            }
        }

        #endregion
    }
}
