using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace ApplicationComposerDeviceDiagnosis
{
	/// <summary>
	/// The template visualizations that the settings name, found for one generate run: the page
	/// template (with its line element "DDGLine"), and the templates of the PLC, of devices with
	/// sub-devices and of devices without.
	/// </summary>
	public class VisuTemplates
	{
		public IVisualObject DDGVisu;
		public IVisualObject PLC;
		public IVisualObject ParentDevice;
		public IVisualObject ChildDevice;

		/// <summary>The template names that were not found.</summary>
		public IList<string> Missing = new List<string>();

		public VisuTemplates(DDGArgs args, IGenSettings settings)
		{
			DDGVisu = Find(args, settings.DDGVisuTemp);
			PLC = Find(args, settings.PLCTemp);
			ParentDevice = Find(args, settings.ParentDeviceTemp);
			ChildDevice = Find(args, settings.ChildDeviceTemp);
		}

		IVisualObject Find(DDGArgs args, string stName)
		{
			IVisualObject vo = VH.FindVisuInAppOrPool(args, args.ProjectHandle, args.AppGuid, stName);
			if (vo == null)
				Missing.Add(stName);
			return vo;
		}

		/// <summary>The line element of the page template, or null if it has none.</summary>
		public IVisualElem15 LineTemplate
		{
			get { return VH.FindElemByName(DDGVisu, VH.ELEM_VISULINE); }
		}

		/// <summary>A copy of the page template's line element under the name given, made through the archive as
		/// VH.CopyVisuObj copies a visualization: a clone shares the element's place with the template and the
		/// other lines.</summary>
		public IVisualElem15 CreateLine(string stName)
		{
			IVisualElem15 ve;
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
				IArchiveWriter writer = GH.CreateInstance<IArchiveWriter>(VH.GUID_NEWBINARYARCHIVEWRITER);
				writer.Initialize(stream, System.Text.Encoding.UTF8);
				writer.Save((IArchivable)LineTemplate);
				stream.Seek(0, System.IO.SeekOrigin.Begin);
				IArchiveReader reader = GH.CreateInstance<IArchiveReader>(VH.GUID_NEWBINARYARCHIVEREADER);
				reader.Initialize(stream);
				ve = (IVisualElem15)reader.Load();
			}
			ve.InstanceName = stName;
			return ve;
		}

		/// <summary>The template of the device: the PLC's for a top-level device, else by whether it has sub-devices.</summary>
		public IVisualObject ForDevice(bool bToplevel, bool bHasSubDevices)
		{
			if (bToplevel)
				return PLC;
			return bHasSubDevices ? ParentDevice : ChildDevice;
		}
	}
}
