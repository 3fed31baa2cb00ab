using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisuGenerated.Visualisation.VisualObject;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation {
	
	/// <summary>
	/// Clone of <see cref="VisualObjectWrapper"/>
	/// </summary>
	[TypeGuidAttribute("{67EAB42D-DE50-4124-9CAC-CDF1E1765924}")]
	public sealed class VisualObjectWrapper : IVisualObjectWrapper {
		
		#region  Member

        /// <summary>
        /// Handle of project that contains visualization.
        /// </summary>
        private int _iVisuContainingProjectHandle;

        /// <summary>
        /// ID of application that is used to search for objects.
        /// </summary>
        private Guid _gdVisuSearchApplication;

        /// <summary>
        /// visual object
        /// </summary>
        private IVisualObject _visualObject;

		#endregion

		#region  Construction

		/// <summary>
		/// Constructor for the visual object wrapper
		/// </summary>
		public void Initialize(int iVisuContainingProjectHandle, Guid gdVisualObject, Guid gdVisuSearchApplication) {
			// Initialize must run before VisualObject or GetElementCount is used; until then
			// _visualObject is null.
			_iVisuContainingProjectHandle = iVisuContainingProjectHandle;
			_gdVisuSearchApplication = gdVisuSearchApplication;
			Core.Objects.IMetaObject meta = ObjectManagerAccess.GetObjectToRead(iVisuContainingProjectHandle, gdVisualObject);

			// If the object found is not an IVisualObject, this throws, although the project
			// handle and application id are already stored.
			if (meta.Object is IVisualObject) {
				_visualObject = (IVisualObject) meta.Object;
			} else {
				String stError = String.Format(StringsVisuGenerated.NoIVisualObjectGuid_Error, gdVisualObject);
				throw new Exception(stError);
			}
		}
		
		#endregion

		/// <summary>
		/// the visual object
		/// </summary>
		public IVisualObject VisualObject {
			get { return _visualObject; }
		}
	
		
		/// <summary>
		/// Returns the amount of visual elements of this visualization. For containers have to be considered.
		/// </summary>
        /// <param name="visualObjectSearchAlgorithms2">visual object search algorithms to use</param>
        /// <returns>
        /// the amount of visual elements
        /// </returns>
		public int GetElementCount(IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2) {
			// A fresh helper is created per call, so no counting state carries over between calls.
			ElementCountUtilities elementCountUtilities = new ElementCountUtilities();
			elementCountUtilities.Initialize(visualObjectSearchAlgorithms2);
			int iCount = 0;
			VisualElem.IVisualElemList list = _visualObject.VisualElemList;
			int iListCnt = list.Count;
			for (int i = 0; i < iListCnt; i++) {
				VisualElem.IVisualElem visuElem = list.GetVisualElem(i);
                // Each top-level element adds its maximal count, including nested container
                // contents. It is resolved with the project and application passed to Initialize.
                iCount += elementCountUtilities.CalculateMaximalElementCountInElement(visuElem, _iVisuContainingProjectHandle, _gdVisuSearchApplication);
			}
			return iCount;
		}

	}
	
}
