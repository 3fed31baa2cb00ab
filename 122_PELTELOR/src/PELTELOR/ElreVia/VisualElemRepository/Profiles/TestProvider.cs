/*
 * Supplies visualization and element updaters chosen by updater key. One kind only reports each
 * change as a message in the visual element repository message category; the other does nothing.
 * The base change description gets such a provider as an object, casts it to
 * IVisualizationUpdaterProvider and asks it for an updater for each described change.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles {
	[TypeGuid("{D44B6FF9-0C6D-40e4-B100-E21AAEABD83E}")]
	public class TestProvider : IVisualizationUpdaterProvider {
		public IVisualizationElementUpdater CreateElementUpdater(string stUpdaterKey, string stElementTypeName, Version changingVersion) {
			// Keys are matched exactly, including case. An unknown key returns null, which the
			// element change description turns into UpdaterInstanceNotCreatedException.
			switch (stUpdaterKey) {
				case "ShowMessageBoxWithInstanceNameAndDirection":
					return new VisuMsgBoxUpdater();
				case "DoNothing":
					return new DoNothingUpdater();
				default:
					return null;
			}
		}

		/// <summary>
		/// Unlike CreateElementUpdater, an unknown key throws here instead of returning null. The
		/// key names also differ: "ShowMessageBoxDirection" here versus
		/// "ShowMessageBoxWithInstanceNameAndDirection". Both methods ignore changingVersion.
		/// </summary>
		public IVisualizationUpdater CreateVisualizationUpdater(string stUpdaterKey, Version changingVersion) {
			switch (stUpdaterKey) {
				case "ShowMessageBoxDirection":
					return new VisuMsgBoxUpdater();
				case "DoNothing":
					return new DoNothingUpdater();
				default:
					throw new Exception("Invalid Updater requested");
			}
		}

		/// <summary>
		/// Implements both updater interfaces, so one class serves both whole-visualization and
		/// per-element requests; it only adds messages and leaves the objects unchanged.
		/// </summary>
		public class VisuMsgBoxUpdater : IVisualizationUpdater, IVisualizationElementUpdater {

			public void ChangeToNewerVersion(IVisualObject visualizationToUpdate) {
				VisualElementRepositoryMessage msg = new VisualElementRepositoryMessage(string.Format("Changing {0} to newer", ((IObject)visualizationToUpdate).MetaObject.Name));
				SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, msg);
			}

			public void ChangeToOlderVersion(IVisualObject visualizationToUpdate) {
				VisualElementRepositoryMessage msg = new VisualElementRepositoryMessage(string.Format("Changing {0} to older", ((IObject)visualizationToUpdate).MetaObject.Name));
				SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, msg);
			}

			/// <summary>
			/// The assertions run only in debug builds and check that the project handle and guid
			/// still identify an existing object; the message names the element's instance and
			/// type.
			/// </summary>
			public void ChangeToNewerVersion(int nProjectHandle, Guid gdVisualObject, IVisualElem elemInstanceToUpdate) {
				Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdVisualObject));
				Debug.Assert(null != elemInstanceToUpdate);
				
				string stMessage = string.Format("Changing to newer version for elem instance {0}, type {1}", elemInstanceToUpdate.InstanceName, elemInstanceToUpdate.TypeName);
				VisualElementRepositoryMessage msg = new VisualElementRepositoryMessage(stMessage);
				SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, msg);
			}

			public void ChangeToOlderVersion(int nProjectHandle, Guid gdVisualObject, IVisualElem elemInstanceToUpdate) {
				Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdVisualObject));
				Debug.Assert(null != elemInstanceToUpdate);

				string stMessage = string.Format("Changing to older version for elem instance {0}, type {1}", elemInstanceToUpdate.InstanceName, elemInstanceToUpdate.TypeName);
				VisualElementRepositoryMessage msg = new VisualElementRepositoryMessage(stMessage);
				SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, msg);
			}
		}

		/// <summary>
		/// Empty implementations of both interfaces, returned for the "DoNothing" key by either
		/// factory method.
		/// </summary>
		public class DoNothingUpdater : IVisualizationUpdater, IVisualizationElementUpdater {
			public void ChangeToNewerVersion(IVisualObject visualizationToUpdate) {
			}

			public void ChangeToOlderVersion(IVisualObject visualizationToUpdate) {
			}

			public void ChangeToNewerVersion(int nProjectHandle, Guid gdVisualObject, IVisualElem elemInstanceToUpdate) {
			}

			public void ChangeToOlderVersion(int nProjectHandle, Guid gdVisualObject, IVisualElem elemInstanceToUpdate) {
			}
		}
	}
}
