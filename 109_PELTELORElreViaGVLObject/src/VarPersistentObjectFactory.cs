/*
 * Supplies the factory for persistent global variable lists: it builds a VarPersistentObject whose
 * text declaration starts as an empty VAR_GLOBAL PERSISTENT RETAIN block, and decides whether a
 * parent may receive one. The parent check accepts only application objects that do not yet hold
 * such a list, so this factory adds at most one per application. Names and icons come from the
 * engine's resource manager, and one GVLWizardPage per factory serves both page properties.
 */
namespace PELTELOR.ElreVia.GVLObject
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Text;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.ApplicationObject;
	using PELTELOR.ElreVia.VarDeclObject;
	
	[TypeGuid("{509905c1-389c-4ab0-9409-f430cb10cffe}")]
	public class VarPersistentObjectFactory : PELTELOR.ElreVia.Core.Objects.IObjectFactory
	{
		public VarPersistentObjectFactory()
		{
		}

		#region IObjectFactory Members

		/// <summary>
		/// Comes from the same page instance that WizardPage returns.
		/// </summary>
		public Control ObjectNameControl
		{
			get
			{
				return _wizardPage.ObjectNameControl;
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GVLObjectDescription");
			}
		}

		public Guid Namespace
		{
			get
			{
				return GVLObject.NamespaceGuid;
			}
		}

		public string ObjectBaseName
		{
			get
			{
				return "PersistentVars";
			}
		}

		/// <summary>
		/// Batch arguments are ignored, so batch creation yields the same empty template.
		/// </summary>
		public IObject Create(String [] stBatchArguments)
		{
			return Create();
		}
		
		public IObject Create()
		{
			VarPersistentObject vpo = (VarPersistentObject)ComponentManager.Singleton.CreateInstance(VarPersistentObject.TypeGuid);
			// The assertion only runs in debug builds; in release builds a wrong interface makes
			// the next cast throw InvalidCastException instead.
			Debug.Assert(vpo.Interface is ITextVarDeclObject);
			ITextVarDeclObject tvpo = (ITextVarDeclObject)vpo.Interface;

			// Replaces the whole text with a minimal declaration block using CRLF line breaks.
			tvpo.TextDocument.Text= "VAR_GLOBAL PERSISTENT RETAIN\r\nEND_VAR";

			return vpo;
		}

		public void ObjectCreated(
			int nProjectHandle,
			Guid guidObject)
		{
		}

		public string Name
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PersistentObjectName");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.GVLObject.Resources.Persistent.ico");
			}
		}

		public Control WizardPage
		{
			get
			{
				return _wizardPage;
			}
		}

		public bool AcceptsParentObject(IObject parentObject)
		{
			return CheckAcceptsParentObject(parentObject);
		}

		internal static bool CheckAcceptsParentObject(IObject parentObject)
		{
			if(parentObject == null)
				return false;
			if(!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
				return false;

			// For example, an application that already holds one persistent list returns false at
			// the first match, so a second cannot be added.
			Guid[] subObjectGuids = parentObject.MetaObject.SubObjectGuids;
			foreach(Guid objectGuid in subObjectGuids)
			{
				IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, objectGuid);
				if(typeof(VarPersistentObject).IsAssignableFrom(metaObject.ObjectType))
					return false;
			}
			
			return true;
		}

		public Type ObjectType
		{
			get
			{
				return typeof(VarPersistentObject);
			}
		}

		public Type[] EmbeddedObjectTypes
		{
			get
			{
				return new Type[]{typeof(IVarDeclObject)};
			}
		}

		#endregion

		/// <summary>
		/// Created with the factory and shared by WizardPage and ObjectNameControl.
		/// </summary>
		GVLWizardPage _wizardPage = new GVLWizardPage();
	}
}
