using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace ApplicationComposerDeviceDiagnosis
{
	/// <summary>
	/// The device diagnosis generator, with its settings and their editor.
	/// </summary>
	public class GeneratorFactory : IGeneratorFactory2
	{
		public string Name
		{
			get { return Strings.Gen_Generator_DisplayName; }
		}

		public IGenerator CreateGenerator()
		{
			return new Generator();
		}

		public IGeneratorSettings CreateSettings()
		{
			return new GenSettings();
		}

		public IGeneratorSettingsEditor CreateSettingsEditor()
		{
			return new GenSettingsEditor();
		}
	}

	/// <summary>
	/// For each device diagnosis instance: a diagnosis visualization for each device (a copy of the
	/// template the settings name for it), and the instance's page (a copy of the page template) that
	/// shows them in frames, the devices of one level in one row, linked to their parents by lines.
	/// </summary>
	public class Generator : IGenerator2
	{
		const string FRAME = "VisuFbFrame";

		readonly List<string> m_Messages = new List<string>();

		/// <summary>What kept the last run from generating.</summary>
		public IList<string> Messages
		{
			get { return m_Messages; }
		}

		public void Generate(int nProjectHandle)
		{
			Generate(nProjectHandle, new GenSettings());
		}

		public void Generate(int nProjectHandle, IGeneratorSettings settings)
		{
			m_Messages.Clear();
			foreach (IModuleInstance mi in GH.FilterForDeviceDiagnosis(GH.EnumAllOfType<IModuleInstance>(nProjectHandle)))
				GenerateForInstance(nProjectHandle, mi, (IGenSettings)settings);
			// The user is told what kept the run from generating.
			foreach (string stMessage in m_Messages)
				SystemInstances.Engine.MessageService.Warning(stMessage);
		}

		/// <summary>The application the instance is in, Guid.Empty if it is in none.</summary>
		static Guid ApplicationOf(int nProj, Guid gd)
		{
			for (Guid gdParent = GH.Resolve<IObject>(nProj, gd).MetaObject.ParentObjectGuid; gdParent != Guid.Empty; gdParent = GH.Resolve<IObject>(nProj, gdParent).MetaObject.ParentObjectGuid)
				if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(GH.OM.GetMetaObjectStub(nProj, gdParent).ObjectType))
					return gdParent;
			return Guid.Empty;
		}

		void GenerateForInstance(int nProj, IModuleInstance mi, IGenSettings settings)
		{
			// An instance in no application generates for the project's active application.
			Guid gdApp = ApplicationOf(nProj, mi.InstanceGuid);
			if (gdApp == Guid.Empty)
				gdApp = GH.GetProjectFromHandle(nProj).ActiveApplication;
			DDGArgs args = new DDGArgs(nProj, gdApp);

			// The devices level by level: the PLC of the application, or every top-level device where
			// there is no application.
			List<IDeviceObject> level = new List<IDeviceObject>();
			if (gdApp != Guid.Empty)
			{
				IDeviceObject plc = GH.FindToplevelDeviceOfObject(GH.Resolve<IObject>(nProj, gdApp));
				if (plc == null)
				{
					m_Messages.Add(Strings.Gen_Check_NoPLCforApp);
					return;
				}
				level.Add(plc);
			}
			else
				foreach (IDeviceObject dev in GH.EnumAllOfType<IDeviceObject>(nProj))
					if (dev.MetaObject.ParentObjectGuid == Guid.Empty)
						level.Add(dev);
			List<List<IDeviceObject>> levels = new List<List<IDeviceObject>>();
			while (level.Count > 0)
			{
				levels.Add(level);
				List<IDeviceObject> next = new List<IDeviceObject>();
				foreach (IDeviceObject dev in level)
					next.AddRange(GH.EnumChildrenOfType<IDeviceObject>(dev));
				level = next;
			}
			if (levels.Count == 0)
				return;

			VisuTemplates vt = new VisuTemplates(args, settings);
			if (vt.Missing.Count > 0)
			{
				m_Messages.Add(string.Format(Strings.Gen_Check_TemplatesMissing_1, string.Join(", ", vt.Missing)));
				return;
			}

			// The devices' diagnosis visualizations, each a copy of its template.
			List<IVisualObject> devVisus = new List<IVisualObject>();
			for (int nRow = 0; nRow < levels.Count; nRow++)
				foreach (IDeviceObject dev in levels[nRow])
				{
					bool bHasSubDevices = GH.EnumChildrenOfType<IDeviceObject>(dev).GetEnumerator().MoveNext();
					devVisus.Add(AddVisu(nProj, gdApp, dev.MetaObject.Name + "_DDG", VH.CopyVisuObj(vt.ForDevice(nRow == 0, bHasSubDevices))));
				}

			// The page needs the line of its template and the frame element installed.
			List<string> missing = new List<string>();
			if (vt.LineTemplate == null)
				missing.Add(VH.ELEM_VISULINE);
			PELTELOR.ElreVia.VisualElemRepository.IVisualElementRepository rep = GH.GetSystemInstance<PELTELOR.ElreVia.VisualElemRepository.IVisualElementRepository>();
			if (rep == null || rep.FindInstalledElement(FRAME) == null)
				missing.Add(FRAME);
			if (missing.Count > 0)
			{
				m_Messages.Add(string.Format(Strings.Gen_Check_ElementsMissing_1, string.Join(", ", missing)));
				return;
			}

			IVisualObject page = VH.CopyVisuObj(vt.DDGVisu);
			page.VisualElemList.Remove(VH.FindElemByName(page, VH.ELEM_VISULINE));
			Dictionary<Guid, Rectangle> rects = new Dictionary<Guid, Rectangle>();
			int nHeight = (settings.HeightVisu - (levels.Count + 1) * settings.Spacing) / levels.Count;
			int nVisu = 0;
			for (int nRow = 0; nRow < levels.Count; nRow++)
			{
				int nWidth = (settings.WidthVisu - (levels[nRow].Count + 1) * settings.Spacing) / levels[nRow].Count;
				for (int nCol = 0; nCol < levels[nRow].Count; nCol++)
				{
					IDeviceObject dev = levels[nRow][nCol];
					Rectangle rect = new Rectangle(settings.Spacing + nCol * (nWidth + settings.Spacing), settings.Spacing + nRow * (nHeight + settings.Spacing), nWidth, nHeight);
					rects[dev.MetaObject.ObjectGuid] = rect;
					IFrameCreator2 fr = VH.CreateFrameCreator(args, rect);
					VH.SetFrameContainedVisu(args, fr, devVisus[nVisu++], VH.VISUINTERFACE_DDI, dev.MetaObject.Name);
					IVisualElem ve = ((IVisualElemCreator)fr).CreateVisualElement(VH.MakeVisuElementNameUnique(dev.MetaObject.Name, page));
					if (ve is IVisualElem6)
						((IVisualElem6)ve).Id = VH.GetVisualElemId(page);
					page.VisualElemList.Add(ve);

					Rectangle rectParent;
					if (nRow > 0 && rects.TryGetValue(dev.MetaObject.ParentObjectGuid, out rectParent))
						VH.CreateLine(vt, page, rectParent.X + rectParent.Width / 2, rectParent.Bottom, rect.X + rect.Width / 2, rect.Y);
				}
			}
			IVisualObject voPage = AddVisu(nProj, gdApp, mi.InstanceName + "_DDG", page);
			VisuExtender.AddVisu(mi.InstanceGuid, nProj, voPage.MetaObject.ObjectGuid);
		}

		/// <summary>Adds the visualization under the parent with a name unique there; the object as added.</summary>
		static IVisualObject AddVisu(int nProj, Guid gdParent, string stName, IVisualObject vo)
		{
			Guid gd = SystemInstances.ObjectMgr.AddObject(nProj, gdParent, Guid.NewGuid(), vo, GH.MakeNameUnique(nProj, gdParent, stName), -1);
			return GH.Resolve<IVisualObject>(nProj, gd);
		}
	}
}
