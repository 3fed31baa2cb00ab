/*
 * Turns a qualified visualization name into the instance path used by visualization initialization
 * code. The public entry picks the owning object's parent as search application, the private
 * overload finds the visualization through a search object held in a static cache, and
 * DoBuildInstanceName appends the last name segment to a fixed prefix, with the escaped project id
 * in between when the hit lies in a library.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated;


namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Helper class that is able to build the variable instance name for a visu element calls.
	/// </summary>
	internal static class VisuInstanceNameBuilder
	{
		/// <summary>
		/// Inputs lacking IInputCodeGenerationData5 get the literal "xxx".
		/// </summary>
		public static string BuildInstanceName(IInputCodeGenerationData data, string stQualifiedVisuName)
		{
			IInputCodeGenerationData5 data5 = data as IInputCodeGenerationData5;
			if (data5 == null)
				return "xxx";

			// Stays Guid.Empty when the owning object no longer exists in the project.
			Guid gdSearchApplication = Guid.Empty;
			if (SystemInstances.ObjectMgr.ExistsObject(data5.ProjectHandle, data5.OwningObject))
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(data5.ProjectHandle, data5.OwningObject);
				gdSearchApplication = metaObjectStub.ParentObjectGuid;
			}

			return BuildInstanceName(data5.ProjectHandle, gdSearchApplication, stQualifiedVisuName);
		}

		static Cache s_SearchAlgosCache = new Cache();

		class Cache
		{
			private IVisualObjectSearchAlgorithms2 _algorithm;
			private int _algosPrimaryProjectHandle;

			internal IVisualObjectSearchAlgorithms2 Algorithms
			{
				get
				{
					// Recreated on first use, after Invalidate, or when the primary project's
					// handle differs from the one recorded with the last instance.
					if (_algorithm == null || SystemInstances.Engine.Projects.PrimaryProject == null || _algosPrimaryProjectHandle != SystemInstances.Engine.Projects.PrimaryProject.Handle)
					{
						_algorithm = (IVisualObjectSearchAlgorithms2)ComponentManager.Singleton.CreateInstance(Guids.CachingVisualObjectSearchAlgorithms);
						_algosPrimaryProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
					}

					return _algorithm;
				}
			}


			internal Cache()
			{
				SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
				SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);
				SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);
				SystemInstances.ObjectMgr.ObjectMoved += new ObjectMovedEventHandler(OnObjectMoved);
				SystemInstances.ObjectMgr.ProjectClosed += new ProjectClosedEventHandler(OnProjectClosed);
				SystemInstances.ObjectMgr.ProjectLoaded += new ProjectLoadedEventHandler(OnProjectLoaded);
			}


			private void Invalidate()
			{
				_algorithm = null;
			}

			private void OnProjectLoaded(object sender, ProjectLoadedEventArgs e)
			{
				Invalidate();
			}

			private void OnProjectClosed(object sender, ProjectClosedEventArgs e)
			{
				Invalidate();
			}

			void OnObjectMoved(object sender, ObjectMovedEventArgs e)
			{
				if (IsRelevantObject(e.ProjectHandle, e.ObjectGuid))
					Invalidate();
			}

			private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
			{
				if (IsRelevantObject(e.ProjectHandle, e.ObjectGuid))
					Invalidate();
			}

			private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
			{
				// Relevance comes from the runtime type of the object carried in the event, not
				// from a lookup by guid.
				if (IsRelevantObjectType(e.MetaObject.Object.GetType()))
					Invalidate();
			}

			private void OnObjectAdded(object sender, ObjectEventArgs e)
			{
				if (IsRelevantObject(e.ProjectHandle, e.ObjectGuid))
					Invalidate();
			}

			private bool IsRelevantObject(int projectHandle, Guid objectGuid)
			{
				IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
				return IsRelevantObjectType(metaObject.ObjectType);
			}

			/// <summary>
			/// Any type assignable to the library manager or device object interface counts.
			/// </summary>
			private bool IsRelevantObjectType(Type type)
			{
				return typeof(ILibManObject).IsAssignableFrom(type)
					|| typeof(IDeviceObject).IsAssignableFrom(type);
			}
		}


		private static string BuildInstanceName(int nProjectHandle, Guid gdSearchApplication, string stQualifiedVisuName)
		{
			if (string.IsNullOrEmpty(stQualifiedVisuName))
				return string.Empty;

			// Only the last segment is used: "A.B.MainVisu" yields "MainVisu"; a name without dots
			// is used whole.
			string[] stSegs = stQualifiedVisuName.Split(new char[] { '.' });

			int nPrjHnd;
			Guid gVisuGuid
				= Guid.Empty;
			string stProId
				= null;
			bool bFound =
				SystemInstances.Engine.Projects.PrimaryProject.Handle != nProjectHandle
				&& CompilerVersions.GE_V35_2
				? s_SearchAlgosCache.Algorithms.FindVisualization(stQualifiedVisuName, nProjectHandle, out nPrjHnd, out gVisuGuid)
				: s_SearchAlgosCache.Algorithms.FindVisualization(stQualifiedVisuName, nProjectHandle, gdSearchApplication, out nPrjHnd, out gVisuGuid);
			if (bFound)
			{
				IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nPrjHnd);
				// A hit in an ordinary project, or no hit, leaves stProId null and the name gets
				// no library part.
				if (project != null && project.Library)
					stProId = project.Id;
			}

			return DoBuildInstanceName(stProId, stSegs[stSegs.Length - 1]);
		}

		private static string DoBuildInstanceName(string stLibId, string stVisuName)
		{
			// E.g. library id "My Lib-1" and visu "MainVisu" append "My_Lib_1MainVisu" to this
			// prefix.
			string stResult = "__VisuInitInstantiation_Gvl.__VisuInitInstantiation_Instance.inst__";

			if (stLibId != null)
				stResult += EscapeProjectId(stLibId) + stVisuName;
			else
				stResult += stVisuName;

			return stResult;
		}

		/// <summary>
		/// Every character that is not a letter or digit becomes an underscore, so the length is
		/// kept.
		/// </summary>
		static string EscapeProjectId(string stProId)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in stProId)
			{
				if (Char.IsLetterOrDigit(c))
					sb.Append(c);
				else
					sb.Append('_');
			}
			return sb.ToString();
		}
	}
}
