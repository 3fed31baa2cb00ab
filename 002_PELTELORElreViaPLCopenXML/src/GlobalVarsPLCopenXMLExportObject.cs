/*
 * Exports a global variable list through the shared ExportVarList writer. It first looks up the
 * list's signature, or builds one when the list is excluded from build and no signature exists. It
 * keeps every variable whose original name has no double underscore. The first kept variable's
 * attributes stand for the whole list, and a single warning is raised when a later variable's
 * attributes differ. The signature comment is passed along only when it is non-empty.
 */
using System;
using System.Xml;
using System.Linq;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.GVLObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class GlobalVarsPLCopenXMLExportObject
		: AbstractPLCopenXMLExportObject
	{
		private IGVLObject _gvlObject;

		internal GlobalVarsPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid, IGVLObject gvlObject) : base(parent, nProjectHandle, objectGuid)
		{
			_gvlObject = gvlObject;
		}

		#region Overrides

		public override IPLCopenXMLExportObject[] Children
		{
			get { return null; } 
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.GlobalVarList; }
		}

		public override bool RequiresParentObject
		{
			get { return false; }
		} 

		internal override void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
		{
			IPreCompileContext ctx;
			ISignature sig = SystemInstances.LanguageModelMgr.FindSignature(ObjectGuid, out ctx);
			IBuildProperty bp = ((IObject)_gvlObject).MetaObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty;

			// An object that is excluded from build may have no signature in the language model,
			// so one is created from its meta object.
			if (sig == null && IsExcludedFromBuild(((IObject)_gvlObject).MetaObject))
				sig = CreateSignature(((IObject)_gvlObject).MetaObject);
			
			// Without a signature an error is reported and nothing at all is written for this
			// list.
			if (sig == null)
			{
				reporter.ReportError(ProjectHandle, ObjectGuid, Properties.Resources.ExportError_SignatureMissing);
				return;
			}

			VarListAttributes attributes = null;
			bool bWarning = false;
			LList<IVariable> list = new LList<IVariable>();
			
			foreach (IVariable var in sig.All)
			{
				// Names containing a double underscore are neither compared nor exported.
				if (!var.OrgName.Contains("__"))
				{
					if (attributes == null)
						attributes = new VarListAttributes(var);
					
					else if (!bWarning)
					{
						VarListAttributes varAttributes = new VarListAttributes(var);
						if (!varAttributes.Equals(attributes))
						{
							reporter.ReportWarning(ProjectHandle, ObjectGuid, Properties.Resources.ExportWarning_MixedVariableAttributesInGlobalVarList);
							bWarning = true;
						}
					}
					list.Add(var);
				}
			}
			// When no variable was kept, the list is written with the default "globalVars"
			// attributes.
			if (attributes == null)
				attributes = new VarListAttributes("globalVars");
			string comment = null;
			if (sig is ISignature3 && (!string.IsNullOrEmpty(((ISignature3)sig).Comment)))
				comment = ((ISignature3)sig).Comment;
			AbstractPLCopenXMLExportObject.ExportVarList(writer, attributes, this.Name, list, comment, this.ProjectHandle, this.ObjectGuid, sig, bp, this._gvlObject.Interface, settings, reporter);
		}
		#endregion
	}
}
