using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.IECTextEditor
{
	internal static class Common
	{
		/// <summary>
		/// The icon of a completion entry: for a signature the frame's icon of the object that
		/// declares it in the primary project; null for variables and where no object is found.
		/// </summary>
		public static Icon GetIcon(IIdentifierInfo info)
		{
			if (info == null || info.Variable != null || info.Signature == null)
				return null;
			try
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, info.Signature.ObjectGuid);
				return SystemInstances.Engine.Frame.GetIconForObject(mos, true);
			}
			catch
			{
				return null;
			}
		}
	}
}
