using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace ApplicationComposerDeviceDiagnosis
{
	/// <summary>
	/// What one generate run works with: the project and application it generates for, the
	/// visualization search and element factory, and the input assistant's visualization categories.
	/// </summary>
	public class DDGArgs
	{
		IVisualObjectSearchAlgorithms2 m_VisuSearcher;
		IVisualElemCreatorFactory m_VisuFactory;

		public DDGArgs(int nProj, Guid gdApp)
		{
			ProjectHandle = nProj;
			AppGuid = gdApp;
		}

		public int ProjectHandle { get; private set; }

		/// <summary>Guid.Empty where the run has no application.</summary>
		public Guid AppGuid { get; private set; }

		public IVisualObjectSearchAlgorithms2 VisuSearcher
		{
			get
			{
				if (m_VisuSearcher == null)
					m_VisuSearcher = GH.CreateInstance<IVisualObjectSearchAlgorithms2>(VH.GUID_VISU_SEARCH_ALOGRITHMS);
				return m_VisuSearcher;
			}
		}

		public IVisualElemCreatorFactory VisuFactory
		{
			get
			{
				if (m_VisuFactory == null)
					m_VisuFactory = GH.CreateInstance<IVisualElemCreatorFactory>(VH.GUID_ELEMFACTORY);
				return m_VisuFactory;
			}
		}

		public T QueryISystem<T>()
		{
			return GH.GetSystemInstance<T>();
		}

		public InputAssistantCache CreateInputAssistantCache()
		{
			return new InputAssistantCache();
		}

		/// <summary>The entries of the category for the run's application; none for no category.</summary>
		public IInputAssistantItem[] GetInputAssistantItemsFromCategory(IInputAssistantCategory iac)
		{
			if (iac == null)
				return new IInputAssistantItem[0];
			return iac.GetItems(false, ProjectHandle, AppGuid);
		}

		/// <summary>
		/// Finds the library items that lead from prjFrom to prjTarget (through libraries of
		/// libraries). On success the stack holds them with the outermost library on top.
		/// </summary>
		public bool GetItemPathFromProjectRec(Stack<ILibManItem> items, IProject prjFrom, Guid gdApp, IProject prjTarget)
		{
			if (prjFrom == null || prjTarget == null)
				return false;
			if (prjFrom.Handle == prjTarget.Handle)
				return true;
			foreach (ILibManObject lmo in GH.EnumAllOfType<ILibManObject>(prjFrom.Handle))
			{
				if (gdApp != Guid.Empty && lmo.MetaObject.ParentObjectGuid != gdApp && lmo.MetaObject.ParentObjectGuid != Guid.Empty)
					continue;
				foreach (ILibManItem item in lmo.GetAllLibraries(false))
				{
					ILMRedirect redirect = item as ILMRedirect;
					if (redirect != null && GetItemPathFromProjectRec(items, GH.GetProjectFromHandle(redirect.RedirectHandle), Guid.Empty, prjTarget))
					{
						items.Push(item);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The input assistant categories of the platform, looked up by their guids.
		/// </summary>
		public class InputAssistantCache
		{
			/// <summary>The first category that the platform has for one of the guids, or null.</summary>
			public IInputAssistantCategory FindCategory(Guid[] guids)
			{
				foreach (Guid gd in guids)
				{
					try
					{
						IInputAssistantCategory iac = ComponentManager.Singleton.CreateInstance(gd) as IInputAssistantCategory;
						if (iac != null)
							return iac;
					}
					catch (TypeNotFoundException)
					{
					}
				}
				return null;
			}
		}
	}
}
