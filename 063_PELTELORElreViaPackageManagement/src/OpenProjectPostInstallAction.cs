/*
 * Describes a post-install step that opens one packaged file in the environment after
 * installation. The step is built either from an XML element holding a required FileItemId and an
 * optional Annotation, or empty for designer use, where FileItemId is edited in a property grid.
 * The id is looked up among the owning component's file items twice: for the display text, and at
 * execution time. At execution the item's resolved target path is handed to the file-open command
 * of the engine's command manager.
 */
using System;
using System.Xml;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PackageManagement
{
	[Serializable]
	internal class OpenProjectPostInstallAction : AbstractAnnotation, IOpenProjectPostInstallAction
	{
		/// <summary>
		/// Identifies the file-open command that Execute passes to ICommandManager2.ExecuteCommand.
		/// </summary>
		static readonly Guid GUID_FILEOPENCOMMAND = new Guid("{9D09E965-6254-46fd-9C21-B27FD2E97B52}");

		IEnvironment _env;
		Component _component;
		int? _nFileItemId;

		internal OpenProjectPostInstallAction(IEnvironment env, XmlElement element, Component component)
		{
			if (env == null)
			{
				throw new ArgumentNullException("env");
			}
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}

			_env = env;
			_component = component;

			// Rejects any attribute and any child element other than these two before values are
			// read.
			XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "FileItemId", "Annotation" });

			// Get the file item id.
			_nFileItemId = XmlHelper.GetRequiredIntElement(element, "FileItemId");
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}

		/// <summary>
		/// Leaves the component unset, so until Component is assigned GetDataText shows only the
		/// raw id and Execute throws the unresolved-reference exception.
		/// </summary>
		internal OpenProjectPostInstallAction()
		{
			_env = new EnvironmentImpl();
		}	
		#region IOpenProjectPostInstallAction Members

		[Browsable(false)]
		internal Component Component
		{
			get
			{
				return _component;
			}
			set
			{
				_component = value;
			}
		}

		[Browsable(true)]
		[Mandatory(MandatoryCheckType.Null)]
		[TypeConverter(typeof(IntConverter))]
		[LocalizedDisplayName("PropertyGridOpenProjectPostInstallActionDisplayNameAttributeFileItemId")]
		[Editor(typeof(OpenProjectFileItemIdEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedDescription("PropertyGridOpenProjectPostInstallActionDescriptionAttributeFileItemId")]
		public int? FileItemId
		{
			get
			{
				return _nFileItemId;
			}
			set
			{
				_nFileItemId = value;
			}
		}

		#endregion
		#region IPostInstallAction Members

		[Browsable(false)]
		public PostInstallActionKind Kind
		{
			get { return PostInstallActionKind.OpenProject; }
		}

		public string GetKindText()
		{
			return Properties.Resources.OpenProjectAction;
		}

		public string GetDataText()
		{
			FileItem fileItem = null;
			// Falls back to the id text when the component is unset or the id matches no file
			// item; for example an unresolved id 12 shows as "12" and a null id as an empty
			// string.
			if (_component != null && _nFileItemId != null)
			{
				fileItem = _component.FindFileItem((int)_nFileItemId);
			}
			if (fileItem != null)
			{
				return System.IO.Path.GetFileName(fileItem.Path.ArchivePath);
			}
			else
			{
				return (_nFileItemId == null ? string.Empty : _nFileItemId.ToString());
			}
		}

		[Browsable(false)]
		public ExecutionMode ExecutionMode
		{
			get
			{
				return ExecutionMode.PostInstall;
			}
		}

		public void Execute(IPackageInstallationContext context)
		{
			FileItem fileItem = null;
			if (_component != null && _nFileItemId != null)
			{
				fileItem = _component.FindFileItem((int)_nFileItemId);
			}
			// A resolved item ends the step silently if its target path is empty, its file does
			// not exist, or the command manager lacks ICommandManager2; only an unresolved id
			// raises an error.
			if (fileItem != null)
			{
				string fileName = fileItem.GetTargetPath(context);
				if (!string.IsNullOrEmpty(fileName))
				{
					if (System.IO.File.Exists(fileName))
					{
						if (_env.SystemInstances.Engine.CommandManager is ICommandManager2)
						{
							((ICommandManager2)(_env.SystemInstances.Engine.CommandManager)).ExecuteCommand(GUID_FILEOPENCOMMAND, new string[] { fileName });
							return;
						}
					}
				}
			}
			else
			{
				throw new System.Xml.Schema.XmlSchemaException(
					string.Format(Properties.Resources.UnresolvedFileItemReference, (_nFileItemId != null ? ((int)_nFileItemId).ToString() : string.Empty)));
			}
		}

		#endregion
		#region IHasAssociatedOnlineHelpTopic Members

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_OpenProject.htm";
		}

		#endregion
	}
}
