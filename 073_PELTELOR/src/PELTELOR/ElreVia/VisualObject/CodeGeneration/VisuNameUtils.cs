using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// The full name of a visualization from compiler version 3.3 on: its own name where it lies in the
	/// primary project, else the namespace path of its library (as the searching application reaches it)
	/// in front, e.g. "Lib.Inner.Visu". ObjectUtils.FindVisualObject resolves such a name back.
	/// Before 3.3 the device and application names were prepended (VisuNameUtilsBefore33).
	/// </summary>
	internal static class VisuNameUtils
	{
		public static string GetFullVisuname(IVisualObject visu)
		{
			if (visu == null)
				throw new ArgumentNullException("visu");
			return GetFullVisuname(visu.MetaObject, Guid.Empty, true);
		}

		/// <param name="bBefore33">the name by the rule before 3.3</param>
		public static string GetFullVisuname(IVisualObject visu, Guid gdSearchingApp, bool bBefore33)
		{
			if (visu == null)
				throw new ArgumentNullException("visu");
			if (bBefore33)
				return VisuNameUtilsBefore33.GetFullVisuname(visu.MetaObject);
			return GetFullVisuname(visu.MetaObject, gdSearchingApp, true);
		}

		public static string GetFullVisuname(IMetaObjectStub mosVisu, Guid gdSearchingApp)
		{
			return GetFullVisuname(mosVisu, gdSearchingApp, true);
		}

		/// <param name="bCheckForVisu">only visualizations may be named</param>
		public static string GetFullVisuname(IMetaObjectStub mosVisu, Guid gdSearchingApp, bool bCheckForVisu)
		{
			if (mosVisu == null)
				throw new ArgumentNullException("mosVisu");
			if (bCheckForVisu && !typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType))
				throw new ArgumentException("mosVisu");

			IProject primary = SystemInstances.Engine.Projects.PrimaryProject;
			if (primary == null || primary.Handle == mosVisu.ProjectHandle || ProjectHandleToNamespaceMapping.Singleton == null)
				return mosVisu.Name;

			string stNamespace = ProjectHandleToNamespaceMapping.Singleton.GetProjectNamespace(mosVisu.ProjectHandle, gdSearchingApp);
			if (string.IsNullOrEmpty(stNamespace))
				return mosVisu.Name;
			return string.Format("{0}.{1}", stNamespace, mosVisu.Name);
		}
	}
}
