using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CrossReferenceView
{
  /// <summary>
  /// ViewFactory for the cross reference view, implements IViewFactory
  /// </summary>
  [TypeGuid("{2DB0A98A-C05D-41c7-99E6-B6D97D45AF55}")]
	public class CrossReferenceViewFactory : IViewFactory
	{
		#region IViewFactory Members

		#region Properties

        /// <summary>
        /// Returns the description of this ViewFactory
        /// </summary>
		public string Description
		{
			get { return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CrossRefViewFactoryDescription"); }
		}

        /// <summary>
        /// Returns the name of this ViewFactory
        /// </summary>
		public string Name
		{
			get { return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CrossRefViewFactoryName"); }
		}

        /// <summary>
        /// Returns the SmallIcon of this ViewFactory
        /// </summary>
		public Icon SmallIcon
		{
            get
            {
                // The string is the full manifest name of the embedded icon, so renaming the
                // namespace, folder or file means updating it here.
                return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.CrossReferenceView.Resources.CrossRefSmall.ico");
            }
		}

        /// <summary>
        /// Returns the LargeIcon of this ViewFactory, which is the SmallIcon.
        /// </summary>
        public Icon LargeIcon
		{
			get { return SmallIcon; }
		}
		#endregion

		/// <summary>
		/// creates Views
		/// </summary>
		public IView Create()
		{			
			// Every call returns a new view.
			return new CrossReferenceView();
		}
		#endregion

        #region static accessor functions

        /// <summary>
        /// Returns the Guid of this ViewFactory.
        /// </summary>
        public static Guid TypeGuid
        {
            get
            {
                // Reads the guid from the TypeGuid attribute on this class. Removing that
                // attribute makes the [0] index throw. typeof keeps the lookup fixed to this
                // class.
                return ((TypeGuidAttribute)(typeof(CrossReferenceViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0])).Guid;
            }
        }

        #endregion
	}
}
