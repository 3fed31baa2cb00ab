using System;
using System.Reflection;
using System.Diagnostics;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UserManagement;


namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// ObjectAccessTreeTableModel.
	/// </summary>
	internal class ObjectAccessTreeTableModel : DefaultTreeTableModel
	{
		/// <summary>
		/// Resolves object access for one edited project object. It gives one root row per
		/// non-owner group, each holding a View, Modify, Remove and AddRemoveChildren cell.
		/// </summary>
		private static readonly Guid GUID_OBJECTACCESSPROPERTY = new Guid("{66E0AA87-603E-4e95-B7AC-DA3C4A099B35}");
		private static readonly Guid GUID_OBJECTPERMISSIONCHECKERFACTORY = new Guid("{C7083CF9-901C-4b35-B9F3-F3F3D148746C}");

		private IEditor _editor;
		private IPermissionChecker _permissionChecker;
		
		public ObjectAccessTreeTableModel(IEditor editor)
		{
			if(editor == null)
				throw new ArgumentNullException("editor");

			_editor = editor;
			// Created once per model. The cast assumes the component registered under this GUID
			// implements IPermissionCheckerFactory. The checker is later passed to
			// CheckSetPermissionState on every write.
			_permissionChecker = ((IPermissionCheckerFactory)ComponentManager.Singleton.CreateInstance(GUID_OBJECTPERMISSIONCHECKERFACTORY)).Create();

			// add columns
			PermissionStateTreeTableViewRenderer rendererPermissionSetAndTest = new PermissionStateTreeTableViewRenderer();
			// One renderer and one editor instance serve all four permission columns. Column order
			// must match the COLIDX constants in ObjectAccessTreeTableNode: Group 0, View 1,
			// Modify 2, Remove 3, AddRemoveChildren 4.
			PermissionStateTreeTableViewEditor permissionStateEditor = new PermissionStateTreeTableViewEditor();
			
			this.AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "Group"), System.Windows.Forms.HorizontalAlignment.Left,
				IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			this.AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "View"), System.Windows.Forms.HorizontalAlignment.Center,
				rendererPermissionSetAndTest, permissionStateEditor, true);
			this.AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "Modify"), System.Windows.Forms.HorizontalAlignment.Center,
				rendererPermissionSetAndTest, permissionStateEditor, true);
			this.AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "Remove"), System.Windows.Forms.HorizontalAlignment.Center,
				rendererPermissionSetAndTest, permissionStateEditor, true);
			this.AddColumn(Engine.ResourceManager.GetString(typeof(Strings), "AddRemoveChildren"), System.Windows.Forms.HorizontalAlignment.Center,
				rendererPermissionSetAndTest, permissionStateEditor, true);

			// add for eovery group that are not the owner group an item
			if (Common.UserMgmt != null)
			{
				// Groups are read once here. The owner group gets no row. Groups added later only
				// appear when a new model is built.
				foreach (IGroup group in Common.UserMgmt.GetGroups(_editor.ProjectHandle))
					if (!group.IsOwnerGroup)
						this.AddRootNode(new ObjectAccessTreeTableNode(this, group));
			}
		}

		#region ITreeViewModel Members

		public void Initialize(bool b)
		{
		}

		public int GetViewPermission(IGroup group)
		{
			return GetPermission(group, "View");
		}

		public int GetModifyPermission(IGroup group)
		{
			return GetPermission(group, "Modify");
		}

		public int GetRemovePermission(IGroup group)
		{
			return GetPermission(group, "Remove");
		}

		public int GetAddRemoveChildrenPermission(IGroup group)
		{
			return GetPermission(group, "AddRemoveChildren");
		}

		/// <summary>
		/// Gets the permission state associated with the specified group and the specified verb.
		/// </summary>
		/// <param name="group">The group for which the state should be retrieved.</param>
		/// <param name="stVerb">The verb for which the state should be retrieved.</param>
		/// <returns>One of the following values:
		/// <ul>
		/// <li>-1: No user management object context available.</li>
		/// <li>0: The state of the meta object being edited is <see cref="PermissionState.Granted"/>.</li>
		/// <li>1: The state of the meta object being edited is <see cref="PermissionState.Denied"/>.</li>
		/// <li>2: The state of the meta object being edited is <see cref="PermissionState.NotSpecified"/> and resolves to granted via its default or its parent meta objects.</li>
		/// <li>3: The state of the meta object being edited is <see cref="PermissionState.NotSpecified"/> and resolves to denied via its default or its parent meta objects.</li>
		/// </ul></returns>
		private int GetPermission(IGroup group, string stVerb)
		{
			// if no access to user mgmt then default should be -1
			if (Common.UserMgmt == null)
				return -1;

			IMetaObject metaObject = _editor.GetObjectToRead();
			Debug.Assert(metaObject != null);
			
			// prop is null when the object carries no access property yet;
			// CalculatePermissionState treats that as NotSpecified.
			IObjectAccessProperty prop = metaObject.GetProperty(GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty;
			// The first pass reads only this object's own entry. Only when that is not explicit
			// does a second, resolving pass decide between 2 and 3. So the view can tell an
			// explicit state from an inherited one.
			switch(CalculatePermissionState(metaObject, prop, group.Id, stVerb, false))
			{
				case PermissionState.Granted:
					return (int)PermissionState.Granted;

				case PermissionState.Denied:
					return (int)PermissionState.Denied;

				case PermissionState.NotSpecified:
				default:
					// The resolving pass never returns NotSpecified, so this yields only 2 or 3.
					if(CalculatePermissionState(metaObject, prop, group.Id, stVerb, true) == PermissionState.Granted)
						return 2;
					else
						return 3;
			}
		}


		/// <summary>
		/// Resolution order: the object's own explicit entry first. Then the IPermissionRestriction
		/// default of the object. Then the parent, recursively, walking up one object per level. If
		/// nothing decides, the result is Granted. An ancestor's restriction default stops the walk
		/// at that ancestor.
		/// </summary>
		private PermissionState CalculatePermissionState(IMetaObject metaObject, IObjectAccessProperty prop, Guid groupId, string stVerb, bool bResolveDefault)
		{
			Debug.Assert(metaObject != null);
			
			PermissionState resultState = PermissionState.NotSpecified;
			if(prop != null)
			{
				Guid guidPerm = prop.GetPermissionId(stVerb);
				if(!prop.IsPermissionSpecified(groupId, guidPerm))
					resultState = PermissionState.NotSpecified;
				else if(prop.IsPermissionGranted(groupId, guidPerm))
					resultState = PermissionState.Granted;
				else
					resultState = PermissionState.Denied;
			}

			if(bResolveDefault && resultState == PermissionState.NotSpecified)
			{
/* if the meta object supports the I*Restriction-Interface try to resolve the access by the default state */
				if(metaObject.Object is IPermissionRestriction)
					resultState = ((IPermissionRestriction)metaObject.Object).DeniedPerDefault ? PermissionState.Denied : PermissionState.Granted;
 /* ... otherwise use the parent */
				else if(SystemInstances.ObjectMgr is IObjectManager8)
				{
					IProjectStructure projectStructure = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(metaObject.ProjectHandle);
					Debug.Assert(projectStructure != null);
			
					IPSNode node = projectStructure.FindNode(metaObject.ObjectGuid, true);
					Debug.Assert(node != null);
			
					IPSNode parent = node.ParentNode;

					// A root node has no parent, so the state stays NotSpecified and becomes
					// Granted below.
					if(parent != null)
					{
						metaObject = SystemInstances.ObjectMgr.GetObjectToRead(parent.ProjectHandle, parent.ObjectGuid);
						Debug.Assert(metaObject != null);

						prop = metaObject.GetProperty(GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty;
						resultState = CalculatePermissionState(metaObject, prop, groupId, stVerb, bResolveDefault);
					}
				} 
				else if (metaObject.ParentObjectGuid != Guid.Empty) 
				{
					metaObject = SystemInstances.ObjectMgr.GetObjectToRead(metaObject.ProjectHandle, metaObject.ParentObjectGuid);
					Debug.Assert(metaObject != null);

					prop = metaObject.GetProperty(GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty;
					resultState = CalculatePermissionState(metaObject, prop, groupId, stVerb, bResolveDefault);
				}
			}

			// With bResolveDefault set, the result is always Granted or Denied when returning.
			if(bResolveDefault && resultState == PermissionState.NotSpecified)
				resultState = PermissionState.Granted; // finally, grant the permission

			return resultState;
		}

		public void SetViewPermission(IGroup group, int nPermission)
		{
			SetPermission(group, nPermission, "View");
		}

		public void SetModifyPermission(IGroup group, int nPermission)
		{
			SetPermission(group, nPermission, "Modify");
		}

		public void SetRemovePermission(IGroup group, int nPermission)
		{
			SetPermission(group, nPermission, "Remove");
		}

		public void SetAddRemoveChildrenPermission(IGroup group, int nPermission)
		{
			SetPermission(group, nPermission, "AddRemoveChildren");
		}

		private void SetPermission(IGroup group, int nPermission, string stVerb)
		{
			// without access to user mgmt nothing can be set
			if (Common.UserMgmt == null)
				return;

			IMetaObject metaObject = null;
			// The session is promoted only around GetObjectToModify. The finally block demotes it
			// even when fetching the writable object throws.
			ISession4 session = Common.UserMgmt.GetSession(_editor.ProjectHandle) as ISession4;
			try
			{
				if(session != null)
					session.Promote(null);
				
				metaObject = _editor.GetObjectToModify();
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
				// On failure the editor is reloaded and metaObject stays null, so nothing is
				// written.
				_editor.Reload();
			}
			finally
			{
				if(session != null)
					session.Demote();
			}

			if(metaObject == null)
				return;

			IObjectAccessProperty prop = metaObject.GetProperty(GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty;
			// An object without an access property gets a fresh one; AddProperty at the end
			// attaches it.
			if(prop == null)
				prop = (IObjectAccessProperty)ComponentManager.Singleton.CreateInstance(GUID_OBJECTACCESSPROPERTY);
			Debug.Assert(prop != null);

			Guid guidPerm = prop.GetPermissionId(stVerb);
			// The first write for a verb assigns it a new permission id; later writes reuse the
			// stored one.
			if(guidPerm == Guid.Empty)
			{
				guidPerm = Guid.NewGuid();
				prop.SetPermissionId(stVerb, guidPerm);
			}

			// nPermission is the combo index: 0 grants, 1 denies. Every other value clears,
			// including 2 from Clear and -1 when nothing was selected.
			switch(nPermission)
			{
				case (int)PermissionState.Granted:
					// Without IUserManagement3 the change is always applied. With it, a refused
					// check leaves the entry as it was.
					if(!(Common.UserMgmt is IUserManagement3) || ((IUserManagement3)Common.UserMgmt).CheckSetPermissionState(_permissionChecker, group.Id, guidPerm, PermissionState.Granted, false))
						prop.GrantPermission(group.Id, guidPerm);
					break;

				case (int)PermissionState.Denied:
					if(!(Common.UserMgmt is IUserManagement3) || ((IUserManagement3)Common.UserMgmt).CheckSetPermissionState(_permissionChecker, group.Id, guidPerm, PermissionState.Denied, false))
						prop.DenyPermission(group.Id, guidPerm);
					break;

				// cases 2 & 3
				default:
					if(!(Common.UserMgmt is IUserManagement3) || ((IUserManagement3)Common.UserMgmt).CheckSetPermissionState(_permissionChecker, group.Id, guidPerm, PermissionState.NotSpecified, false))
						prop.ClearPermission(group.Id, guidPerm);
					break;
			}

			// Runs whatever the check decided, so a newly created property or permission id is
			// stored even when the state change was refused.
			metaObject.AddProperty(prop);
		}

		#endregion
	}
}
